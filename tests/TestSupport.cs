using System;
using System.Reflection;
using System.Text;
using Telrerix.Data;
using Telrerix.Data.dao;
using Telrerix.Data.entity;
using Telrerix.Resource;
using Xunit;

// The tests share one database (DataHelp's access/infos.ngdb in the test output), so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Telrerix.Tests
{
    static class TestSupport
    {
        /// <summary>Sets a configuration entry as the settings pages do.</summary>
        public static void SetConfig(string key, string value)
        {
            DataHelp.getInstance().getDAO<ConfigDAO>().saveOrUpdate(new Config { Key = key, Value = value });
        }

        /// <summary>
        /// The language key the screens set through MultiLanguage.SwitchLanguage, which needs WPF
        /// (not on this platform).
        /// </summary>
        public static void SetLanguage(string key)
        {
            typeof(MultiLanguage).GetField("_languageKey", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, key);
        }

        public static string Hl7(string sampleId, string time, string seqNumber, params string[] obx)
        {
            var sb = new StringBuilder();
            sb.Append("MSH|^~\\&|AnalyserX|M01|||" + time + "||ORU^R01|1|P^T|2.4|" + seqNumber + "||||CN\r");
            sb.Append("PID|1|" + sampleId + "|||Smith^Bella||20200101|F||||||||||Dog|||||||||||||3\r");
            sb.Append("OBR|1|CHEM|" + sampleId + "||||" + time + "||||||||Serum\r");
            foreach (string line in obx) sb.Append(line + "\r");
            return sb.ToString();
        }

        public static byte[] Bytes(string text) { return Encoding.UTF8.GetBytes(text); }
    }
}
