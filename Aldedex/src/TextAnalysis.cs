/*
 * Splits message text into segments keyed by their first field. Each line becomes a dictionary of
 * its non-empty '|' fields; a segment seen once is stored as that dictionary, and a repeated one
 * is promoted to a list of dictionaries in line order.
 */
using System;
using System.IO;
using Telrerix.Api;
using Telrerix.Data.entity;
using Telrerix.Data.model;
using System.Collections.Generic;
using Telrerix.Data.dao;
using Telrerix.Data;

namespace Aldedex{
	public class TextAnalysis{

		public static Dictionary<String, Object> getHL7Entity(String txt)
		{
			Dictionary<String, Object> dic = new Dictionary<String, Object>();
			String lineTxt;
			StringReader reader = new StringReader(txt);
			while ((lineTxt = reader.ReadLine()) != null)
			{
                Dictionary<int, string> lineDic = getLineData(lineTxt);
                string firstStr = null;
                try
                {
                    firstStr = lineDic[0];
                    // A line with characters before "MSH", such as "xMSH", is still filed under
                    // MSH.
                    if (firstStr.EndsWith("MSH"))
                    {
                        firstStr = "MSH";
                    }
                }
                catch
                {
                    firstStr = "";
                }
                
				if (!String.IsNullOrEmpty(firstStr))
				{
					Object obj = null;
                    try
                    {
                        obj = dic[firstStr];
                    }
                    catch
                    {
                        obj = null;
                    }
					// On the second occurrence the stored dictionary is replaced by a list holding
					// it and the new line; later occurrences append.
					if (obj != null)
					{
						if (obj is List<Dictionary<int, string>>)
						{
							((List<Dictionary<int, string>>)obj).Add(lineDic);
						}
						else
						{
							List<Dictionary<int, string>> tempList = new List<Dictionary<int, string>>();
							tempList.Add((Dictionary<int, string>)obj);
							tempList.Add(lineDic);
							dic.Remove(firstStr);
							dic.Add(firstStr, tempList);
						}
					}
					else
					{
						dic.Add(firstStr, lineDic);
					}
				}
			}
			return dic;
		}

		public static Dictionary<int, string> getLineData(string line)
		{
			// Field indexes keep their positions in the split, so "PID||123" yields {0:"PID",
			// 2:"123"} with no entry 1.
			string[] lineData = line.Split('|');
			Dictionary<int, string> dic = new Dictionary<int, string>();
			for (int i = 0; i < lineData.Length; ++i)
			{
				if (!String.IsNullOrEmpty(lineData[i]))
				{
					dic.Add(i, lineData[i]);
				}
			}
			return dic;
		}
	}
}
