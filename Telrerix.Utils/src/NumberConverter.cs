/*
 * Parses a number string whose decimal and thousands separators may each be a comma or a dot. It
 * rewrites the string into invariant-culture form and then parses it as a double. The public
 * method strips spaces, counts both separators with the counting helper, decides which one is the
 * decimal mark, and hands the normalized text to double.TryParse.
 */
using System;
using System.Globalization;

namespace Telrerix.Utils
{

    public static class NumberConverter
    {
        public static double ConvertToNumber(string input)
        {
            // Null, empty or whitespace-only input returns 0 instead of throwing.
            if (string.IsNullOrWhiteSpace(input))
                return 0;

            // 移除所有空格
            string cleanInput = input.Replace(" ", "");

            // 计算逗号和点的数量
            int commaCount = CountOccurrences(cleanInput, ',');
            int dotCount = CountOccurrences(cleanInput, '.');

            string normalized;

            // 情况1: 同时存在逗号和点
            if (commaCount > 0 && dotCount > 0)
            {
                // 找到最后一个逗号和点的位置
                int lastCommaIndex = cleanInput.LastIndexOf(',');
                // Whichever separator appears last is treated as the decimal mark. For "1.234,5"
                // the last comma (index 5) follows the last dot (index 1), giving "1234.5", while
                // "1,234.5" also gives "1234.5".
                int lastDotIndex = cleanInput.LastIndexOf('.');

                // 最后出现的通常是小数点
                if (lastCommaIndex > lastDotIndex)
                {
                    // 逗号是小数点，移除所有点(千位分隔符)，替换逗号为点
                    normalized = cleanInput.Replace(".", "").Replace(",", ".");
                }
                else
                {
                    // 点是小数点，移除所有逗号(千位分隔符)
                    normalized = cleanInput.Replace(",", "");
                }
            }
            // 情况2: 只有逗号
            else if (commaCount > 0)
            {
                // A lone comma is always read as decimal, so "1,234" parses as 1.234 rather than
                // 1234.
                if (commaCount == 1)
                {
                    // 单个逗号，可能是小数点
                    normalized = cleanInput.Replace(",", ".");
                }
                else
                {
                    // 多个逗号，全部移除(千位分隔符)
                    normalized = cleanInput.Replace(",", "");
                }
            }
            // 情况3: 只有点
            else if (dotCount > 0)
            {
                // 点本身就是小数点
                normalized = cleanInput;
                // 多个点，全部移除(千位分隔符)
                if (dotCount > 1)
                {
                    // With several dots all are dropped, so "1.234.567" becomes 1234567.
                    normalized = cleanInput.Replace(".", "");
                }
            }
            // 情况4: 没有分隔符
            else
            {
                normalized = cleanInput;
            }

            // 转换为数字
            if (double.TryParse(normalized, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double result))
                return result;

            // Reached when the normalized text still fails to parse, for example "12a".
            throw new FormatException($"无法将字符串 '{input}' 转换为数值");
        }

        // 计算字符出现次数的辅助方法
        private static int CountOccurrences(string str, char character)
        {
            int count = 0;
            foreach (char c in str)
            {
                if (c == character)
                    count++;
            }
            return count;
        }
    }
}
