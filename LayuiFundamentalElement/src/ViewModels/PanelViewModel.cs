/*
 * Backs the record edit screen. On load it fills the sex and sample-type choice lists from stored
 * configuration, then fetches the sample whose key is held in Api.getInstance().SelectedID and
 * copies its fields into bindable properties. Saving writes every property back onto that same
 * fetched entity and passes it to SampleDAO.SaveOne. Leaving the screen, by a confirmed save or by
 * going back, clears SelectedID and navigates the home region to RecordView. The lists must be
 * filled before the record is loaded, because the record's sex and sample type are matched against
 * them.
 */
using Layui.Core.Base;
using LayuiTemplate.Global;
using Newtonsoft.Json;
using Telrerix.Api;
using Telrerix.Data;
using Telrerix.Data.dao;
using Telrerix.Data.entity;
using Telrerix.Resource;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using System;
using System.Collections.Generic;

namespace LayuiFundamentalElement.ViewModels
{
    public class PanelViewModel : LayuiViewModelBase
    {
        /// <summary>
        /// Sample fetched in LoadSelected. Saving edits and saves this same instance; it stays null
        /// when the lookup finds nothing, and then saving does nothing.
        /// </summary>
        private Sample curr;
        /// <summary>
        /// Choice list for PetSex, filled from the "_gender_" configuration entry. LoadSelected may
        /// append a stored value that is missing from it.
        /// </summary>
        private List<string> _sex = new List<string>();
        public List<String> SexItems { get { return _sex; } set { SetProperty(ref _sex, value); } }


        /// <summary>
        /// Choice list for SampleType, filled from the "_sample_type_" entry, with the same append
        /// rule as the sex list.
        /// </summary>
        private List<string> _sampleTypeItems = new List<string>();
        public List<String> SampleTypeItems { get { return _sampleTypeItems; } set { SetProperty(ref _sampleTypeItems, value); } }

        /// <summary>
        /// SendDate and SendTime both receive the record's full send time. On save only the date
        /// part of SendDate and the time-of-day part of SendTime are used.
        /// </summary>
        private DateTime _sendDate;
        public DateTime SendDate { get { return _sendDate; } set { SetProperty(ref _sendDate, value); } }

        private DateTime _sendTime;
        public DateTime SendTime { get { return _sendTime; } set { SetProperty(ref _sendTime, value); } }

        /// <summary>
        /// CheckDate and CheckTime split the record's CreateTime the same way: date from the first,
        /// time of day from the second.
        /// </summary>
        private DateTime _checkDate;
        public DateTime CheckDate { get { return _checkDate; } set { SetProperty(ref _checkDate, value); } }


        private DateTime _checkTime;
        public DateTime CheckTime { get { return _checkTime; } set { SetProperty(ref _checkTime, value); } }

        private string _petName;
        public String PetName { get { return _petName; } set { SetProperty(ref _petName, value); } }


        private string _recordID;
        public String RecordID { get { return _recordID; } set { SetProperty(ref _recordID, value); } }

        private string _petAge;
        public String PetAge { get { return _petAge; } set { SetProperty(ref _petAge, value); } }

        private string _PetOwner;
        public String PetOwner { get { return _PetOwner; } set { SetProperty(ref _PetOwner, value); } }

        private string _PetVariety;
        public String PetVariety { get { return _PetVariety; } set { SetProperty(ref _PetVariety, value); } }

        private string _PetType;
        public String PetType { get { return _PetType; } set { SetProperty(ref _PetType, value); } }

        private string _petSex;
        public String PetSex { get { return _petSex; } set { SetProperty(ref _petSex, value); } }
        private string _sampleType;
        public String SampleType { get { return _sampleType; } set { SetProperty(ref _sampleType, value); } }
        private string _sampleID;
        public String SampleID { get { return _sampleID; } set { SetProperty(ref _sampleID, value); } }
        private string _instrumentID;
        public String InstrumentID { get { return _instrumentID; } set { SetProperty(ref _instrumentID, value); } }


        private string _discID;
        public String DiscID { get { return _discID; } set { SetProperty(ref _discID, value); } }

