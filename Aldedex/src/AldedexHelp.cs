/*
 * Turns one received instrument message into a Result. The bytes are decoded as UTF-8 and split
 * into segments by TextAnalysis.getHL7Entity, then fields of the MSH, OBR, PID and OBX segments
 * are copied onto the result and its Sample. Gender and sample-type labels come from JSON lists
 * stored in config entries, and many empty or unmapped values fall back to the localized "unknown"
 * text. Numeric OBX rows become ItemResult entries, while image OBX rows are written as PNG files
 * under a thumbs folder named by the result UUID.
 */
using System;
using System.Data;
using System.Text;
using Telrerix.Api;
using Telrerix.Data.model;
using System.Collections.Generic;
using Telrerix.Data.entity;
using Telrerix.Data.dao;
using Telrerix.Data;
using Telrerix.Resource;
using Newtonsoft.Json;

namespace Aldedex{
    public class  AldedexHelp{

        /// <summary>
        /// Maps the kind codes read from OBR field 5 ("21" to "33") to resource keys; it is filled
        /// once by the static constructor, and any other code has no entry.
        /// </summary>
        private static Dictionary<string, string> kindDic;
        static  AldedexHelp(){
            kindDic = new Dictionary<string, string>();
			kindDic.Add("21", "kind_21");
			kindDic.Add("22", "kind_22");
			kindDic.Add("23", "kind_23");
			kindDic.Add("24", "kind_24");
			kindDic.Add("25", "kind_25");
			kindDic.Add("26", "kind_26");
			kindDic.Add("27", "kind_27");
			kindDic.Add("28", "kind_28");
			kindDic.Add("29", "kind_29");
			kindDic.Add("30", "kind_30");
			kindDic.Add("31", "kind_31");
			kindDic.Add("32", "kind_32");
			kindDic.Add("33", "kind_33");
        }

        /// <summary>
        /// Builds a fresh helper for each message and delegates to createResult with the buffer,
        /// its byte count and the sender address.
        /// </summary>
        public static Result ResultFactory(String code,byte[] buffer,int count,String ip)
        {
            return new AldedexHelp().createResult(buffer, count, ip);
        }

        /// <summary>
        /// Returns the field at position key, or an empty string when the key is absent; because
        /// every exception is caught, a null dic also yields "", so callers can pass a segment
        /// whose as-cast came out null.
        /// </summary>
        public string getValue(Dictionary<int, string> dic, int key)
        {
            string value = null;
            try
            {
                value = dic[key];
            }
            catch
            {
                value = "";
            }
            return value;
        }

