/*
 * Converts a pipe-delimited HL7 v2.4 lab result received from an IP address into a Result holding
 * one sample and its item results, then stores it. LisProtocal rewrites the message type so NHapi
 * parses the text as ADT_A01. It parses the OBR line separately and maps MSH, PID, OBR and OBX
 * fields onto the sample and items. Any failure there yields null. The sample's InfoUUID is an MD5
 * fingerprint of sending application, facility and sequence number, or a time-based substitute,
 * and every item points to it. ProcessingData chains conversion with saveNewResult, which uses the
 * _lis_repeat_ config to decide whether a known fingerprint blocks saving, sets trend arrows and
 * replaces the sample's stored items.
 */
using Telrerix.Api;
using Telrerix.Data.dao;
using Telrerix.Data.entity;
using Telrerix.Data.model;
using NHapi.Base.Model;
using NHapi.Base.Parser;
using NHapi.Model.V24.Datatype;
using NHapi.Model.V24.Message;
using NHapi.Model.V24.Segment;
using Telrerix.Resource;
using Newtonsoft.Json;
using System;
using System.IO;

namespace Telrerix.Data.convertor
{
    /// <summary>
    /// Stateless: every member is static and works only on its arguments and the DAOs it fetches.
    /// </summary>
    public class MessageConvertor
    {

