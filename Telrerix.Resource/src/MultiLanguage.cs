using System;
using System.Collections.Generic;
using System.Windows;
using System.Linq;

namespace Telrerix.Resource
{
    /// <summary>
    /// Static language switcher: the dictionary given to Init maps each language key to the URI of
    /// a resource dictionary, and switching swaps that dictionary into the application's resources.
    /// </summary>
    public class MultiLanguage
    {
        public static List<string> Languages { get; set; }

        /// <summary>
        /// URI last applied by SwitchLanguage with isSwitch true, used to detect a repeat switch.
        /// </summary>
        private static string _language;

        /// <summary>
        /// Key from the latest SwitchLanguage call that saw a new URI, set even when isSwitch is
        /// false.
        /// </summary>
        private static string _languageKey;


        public static string Language
        {
            get
            {
                return _languageKey;
            }
        }

        static MultiLanguage()
        {
            Languages = new List<string>();
            Languages.Add("zh_cn");
            Languages.Add("zh_tw");
            Languages.Add("en_us");
            Languages.Add("es");
        }


        private static Dictionary<string, string> map;

        private MultiLanguage() { }
        /// <summary>
        /// Must run before SwitchLanguage or CurrentLanguageKey, which throw while the map is null.
        /// </summary>
        public static void Init(Dictionary<string, string> ht)
        {
            map = ht;
        }

        public static bool SwitchLanguage(string key, bool isSwitch)
        {
            if (map == null)
                throw new NullReferenceException("初始化多语言Hashtable后使用");

            string urlString;
            map.TryGetValue(key, out urlString);

            // A missing key and a key mapped to null both end here.
            if (urlString == null)
                throw new NullReferenceException(string.Format("\"{0}\"无效，Hashtable未找到", key));

            // Since _language only changes when isSwitch is true, calls with isSwitch false keep
            // returning true for the same key.
            if (!urlString.Equals(_language))
            {
                _languageKey = key;
                if (isSwitch)
                {
                    _language = urlString;
                    var rd = new System.Windows.ResourceDictionary();
                    rd.Source = new Uri(urlString, UriKind.RelativeOrAbsolute);
                    // Overwrites slot 0, so the application must already have at least one merged
                    // dictionary.
                    Application.Current.Resources.MergedDictionaries[0] = rd;
                }

                return true;
            }
            return false;

        }

        public static string CurrentLanguageKey()
        {
            if (map == null)
                throw new NullReferenceException("初始化多语言Hashtable后使用");

            string value = Application.Current.Resources.MergedDictionaries[0].Source.OriginalString;
            try
            {
                // Reverse lookup from the URI of slot 0 to its key; yields null when no value
                // matches.
                return map.Keys.Where(obj => map[obj].Equals(value)).FirstOrDefault();
            }
            catch
            {
                throw new NullReferenceException("Hashtable未匹配到当前语言");
            }
        }

        public static string TryFindResource(string resourceKey)
        {
            try
            {
                // A missing or non-string resource gives null here, not "".
                return (Application.Current.Resources[resourceKey]) as string;
            }
            catch
            {
                return "";
            }
        }
    }
}
