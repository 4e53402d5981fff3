/*
 * Sample header stored in psk_sample_info: identifiers, subject details, instrument data and
 * timestamps, one row per InfoUUID. SampleDAO filters and orders by CreateTime and looks up and
 * deletes rows by InfoUUID. RestoreFile reports CreateTime after an import.
 */
using SqlSugar;
using System;

namespace Telrerix.Data.entity
{
    /// <summary>
    /// 样本信息类
    /// </summary>
    [SugarTable("psk_sample_info")]
    public class Sample
    {

        /// <summary>
        /// Primary key used by SampleDAO.GetOne, DeleteOldData and Saveable; it is separate from
        /// the SampleID column below.
        /// </summary>
        [SugarColumn(ColumnName = "InfoUUID", IsPrimaryKey = true, Length = 50)]
        public string InfoUUID { get; set; }

        [SugarColumn(ColumnName = "SampleID", Length = 50)]
        public string SampleID { get; set; }

        /// <summary>
        /// Property PID is stored in column P_ID.
        /// </summary>
        [SugarColumn(ColumnName = "P_ID", Length = 40)]
        public string PID { get; set; }

        [SugarColumn(ColumnName = "SampleType", Length = 10)]
        public string SampleType { get; set; }

        /// <summary>
        /// Property Nickname is stored in column Name.
        /// </summary>
        [SugarColumn(ColumnName = "Name", Length = 200)]
        public string Nickname { get; set; }

        [SugarColumn(ColumnName = "Sex", Length = 10)]
        public string Sex { get; set; }

        [SugarColumn(ColumnName = "Age", Length = 100)]
        public string Age { get; set; }

        [SugarColumn(ColumnName = "Year", Length = 100)]
        public string Year { get; set; }

        /// <summary>
        /// Not nullable, so an unset value is DateTime.MinValue. SampleDAO's day window and
        /// newest-first ordering both use it.
        /// </summary>
        [SugarColumn(ColumnName = "CreateTime")]
        public DateTime CreateTime { get; set; }

        [SugarColumn(ColumnName = "SendTime")]
        public DateTime SendTime { get; set; }

        /// <summary>
        /// Declared as text rather than as a sized string column.
        /// </summary>
        [SugarColumn(ColumnName = "Remark",ColumnDataType = "text")]
        public string Remark { get; set; }

        [SugarColumn(ColumnName = "DiscID", Length = 100)]
        public string DiscID { get; set; }

        [SugarColumn(ColumnName = "MachineID", Length = 100)]
        public string MachineID { get; set; }

        [SugarColumn(ColumnName = "Version", Length = 100)]
        public string Version { get; set; }

        [SugarColumn(ColumnName = "MachineType", Length = 100)]
        public string MachineType { get; set; }

        [SugarColumn(ColumnName = "State")]
        public int State { get; set; }

        [SugarColumn(ColumnName = "Hospital", Length = 1000)]
        public string Hospital { get; set; }

        [SugarColumn(ColumnName = "Project", Length = 100)]
        public string Project { get; set; }

        [SugarColumn(ColumnName = "Signature", Length = 100)]
        public string Signature { get; set; }
        [SugarColumn(ColumnName = "PetVariety", Length = 100)]
        public string PetVariety { get; set; }

        [SugarColumn(ColumnName = "Kind", Length = 100)]
        public string Kind { get; set; }

        [SugarColumn(ColumnName = "PetOwner", Length = 100)]
        public string PetOwner { get; set; }
    }
}