        /**
         * 将Las协议进行转换
         *
         * @param ip
         * @param str
         * @return
         */
        public static Result LisProtocal(string ip, string str)
        {
            Result result = null;
            // Any exception during conversion is caught at the end and becomes a null result, as
            // does a message that doesn't parse as ADT_A01.
            try
            {
                result = new Result();
                // Every ORU^R01 occurrence is rewritten so the parser builds an ADT_A01 structure,
                // whose MSH, PID and OBX parts are read below; the MD5 is taken from the rewritten
                // text.
                str = str.Replace("ORU^R01", "ADT^A01");
                result.IP = ip;
                result.MD5 = MD5Utils.encryption(str);

                PipeParser parser = new PipeParser();
                // Separators are given explicitly because the OBR segment is parsed on its own
                // rather than as part of the whole message.
                EncodingCharacters encChars = new EncodingCharacters('|', "^~\\&");
                ADT_A01 msg = parser.Parse(str) as ADT_A01;
                if (msg != null)
                {
                    // The OBR is rebuilt from its raw line into a standalone segment tied to msg;
                    // it supplies the time, specimen and project below.
                    string obrStr = findOBRString(str);
                    OBR obr = new OBR(msg, new DefaultModelClassFactory());
                    parser.Parse(obr, obrStr, encChars);


                    // MSH-3 gives the machine type, lowercased; MSH-4 gives the machine ID.
                    string machineType = msg.MSH.SendingApplication.NamespaceID.Value;
                    if (!String.IsNullOrEmpty(machineType))
                    {
                        machineType = machineType.ToLower();
                    }
                    string machineID = msg.MSH.SendingFacility.NamespaceID.Value;

                    NHapi.Base.Model.Primitive.TSComponentOne time = obr.ObservationDateTime.TimeOfAnEvent;
                    // Built from OBR-7 down to whole seconds, dropping any fraction; the same
                    // value becomes both CreateTime and SendTime.
                    DateTime dt = new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, time.Second);
                    // Fallback control ID made by concatenation: machine type "ab", machine ID "7"
                    // and 1000 seconds give "ab71000".
                    String timeTicks = machineType + machineID + DateToTicks(dt);

                    //PID
                    PID pid = msg.PID;
                    SPS sampleTypeSps = obr.SpecimenSource;
                    String sampleType = null;
                    try
                    {
                        // First component of OBR-15 with CR and LF removed; a null value throws on
                        // Replace and falls back to the localized "unknown" text.
                        sampleType = sampleTypeSps.SpecimenSourceNameOrCode.Identifier.Value.Replace("\r", "").Replace("\n", "");
                    }
                    catch (Exception)
                    {
                        sampleType = MultiLanguage.TryFindResource("unknown");
                    }

                    // Concatenating with "" turns a null component into an empty string instead of
                    // throwing.
                    String sendingApplication = msg.MSH.SendingApplication.Components[0] + "";
                    String SendingFacility = msg.MSH.SendingFacility.Components[0] + "";
                    // MSH-13 is used when present, otherwise the time-based value built above.
                    String messageControlID = String.IsNullOrEmpty(msg.MSH.SequenceNumber.Value) ? timeTicks : msg.MSH.SequenceNumber.Value;

                    // The MD5 of application, facility and control ID becomes UUID, InfoUUID,
                    // Signature and every item's SampleID; resending the same message yields the
                    // same value, which saveNewResult looks up when _lis_repeat_ is non-zero.
                    result.UUID = MD5Utils.encryption(sendingApplication + SendingFacility + messageControlID);
                    // First component of PID-2; a value like "123^456" is split into SampleID
                    // "123" and PID "456", each trimmed.
                    result.SampleNumber = pid.PatientID.Components[0] + "";
                    if (result.SampleNumber.IndexOf("^") == -1)
                    {
                        result.Sample.SampleID = result.SampleNumber;

                    }
                    else
                    {
                        var param = result.SampleNumber.Split('^');
                        if (param.Length >= 2)
                        {
                            result.Sample.SampleID = param[0].Trim();
                            result.Sample.PID = param[1].Trim();
                        }
                        else
                        {
                            result.Sample.SampleID = result.SampleNumber;
                        }

                    }

                    result.Sample.MachineID = machineID;
                    result.Sample.InfoUUID = result.UUID;
                    result.Sample.Signature = result.UUID;
                    result.Sample.MachineType = machineType;
                    result.Sample.SampleType = sampleType;
                    // The project is the raw third pipe field of the OBR line, OBR-2, so
                    // "OBR|1|CBC|..." gives "CBC"; only when that is empty is OBR-2's parsed
                    // entity identifier used.
                    String projectName = findOBRName(obrStr);
                    Console.WriteLine("p name：" + projectName);
                     
                    result.Sample.Sex= pid.AdministrativeSex.Value;

                    if (!String.IsNullOrEmpty(projectName))
                    {
                        result.Sample.Project = projectName;
                    }
                    else
                    {
                        result.Sample.Project = obr.PlacerOrderNumber.EntityIdentifier.Value;
                    }
                    // Positional mapping: Kind from PID-18, DiscID from the MSH-11 processing
                    // mode, Hospital from MSH-17, Version from the MSH-11 processing ID, Nickname
                    // from the PID-5 given name.
                    result.Sample.Kind = pid.PatientAccountNumber.ID.Value;
                    result.Sample.DiscID = msg.MSH.ProcessingID.ProcessingMode.Value;
                    result.Sample.Hospital = msg.MSH.CountryCode.Value;
                    result.Sample.Version = msg.MSH.ProcessingID.ProcessingID.Value;
                    result.Sample.Nickname = pid.GetPatientName(0).GivenName.Value;
                    // A fixed placeholder name literal is swapped for the localized "unknown"
                    // text.
                    if ("未知".Equals(result.Sample.Nickname))
                    {
                        result.Sample.Nickname = MultiLanguage.TryFindResource("unknown");
                    }
                    result.Sample.CreateTime = dt;
                    result.Sample.SendTime = dt;
                    string age = null;
                    try
                    {
                        // Age is read from PID-31 and assigned only when non-empty, leaving
                        // Sample.Age untouched otherwise.
                        age = pid.IdentityUnknownIndicator.Value;
                    }
                    catch
                    {
                        age = null;
                    }

                    if (!String.IsNullOrEmpty(age))
                    {
                        result.Sample.Age = age;
                    }

                    //OBXS

                    int seq = 1;
                    foreach (OBX obx in msg.OBXs)
                    {
                        // First repetition of OBX-5; OBX-2 decides whether it goes through number
                        // formatting.
                        Varies data = obx.GetObservationValue(0);
                        string valueType = obx.ValueType.Value;
                        string itemResult = "";
                        if ("NM".Equals(valueType))
                        {
                            itemResult = data.Data + "";
                            try
                            {
                                // NM values pass through NumberUtils.format; if that throws, the
                                // raw text is kept.
                                itemResult = NumberUtils.format(itemResult);
                            }
                            catch
                            {
                                itemResult = data.Data + "";
                            }

                        }
                        else
                        {
                            itemResult = data.Data + "";
                        }
                        string reference = obx.ReferencesRange.Value;
                        try
                        {
                            // A range like "3.50-5.00" is formatted on each side and rejoined;
                            // with no '-', split[1] is out of range, and a null range throws on
                            // Split, so both keep the raw value, with null then becoming "".
                            string[] split = reference.Split('-');
                           string min = NumberUtils.format(split[0]);
                           string max = NumberUtils.format(split[1]);
                            reference = min + "-" + max;
                        }
                        catch
                        {
                            reference = obx.ReferencesRange.Value;
                        }
                        if (reference == null)
                        {
                            reference = "";
                        }

                        // Seq numbers items 1, 2, … in OBX order; ResultUUID is a GUID as 32 hex
                        // digits; SampleID is the fingerprint, not the sample number; Tag is
                        // OBX-4, TagName OBX-3, Util OBX-6 and Trend OBX-8.
                        ItemResult item = new ItemResult()
                        {
                            Seq = seq++,
                            ResultUUID = System.Guid.NewGuid().ToString().Replace("-", ""),
                            SampleID = result.Sample.InfoUUID,
                            Tag = obx.ObservationSubId.Value,
                            TagName = obx.ObservationIdentifier.Identifier.Value,
                            Result = itemResult,
                             
                            Util = obx.Units.Identifier.Value,
                            Range = reference,
                            Trend = obx.AbnormalFlags.Value
                        };
                        result.Items.Add(item);
                    }
                }
                else
                {
                    // The as-cast gives null when the parsed message isn't ADT_A01, for instance
                    // when its type was neither ORU^R01 nor ADT^A01.
                    LogUtils.Error(typeof(MessageConvertor), "unavailable format of the LIS:" + str);
                    result = null;
                }
            }
            catch (Exception e)
            {
                // Exceptions from parsing or field access end here, so the caller gets the same
                // null as for an unusable format.
                Console.WriteLine(e.Message);
                LogUtils.Error(typeof(MessageConvertor), e);
                result = null;
            }
            return result;
        }

