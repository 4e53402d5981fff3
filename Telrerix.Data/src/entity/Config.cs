/*
 * Maps a string key to a string value in psk_config; keys hold at most 50 characters, including
 * any language suffix that ConfigDAO appends.
 */
using SqlSugar;

namespace Telrerix.Data.entity
{
    /// <summary>
    /// 系统配置类
    /// </summary>
    [SugarTable("psk_config")]
    public class Config
    {
        public Config()
        {
        }
        [SugarColumn(ColumnName = "Key", IsPrimaryKey = true, Length = 50)]
        public string Key { get; set; }

        [SugarColumn(ColumnName = "Value", Length = 1000)]
        public string Value { get; set; }
    }
}
