/*
 * Keeps an editable list of sample-type names, stored as one JSON array in a single configuration
 * entry. Loading and the query button read that entry through ConfigDAO into ListData. Delete and
 * add change only ListData and the grid, and nothing reaches storage until a save button
 * serializes the grid's rows, with the rows a query hides, back into a configuration entry under
 * the key suffixed with the current language, which ConfigDAO reads first. Every change rebuilds
 * the grid from ListData as a new ObservableCollection, and each save ends by reading the list
 * back from storage.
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
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace LayuiFundamentalElement.Views
{
    /// <summary>
    /// SysSet3.xaml 的交互逻辑
    /// </summary>
    public partial class SysSet3 : UserControl
    {
        /// <summary>
        /// Working copy of the rows. The grid gets a fresh collection built from it, so rows added
        /// to or removed from the grid's own collection never reach this list, while cell edits do,
        /// because both hold the same item objects.
        /// </summary>
        private List<SysSet2.NgGender> ListData = new List<SysSet2.NgGender>();

        /// <summary>
        /// The text of the query that filters the grid, null while it shows the whole list.
        /// </summary>
        private string QueryKey;

        public SysSet3()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns a new list on each call. It is empty when the entry is missing, has an empty
        /// value or holds an empty JSON array; a value that is not valid JSON makes JsonConvert
        /// throw to the caller.
        /// </summary>
        private List<SysSet2.NgGender> query()
        {
            List<SysSet2.NgGender> ListData = new List<SysSet2.NgGender>();
            // Reads "_sample_type_" with the current language appended when that entry exists.
            Config result = ((ConfigDAO)Telrerix.Data.DataHelp.getInstance().getDAO(typeof(ConfigDAO))).GetConfigByName("_sample_type_");
            if (result != null && !string.IsNullOrEmpty(result.Value))
            {
                List<SysSet2.NgGender> listFromNg = JsonConvert.DeserializeObject<List<SysSet2.NgGender>>(result.Value);
                if (listFromNg != null && listFromNg.Count > 0)
                {
                    ListData.AddRange(listFromNg);
                }
            }
            return ListData;
        }

        private void DoDelete()
        {
            SysSet2.NgGender obj = TypeDataGrid.SelectedItem as SysSet2.NgGender;
            if (obj != null)
            {
                // Keeps every row whose Text differs from the selected row's Text, so duplicates
                // go together: with rows A, B, A and one A selected, both A rows are dropped and
                // only B remains. The change stays in memory until a save.
                List<SysSet2.NgGender> RestData = new List<SysSet2.NgGender>();
                foreach (SysSet2.NgGender item in ListData)
                {
                    if (item.Text != obj.Text) RestData.Add(item);
                }
                ListData.Clear();
                ListData.AddRange(RestData);
                TypeDataGrid.ItemsSource = new ObservableCollection<SysSet2.NgGender>(RestData);
            }
            else
            {
                // Nothing selected: shows the err_003 message with only an OK button.
                LayDialogParameter dialogParameter = new LayDialogParameter();
                dialogParameter.Add("Title", MultiLanguage.TryFindResource("notice"));
                dialogParameter.Add("Message", MultiLanguage.TryFindResource("err_003"));
                dialogParameter.Add("IsShowCancel", false);
                LayDialog.ShowDialog("DialogMessageView", dialogParameter);
            }
        }

        private void DoAdd()
        {
            LayDialogParameter dialogParameter = new LayDialogParameter();
            dialogParameter.Add("Title", MultiLanguage.TryFindResource("notice"));
            dialogParameter.Add("Message", MultiLanguage.TryFindResource("str093"));
            dialogParameter.Add("IsShowCancel", true);
            // The callback runs after the input dialog closes; only OK adds the typed text, and
            // cancelling leaves the list unchanged.
            LayDialog.ShowDialog("DialogInputView", dialogParameter, new Action<ILayDialogResult>(async (rest) =>
            {
                if (rest.Result == ButtonResult.OK)
                {
                    await doAsync(rest.InputText);
                }
            }));
        }

        private async Task doAsync(string arg)
        {
            await Task.Delay(100);
            // After a short wait, the list change and the next dialog run on the control's
            // dispatcher thread, where WPF controls have to be used.
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.TypeDataGrid.SelectedItem = null;
                // Appends without checking for duplicates or empty text, so the same name can be
                // added twice.
                ListData.Add(new SysSet2.NgGender() { Text = arg });
                TypeDataGrid.ItemsSource = new ObservableCollection<SysSet2.NgGender>(ListData);
                LayDialogParameter dialogParameter = new LayDialogParameter();
                dialogParameter.Add("Title", MultiLanguage.TryFindResource("notice"));
                dialogParameter.Add("Message", MultiLanguage.TryFindResource("opt_success"));
                dialogParameter.Add("IsShowCancel", false);
                LayDialog.ShowDialog("DialogMessageView", dialogParameter);
            }));
        }

        /// <summary>
        /// Runs query synchronously and wraps the list in an already completed task, so a failure
        /// in query is thrown by this call itself.
        /// </summary>
        private Task<List<SysSet2.NgGender>> LoadedListData()
        {
            try
            {
                return Task.FromResult(query());
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Any exception is swallowed, so a failed load leaves the grid without rows.
            try
            {
                // IsActive stays set through the fixed 2000 ms wait and the load, and is cleared
                // only when loading succeeds.
                TypeDataGrid.IsActive = true;
                await Task.Delay(2000);
                List<SysSet2.NgGender> result = await LoadedListData();
                ListData.Clear();
                QueryKey = null;
                ListData.AddRange(result);
                TypeDataGrid.ItemsSource = new ObservableCollection<SysSet2.NgGender>(ListData);
                TypeDataGrid.IsActive = false;
            }
            catch
            {
            }
        }

        private void btn_Click(object sender, RoutedEventArgs e)
        {
            switch ((sender as LayButton).Name)
            {
                case "query_btn":
                    // Filters the stored list by case-sensitive substring: an empty box keeps
                    // every row, and key "Ur" keeps "Urine" but "ur" does not. The filtered result
                    // replaces ListData; a later save keeps the stored rows it hides.
                    string key = this.input_text.Text;
                    QueryKey = key;
                    List<SysSet2.NgGender> list = query();
                    ListData.Clear();
                    foreach (SysSet2.NgGender item in list)
                    {
                        if (key == null || key.Length == 0 || item.Text.IndexOf(key) >= 0)
                        {
                            ListData.Add(item);
                        }
                    }
                    TypeDataGrid.ItemsSource = new ObservableCollection<SysSet2.NgGender>(ListData);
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

                // Both save buttons run the same save.
                case "save_apply_btn":
                    DoSave();
                    break;
            }
        }

        private void DoSave()
        {
            List<SysSet2.NgGender> sampleTypes = new List<SysSet2.NgGender>();
            // Reads rows through the grid's default view, so what gets saved follows what the grid
            // currently holds rather than ListData, with the stored rows a query hides.
            ICollectionView data = CollectionViewSource.GetDefaultView(TypeDataGrid.ItemsSource);
            if (data != null)
            {
                foreach (var item in data)
                {
                    try
                    {
                        // Copies only Text into new objects; items that fail the cast are skipped
                        // by the empty catch.
                        SysSet2.NgGender col = (SysSet2.NgGender)item;
                        sampleTypes.Add(new SysSet2.NgGender()
                        {
                            Text = col.Text
                        });
                    }
                    catch
                    {
                        // ignore
                    }
                }
            }
            sampleTypes = SysSet2.KeepHidden(query(), sampleTypes, QueryKey);
            ConfigDAO dao = ((ConfigDAO)Telrerix.Data.DataHelp.getInstance().getDAO(typeof(ConfigDAO)));
            // The key is the prefix with MultiLanguage.Language appended.
            Config config = new Config()
            {
                Key = "_sample_type_" + MultiLanguage.Language,
                Value = JsonConvert.SerializeObject(sampleTypes)
            };
            // The stored value is a JSON array of objects carrying Text; the result flag only
            // picks the message key.
            bool result = dao.saveOrUpdate(config);
            string resultMsg;
            if (result) resultMsg = "opt_success";
            else resultMsg = "opt_failed";
            this.TypeDataGrid.SelectedItem = null;
            // Reloads from storage whatever the outcome, so after a failed save the unsaved edits
            // are gone from the screen.
            List<SysSet2.NgGender> list = query();
            ListData.Clear();
            ListData.AddRange(list);
            QueryKey = null;
            this.TypeDataGrid.SelectedItem = null;
            this.TypeDataGrid.ItemsSource = new ObservableCollection<SysSet2.NgGender>(ListData);
            LayDialogParameter dialogParameter = new LayDialogParameter();
            dialogParameter.Add("Title", MultiLanguage.TryFindResource("notice"));
            dialogParameter.Add("Message", MultiLanguage.TryFindResource(resultMsg));
            dialogParameter.Add("IsShowCancel", false);
            LayDialog.ShowDialog("DialogMessageView", dialogParameter);
        }
    }
}
