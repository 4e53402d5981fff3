/*
 * Builds a report's data and fills a Word template with it. getReportData collects config strings
 * and one sample's fields into data.Parames under keys that match form-field names. It also loads
 * the sample's item results into data.items and sorts them. fillTemplate loads the template,
 * writes the Parames values into the text-input form fields of the first section, and adds one row
 * per item to the second table. data.Template holds a template path built from the key.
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
using Spire.Doc.Interface;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;

namespace Telrerix.Utils
{
    public class WordDocumentHelpV1
    {

        /// <summary>
        /// Returns an empty document with form-field shading turned on.
        /// </summary>
        public static Document createNewDocument() {
            Document doc = new Document();
            doc.Properties.FormFieldShading = true;
           
            return doc;
        }

        /// <summary>
        /// Returns null when filling the form fields throws. Otherwise the document is returned,
        /// with item rows added when the second table exists.
        /// </summary>
        public static Document fillTemplate(string path, ReportData data) {
                

                //创建新的文档对象，并从文件流中读取模板文件
                Document doc = new Document();
                // The template is read as the binary .doc format.
                using (FileStream stream = File.OpenRead(path))
                    doc.LoadFromStream(stream, FileFormat.Doc);
                doc.Properties.FormFieldShading = true;

                //遍历文档中所有的表单域并填写表单域的值
                try
                {
                    Object val = null;
                    foreach (FormField field in doc.Sections[0].Body.FormFields)
                    {
                        try { 
                    
                            // When the lookup throws (for example, a field name with no matching
                            // key), val becomes "", so that field's text is set to empty.
                            val = data.Parames[field.Name];

                        }
                        catch {
                            val = "";
                        }

                        //如果值不为空且表单类型为FormFieldType.Text类型，则填写值
                        if (val != null && val != DBNull.Value)
                        {
                            // Only text-input fields are written. A null or DBNull value skips the
                            // field and keeps the template's text.
                            if (field.Type == FieldType.FieldFormTextInput)
                            {
                                field.Text = val.ToString();
                            }
                        }
                    }
                }
                catch
                {
                       // Any exception in the loop throws away the whole document, so the caller
                       // gets null.
                       doc = null;
                    }

                    if(doc != null) { 

                    //通过表格索引获得该表格
                    ITable table = getTable(doc, 1);
                        // Index 1 is the first section's second table; if it is missing, no rows
                        // are added and the filled document is still returned.
                        if(table != null)
                             addRows(table, data);
                }
            return doc;
        }

        /// <summary>
        /// Returns null instead of throwing when the section or table index is missing.
        /// </summary>
        private static ITable getTable(Spire.Doc.Document doc, int i) {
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

        /**
         * 向指定的表中添加多行数据
         * @param table
         * @param data
         * @return void
         * 
         * */
        private static void addRows(ITable table, ReportData data) {

                // Blank rows are added until 13 rows have been appended: 5 items add 8 blank rows,
                // and 13 or more items add none.
                int size = 13;
                int index = 0;
                foreach(model.Items ri in data.items) {
                    TableRow row = table.AddRow();
                    // Cell 0 holds a running number that starts at 1. A null Result is written as
                    // empty text; the other fields are passed as they are.
                    row.Cells[0].AddParagraph().AppendText((++index) + "");
                    row.Cells[1].AddParagraph().AppendText(ri.Tag);
                    row.Cells[2].AddParagraph().AppendText(ri.TagName);
                    row.Cells[3].AddParagraph().AppendText(ri.Result == null ? "" : ri.Result);
                    row.Cells[4].AddParagraph().AppendText(ri.Range);
                    row.Cells[5].AddParagraph().AppendText(ri.Trend);
                    row.Cells[6].AddParagraph().AppendText(ri.Unit);
                }

                int rest = size - index;
                if (rest > 0){
                    for (int i = 0; i < rest; i++)
                    {
                        table.AddRow();
                    }
                }
        }


        public static ReportData getReportData(string key, string id) {

            ReportData data = new ReportData();
            // Starts from an empty item list, so every item comes from this sample.
            data.items.Clear();

            //获取报告模板

            ConfigDAO cDao = DataHelp.getInstance().getDAO(typeof(ConfigDAO)) as ConfigDAO;
            // The template path is built as current directory/files/template/key plus the suffix
            // constant; whether the file exists is not checked here.
            data.Template = Path.Combine(Environment.CurrentDirectory ,"files","template" , key + NgConstant.TemplateSuffix);

            // A missing or empty config value becomes "", so these seven keys are always present
            // in Parames.
            Config config = cDao.GetConfigByName("_report_title_");
            data.Parames.Add("title", (config != null && !String.IsNullOrEmpty(config.Value))? config.Value:"");

            config = cDao.GetConfigByName("_report_remark_");
            data.Parames.Add("ps", (config != null && !String.IsNullOrEmpty(config.Value)) ? config.Value : "");

            config = cDao.GetConfigByName("_Inspector_");
            data.Parames.Add("Inspector", (config != null && !String.IsNullOrEmpty(config.Value)) ? config.Value : "");

            config = cDao.GetConfigByName("_Doctor_");
            data.Parames.Add("Doctor", (config != null && !String.IsNullOrEmpty(config.Value)) ? config.Value : "");

            config = cDao.GetConfigByName("_HospitalName_");
            data.Parames.Add("HospitalName", (config != null && !String.IsNullOrEmpty(config.Value)) ? config.Value : "");

            config = cDao.GetConfigByName("_HospitalPhone_");
            data.Parames.Add("HospitalPhone", (config != null && !String.IsNullOrEmpty(config.Value)) ? config.Value : "");

            config = cDao.GetConfigByName("_HospitalAddress_");
            data.Parames.Add("HospitalAddress", (config != null && !String.IsNullOrEmpty(config.Value)) ? config.Value : "");


            SampleDAO sDao = DataHelp.getInstance().getDAO(typeof(SampleDAO)) as SampleDAO;

            // If no sample is found, the sample keys are not added and no items are loaded;
            // fillTemplate's lookup then turns those fields into empty text.
            Sample sample = sDao.GetOne(id);

            if (sample != null) {

                data.Parames.Add("SampleID", !string.IsNullOrEmpty(sample.SampleID) ? sample.SampleID:"");
                data.Parames.Add("SampleType", !string.IsNullOrEmpty(sample.SampleType) ? sample.SampleType : "");
                data.Parames.Add("Nickname", !string.IsNullOrEmpty(sample.Nickname) ? sample.Nickname : "");
                data.Parames.Add("Sex", !string.IsNullOrEmpty(sample.Sex) ? sample.Sex : "");
                data.Parames.Add("PetType", !string.IsNullOrEmpty(sample.Kind) ? sample.Kind : "");
                data.Parames.Add("PetVariety", !string.IsNullOrEmpty(sample.PetVariety) ? sample.PetVariety:"");
                data.Parames.Add("PetOwner", !string.IsNullOrEmpty(sample.PetOwner) ? sample.PetOwner:"");
                data.Parames.Add("Age", !string.IsNullOrEmpty(sample.Age) ? sample.Age : "");
                // Times use the "yyyy/MM/dd HH:mm" format; PrintTime is the local time when the
                // data is built.
                data.Parames.Add("CreateTime", sample.CreateTime.ToString("yyyy/MM/dd HH:mm"));
                data.Parames.Add("SendTime", sample.SendTime.ToString("yyyy/MM/dd HH:mm"));
                data.Parames.Add("Remark", !string.IsNullOrEmpty(sample.Remark) ? sample.Remark : "");
                data.Parames.Add("DiscID", !string.IsNullOrEmpty(sample.DiscID) ? sample.DiscID:"");
                data.Parames.Add("MachineID", !string.IsNullOrEmpty(sample.MachineID) ? sample.MachineID :"");
                data.Parames.Add("Version", !string.IsNullOrEmpty(sample.Version)? sample.Version:"");
                data.Parames.Add("MachineType", !string.IsNullOrEmpty(sample.MachineType) ? sample.MachineType : "");
                data.Parames.Add("Hospital", !string.IsNullOrEmpty(sample.Hospital) ? sample.Hospital : "");
                data.Parames.Add("Project", !string.IsNullOrEmpty(sample.Project) ? sample.Project : "");
                data.Parames.Add("PrintTime", System.DateTime.Now.ToString("yyyy/MM/dd HH:mm"));
                data.Parames.Add("PRecordID", !string.IsNullOrEmpty(sample.PID) ? sample.PID : "");

                
            }


            ItemResultDAO iDao = DataHelp.getInstance().getDAO(typeof(ItemResultDAO)) as ItemResultDAO;

            DataTable irs = sample != null ? iDao.GetListBySample(sample.InfoUUID) : null;

            if (irs != null && irs.Rows.Count > 0)
            {
                foreach (DataRow row in irs.Rows)
                {

                    // Seq is cast directly, so the column must hold a long; the text columns
                    // become null when absent or of another type. Unit is read from the "Util"
                    // column.
                    Items items = new Items
                    {
                        Serial = (long)row["Seq"],
                        Tag = row["Tag"] as string,
                        TagName = row["TagName"] as string,
                        Result = row["Result"] as string,
                        Unit = row["Util"] as string,
                        Range = row["Range"] as string,
                        Trend = row["Trend"] as string
                    };
                    data.items.Add(items);
                }

            }

            // Items are sorted by the comparer that ConfigDAO supplies, and rows are written in
            // that order.
            data.items.Sort(cDao.GetIComparer());


            return data;
        }

    }
}
