/*
 * Exposes a static factory that builds a Result from a buffer, count and ip through a new Idiot01.
 */
using Telrerix.Data.model;

namespace idiot01
{
    public class idiot01Help
    {
        public static Result ResultFactory(string code, byte[] buffer, int count, string ip)
        {
            return new Idiot01().createResult(buffer, count, ip);
        }
    }
} 