        private string _softVersion;
        public String SoftVersion { get { return _softVersion; } set { SetProperty(ref _softVersion, value); } }

        private string _remark;
        public String Remark { get { return _remark; } set { SetProperty(ref _remark, value); } }
        public PanelViewModel(IContainerExtension container) : base(container)
        {
        }

        /// <summary>
        /// Each configuration value is parsed as a JSON list of NgGender and only each entry's Text
        /// is kept. A missing DAO or entry, a null or empty value, or an empty list leaves the
        /// existing items as they are rather than clearing them.
        /// </summary>
        private void LoadData()
        {
            ConfigDAO configDAO = (ConfigDAO)DataHelp.getInstance().getDAO(typeof(ConfigDAO));
            if (configDAO != null)
            {
                Config config = configDAO.GetConfigByName("_gender_");
                if (config != null)
                {
                    if (!string.IsNullOrEmpty(config.Value))
                    {
                        List<NgGender> ngDatas = JsonConvert.DeserializeObject<List<NgGender>>(config.Value);
                        if (ngDatas != null)
                        {
                            if (ngDatas.Count > 0)
                            {
                                _sex.Clear();
                                foreach (NgGender ngData in ngDatas)
                                {
                                    _sex.Add(ngData.Text);
                                }
                            }
                        }
                    }
                }
                config = configDAO.GetConfigByName("_sample_type_");
                if (config != null)
                {
                    if (!string.IsNullOrEmpty(config.Value))
                    {
                        // The sample-type entry is read with the same NgGender list shape as the
                        // gender entry.
                        List<NgGender> ngDatas = JsonConvert.DeserializeObject<List<NgGender>>(config.Value);
                        if (ngDatas != null)
                        {
                            if (ngDatas.Count > 0)
                            {
                                _sampleTypeItems.Clear();
                                foreach (NgGender ngData in ngDatas)
                                {
                                    _sampleTypeItems.Add(ngData.Text);
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// LoadData must run before LoadSelected, which checks the record's sex and sample type
        /// against the freshly filled lists; with empty lists every stored value would be appended.
        /// </summary>
        public async override void ExecuteLoadedCommand()
        {
            base.ExecuteLoadedCommand();
            LoadData();
            LoadSelected();
        }
        private void LoadSelected()
        {
            SampleDAO dao = (SampleDAO)DataHelp.getInstance().getDAO(typeof(SampleDAO));
            if (dao != null)
            {
                // The record list stores the chosen row's ID here before navigating; that ID comes
                // from the sample's InfoUUID.
                curr = dao.GetOne(Api.getInstance().SelectedID);
                if (curr != null)
                {
                    CheckDate = curr.CreateTime;
                    CheckTime = curr.CreateTime;
                    // Null text fields are shown as empty strings, so a later save stores "" where
                    // the record held null.
                    PetName = curr.Nickname == null ? "" : curr.Nickname;
                    PetAge = curr.Age == null ? "" : curr.Age;
                    SampleID = curr.SampleID == null ? "" : curr.SampleID;
                    SendDate = curr.SendTime;
                    SendTime = curr.SendTime;
                    InstrumentID = curr.MachineID == null ? "" : curr.MachineID;
                    DiscID = curr.DiscID == null ? "" : curr.DiscID;
                    SoftVersion = curr.Version == null ? "" : curr.Version;
                    PetOwner = curr.PetOwner == null ? "" : curr.PetOwner;
                    PetVariety = curr.PetVariety == null ? "" : curr.PetVariety;
                    PetType = curr.Kind == null ? "" : curr.Kind;
                    // Remark and PID are also trimmed, so saving writes them back without
                    // surrounding whitespace.
                    Remark = curr.Remark == null ? "" : curr.Remark.Trim();
                    RecordID = curr.PID == null ? "" : curr.PID.Trim();
                    // A stored value missing from the configured items is appended and then
                    // selected, so the bound list can still show it. For example, items [A, B] and
                    // a stored C become [A, B, C] with C selected. The added item lives only in
                    // this list, not in the configuration.
                    if (SexItems.IndexOf(curr.Sex) >= 0)
                    {
                        PetSex = curr.Sex;
                    }
                    else
                    {
                        SexItems.Add(curr.Sex);
                        PetSex = SexItems[SexItems.Count - 1];
                    }
                    if (SampleTypeItems.IndexOf(curr.SampleType) >= 0)
                    {
                        SampleType = curr.SampleType;
                    }
                    else
                    {
                        SampleTypeItems.Add(curr.SampleType);
                        SampleType = SampleTypeItems[SampleTypeItems.Count - 1];
                    }
                }
            }
        }
        private DelegateCommand _TurnBack;
        public DelegateCommand TurnBack => _TurnBack ?? (_TurnBack = new DelegateCommand(ExecuteTurnBackCommand));
        /// <summary>
        /// Does nothing when Region is unset. Clearing SelectedID first stops a later edit screen
        /// from reopening this record by accident.
        /// </summary>
        void ExecuteTurnBackCommand()
        {
            if (Region != null)
            {
                Api.getInstance().SelectedID = null;
                Region.RequestNavigate("Nav_HomeContent", "RecordView");
            }
        }

        private DelegateCommand _saveNew;
        public DelegateCommand SaveNew => _saveNew ?? (_saveNew = new DelegateCommand(ExecuteSaveNewCommand));
        void ExecuteSaveNewCommand()
        {
            if (curr != null)
            {
                // The date comes from CheckDate and the hour, minute and second from CheckTime, so
                // fractional seconds are dropped. For example, a time part of 14:05:30.250 is
                // saved as 14:05:30 on the chosen day.
                curr.CreateTime = new DateTime(CheckDate.Year, CheckDate.Month, CheckDate.Day, CheckTime.Hour, CheckTime.Minute, CheckTime.Second);
                curr.SendTime = new DateTime(SendDate.Year, SendDate.Month, SendDate.Day, SendTime.Hour, SendTime.Minute, SendTime.Second);
                // Every editable field overwrites the entity, including fields the user did not
                // touch.
                curr.SampleID = SampleID;
                curr.Nickname = PetName;
                curr.Sex = PetSex;
                curr.Age = PetAge;
                curr.SampleType = SampleType;
                curr.MachineID = InstrumentID;
                curr.Version = SoftVersion;
                curr.DiscID = DiscID;
                curr.Remark = Remark;
                curr.Kind = PetType;
                curr.PetOwner = PetOwner;
                curr.PetVariety = PetVariety;
                curr.PID = RecordID;
                SampleDAO dao = (SampleDAO)DataHelp.getInstance().getDAO(typeof(SampleDAO));
                // SaveOne's boolean result decides which dialog appears. On failure the edits
                // remain on screen and curr keeps the new values.
                if (dao.SaveOne(curr))
                {
                    LayDialogParameter layDialogParameter = new LayDialogParameter();
                    layDialogParameter.Add("Title", MultiLanguage.TryFindResource("notice"));
                    layDialogParameter.Add("Message", MultiLanguage.TryFindResource("opt_success"));
                    layDialogParameter.Add("IsShowCancel", false);
                    // Returning to the list happens only when the user confirms with OK. The
                    // failure dialog below has no callback, so the screen stays open.
                    LayDialog.ShowDialog("DialogMessageView", layDialogParameter, (result) =>
                    {
                        if (result.Result == LayuiTemplate.Enum.ButtonResult.OK)
                        {
                            Api.getInstance().SelectedID = null;
                            Region.RequestNavigate("Nav_HomeContent", "RecordView");
                        }
                    }, null);
                }
                else
                {
                    LayDialogParameter layDialogParameter = new LayDialogParameter();
                    layDialogParameter.Add("Title", MultiLanguage.TryFindResource("notice"));
                    layDialogParameter.Add("Message", MultiLanguage.TryFindResource("opt_failed"));
                    layDialogParameter.Add("IsShowCancel", false);
                    LayDialog.ShowDialog("DialogMessageView", layDialogParameter);
                }
            }
        }
    }
}
