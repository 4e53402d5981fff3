/*
 * Builds the report for the currently selected ID, writes it to a cached .doc file under the
 * working directory, and shows it in docViewer1, which the XAML draws on top of docViewer2. The
 * print handler sends that viewer's pages to a print dialog. The save handler loads the cached
 * file into docViewer2 and saves it as a PDF named after the sample ID. The path field links the
 * two: the constructor sets it and the save handler reads it.
 */
using Telrerix.Api;
using Telrerix.Data;
using Telrerix.Data.dao;
using Telrerix.Data.entity;
using Telrerix.Resource;
using Telrerix.Utils;
using Telrerix.Utils.model;
using Spire.Doc;
using Spire.DocViewer.Wpf;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using LayuiTemplate.Global;

namespace LayuiFundamentalElement.Views
{
    /// <summary>
    /// Preview.xaml 的交互逻辑
    /// </summary>
    public partial class Preview : UserControl
    {
        /// <summary>
        /// Holds the location of the cached .doc written by the constructor. It stays null if the
        /// report could not be built, and the save handler converts the file found here.
        /// </summary>
        string path ;
        public Preview()
        {
            InitializeComponent();

            // A failure while fetching the data, filling the template or writing the cache is only
            // written to the console, and the viewer is left empty.
            try
            {
                ReportDataV2 data = WordHelp.getReportData(MultiLanguage.Language, Api.getInstance().SelectedID);
                Document doc = BuildDocument(data, MultiLanguage.TryFindResource("low") , MultiLanguage.TryFindResource("hight"));
                if (doc != null)
                {
                    // Each construction overwrites the same cache file. This code does not create
                    // the access/cache folder.
                    path = System.IO.Path.Combine(Environment.CurrentDirectory, "access", "cache", "welvolor_temp.doc");
                    doc.SaveToFile(path);
                    docViewer1.LoadFromFile(path);
                } 
            }
            catch (Exception ex)
            { 
                Console.WriteLine(ex);
            }
        }
        /// <summary>
        /// Reads the _image_path_ setting to find an image under files/images in the working
        /// directory, then passes it to the template filler together with the labels l and h. If
        /// the setting is missing or empty, null is passed instead.
        /// </summary>
        protected Document BuildDocument(ReportDataV2 data, string l ,string h)
        {
            ConfigDAO dao = (ConfigDAO)DataHelp.getInstance().getDAO(typeof(ConfigDAO));
            Config config = dao.GetConfigByName("_image_path_");
            string imagePath ;
            if (config != null && !string.IsNullOrEmpty(config.Value))
            {
                imagePath = Path.Combine(Environment.CurrentDirectory, "files", "images", config.Value);
            }
            else
            {
                imagePath = null; 
            }
            return WordHelp.fillTemplate(data.Template, data, l, h, imagePath);
        }
        void LayButton_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.PrintDialog printDialog = new System.Windows.Controls.PrintDialog();
            // An empty viewer reports zero pages, so the maximum is held at 1 or more. With 3
            // pages, the user may choose any range from 1 to 3.
            printDialog.MaxPage = (uint)(docViewer1.PageCount>0? docViewer1.PageCount:1);
            printDialog.MinPage = 1;
            printDialog.UserPageRangeEnabled = true;
            // ShowDialog returns a nullable bool, and its Value is true only when the user
            // confirms.
            if (printDialog.ShowDialog().Value)
            {
                try
                {
                    #region printDialog
                    docViewer1.PrintDialog = printDialog;
                    printDialog.PrintDocument(docViewer1.PrintDocument.DocumentPaginator, MultiLanguage.TryFindResource("str063"));
                    #endregion
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        void LayButton_Click2(object sender, RoutedEventArgs e)
        {
            ConfigDAO dao = (ConfigDAO)DataHelp.getInstance().getDAO(typeof(ConfigDAO));
            ReportDataV2 data = WordHelp.getReportData(MultiLanguage.Language, Api.getInstance().SelectedID);
            Document doc = BuildDocument(data, MultiLanguage.TryFindResource("low"), MultiLanguage.TryFindResource("hight"));
            if (doc != null)
            {
                // The output folder comes from the _sfp_ setting and is created if it is missing.
                // Without that setting, a fixed drive root is used.
                string savePath = "";
                Config conf = dao.GetConfigByName("_sfp_");
                if (conf == null || string.IsNullOrEmpty(conf.Value))
                {
                    savePath = "D:\\";
                }
                else
                {
                    savePath = conf.Value;
                    if (!Directory.Exists(savePath))
                    {
                        Directory.CreateDirectory(savePath);
                    }
                }
                try
                {
                    // The PDF is named after the report's SampleID parameter, or after the
                    // selected ID when that parameter is empty.
                    string fileName = data.Parames["SampleID"];
                    if (string.IsNullOrEmpty(fileName))
                    {
                        fileName = Api.getInstance().SelectedID;
                    }
                    string okpath = Path.Combine(savePath, fileName + ".pdf");
                    bool ok = false;
                    int attempts = 0;
                    // The conversion repeats until the PDF is larger than 1024 bytes or ten
                    // attempts have run. For example, saves of 600 and then 40,000 bytes stop
                    // after the second pass, and ten small saves still end the loop.
                    do
                    {
                        docViewer2.LoadFromFile(path);
                        docViewer2.SaveToFile(okpath);
                        docViewer2.CloseDocument();
                        attempts++;
                        FileInfo finfo = new FileInfo(okpath);
                        if (finfo.Length > 1024 || attempts >= 10)
                        {
                            ok = true;
                            LogUtils.Info(this.GetType(), "file length："+ finfo.Length);
                        }

                    } while (!ok);

                }
                catch (Exception ex) 
                {
                    Console.WriteLine(ex);
                    MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                LayDialogParameter dialogParameter = new LayDialogParameter();
                dialogParameter.Add("Title", MultiLanguage.TryFindResource("notice"));
                dialogParameter.Add("Message", MultiLanguage.TryFindResource("pdf_success"));
                dialogParameter.Add("IsShowCancel", false);
                LayuiTemplate.Global.LayDialog.ShowDialog("DialogMessageView", dialogParameter, null);
            }
        }
    }
}
