/*
 * Normalizes a number string written with commas or dots so that the dot is the only decimal
 * separator and grouping marks are dropped. Spaces are removed first and the result is logged, but
 * its characters are not checked to be digits.
 */
using System;

namespace Telrerix.Api
{
    public static class NumberConverter
    {
        public static string ConvertToNumber(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                // Null, empty or whitespace-only input yields zero with two decimals.
                return "0.00";
            }

            string cleanedInput = input.Replace(" ", ""); // 去除字符串中的所有空格

            int commaCount = CountOccurrences(cleanedInput, ',');
            int dotCount = CountOccurrences(cleanedInput, '.');

            string result;

            if (commaCount > 0 && dotCount > 0)
            {
                int commaIndex = cleanedInput.LastIndexOf(',');
                int dotIndex = cleanedInput.LastIndexOf('.');

                // With both marks present, the one appearing last is the decimal separator:
                // "1.234,56" becomes "1234.56", and "1,234.56" also becomes "1234.56".
                if (commaIndex > dotIndex)
                {
                    result = cleanedInput.Replace(".", "").Replace(",", ".");
                }
                else
                {
                    result = cleanedInput.Replace(",", "");
                }
            }
            else if (commaCount > 0)
            {
                // A lone comma is read as decimal, so "1,234" becomes "1.234"; several commas are
                // grouping, so "1,234,567" becomes "1234567".
                if (commaCount == 1)
                {
                    result = cleanedInput.Replace(",", ".");
                }
                else
                {
                    result = cleanedInput.Replace(",", "");
                }
            }
            else if (dotCount > 0)
            {
                // Dots follow the same rule: a single dot is kept, and several dots are all
                // dropped.
                if (dotCount == 1)
                {
                    result = cleanedInput;
                }
                else
                {
                    result = cleanedInput.Replace(".", "");
                }
            }
            else
            {
                result = cleanedInput;
            }

            Console.WriteLine("文字转换==>" + input + "==>" + result);
            return result;
        }

        private static int CountOccurrences(string str, char character)
        {
            int count = 0;
            foreach (char c in str)
            {
                if (c == character)
                {
                    count++;
                }
            }
            return count;
        }

    }
}
