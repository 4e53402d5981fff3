/*
 * Code-behind for a user list screen. One click handler routes the four toolbar buttons, by their
 * x:Name, to query, state switch, password reset and add flows. Query reloads the grid from
 * UserDAO, filtered by the name box, skipping "admin" and filling each user's StateText. Every
 * other flow first shows a confirm or input dialog; on OK it waits briefly, then runs the DAO call
 * through the Dispatcher, clears the selection, reloads the grid and reports the outcome in a
 * message dialog. State switch and password reset need a selected row; without one they show
 * err_003 instead.
 */
using Telrerix.Data;
using Telrerix.Data.dao;
using Telrerix.Data.entity;
using Telrerix.Resource;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace LayuiFundamentalElement.Views
{
    /// <summary>
    /// Timeline.xaml 的交互逻辑
    /// </summary>
    public partial class Timeline : UserControl
    {
        public Timeline()
        {
            InitializeComponent();
        }
        private void Btn_Click(object sender, RoutedEventArgs e)
        {
            // All four buttons share this handler, so the case strings must match the x:Name
            // values in the XAML; a renamed button falls to default and does nothing.
            string name = ((LayuiTemplate.Controls.LayButton)sender).Name;
            switch (name)
            {
                case "query_btn":
                    doQuery();
                    break;
                case "state_btn":
                    doStateChange();
                    break;
                case "init_pwd_btn":
                    doInitPasswords();
                    break;
                case "add_btn":
                    doAdd();
                    break;
                default:
                    break;
            }
        }
        private void LoadData()
        {
            // The DAO comes from the DataHelp singleton, looked up by type, and the name box text
            // is handed to GetAll as the search filter.
            var userDAO = (UserDAO)DataHelp.getInstance().getDAO(typeof(UserDAO));
            var data = userDAO.GetAll(input_name.Text);
            var items = new List<User>();
            foreach (var item in data)
            {
                // string.Equals is an exact, case-sensitive match, so only an account named
                // exactly "admin" is hidden.
                if (!item.Name.Equals("admin"))
                {
                    // Only State 1 reads as normal; any other value, such as 0 or 2, gets the
                    // cancelled text.
                    if(item.State==1) item.StateText = MultiLanguage.TryFindResource("state_normal");
                    else item.StateText = MultiLanguage.TryFindResource("state_cancel");
                    items.Add(item);
                }
            }
            // A new list is bound on every load, so the grid always shows a fresh result rather
            // than an edited copy.
            UserDataGrid.ItemsSource = items;
        }
        private void doQuery()
        {
            LoadData();
        }
        private  void ChangeState(User arg)
        {
            // Invoke runs the whole body synchronously on the UI thread, which it needs because it
            // touches UserDataGrid and opens dialogs.
            this.Dispatcher.Invoke(() =>
            {
                UserDAO userDAO = (UserDAO)DataHelp.getInstance().getDAO(typeof(UserDAO));
                // On success the selection is cleared and the list reloaded, so the row shows its
                // new state text before the success notice appears.
                if (userDAO.ChangeUserState(arg.UserId))
                {
                    UserDataGrid.SelectedItem = null;
                    doQuery();
                    var dialogParams = new LayuiTemplate.Global.LayDialogParameter();
                    dialogParams.Add("Title", MultiLanguage.TryFindResource("notice"));
                    dialogParams.Add("Message", MultiLanguage.TryFindResource("opt_success"));
                    dialogParams.Add("IsShowCancel", false);

                    LayuiTemplate.Global.LayDialog.ShowDialog("DialogMessageView", dialogParams);
                }
                else
                {
                    var dialogParams = new LayuiTemplate.Global.LayDialogParameter();
                    dialogParams.Add("Title", MultiLanguage.TryFindResource("notice"));
                    dialogParams.Add("Message", MultiLanguage.TryFindResource("opt_failed"));
                    dialogParams.Add("IsShowCancel", false);

                    LayuiTemplate.Global.LayDialog.ShowDialog("DialogMessageView", dialogParams);
                }
            });
        }
        /// <summary>
        /// Same pattern as ChangeState, but it sends the entered code to the DAO for the chosen
        /// user; doAsyncInitPasswords has already rejected an empty code.
        /// </summary>
        private void InitPasswords(User arg,string code)
        {
            this.Dispatcher.Invoke(() =>
            {
                UserDAO userDAO = (UserDAO)DataHelp.getInstance().getDAO(typeof(UserDAO));
                if (userDAO.InitPasswords(arg.UserId, code))
                {
                    UserDataGrid.SelectedItem = null;
                    doQuery();
                    var dialogParams = new LayuiTemplate.Global.LayDialogParameter();
                    dialogParams.Add("Title", MultiLanguage.TryFindResource("notice"));
                    dialogParams.Add("Message", MultiLanguage.TryFindResource("opt_success"));
                    dialogParams.Add("IsShowCancel", false);

                    LayuiTemplate.Global.LayDialog.ShowDialog("DialogMessageView", dialogParams);
                }
                else
                {
                    var dialogParams = new LayuiTemplate.Global.LayDialogParameter();
                    dialogParams.Add("Title", MultiLanguage.TryFindResource("notice"));
                    dialogParams.Add("Message", MultiLanguage.TryFindResource("opt_failed"));
                    dialogParams.Add("IsShowCancel", false);

                    LayuiTemplate.Global.LayDialog.ShowDialog("DialogMessageView", dialogParams);
                }
            });
        }
        /// <summary>
        /// The type selects the action: 0 switches state with a User argument, 2 adds a user with a
        /// string argument, and any other value, including 1, does nothing. A wrong argument type
        /// throws InvalidCastException at the cast.
        /// </summary>
        private async Task doAsync(int type,object arg)
        {
            await Task.Delay(100);
            if (type == 0) ChangeState((User)arg);
            else if (type == 2) addNewUser((string)arg);
        }
        /// <summary>
        /// The DAO returns a resource key for its message; null or empty counts as success and maps
        /// to opt_success. The list is reloaded and the dialog is shown in either case.
        /// </summary>
        private void addNewUser(string newName)
        {
            this.Dispatcher.Invoke(() =>
            {
                var userDAO = (UserDAO)DataHelp.getInstance().getDAO(typeof(UserDAO));
                var msg = userDAO.addNewUser(newName);
                if (string.IsNullOrEmpty(msg))
                    msg = "opt_success";
                
                UserDataGrid.SelectedItem = null;
                doQuery();
                var dialogParams = new LayuiTemplate.Global.LayDialogParameter();
                dialogParams.Add("Title", MultiLanguage.TryFindResource("notice"));
                dialogParams.Add("Message", MultiLanguage.TryFindResource(msg));
                dialogParams.Add("IsShowCancel", false);

                LayuiTemplate.Global.LayDialog.ShowDialog("DialogMessageView", dialogParams);
            });
        }
        private void doStateChange()
        {
            // The as-cast yields null both when nothing is selected and when the selected item is
            // not a User, and both lead to err_003.
            var selectedItem = UserDataGrid.SelectedItem;
            User selected = selectedItem as User;
            if (selected != null)
            {
                var dialogParams = new LayuiTemplate.Global.LayDialogParameter();
                dialogParams.Add("Title", MultiLanguage.TryFindResource("notice"));
                dialogParams.Add("Message", MultiLanguage.TryFindResource("str089"));
                dialogParams.Add("IsShowCancel", true);

                // The dialog offers Cancel; only an OK result goes on to the change, and the
                // captured user is used even if the selection changes while the dialog is open.
                LayuiTemplate.Global.LayDialog.ShowDialog("DialogMessageView", dialogParams, async (rest) =>
                {
                    if (rest.Result == LayuiTemplate.Enum.ButtonResult.OK)
                    {
                        await doAsync(0, selected);
                    }
                });
            }
            else
            {
                var dialogParams = new LayuiTemplate.Global.LayDialogParameter();
                dialogParams.Add("Title", MultiLanguage.TryFindResource("notice"));
                dialogParams.Add("Message", MultiLanguage.TryFindResource("err_003"));
                dialogParams.Add("IsShowCancel", false);

                LayuiTemplate.Global.LayDialog.ShowDialog("DialogMessageView", dialogParams);
            }
        }
        /// <summary>
        /// Waits 200 ms, then stops with err_005 when the entered code is null or empty, so the DAO
        /// is never called with a blank password.
        /// </summary>
        private async Task doAsyncInitPasswords(User selected,string code)
        {
            await Task.Delay(200);
            if (string.IsNullOrEmpty(code))
            {
                var dialogParams = new LayuiTemplate.Global.LayDialogParameter();
                dialogParams.Add("Title", MultiLanguage.TryFindResource("notice"));
                dialogParams.Add("Message", MultiLanguage.TryFindResource("err_005"));
                dialogParams.Add("IsShowCancel", false);

                LayuiTemplate.Global.LayDialog.ShowDialog("DialogMessageView", dialogParams);
            }
            else
            {
                InitPasswords(selected, code);
            }
        }
        private void doInitPasswords()
        {
            var selectedItem = UserDataGrid.SelectedItem;
            User selected = selectedItem as User;
            if (selected != null)
            {
                var dialogParams = new LayuiTemplate.Global.LayDialogParameter();
                dialogParams.Add("Title", MultiLanguage.TryFindResource("notice"));
                dialogParams.Add("Message", MultiLanguage.TryFindResource("str105"));
                dialogParams.Add("IsShowCancel", true);

                // DialogInputView returns the typed text in InputText, which is passed unchanged
                // as the new password.
                LayuiTemplate.Global.LayDialog.ShowDialog("DialogInputView", dialogParams, async (rest2) =>
                {
                    if (rest2.Result == LayuiTemplate.Enum.ButtonResult.OK)
                    {
                        await doAsyncInitPasswords(selected, rest2.InputText);
                    }
                });
            }
            else
            {
                var dialogParams = new LayuiTemplate.Global.LayDialogParameter();
                dialogParams.Add("Title", MultiLanguage.TryFindResource("notice"));
                dialogParams.Add("Message", MultiLanguage.TryFindResource("err_003"));
                dialogParams.Add("IsShowCancel", false);

                LayuiTemplate.Global.LayDialog.ShowDialog("DialogMessageView", dialogParams);
            }
        }
        /// <summary>
        /// Adding needs no selection; the text from the input dialog goes straight to doAsync with
        /// type 2.
        /// </summary>
        private void doAdd()
        {
            var dialogParams = new LayuiTemplate.Global.LayDialogParameter();
            dialogParams.Add("Title", MultiLanguage.TryFindResource("notice"));
            dialogParams.Add("Message", MultiLanguage.TryFindResource("str091"));
            dialogParams.Add("IsShowCancel", true);

            LayuiTemplate.Global.LayDialog.ShowDialog("DialogInputView", dialogParams, async (rest) =>
            {
                if (rest.Result == LayuiTemplate.Enum.ButtonResult.OK)
                {
                    await doAsync(2, rest.InputText);
                }
            });
        }
    }
}
