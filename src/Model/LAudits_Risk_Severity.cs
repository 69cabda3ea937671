/*
 * Holds one severity row that belongs to an audit through nAuditNpk, with a Color property that
 * notifies listeners when it changes.
 */
using SQLite;
using System.ComponentModel;

namespace QuaveVan.Model
{
    public class LAudits_Risk_Severity : INotifyPropertyChanged
    {
        /// <summary>
        /// AutoIncrement lets SQLite generate npk on insert, so callers leave it unset.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int npk { get; set; }
        public int nAuditNpk { get; set; }
        public string cDesc { get; set; }
        public int nId { get; set; }
        /// <summary>
        /// Plain property; changing it raises no PropertyChanged.
        /// </summary>
        public bool IsSelected { get; set; }

        /// <summary>
        /// Set by the initializer without going through the setter, so no notification fires; a
        /// later assignment of the same string stays silent as well.
        /// </summary>
        private string _Color { get; set; } = "#CCCCCC";
        public string Color
        {
            get { return _Color; }
            set
            {
                if (_Color != value)
                {
                    _Color = value;
                    OnPropertyChanged("Color");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Invokes the handler only when at least one listener has subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
