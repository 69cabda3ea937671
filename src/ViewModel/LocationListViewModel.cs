/*
 * Holds the state of the location screens: an app bar colour taken from stored settings, an IsOn
 * flag, and a title/content pair that starts as a loading message. Location01ViewModel and
 * Location02ViewModel are separate classes with identical members. Location03ViewModel inherits
 * Location02ViewModel without changes. Each constructor sets its start values, then opens LocalDB
 * only to read the app settings for the colour. Every setter raises PropertyChanged only when the
 * value actually changes.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Web;
using QuaveVan.Common;
using QuaveVan.Model;
using QuaveVan.View;
using Plugin.DeviceInfo;

using Xamarin.Essentials;
using Xamarin.Forms;

using Newtonsoft.Json;
using Plugin.Connectivity;

namespace QuaveVan.ViewModel
{
    public class Location01ViewModel : INotifyPropertyChanged
    {
        private bool _isOn;
        private string _AppBarBg { get; set; }
        public string AppBarBg
        {
            get { return _AppBarBg; }
            set
            {
                if (_AppBarBg != value)
                {
                    _AppBarBg = value;
                    OnPropertyChanged("AppBarBg");
                }
            }
        }
        /// <summary>
        /// Starts false in the constructor; nothing in this class sets it true.
        /// </summary>
        public bool IsOn
        {
            get { return _isOn; }
            set
            {
                if (_isOn != value)
                {
                    _isOn = value;
                    OnPropertyChanged("IsOn");
                }
            }
        }

        private string _title { get; set; }
        /// <summary>
        /// Public despite the leading underscore. PropertyChanged is raised with the exact names
        /// "_Title" and "_Content", so bindings must use those names.
        /// </summary>
        public string _Title
        {
            get { return _title; }
            set
            {
                if (_title != value)
                {
                    _title = value;
                    OnPropertyChanged("_Title");
                }
            }
        }
        private string _content { get; set; }
        public string _Content
        {
            get { return _content; }
            set
            {
                if (_content != value)
                {
                    _content = value;
                    OnPropertyChanged("_Content");
                }
            }
        }

        /// <summary>
        /// The colour follows the same rule as the other screens. SecondaryColour is used when
        /// settings exist with a non-blank AppTitle; otherwise the fixed fallback colour is used.
        /// </summary>
        public Location01ViewModel()
        {
            IsOn = false;
            _Title = "Loading Tiers";
            _Content = "Please Wait...";
            using (LocalDB ctx = new LocalDB())
            {
                var _TempNonCon = ctx.GetAppSettings();
                // SecondaryColour is taken as it stands once AppTitle is non-blank, even if the
                // colour itself is blank.
                if (_TempNonCon != null && !string.IsNullOrWhiteSpace(_TempNonCon.AppTitle))
                    AppBarBg = _TempNonCon.SecondaryColour;
                else
                    AppBarBg = "#FB8506";
                // Runs last, so a "//elnebex" service URL overrides both choices above.
                if (!string.IsNullOrWhiteSpace(App.WebServiceUrl) && App.WebServiceUrl.Contains("//elnebex"))
                    AppBarBg = "#673BB8";
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <summary>
    /// Member for member the same as Location01ViewModel. Location03ViewModel derives from this
    /// class, so changes here also reach the third screen.
    /// </summary>
    public class Location02ViewModel : INotifyPropertyChanged
    {
        private bool _isOn;
        private string _AppBarBg { get; set; }
        public string AppBarBg
        {
            get { return _AppBarBg; }
            set
            {
                if (_AppBarBg != value)
                {
                    _AppBarBg = value;
                    OnPropertyChanged("AppBarBg");
                }
            }
        }
        public bool IsOn
        {
            get { return _isOn; }
            set
            {
                if (_isOn != value)
                {
                    _isOn = value;
                    OnPropertyChanged("IsOn");
                }
            }
        }

        private string _title { get; set; }
        /// <summary>
        /// Same underscore naming as Location01ViewModel; the notification name has to match the
        /// property name exactly.
        /// </summary>
        public string _Title
        {
            get { return _title; }
            set
            {
                if (_title != value)
                {
                    _title = value;
                    OnPropertyChanged("_Title");
                }
            }
        }
        private string _content { get; set; }
        public string _Content
        {
            get { return _content; }
            set
            {
                if (_content != value)
                {
                    _content = value;
                    OnPropertyChanged("_Content");
                }
            }
        }

        /// <summary>
        /// Sets the same start values and applies the same colour rule as Location01ViewModel.
        /// </summary>
        public Location02ViewModel()
        {
            IsOn = false;
            _Title = "Loading Tiers";
            _Content = "Please Wait...";
            using (LocalDB ctx = new LocalDB())
            {
                var _TempNonCon = ctx.GetAppSettings();
                if (_TempNonCon != null && !string.IsNullOrWhiteSpace(_TempNonCon.AppTitle))
                    AppBarBg = _TempNonCon.SecondaryColour;
                else
                    AppBarBg = "#FB8506";
                // Checked after the settings colour, so a "//elnebex" URL always decides the final
                // colour.
                if (!string.IsNullOrWhiteSpace(App.WebServiceUrl) && App.WebServiceUrl.Contains("//elnebex"))
                    AppBarBg = "#673BB8";
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised synchronously on the thread that ran the setter.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <summary>
    /// The third location screen uses the same fields and colour rules as Location02ViewModel.
    /// </summary>
    public class Location03ViewModel : Location02ViewModel { }
}
