/*
 * Builds a filled Word report for one sample from a .docx template. getReportData collects config
 * strings, sample fields and per-item results into a ReportDataV2, whose Parames keys match the
 * template's form-field names, and adds interpretation lines for items that are flagged or outside
 * their range. fillTemplate then takes that object: it turns the interpretation lines into the
 * "jd" parameter, loads the template, swaps the logo and header title, writes the parameters into
 * text form fields and hands the item list to the third table. Both steps read configuration
 * through the DAO objects returned by DataHelp.getInstance().
 */
using Telrerix.Api;
using Telrerix.Data;
using Telrerix.Data.dao;
using Telrerix.Data.entity;
using Telrerix.Utils.model;
using Spire.Doc;
using Spire.Doc.Collections;
using Spire.Doc.Documents;
using Spire.Doc.Fields;
using Spire.Doc.Formatting;
using Spire.Doc.Interface;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Text;

namespace Telrerix.Utils
{
    public class WordHelp
    {
        /// <summary>
        /// Returns an empty Spire document; the nested initializer sets FormFieldShading on the
        /// document's existing Properties object rather than assigning a new one.
        /// </summary>
        public static Document createNewDocument()
        {
            return new Document() { Properties = { FormFieldShading = true } };
        }
        /// <summary>
        /// Puts the logo file into every untitled picture in the first cell of the first row of
        /// table 0. Pictures that have a Title are left unchanged. A null or empty logo path skips
        /// the whole step.
        /// </summary>
        private static void replaceLogo(Document doc, string logo)
        {
            if (!string.IsNullOrEmpty(logo))
            {
                ITable table = DocumentFiller.getTable(doc, 0);
                if (table != null)
                {
                    foreach (Paragraph par in table.FirstRow.Cells[0].Paragraphs)
                    {
                        foreach (DocumentObject docPicture in par.ChildObjects)
                        {
                            if (docPicture.DocumentObjectType == Spire.Doc.Documents.DocumentObjectType.Picture)
                            {
                                DocPicture docp = docPicture as DocPicture;
                                if (docp != null && string.IsNullOrEmpty(docp.Title))
                                {
                                    // The template's width and height are saved before LoadImage
                                    // and written back afterwards, so the new image keeps the
                                    // frame size of the picture it replaces.
                                    float width = docp.Width;
                                    float height = docp.Height;
                                    docp.LoadImage(logo);
                                    docp.Width = width;
                                    docp.Height = height;
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Overwrites the first paragraph of section 0's header with the "_report_title_" config
        /// value, in 20 pt bold. A missing or empty value leaves the template header as it is.
        /// </summary>
        private static void replaceHeader(Document doc)
        {
            ConfigDAO cd = (ConfigDAO)DataHelp.getInstance().getDAO(typeof(ConfigDAO));
            Config cfg = cd.GetConfigByName("_report_title_");
            string title = (cfg != null && !string.IsNullOrEmpty(cfg.Value)) ? cfg.Value : "" ;
            if (!string.IsNullOrEmpty(title))
            {
                try
                {
                    // The empty catch drops any error from this block, for example a template with
                    // no header paragraph, so a header problem never stops the report from being
                    // built.
                    IParagraph par = doc.Sections[0].HeadersFooters.Header.FirstParagraph;
                    par.Text = "";
                    TextRange textRange = par.AppendText(title);
                    textRange.CharacterFormat.FontSize = 20;
                    textRange.CharacterFormat.FontName = "Microsoft JhengHei";
                    textRange.CharacterFormat.Bold = true;
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// 填充word
        /// </summary>
        public static Document fillTemplate(string path, ReportDataV2 data, string l, string h, string logo)
        {
            // data.Parames must not already contain "jd", because Dictionary.Add throws on a
            // duplicate key; filling the same data object twice therefore fails here.
            Document doc = new Document();
            if (data.unscramble != null && data.unscramble.Count > 0)
            {
                // Interpretation lines are joined with carriage returns into one "jd" value; with
                // no lines, "jd" is still added as an empty string so its field gets cleared.
                data.Parames.Add("jd", string.Join("\r", data.unscramble));
            }
            else
            {
                data.Parames.Add("jd", "");
            }

            // The stream is closed as soon as the template is loaded; the document keeps no hold
            // on the file.
            using (FileStream stream = File.OpenRead(path))
                doc.LoadFromStream(stream, FileFormat.Docx);

            //更新公司logo
            replaceLogo(doc, logo);

            //替换标题
            replaceHeader(doc);

            // Shading is set after LoadFromStream, so it applies whatever setting the template
            // carried.
            doc.Properties.FormFieldShading = true;
            //按key找对应的文本框替换值
            try
            {
                // Only fields in section 0's body are filled. A field whose name is not in Parames
                // hits the KeyNotFoundException catch and gets an empty string.
                foreach (FormField formField in doc.Sections[0].Body.FormFields)
                {
                    object val;
                    try
                    {
                        val = data.Parames[formField.Name];
                    }
                    catch
                    {
                        val = "";
                    }
                    // Only text-input form fields are written; check boxes and drop-downs keep
                    // their template state.
                    if (val != null && val != DBNull.Value && formField.Type == FieldType.FieldFormTextInput)
                    {
                        formField.Text = val.ToString();
                    }
                }
            }
            catch (Exception ex) 
            {
                Console.WriteLine(ex.ToString());
                LogUtils.Error(typeof(WordHelp), ex);
                // Any error while walking the form fields makes the method return null, and the
                // item table is then skipped; callers must check for null.
                doc = null;
            }
            if (doc != null) 
            {
                //添加检测项目列表
                ITable table = DocumentFiller.getTable(doc, 2);
                if (table != null)
                {
                    DocumentFiller.addRows(table, data.items, l ,h);
                }
            }
            return doc;
        }

        /// <summary>
        /// Returns table i of section 0, or null when the index is out of range or the object is
        /// not an ITable.
        /// </summary>
        private static ITable getTable(Document doc, int i)
        {
            ITable table = null;
            try
            {
                table = doc.Sections[0].Tables[i] as ITable;
            }
            catch
            {
                table = null;
            }
            return table;
        }

        /// <summary>
        /// Formats a run as 10 pt Microsoft JhengHei; bold is set explicitly either way, so a run
        /// that was already bold is cleared when bold is false.
        /// </summary>
        private static void setStyle(TextRange range, bool bold)
        {
            range.CharacterFormat.FontSize = 10;
            range.CharacterFormat.FontName = "Microsoft JhengHei";
            if (bold)
            {
                range.CharacterFormat.Bold = true;
            }
            else
            {
                range.CharacterFormat.Bold = false;
            }
        }

        /// <summary>
        /// Adds one row per item with a 1-based running number in cell 0, then pads with blank rows
        /// up to 13 rows in total. For example, 5 items add 8 blank rows; 13 or more items add
        /// none.
        /// </summary>
        private static void addRows(ITable table, ReportData data)
        {
            int tabRowsInit = 13;
            int count = 0;
            foreach (var item in data.items)
            {
                TableRow dataRow = table.AddRow();
                dataRow.Cells[0].AddParagraph().AppendText((++count).ToString() + "");
                dataRow.Cells[1].AddParagraph().AppendText(item.Tag);
                dataRow.Cells[2].AddParagraph().AppendText(item.TagName);
                dataRow.Cells[3].AddParagraph().AppendText((item.Result ?? ""));
                dataRow.Cells[4].AddParagraph().AppendText(item.Range);
                dataRow.Cells[5].AddParagraph().AppendText(item.Trend);
                dataRow.Cells[6].AddParagraph().AppendText(item.Unit);
            }
            int rest = tabRowsInit - count;
            if (rest > 0)
            {
                for (int i = 0; i < rest; i++)
                {
                    table.AddRow();
                }
            }
        }

        /// <summary>
        /// Collects everything one report needs. key chooses the template file and the prefix for
        /// interpretation lookups; id chooses the sample. Parames gets only empty strings for
        /// missing values, so fillTemplate never writes null.
        /// </summary>
        public static ReportDataV2 getReportData(string key, string id)
        {
            ReportDataV2 report = new ReportDataV2();
            report.items.Clear();

            ConfigDAO cd = (ConfigDAO)DataHelp.getInstance().getDAO(typeof(ConfigDAO));
            UnscrambleDAO ud = (UnscrambleDAO)DataHelp.getInstance().getDAO(typeof(UnscrambleDAO));
            //模板取值方式
            report.Template = Path.Combine(Environment.CurrentDirectory, "files", "template", key + NgConstant.TemplateSuffix);

            Config config = cd.GetConfigByName("_report_title_");
            report.Parames.Add("title", (config != null && !string.IsNullOrEmpty(config.Value)) ? config.Value : "");

            //备注
            config = cd.GetConfigByName("_report_remark_");
            report.Parames.Add("ps", (config != null && !string.IsNullOrEmpty(config.Value)) ? config.Value : "");
            //检查者
            config = cd.GetConfigByName("_Inspector_");
            report.Parames.Add("Inspector", (config != null && !string.IsNullOrEmpty(config.Value)) ? config.Value : "");
            //审核者（医师）
            config = cd.GetConfigByName("_Doctor_");
            report.Parames.Add("Doctor", (config != null && !string.IsNullOrEmpty(config.Value)) ? config.Value : "");
            //医院名
            config = cd.GetConfigByName("_HospitalName_");
            report.Parames.Add("HospitalName", (config != null && !string.IsNullOrEmpty(config.Value)) ? config.Value : "");
            //医院电话
            config = cd.GetConfigByName("_HospitalPhone_");
            report.Parames.Add("HospitalPhone", (config != null && !string.IsNullOrEmpty(config.Value)) ? config.Value : "");
            //医院地址
            config = cd.GetConfigByName("_HospitalAddress_");
            report.Parames.Add("HospitalAddress", (config != null && !string.IsNullOrEmpty(config.Value)) ? config.Value : "");

            SampleDAO sd = (SampleDAO)DataHelp.getInstance().getDAO(typeof(SampleDAO));
            Sample sample = sd.GetOne(id);
            // With no matching sample, none of the sample keys are added and the item query is
            // skipped, so the report has config values but no items.
            if (sample != null)
            {
                report.Parames.Add("SampleID", !string.IsNullOrEmpty(sample.SampleID) ? sample.SampleID : "");
                report.Parames.Add("SampleType", !string.IsNullOrEmpty(sample.SampleType) ? sample.SampleType : "");
                report.Parames.Add("Nickname", !string.IsNullOrEmpty(sample.Nickname) ? sample.Nickname : "");
                report.Parames.Add("Sex", !string.IsNullOrEmpty(sample.Sex) ? sample.Sex : "");
                report.Parames.Add("PetType", !string.IsNullOrEmpty(sample.Kind) ? sample.Kind : "");
                report.Parames.Add("PetVariety", !string.IsNullOrEmpty(sample.PetVariety) ? sample.PetVariety : "");
                report.Parames.Add("PetOwner", !string.IsNullOrEmpty(sample.PetOwner) ? sample.PetOwner : "");
                report.Parames.Add("Age", !string.IsNullOrEmpty(sample.Age) ? sample.Age : "");
                // The two timestamps are formatted with a fixed pattern such as 2024/05/01 14:30;
                // PrintTime is taken from the local clock when the report is built, not from the
                // sample.
                report.Parames.Add("CreateTime", sample.CreateTime.ToString("yyyy/MM/dd HH:mm"));
                report.Parames.Add("SendTime", sample.SendTime.ToString("yyyy/MM/dd HH:mm"));
                report.Parames.Add("Remark", !string.IsNullOrEmpty(sample.Remark) ? sample.Remark : "");
                report.Parames.Add("DiscID", !string.IsNullOrEmpty(sample.DiscID) ? sample.DiscID : "");
                report.Parames.Add("MachineID", !string.IsNullOrEmpty(sample.MachineID) ? sample.MachineID : "");
                report.Parames.Add("Version", !string.IsNullOrEmpty(sample.Version) ? sample.Version : "");
                report.Parames.Add("MachineType", !string.IsNullOrEmpty(sample.MachineType) ? sample.MachineType : "");
                report.Parames.Add("Hospital", !string.IsNullOrEmpty(sample.Hospital) ? sample.Hospital : "");
                report.Parames.Add("Project", !string.IsNullOrEmpty(sample.Project) ? sample.Project : "");
                report.Parames.Add("PrintTime", DateTime.Now.ToString("yyyy/MM/dd HH:mm"));
                report.Parames.Add("PRecordID", !string.IsNullOrEmpty(sample.PID) ? sample.PID : "");
            }

            //具体的项目的值
            ItemResultDAO rd = (ItemResultDAO)DataHelp.getInstance().getDAO(typeof(ItemResultDAO));
            DataTable dt = sample != null ? rd.GetListBySample(sample.InfoUUID) : null;
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow row in dt.Rows)
                {
                    // The (long) cast unboxes Seq and only works if the column holds an Int64; any
                    // other numeric type throws InvalidCastException.
                    RowModel item = new RowModel() { Serial = (long)row["Seq"], Tag = row["Tag"] as string, Unit = row["Util"] as string, Trend = "" };
                    string vstr = row["Result"] as string;
                    if (!string.IsNullOrEmpty(vstr))
                    {
                        // Result text may begin with "*", which is stripped and noted in startTag,
                        // and then with "<" or ">". For example, "*<0.5" gives startTag true, Flag
                        // "<" and Result 0.5.
                        if (vstr.StartsWith("*"))
                        {
                            vstr = vstr.Substring(1);
                            item.startTag = true;
                        }
                        else
                        {
                            item.startTag = false;
                        }
                        if (vstr.StartsWith("<"))
                        {
                            item.Flag = "<";
                            // Parsing uses the invariant culture, so "." is always the decimal
                            // separator. Text that still is not a number throws FormatException,
                            // and it is not caught here.
                            item.Result = Convert.ToDouble(vstr.Replace("<", ""), System.Globalization.CultureInfo.InvariantCulture);
                        }
                        else if (vstr.StartsWith(">"))
                        {
                            item.Flag = ">";
                            item.Result = Convert.ToDouble(vstr.Replace(">", ""), System.Globalization.CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            item.Flag = "";
                            vstr = NumberUtils.RemoveNonLastDecimalPoints(vstr);
                            item.Result = Convert.ToDouble(vstr, System.Globalization.CultureInfo.InvariantCulture);
                        }
                    }
                    // An empty result leaves Flag null and Result 0. Such an item falls to the
                    // range check below and is compared as 0.
                    string range = row["Range"] as string;
                    if (!string.IsNullOrEmpty(range))
                    {
                        // Range must be exactly "min-max". For example, "3.5-7.2" gives Min 3.5
                        // and Max 7.2, while "-1-5" splits into three parts and leaves both bounds
                        // null.
                        string[] rags = range.Split('-');
                        if (rags.Length == 2)
                        {
                            item.Min = Convert.ToDouble(cleanPoint(rags[0]), System.Globalization.CultureInfo.InvariantCulture);
                            item.Max = Convert.ToDouble(cleanPoint(rags[1]), System.Globalization.CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            item.Min = null;
                            item.Max = null;
                        }
                    }
                    else
                    {
                        item.Min = null;
                        item.Max = null;
                    }
                    report.items.Add(item);
                }
            }
            // Items are ordered by the comparer from ConfigDAO before the interpretation lines are
            // numbered, so the numbering follows that order.
            report.items.Sort(cd.GetIComparer());
            //检测项目参考值列表

            foreach (var item in report.items)
            {
                // A "<" or ">" flag chooses the Low or High text directly, whatever Min and Max
                // are.
                if (item.Flag == ">")
                {
                    Unscramble tran = ud.GetByName(key + "_" + item.getTagString().Replace("*", ""));
                    if (tran != null && !string.IsNullOrEmpty(tran.High)) 
                    {
                        report.unscramble.Add((report.unscramble.Count + 1) + "." + item.Tag + ": " + tran.High);
                    }
                }
                else if (item.Flag == "<")
                {
                    Unscramble tran = ud.GetByName(key + "_" + item.getTagString().Replace("*", ""));
                    if (tran != null && !string.IsNullOrEmpty(tran.Low))
                    {
                        report.unscramble.Add((report.unscramble.Count + 1) + "." + item.Tag + ": " + tran.Low);
                    }
                }
                else 
                {
                    // Unflagged items are checked only when both bounds are known; a result equal
                    // to Min or Max counts as in range.
                    if (item.Max.HasValue && item.Min.HasValue) 
                    {
                        if (item.Result > item.Max)
                        {
                            Unscramble tran = ud.GetByName(key + "_" + item.getTagString().Replace("*", ""));
                            if (tran != null && !string.IsNullOrEmpty(tran.High))
                            {
                                report.unscramble.Add((report.unscramble.Count + 1) + "." + item.Tag + ": " + tran.High);
                            }
                        }
                        if ((item.Result < item.Min))
                        {
                            Unscramble tran = ud.GetByName(key + "_" + item.getTagString().Replace("*", ""));
                            if (tran != null && !string.IsNullOrEmpty(tran.Low))
                            {
                                report.unscramble.Add((report.unscramble.Count + 1) + "." + item.Tag + ": " + tran.Low);
                            }
                        }
                    }
                }
            }
            return report;
        }

        /// <summary>
        /// Keeps only the last decimal point by scanning right to left and dropping every later "."
        /// found, then reverses the result. For example, "1.2.5" becomes "12.5".
        /// </summary>
        private static string cleanPoint(string code) 
        {
            bool first = true;
            StringBuilder sb = new StringBuilder();
            char[] arr = code.ToCharArray();
            for (int i = arr.Length - 1; i >= 0 ; i--)
            {
                if (arr[i] == '.')
                {
                    if (first)
                    {
                        sb.Append(arr[i]);
                        first = false;
                    }
                }
                else
                {
                    sb.Append(arr[i]);
                }
            }
            return new string(sb.ToString().Reverse().ToArray());
        }
    }
}
