/*
 * String helpers for numbers: one formats to two decimals with the invariant culture and no group
 * separators, and the other keeps only the last dot in a string.
 */
using System;
using System.Linq;
using System.Text;

namespace Telrerix.Api
{
    public class NumberUtils
    {
        public static string format(String val)
        {
            // Example: "1234.567" parses to 1234.567, N2 gives "1,234.57", and removing the commas
            // yields "1234.57". A non-numeric string makes Double.Parse throw.
            return String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:N2}", Double.Parse(val, System.Globalization.CultureInfo.InvariantCulture)).Replace(",", "");
        }

        public static string format(double val)
        {
            return String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:N2}", val).Replace(",", "");
        }

        public static string RemoveNonLastDecimalPoints(string input)
        {
            int idx = input.LastIndexOf('.');
            if (idx != -1)
            {
                StringBuilder builder = new StringBuilder();
                char[] array = input.ToCharArray();
                int index = -1;
                foreach (var ch in array)
                {
                    index++;
                    // Example: in "1.2.3" the last dot is at index 3, so the result is "12.3".
                    if (ch != '.' || index == idx)
                    {
                        builder.Append(ch);
                    }
                }
                return builder.ToString();
            }
            return input;
        }
    }
}
