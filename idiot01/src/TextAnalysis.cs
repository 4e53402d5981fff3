/*
 * Turns pipe-delimited text into a dictionary keyed by each line's first field, so lines of the
 * same segment type are grouped together. getHL7Entity reads the text line by line, has
 * getLineData split each line into a sparse map from field index to value, and stores that map
 * under its key. A repeated key turns the stored value into a list of maps, so callers must check
 * which type each value holds.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace idiot01
{
    public class TextAnalysis
    {
        public static Dictionary<string, Object> getHL7Entity(string txt)
        {
            Dictionary<string, Object> dic = new Dictionary<string, Object>();
            StringReader sr = new StringReader(txt);
            string line;
            while ((line = sr.ReadLine()) != null)
            {
                Dictionary<int, string> dataList = getLineData(line);
                string key = null;
                try
                {
                    // Throws when field 0 is empty (the line starts with '|'); the catch then
                    // leaves the key empty and the line is skipped.
                    key = dataList[0];
                    // Any first field ending in MSH, including one with leading characters, is
                    // stored under plain "MSH".
                    if (key.EndsWith("MSH"))
                    {
                        key = "MSH";
                    }
                }
                catch
                {
                    key = "";
                }

                if (!string.IsNullOrEmpty(key))
                {
                    Object old_list = null;
                    try
                    {
                        // A missing key throws here, and the resulting null sends the line to the
                        // plain add below.
                        old_list = dic[key];
                    }
                    catch
                    {
                        old_list = null;
                    }
                    if (old_list != null)
                    {

                        // The third and later lines with the same key are appended to the existing
                        // list.
                        if (old_list is List<Dictionary<int, string>>)
                        {
                            ((List<Dictionary<int, string>>)old_list).Add(dataList);
                        }
                        else
                        {
                            List<Dictionary<int, string>> addList = new List<Dictionary<int, string>>();
                            addList.Add((Dictionary<int, string>)old_list);
                            addList.Add(dataList);
                            // Replaces the single map with a two-item list that holds the earlier
                            // line first.
                            dic.Remove(key);
                            dic.Add(key, addList);
                        }
                    }
                    else
                    {
                        dic.Add(key, dataList);
                    }
                }

            }
            return dic;
        }
        public static Dictionary<int, string> getLineData(string line)
        {
            // Empty fields survive the split, so each index still matches its field position.
            string[] list = line.Split('|');
            Dictionary<int, string> dataList = new Dictionary<int, string>();
            for (int i = 0; i < list.Length; i++)
            {
                string temp = list[i];
                // Empty fields are dropped, so "PID||123" gives {0:"PID", 2:"123"}.
                if (!string.IsNullOrEmpty(temp))
                {
                    dataList.Add(i, temp);
                }
            }
            return dataList;
        }
    }
}
