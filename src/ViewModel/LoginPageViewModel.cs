using System.ComponentModel;
using QuaveVan.Common;

namespace QuaveVan.ViewModel
{
    /// <summary>
    /// Login screen model: the app title, the bar colour and the texts of the system-info panel.
    /// </summary>
    public class LoginPageViewModel : INotifyPropertyChanged
    {
        private string _AppBarBg { get; set; }
        public string AppBarBg { get => _AppBarBg; set { _AppBarBg = value; OnPropertyChanged("AppBarBg"); } }
        private string _AppTitle { get; set; }
        public string AppTitle { get => _AppTitle; set { _AppTitle = value; OnPropertyChanged("AppTitle"); } }
        private string _DescForSysInfo { get; set; }
        public string DescForSysInfo { get => _DescForSysInfo; set { _DescForSysInfo = value; OnPropertyChanged("DescForSysInfo"); } }
        private bool _IsMiniMenuOn { get; set; }
        public bool IsMiniMenuOn { get => _IsMiniMenuOn; set { _IsMiniMenuOn = value; OnPropertyChanged("IsMiniMenuOn"); } }
        private string _LblForSys00 { get; set; }
        public string LblForSys00 { get => _LblForSys00; set { _LblForSys00 = value; OnPropertyChanged("LblForSys00"); } }
        private string _LblForSys00_ { get; set; }
        public string LblForSys00_ { get => _LblForSys00_; set { _LblForSys00_ = value; OnPropertyChanged("LblForSys00_"); } }
        private string _LblForSys01 { get; set; }
        public string LblForSys01 { get => _LblForSys01; set { _LblForSys01 = value; OnPropertyChanged("LblForSys01"); } }
        private string _LblForSys01_ { get; set; }
        public string LblForSys01_ { get => _LblForSys01_; set { _LblForSys01_ = value; OnPropertyChanged("LblForSys01_"); } }
        private string _LblForSys02 { get; set; }
        public string LblForSys02 { get => _LblForSys02; set { _LblForSys02 = value; OnPropertyChanged("LblForSys02"); } }
        private string _LblForSys02_ { get; set; }
        public string LblForSys02_ { get => _LblForSys02_; set { _LblForSys02_ = value; OnPropertyChanged("LblForSys02_"); } }
        private string _SubTitleForSysInfo { get; set; }
        public string SubTitleForSysInfo { get => _SubTitleForSysInfo; set { _SubTitleForSysInfo = value; OnPropertyChanged("SubTitleForSysInfo"); } }
        private string _TitleForSysInfo { get; set; }
        public string TitleForSysInfo { get => _TitleForSysInfo; set { _TitleForSysInfo = value; OnPropertyChanged("TitleForSysInfo"); } }

        public LoginPageViewModel()
        {
            IsMiniMenuOn = false;
            using (LocalDB ctx = new LocalDB())
            {
                var _TempNonCon = ctx.GetAppSettings();
                // The activated customer's title and colour are used when the settings have a
                // non-blank AppTitle; otherwise the app defaults apply.
                if (_TempNonCon != null && !string.IsNullOrWhiteSpace(_TempNonCon.AppTitle))
                {
                    AppTitle = _TempNonCon.AppTitle;
                    AppBarBg = _TempNonCon.SecondaryColour;
                }
                else
                {
                    AppTitle = App.AppTitle;
                    AppBarBg = "#FB8506";
                }
                if (!string.IsNullOrWhiteSpace(App.WebServiceUrl) && App.WebServiceUrl.Contains("//elnebex"))
                    AppBarBg = "#673BB8";
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
