/*
 * Checks how several analyser drivers turn received bytes into a Result. The inputs cover
 * positional field reading, a GBK frame of '#'-separated fields, a message that must be accepted
 * while a query is rejected, specimen text in the shared convertor, and segment splitting. Each
 * test builds its text inline or through TestSupport.Hl7 and Bytes, hands the byte array and a
 * count to a driver's ResultFactory, and compares the sample fields and items it gets back.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using Telrerix.Data.convertor;
using Telrerix.Data.model;
using Xunit;
using static Telrerix.Tests.TestSupport;

namespace Telrerix.Tests
{
    public class DriverTests
    {
        /// <summary>
        /// Produces a real, decodable PNG (a blank 2x2 bitmap) as Base64, so the ED observation
        /// carries image data the driver can write out as a file.
        /// </summary>
        private static string PngBase64()
        {
            using (var bmp = new Bitmap(2, 2))
            using (var ms = new MemoryStream())
            {
                bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        /// <summary>
        /// Fields are read by position, not by name. The sending-facility 'IDX-1' comes back as
        /// MachineType 'IDX_1' with the dash replaced, PID sex 'M' maps to 'Male', and the OBR
        /// specimen fills both SampleType and Kind.
        /// </summary>
        [Fact]
        public void Idiot01ReadsFieldsByPositionAndWritesEdImages()
        {
            // OBX 1 is numeric with 'H' and gets trend ↑. OBX 2 has an empty result field but a
            // value in a later field, which the expected 'ALB:12.5:↓' shows is read instead. The
            // IS entries fill Project and Age ('3岁' becomes '3'), and OBX 5 is the ED image.
            string text = "MSH|^~\\&|a2|IDX-1|a4|a5|20261218101010|a7|a8|MID9\r\n"
                + "PID|1|N-7|||Rex|||M\r\n"
                + "OBR|1||||||||||||||Serum\r\n"
                + "OBX|1|NM|1^GLU||5.2|mmol/L|3.9-6.1|H\r\n"
                + "OBX|2|NM|2^ALB||||20-40|L|||12.5\r\n"
                + "OBX|3|IS|3^Test Mode||Chem\r\n"
                + "OBX|4|IS|4^Age||3岁\r\n"
                + "OBX|5|ED|5^Hist||" + PngBase64() + "\r\n";
            Result r = idiot01.idiot01Help.ResultFactory("", Bytes(text), Bytes(text).Length, "ip");

            Assert.Equal(new[] { "N-7", "Rex", "Male", "Serum", "Serum", "IDX_1", "MID9", "Chem", "3" },
                new[] { r.Sample.SampleID, r.Sample.Nickname, r.Sample.Sex, r.Sample.SampleType, r.Sample.Kind, r.Sample.MachineType, r.Sample.MachineID, r.Sample.Project, r.Sample.Age });
            Assert.Equal(new DateTime(2026, 12, 18, 10, 10, 10), r.Sample.CreateTime);
            // Only the two numeric observations become items; the IS and ED entries are absent
            // from the list.
            Assert.Equal(new[] { "GLU:5.2:↑", "ALB:12.5:↓" }, r.Items.Select(i => i.Tag + ":" + i.Result + ":" + i.Trend));
            // The ED entry is saved as a PNG under thumbs/<result UUID>/ relative to the current
            // directory, named after the OBX-3 text after the '^'.
            Assert.True(File.Exists(Path.Combine(Environment.CurrentDirectory, "thumbs", r.UUID, "Hist.png")));

            // Only the PID sex field changes, checking that 'F' maps to 'Female'.
            string female = text.Replace("|||M\r", "|||F\r");
            Assert.Equal("Female", idiot01.idiot01Help.ResultFactory("", Bytes(female), Bytes(female).Length, "ip").Sample.Sex);
        }

        /// <summary>
        /// Builds 10 'H' header bytes, 22 '#'-joined GBK fields and 5 'E' trailer bytes, copied
        /// into a larger zero-filled buffer. Count returns the real message length. Field 0 is the
        /// sample id, 2 the sample type, 3 the nickname, 4 the sex code, 18 the time, 20 the tag
        /// and 21 the result, as the assertions read them.
        /// </summary>
        private static byte[] Idiot02Frame(string result, int bufferSize, out int count)
        {
            var fields = Enumerable.Range(0, 22).Select(i => "f" + i).ToArray();
            fields[0] = "N-88"; fields[2] = "血清"; fields[3] = "旺财"; fields[4] = "2";
            fields[18] = "2026-12-18 10:20:30"; fields[20] = "GLU"; fields[21] = result;
            byte[] message = Enumerable.Repeat((byte)'H', 10).Concat(Encoding.GetEncoding("GBK").GetBytes(string.Join("#", fields)))
                .Concat(Enumerable.Repeat((byte)'E', 5)).ToArray();
            byte[] buffer = new byte[bufferSize];
            Array.Copy(message, buffer, message.Length);
            count = message.Length;
            return buffer;
        }

        [Fact]
        public void Idiot02ReadsTheGbkFieldsOfTheBytesReceivedOnly()
        {
            // Only count of the 102400 bytes are filled; the expected '6.2' shows the zero padding
            // after count is not read into the last field. Sex code '2' maps to 'Female'.
            byte[] buffer = Idiot02Frame("6.2", 102400, out int count);
            Result r = idiot02.Idiot02.ResultFactory("", buffer, count, "ip");
            Assert.Equal(new[] { "N-88", "旺财", "Female", "血清", "GLU", "6.2" },
                new[] { r.Sample.SampleID, r.Sample.Nickname, r.Sample.Sex, r.Sample.SampleType, r.Items[0].Tag, r.Items[0].Result });
            Assert.Equal(new DateTime(2026, 12, 18, 10, 20, 30), r.Sample.CreateTime);

            // A result of 'No Sample' is kept as an item but with an empty result string.
            buffer = Idiot02Frame("No Sample", 102400, out count);
            Assert.Equal("", idiot02.Idiot02.ResultFactory("", buffer, count, "ip").Items[0].Result);
        }

        /// <summary>
        /// MSH-4 'U5160' becomes MachineID; the PID carries the name as components, the species in
        /// a later field and the age as its last field.
        /// </summary>
        private const string U5160Message = "MSH|^~\\&|TALROLIO|U5160|||20261218102000||ORU^R01|5|P^T|2.3.1|3||||CN\r"
            + "PID|1|X|||Wu^Mimi||20200101|F||||||||||Dog|||||||||||||2\r"
            + "OBR|1|Chem|T-55||||20261218102000||||||||Urine\r"
            + "OBX|1|NM|Albumin|ALB|30.5|g/L|25-40|N\r";

        [Fact]
        public void U5160ReadsTheSampleFromItsHl7Message()
        {
            // This driver gets the message as a string as well as the bytes.
            Result r = TALROLIO.TALROLIOHelp.ResultFactory(U5160Message, Bytes(U5160Message), Bytes(U5160Message).Length, "ip");

            Assert.Equal(new[] { "T-55", "Mimi", "F", "Dog", "2", "Urine", "Chem", "talrolio", "U5160" },
                new[] { r.Sample.SampleID, r.Sample.Nickname, r.Sample.Sex, r.Sample.Kind, r.Sample.Age, r.Sample.SampleType, r.Sample.Project, r.Sample.MachineType, r.Sample.MachineID });
            Assert.Equal(new DateTime(2026, 12, 18, 10, 20, 0), r.Sample.CreateTime);
            // OBX-4 'ALB' is used as the tag rather than 'Albumin', and the range '25-40' is
            // rewritten with two decimals.
            Assert.Equal("ALB:30.5:25.00-40.00", r.Items.Single().Tag + ":" + r.Items[0].Result + ":" + r.Items[0].Range);

            // Changing the message type to QRY^Q02 makes the factory return null, so only result
            // messages produce a Result.
            string query = U5160Message.Replace("ORU^R01", "QRY^Q02");
            Assert.Null(TALROLIO.TALROLIOHelp.ResultFactory(query, Bytes(query), Bytes(query).Length, "ip"));
        }

        [Fact]
        public void MessageConvertorKeepsSampleTypesWithDelimiterLetters()
        {
            // Only the OBR specimen is swapped for 'Urine'; LisProtocal must return it unchanged.
            Result r = MessageConvertor.LisProtocal("ip", Hl7("S-T1", "20250102030405", "8").Replace("|Serum\r", "|Urine\r"));
            Assert.Equal("Urine", r.Sample.SampleType);
        }

        [Fact]
        public void AldedexSplitsTheMessageIntoSegmentsAndRepeatedSegments()
        {
            Dictionary<string, object> dic = Aldedex.TextAnalysis.getHL7Entity("\u000bMSH|^~\\&|AL-1\rPID|1||P3\rOBX|1|NM|GLU||5\rOBX|2|NM|ALB||30\r");
            Assert.Equal("AL-1", ((Dictionary<int, string>)dic["MSH"])[2]);
            // Empty fields are left out rather than stored as empty strings, so PID index 2 is
            // absent.
            Assert.False(((Dictionary<int, string>)dic["PID"]).ContainsKey(2));
            var obx = (List<Dictionary<int, string>>)dic["OBX"];
            Assert.Equal(new[] { "GLU", "ALB" }, obx.Select(o => o[3]));
        }
    }
}
