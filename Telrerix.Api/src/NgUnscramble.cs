/*
 * Plain data holder with four string properties: ID, Key, Low and High.
 */
namespace Telrerix.Api
{
    public class NgUnscramble
    {

        public string ID { get; set; }

        public string Key { get; set; }

        public string Low { get; set; }

        public string High { get; set; }
    }
}
