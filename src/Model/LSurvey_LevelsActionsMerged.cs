/*
 * A SQLite-mapped record holding an action's description, frequency, type, due date, notes, status
 * and up to three base64 photos. Only CDESC and MACTION raise PropertyChanged, and only when their
 * value actually changes, so bindings refresh for those two while every other property changes
 * silently.
 */
using System;
using SQLite;
using System.ComponentModel;
using Newtonsoft.Json;

namespace QuaveVan.Model
{
    public class LSurvey_LevelsActionsMerged : INotifyPropertyChanged
    {
        /// <summary>
        /// SQLite assigns NPK on insert, so a new instance keeps 0 until it is saved.
        /// </summary>
        [PrimaryKey, AutoIncrement] //http://developer.xamarin.com/guides/cross-platform/application_fundamentals/data/part_3_using_sqlite_orm/#Declaring_a_Primary_Key
        public int NPK { get; set; }

        public int OriginNpk { get; set; }
        public int NLINK { get; set; }
        private string _CDESC { get; set; }
        public string CDESC
        {
            get { return _CDESC; }
            set
            {
                // String comparison is by value, so assigning equal text, or null over null,
                // raises no event.
                if (_CDESC != value)
                {
                    _CDESC = value;
                    // The name passed must match the property name exactly, or bound views will
                    // not refresh.
                    OnPropertyChanged("CDESC");
                }
            }
        }

        private string _MACTION { get; set; }

        public string MACTION
        {
            get { return _MACTION; }
            set
            {
                if (_MACTION != value)
                {
                    _MACTION = value;
                    OnPropertyChanged("MACTION");
                }
            }
        }




        public int nFreq { get; set; }
        public int nTimeBase { get; set; }
        public int DefaultNtimebase { get; set; }
        public int nType_id { get; set; }
        public int DefaultNType_id { get; set; }
        public bool IsNew { get; set; }
        public int? nSub_act_list { get; set; }
        public bool? lon { get; set; }
        public int? nscore { get; set; }
        /// <summary>
        /// Being a non-nullable DateTime, an unset cDueDate holds DateTime.MinValue rather than
        /// null.
        /// </summary>
        public DateTime cDueDate { get; set; }

        public String ActionBy { get; set; }

        public String ChoosenDueDate { get; set; }
        public String cNote { get; set; }
        public String Color { get; set; }

        public String FontIcon { get; set; }


        public String CPhoto { get; set; }

        public bool CPhotoShowHide { get; set; }

        public String PhotoNotes { get; set; }
        public String PhotoNames { get; set; }
        public String Photo_Base64For_Img1 { get; set; }
        public String Photo_Base64For_Img2 { get; set; }
        public String Photo_Base64For_Img3 { get; set; }

        public string cActionStatus { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the event is null, so the check skips the call instead of
            // throwing.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
