/*
 * Edits reference ranges kept in the database through RangeDAO. Query builds NgRange rows from
 * stored ItemResultRange records, filtered by the text box, and turns the stored show flag into
 * one of two localized strings. Save turns every row in the grid back into records, gives new rows
 * a generated ID and hands them all to SaveAll in one call. Delete asks for confirmation, removes
 * the selected record from the database at once, then reloads. SelectItem must be filled before
 * any query, which the Loaded handler does first.
 */
using LayuiFundamentalElement.ViewModels;
using LayuiTemplate.Controls;
using LayuiTemplate.Enum;
using LayuiTemplate.Global;
using LayuiTemplate.ViewModels;
using LayuiTemplate.Views;
using Telrerix.Data.dao;
using Telrerix.Data.entity;
using Telrerix.Resource;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace LayuiFundamentalElement.Views
{
    /// <summary>
    /// SysSet4.xaml 的交互逻辑
    /// </summary>
    public partial class SysSet4 : UserControl
    {
        /// <summary>
        /// Mirror of the rows last loaded; the grid receives a new ObservableCollection built from
        /// it each time.
        /// </summary>
        private List<NgRange> ListData = new List<NgRange>();

        /// <summary>
        /// Index 0 holds the localized "hide" text and index 1 the "show" text. Query and DoSave
        /// rely on this order to map "0" and "1", and both index into the list, so it must be
        /// filled before they run.
        /// </summary>
        private List<string> SelectItem = new List<string>();

        public SysSet4()
        {
            InitializeComponent();
        }

        private async void SysSet4_Loaded(object sender, RoutedEventArgs e)
        {
            // Clearing first stops the two entries from piling up when Loaded fires again, as WPF
            // does each time the control rejoins a visual tree.
            SelectItem.Clear();
            SelectItem.Add(MultiLanguage.TryFindResource("hide"));
            SelectItem.Add(MultiLanguage.TryFindResource("show"));
            showColunm.ItemsSource = SelectItem;
            RangeDataGrid.IsActive = true;
            // The fixed 2000 ms wait runs with IsActive set on the grid; a load failure is not
            // caught here and escapes this async void handler.
            await Task.Delay(2000);
            ListData.Clear();
            List<NgRange> result = await LoadedListData();
            ListData.AddRange(result);
            RangeDataGrid.ItemsSource = new ObservableCollection<NgRange>(ListData);
            RangeDataGrid.IsActive = false;
        }

        /// <summary>
        /// Runs Query synchronously and returns a completed task, so any failure surfaces from this
        /// call itself.
        /// </summary>
        private Task<List<NgRange>> LoadedListData()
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

        private List<NgRange> Query()
        {
            List<NgRange> ListData = new List<NgRange>();
            RangeDAO dao = ((RangeDAO)Telrerix.Data.DataHelp.getInstance().getDAO(typeof(RangeDAO)));
            // Filtering is left to GetAll, which receives the text box content as it stands, empty
            // included.
            List<ItemResultRange> list = dao.GetAll(this.input_text.Text);
            if (list != null && list.Count > 0)
            {
                foreach (var item in list)
                {
                    // A stored flag of exactly "1" becomes the show text, and any other value
                    // becomes the hide text.
                    NgRange nr = new NgRange()
                    {
                        ID = item.RangeUUID,
                        Name = item.Name,
                        Tag = item.Tag,
                        Min = item.Min,
                        Max = item.Max,
                        Unit = item.Unit,
                        IsShow = (item.IsShow.Equals("1") ? SelectItem[1] : SelectItem[0])
                    };
                    ListData.Add(nr);
                }
            }
            return ListData;
        }

        private void DoSave()
        {
            List<ItemResultRange> rangeList = new List<ItemResultRange>();
            ICollectionView data = CollectionViewSource.GetDefaultView(RangeDataGrid.ItemsSource);
            if (data != null)
            {
                foreach (var item in data)
                {
                    try
                    {
                        // Items that are not NgRange fail the cast and are skipped by the empty
                        // catch.
                        NgRange col = (NgRange)item;
                        string ruuid = col.ID;
                        // Rows without an ID get a new GUID written as 32 hex digits with the
                        // hyphens removed, so every record passed to SaveAll has an ID.
                        if (string.IsNullOrEmpty(ruuid)) ruuid = Guid.NewGuid().ToString().Replace("-", "");
                        // Only a cell equal to the current show text saves as "1"; the hide text,
                        // empty or any other value saves as "0".
                        rangeList.Add(new ItemResultRange()
                        {
                            RangeUUID = ruuid,
                            Name = col.Name,
                            Tag = col.Tag,
                            Min = col.Min,
                            Max = col.Max,
                            Unit = col.Unit,
                            IsShow = (SelectItem[1].Equals(col.IsShow) ? "1" : "0")
                        });
                    }
                    catch
                    {
                        // ignore
                    }
                }
            }
            RangeDAO dao = ((RangeDAO)Telrerix.Data.DataHelp.getInstance().getDAO(typeof(RangeDAO)));
            string resultMsg;
            // All rows in the view go to SaveAll in one call, and its result only picks the
            // message key.
            if (dao.SaveAll(rangeList)) resultMsg = "opt_success";
            else resultMsg = "opt_failed";
            this.RangeDataGrid.SelectedItem = null;
            // Reloads with the current filter text whatever the outcome, replacing the edited rows
            // with what the database now holds.
            DoQuery();
            LayDialogParameter dialogParameter = new LayDialogParameter();
            dialogParameter.Add("Title", MultiLanguage.TryFindResource("notice"));
            dialogParameter.Add("Message", MultiLanguage.TryFindResource(resultMsg));
            dialogParameter.Add("IsShowCancel", false);
            LayDialog.ShowDialog("DialogMessageView", dialogParameter);
        }

        private void btn_Click(object sender, RoutedEventArgs e)
        {
            // Dispatches on the clicked button's x:Name; a name without a case has no effect.
            switch ((sender as LayButton).Name)
            {
                case "query_btn":
                    DoQuery();
                    break;

                case "delete_btn":
                    DoDelete();
                    break;
                case "save_btn":
                    DoSave();
                    break;

                case "save_apply_btn":
                    DoSave();
                    break;
            }
        }

        private void DoQuery()
        {
            List<NgRange> result = Query();
            ListData.Clear();
            ListData.AddRange(result);
            RangeDataGrid.ItemsSource = new ObservableCollection<NgRange>(ListData);
        }

        /// <summary>
        /// type 0 is the only action handled; any other value just waits and returns.
        /// </summary>
        private async Task doAsync(int type, object arg)
        {
            await Task.Delay(100);
            if (type == 0)
            {
                deleteData((NgRange)arg);
            }
        }

        private void deleteData(NgRange arg)
        {
            // The DAO call, the reload and the dialog all run on the control's dispatcher thread,
            // where the grid has to be touched.
            this.Dispatcher.Invoke(new Action(() =>
            {
                RangeDAO dao = ((RangeDAO)Telrerix.Data.DataHelp.getInstance().getDAO(typeof(RangeDAO)));
                // Deletes by ID directly in the database. On success the selection is cleared and
                // the grid reloaded; on failure the rows stay as they are and only a failure
                // message appears.
                if (dao.delete(arg.ID))
                {
                    this.RangeDataGrid.SelectedItem = null;
                    DoQuery();
                    LayDialogParameter dialogParameter = new LayDialogParameter();
                    dialogParameter.Add("Title", MultiLanguage.TryFindResource("notice"));
                    dialogParameter.Add("Message", MultiLanguage.TryFindResource("opt_success"));
                    dialogParameter.Add("IsShowCancel", false);
                    LayDialog.ShowDialog("DialogMessageView", dialogParameter);
                }
                else
                {
                    LayDialogParameter dialogParameter = new LayDialogParameter();
                    dialogParameter.Add("Title", MultiLanguage.TryFindResource("notice"));
                    dialogParameter.Add("Message", MultiLanguage.TryFindResource("opt_failed"));
                    dialogParameter.Add("IsShowCancel", false);
                    LayDialog.ShowDialog("DialogMessageView", dialogParameter);
                }
            }));
        }

        private void DoDelete()
        {
            // The selected row is captured before the dialog opens, so the callback deletes that
            // row even if the selection changes meanwhile.
            object obj = this.RangeDataGrid.SelectedItem;
            NgRange selected = obj as NgRange;
            if (selected != null)
            {
                LayDialogParameter dialogParameter = new LayDialogParameter();
                dialogParameter.Add("Title", MultiLanguage.TryFindResource("notice"));
                dialogParameter.Add("Message", MultiLanguage.TryFindResource("str094"));
                dialogParameter.Add("IsShowCancel", true);
                // Only OK in the str094 confirmation goes on to delete.
                LayDialog.ShowDialog("DialogMessageView", dialogParameter, new Action<ILayDialogResult>(async (rest) =>
                {
                    if (rest.Result == ButtonResult.OK)
                    {
                        await doAsync(0, selected);
                    }
                }));
            }
            else
            {
                LayDialogParameter dialogParameter = new LayDialogParameter();
                dialogParameter.Add("Title", MultiLanguage.TryFindResource("notice"));
                dialogParameter.Add("Message", MultiLanguage.TryFindResource("err_003"));
                dialogParameter.Add("IsShowCancel", false);
                LayDialog.ShowDialog("DialogMessageView", dialogParameter);
            }
        }

        /// <summary>
        /// Grid row model: ID carries the stored RangeUUID, Min and Max are doubles edited through
        /// text cells, and IsShow holds the localized show or hide text rather than the stored
        /// flag.
        /// </summary>
        public class NgRange
        {
            public string ID
            {
                get;
                set;
            }

            public string Tag
            {
                get;
                set;
            }

            public string Name
            {
                get;
                set;
            }

            public double Min
            {
                get;
                set;
            }

            public double Max
            {
                get;
                set;
            }

            public string Unit
            {
                get;
                set;
            }

            public string IsShow
            {
                get;
                set;
            }
        }
    }
}