        /**
         * obr串
         *
         * @param msg
         * @return
         */
        private static String findOBRString(String msg)
        {

            // ReadLine splits on CR as well as LF, matching HL7 segment separators; the last line
            // starting with OBR wins, and null is returned if there is none.
            StringReader reader = new StringReader(msg);
            string strLine = null;
            string obrString = null;
            while ((strLine = reader.ReadLine()) != null)
            {
                if (strLine != null && strLine.Trim().Length >= 5 && strLine.Trim().StartsWith("OBR"))
                {
                    obrString = strLine;
                    // The escape sequence with its surrounding spaces becomes a literal '&', the
                    // subcomponent separator, so the parser treats it as a delimiter.
                    obrString = obrString.Replace(" \\T\\ ", "&");
                }
            }
            Console.WriteLine("obrString:" + obrString);
            return obrString;
        }

        private static String findOBRName(String msg)
        {
            // Field index 2 of an OBR line is OBR-2; a line with fewer than three parts gives
            // null.
            string[] split = msg.Split('|');
            if (split.Length >= 3)
            {
                return split[2];
            }

            return null;
        }


        /**
         * 将时间转成ticks
         *
         * @param time
         * @return
         */
        private static long DateToTicks(DateTime? time)
        {
            // A null time uses a fixed date; the constant is subtracted from the ticks and the
            // difference divided by TicksPerSecond, so integer division truncates to whole
            // seconds.
            long timeTicks = (time == null ? DateTime.Parse("1990-01-01").Ticks : time.Value.Ticks) - 621355968000000000L;
            timeTicks /= TimeSpan.TicksPerSecond;
            return timeTicks;
        }



