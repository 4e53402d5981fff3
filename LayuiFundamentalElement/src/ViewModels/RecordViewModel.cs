/*
 * Drives the record list screen. Every load goes through QueryMethod, which empties the list,
 * raises IsActive for a fixed wait, builds a SqlSugar expression from the optional filter
 * conditions in query, and replaces ListData with the matching samples mapped to NgSample rows.
 * The row the user picks reaches the edit, details, preview and delete actions through
 * Api.getInstance().SelectedID, which the target screen reads back. After a load the view model
 * registers itself as NgSocket's new-data listener, and leaving the screen unregisters it.
 * Incoming data re-runs the unfiltered query only when its day matches the day being viewed, or
 * when the viewed day is today.
 */
using Layui.Core.Base;
using static LayuiFundamentalElement.Views.RecordView;
using LayuiTemplate.Enum;
using LayuiTemplate.Global;
using Telrerix.Api;
using Telrerix.Data;
using Telrerix.Data.dao;
using Telrerix.Data.entity;
using Telrerix.Resource;
using Telrerix.Socket;
using Telrerix.Utils.model;
using Prism.Commands;
using Prism.Ioc;
using Prism.Regions;
using SqlSugar;
using Spire.DocViewer.Wpf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using Condition = Telrerix.Utils.model.Condition;

namespace LayuiFundamentalElement.ViewModels
{
    /// <summary>
    /// Implements IReceivedNewData so NgSocket can call ReceivedNewData on this instance once it
    /// has been registered in QueryMethod.
    /// </summary>
    public class RecordViewModel : LayuiViewModelBase, IReceivedNewData
    {
        private DocViewer _DocView;
        public DocViewer DocView { get { return _DocView; } set { SetProperty(ref _DocView, value); } }
        /// <summary>
        /// Row chosen in the list. When it is null, every row action shows the err_003 notice
        /// instead of acting.
        /// </summary>
        private NgSample _selected;
        public NgSample Selected { get { return _selected; } set { SetProperty(ref _selected, value); } }
        private DateTime? _Date;
        /// <summary>
        /// Reads and writes the Api singleton's SelectedDateTime, so the chosen day is shared
        /// state; _Date serves only SetProperty's change notification. Null is passed unchanged to
        /// SampleDAO.GetAll, and ReceivedNewData treats null as today.
        /// </summary>
        public DateTime? Date
        {
            get
            {
                return Api.getInstance().SelectedDateTime;
            }
            set
            {
                Api.getInstance().SelectedDateTime = value;
                SetProperty(ref _Date, value);
            }
        }

        /// <summary>
        /// True for the whole of each load in QueryMethod, including its fixed two-second wait.
        /// </summary>
        private bool _IsActive = false;
        public bool IsActive
        {
            get
            {
                return _IsActive;
            }
            set
            {
                SetProperty(ref _IsActive, value);
            }
        }
        private ObservableCollection<NgSample> _ListData;
        public ObservableCollection<NgSample> ListData
        {
            get
            {
                return _ListData;
            }
            set
            {
                SetProperty(ref _ListData, value);
            }
        }
        public RecordViewModel(IContainerExtension container) : base(container)
        {

        }
        /// <summary>
        /// Unregisters from the socket so this screen gets no callbacks after it is left. The next
        /// load registers it again.
        /// </summary>
        public override void OnNavigatedFrom(NavigationContext navigationContext)
        {
            NgSocket.getInstance().ReceivedNewData = null;
        }
        /// <summary>
        /// Resets the shared day to null on every load, including the reload after a delete, so an
        /// earlier day choice is dropped and the list is queried without conditions.
        /// </summary>
        public override async void ExecuteLoadedCommand()
        {
            base.ExecuteLoadedCommand();
            Date = null;
            QueryMethod(null);
        }
        public async void ExecuteQueryCommand()
        {
            QueryMethod(null);
        }
        /// <summary>
        /// Async void, so callers never wait for it. Null cons means no filtering. ListData is
        /// replaced with an empty collection first so the grid is blank during the wait.
        /// </summary>
        private async void QueryMethod(List<Condition> cons)
        {
            ListData = new ObservableCollection<NgSample>();
            IsActive = true;
            await Task.Delay(2000);
            // LoadedListData runs query synchronously on this thread and wraps the result in an
            // already completed task.
            ListData = await LoadedListData(cons);
            IsActive = false;
            // Registers only when the slot is empty. Repeated queries therefore do not reassign
            // it, and a listener already held elsewhere is not replaced.
            if (NgSocket.getInstance().ReceivedNewData == null)
            {
                NgSocket.getInstance().ReceivedNewData = this;
            }
        }
        private DelegateCommand _QueryCommand;
        public DelegateCommand QueryCommand => _QueryCommand ?? (_QueryCommand = new DelegateCommand(ExecuteQueryCommand));


