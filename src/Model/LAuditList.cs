/*
 * Holds one audit list record keyed by NPK for SQLite, with many plain settings (tier flags,
 * nullable switches, signature slots, captions, photo data, a running score) and a smaller group
 * of string and flag properties that notify listeners through INotifyPropertyChanged. Each
 * notifying property stores into a private backing property and calls OnPropertyChanged with its
 * own name only when the new value differs, so repeat assignments stay silent. The plain
 * properties raise nothing, so any change to them is not reported to listeners. No call order is
 * required; PropertyChanged handlers run synchronously on the setting thread.
 */
using SQLite;
using System;
using System.ComponentModel;

namespace QuaveVan.Model
{
    /// <summary>
    /// Each instance is one row, and also the object whose notifying properties listeners subscribe
    /// to.
    /// </summary>
    public class LAuditList : INotifyPropertyChanged
    {
        /// <summary>
        /// No AutoIncrement is set, so NPK has to be supplied by the caller and must be unique
        /// within the table.
        /// </summary>
        [PrimaryKey]
        public int NPK { get; set; }
        public int OriginNpk { get; set; }
        public string CDESC { get; set; }
        /// <summary>
        /// The three tier flags are independent bools; nothing here stops several of them being
        /// true or all of them being false.
        /// </summary>
        public bool LTIER_L1ON { get; set; }
        public bool LTIER_L2ON { get; set; }
        public bool LTIER_L3ON { get; set; }
        public string cHHT_tag { get; set; }
        /// <summary>
        /// Nullable bools such as this one have three states, so null is a separate value and not
        /// the same as false; callers must handle it, for example with "== true".
        /// </summary>
        public bool? lon { get; set; }
        public int? nSpecificType { get; set; }
        public string controlQuestion { get; set; }
        /// <summary>
        /// Non-nullable, so a new instance holds DateTime.MinValue until a value is assigned, never
        /// null.
        /// </summary>
        public DateTime TUPDATE_DTIME { get; set; }
        public bool lTypeText { get; set; }
        public bool lhht_act_type_ask { get; set; }
        public bool? lActionTypesOnOff { get; set; }
        public bool? lActionTimesOnOff { get; set; }
        public bool? lOKOn { get; set; }
        public string Name { get; set; }
        public string Password { get; set; }
        public bool ISurveys_On { get; set; }
        public bool? llocationBased { get; set; }
        public bool? lCompleteAction { get; set; }
        /// <summary>
        /// A plain bool that defaults to false, unlike the nullable llocationBased; nothing here
        /// keeps the two in step.
        /// </summary>
        public bool FlagFor_llocationBased { get; set; }
        public bool LSIG1_ON { get; set; }
        public bool LSIG2_ON { get; set; }
        public string CSIG1_CAPTION { get; set; }
        public string CSIG2_CAPTION { get; set; }
        public bool? ICertifyAction { get; set; }
        /// <summary>
        /// Two parallel sets of four signature strings. None of them is checked against LSIG1_ON or
        /// LSIG2_ON, so values can be present while the matching flag is off.
        /// </summary>
        public string Signature1Base64 { get; set; }
        public string Signature1 { get; set; }
        public string Signature1_Name { get; set; }
        public string Signature1_Comments { get; set; }
        public string Signature2Base64 { get; set; }
        public string Signature2 { get; set; }
        public string Signature2_Name { get; set; }
        public string Signature2_Comments { get; set; }

        /// <summary>
        /// Caption strings are plain properties and are not reported when changed.
        /// </summary>
        public string HHFocusCaption { get; set; }
        public string HHResponsibilityCaption { get; set; }
        public string HHDetailsCaption { get; set; }
        public string HHPriorityCaption { get; set; }

        /// <summary>
        /// Private backing property; writing it directly skips the equality check and raises no
        /// event.
        /// </summary>
        private string _BgColor { get; set; }
        public string BgColor
        {
            get { return _BgColor; }
            set
            {
                // Strings compare by value, so setting the same text again is silent, while null
                // to "" counts as a change.
                if (_BgColor != value)
                {
                    _BgColor = value;
                    OnPropertyChanged("BgColor");
                }
            }
        }

        private string _Icon { get; set; }
        public string Icon
        {
            get { return _Icon; }
            set
            {
                if (_Icon != value)
                {
                    _Icon = value;
                    OnPropertyChanged("Icon");
                }
            }
        }

        /// <summary>
        /// IsQRPerson and AppIconUrl are plain and raise no notification, unlike AppBgColor below.
        /// </summary>
        public bool IsQRPerson { get; set; }
        public string AppIconUrl { get; set; }

        private string _AppBgColor { get; set; }
        public string AppBgColor
        {
            get { return _AppBgColor; }
            set
            {
                if (_AppBgColor != value)
                {
                    _AppBgColor = value;
                    OnPropertyChanged("AppBgColor");
                }
            }
        }

