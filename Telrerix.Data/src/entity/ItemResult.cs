/*
 * One measured item of a sample's result in psk_result, which the v_psk_result view exposes for
 * listing. Rows are linked to their sample by the SampleID string, which ItemResultDAO uses for
 * filtering and deletion.
 */
using Telrerix.Api;
using SqlSugar;
using System;

namespace Telrerix.Data.entity
{
    /// <summary>
    /// 项目结果类
    /// </summary>
    [SugarTable("psk_result")]
    public class ItemResult : ICompareObject
    {
        [SugarColumn(ColumnName = "ResultUUID", IsPrimaryKey = true, Length = 50)]
        public string ResultUUID { get; set; }

        [SugarColumn(ColumnName = "SampleID", Length = 50)]
        public string SampleID { get; set; }

        /// <summary>
        /// Seq sets the ascending order of ItemResultDAO.GetListBySample.
        /// </summary>
        [SugarColumn(ColumnName = "Seq", Length = 100)]
        public long Seq { get; set; }

        [SugarColumn(ColumnName = "Tag",Length =100)]
        public string Tag { get; set; }

        [SugarColumn(ColumnName = "TagName", Length = 100)]
        public string TagName { get; set; }

        [SugarColumn(ColumnName = "Range", Length = 100)]
        public string Range { get; set; }

        [SugarColumn(ColumnName = "Trend", Length = 4)]
        public string Trend { get; set; }

        [SugarColumn(ColumnName = "Result", Length = 20)]
        public string Result { get; set; }

        [SugarColumn(ColumnName = "Util", Length = 20)]
        public string Util { get; set; }

        /// <summary>
        /// Identity used through ICompareObject; returning TagName means comparisons go by TagName.
        /// </summary>
        public string getCustomID()
        {
            return this.TagName;
        }
    }
}
