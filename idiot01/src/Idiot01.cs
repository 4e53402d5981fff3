/*
 * Builds a Result from one HL7 text message without NHapi. TextAnalysis.getHL7Entity returns a map
 * keyed by segment name; each segment is read as a Dictionary<int, string> of numbered fields, and
 * OBX may be either one such dictionary or a list of them. getValue turns any missing field into
 * "". MSH gives the machine and the time, which make up the UUID; PID gives the sample number,
 * name and sex; OBR gives the sample type. Each OBX row is handled by its value type: NM rows
 * become ItemResults, IS rows set the project or the age, and ED rows are saved as base64 PNG
 * images under thumbs/<UUID>.
 */
using System;
using System.Collections.Generic;
using Telrerix.Data.model;
using System.IO;
using System.Text;
using Telrerix.Api;
using Telrerix.Resource;

namespace idiot01
{
    public class Idiot01
    {
        /// <summary>
        /// A missing key, or a null dictionary from a failed cast, is caught and gives "" rather
        /// than an exception.
        /// </summary>
        public string getValue(Dictionary<int, string> dic, int key)
        {
            string val = null;
            try
            {
                val = dic[key];
            }catch
            {
                val = "";
            }
            return val;
        }

        public Result createResult(byte[] buffer, int count, string ip)
        {
            Result result = new Result();
            string txt = Encoding.GetEncoding("UTF-8").GetString(buffer, 0, count);
            Dictionary<string, Object> dic = TextAnalysis.getHL7Entity(txt);
            result.MD5 = MD5Utils.encryption(txt);
            result.IP = ip;
            // A message without an MSH key throws KeyNotFoundException here; only missing fields
            // inside a segment are tolerated.
            Dictionary<int, string> dic_MSH = dic["MSH"] as Dictionary<int, string>;//单行，字典

            string machineID = getValue(dic_MSH, 9);
            // For example, "AB-1" becomes "AB_1".
            string machineType = getValue(dic_MSH, 3).Replace("-", "_");//机器类型

            // The field at index 6 must be exactly 14 digits (yyyyMMddHHmmss); anything else
            // throws a FormatException out of this method.
            DateTime messageTime = DateTime.ParseExact(getValue(dic_MSH, 6), "yyyyMMddHHmmss", System.Globalization.CultureInfo.CurrentCulture); //系统时间
            // DateToTicks gives Unix seconds. Example: type "X_1", id "9", time 2020-01-01
            // 00:00:00 gives "X_191577836800".
            string uuid = machineType + machineID + DateToTicks(messageTime);
            result.UUID = uuid;

            result.Sample.CreateTime = messageTime;
            result.Sample.SendTime = messageTime;


            Dictionary<int, string> dic_PID = dic["PID"] as Dictionary<int, string>;

            result.SampleNumber = getValue(dic_PID, 2);
            result.Sample.SampleID = result.SampleNumber;
            result.Sample.MachineID = machineID;
            result.Sample.InfoUUID = result.UUID;
            result.Sample.Signature = result.UUID;
            result.Sample.MachineType = machineType;

            result.Sample.Nickname = getValue(dic_PID, 5);
            result.Sample.DiscID = "";
            result.Sample.Hospital = "";
            if (string.IsNullOrEmpty(result.Sample.Nickname)) result.Sample.Nickname = MultiLanguage.TryFindResource("unknown");
            // "M" maps to "Male" and "F" to "Female". Any other code, including an empty one, maps
            // to the localized "unknown".
            if (getValue(dic_PID, 8).Equals("M"))
            {
                result.Sample.Sex = "Male";
            }
            else
            {
                result.Sample.Sex = getValue(dic_PID, 8).Equals("F") ? "Female" : MultiLanguage.TryFindResource("unknown");
            }
            Dictionary<int, string> dic_OBR = dic["OBR"] as Dictionary<int, string>;

            result.Sample.SampleType = getValue(dic_OBR, 15);
            if (string.IsNullOrEmpty(result.Sample.SampleType)) result.Sample.SampleType = MultiLanguage.TryFindResource("unknown");

            // Kind simply mirrors the sample type, including the "unknown" fallback.
            result.Sample.Kind = result.Sample.SampleType;

            List<Dictionary<int, string>> OBXList = null;
            try
            {
                // A missing OBX key throws inside the try and leaves OBXList null, so no rows are
                // read. A single OBX is wrapped in a one-item list.
                object obx = dic["OBX"];
                OBXList = obx as List<Dictionary<int, string>>;//多行，list
                if (OBXList == null && obx is Dictionary<int, string>)
                {
                    OBXList = new List<Dictionary<int, string>> { (Dictionary<int, string>)obx };
                }
            }
            catch
            {
                OBXList = null;
            }

            if (OBXList != null)
            {
                // Seq starts at 0 and counts only NM rows, so IS and ED rows leave no gaps.
                int i = 0;
                foreach (var item in OBXList)
                {
                    string type = getValue(item, 2);
                    if ("NM".Equals(type))
                    {
                        //检测值、检测单位、以及参考范围
                        string tag = getName(getValue(item, 3));
                        string result_text = getValue(item, 5);
                        string util = getValue(item, 6);
                        string range = getValue(item, 7);
                        string trend = getValue(item, 8);//结果标志,L低，H高

                        // Field 11 is used only when field 5 is empty and field 11 is not.
                        string result_text2 = getValue(item, 11);

                        // "H" becomes "↑" and "L" becomes "↓". Any other flag is dropped to "".
                        if (trend.Equals("H"))
                        {
                            trend = "↑";
                        }
                        else if (trend.Equals("L"))
                        {
                            trend = "↓";
                        }
                        else
                        {
                            trend = "";
                        }

                        if (string.IsNullOrEmpty(result_text) && !string.IsNullOrEmpty(result_text2))
                        {
                            result_text = result_text2;
                        }
                        var model = new Telrerix.Data.entity.ItemResult
                        {
                            Seq = i++,
                            ResultUUID = Guid.NewGuid().ToString().Replace("-", ""),
                            SampleID = result.Sample.InfoUUID,
                            Tag = tag,
                            TagName = tag,
                            Result = result_text,
                            Util =util,
                            Range = range,
                            Trend = trend
                        };
                        result.Items.Add(model);
                    }
                    else if ("IS".Equals(type))
                    {
                        string name = getName(getValue(item, 3));
                        string value = getValue(item, 5);
                        // The name is the second component of field 3. Only the exact names "Test
                        // Mode" and "Age" are used; other IS rows are ignored.
                        if (name.Equals("Test Mode"))
                        {
                            result.Sample.Project = value;
                        }
                        if (name.Equals("Age"))
                        {
                            // Example: "45岁" becomes "45".
                            result.Sample.Age = value.Replace("岁", "");
                        }
                    }
                    else if ("ED".Equals(type))
                    {
                        string img = getValue(item, 5);
                        string tag = getName(getValue(item, 3));
                        // The target is <current directory>/thumbs/<UUID>/<tag>.png. The image is
                        // written only when IsWithinFolder accepts that path.
                        string thumbsDir = Path.Combine(Environment.CurrentDirectory, "thumbs");
                        string imageDir = Path.Combine(thumbsDir, result.UUID);
                        string imageName = tag + ".png";
                        if (IsWithinFolder(thumbsDir, imageDir, imageName))
                        {
                            Image.Base64StringToImage(imageDir, imageName, img);
                        }
                    }
                }
            }

            return result;
        }
        public string getName(string val)
        {
            // Example: "1^WBC^L" gives "WBC", while a value with no '^' gives "".
            string[] arr = val.Split('^');
            if (arr.Length >= 2)
            {
                return arr[1];
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Returns true only when dir lies strictly below baseDir and the file sits directly inside
        /// dir. A trailing separator is appended before the prefix test so that a folder like
        /// "thumbs2" does not match "thumbs". A file name such as "../x.png" resolves outside
        /// dirPath and fails the test, and so does "a/x.png" because it leaves a separator after
        /// dirPath. All comparisons ignore case.
        /// </summary>
        private static bool IsWithinFolder(string baseDir, string dir, string fileName)
        {
            char[] separators = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            string basePath = Path.GetFullPath(baseDir).TrimEnd(separators) + Path.DirectorySeparatorChar;
            string dirPath = Path.GetFullPath(dir).TrimEnd(separators) + Path.DirectorySeparatorChar;
            string filePath = Path.GetFullPath(Path.Combine(dir, fileName));
            return dirPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase)
                && dirPath.Length > basePath.Length
                && filePath.StartsWith(dirPath, StringComparison.OrdinalIgnoreCase)
                && filePath.IndexOfAny(separators, dirPath.Length) < 0;
        }

        private static long DateToTicks(DateTime? time)
        {
            // Subtracting the 1970-01-01 tick count and dividing by ticks per second gives Unix
            // seconds. A null time falls back to 1990-01-01.
            return ((time.HasValue ? time.Value.Ticks : DateTime.Parse("1990-01-01").Ticks) - 621355968000000000L) / TimeSpan.TicksPerSecond;
        }
    }
}
