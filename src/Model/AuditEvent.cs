/*
 * Holds one audit event record keyed by EventID for SQLite, together with flag and string
 * properties such as IsActive, ColorBg, Icon and AuditStatus that report their changes through
 * INotifyPropertyChanged. Times, title, description and the audit and tier numbers are plain
 * auto-properties and raise no change event. Each notifying property keeps its value in a private
 * backing property and calls OnPropertyChanged with its own name, but only when the new value
 * differs from the stored one. Listeners subscribe to PropertyChanged and are called synchronously
 * on the thread that ran the setter, so no call order is required.
 */
using SQLite;
using System;
using System.ComponentModel;

namespace QuaveVan.Model
{
    /// <summary>
    /// One instance is one event row, and it is also the object whose notifying properties
    /// listeners watch for changes.
    /// </summary>
    public class AuditEvent: INotifyPropertyChanged
    {
        /// <summary>
        /// PrimaryKey is set without AutoIncrement, so the caller must supply EventID, and two rows
        /// with the same value collide in the table.
        /// </summary>
        [PrimaryKey]
        public int EventID { get; set; }
        public int EventType { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// The nullable times use null to mean "not set"; nothing here checks that StartTime,
        /// EndTime and CompleteTime come in any order.
        /// </summary>
        public DateTime? StartTime { get; set; }
        /// <summary>
        /// Gets or Sets EndTime
        /// </summary>
        public DateTime? EndTime { get; set; }
        /// <summary>
        /// Gets or Sets CompleteTime
        /// </summary>
        public DateTime? CompleteTime { get; set; }
        /// <summary>
        /// Gets or Sets UpdateTime
        /// </summary>
        public DateTime? UpdateTime { get; set; }

        /// <summary>
        /// Gets or Sets Description
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// Gets or Sets AuditNpk
        /// </summary>
        public int AuditNpk { get; set; }
        /// <summary>
        /// Gets or Sets TierLevel
        /// </summary>
        public int TierLevel { get; set; }
        /// <summary>
        /// Gets or Sets TierNpk
        /// </summary>
        public int TierNpk { get; set; }

        /// <summary>
        /// Private auto-property used as a backing store; reading or writing it directly skips the
        /// change check and raises no event.
        /// </summary>
        private bool _IsActive { get; set; }
        public bool IsActive
        {
            get 
            {
                return _IsActive;
            }
            set
            {
                // The equality guard means assigning the current value again, for example true
                // over true, fires no PropertyChanged.
                if(_IsActive != value)
                {
                    _IsActive = value;
                    // The string must match the public property name exactly, or listeners receive
                    // a name they are not looking for.
                    OnPropertyChanged("IsActive");
                }
            }
        }

        private bool _IsCompleted { get; set; }
        public bool IsCompleted
        {
            get
            {
                return _IsCompleted;
            }
            set
            {
                if (_IsCompleted != value)
                {
                    _IsCompleted = value;
                    OnPropertyChanged("IsCompleted");
                }
            }
        }


        private string _ColorBg { get; set; }
        public string ColorBg
        {
            get
            {
                return _ColorBg;
            }
            set
            {
                // Strings compare by value here, so "A" over an equal "A" is silent, null over
                // null is silent, and null to "" counts as a change and notifies.
                if (_ColorBg != value)
                {
                    _ColorBg = value;
                    OnPropertyChanged("ColorBg");
                }
            }
        }

        private string _Icon { get; set; }
        public string Icon
        {
            get
            {
                return _Icon;
            }
            set
            {
                if (_Icon != value)
                {
                    _Icon = value;
                    OnPropertyChanged("Icon");
                }
            }
        }

        private string _AuditStatus { get; set; }
        public string AuditStatus
        {
            get
            {
                return _AuditStatus;
            }
            set
            {
                if (_AuditStatus != value)
                {
                    _AuditStatus = value;
                    OnPropertyChanged("AuditStatus");
                }
            }
        }

        /// <summary>
        /// Plain auto-property, unlike the notifying members around it: setting CommentIcon raises
        /// no PropertyChanged.
        /// </summary>
        public string CommentIcon { get; set; }
        private bool _IsCommentIconOn { get; set; }
        public bool IsCommentIconOn
        {
            get
            {
                return _IsCommentIconOn;
            }
            set
            {
                if (_IsCommentIconOn != value)
                {
                    _IsCommentIconOn = value;
                    OnPropertyChanged("IsCommentIconOn");
                }
            }
        }
        /// <summary>
        /// Follows the same pattern as IsActive: stored in a private backing property and notified
        /// only on a real change.
        /// </summary>
        private bool _IsDetailButtonOn { get; set; }
        public bool IsDetailButtonOn 
        { 
            get 
            { 
                return _IsDetailButtonOn; 
            }
            set
            {
                if (_IsDetailButtonOn != value)
                {
                    _IsDetailButtonOn = value;
                    OnPropertyChanged("IsDetailButtonOn");
                }
            }
        }
        private string _AuditBtnContent { get; set; }
        public string AuditBtnContent
        {
            get
            {
                return _AuditBtnContent;
            }
            set
            {
                if (_AuditBtnContent != value)
                {
                    _AuditBtnContent = value;
                    OnPropertyChanged("AuditBtnContent");
                }
            }
        }

        
        private string _AuditBtnBgColor { get; set; }
        public string AuditBtnBgColor
        {
            get
            {
                return _AuditBtnBgColor;
            }
            set
            {
                if (_AuditBtnBgColor != value)
                {
                    _AuditBtnBgColor = value;
                    OnPropertyChanged("AuditBtnBgColor");
                }
            }
        }

        private string _AuditBtnIcon { get; set; }
        public string AuditBtnIcon
        {
            get
            {
                return _AuditBtnIcon;
            }
            set
            {
                if (_AuditBtnIcon != value)
                {
                    _AuditBtnIcon = value;
                    OnPropertyChanged("AuditBtnIcon");
                }
            }
        }

        /// <summary>
        /// Stays null until something subscribes; every notifying setter raises it through
        /// OnPropertyChanged.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Protected and virtual, so a subclass can override it to change or add to how
        /// notifications go out.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Without this check, raising the event when nothing has subscribed would throw a
            // NullReferenceException.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
