/*
 * Converts one analyser message into a Result: it drops fixed bytes from each end of the bytes received,
 * decodes the rest as GBK text, splits it on '#', and copies fields by position into the sample
 * and a single item. ResultFactory creates an empty Result and passes it to createResult, which
 * fills it in place.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;

using Telrerix.Api;
using Telrerix.Data.entity;
using Telrerix.Data.model;
using Telrerix.Resource;


namespace idiot02
{
	public class Idiot02
	{
		public static Result ResultFactory(string code, byte[] buffer, int count, string ip)
		{
			Result result = new Result();
			createResult(result, buffer, count, ip);
			return result;
		}
		


		public static void createResult(Result r, byte[] buffer, int count, string ip)
		{
            // Skip(10) drops the first 10 bytes, and the Take count removes another 5 from the
            // end of the count bytes received; a 100-byte message keeps bytes 10 to 94, which is 85 bytes.
            byte[] nData = buffer.Skip(10).Take(count - 15).ToArray();
            string nStr = Encoding.GetEncoding("GBK").GetString(nData, 0, nData.Length);


			// Field 21 is read below, so the text must split into at least 22 fields or an
			// IndexOutOfRangeException is thrown.
			string[] testResults = nStr.Split('#');

                string resultName = MD5Utils.encryption(nStr + ip);
                r.UUID = resultName;

                r.Sample.MachineID = "";
                r.SampleNumber = testResults[0];
                r.Sample.SampleID = r.SampleNumber;

			// ParseExact throws a FormatException unless field 18 matches this exact pattern.
			DateTime dt = DateTime.ParseExact(testResults[18], "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.CurrentCulture); 
			r.Sample.CreateTime = dt;
			r.Sample.SendTime = dt;

			r.Sample.InfoUUID = r.UUID;
			r.Sample.Signature = r.UUID;

			r.Sample.MachineType = "";

			r.Sample.Nickname = testResults[3];
			r.Sample.DiscID = "";
			r.Sample.Hospital = "";

			if (string.IsNullOrEmpty(r.Sample.Nickname)) {
			r.Sample.Nickname = MultiLanguage.TryFindResource("unknown");
			}
			// Every value other than "1", including an empty one, is stored as "Female".
			r.Sample.Sex = testResults[4].Equals("1") ? "Male" : "Female";

			r.Sample.SampleType = testResults[2];
			if(string.IsNullOrEmpty(r.Sample.SampleType)) {
			r.Sample.SampleType = MultiLanguage.TryFindResource("unknown");
			}

                // Field 20 supplies both Tag and TagName, and a result of "No Sample" is stored as
                // an empty string.
                r.Items.Add(new ItemResult()
                {
                    Seq = 1,
                    ResultUUID = Guid.NewGuid().ToString().Replace("-", ""),
                    SampleID = r.Sample.InfoUUID,
                    Tag = testResults[20],
                    TagName = testResults[20],
                    Result = testResults[21].Equals("No Sample") ? "" : testResults[21],
                    Util = "",
                    Range = "",
                    Trend = ""
                });
		}
	}
}
