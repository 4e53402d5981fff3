using Telrerix.Api;
using System;

namespace Telrerix.Utils.model
{
    public class Items : ICompareObject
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
        /// 项目名
        /// </summary>
        public string TagName { get; set; }
        /// <summary>
        /// 报告结果"<" or ">"
        /// </summary>
        public string Result { get; set; }
        /// <summary>
        /// 单位
        /// </summary>
        public string Unit { get; set; }
        /// <summary>
        /// 正常值范围
        /// </summary>
        public string Range { get; set; }
        /// <summary>
        /// 趋势
        /// </summary>
        public string Trend { get; set; }
    }
}
