/*
 * One psk_expression row, keyed by ExpressionUUID, with a searchable Key, the expression text in a
 * text column and an integer Decimal setting.
 */
using SqlSugar;
using System;
namespace Telrerix.Data.entity
{
    [SugarTable("psk_expression")]
    public class Expression
    {
        [SugarColumn(ColumnName = "ExpressionUUID",IsPrimaryKey = true, Length =50)]
        public string ExpressionUUID { get; set; }

        [SugarColumn(ColumnName = "Key", Length = 100)]
        public string Key { get; set; }

        [SugarColumn(ColumnName = "Exp",ColumnDataType="text")]
        public string Exp { get; set; }

        [SugarColumn(ColumnName = "Decimal")]
        public int Decimal { get; set; }
    }
}
