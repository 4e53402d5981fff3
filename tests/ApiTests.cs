/*
 * Checks helpers of Telrerix.Api one at a time: number formatting that ignores the thread culture,
 * reading comma and dot separators into a plain number, the tag comparer Sort1, the MD5 helper and
 * writing a Base64 PNG to disk.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading;
using Telrerix.Api;
using Xunit;

namespace Telrerix.Tests
{
    public class ApiTests
    {
        /// <summary>
        /// A minimal ICompareObject with nothing but a tag, which is enough for Sort1 to order it.
        /// </summary>
        class Tagged : ICompareObject
        {
            public Tagged(string tag) { Tag = tag; }
            public string Tag { get; }
        }

        [Fact]
        public void NumberUtilsFormatsAndKeepsOnlyTheLastDecimalPoint()
        {
            Assert.Equal("1234.50", NumberUtils.format("1234.5"));
            Assert.Equal("12.34", NumberUtils.RemoveNonLastDecimalPoints("1.2.34"));
            Assert.Equal("42", NumberUtils.RemoveNonLastDecimalPoints("42"));

            // the same text under any culture: a dot as decimal point and no group separators
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // de-DE uses a comma as its decimal separator, so switching to it shows that the
            // string and double overloads both still give a dot. The finally block restores the
            // culture for other tests on this thread.
            try
            {
                foreach (string name in new[] { "de-DE", "en-US" })
                {
                    Thread.CurrentThread.CurrentCulture = new CultureInfo(name);
                    Assert.Equal("1234.50", NumberUtils.format("1234.5"));
                    Assert.Equal("1234.50", NumberUtils.format(1234.5));
                }
            }
            finally { Thread.CurrentThread.CurrentCulture = culture; }
        }

        /// <summary>
        /// The expectations show the rules: a single comma, or one after dots, is the decimal point
        /// (3,5 and 1.234,56), a separator that repeats only groups digits (1,234,567 and
        /// 1.234.567), and blank input gives 0.00.
        /// </summary>
        [Theory]
        [InlineData("1.234,56", "1234.56")]
        [InlineData("1,234.56", "1234.56")]
        [InlineData("3,5", "3.5")]
        [InlineData("1,234,567", "1234567")]
        [InlineData("1.234.567", "1234567")]
        [InlineData("7.25", "7.25")]
        [InlineData("  ", "0.00")]
        public void NumberConverterReadsCommaAndDotSeparators(string input, string expected)
        {
            Assert.Equal(expected, Telrerix.Api.NumberConverter.ConvertToNumber(input));
        }

        [Fact]
        public void Sort1PutsKnownTagsInTheirOrderThenUnknownByTag()
        {
            // GLU sorts before CRE in Sort1's fixed order, and both come before the tags it does
            // not know, AA and ZZ, which follow alphabetically.
            var list = new List<ICompareObject> { new Tagged("ZZ"), new Tagged("CRE"), new Tagged("AA"), new Tagged("GLU") };
            list.Sort(Sort1.Instance);
            Assert.Equal(new[] { "GLU", "CRE", "AA", "ZZ" }, list.ConvertAll(t => t.Tag));
        }

        [Fact]
        public void Md5MatchesTheKnownDigest()
        {
            // The well-known MD5 of 123456, expected as uppercase hex with no separators.
            Assert.Equal("E10ADC3949BA59ABBE56E057F20F883E", MD5Utils.encryption("123456"));
        }

        [Fact]
        public void Base64StringToImageWritesAReadablePng()
        {
            string base64;
            using (var bmp = new Bitmap(3, 2))
            using (var ms = new MemoryStream())
            {
                // One red pixel at (1, 1) lets the test check that pixel data, not just the size,
                // survives the round trip.
                bmp.SetPixel(1, 1, Color.Red);
                bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                base64 = Convert.ToBase64String(ms.ToArray());
            }
            // A new GUID under the temp folder does not exist yet, so Base64StringToImage has to
            // create the directory before writing a.png into it.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Telrerix.Api.Image.Base64StringToImage(dir, "a.png", base64);
            using (var read = new Bitmap(Path.Combine(dir, "a.png")))
            {
                Assert.Equal(3, read.Width);
                Assert.Equal(Color.Red.ToArgb(), read.GetPixel(1, 1).ToArgb());
            }
        }
    }
}