        public string ActivityIcon { get; set; }
        private string _ActivityIconColor { get; set; }
        public string ActivityIconColor
        {
            get { return _ActivityIconColor; }
            set
            {
                if (_ActivityIconColor != value)
                {
                    _ActivityIconColor = value;
                    OnPropertyChanged("ActivityIconColor");
                }
            }
        }

        /// <summary>
        /// A flag using the same notify-on-change pattern, so going from false to false raises
        /// nothing.
        /// </summary>
        private bool _ActivityIconShowHide { get; set; }
        public bool ActivityIconShowHide
        {
            get { return _ActivityIconShowHide; }
            set
            {
                if (_ActivityIconShowHide != value)
                {
                    _ActivityIconShowHide = value;
                    OnPropertyChanged("ActivityIconShowHide");
                }
            }
        }

        public string ActivityTitle { get; set; }

        private string _AppTitleColor { get; set; }
        public string AppTitleColor
        {
            get { return _AppTitleColor; }
            set
            {
                if (_AppTitleColor != value)
                {
                    _AppTitleColor = value;
                    OnPropertyChanged("AppTitleColor");
                }
            }
        }

        private string _ExistingActionBtnBgColor { get; set; }
        public string ExistingActionBtnBgColor
        {
            get { return _ExistingActionBtnBgColor; }
            set
            {
                if (_ExistingActionBtnBgColor != value)
                {
                    _ExistingActionBtnBgColor = value;
                    OnPropertyChanged("ExistingActionBtnBgColor");
                }
            }
        }

        private bool _IsExistingActionBtnOn { get; set; }
        public bool IsExistingActionBtnOn
        {
            get { return _IsExistingActionBtnOn; }
            set
            {
                if (_IsExistingActionBtnOn != value)
                {
                    _IsExistingActionBtnOn = value;
                    OnPropertyChanged("IsExistingActionBtnOn");
                }
            }
        }

        private string _IconForExistingAction { get; set; }
        public string IconForExistingAction
        {
            get { return _IconForExistingAction; }
            set
            {
                if (_IconForExistingAction != value)
                {
                    _IconForExistingAction = value;
                    OnPropertyChanged("IconForExistingAction");
                }
            }
        }
        /// <summary>
        /// Plain bool sitting between notifying members; it raises no PropertyChanged when set.
        /// </summary>
        public bool IsExistingActionsOnlineMode { get; set; }

        private string _ExistingActionBtnTitle { get; set; }
        public string ExistingActionBtnTitle
        {
            get { return _ExistingActionBtnTitle; }
            set
            {
                if (_ExistingActionBtnTitle != value)
                {
                    _ExistingActionBtnTitle = value;
                    OnPropertyChanged("ExistingActionBtnTitle");
                }
            }
        }

        private bool _IsSummarySectionScoresOn { get; set; }
        public bool IsSummarySectionScoresOn
        {
            get { return _IsSummarySectionScoresOn; }
            set
            {
                if (_IsSummarySectionScoresOn != value)
                {
                    _IsSummarySectionScoresOn = value;
                    OnPropertyChanged("IsSummarySectionScoresOn");
                }
            }
        }

        /// <summary>
        /// The markup string is stored as given; because the setter compares whole strings, even a
        /// one-character edit counts as a change.
        /// </summary>
        private string _AuditGuidanceHTML { get; set; }
        public string AuditGuidanceHTML
        {
            get { return _AuditGuidanceHTML; }
            set
            {
                if (_AuditGuidanceHTML != value)
                {
                    _AuditGuidanceHTML = value;
                    OnPropertyChanged("AuditGuidanceHTML");
                }
            }
        }

        private bool _isAddActions { get; set; }
        public bool isAddActions
        {
            get { return _isAddActions; }
            set
            {
                if (_isAddActions != value)
                {
                    _isAddActions = value;
                    // The name string matches the property's lowercase spelling, which listeners
                    // must use exactly as written.
                    OnPropertyChanged("isAddActions");
                }
            }
        }


        /// <summary>
        /// This and the members down to nRunningScore are plain auto-properties and raise no change
        /// events.
        /// </summary>
        public bool isActionByManual { get; set; }
        public bool isAuditPhotoOn { get; set; }
        /// <summary>
        /// The array is kept by reference; changing its bytes in place, or replacing it, raises no
        /// notification.
        /// </summary>
        public byte[] AuditPhotoSource { get; set; }
        public string AuditPhotoName { get; set; }
        public string AuditPhotoPath { get; set; }
        public bool isAuditNotesOn { get; set; }
        /// <summary>
        /// A plain int that starts at 0; nothing here recalculates it or limits its range.
        /// </summary>
        public int nRunningScore { get; set; }

        /// <summary>
        /// Null until something subscribes; raised only through OnPropertyChanged.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The null check keeps a raise with no subscribers from throwing a
            // NullReferenceException.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
