/*
 * Holds the bindable properties that pages bind to. Each one pairs a private auto-property used as
 * storage with a public property whose setter stores the value and then raises PropertyChanged
 * under the public name. No property here is computed from another, so a page must set each one it
 * shows. Derived view models add their own properties in the same pattern and call
 * OnPropertyChanged themselves.
 */
using System.ComponentModel;

namespace QuaveVan.ViewModel
{
    /// <summary>
    /// The bindable state that pages share for their busy indicator, dialog window, activation
    /// panel and recovery popup. Every setter notifies the view, also when the value is unchanged.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Because the public property is named _Content, its storage takes a double underscore and
        /// the notification string is "_Content". A binding path must use that exact name.
        /// </summary>
        private string __Content { get; set; }
        public string _Content { get => __Content; set { __Content = value; OnPropertyChanged("_Content"); } }
        private string _AccessCode { get; set; }
        public string AccessCode { get => _AccessCode; set { _AccessCode = value; OnPropertyChanged("AccessCode"); } }
        /// <summary>
        /// ActivationWelcome, ActivationStepInfo, ActivationStepInfo1, ActivationStepInfo2 and
        /// ActivationStep2 are independent booleans. Nothing here keeps only one of them true, so a
        /// page moving between steps must clear the previous one itself.
        /// </summary>
        private bool _ActivationStep2 { get; set; }
        public bool ActivationStep2 { get => _ActivationStep2; set { _ActivationStep2 = value; OnPropertyChanged("ActivationStep2"); } }
        private bool _ActivationStepInfo { get; set; }
        public bool ActivationStepInfo { get => _ActivationStepInfo; set { _ActivationStepInfo = value; OnPropertyChanged("ActivationStepInfo"); } }
        private bool _ActivationStepInfo1 { get; set; }
        public bool ActivationStepInfo1 { get => _ActivationStepInfo1; set { _ActivationStepInfo1 = value; OnPropertyChanged("ActivationStepInfo1"); } }
        private bool _ActivationStepInfo2 { get; set; }
        public bool ActivationStepInfo2 { get => _ActivationStepInfo2; set { _ActivationStepInfo2 = value; OnPropertyChanged("ActivationStepInfo2"); } }
        private bool _ActivationWelcome { get; set; }
        public bool ActivationWelcome { get => _ActivationWelcome; set { _ActivationWelcome = value; OnPropertyChanged("ActivationWelcome"); } }
        /// <summary>
        /// BorColor and TBox001Color hold colour text as strings, not Color values, so whatever
        /// binds them has to turn the text into a colour.
        /// </summary>
        private string _BorColor { get; set; }
        public string BorColor { get => _BorColor; set { _BorColor = value; OnPropertyChanged("BorColor"); } }
        private bool _Btn1_Visibility { get; set; }
        public bool Btn1_Visibility { get => _Btn1_Visibility; set { _Btn1_Visibility = value; OnPropertyChanged("Btn1_Visibility"); } }
        private bool _Btn2_Visibility { get; set; }
        public bool Btn2_Visibility { get => _Btn2_Visibility; set { _Btn2_Visibility = value; OnPropertyChanged("Btn2_Visibility"); } }
        private bool _Btn3_Visibility { get; set; }
        public bool Btn3_Visibility { get => _Btn3_Visibility; set { _Btn3_Visibility = value; OnPropertyChanged("Btn3_Visibility"); } }
        private string _ButtonTitle { get; set; }
        public string ButtonTitle { get => _ButtonTitle; set { _ButtonTitle = value; OnPropertyChanged("ButtonTitle"); } }
        private string _Description { get; set; }
        public string Description { get => _Description; set { _Description = value; OnPropertyChanged("Description"); } }
        private bool _IsActivationOn { get; set; }
        public bool IsActivationOn { get => _IsActivationOn; set { _IsActivationOn = value; OnPropertyChanged("IsActivationOn"); } }
        /// <summary>
        /// IsBusy and IsBusyFRL are separate flags, and setting one leaves the other unchanged.
        /// </summary>
        private bool _IsBusy { get; set; }
        public bool IsBusy { get => _IsBusy; set { _IsBusy = value; OnPropertyChanged("IsBusy"); } }
        private bool _IsBusyFRL { get; set; }
        public bool IsBusyFRL { get => _IsBusyFRL; set { _IsBusyFRL = value; OnPropertyChanged("IsBusyFRL"); } }
        private bool _IsDownloaderOn { get; set; }
        public bool IsDownloaderOn { get => _IsDownloaderOn; set { _IsDownloaderOn = value; OnPropertyChanged("IsDownloaderOn"); } }
        private bool _IsFreeMode { get; set; }
        public bool IsFreeMode { get => _IsFreeMode; set { _IsFreeMode = value; OnPropertyChanged("IsFreeMode"); } }
        private bool _IsRecoveryModeOn { get; set; }
        public bool IsRecoveryModeOn { get => _IsRecoveryModeOn; set { _IsRecoveryModeOn = value; OnPropertyChanged("IsRecoveryModeOn"); } }
        /// <summary>
        /// Each label has a twin whose name ends in an underscore. Lbl00 and Lbl00_ are separate
        /// values with separate notifications, so setting one leaves the other as it was.
        /// </summary>
        private string _Lbl00 { get; set; }
        public string Lbl00 { get => _Lbl00; set { _Lbl00 = value; OnPropertyChanged("Lbl00"); } }
        private string _Lbl00_ { get; set; }
        public string Lbl00_ { get => _Lbl00_; set { _Lbl00_ = value; OnPropertyChanged("Lbl00_"); } }
        private string _Lbl01 { get; set; }
        public string Lbl01 { get => _Lbl01; set { _Lbl01 = value; OnPropertyChanged("Lbl01"); } }
        private string _Lbl01_ { get; set; }
        public string Lbl01_ { get => _Lbl01_; set { _Lbl01_ = value; OnPropertyChanged("Lbl01_"); } }
        private string _Lbl02 { get; set; }
        public string Lbl02 { get => _Lbl02; set { _Lbl02 = value; OnPropertyChanged("Lbl02"); } }
        private string _Lbl02_ { get; set; }
        public string Lbl02_ { get => _Lbl02_; set { _Lbl02_ = value; OnPropertyChanged("Lbl02_"); } }
        private string _SubTitle { get; set; }
        public string SubTitle { get => _SubTitle; set { _SubTitle = value; OnPropertyChanged("SubTitle"); } }
        private string _TBox001Color { get; set; }
        public string TBox001Color { get => _TBox001Color; set { _TBox001Color = value; OnPropertyChanged("TBox001Color"); } }
        private bool _TBox001Focused { get; set; }
        public bool TBox001Focused { get => _TBox001Focused; set { _TBox001Focused = value; OnPropertyChanged("TBox001Focused"); } }
        private string _Title { get; set; }
        public string Title { get => _Title; set { _Title = value; OnPropertyChanged("Title"); } }

        /// <summary>
        /// PropertyChanged stays null until a view subscribes. A setter run before binding, such as
        /// one called in a constructor, therefore raises nothing and does not throw.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Each setter passes its property name as a literal string. Renaming a property without
        /// updating its string leaves bindings to the new name without updates. Because this method
        /// is virtual, a subclass can override it to react to any change, calling this base so the
        /// view is still told.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Handlers run on whichever thread ran the setter, and each call builds a new event
            // args object.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
