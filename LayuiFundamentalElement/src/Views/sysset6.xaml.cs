/*
 * Manages per-language value ranges (key, low, high) in a grid backed by UnscrambleDAO, reading
 * only the rows for the current MultiLanguage.Language. Add and edit open DialogUnscrambleView
 * and, when it returns Yes, store one Unscramble through doAsync and doSave. Delete asks for
 * confirmation, then removes the row by ID on the dispatcher. Save-and-apply writes every grid row
 * with SaveAll. Stored ids are the language, an underscore and the key, so the same key in two
 * languages gives two records. Every write ends by querying the grid again and showing a notice.
 */
using LayuiTemplate.Enum;
using LayuiTemplate.Global;
using Telrerix.Data;
using Telrerix.Data.dao;
using Telrerix.Data.entity;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Telrerix.Api;


namespace LayuiFundamentalElement.Views   //基本要素乱码
{
    /// <summary>
    /// SysSet6.xaml 的交互逻辑
    /// </summary>
    public partial class SysSet6 : UserControl
    {
         public SysSet6()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Rows of the last query. Each time the grid is bound, they are copied into a new
        /// ObservableCollection.
        /// </summary>
        private List<NgUnscramble> ListData = new List<NgUnscramble>();
        /// <summary>
        /// Keeps IsActive set on the grid across a two-second wait and the load, then binds the
        /// rows and clears it.
        /// </summary>
        private async void SysSet6_Loaded(object sender, RoutedEventArgs e)
        {
            ExpDataGrid.IsActive = true;
            await Task.Delay(2000);
            ListData.Clear();
            List<NgUnscramble> unscrambleList = await LoadedListData();
            ListData.AddRange(unscrambleList);
            ExpDataGrid.ItemsSource = new ObservableCollection<NgUnscramble>(ListData);
            ExpDataGrid.IsActive = false;
        }

