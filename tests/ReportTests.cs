/*
 * Exercises report generation from a stored sample: building ReportDataV2 with parameters, sorted
 * rows, flags, ranges and interpretations, then filling the Word template with colours and a logo.
 * It also covers the colour rule on its own, the older V1 report path and the number parser.
 * StoreSample writes config and interpretation rows, then pushes an HL7 message through
 * MessageConvertor.ProcessingData so later calls read it back by UUID. The document tests save
 * temporary .docx files and reopen them with the Open XML SDK to inspect tables, header, image and
 * shading. Config changes such as the sort type are reset after use.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using Telrerix.Data;
using Telrerix.Data.convertor;
using Telrerix.Data.entity;
using Telrerix.Data.model;
using Telrerix.Utils;
using Telrerix.Utils.model;
using Xunit;
using static Telrerix.Tests.TestSupport;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Telrerix.Tests
{
    public class ReportTests
    {
        /// <summary>
        /// Sets the title, doctor and sort type 0, and saves high and low interpretation texts for
        /// ALT and GLU in en_us. The five observations cover a plain number, a '&gt;' prefix, a low
        /// value, a malformed '*3.0.5' and a '&lt;' prefix with no range. A random 8-character
        /// sequence number keeps each call's stored sample distinct.
        /// </summary>
        private static string StoreSample()
        {
            SetConfig("_report_title_", "Happy Paws Report");
            SetConfig("_Doctor_", "Dr. Chen");
            SetConfig("_SortType_", "0");
            var unscramble = DataHelp.getInstance().getDAO<Telrerix.Data.dao.UnscrambleDAO>();
            unscramble.Save(new Unscramble("ALT", "alt low", "alt high", "en_us"));
            unscramble.Save(new Unscramble("GLU", "glu low", "glu high", "en_us"));
            string msg = Hl7("R-1", "20251112131415", Guid.NewGuid().ToString("N").Substring(0, 8),
                "OBX|1|NM|Creatinine|CRE|123.4|umol/L|44-159|N",
                "OBX|2|ST|ALT|ALT|>1000|U/L|10-100|H",
                "OBX|3|NM|Glucose|GLU|2.1|mmol/L|3.9-6.1|L",
                "OBX|4|ST|Albumin|ALB|*3.0.5|g/L|25-40|N",
                "OBX|5|ST|Urea|BUN|<0.5|mmol/L||");
            // ProcessingData stores the parsed sample; the returned UUID is the key the report
            // builders look it up by.
            return MessageConvertor.ProcessingData(new HL7Model { IP = "ip", Message = msg }).UUID;
        }

        [Fact]
        public void ReportDataHoldsParametersFlagsRangesSortAndInterpretations()
        {
            string id = StoreSample();
            ReportDataV2 data = WordHelp.getReportData("en_us", id);

            // The template path is files/template/<language>.tpf under the current directory, so
            // the language argument picks the file.
            Assert.Equal(Path.Combine(Environment.CurrentDirectory, "files", "template", "en_us.tpf"), data.Template);
            Assert.True(File.Exists(data.Template));
            // CreateTime is formatted as year/month/day hour:minute, without seconds.
            Assert.Equal(new[] { "Happy Paws Report", "Dr. Chen", "R-1", "Bella", "Dog", "2025/11/12 13:14" },
                new[] { data.Parames["title"], data.Parames["Doctor"], data.Parames["SampleID"], data.Parames["Nickname"], data.Parames["PetType"], data.Parames["CreateTime"] });
            // With sort type 0 the items come back in tag order, not in OBX order.
            Assert.Equal(new[] { "ALB", "ALT", "BUN", "CRE", "GLU" }, data.items.Select(i => i.Tag));
            RowModel alb = data.items[0], alt = data.items[1], bun = data.items[2], glu = data.items[4];
            // Only the first row has startTag set. The malformed '*3.0.5' is still read as 30.5,
            // and '25-40' splits into Min 25 and Max 40.
            Assert.True(alb.startTag);
            Assert.Equal(30.5, alb.Result);
            Assert.Equal(new double?[] { 25, 40 }, new[] { alb.Min, alb.Max });
            // '>1000' keeps '>' in Flag and 1000 as the numeric Result. '<0.5' likewise gets '<',
            // and its empty range leaves Min null.
            Assert.Equal(">", alt.Flag);
            Assert.Equal(1000, alt.Result);
            Assert.Equal("<", bun.Flag);
            Assert.Null(bun.Min);
            // Only the high ALT and low GLU rows have interpretations; lines are numbered from 1
            // and use the text matching the flag. CRE at 123.4 within 44-159 is normal and gets
            // none.
            Assert.Equal(new[] { "1.ALT: alt high", "2.GLU: glu low" }, data.unscramble);

            // Sort type 1 puts GLU first; the setting goes back to 0 straight after so later
            // reports use the default order.
            SetConfig("_SortType_", "1");
            Assert.Equal("GLU", WordHelp.getReportData("en_us", id).items.First().Tag);
            SetConfig("_SortType_", "0");

            // stored numbers have a dot as decimal point, whatever the culture the report is made in
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // es-ES uses a comma as decimal separator, so this checks the stored '2.1' and range
            // bounds are parsed independently of the thread culture. The finally block restores
            // the culture even if the assertion fails.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("es-ES");
            try
            {
                glu = WordHelp.getReportData("en_us", id).items[4];
                Assert.Equal(new double?[] { 2.1, 3.9, 6.1 }, new double?[] { glu.Result, glu.Min, glu.Max });
            }
            finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }

            // an id that matches no stored sample gives a report without sample fields or items
            ReportDataV2 none = WordHelp.getReportData("en_us", "no-such-sample");
            Assert.False(none.Parames.ContainsKey("SampleID"));
            Assert.Empty(none.items);
        }

        [Fact]
        public void FilledTemplateHasFieldsTitleLogoAndColouredResultRows()
        {
            ReportDataV2 data = WordHelp.getReportData("en_us", StoreSample());
            // A 10x10 PNG logo is written to a temp file and passed last; 'L' and 'H' are the
            // marks written into low and high rows.
            string logo = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
            using (var bmp = new Bitmap(10, 10)) bmp.Save(logo, System.Drawing.Imaging.ImageFormat.Png);
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".docx");
            // fillTemplate returns a document whose SaveToFile writes the .docx that is reopened
            // read-only below.
            WordHelp.fillTemplate(data.Template, data, "L", "H", logo).SaveToFile(file);

            using (var doc = WordprocessingDocument.Open(file, false))
            {
                W.Body body = doc.MainDocumentPart.Document.Body;
                string all = string.Concat(body.Descendants<W.Text>().Select(t => t.Text));
                Assert.Contains("R-1", all);
                Assert.Contains("Bella", all);
                Assert.Contains("1.ALT: alt high", all);
                // The title is the whole text of the single header part.
                Assert.Equal("Happy Paws Report", string.Concat(doc.MainDocumentPart.HeaderParts.Single().Header.Descendants<W.Text>().Select(t => t.Text)));

                // The logo is the only drawing in the first table, and its embedded part decodes
                // back to the 10-pixel-wide source.
                var picture = body.Elements<W.Table>().First().Descendants<W.Drawing>().Single();
                var blip = picture.Descendants<DocumentFormat.OpenXml.Drawing.Blip>().Single();
                using (var image = System.Drawing.Image.FromStream(doc.MainDocumentPart.GetPartById(blip.Embed).GetStream()))
                    Assert.Equal(10, image.Width);
                // At 96 dpi one pixel is 9525 EMU, so 96 * 9525 = 914400 EMU: the 10-pixel logo is
                // drawn 96 pixels wide.
                Assert.Equal(96 * 9525L, picture.Descendants<DocumentFormat.OpenXml.Drawing.Wordprocessing.Extent>().Single().Cx.Value);

                // The third table holds the results: 2 header rows, then one row per item, so rows
                // 2 to 6 are ALB, ALT, BUN, CRE, GLU.
                var rows = body.Elements<W.Table>().ElementAt(2).Elements<W.TableRow>().ToList();
                Assert.Equal(2 + 5, rows.Count);
                string Cell(W.TableRow r, int i) => string.Concat(r.Elements<W.TableCell>().ElementAt(i).Descendants<W.Text>().Select(t => t.Text));
                string Colour(W.TableRow r) => r.Elements<W.TableCell>().First().Descendants<W.Color>().FirstOrDefault()?.Val?.Value;
                string Fill(W.TableRow r) => r.Descendants<W.Shading>().Select(x => x.Fill.Value).FirstOrDefault();
                W.TableRow alt = rows[3], cre = rows[5], glu = rows[6];
                // Cells hold the tag, the result joined with its unit, the flag mark and the raw
                // range text. High rows get red text and red shading.
                Assert.Equal(new[] { "ALT", ">1000U/L", "H", "10-100" }, Enumerable.Range(0, 4).Select(i => Cell(alt, i)));
                Assert.Equal(new[] { "FF0000", "FF0000" }, new[] { Colour(alt), Fill(alt) });
                // Low rows use 00B0F0 for both text and shading.
                Assert.Equal(new[] { "GLU", "2.1mmol/L", "L", "3.9-6.1" }, Enumerable.Range(0, 4).Select(i => Cell(glu, i)));
                Assert.Equal(new[] { "00B0F0", "00B0F0" }, new[] { Colour(glu), Fill(glu) });
                // A normal row has an empty flag cell, no text colour and 00B050 shading. BUN,
                // which has no range, gets no shading at all.
                Assert.Equal(new[] { "CRE", "", "44-159" }, new[] { Cell(cre, 0), Cell(cre, 2), Cell(cre, 3) });
                Assert.Equal(new string[] { null, "00B050" }, new[] { Colour(cre), Fill(cre) });
                Assert.Null(Fill(rows[4]));
            }
        }

        [Fact]
        public void GetColorFlagsLowNormalAndHighAgainstTheRange()
        {
            // GetColor compares Result with Min and Max and writes the matching mark into Trend.
            // It returns blue below Min, red above Max, and null within, where an earlier Trend is
            // cleared. A row without Min and Max also gives null.
            var low = new RowModel { Result = 1, Min = 2, Max = 3 };
            var normal = new RowModel { Result = 2.5, Min = 2, Max = 3, Trend = "x" };
            var high = new RowModel { Result = 4, Min = 2, Max = 3 };
            Assert.Equal(Color.FromArgb(0, 176, 240), DocumentFiller.GetColor(low, "L", "H"));
            Assert.Equal("L", low.Trend);
            Assert.Null(DocumentFiller.GetColor(normal, "L", "H"));
            Assert.Null(normal.Trend);
            Assert.Equal(Color.FromArgb(255, 0, 0), DocumentFiller.GetColor(high, "L", "H"));
            Assert.Equal("H", high.Trend);
            Assert.Null(DocumentFiller.GetColor(new RowModel { Result = 9 }, "L", "H"));
        }

        [Fact]
        public void OlderReportVersionFillsTableOneWithTheRawResults()
        {
            // The V1 builder keeps results as raw strings, formats ranges with two decimals and
            // exposes the OBX-3 name as TagName.
            ReportData data = WordDocumentHelpV1.getReportData("en_us", StoreSample());
            Assert.Equal(new[] { "ALB", "ALT", "BUN", "CRE", "GLU" }, data.items.Select(i => i.Tag));
            Assert.Equal(new[] { "*3.0.5", "10.00-100.00", "Glucose" }, new[] { data.items[0].Result, data.items[1].Range, data.items[4].TagName });

            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".docx");
            WordDocumentHelpV1.fillTemplate(data.Template, data).SaveToFile(file);
            using (var doc = WordprocessingDocument.Open(file, false))
            {
                // The second table has 4 leading rows and 13 item rows for the 5 items, so rows[4]
                // is the first item.
                var rows = doc.MainDocumentPart.Document.Body.Elements<W.Table>().ElementAt(1).Elements<W.TableRow>().ToList();
                Assert.Equal(4 + 13, rows.Count);
                // Row text joins the index, tag, name, raw result, range, flag and unit in cell
                // order.
                Assert.Equal("1ALBAlbumin*3.0.525.00-40.00Ng/L", string.Concat(rows[4].Descendants<W.Text>().Select(t => t.Text)));
                Assert.Contains("R-1", string.Concat(rows[0].Descendants<W.Text>().Select(t => t.Text)));
            }
        }

        /// <summary>
        /// Comma and dot act as thousands or decimal separator depending on the text. '1.234,5' and
        /// '1,234.5' both give 1234.5, a lone comma as in '2,5' is a decimal point, and repeated
        /// separators are thousands groups. Surrounding spaces are trimmed, and an empty string
        /// yields 0.
        /// </summary>
        [Theory]
        [InlineData("1.234,5", 1234.5)]
        [InlineData("1,234.5", 1234.5)]
        [InlineData("2,5", 2.5)]
        [InlineData("1,000,000", 1000000)]
        [InlineData("1.000.000", 1000000)]
        [InlineData(" 7 ", 7)]
        [InlineData("", 0)]
        public void UtilsNumberConverterReadsSeparators(string input, double expected)
        {
            Assert.Equal(expected, NumberConverter.ConvertToNumber(input));
        }

        [Fact]
        public void UtilsNumberConverterRejectsText()
        {
            // Text that is not a number throws FormatException instead of returning 0.
            Assert.Throws<FormatException>(() => NumberConverter.ConvertToNumber("abc"));
        }
    }
}
