/*
 * Hashes the UTF-8 bytes of a string with MD5 and returns the 16-byte digest as 32 uppercase hex
 * digits with the dashes removed.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Telrerix.Api
{
    public class MD5Utils
    {
        public static string encryption(String source)
        {
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            byte[] bs = md5.ComputeHash(Encoding.UTF8.GetBytes(source));
            return BitConverter.ToString(bs).Replace("-", "");
        }
    }
}
