/*
 * Shows expression definitions in a grid and lets the user filter, delete and save them through
 * ExpressionDAO. Every load and refresh goes through Query, which turns stored Expression entities
 * into NgExpression rows. DoQuery and the Loaded handler then bind a new ObservableCollection
 * built from ListData. Delete asks for confirmation, then runs on the dispatcher after a short
 * delay. Save writes every row in the grid's view back in one SaveAll call. After each write the
 * grid is queried again and a result notice is shown.
 */
using LayuiTemplate.Enum;
using LayuiTemplate.Global;
using Telrerix.Data;
using Telrerix.Data.dao;
using Telrerix.Data.entity;
using Expression = Telrerix.Data.entity.Expression;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace LayuiFundamentalElement.Views   //基本要素表达式定义
{
    /// <summary>
    /// SysSet5.xaml 的交互逻辑
    /// </summary>
    public partial class SysSet5 : UserControl
    {
         public SysSet5()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Holds the rows of the last query. The grid is bound to a fresh ObservableCollection copy
        /// of it, so rows added in the grid appear only in that collection and not here.
        /// </summary>
        private List<NgExpression> ListData = new List<NgExpression>();
        /// <summary>
        /// Sets IsActive on the grid, waits two seconds, then loads and binds the rows and clears
        /// IsActive. It is async void because it is a WPF event handler.
        /// </summary>
        private async void SysSet5_Loaded(object sender, RoutedEventArgs e)
        {          
            ExpDataGrid.IsActive = true;
            await Task.Delay(2000);
            ListData.Clear();
            // Query has already run synchronously by the time this await completes, so the
            // database read happens on the UI thread.
            List<NgExpression> expressionList = await LoadedListData();
            ListData.AddRange(expressionList);  
            // ObservableCollection copies the list's references, so edits made in the grid change
            // the same NgExpression objects that ListData holds.
            ExpDataGrid.ItemsSource = new ObservableCollection<NgExpression>(ListData);
            ExpDataGrid.IsActive = false;
        }

        /// <summary>
        /// Wraps Query's result in a task that is already complete; an exception from Query is
        /// thrown again to the Loaded handler.
        /// </summary>
        private Task<List<NgExpression>> LoadedListData()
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
        private List<NgExpression> Query()
        {
            List<NgExpression> list = new List<NgExpression>();
            // The filter box text is passed to GetAll as its only argument; GetAll decides how it
            // is matched.
            List<Expression> expressions = DataHelp.getInstance().getDAO<ExpressionDAO>().GetAll(input_text.Text);
            // A null or empty result gives an empty list, which leaves the grid empty.
            if (expressions != null && expressions.Count > 0)
            {
                foreach (Expression expression in expressions)
                {
                    list.Add(new NgExpression()
                    {
                        ID = expression.ExpressionUUID,
                        Key = expression.Key,
                        Exp = expression.Exp,
                        Decimal = expression.Decimal
                    });
                }
            }
            return list;
        }

        /// <summary>
        /// Grid row model for one expression. ID is null for rows created in the grid until DoSave
        /// gives them one.
        /// </summary>
        public class NgExpression
        {
            public string ID { get; set; }
            public string Key { get; set; }
            public string Exp { get; set; }
            public int Decimal { get; set; }
        }

        private void btn_Click(object sender, RoutedEventArgs e)
        {
            // Chooses the action by the x:Name of the clicked button. save_btn and save_apply_btn
            // both run DoSave, and any name not listed does nothing.
            switch ((sender as LayuiTemplate.Controls.LayButton).Name)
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

        /// <summary>
        /// Waits 100 ms before acting. Only type 0 acts, and it passes arg on as the row to delete;
        /// any other type just returns after the delay.
        /// </summary>
        private async Task doAsync(int type, object arg)
        {
            await Task.Delay(100);
            if (type == 0)
            {
                deleteData(arg as NgExpression);
            }
        }

        private void deleteData(NgExpression arg)
        {
            // Dispatcher.Invoke runs the delete, the grid refresh and the notice on the control's
            // own thread, which WPF requires before ExpDataGrid can be touched.
            Dispatcher.Invoke
            (
                new System.Action(() =>
                {
                    // Deletes by the row's ID; the grid is refreshed only when the DAO reports
                    // success.
                    bool OptResult = DataHelp.getInstance().getDAO<ExpressionDAO>().delete(arg.ID);
                    if (OptResult)
                    {
                        ExpDataGrid.SelectedItem = null;
                        DoQuery();                  

                        var Param = new LayDialogParameter();
                        Param.Add("Title", Telrerix.Resource.MultiLanguage.TryFindResource("notice"));
                        Param.Add("Message", Telrerix.Resource.MultiLanguage.TryFindResource("opt_success"));
                        Param.Add("IsShowCancel", false);
                        LayDialog.ShowDialog("DialogMessageView", Param, null);
                    }
                    else
                    {
                        var Param = new LayDialogParameter();
                        Param.Add("Title", Telrerix.Resource.MultiLanguage.TryFindResource("notice"));
                        Param.Add("Message", Telrerix.Resource.MultiLanguage.TryFindResource("opt_failed"));
                        Param.Add("IsShowCancel", false);
                        LayDialog.ShowDialog("DialogMessageView", Param, null);
                    }
                })
            );
        }

        /// <summary>
        /// 删除
        /// </summary>
        private void DoDelete()
        {
            //请选择要删除的数据！
            var SelectedItem = ExpDataGrid.SelectedItem;
            // The row is captured now, so a confirmed delete acts on the row that was selected
            // when Delete was pressed, even if the selection changes while the dialog is open.
            NgExpression selected = SelectedItem as NgExpression;
            if (selected != null)
            {
                var Param = new LayDialogParameter();
                Param.Add("Title", Telrerix.Resource.MultiLanguage.TryFindResource("notice"));
                Param.Add("Message", Telrerix.Resource.MultiLanguage.TryFindResource("str094"));
                Param.Add("IsShowCancel", true);
                // The callback continues only when the dialog returns OK; any other result leaves
                // the data untouched.
                LayDialog.ShowDialog("DialogMessageView", Param, async (rest) =>
                {
                    if (rest.Result == ButtonResult.OK)
                    {
                        await doAsync(0, selected);
                    }
                });
            }
            else
            {
                // When no NgExpression is selected, an err_003 notice is shown instead of the
                // confirmation.
                var Param = new LayDialogParameter();
                Param.Add("Title", Telrerix.Resource.MultiLanguage.TryFindResource("notice"));
                Param.Add("Message", Telrerix.Resource.MultiLanguage.TryFindResource("err_003"));
                Param.Add("IsShowCancel", false);
                LayDialog.ShowDialog("DialogMessageView", Param, null);
            }
        }

        private void DoSave()
        {
            List<Expression> listExpression = new List<Expression>();
            // Reads the default view over ItemsSource, so rows the user added in the grid are
            // saved as well.
            var listView = System.Windows.Data.CollectionViewSource.GetDefaultView(ExpDataGrid.ItemsSource);
            if (listView != null)
            {
                foreach (var item in listView)
                {
                    try
                    {
                        // A row that is not an NgExpression throws here, and the empty catch
                        // leaves it out of the list.
                        NgExpression expression = (NgExpression)item;
                        string ID = expression.ID;
                        if (string.IsNullOrEmpty(ID))
                        {
                            // A new row gets a fresh GUID with its dashes removed, which is 32
                            // hexadecimal characters; existing rows keep their stored ID.
                            ID = Guid.NewGuid().ToString().Replace("-", "");
                        }
                        listExpression.Add(new Expression()
                        { 
                            ExpressionUUID=ID,
                            Key= expression.Key,
                            Exp= expression.Exp,
                            Decimal= expression.Decimal
                        });
                    }
                    catch (Exception)
                    {                        
                    }                    
                }
            }
            // The whole grid is written in one SaveAll call, and its boolean picks opt_success or
            // opt_failed for the message.
            bool OptResult = DataHelp.getInstance().getDAO<ExpressionDAO>().SaveAll(listExpression);
            string OptResultStr = OptResult ? "opt_success" : "opt_failed";
            ExpDataGrid.SelectedItem = null;
            // Querying again replaces the grid contents with what the database now holds,
            // including any newly assigned ids.
            DoQuery();
            var Param = new LayDialogParameter();
            Param.Add("Title", Telrerix.Resource.MultiLanguage.TryFindResource("notice"));
            Param.Add("Message", Telrerix.Resource.MultiLanguage.TryFindResource(OptResultStr));
            Param.Add("IsShowCancel", false);
            LayDialog.ShowDialog("DialogMessageView", Param, null);
        }

        private void DoQuery()
        {
            // Runs Query again with the current filter text and binds the grid to a new
            // collection, which drops grid rows that were never saved.
            List<NgExpression> expressions = Query();
            ListData.Clear();
            ListData.AddRange(expressions);
            ExpDataGrid.ItemsSource = new ObservableCollection<NgExpression>(ListData);
        }
    }
}
