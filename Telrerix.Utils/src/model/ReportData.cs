/*
 * Holds the data passed from report building to template filling. ReportDataV2 carries the
 * form-field values, the parsed item rows and numbered interpretation lines; ReportData is the
 * older shape with string-valued Items. RowModel stores a parsed result with its optional bounds
 * and gets its lookup code from its tag.
 */
using Telrerix.Api;
using System;
using System.Collections.Generic;

namespace Telrerix.Utils.model
{
    public class ReportDataV2
    {
        /// <summary>
        /// Filled by getReportData, then sorted, then read again to build the unscramble lines.
        /// </summary>
        public List<RowModel> items = new List<RowModel>();
        /// <summary>
        /// Each entry already carries its 1-based number prefix; fillTemplate joins the entries
        /// into the "jd" field.
        /// </summary>
        public List<string> unscramble = new List<string>();

        public ReportDataV2()
        {
            // Parames is created here so callers can Add to it at once; a second Add of the same
            // key throws.
            this.Parames = new Dictionary<string, string>();

        }
        /// <summary>
        /// 报告参数key-value
        /// </summary>
        public Dictionary<string, string> Parames { get; set; }

        /// <summary>
        /// 报告模板
        /// </summary>
        public string Template { get; set; }
    }

    public class ReportData
    {
        public List<Items> items = new List<Items>();

        public ReportData()
        {
            this.Parames = new Dictionary<string, string>();

        }
        /// <summary>
        /// 报告参数key-value
        /// </summary>
        public Dictionary<string, string> Parames { get; set; }

        /// <summary>
        /// 报告模板
        /// </summary>
        public string Template { get; set; }
    }
    public class RowModel : ICompareObject
    {
        /// <summary>
        /// 序号
        /// </summary>
        public long Serial { get; set; }
        /// <summary>
        /// 项目编码
        /// </summary>
        public string Tag { get; set; }
        /// <summary>
        /// 结果标志"<" or ">"
        /// </summary>
        public string Flag { get; set; }
        /// <summary>
        /// 报告结果
        /// </summary>
        public double Result { get; set; }
        /// <summary>
        /// 最小值
        /// </summary>
        public double? Min { get; set; }
        /// <summary>
        /// 最大值
        /// </summary>
        public double? Max { get; set; }
        /// <summary>
        /// 单位
        /// </summary>
        public string Unit { get; set; }
        /// <summary>
        /// 趋势
        /// </summary>
        public string Trend { get; set; }
        /// <summary>
        /// 是否是星号结果
        /// </summary>
        public bool startTag { get; set; }

        public RowModel()
        {
            this.startTag = false;
        }

        /// <summary>
        /// Returns the text inside the first pair of parentheses, e.g. "ALT(GPT)" gives "GPT".
        /// Otherwise it returns the tag with all parentheses removed, e.g. "A(B" gives "AB". A null
        /// Tag makes Regex.Match throw.
        /// </summary>
        public string getTagString()
        {
            System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(@"\(([^)]*)\)");
            var match = reg.Match(this.Tag);
            if (match.Success)
            {
                return match.Groups[1].Value;
            }
            else
            {
                return this.Tag.Replace("(", "").Replace(")", "");
            }
        }
    }
}
