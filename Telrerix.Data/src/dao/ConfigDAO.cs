/*
 * Reads and writes psk_config key/value rows, letting a language-suffixed key override the plain
 * one, and derives the list sort order from one stored setting.
 */
using Telrerix.Api;
using Telrerix.Data.compares;
using Telrerix.Data.entity;
using Telrerix.Resource;
using SqlSugar;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telrerix.Data.dao
{
    public class ConfigDAO
    {
        /// <summary>
        /// Config key whose integer value selects the comparer in GetIComparer.
        /// </summary>
        public const string SortType = "_SortType_";
        public Config GetConfigByName(string arg)
        {
            // arg must not be null, since Trim is called on it.
            arg = arg.Trim();
            SqlSugarClient db = DataHelp.getInstance().Client;
            string language = MultiLanguage.Language;
            if (!string.IsNullOrEmpty(language)) {
                language = language.Trim();
            }
            // Language-specific key: arg "_SortType_" with language "en" gives "_SortType_en"; a
            // null language leaves lkey equal to arg.
            string lkey = arg + language;

            // Descending key order puts the longer suffixed key before the plain one, so the
            // language-specific row wins when both exist.
            List<Config> list = db.Queryable<Config>().Where(c=> c.Key == arg || c.Key == lkey).OrderBy(c=>c.Key,OrderByType.Desc).Take(1)
                .ToList();
            if (list.Count <= 0)
                return null;
            return list[0];
        }

        public bool saveOrUpdate(List<Config> list)
        {
            return DataHelp.getInstance().Client.Saveable<Config>(list).ExecuteCommand() > 0;
        }

        /// <summary>
        /// Unlike the list overload, exceptions are logged and reported as false.
        /// </summary>
        public bool saveOrUpdate(Config config)
        {
            try
            {
                return DataHelp.getInstance().Client.Saveable<Config>(config).ExecuteCommand() > 0;
            }
            catch (Exception e)
            {
                LogUtils.Error(GetType(), e);
                return false;
            }
        }

        public IComparer<ICompareObject> GetIComparer()
        {
            Config config = this.GetConfigByName(ConfigDAO.SortType);
            int value = 0;
            try
            {
                // A missing row leaves config null, so reading Value throws; that case and an
                // unparseable value both fall back to 0. Zero gives ascending order; any other
                // integer gives descending.
                value = Convert.ToInt32(config.Value);
            }
            catch
            {
                value = 0;
            }
            if (value == 0)
            {
                return new AscComparable();
            }
            else
            {
                return new DescComparable();
            }
        }
    }
}
