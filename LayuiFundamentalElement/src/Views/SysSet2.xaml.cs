/*
 * Edits a list of gender labels held as a JSON array in one configuration entry and shown in a
 * data grid. The grid's rows and the ListData field are separate copies: every change rebuilds a
 * new ObservableCollection from ListData and assigns it as ItemsSource. Reading goes through
 * doQuery, which deserializes the stored JSON into ListData. Saving reads the rows back from the
 * grid with the entries a query hides, serializes them and writes them under a key suffixed with
 * the current language, which doQuery reads first. One click handler dispatches all five buttons
 * by control name.
 */
using LayuiTemplate.Enum;
using LayuiTemplate.Global;
using Telrerix.Data;
using Telrerix.Data.dao;
using Telrerix.Data.entity;
using Telrerix.Resource;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace LayuiFundamentalElement.Views
{
    /// <summary>
    /// SysSet2.xaml 的交互逻辑
    /// </summary>
    public partial class SysSet2 : UserControl
    {
        /// <summary>
        /// 性别
        /// </summary>
        public class NgGender
        {
            /// <summary>
            /// Each entry serializes as a JSON object with a single Text property, e.g.
            /// [{"Text":"Male"}].
            /// </summary>
            public string Text { get; set; }
        }

        /// <summary>
        /// Working copy of the list; the grid only ever gets snapshots of it, so a change to
        /// ListData shows only once a new ItemsSource is assigned.
        /// </summary>
        private List<NgGender> ListData = new List<NgGender>();

        /// <summary>
        /// The text of the query that filters the grid, null while it shows the whole list.
        /// </summary>
        private string QueryKey;

        public SysSet2()
        {
            InitializeComponent();
        }


        /// <summary>
        /// 按钮click事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_Click(object sender, RoutedEventArgs e)
        {
            // Dispatch depends on the x:Name values in the markup; a renamed button no longer
            // matches any branch.
            string name = ((LayuiTemplate.Controls.LayButton)sender).Name;
            switch (name)
            {
                case "query_btn":
                    {
                        string queryText = this.input_text.Text;
                        // doQuery refills ListData with every stored entry; ListData is cleared
                        // again right after so only matches remain, and later add or delete work
                        // on that filtered list. A save keeps the entries the filter hides.
                        var resultData = doQuery();
                        QueryKey = queryText;

                        ListData.Clear();

                        foreach (var item in resultData)
                        {
                            // Case-sensitive substring match, and an empty filter keeps every
                            // entry; e.g. "al" matches "Male" and "Female" but not "AL".
                            if (string.IsNullOrEmpty(queryText) || item.Text.IndexOf(queryText) >= 0)
                            {
                                ListData.Add(item);
                            }
                        }

                        this.SexDataGrid.ItemsSource = new ObservableCollection<NgGender>(ListData);
                    }
                    break;

                case "delete_btn":
                    DoDelete();
                    break;

                case "add_btn":
                    DoAdd();
                    break;

                case "save_btn":
                    DoSave();
                    break;

                // Runs the same save as save_btn.
                case "save_apply_btn":
                    DoSave();
                    break;
            }
        }


        /// <summary>
        /// 新增操作
        /// </summary>
        private void DoAdd()
        {
            LayDialogParameter param = new LayDialogParameter();
            param.Add("Title", MultiLanguage.TryFindResource("notice"));//通知
            param.Add("Message", MultiLanguage.TryFindResource("str092"));
            param.Add("IsShowCancel", true);//是否显示Cancel

            // Only Confirm adds the typed text; the text is appended as entered, with no check for
            // empty or repeated values.
            LayDialog.ShowDialog("DialogInputView", param, async rest =>
            {
                if (rest.Result == ButtonResult.Confirm)
                {
                    await doAsync(rest.InputText);


                    return;
                }
            });
        }

        /// <summary>
        /// 同步执行
        /// </summary>
        /// <returns></returns>
        private async Task doAsync(string arg)
        {
            // After a 100 ms wait, the work is run through the Dispatcher so the grid and the
            // second dialog are updated on the UI thread.
            await Task.Delay(100);
            this.Dispatcher.Invoke(() =>
            {
                this.SexDataGrid.SelectedItem = null;
                ListData.Add(new NgGender { Text = arg });
                this.SexDataGrid.ItemsSource = new ObservableCollection<NgGender>(ListData);

                LayDialogParameter param = new LayDialogParameter();
                param.Add("Title", MultiLanguage.TryFindResource("notice"));//通知
                param.Add("Message", MultiLanguage.TryFindResource("opt_success"));
                param.Add("IsShowCancel", false);

                LayDialog.ShowDialog("DialogMessageView", param);
            });
        }

        /// <summary>
        /// 删除操作
        /// </summary>
        private void DoDelete()
        {
            NgGender selectItem = this.SexDataGrid.SelectedItem as NgGender;
            if (selectItem != null)
            {
                List<NgGender> newData = new List<NgGender>();
                foreach (var item in ListData)
                {
                    // Removal compares text, not object identity, so every entry with the same
                    // text as the selected row is removed; e.g. two "Male" rows both go.
                    if (item.Text != selectItem.Text)
                    {
                        newData.Add(item);
                    }
                }

                ListData.Clear();
                ListData.AddRange(newData);

                this.SexDataGrid.ItemsSource = new ObservableCollection<NgGender>(newData);
            }
            else
            {
                LayDialogParameter param = new LayDialogParameter();
                param.Add("Title", MultiLanguage.TryFindResource("notice"));//通知
                param.Add("Message", MultiLanguage.TryFindResource("err_003"));//请选择性别类型
                param.Add("IsShowCancel", false);

                LayDialog.ShowDialog("DialogMessageView", param);
            }
        }

        /// <summary>
        /// 保存操作
        /// </summary>
        private void DoSave()
        {
            //先提取当前DataGrid 数据
            List<NgGender> genders = new List<NgGender>();
            // Saving reads the grid's current view rather than ListData, so the rows the grid
            // shows are what get stored, together with the entries a query hides; any item that
            // is not an NgGender is skipped.
            var collectionView = CollectionViewSource.GetDefaultView(this.SexDataGrid.ItemsSource);
            if (collectionView != null)
            {
                foreach (var item in collectionView)
                {
                    try
                    {
                        NgGender sd = (NgGender)item;
                        genders.Add(new NgGender { Text = sd.Text });
                    }
                    catch
                    {
                    }
                }
            }


            genders = KeepHidden(new List<NgGender>(doQuery()), genders, QueryKey);

            var ud = (ConfigDAO)DataHelp.getInstance().getDAO(typeof(ConfigDAO));
            Config config = new Config();

            // The current language is appended to the key, so each language has its own entry, and
            // the whole entry is replaced by the new JSON array.
            config.Key = "_gender_" + MultiLanguage.Language;
            config.Value = JsonConvert.SerializeObject(genders);
            string msg = ud.saveOrUpdate(config) ? "opt_success" : "opt_failed";


            this.SexDataGrid.SelectedItem = null;//取消行选中

            // ListData and the grid show the whole stored list again.
            this.SexDataGrid.ItemsSource = doQuery();
            QueryKey = null;

            LayDialogParameter param = new LayDialogParameter();
            param.Add("Title", MultiLanguage.TryFindResource("notice"));//通知
            param.Add("Message", MultiLanguage.TryFindResource(msg));
            param.Add("IsShowCancel", false);

            LayDialog.ShowDialog("DialogMessageView", param);
        }


        /// <summary>
        /// 提取默认数据
        /// </summary>
        /// <returns></returns>
        private ObservableCollection<NgGender> doQuery()
        {
            ObservableCollection<NgGender> sds = new ObservableCollection<NgGender>();

            var ud = (ConfigDAO)DataHelp.getInstance().getDAO(typeof(ConfigDAO));
            // GetConfigByName prefers the key with the current language appended, the one DoSave
            // writes.
            Config config = ud.GetConfigByName("_gender_");

            if (config != null)
            {
                if (!string.IsNullOrEmpty(config.Value))
                {
                    var data = JsonConvert.DeserializeObject<List<NgGender>>(config.Value);

                    // ListData is replaced only when the stored array has at least one entry; a
                    // missing key, an empty value or an empty array returns an empty collection
                    // and leaves ListData unchanged.
                    if (data != null && data.Count > 0)
                    {
                        ListData.Clear();

                        ListData.AddRange(data);
                        sds.AddRange(ListData);
                    }
                }
            }

            return sds;
        }

        /// <summary>
        /// The list to store after a query filtered the grid by queryKey: the stored entries the
        /// query hid keep their places, and the grid's rows stand where the first match stood.
        /// </summary>
        internal static List<NgGender> KeepHidden(List<NgGender> stored, List<NgGender> shown, string queryKey)
        {
            if (string.IsNullOrEmpty(queryKey))
                return shown;
            int first = stored.FindIndex(item => item.Text.IndexOf(queryKey) >= 0);
            stored.RemoveAll(item => item.Text.IndexOf(queryKey) >= 0);
            stored.InsertRange(first < 0 ? stored.Count : first, shown);
            return stored;
        }

        private async void SysSet2_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // IsActive stays true through the 2-second wait and the load, and is set back to
                // false only when no exception occurs.
                this.SexDataGrid.IsActive = true;
                await Task.Delay(2000);
                ListData.Clear();
                QueryKey = null;
                var data = await LoadedListData();
                this.SexDataGrid.ItemsSource = data;
                this.SexDataGrid.IsActive = false;
            }
            catch
            {
            }
        }


        /// <summary>
        /// 异步加载依赖数据
        /// </summary>
        /// <returns></returns>
        private Task<ObservableCollection<NgGender>> LoadedListData()
        {
            try
            {
                // doQuery runs synchronously on the calling thread; Task.FromResult only wraps its
                // result for the await in SysSet2_Loaded.
                return Task.FromResult(doQuery());
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

    }
}
