/*
 * Holds a key, a condition and a value as three strings.
 */
namespace Telrerix.Api.select
{
    public class Expression
    {
        public string Key { get; set; }

        public string Condition { get; set; }

        public string Value { get; set; }
    }
}