        /// <summary>
        /// Returns Query's result as a completed task, so the database read runs synchronously on
        /// the UI thread; an exception is thrown again to the caller.
        /// </summary>
        private Task<List<NgUnscramble>> LoadedListData()
        {
            try
            {
                return Task.FromResult(Query());
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 查询
        /// </summary>
        /// <returns></returns>
        private List<NgUnscramble> Query()
        {
            List<NgUnscramble> list = new List<NgUnscramble>();
            // Rows are chosen by the current MultiLanguage.Language, so a different language shows
            // a different set of ranges.
            List<Unscramble> unscrambles = DataHelp.getInstance().getDAO<UnscrambleDAO>().GetAll(Telrerix.Resource.MultiLanguage.Language);
            // A null or empty result gives an empty list and an empty grid.
            if (unscrambles != null && unscrambles.Count > 0)
            {
                foreach (Unscramble unscramble in unscrambles)
                {
                    list.Add(new NgUnscramble()
                    {
                        ID = unscramble.ID,
                        Key = unscramble.Key,
                        Low= unscramble.Low,
                        High= unscramble.High
                    });
                }
            }
            return list;
        }       

        private void btn_Click(object sender, RoutedEventArgs e)
        {
            // Chooses the action by button x:Name. add_btn and edit_btn open the range dialog,
            // save_apply_btn writes the whole grid, and names not listed do nothing.
            switch ((sender as LayuiTemplate.Controls.LayButton).Name)
            {
                case "query_btn":
                    DoQuery();
                    break;
                case "add_btn":
                    DoAdd();
                    break;
                case "delete_btn":
                    DoDelete();
                    break;
                case "edit_btn"://modify
                    DoEdit();
                    break;                
                case "save_apply_btn":
                    DoSave();
                    break;
            }
        }
        private void DoEdit()
        {
            var SelectedItem = ExpDataGrid.SelectedItem;
            // A selection that is not an NgUnscramble counts as no selection, and the err_003
            // notice is shown.
            NgUnscramble selected = SelectedItem as NgUnscramble;
            if (selected != null)
            {
                var param = new LayDialogParameter();
                param.Add("Title", Telrerix.Resource.MultiLanguage.TryFindResource("notice"));
                param.Add("IsShowCancel", true);
                // The selected row goes to the dialog under "object". The values saved afterwards
                // are the Key, High and Low read back from the dialog result, not taken from this
                // row.
                param.Add("object", selected);
                LayDialog.ShowDialog("DialogUnscrambleView", param, async (rest)=> {
                    // Only a Yes result saves; any other result closes without writing anything.
                    if (rest.Result == ButtonResult.Yes)
                    {
                        await doAsync(rest.Key,rest.High,rest.Low);
                    }
                });
            }
            else
            {
                var param = new LayDialogParameter();
                param.Add("Title", Telrerix.Resource.MultiLanguage.TryFindResource("notice"));
                param.Add("Message", Telrerix.Resource.MultiLanguage.TryFindResource("err_003"));
                param.Add("IsShowCancel", false);
                LayDialog.ShowDialog("DialogMessageView", param, null);
            }
        }

        /// <summary>
        /// 增加
        /// </summary>
        private void DoAdd()
        {
            // Opens the same dialog as edit but with no "object" entry; on Yes the entered values
            // are saved the same way an edit is.
            var param = new LayDialogParameter();
            param.Add("Title", Telrerix.Resource.MultiLanguage.TryFindResource("notice"));
            param.Add("IsShowCancel", true);
            LayDialog.ShowDialog("DialogUnscrambleView", param, async (rest) => {
                if (rest.Result == ButtonResult.Yes)
                {
                    await doAsync(rest.Key, rest.High, rest.Low);
                }
            });
        }

        /// <summary>
        /// Waits 100 ms, then saves. The parameter order is Key, High, Low, and both callers pass
        /// the values in that order.
        /// </summary>
        private async Task doAsync(string Key, string High, string Low)
        {
            await Task.Delay(100);
            doSave(Key, High, Low);
        }

        private void doSave(string Key, string High, string Low)
        {
            // The id is the language, an underscore and the key, so Language "en" with Key "K1"
            // gives "en_K1". An edit that changes the key therefore writes under a different id
            // from the selected row's.
            string ID = Telrerix.Resource.MultiLanguage.Language + "_" + Key;
            Unscramble unscramble = new Unscramble()
            {
                ID= ID,
                Key=Key,
                Low= Low,
                High=High,
                Language= Telrerix.Resource.MultiLanguage.Language
            };
            DataHelp.getInstance().getDAO<UnscrambleDAO>().Save(unscramble);
            // The notice shown after Save always uses opt_success.
            string OptResultStr = "opt_success";
            ExpDataGrid.SelectedItem = null;
            // The grid is queried again so it shows the stored row.
            DoQuery();
            var param = new LayDialogParameter();
            param.Add("Title", Telrerix.Resource.MultiLanguage.TryFindResource("notice"));
            param.Add("Message", Telrerix.Resource.MultiLanguage.TryFindResource(OptResultStr));
            param.Add("IsShowCancel", false);
            LayDialog.ShowDialog("DialogMessageView", param, null);
        }

        /// <summary>
        /// Only type 0 acts, and it treats arg as the NgUnscramble to delete; other types just
        /// return after the 100 ms wait.
        /// </summary>
        private async Task doAsync(int type, object arg)
        {
            await Task.Delay(100);
            if (type == 0)
            {
                deleteData(arg as NgUnscramble);
            }
        }

        private void deleteData(NgUnscramble arg)
        {
            // Runs the delete, the refresh and the notice on the control's dispatcher thread,
            // where ExpDataGrid has to be accessed.
            Dispatcher.Invoke
            (
                new System.Action(() =>
                {
                    // Deletes by the row's stored ID (language_key); the grid is queried again
                    // only on success.
                    bool OptResult = DataHelp.getInstance().getDAO<UnscrambleDAO>().delete(arg.ID);
                    if (OptResult)
                    {
                        ExpDataGrid.SelectedItem = null;
                        DoQuery();

                        var param = new LayDialogParameter();
                        param.Add("Title", Telrerix.Resource.MultiLanguage.TryFindResource("notice"));
                        param.Add("Message", Telrerix.Resource.MultiLanguage.TryFindResource("opt_success"));
                        param.Add("IsShowCancel", false);
                        LayDialog.ShowDialog("DialogMessageView", param, null);
                    }
                    else
                    {
                        var param = new LayDialogParameter();
                        param.Add("Title", Telrerix.Resource.MultiLanguage.TryFindResource("notice"));
                        param.Add("Message", Telrerix.Resource.MultiLanguage.TryFindResource("opt_failed"));
                        param.Add("IsShowCancel", false);
                        LayDialog.ShowDialog("DialogMessageView", param, null);
                    }
                })
            );
        }
        /// <summary>
        /// 删除
        /// </summary>
        private void DoDelete()
        {
            var SelectedItem = ExpDataGrid.SelectedItem;
            // The row is captured before the dialog opens, so a confirmed delete targets the row
            // that was selected when Delete was clicked.
            NgUnscramble selected = SelectedItem as NgUnscramble;
            if (selected != null)
            {
                var param = new LayDialogParameter();
                param.Add("Title", Telrerix.Resource.MultiLanguage.TryFindResource("notice"));
                param.Add("Message", Telrerix.Resource.MultiLanguage.TryFindResource("str094"));
                param.Add("IsShowCancel", true);
                LayDialog.ShowDialog("DialogMessageView", param, async (rest) =>
                {
                    // The delete confirmation checks for OK, while the add and edit dialogs check
                    // for Yes.
                    if (rest.Result == ButtonResult.OK)
                    {
                        await doAsync(0, selected);
                    }
                });
            }
            else
            {
                var param = new LayDialogParameter();
                param.Add("Title", Telrerix.Resource.MultiLanguage.TryFindResource("notice"));
                param.Add("Message", Telrerix.Resource.MultiLanguage.TryFindResource("err_003"));
                param.Add("IsShowCancel", false);
                LayDialog.ShowDialog("DialogMessageView", param, null);
            }
        }

        private void DoSave()
        {
            List<Unscramble> listUnscramble = new List<Unscramble>();
            // Iterates the default view over the bound collection, so every row currently in the
            // grid is written.
            var listView = System.Windows.Data.CollectionViewSource.GetDefaultView(ExpDataGrid.ItemsSource);
            if (listView != null)
            {
                foreach (var item in listView)
                {
                    try
                    {
                        // A row that is not an NgUnscramble throws on this cast, and the empty
                        // catch skips it.
                        NgUnscramble unscramble = (NgUnscramble)item;
                        // Each row's id is rebuilt from the current language and its key, so the
                        // grid's key values, not the ids that were loaded, decide which records
                        // are written.
                        string ID = Telrerix.Resource.MultiLanguage.Language+"_"+unscramble.Key;
                        listUnscramble.Add(new Unscramble()
                        {
                            ID = ID,
                            Key = unscramble.Key,
                            Low = unscramble.Low,
                            High = unscramble.High,
                            Language= Telrerix.Resource.MultiLanguage.Language
                        });
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            // One SaveAll call writes all rows, and its boolean picks the opt_success or
            // opt_failed message.
            bool OptResult = DataHelp.getInstance().getDAO<UnscrambleDAO>().SaveAll(listUnscramble);
            string OptResultStr = OptResult ? "opt_success" : "opt_failed";
            ExpDataGrid.SelectedItem = null;
            DoQuery();
            var param = new LayDialogParameter();
            param.Add("Title", Telrerix.Resource.MultiLanguage.TryFindResource("notice"));
            param.Add("Message", Telrerix.Resource.MultiLanguage.TryFindResource(OptResultStr));
            param.Add("IsShowCancel", false);
            LayDialog.ShowDialog("DialogMessageView", param, null);
        }

        private void DoQuery()
        {
            // Runs the language query again and binds a new collection, discarding any grid state
            // that was not saved.
            List<NgUnscramble> unscrambles = Query();
            ListData.Clear();
            ListData.AddRange(unscrambles);
            ExpDataGrid.ItemsSource = new ObservableCollection<NgUnscramble>(ListData);
        }
    }
}