        /// <summary>
        /// 处理
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static Result ProcessingData(HL7Model model)
        {
            // The result is returned only when both conversion and saving succeed; otherwise null.
            Result result = LisProtocal(model.IP, model.Message);
            if (result != null)
            {
                if (saveNewResult(result))
                {
                    return result;
                }
            }

            return null;
        }

        /**
         * 保存接收到的结果
         *
         * @param r
         * @return
         */
        public static bool saveNewResult(Result r)
        {
            // The whole converted result is logged as JSON before anything is stored.
            LogUtils.Debug(typeof(MessageConvertor), "转换成对象：" + JsonConvert.SerializeObject(r));

            //  参数
            ConfigDAO configDAO = (ConfigDAO)DataHelp.getInstance().getDAO(typeof(ConfigDAO));
            // DAOs come from the shared DataHelp instance.
            SampleDAO sampleDAO = (SampleDAO)DataHelp.getInstance().getDAO(typeof(SampleDAO));
            ItemResultDAO itemResultDAO = (ItemResultDAO)DataHelp.getInstance().getDAO(typeof(ItemResultDAO));
            int lis_repeat = 0;//_lis_repeat_
            // A null SampleID is stored as empty.
            if (r.Sample.SampleID == null)
            {
                r.Sample.SampleID = "";
            }
            // _lis_repeat_ is read as an integer; a missing entry or a non-numeric value leaves 0.
            Config c = configDAO.GetConfigByName("_lis_repeat_");
            if (c != null)
            {
                try
                {
                    lis_repeat = Convert.ToInt32(c.Value);
                }
                catch
                {
                    lis_repeat = 0;
                }
            }
            //保存

            if (lis_repeat == 0)//不允许样本号重复
            {
                // Reached when _lis_repeat_ is 0: the sample is saved without any fingerprint
                // lookup.
                sampleDAO.SaveOne(r.Sample);
            }
            else//允许样本号重复
            {

                //指纹在数据库的情况下,?不保存
                if (sampleDAO.GetOne(r.Sample.InfoUUID) == null)//指纹不存在，可存
                {
                    // Reached for non-zero _lis_repeat_ only when no sample has this InfoUUID;
                    // with "1", resending a message with the same MSH-3, MSH-4 and MSH-13 hits the
                    // else branch and returns false before any items are saved.
                    sampleDAO.SaveOne(r.Sample);
                }
                else//指纹存在
                {
                    LogUtils.Debug(typeof(MessageConvertor), r.Sample.InfoUUID + ": 指纹存在,且不允许重复接收！");
                    return false;
                }

            }
            //判断结果里的阳阴性
            if (r.Items.Count > 0)
            {
                // A result starting with '>' gets an up arrow and one starting with '<' a down
                // arrow, replacing the OBX-8 flag; the first character is checked untrimmed, so "
                // >5" keeps its flag.
                foreach (ItemResult item in r.Items)//遍历该结果的结果数据；
                {
                    if (item.Result != null && item.Result.Trim().Length > 0)
                    {
                        if (item.Result.ToCharArray()[0] == '>')
                        {
                            item.Trend = "↑";
                        }
                        else if (item.Result.ToCharArray()[0] == '<')
                        {
                            item.Trend = "↓";
                        }
                    }

                }
                //将之前的结果删除
                itemResultDAO.DeleteOldData(r.Items[0].SampleID);

                // All items carry the same SampleID, the fingerprint, so the first item's value
                // stands for all in the deletion just above. That deletion runs before saving so
                // the new set isn't removed along with the old. With no items nothing is deleted
                // and true is still returned.
                itemResultDAO.SaveOrUpdate(r.Items);

            }
            //保存数据库
            return true;
        }

    }
}
