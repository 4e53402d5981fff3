/*
 * Pairs a message text with an IP address.
 */
namespace Telrerix.Data.model
{
    public class HL7Model
    {
        public string IP { get; set; }
        public string Message { get; set; }
    }
}
