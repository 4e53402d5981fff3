/*
 * Builds a filled report document for the currently selected record and prints it. A click fetches
 * report data for the current language and Api's SelectedID, and fills its template through
 * WordHelp with the localized low and high labels and an optional image path from config. The
 * result is saved to a cache file, loaded into the DocViewer, and sent to a print dialog whose
 * page range the viewer's page count limits. The nested NgResult is a bindable result row whose
 * Trend arrow is recomputed whenever Range or Result is set.
 */
using Telrerix.Data;
using Telrerix.Resource;
using Spire.Doc;
using Spire.Doc.Documents;
using Spire.Doc.Fields;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;

namespace LayuiFundamentalElement.Views
{
    /// <summary>
    /// TransitionControl.xaml 的交互逻辑
    /// </summary>
    public partial class TransitionControl : UserControl
    {
        public TransitionControl()
        {
            InitializeComponent();
           
        }
        /// <summary>
        /// An image path is passed only when the "_image_path_" config entry exists with a
        /// non-empty value. For example, "logo.png" becomes &lt;current
        /// directory&gt;\files\images\logo.png; otherwise fillTemplate gets null.
        /// </summary>
        protected Document BuildDocument(Telrerix.Utils.model.ReportDataV2 data, string low, string high)
        {
            var imagConfig = (Telrerix.Data.dao.ConfigDAO)Telrerix.Data.DataHelp.getInstance().getDAO(typeof(Telrerix.Data.dao.ConfigDAO));
            var _image_path = imagConfig.GetConfigByName("_image_path_");
            string imagePath = null;
            if (_image_path != null&&!string.IsNullOrEmpty(_image_path.Value))
            {
                imagePath = System.IO.Path.Combine(System.Environment.CurrentDirectory, "files", "images", _image_path.Value);
            }
            else
            {
                imagePath = null;
            }
            return Telrerix.Utils.WordHelp.fillTemplate(data.Template, data, low, high, imagePath);
        }
        /// <summary>
        /// Saves into a new MemoryStream in the Word 97-2003 .doc format; the caller owns the
        /// returned stream.
        /// </summary>
        protected System.IO.Stream Doc2Stream(Document doc)
        {
            var mem = new System.IO.MemoryStream();
            doc.SaveToStream(mem, FileFormat.Doc); // 转WORD2003
            return mem;
        }
        private void LayButton_Click(object sender, RoutedEventArgs e)
        {
            var model = Telrerix.Utils.WordHelp.getReportData(MultiLanguage.Language, Telrerix.Api.Api.getInstance().SelectedID);
            Document doc = BuildDocument(model, MultiLanguage.TryFindResource("low"), MultiLanguage.TryFindResource("hight"));
            if(doc!=null)
            {
                // The cache path is relative to Environment.CurrentDirectory, so it depends on the
                // process working directory.
                var old = System.IO.Path.Combine(System.Environment.CurrentDirectory, "access", "cache", "welvolor_temp.doc");
                doc.SaveToFile(old);
                DocView.LoadFromStream(Doc2Stream(doc));
                System.Windows.Controls.PrintDialog printDialog = new System.Windows.Controls.PrintDialog();
                // A viewer reporting 0 pages still gets a range of 1 to 1, because MinPage is 1.
                printDialog.MaxPage = (uint)(DocView.PageCount > 0 ? DocView.PageCount : 1);
                printDialog.MinPage = 1;
                printDialog.UserPageRangeEnabled = true;
                if (printDialog.ShowDialog() == true)
                {
                    // Only the printing step is guarded; an error in building or saving the
                    // document is not caught here.
                    try
                    {
                        DocView.PrintDialog = printDialog;
                        printDialog.PrintDocument(DocView.PrintDocument.DocumentPaginator, MultiLanguage.TryFindResource("str063")); //开始打印
                    }
                    catch (Exception ex)
                    { 
                        MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error); 
                    }
                }
            }
        }
        public class NgResult : Prism.Mvvm.BindableBase, Telrerix.Api.ICompareObject
        {
            public string ID { get; set; }
            public long Seq { get; set; }
            public string Tag { get; set; }
            public string TagName { get; set; }

            private string _range;
            public string Range
            {
                get => _range;
                set
                {
                    // Trend is computed from the new range and the current Result before the range
                    // is stored; the Result setter does the reverse with the stored range.
                    setTrend(value, Result);
                    SetProperty(ref _range, value);
                }
            }
            private string _trend;
            public string Trend
            {
                get => _trend;
                set => SetProperty(ref _trend, value);
            }
            private string _result;
            public string Result
            {
                get => _result;
                set
                {
                    setTrend(_range, value);
                    SetProperty(ref _result, value);
                }
            }
            public string Util { get; set; }
            /// <summary>
            /// range is a "min-max" range and result the value, both parsed with the current culture.
            /// With Range "3.5-5.0", a Result of "6.1" gives "↑", "2" gives "↓" and "4" gives "". A
            /// non-numeric value or bound, or a range that does not split into exactly two parts
            /// (such as "-1-2"), leaves Trend unchanged. A null Result converts to 0.
            /// </summary>
            private void setTrend(string range, string result)
            {
                double? val = null;
                try { val = Convert.ToDouble(result); } catch { val = null; }
                if (val.HasValue && range != null)
                {
                    var rangeTxt = range.Split('-');
                    if (rangeTxt.Length == 2)
                    {
                        try
                        {
                            var minValue = Convert.ToDouble(rangeTxt[0]);
                            var maxValue = Convert.ToDouble(rangeTxt[1]);

                            if (minValue > val) Trend = "↓";
                            else if (maxValue < val) Trend = "↑";
                            else Trend = "";
                        }
                        catch { }
                    }
                }
            }
        }
    }
}