        /// <summary>
        /// Reads both config lists before parsing. A missing MSH, OBR or PID segment, or an OBR
        /// field 7 that does not match yyyyMMddHHmmss, throws out of this method instead of falling
        /// back.
        /// </summary>
        public Result createResult(byte[] buffer, int count, string ip)
        {
            ConfigDAO configDAO = (ConfigDAO)Telrerix.Data.DataHelp.getInstance().getDAO(typeof(ConfigDAO));            
            Config config = configDAO.GetConfigByName("_gender_");
            List<NgGender> listGender = null;
            List<NgGender> listSampleType = null;
            if (config != null && !string.IsNullOrEmpty(config.Value))
            {
                listGender = JsonConvert.DeserializeObject<List<NgGender>>(config.Value);
            }
            config = configDAO.GetConfigByName("_sample_type_");
            if (config != null && !string.IsNullOrEmpty(config.Value))
            {
                listSampleType = JsonConvert.DeserializeObject<List<NgGender>>(config.Value);
            }

            Result result = new Result();
            // Only the first count bytes are decoded, so a buffer larger than the message adds no
            // trailing data.
            string txt = Encoding.GetEncoding("UTF-8").GetString(buffer, 0, count);
            Dictionary<string, object> dic = TextAnalysis.getHL7Entity(txt);
            result.MD5 = MD5Utils.encryption(txt);
            result.IP = ip;
            // The as-cast yields null when the segment appeared more than once and is stored as a
            // list, and getValue then returns "" for every field; an absent segment throws
            // KeyNotFoundException here.
            Dictionary<int, string> mshDic = dic["MSH"] as Dictionary<int, string>;
            Dictionary<int, string> obrDic = dic["OBR"] as Dictionary<int, string>;
            try
            {
                result.Sample.Remark = getValue(obrDic, 13);
            }
            catch
            {
                result.Sample.Remark = "";
            }
            
            string MachineID = getValue(mshDic,9);
            result.Timestamp = getValue(mshDic,9);
            if (string.IsNullOrEmpty(MachineID))
            {
                MachineID = MultiLanguage.TryFindResource("unknown");
            }
            // Dashes become underscores, e.g. "AB-100" becomes "AB_100", before the type is used
            // in the UUID.
            string MachineType = getValue(mshDic,3).Replace("-","_");
            DateTime createTime = DateTime.ParseExact(getValue(obrDic, 7), "yyyyMMddHHmmss", System.Globalization.CultureInfo.CurrentCulture);
            // The UUID joins type, machine ID and the creation time as whole seconds; e.g.
            // "AB_100", "M1" and 1700000000 give "AB_100M11700000000".
            string UUID = string.Format("{0}{1}{2}", MachineType, MachineID, DateToTicks(createTime));
            result.UUID = UUID;
            result.Sample.CreateTime = createTime;
            // The send time uses a minute-precision format; when the field is empty, the creation
            // time stands in.
            string sendTime = getValue(obrDic, 14);
            if(string.IsNullOrEmpty(sendTime)){
                result.Sample.SendTime = createTime;
            }else{
                DateTime time = DateTime.ParseExact(sendTime, "yyyyMMddHHmm", System.Globalization.CultureInfo.CurrentCulture);
                result.Sample.SendTime = time;
            }
            Dictionary<int, string> pidDic = dic["PID"] as Dictionary<int, string>;
            result.SampleNumber = getValue(pidDic, 3);
            result.Sample.SampleID = result.SampleNumber;

            result.Sample.MachineID = MachineID;
            result.Sample.InfoUUID = result.UUID;
            result.Sample.Signature = result.UUID;
            result.Sample.MachineType = MachineType;
            result.Sample.PID = getValue(pidDic, 3);
            result.Sample.Nickname = getValue(pidDic, 5);
            result.Sample.PetOwner = getValue(pidDic, 10);
            result.Sample.DiscID = "";
            result.Sample.Hospital = "";
            string ageString = getValue(pidDic, 7);
            if (string.IsNullOrEmpty(ageString))
            {
                result.Sample.Age = MultiLanguage.TryFindResource("unknown");
            }
            else
            {
                // After padding to five characters, the first digit selects how the rest is
                // scaled. "3" pads to "00003" and gives 3, "10024" keeps "0024" and gives 24/12 =
                // 2, and "200730" (already longer than five, so unpadded) gives 730/365 = 2. A
                // leading digit above 3 or a non-numeric rest yields "unknown".
                try
                {
                    ageString = ageString.Trim();
                    ageString=ageString.PadLeft(5, '0');
                    if (ageString.StartsWith("0"))
                    {
                        ageString = ageString.Substring(1);
                        int age = int.Parse(ageString);
                        result.Sample.Age = age.ToString();
                    }
                    else if (ageString.StartsWith("1"))
                    {
                        ageString = ageString.Substring(1);
                        int age = int.Parse(ageString)/12;
                        result.Sample.Age = age.ToString();
                    }else if (ageString.StartsWith("2"))
                    {
                        ageString = ageString.Substring(1);
                        int age = int.Parse(ageString)/365;
                        result.Sample.Age = age.ToString();
                    }
                    else if (ageString.StartsWith("3"))
                    {
                        ageString = ageString.Substring(1);
                        int age = int.Parse(ageString)/365/24;
                        result.Sample.Age = age.ToString();
                    }else{
                        result.Sample.Age = MultiLanguage.TryFindResource("unknown");
                    }
                }
                catch
                {
                    result.Sample.Age = MultiLanguage.TryFindResource("unknown");
                }
            }

            if (string.IsNullOrEmpty(result.Sample.Nickname))
            {
                result.Sample.Nickname = MultiLanguage.TryFindResource("unknown");
            }
            // Field 8 equal to "1" picks the first configured label and any other value picks the
            // second; a one-entry list gives "unknown".
            if (listGender != null && listGender.Count > 0)
            {
                result.Sample.Sex = getValue(pidDic, 8).Equals("1") ? listGender[0].Text : listGender.Count > 1 ? listGender[1].Text : MultiLanguage.TryFindResource("unknown");
            }
            else
            {
                result.Sample.Sex = MultiLanguage.TryFindResource("unknown");
            }
            // This replaces the PID-based sample number set above, so SampleID ends up as OBR
            // field 3.
            result.SampleNumber = getValue(obrDic, 3);
            result.Sample.SampleID = result.SampleNumber;
            string kindKey = getValue(obrDic, 5);
            // Unmapped or empty codes make the dictionary lookup throw, which falls through to the
            // "kind_other" resource.
            try
            {
                String key = kindDic[kindKey];
                result.Sample.Kind = MultiLanguage.TryFindResource(key);
            }
            catch
            {
                try
                {
                    result.Sample.Kind = MultiLanguage.TryFindResource("kind_other");
                }
                catch
                {
                    result.Sample.Kind = MultiLanguage.TryFindResource("unknown");
                }
            }

            result.Sample.SampleType = getValue(obrDic, 20);
            if (string.IsNullOrEmpty(result.Sample.SampleType))
            {
                result.Sample.SampleType = MultiLanguage.TryFindResource("unknown");
            }
            // "1" maps to the first configured label, and every other value, including the
            // "unknown" text set just above, maps to the last one; with no list configured the
            // type is always "unknown".
            if (listSampleType != null && listSampleType.Count > 0)
            {
                result.Sample.SampleType = result.Sample.SampleType.Equals("1") ? listSampleType[0].Text : listSampleType[listSampleType.Count-1].Text;
            }
            else
            {
                result.Sample.SampleType = MultiLanguage.TryFindResource("unknown");
            }

            // A single OBX row is stored as one dictionary and repeated rows as a list, so both
            // shapes are normalized to a list; a missing OBX key leaves obxList null and no items
            // are added.
            List<Dictionary<int, string>> obxList = null;
            try{
                object obxObj = dic["OBX"];
                Dictionary<int, string> singleObx = obxObj as Dictionary<int, string>;
                obxList = singleObx != null ? new List<Dictionary<int, string>>() { singleObx } : (List<Dictionary<int, string>>)obxObj;
            }catch
            {
                obxList = null;
            }            
            if (obxList != null)
            {
                // index advances only for NM rows, so Seq numbers the numeric items 0, 1, 2 and so
                // on regardless of image rows between them.
                long index = 0;
                foreach (Dictionary<int, string> obxDic in obxList)
                {
                    string obxType = getValue(obxDic, 2);
                    if ("NM".Equals(obxType))
                    {
                        //NM
                        string tag = getValue(obxDic, 3);
						string ResultValue = getValue(obxDic, 5);
						string Util = getValue(obxDic, 6);
						string Range = getValue(obxDic, 7);
						string Trend = getValue(obxDic, 8);
						string Trend2 = getValue(obxDic, 11);
                        // Flags H and L become arrows; any other flag leaves Trend empty.
                        if (Trend.Equals("H"))
                        {
							Trend = "↑";
                        }
                        else if (Trend.Equals("L"))
                        {
							Trend = "↓";
                        }
                        else
                        {
							Trend = "";
                        }
                        // When field 5 is empty, field 11 supplies the shown result.
                        if (string.IsNullOrEmpty(ResultValue) && !string.IsNullOrEmpty(Trend2))
                        {
							ResultValue = Trend2;
                        }
						ItemResult itemResult = new ItemResult()
						{
							Seq = index++,
							ResultUUID = Guid.NewGuid().ToString().Replace("-", ""),
							SampleID = result.Sample.InfoUUID,
							Tag = tag,
							TagName = tag,
							Result = ResultValue,
							Util = Util,
							Range = Range,
							Trend = Trend
						};
                        result.Items.Add(itemResult);
                    }
                    else if ("ED".Equals(obxType))
                    {
                        string EDType = getValue(obxDic,3);
                        // Fields ending in "Arr" are skipped; for the others, field 5 holds base64
                        // PNG text after the "Image^png^Base64^" prefix.
                        if (!EDType.EndsWith("Arr"))
                        {
                            string EDText = getValue(obxDic, 5).Replace("Image^png^Base64^","");
                            string currentDir = Environment.CurrentDirectory;
                            string thumbsDir = System.IO.Path.GetFullPath(System.IO.Path.Combine(currentDir, "thumbs"));
                            // Images go to <current directory>/thumbs/<UUID>/<EDType>.png, with
                            // each part resolved to a full path.
                            string imageDir = System.IO.Path.GetFullPath(System.IO.Path.Combine(thumbsDir, result.UUID));
                            string imageName = EDType + ".png";
                            string imagePath = System.IO.Path.GetFullPath(System.IO.Path.Combine(imageDir, imageName));
                            // The image is written only when the resolved UUID folder lies inside
                            // thumbs and the file resolves directly inside that folder; a UUID or
                            // EDType whose ".." or separators lead elsewhere skips the image.
                            if (imageDir.StartsWith(thumbsDir + System.IO.Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase)
                                && string.Equals(System.IO.Path.GetDirectoryName(imagePath), imageDir, StringComparison.OrdinalIgnoreCase))
                            {
                                Image.Base64StringToImage(
								    imageDir,
								    imageName,
							        EDText);
                            }
                        }
                    }
                }
            }
            return result;
        }

		/// <summary>
		/// Converts a time to whole seconds by subtracting a fixed tick offset and dividing by
		/// TicksPerSecond; a null time falls back to 1990-01-01, though createResult passes a
		/// parsed value.
		/// </summary>
		private static long DateToTicks(DateTime? time)
		{
			DateTime dt = time.HasValue ? time.Value : DateTime.Parse("1990-01-01");
			return (dt.Ticks - 621355968000000000) / TimeSpan.TicksPerSecond;

		}
    }
}
