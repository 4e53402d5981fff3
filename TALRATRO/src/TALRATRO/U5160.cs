/*
 * Turns one HL7 v2 message received from an analyser into a Result. The bytes are decoded as
 * UTF-8, and every "ORU^R01" is rewritten to "ADT^A01" and every "2.3.1" to "2.4", so that
 * PipeParser hands back an ADT_A01. The OBR line is then found with findOBRString and parsed into
 * its own OBR segment. MSH supplies the machine type, machine id and message time, which together
 * form the UUID; PID and OBR fill the Sample. Each OBX becomes one ItemResult. When the parse
 * gives no ADT_A01, the method logs the text and returns null.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using Telrerix.Data;
using Telrerix.Data.model;
using Telrerix.Api;
using System.Globalization;
using NHapi.Base.Parser;
using NHapi.Model.V24.Message;
using NHapi.Base.Model;
using NHapi.Model.V24.Segment;
using NHapi.Model.V24.Datatype;
using Telrerix.Data.entity;
using Telrerix.Resource;

namespace TALRATRO
{
    public class U5160
    {
        public Result createResult(byte[] buffer, int count, string ip)
        {
            Result result;
            // Only the first count bytes are decoded, so a buffer larger than the message is fine.
            string msg = Encoding.GetEncoding("UTF-8").GetString(buffer, 0, count);

            result = new Result();

            // Without this rewrite the parser would build a message of another type, the cast
            // below would give null, and the whole message would be rejected.
            msg = msg.Replace("ORU^R01", "ADT^A01").Replace("2.3.1", "2.4");


            result.IP = ip;

            // The hash is taken over the rewritten text, not the raw bytes.
            result.MD5 = MD5Utils.encryption(msg);
            PipeParser parser = new PipeParser();
            EncodingCharacters encoding = new EncodingCharacters('|', "^~\\&");

            // The as-cast yields null for any other message type; that null selects the error
            // branch at the end.
            ADT_A01 adt = parser.Parse(msg) as ADT_A01;
            LogUtils.Info(typeof(U5160), "adt is null :" + (adt == null));
            if (adt != null)
            {
                string obrString = findOBRString(msg);
                OBR obr = new OBR(adt, new DefaultModelClassFactory());
                // The delimiters here are fixed to '|' and "^~\\&" instead of being read from the
                // message's MSH. findOBRString returns the last OBR line.
                parser.Parse(obr, obrString, encoding);



                string machineType = adt.MSH.SendingApplication.NamespaceID.Value;
                if (!string.IsNullOrEmpty(machineType))
                    machineType = machineType.ToLower();
                string machineID = adt.MSH.SendingFacility.NamespaceID.Value;
                // MSH-7 must be exactly 14 digits; any other form throws a FormatException, which
                // is not caught here.
                DateTime timeOfMessage = DateTime.ParseExact(adt.MSH.DateTimeOfMessage.TimeOfAnEvent.Value, "yyyyMMddHHmmss", CultureInfo.CurrentCulture);
                // DateToTicks gives Unix seconds. Example: type "abc", id "7", time 2020-01-01
                // 00:00:00 gives "abc71577836800".
                string uuid = machineType + machineID + DateToTicks(timeOfMessage);
                PID pid = adt.PID;
                SPS patientSource = obr.SpecimenSource;

                string sampleType = null;
                try
                {

                    // A null identifier makes Replace throw; the catch then substitutes the
                    // localized "unknown".
                    sampleType = patientSource.SpecimenSourceNameOrCode.Identifier.Value.Replace("\r", "").Replace("\n", "");
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    sampleType = MultiLanguage.TryFindResource("unknown");
                }


                var machineTypeFix = adt.MSH.SendingApplication.Components[0].ToString();
                var machineIDFix = adt.MSH.SendingFacility.Components[0].ToString();

                string detectionNumber = null;
                try
                {
                    detectionNumber = adt.MSH.SequenceNumber.Value.ToString();

                }
                catch
                {
                    detectionNumber = null;

                }

                if (String.IsNullOrEmpty(detectionNumber))
                {
                    detectionNumber = timeOfMessage.Ticks.ToString();
                }
                result.UUID = uuid;
                result.SampleNumber = obr.FillerOrderNumber.Components[0].ToString();


                result.Sample.SampleID = result.SampleNumber;
                result.Sample.MachineID = machineID;
                result.Sample.InfoUUID = result.UUID;
                result.Sample.Signature = result.UUID;
                result.Sample.MachineType = machineType;
                result.Sample.SampleType = sampleType;

                try
                {
                    // Age comes from PID-31. Further down, a non-empty value read from the same
                    // field overwrites it again.
                    result.Sample.Age = pid.IdentityUnknownIndicator.Value;
                }
                catch
                {
                    result.Sample.Age = MultiLanguage.TryFindResource("unknown");
                }
                result.Sample.Sex = pid.AdministrativeSex.Value;
                result.Sample.Project = obr.PlacerOrderNumber.EntityIdentifier.Value;
                try
                {
                    result.Sample.Kind = pid.PatientAccountNumber.ID.Value;
                }
                catch
                {
                    result.Sample.Kind = MultiLanguage.TryFindResource("unknown");
                }
                try
                {
                    // DiscID and Version are the two components of MSH-11 (processing mode and
                    // processing id).
                    result.Sample.DiscID = adt.MSH.ProcessingID.ProcessingMode.Value;
                }
                catch
                {
                    result.Sample.DiscID = "";
                }
                try
                {
                    result.Sample.Hospital = adt.MSH.CountryCode.Value;
                }
                catch
                {
                    result.Sample.Hospital = MultiLanguage.TryFindResource("unknown");
                }

                try
                {
                    result.Sample.Version = adt.MSH.ProcessingID.ProcessingID.Value;
                }
                catch
                {
                    result.Sample.Version = "";
                }
                try
                {
                    result.Sample.Nickname = pid.GetPatientName(0).GivenName.Value;
                }
                catch
                {
                    result.Sample.Nickname = MultiLanguage.TryFindResource("unknown");
                }

                // An empty name, or the literal Chinese "unknown" sent by the device, is replaced
                // with the localized resource text.
                if (string.IsNullOrEmpty(result.Sample.Nickname) || result.Sample.Nickname.Equals("未知"))
                {
                    result.Sample.Nickname = MultiLanguage.TryFindResource("unknown");
                }
                result.Sample.CreateTime = timeOfMessage;
                result.Sample.SendTime = timeOfMessage;
                string age = null;
                try
                {
                    age = pid.IdentityUnknownIndicator.Value;
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    age = null;
                }


                if (!String.IsNullOrEmpty(age))
                {
                    result.Sample.Age = age;
                }


                // Seq numbers the OBX rows from 1, in the order they appear in the message.
                var k = 1;//流水号
                foreach (var item in adt.OBXs)
                {
                    // Only the first repetition of OBX-5 is read.
                    var varies = item.GetObservationValue(0);
                    //结果的类型
                    var itemType = item.ValueType.Value;
                    //结果数据
                    var itemResult = varies.Data.ToString();

                    var itemRange = item.ReferencesRange.Value;
                    try
                    {
                        // A range like "3.5-5.5" is split on '-', each bound is passed through
                        // NumberUtils.format, and the bounds are rejoined. A range with no '-'
                        // throws IndexOutOfRange on vs[1], and a null range throws on Split. Both
                        // cases fall back to the raw value.
                        var vs = itemRange.Split('-');
                        string min = NumberUtils.format(vs[0]);
                        string max = NumberUtils.format(vs[1]);
                        itemRange = min + "-" + max;
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e);
                        itemRange = item.ReferencesRange.Value;
                    }

                    // Range is therefore never null, though it may be empty.
                    if (itemRange == null)
                    {
                        itemRange = "";
                    }

                    // ResultUUID is a fresh GUID as 32 hex digits. SampleID ties each item to the
                    // sample through the message UUID.
                    var itemObj = new ItemResult()
                    {
                        Seq = k++,
                        ResultUUID = Guid.NewGuid().ToString().Replace("-", ""),
                        SampleID = result.Sample.InfoUUID,
                        Tag = item.ObservationSubId.Value,
                        TagName = item.ObservationIdentifier.Identifier.Value,
                        Result = itemResult,
                        Util = item.Units.Identifier.Value,
                        Range = itemRange,
                        Trend = item.AbnormalFlags.Value,
                    };
                    result.Items.Add(itemObj);
                }

            }
            else
            {
                Console.WriteLine("unavailable format of the LIS:" + msg);
                LogUtils.Error(typeof(U5160), "unavailable format of the LIS:" + msg);
                result = null;
            }

            return result;
        }


        /// <summary>
        /// find the OBR line string from the message.
        /// </summary>
        private static string findOBRString(string msg)
        {
            // ReadLine splits on \r, \n or \r\n. Every line is scanned, so the last matching line
            // wins, and it is returned untrimmed. The result is null when no OBR line exists.
            StringReader stringReader = new StringReader(msg);
            string result = null;
            string s = null;
            while ((s = stringReader.ReadLine()) != null)
            {
                if (s != null &&
                   s.Trim().Length >= 5 && s.Trim().StartsWith("OBR"))
                {
                    result = s;
                }
            }
            return result;
        }

        static long DateToTicks(DateTime? time)
        {

            // 621355968000000000 is the tick count of 1970-01-01, so this yields whole seconds
            // since the Unix epoch. A null time falls back to 1990-01-01, parsed in the current
            // culture.
            long ticks = (time.HasValue ? time.Value.Ticks : DateTime.Parse("1990-01-01").Ticks) - 621355968000000000;
            return ticks / TimeSpan.TicksPerSecond;
        }
    }

}
