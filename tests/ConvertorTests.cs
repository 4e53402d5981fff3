/*
 * Tests MessageConvertor and DataHelp against the shared test database. They cover parsing an HL7
 * ORU^R01 result into a Result with its sample and items, storing it with trend arrows, the
 * _lis_repeat_ rule on storing the same result again, and backup and restore. The Hl7 helper from
 * TestSupport builds the message text. Random sequence numbers keep each test's UUIDs apart from
 * other rows in the database.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using Telrerix.Data;
using Telrerix.Data.convertor;
using Telrerix.Data.dao;
using Telrerix.Data.entity;
using Telrerix.Data.model;
using Xunit;
using static Telrerix.Tests.TestSupport;

namespace Telrerix.Tests
{
    public class ConvertorTests
    {
        [Fact]
        public void LisProtocalReadsSampleAndItemsAtTheirHl7Positions()
        {
            string msg = Hl7("S001", "20250102030405", "71",
                "OBX|1|NM|Glucose|GLU|5.5|mmol/L|3.9-6.1|N",
                "OBX|2|ST|Note|NOTE|clear||abc|");
            Result r = MessageConvertor.LisProtocal("10.0.0.9", msg);

            // Each Sample field is read from a fixed place in the message. The stored MachineType
            // is lowercase although the message carries AnalyserX.
            Assert.Equal("S001", r.Sample.SampleID);
            Assert.Equal("analyserx", r.Sample.MachineType);
            Assert.Equal("M01", r.Sample.MachineID);
            Assert.Equal("Serum", r.Sample.SampleType);
            Assert.Equal("CHEM", r.Sample.Project);
            Assert.Equal("Bella", r.Sample.Nickname);
            Assert.Equal("F", r.Sample.Sex);
            Assert.Equal("Dog", r.Sample.Kind);
            Assert.Equal("3", r.Sample.Age);
            Assert.Equal("T", r.Sample.DiscID);
            Assert.Equal("P", r.Sample.Version);
            Assert.Equal("CN", r.Sample.Hospital);
            Assert.Equal(new DateTime(2025, 1, 2, 3, 4, 5), r.Sample.CreateTime);
            // The UUID is the MD5 of the machine type as sent, the machine id and the MSH-13
            // sequence, here AnalyserX + M01 + 71. The sample's InfoUUID repeats it.
            Assert.Equal(Telrerix.Api.MD5Utils.encryption("AnalyserXM0171"), r.UUID);
            Assert.Equal(r.UUID, r.Sample.InfoUUID);
            // without a sequence number (MSH-13) the observation time tells messages apart
            Assert.NotEqual(MessageConvertor.LisProtocal("ip", Hl7("S001", "20250102030405", "")).UUID,
                MessageConvertor.LisProtocal("ip", Hl7("S001", "20250102040405", "")).UUID);

            Assert.Equal(2, r.Items.Count);
            ItemResult glu = r.Items[0];
            // Numeric (NM) values and ranges come back with two decimals: 5.5 becomes 5.50 and
            // 3.9-6.1 becomes 3.90-6.10. Seq is a long, and each item's SampleID holds the result
            // UUID rather than the sample's own ID.
            Assert.Equal(new object[] { 1L, "GLU", "Glucose", "5.50", "mmol/L", "3.90-6.10", "N", r.UUID },
                new object[] { glu.Seq, glu.Tag, glu.TagName, glu.Result, glu.Util, glu.Range, glu.Trend, glu.SampleID });
            // The ST item keeps its text as sent, for both the value and the range abc.
            Assert.Equal(new[] { "clear", "abc" }, new[] { r.Items[1].Result, r.Items[1].Range });
        }

        [Fact]
        public void LisProtocalGivesNullForOtherMessageTypesAndBrokenText()
        {
            // A QRY^Q02 message and text that is not HL7 both give null instead of throwing.
            Assert.Null(MessageConvertor.LisProtocal("ip", Hl7("S1", "20250102030405", "1").Replace("ORU^R01", "QRY^Q02")));
            Assert.Null(MessageConvertor.LisProtocal("ip", "not an hl7 message"));
        }

        [Fact]
        public void ProcessingDataStoresTheResultWithArrowsForBoundedValues()
        {
            // _lis_repeat_ at 0 lets the same result be stored again, so rows left by earlier runs
            // cannot block this save.
            SetConfig("_lis_repeat_", "0");
            string msg = Hl7("S002", "20250203040506", Guid.NewGuid().ToString("N").Substring(0, 8),
                "OBX|1|ST|Glucose|GLU|>30.0|mmol/L|3.9-6.1|",
                "OBX|2|ST|Albumin|ALB|<1.0|g/L|2-4|",
                "OBX|3|NM|Urea|BUN|7|mmol/L|2-8|N");
            Result r = MessageConvertor.ProcessingData(new HL7Model { IP = "ip", Message = msg });

            Assert.NotNull(r);
            Assert.Equal("Bella", DataHelp.getInstance().getDAO<SampleDAO>().GetOne(r.UUID).Nickname);
            DataTable rows = DataHelp.getInstance().getDAO<ItemResultDAO>().GetListBySample(r.UUID);
            // Read in Seq order, >30.0 gets ↑ and <1.0 gets ↓, while the NM value 7 keeps the N
            // flag sent with it.
            Assert.Equal(new[] { "↑", "↓", "N" }, rows.Rows.Cast<DataRow>().Select(x => (string)x["Trend"]));
        }

        [Fact]
        public void RepeatRuleDecidesWhetherTheSameResultIsStoredAgain()
        {
            string msg = Hl7("S003", "20250304050607", Guid.NewGuid().ToString("N").Substring(0, 8), "OBX|1|NM|Urea|BUN|7|mmol/L|2-8|N");
            SetConfig("_lis_repeat_", "0");
            Result first = MessageConvertor.LisProtocal("ip", msg);
            // With the rule at 0, saving the same message twice succeeds both times.
            Assert.True(MessageConvertor.saveNewResult(first));
            Assert.True(MessageConvertor.saveNewResult(MessageConvertor.LisProtocal("ip", msg)));

            SetConfig("_lis_repeat_", "1");
            try
            {
                // With the rule at 1, the identical result is refused. One with a new sample ID,
                // item name and machine type, and so a new UUID, is still stored.
                Assert.False(MessageConvertor.saveNewResult(MessageConvertor.LisProtocal("ip", msg)));
                Result other = MessageConvertor.LisProtocal("ip", msg.Replace("S003", "S004").Replace("|Urea|", "|Urea2|").Replace("|AnalyserX|", "|AnalyserY|"));
                Assert.True(MessageConvertor.saveNewResult(other));
            }
            finally { SetConfig("_lis_repeat_", "0"); }
            // Two saves under the same UUID still leave one item row, so storing again does not
            // add a second row.
            Assert.Single(DataHelp.getInstance().getDAO<ItemResultDAO>().GetListBySample(first.UUID).Rows.Cast<DataRow>());
        }

        [Fact]
        public void CopyThenRestoreBringsTheDatabaseBack()
        {
            SampleDAO samples = DataHelp.getInstance().getDAO<SampleDAO>();
            var s = new Sample { InfoUUID = Guid.NewGuid().ToString("N"), SampleID = "B1", CreateTime = DateTime.Now, SendTime = DateTime.Now };
            samples.SaveOne(s);
            string bak = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".bak");
            // Copy writes a backup file. After the sample is deleted, Restore from that file
            // returns opt_success and the row is back.
            Assert.True(DataHelp.getInstance().Copy(bak));
            samples.DeleteOldData(s.InfoUUID);
            Assert.Null(samples.GetOne(s.InfoUUID));

            Assert.Equal("opt_success", DataHelp.getInstance().Restore(bak));
            Assert.Equal("B1", samples.GetOne(s.InfoUUID).SampleID);
        }

        [Fact]
        public void RestoreOfAnExportFileImportsItsGbkMessage()
        {
            string seq = Guid.NewGuid().ToString("N").Substring(0, 8);
            string msg = Hl7("导出1", "20250405060708", seq, "OBX|1|NM|血糖|GLU|5.5|mmol/L|3.9-6.1|N");
            byte[] gbk = Encoding.GetEncoding("GBK").GetBytes(msg);
            // The export file holds Base64 of the GBK-encoded message, framed by the MLLP start
            // byte 0x0B and the end bytes 0x1C 0x0D.
            byte[] framed = new byte[] { 0x0B }.Concat(gbk).Concat(new byte[] { 0x1C, 0x0D }).ToArray();
            string file = Path.Combine(Path.GetTempPath(), seq + ".txt");
            File.WriteAllText(file, Convert.ToBase64String(framed));

            // The text it returns comes from MultiLanguage (WPF), which is not on this platform.
            DataHelp.getInstance().Restore(file);

            // Importing stores the message under the usual UUID, the MD5 of AnalyserX, M01 and the
            // sequence. The Chinese sample ID and item name survive the GBK decoding.
            Sample stored = DataHelp.getInstance().getDAO<SampleDAO>().GetOne(Telrerix.Api.MD5Utils.encryption("AnalyserXM01" + seq));
            Assert.Equal("导出1", stored.SampleID);
            Assert.Equal("血糖", DataHelp.getInstance().getDAO<ItemResultDAO>().GetListBySample(stored.InfoUUID).Rows[0]["TagName"]);
        }
    }
}
