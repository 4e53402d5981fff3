/*
 * Turns the selected sample row into a Word report and either prints it or saves it as a PDF, both
 * through the hidden docViewer2. Each button handler stores the row's ID in Api's SelectedID,
 * fetches report data for the current language and fills the template through BuildDocument. The
 * report is written to a temp file under access\cache, loaded into docViewer2 and closed
 * afterwards, so both handlers share that viewer but use different temp file names.
 */
using LayuiTemplate.Controls;
using LayuiTemplate.Global;
using Telrerix.Api;
using Telrerix.Data;
using Telrerix.Data.dao;
using Telrerix.Data.entity;
using Telrerix.Resource;
using Telrerix.Utils;
using Telrerix.Utils.model;
using Prism.Regions;
using Spire.Doc;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace LayuiFundamentalElement.Views
{
    /// <summary>
    /// Interaction logic for RecordView.xaml
    /// </summary>
    public partial class RecordView : UserControl
    {
        public IRegionManager Region;

        public RecordView()
        {
            InitializeComponent();
        }

        #region initWord

        /// <summary>
        /// Fills the record's template with the report data, the localized low and hight labels,
        /// and an image path from the _image_path_ config entry. For example, a current directory
        /// of C:\app and a value of a.png give C:\app\files\images\a.png; since Path.Combine keeps
        /// the last rooted part, an absolute value is used as is. A missing entry or empty value
        /// passes null.
        /// </summary>
        protected Document BuildDocument(ReportDataV2 data, string low, string hight)
        {
            Config config = ((ConfigDAO)DataHelp.getInstance().getDAO(typeof(ConfigDAO))).GetConfigByName("_image_path_");
            string imagePath = null;
            if (config != null && !string.IsNullOrEmpty(config.Value))
            {
                imagePath = Path.Combine(Environment.CurrentDirectory, "files", "images", config.Value);
            }
            else
            {
                imagePath = null;
            }
            return Telrerix.Utils.WordHelp.fillTemplate(
                data.Template,
                data,
                low,
                hight,
                imagePath
                );
        }

        /// <summary>
        /// Writes the document as Docx into a new MemoryStream; the caller owns the stream and must
        /// dispose it.
        /// </summary>
        protected Stream Doc2Stream(Document doc)
        {
            MemoryStream stream = new MemoryStream();
            doc.SaveToStream(stream, Spire.Doc.FileFormat.Docx);
            return stream;
        }


        /// <summary>
        /// Row type of the list grid: the click handlers cast SelectedItem to it, so rows of any
        /// other type throw InvalidCastException. ID selects the report data and SampleID names the
        /// saved PDF.
        /// </summary>
        public class NgSample
        {
            public string ID
            {
                get;
                set;
            }
            public string SampleID
            {
                get;
                set;
            }
            public string Name
            {
                get;
                set;
            }
            public string Sex
            {
                get;
                set;
            }
            public string Kind
            {
                get;
                set;
            }
            public DateTime Time
            {
                get;
                set;
            }
            public string Age
            {
                get;
                set;
            }
            public string SampleType
            {
                get;
                set;
            }
            public string DiscID
            {
                get;
                set;
            }
            public string Project
            {
                get;
                set;
            }
            public string PID
            {
                get;
                set;
            }
        }
        #endregion

        /// <summary>
        /// Prints the selected record's report; with no row selected it shows the err_003 notice
        /// with only an OK button.
        /// </summary>
        private void LayButton_Click(object sender, RoutedEventArgs e)
        {
            NgSample selectNgSampleCell = (NgSample)this.list.SelectedItem;
            if (selectNgSampleCell != null)
            {
                Api.getInstance().SelectedID = selectNgSampleCell.ID;

                ReportDataV2 reportData = WordHelp.getReportData(MultiLanguage.Language, Api.getInstance().SelectedID);

                Document doc = BuildDocument(reportData, MultiLanguage.TryFindResource("low"), MultiLanguage.TryFindResource("hight"));

                if (doc != null)
                {
                    // The same temp file is overwritten on every print, and the viewer loads the
                    // report from that file.
                    string tempFile = Path.Combine(Environment.CurrentDirectory, "access", "cache", "psk_temp.doc");
                    doc.SaveToFile(tempFile);
                    docViewer2.LoadFromFile(tempFile);

                    PrintDialog dialog = new PrintDialog();
                    // Bounds the page range by the viewer's page count, with at least 1: a count
                    // of 0 still allows page 1.
                    dialog.MaxPage = (uint)(docViewer2.PageCount > 0 ? docViewer2.PageCount : 1);
                    dialog.MinPage = 1;
                    dialog.UserPageRangeEnabled = true;
                    if (dialog.ShowDialog() == true)
                    {

                        // Only printing is inside try; errors while building or saving the report
                        // leave the handler. The finally block closes the viewer document whether
                        // printing succeeded or not.
                        try
                        {
                            docViewer2.PrintDialog = dialog;
                            dialog.PrintDocument(docViewer2.PrintDocument.DocumentPaginator, MultiLanguage.TryFindResource("str063"));

                        }
                        catch (Exception ex)
                        {
                            LogUtils.Error(this.GetType(), ex);
                            MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                        }
                        finally
                        {
                            docViewer2.CloseDocument();
                        }
                    }
                    else
                    {
                        docViewer2.CloseDocument();
                    }
                }
            }
            else
            {
                LayDialogParameter parameter1 = new LayDialogParameter();
                parameter1.Add("Title", MultiLanguage.TryFindResource("notice"));
                parameter1.Add("Message", MultiLanguage.TryFindResource("err_003"));
                parameter1.Add("IsShowCancel", false);
                LayDialog.ShowDialog("DialogMessageView", parameter1);
            }
        }

        /// <summary>
        /// Saves the selected record's report as a PDF named after its SampleID in the folder from
        /// the _sfp_ config entry.
        /// </summary>
        private void LayButton_Click2(object sender, RoutedEventArgs e)
        {
            NgSample selectNgSampleCell = (NgSample)this.list.SelectedItem;
            if (selectNgSampleCell != null)
            {
                ConfigDAO configDAO = (ConfigDAO)DataHelp.getInstance().getDAO(typeof(ConfigDAO));

                Api.getInstance().SelectedID = selectNgSampleCell.ID;

                ReportDataV2 reportData = WordHelp.getReportData(MultiLanguage.Language, Api.getInstance().SelectedID);

                Document doc = BuildDocument(reportData, MultiLanguage.TryFindResource("low"), MultiLanguage.TryFindResource("hight"));

                if (doc != null)
                {
                    // Its own temp file name keeps it from overwriting the print handler's
                    // psk_temp.doc.
                    string tempFile = Path.Combine(Environment.CurrentDirectory, "access", "cache", "psk_temp_pdf.doc");
                    doc.SaveToFile(tempFile);

                    string path = "";
                    Config savefile_path_config = configDAO.GetConfigByName("_sfp_");
                    // A missing or empty _sfp_ entry falls back to D:\ without creating it; a
                    // configured folder is created when absent, including missing parents, outside
                    // the try block.
                    if (savefile_path_config == null || string.IsNullOrEmpty(savefile_path_config.Value))
                    {
                        path = "D:\\";
                    }
                    else
                    {
                        path = savefile_path_config.Value;
                        if (!Directory.Exists(path))
                        {
                            Directory.CreateDirectory(path);
                        }
                    }
                    try
                    {

                        string file = Path.Combine(path, selectNgSampleCell.SampleID + ".pdf");
                        bool succ = false;
                        int attempts = 0;
                        // Repeats load, save and close until the PDF exceeds 1024 bytes or ten
                        // passes have run. For example, a first pass giving 800 bytes sets attempts to 1
                        // and repeats; a second giving 50,000 bytes stops. If every pass stays at
                        // or under 1024 bytes, attempts reaching 10 ends the loop anyway. The length is
                        // logged once, on the last pass.
                        do
                        {
                            docViewer2.LoadFromFile(tempFile);
                            docViewer2.SaveToFile(file);
                            docViewer2.CloseDocument();
                            attempts++;
                            FileInfo fi = new FileInfo(file);
                            if (fi.Length > 1024 || attempts >= 10)
                            {
                                succ = true;
                                LogUtils.Info(this.GetType(), "file length：" + fi.Length);
                            }

                        } while (!succ);
                    }
                    catch (Exception ex)
                    {
                        // Any exception in the loop, including FileInfo.Length when no PDF was
                        // written, is logged and shown instead of the success notice below.
                        LogUtils.Error(this.GetType(), ex);
                        MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                        return;
                    }


                    LayDialogParameter parameter1 = new LayDialogParameter();
                    parameter1.Add("Title", MultiLanguage.TryFindResource("notice"));
                    parameter1.Add("Message", MultiLanguage.TryFindResource("pdf_success"));
                    parameter1.Add("IsShowCancel", false);
                    LayDialog.ShowDialog("DialogMessageView", parameter1);
                }
            }
            else
            {
                LayDialogParameter parameter1 = new LayDialogParameter();
                parameter1.Add("Title", MultiLanguage.TryFindResource("notice"));
                parameter1.Add("Message", MultiLanguage.TryFindResource("err_003"));
                parameter1.Add("IsShowCancel", false);
                LayDialog.ShowDialog("DialogMessageView", parameter1);
            }
        }

        /// <summary>
        /// Same watermark replacement as the Panel date pickers, applied to Input_date.
        /// </summary>
        private void Input_date_Loaded(object sender, RoutedEventArgs e)
        {
            var datePicker = sender as DatePicker;
            if (datePicker == null) { return; }

            var dpTextBox = GetChildOfType<DatePickerTextBox>(datePicker);
            if (dpTextBox == null) { return; }

            var watermark = dpTextBox.Template.FindName("PART_Watermark", dpTextBox) as ContentControl;
            if (watermark == null) { return; }

            watermark.Content = MultiLanguage.TryFindResource("please_select");
        }

        /// <summary>
        /// Depth-first search of the visual tree as in Panel: returns the first descendant of type
        /// T, or null when none exists or depObj is null.
        /// </summary>
        public static T GetChildOfType<T>(DependencyObject depObj)
            where T : DependencyObject
        {
            if (depObj == null) return null;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                var child = VisualTreeHelper.GetChild(depObj, i);

                var result = (child as T) ?? GetChildOfType<T>(child);
                if (result != null) return result;
            }
            return null;
        }
    }
}
