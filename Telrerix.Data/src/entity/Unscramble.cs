/*
 * Low and high texts for one key in one language, stored in psk_unscramble.
 */
using SqlSugar;

namespace Telrerix.Data.entity
{
    [SugarTable("psk_unscramble")]
    public class Unscramble
    {
        public Unscramble()
        {
        }
        /// <summary>
        /// The ID is the language, an underscore and the key: language "en" and key "k1" give
        /// "en_k1", so each key can exist once per language.
        /// </summary>
        public Unscramble(string key, string low, string high,string language):this()
        {
            this.ID = language + "_" + key;
            this.Key = key;
            this.Low = low;
            this.High = high;
            this.Language = language;
        }
        /// <summary>
        /// No Length is given, so DataHelp's default string length of 200 applies.
        /// </summary>
        [SugarColumn(ColumnName = "item_Id", IsPrimaryKey = true)]
        public string ID { get; set; }

        [SugarColumn(ColumnName = "key", Length = 20)]
        public string Key { get; set; }

        [SugarColumn(ColumnName = "low_txt", Length =1000)]
        public string Low { get; set; }

        [SugarColumn(ColumnName = "high_txt", Length = 1000)]
        public string High { get; set; }

        [SugarColumn(ColumnName = "language", Length = 10)]
        public string Language { get; set; }
    }
}
