/*
 * Holds one likelihood row that belongs to an audit through nAuditNpk, with a Color property that
 * notifies listeners when it changes.
 */
using SQLite;
using System.ComponentModel;

namespace QuaveVan.Model
{
    public class LAudits_Risk_Likelihood : INotifyPropertyChanged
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
        /// Plain property, so selecting or deselecting raises no PropertyChanged.
        /// </summary>
        public bool IsSelected { get; set; }

        /// <summary>
        /// The initializer writes the backing property directly, so the starting colour raises no
        /// event.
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
            // The null-conditional call reads the handler once and does nothing when there are no
            // subscribers.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