        private DelegateCommand _ToEditCommand;
        public DelegateCommand ToEditCommand => _ToEditCommand ?? (_ToEditCommand = new DelegateCommand(ExecuteBtnLoadingCommand));

        private DelegateCommand _ToDetailsCommand;
        public DelegateCommand ToDetailsCommand => _ToDetailsCommand ?? (_ToDetailsCommand = new DelegateCommand(ExecuteToDetailsCommand));
        private DelegateCommand _ToDeleteCommand;
        public DelegateCommand ToDeleteCommand => _ToDeleteCommand ?? (_ToDeleteCommand = new DelegateCommand(ExecuteDeleteCommand));
        /// <summary>
        /// The ID is stored in SelectedID before the confirmation and read back inside the
        /// callback, so the row deleted is whatever SelectedID holds when OK is pressed.
        /// </summary>
        private void ExecuteDeleteCommand()
        {
            if (Selected != null)
            {
                Api.getInstance().SelectedID = Selected.ID;
                LayDialogParameter layDialogParameter = new LayDialogParameter();
                layDialogParameter.Add("Title", MultiLanguage.TryFindResource("notice"));
                layDialogParameter.Add("Message", MultiLanguage.TryFindResource("str094"));
                layDialogParameter.Add("IsShowCancel", true);
                LayDialog.ShowDialog("DialogMessageView", layDialogParameter, async (result) =>
                {
                    if (result.Result == LayuiTemplate.Enum.ButtonResult.OK)
                    {
                        await doAsyncDelete(Api.getInstance().SelectedID);
                    }
                }, null);
            }
            else
            {
                LayDialogParameter layDialogParameter = new LayDialogParameter();
                layDialogParameter.Add("Title", MultiLanguage.TryFindResource("notice"));
                layDialogParameter.Add("Message", MultiLanguage.TryFindResource("err_003"));
                layDialogParameter.Add("IsShowCancel", false);
                LayDialog.ShowDialog("DialogMessageView", layDialogParameter);
            }
        }
        /// <summary>
        /// The sample is looked up first; its item results are stored under its InfoUUID, the id
        /// given here. Item results are removed only when the sample delete
        /// reports success, and nothing is removed when no sample has this ID. The reload runs in
        /// every case and also clears Date through ExecuteLoadedCommand.
        /// </summary>
        private async Task doAsyncDelete(string id)
        {
            await Task.Delay(100);
            SampleDAO dao = (SampleDAO)DataHelp.getInstance().getDAO(typeof(SampleDAO));
            ItemResultDAO itemResultDAO = (ItemResultDAO)DataHelp.getInstance().getDAO(typeof(ItemResultDAO));
            var sam = dao.GetOne(id);
            if (sam != null)
            {
                if (dao.DeleteOldData(id))
                {
                    itemResultDAO.DeleteOldData(id);
                }
            }
            ExecuteLoadedCommand();
        }
        /// <summary>
        /// Opens TransitionControlView for the selected row, passing its ID through SelectedID.
        /// </summary>
        private void ExecuteToDetailsCommand()
        {
            if (Selected != null)
            {
                Api.getInstance().SelectedID = Selected.ID;
                Region.RequestNavigate("Nav_HomeContent", "TransitionControlView");
            }
            else
            {
                LayDialogParameter layDialogParameter = new LayDialogParameter();
                layDialogParameter.Add("Title", MultiLanguage.TryFindResource("notice"));
                layDialogParameter.Add("Message", MultiLanguage.TryFindResource("err_003"));
                layDialogParameter.Add("IsShowCancel", false);
                LayDialog.ShowDialog("DialogMessageView", layDialogParameter);
            }
        }
        /// <summary>
        /// Bound to ToEditCommand. Opens PanelView, which loads the record named by SelectedID.
        /// </summary>
        private void ExecuteBtnLoadingCommand()
        {
            if (Selected != null)
            {
                Api.getInstance().SelectedID = Selected.ID;
                Region.RequestNavigate("Nav_HomeContent", "PanelView");
            }
            else
            {
                LayDialogParameter layDialogParameter = new LayDialogParameter();
                layDialogParameter.Add("Title", MultiLanguage.TryFindResource("notice"));
                layDialogParameter.Add("Message", MultiLanguage.TryFindResource("err_003"));
                layDialogParameter.Add("IsShowCancel", false);
                LayDialog.ShowDialog("DialogMessageView", layDialogParameter);
            }
        }
        /// <summary>
        /// Exceptions from query are rethrown here and surface in QueryMethod.
        /// </summary>
        private Task<ObservableCollection<NgSample>> LoadedListData(List<Condition> cons)
        {
            try
            {
                return Task.FromResult(new ObservableCollection<NgSample>(query(cons)));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private DelegateCommand _ToSelectedCommand;
        public DelegateCommand SelectedCommand => _ToSelectedCommand ?? (_ToSelectedCommand = new DelegateCommand(ExecuteToSelectedCommand));
        /// <summary>
        /// Opens the condition dialog. On OK its Conditions go to doAsync; cancelling leaves the
        /// list untouched.
        /// </summary>
        private void ExecuteToSelectedCommand()
        {
            LayDialogParameter layDialogParameter = new LayDialogParameter();
            layDialogParameter.Add("Title", MultiLanguage.TryFindResource("notice"));
            layDialogParameter.Add("IsShowCancel", true);
            LayDialog.ShowDialog("DialogSelectView", layDialogParameter, async (result) =>
            {
                if(result.Result == LayuiTemplate.Enum.ButtonResult.OK)
                {
                    await doAsync(result.Conditions);
                }
            }, null);
        }

        private DelegateCommand _ToReviewCommand;
        public DelegateCommand ToReviewCommand => _ToReviewCommand ?? (_ToReviewCommand = new DelegateCommand(ExecuteToReviewCommand));
        /// <summary>
        /// Opens Page_Preview for the selected row. A navigation exception is written to the
        /// console instead of propagating.
        /// </summary>
        private void ExecuteToReviewCommand()
        {
            if (Selected != null)
            {
                try
                {
                    Api.getInstance().SelectedID = Selected.ID;
                    Region.RequestNavigate("Nav_HomeContent", "Page_Preview");
                  
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
            }
            else
            {
                LayDialogParameter layDialogParameter = new LayDialogParameter();
                layDialogParameter.Add("Title", MultiLanguage.TryFindResource("notice"));
                layDialogParameter.Add("Message", MultiLanguage.TryFindResource("err_003"));
                layDialogParameter.Add("IsShowCancel", false);
                LayDialog.ShowDialog("DialogMessageView", layDialogParameter);
            }
        }

        /// <summary>
        /// obj is cast to List&lt;Condition&gt;, so any other type throws. Only conditions with a
        /// non-empty Key, Con and Val are kept. If none remain, no query runs and the current list
        /// stays, so a blank filter does not reset the list to all records.
        /// </summary>
        private async Task doAsync(object obj)
        {
            await Task.Delay(100);
            List<Condition> list = new List<Condition>();
            foreach (Condition cond in (List<Condition>)obj)
            {
                if (!string.IsNullOrEmpty(cond.Key) && !string.IsNullOrEmpty(cond.Con) && !string.IsNullOrEmpty(cond.Val))
                {
                    list.Add(cond);
                }
            }
            if (list.Count > 0)
            {
                QueryMethod(list);
            }
        }
        /// <summary>
        /// Combines all complete conditions into one AND expression. Con "=", "≠" and "like" map to
        /// Equals, negated Equals and Contains; any other Con, or a Key matching no label, adds
        /// nothing. For example, a SampleID-label "like" "A1" condition plus a Sex-label "=" X
        /// condition selects rows whose SampleID contains A1 and whose Sex equals X.
        /// </summary>
        private List<NgSample> query(List<Condition> cons)
        {
            List<NgSample> list = new List<NgSample>();
            SampleDAO dao = (SampleDAO)DataHelp.getInstance().getDAO(typeof(SampleDAO));
            var express = Expressionable.Create<Telrerix.Data.entity.Sample>();

            if (cons != null)
            {
                foreach (Condition cond in cons)
                {
                    if (!string.IsNullOrEmpty(cond.Key) && !string.IsNullOrEmpty(cond.Con) && !string.IsNullOrEmpty(cond.Val))
                    {
                        // Key is compared with localized label text, so matching follows the
                        // current UI language. The labels str051, str052, str053, str054, str056,
                        // str057, str058 and str059 select SampleID, Nickname, Sex, Kind, Age,
                        // SampleType, DiscID and Project, in that order.
                        if (cond.Key.Equals(MultiLanguage.TryFindResource("str051")))
                        {
                            if (cond.Con.Equals("="))
                            {
                                // Each lambda captures cond. C# 5 and later give every foreach
                                // iteration its own variable, so each lambda keeps its own
                                // condition's Val.
                                express.And(it => it.SampleID.Equals(cond.Val));
                            }
                            if (cond.Con.Equals("≠"))
                            {
                                express.And(it => !it.SampleID.Equals(cond.Val));
                            }
                            if (cond.Con.Equals("like"))
                            {
                                express.And(it => it.SampleID.Contains(cond.Val));
                            }
                        }
                        if (cond.Key.Equals(MultiLanguage.TryFindResource("str052")))
                        {
                            if (cond.Con.Equals("="))
                            {
                                express.And(it => it.Nickname.Equals(cond.Val));
                            }
                            if (cond.Con.Equals("≠"))
                            {
                                express.And(it => !it.Nickname.Equals(cond.Val));
                            }
                            if (cond.Con.Equals("like"))
                            {
                                express.And(it => it.Nickname.Contains(cond.Val));
                            }
                        }
                        if (cond.Key.Equals(MultiLanguage.TryFindResource("str053")))
                        {
                            if (cond.Con.Equals("="))
                            {

                                express.And(it => it.Sex.Equals(cond.Val));
                            }
                            if (cond.Con.Equals("≠"))
                            {
                                express.And(it => !it.Sex.Equals(cond.Val));
                            }
                            if (cond.Con.Equals("like"))
                            {
                                express.And(it => it.Sex.Contains(cond.Val));
                            }
                        }
                        if (cond.Key.Equals(MultiLanguage.TryFindResource("str054")))
                        {
                            if (cond.Con.Equals("="))
                            {
                                express.And(it => it.Kind.Equals(cond.Val));
                            }
                            if (cond.Con.Equals("≠"))
                            {
                                express.And(it => !it.Kind.Equals(cond.Val));
                            }
                            if (cond.Con.Equals("like"))
                            {
                                express.And(it => it.Kind.Contains(cond.Val));
                            }
                        }

                        if (cond.Key.Equals(MultiLanguage.TryFindResource("str056")))
                        {
                            if (cond.Con.Equals("="))
                            {
                                express.And(it => it.Age.Equals(cond.Val));
                            }
                            if (cond.Con.Equals("≠"))
                            {
                                express.And(it => !it.Age.Equals(cond.Val));
                            }
                            if (cond.Con.Equals("like"))
                            {
                                express.And(it => it.Age.Contains(cond.Val));
                            }
                        }
                        if (cond.Key.Equals(MultiLanguage.TryFindResource("str057")))
                        {
                            if (cond.Con.Equals("="))
                            {
                                express.And(it => it.SampleType.Equals(cond.Val));
                            }
                            if (cond.Con.Equals("≠"))
                            {
                                express.And(it => !it.SampleType.Equals(cond.Val));
                            }
                            if (cond.Con.Equals("like"))
                            {
                                express.And(it => it.SampleType.Contains(cond.Val));
                            }
                        }
                        if (cond.Key.Equals(MultiLanguage.TryFindResource("str058")))
                        {
                            if (cond.Con.Equals("="))
                            {
                                express.And(it => it.DiscID.Equals(cond.Val));
                            }
                            if (cond.Con.Equals("≠"))
                            {
                                express.And(it => !it.DiscID.Equals(cond.Val));
                            }
                            if (cond.Con.Equals("like"))
                            {
                                express.And(it => it.DiscID.Contains(cond.Val));
                            }
                        }
                        if (cond.Key.Equals(MultiLanguage.TryFindResource("str059")))
                        {
                            if (cond.Con.Equals("="))
                            {
                                express.And(it => it.Project.Equals(cond.Val));
                            }
                            if (cond.Con.Equals("≠"))
                            {
                                express.And(it => !it.Project.Equals(cond.Val));
                            }
                            if (cond.Con.Equals("like"))
                            {
                                express.And(it => it.Project.Contains(cond.Val));
                            }
                        }
                    }
                }
            }
            // The shared Date, possibly null, goes to GetAll together with the built expression.
            var sams = dao.GetAll(Date, express);
            if (sams != null)
            {
                if (sams.Count > 0)
                {
                    foreach (Telrerix.Data.entity.Sample sample in sams)
                    {
                        // ID is taken from InfoUUID, not SampleID. This is the value later placed
                        // in SelectedID and passed to SampleDAO.GetOne and DeleteOldData.
                        NgSample ngSample = new NgSample
                        {
                            ID = sample.InfoUUID,
                            SampleID = sample.SampleID,
                            Name = sample.Nickname,
                            Sex = sample.Sex,
                            Kind = sample.Kind,
                            Time = sample.CreateTime,
                            Age = sample.Age,
                            SampleType = sample.SampleType,
                            DiscID = sample.DiscID,
                            Project = sample.Project,
                            PID = sample.PID
                        };
                        // An empty PID is replaced by the localized "unknown" text in the
                        // displayed row only; the stored sample is unchanged.
                        if (string.IsNullOrEmpty(ngSample.PID))
                        {
                            ngSample.PID = MultiLanguage.TryFindResource("unknown");
                        }
                        list.Add(ngSample);
                    }
                }
            }
            return list;
        }
        /// <summary>
        /// Runs through Dispatcher.Invoke because it touches bound properties. Invoke blocks the
        /// calling thread until the refresh decision and the query start have run.
        /// </summary>
        public void ReceivedNewData(DateTime date)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                DateTime dateTime = DateTime.Now;
                if (Date.HasValue)
                {
                    dateTime = Date.Value;
                }
                // Refreshes when the incoming day equals the viewed day, or when the viewed day is
                // today. With Date null the viewed day is today, so every arrival refreshes. With
                // Date set to an earlier day, data dated today matches neither test and the list
                // stays as it is.
                if (date.ToShortDateString().Equals(dateTime.ToShortDateString()) || DateTime.Now.ToShortDateString().Equals(dateTime.ToShortDateString()))
                {
                    ExecuteQueryCommand();
                }
            });
        }
    }
}
