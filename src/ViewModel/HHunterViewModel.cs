/*
 * Loads the level-one survey entries of the audit chosen in NavParams.AuditNpk from LocalDB,
 * sorted by Index, and exposes them as an observable list for binding. The npk constructor
 * argument is not read. That constructor loads the list once and swallows any exception, which
 * leaves HHunterList null.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using QuaveVan.Common;
using QuaveVan.Model;
using Plugin.DeviceInfo;

using Xamarin.Essentials;
using Xamarin.Forms;
using Newtonsoft.Json;
using Plugin.Connectivity;

namespace QuaveVan.ViewModel
{
    public class HHunterViewModel : INotifyPropertyChanged
    {

        private ObservableCollection<SSurvey_LevelMerged> _HHunterList;
        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<SSurvey_LevelMerged> HHunterList
        {
            get { return _HHunterList; }
            set
            {
                if (_HHunterList != value)
                {
                    _HHunterList = value;
                    OnPropertyChanged("HHunterList");
                }
            }
        }

        int NotNullableNtoken = -1;

        public HHunterViewModel(int? npk)
        {
            try
            {
                GetExpanded_SurveyLevels();

            }
            catch (Exception ex)
            {

            }
        }
        public HHunterViewModel()
        {

        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }


        /// <summary>
        /// Public, so callers can reload the list; a reload that finds rows replaces the whole
        /// collection and raises PropertyChanged.
        /// </summary>
        public void GetExpanded_SurveyLevels()
        {
            using (LocalDB ctx = new LocalDB())
            {
                var list = ctx.GetAllSurvey_Level1(NavParams.AuditNpk).Select(p => p).OrderBy(p => p.Index).ToList();

                // An empty result leaves HHunterList as it was, which is null on the first load.
                if (list.Count > 0)
                {
                    HHunterList = new ObservableCollection<SSurvey_LevelMerged>(list.Select(p => p).ToList());
                }
            }
        }


    }

}
