/*
 * Reference range for one tag in psk_range, with numeric Min and Max bounds, a unit and a show
 * flag.
 */
using SqlSugar;
using System;

namespace Telrerix.Data.entity
{
    /// <summary>
    /// 项目结果参考范围类
    /// </summary>
    [SugarTable("psk_range")]
    public class ItemResultRange
    {
        /// <summary>
        /// Each new instance gets a fresh 32-character key without dashes and IsShow "1", so
        /// SaveAll inserts it as a new row unless another key is assigned.
        /// </summary>
        public ItemResultRange()
        {
            this.RangeUUID = Guid.NewGuid().ToString().Replace("-", "");
            this.IsShow = "1";
        }

        [SugarColumn(ColumnName = "RangeUUID", IsPrimaryKey = true, Length = 50)]
        public string RangeUUID { get; set; }

        [SugarColumn(ColumnName = "Tag", Length = 100)]
        public string Tag { get; set; }

        [SugarColumn(ColumnName = "Name", Length = 100)]
        public string Name { get; set; }

        [SugarColumn(ColumnName = "Min")]
        public double Min { get; set; }

        [SugarColumn(ColumnName = "Max")]
        public double Max { get; set; }

        /// <summary>
        /// The Unit property is stored in a column named Util, the same column name that psk_result
        /// uses.
        /// </summary>
        [SugarColumn(ColumnName = "Util", Length = 20)]
        public string Unit { get; set; }

        [SugarColumn(ColumnName = "IsShow", Length = 10)]
        public string IsShow { get; set; }
    }
}
