/*
 * Drives a selection page where the user picks a role, region or location before an audit. Lists
 * are read from LocalDB in the constructor, stripped of blank entries and sorted by Content, and
 * the page binds to them and to boolean flags that show or hide an opening dialog, a confirm
 * dialog and the region, role and location lists. Tapping a role or location marks it green, swaps
 * it back into its collection so the row redraws, and writes tier keys and names into the static
 * NavParams, which stay in place when the confirm command gets "Yes" and opens AuditPage. A region
 * tap narrows RoleList by Link, and "No" restores the gray color. Each handler catches exceptions
 * and writes the message to a log through FileHelper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.ComponentModel;

using Xamarin.Forms;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.Helpers;

using QuaveVan.Common;
using QuaveVan.Model;
using QuaveVan.View;

namespace QuaveVan.ViewModel
{
    public class ELNEBEXLocationPageViewModel : INotifyPropertyChanged
    {
        #region Properties
        /// <summary>
        /// Each list is replaced as a whole when loaded or narrowed; single items are refreshed by
        /// removing and reinserting them at the same index.
        /// </summary>
        private ObservableCollection<ELNEBEXAuditLocation> _locationList;
        private ObservableCollection<ELNEBEXAuditLocation> _regionList;
        private ObservableCollection<ELNEBEXAuditLocation> _roleList;
        /// <summary>
        /// Visibility flags for the opening dialog, the confirm dialog and the three lists; the
        /// confirm and region handlers flip them to move the page from step to step.
        /// </summary>
        private bool _isDialogModelOn;
        private bool _isConfirmDialogModelOn;
        private bool _isLocationLViewOn;
        private bool _isRegionLViewOn;
        private bool _isRoleLViewOn;
        /// <summary>
        /// Private auto-properties used as backing stores for the notifying public properties
        /// below; only the public ones raise PropertyChanged.
        /// </summary>
        private string _SelectedContent { get; set; }
        private string _SelectedRole { get; set; }
        private string _SelectedRegion { get; set; }
        private string _TitlePage { get; set; }
        // audit guidance
        private ICommand closeAuditGuidance;
        private bool _IsAuditGuidanceBtnOn { get; set; }
        private bool _IsAuditGuidanceOn { get; set; }
        private string _AuditGuidanceTitle { get; set; }
        private string _AuditGuidanceContent { get; set; }

        /// <summary>
        /// This setter and the ones below raise PropertyChanged only when the value differs. For
        /// collections that is a reference comparison, so assigning a new ObservableCollection
        /// always notifies, while changing items inside the same instance does not.
        /// </summary>
        public ObservableCollection<ELNEBEXAuditLocation> LocationList 
        {
            get { return _locationList; }
            set
            {
                if (_locationList != value)
                {
                    _locationList = value;
                    OnPropertyChanged(nameof(LocationList));
                }
            }
        }
        public ObservableCollection<ELNEBEXAuditLocation> RegionList
        {
            get { return _regionList; }
            set
            {
                if (_regionList != value)
                {
                    _regionList = value;
                    OnPropertyChanged(nameof(RegionList));
                }
            }
        }
        public ObservableCollection<ELNEBEXAuditLocation> RoleList
        {
            get { return _roleList; }
            set
            {
                if (_roleList != value)
                {
                    _roleList = value;
                    OnPropertyChanged(nameof(RoleList));
                }
            }
        }
        // is used for Command
        public Command<string> ReturnBtn_Tapped { get; }
        /// <summary>
        /// Both receive a string CommandParameter from the view; ConfirmBtn_Tapped switches on it
        /// ("Role", "Location", "Yes", "No").
        /// </summary>
        public Command<string> ConfirmBtn_Tapped { get; }
        public Command SelectedLoc { get; }
        public Command SelectedReg { get; }
        public Command SelectedRol { get; }
        // Binding
        public bool IsDialogModelOn
        {
            // Starts true in the constructor and turns false only when "Role" is confirmed;
            // ExecuteReturnBtn_Tapped reads it to choose between going back to LoginPage and
            // building a new ELNEBEXLocationPage.
            get
            {
                return _isDialogModelOn;
            }
            set
            {
                if (_isDialogModelOn != value)
                {
                    _isDialogModelOn = value;
                    OnPropertyChanged(nameof(IsDialogModelOn));
                }
            }
        }
        private string _titleForDialog { get; set; }
        public string TitleForDialog
        {
            get
            {
                return _titleForDialog;
            }
            set
            {
                if (_titleForDialog != value)
                {
                    _titleForDialog = value;
                    OnPropertyChanged(nameof(TitleForDialog));
                }
            }
        }
        /// <summary>
        /// Set true by role and location taps, and set false by the "Role", "Location" and "No"
        /// answers; "Yes" and unknown parameters leave it as it is.
        /// </summary>
        public bool IsConfirmDialogModelOn 
        {
            get 
            {
                return _isConfirmDialogModelOn;
            }
            set 
            {
                if (_isConfirmDialogModelOn != value)
                {
                    _isConfirmDialogModelOn = value;
                    OnPropertyChanged(nameof(IsConfirmDialogModelOn));
                }
            }
        }
        private string _titleForConfirm { get; set; }
        public string TitleForConfirm
        {
            get
            {
                return _titleForConfirm;
            }
            set
            {
                if (_titleForConfirm != value)
                {
                    _titleForConfirm = value;
                    OnPropertyChanged(nameof(TitleForConfirm));
                }
            }
        }
        /// <summary>
        /// Content of the last tapped item, "" when that Content is null, and reset to "" by "No".
        /// </summary>
        public string SelectedContent 
        {
            get 
            {
                return _SelectedContent;
            }
            set
            {
                if (_SelectedContent != value)
                {
                    _SelectedContent = value;
                    OnPropertyChanged(nameof(SelectedContent));
                }
            }
        }
        public string SelectedRegion
        {
            get
            {
                return _SelectedRegion;
            }
            set
            {
                if (_SelectedRegion != value)
                {
                    _SelectedRegion = value;
                    OnPropertyChanged(nameof(SelectedRegion));
                }
            }
        }
        public string SelectedRole
        {
            get
            {
                return _SelectedRole;
            }
            set
            {
                if (_SelectedRole != value)
                {
                    _SelectedRole = value;
                    OnPropertyChanged(nameof(SelectedRole));
                }
            }
        }
        /// <summary>
        /// Changes with each step: "Select Role or Location" after loading and on return, then
        /// "Select Region", "Select Role" or "Select Location".
        /// </summary>
        public string TitlePage
        {
            get
            {
                return _TitlePage;
            }
            set
            {
                if (_TitlePage != value)
                {
                    _TitlePage = value;
                    OnPropertyChanged(nameof(TitlePage));
                }
            }
        }
        public bool IsLocationLViewOn 
        {
            get
            {
                return _isLocationLViewOn;
            }
            set
            {
                if (_isLocationLViewOn != value)
                {
                    _isLocationLViewOn = value;
                    OnPropertyChanged(nameof(IsLocationLViewOn));
                }
            }
        }
        private string _titleForLocationLView { get; set; }
        public string TitleForLocationLView
        {
            get
            {
                return _titleForLocationLView;
            }
            set
            {
                if (_titleForLocationLView != value)
                {
                    _titleForLocationLView = value;
                    OnPropertyChanged(nameof(TitleForLocationLView));
                }
            }
        }
        public bool IsRegionLViewOn 
        {
            get
            {
                return _isRegionLViewOn;
            }
            set
            {
                if (_isRegionLViewOn != value)
                {
                    _isRegionLViewOn = value;
                    OnPropertyChanged(nameof(IsRegionLViewOn));
                }
            }
        }
        private string _titleForRegionLView { get; set; }
        public string TitleForRegionLView
        {
            get
            {
                return _titleForRegionLView;
            }
            set
            {
                if (_titleForRegionLView != value)
                {
                    _titleForRegionLView = value;
                    OnPropertyChanged(nameof(TitleForRegionLView));
                }
            }
        }
        public bool IsRoleLViewOn
        {
            get
            {
                return _isRoleLViewOn;
            }
            set
            {
                if (_isRoleLViewOn != value)
                {
                    _isRoleLViewOn = value;
                    OnPropertyChanged(nameof(IsRoleLViewOn));
                }
            }
        }
        private string _titleForRoleLView { get; set; }
        public string TitleForRoleLView
        {
            get
            {
                return _titleForRoleLView;
            }
            set
            {
                if (_titleForRoleLView != value)
                {
                    _titleForRoleLView = value;
                    OnPropertyChanged(nameof(TitleForRoleLView));
                }
            }
        }
        // global command
        public Command OpenAuditGuidance { get; set; }
        /// <summary>
        /// The setter is private, so only code in this class can assign it, unlike
        /// OpenAuditGuidance whose setter is public.
        /// </summary>
        public ICommand CloseAuditGuidance { get { return closeAuditGuidance; } private set { closeAuditGuidance = value; } }
        /// <summary>
        /// Starts false and nothing in this class sets it true.
        /// </summary>
        public bool IsAuditGuidanceBtnOn
        {
            get
            {
                return _IsAuditGuidanceBtnOn;
            }
            set
            {
                if (_IsAuditGuidanceBtnOn != value)
                {
                    _IsAuditGuidanceBtnOn = value;
                    OnPropertyChanged(nameof(IsAuditGuidanceBtnOn));
                }
            }
        }
        public bool IsAuditGuidanceOn
        {
            get
            {
                return _IsAuditGuidanceOn;
            }
            set
            {
                if (_IsAuditGuidanceOn != value)
                {
                    _IsAuditGuidanceOn = value;
                    OnPropertyChanged(nameof(IsAuditGuidanceOn));
                }
            }
        }
        public string AuditGuidanceTitle
        {
            get
            {
                return _AuditGuidanceTitle;
            }
            set
            {
                if (_AuditGuidanceTitle != value)
                {
                    _AuditGuidanceTitle = value;
                    OnPropertyChanged(nameof(AuditGuidanceTitle));
                }
            }
        }
        public string AuditGuidanceContent
        {
            get
            {
                return _AuditGuidanceContent;
            }
            set
            {
                if (_AuditGuidanceContent != value)
                {
                    _AuditGuidanceContent = value;
                    OnPropertyChanged(nameof(AuditGuidanceContent));
                }
            }
        }
        #endregion
        #region Constructors
        /// <summary>
        /// GetELNEBEXResources runs synchronously here, so by the time the constructor returns the
        /// lists are filled, or left null if the first read failed.
        /// </summary>
        public ELNEBEXLocationPageViewModel()
        {
           ReturnBtn_Tapped = new Command<string>(ExecuteReturnBtn_Tapped);
           ConfirmBtn_Tapped = new Command<string>(ExecuteConfirm_Tapped);
           // These are exposed as Command but built as Command<ELNEBEXAuditLocation>, so the
           // bound parameter must be a ELNEBEXAuditLocation.
           SelectedLoc = new Command<ELNEBEXAuditLocation>((item) => ExecuteLocSelectionCommand(item));
           SelectedReg = new Command<ELNEBEXAuditLocation>((item) => ExecuteRegSelectionCommand(item));
           SelectedRol = new Command<ELNEBEXAuditLocation>((item) => ExecuteRolSelectionCommand(item));

            // The page opens on the "What are you Auditing?" dialog; the confirm dialog and the
            // three list flags keep their false defaults.
            IsDialogModelOn = true;
            TitleForDialog = "What are you Auditing?";
            TitleForConfirm = "Confirm Location";
            TitleForLocationLView = "Select Location";
            TitleForRegionLView = "Select Region";
            TitleForRoleLView = "Select Role";
            GetELNEBEXResources();
            // audit guidance
            OpenAuditGuidance = new Command(OpenAuditGuidance_Tapped);
            CloseAuditGuidance = new Command(CloseAuditGuidance_Tapped);
            IsAuditGuidanceBtnOn = false;
            IsAuditGuidanceOn = false;
            // Guidance text starts empty and nothing in this class fills it.
            AuditGuidanceTitle = "";
            AuditGuidanceContent = "";
        }
        #endregion
        #region Methods
        /// <summary>
        /// Only hides the overlay; the guidance title and content keep their values.
        /// </summary>
        private void CloseAuditGuidance_Tapped(object obj)
        {
            IsAuditGuidanceOn = false;
        }

        private void OpenAuditGuidance_Tapped(object obj)
        {
            IsAuditGuidanceOn = true;
        }

        /// <summary>
        /// Each query drops items whose Content is null, empty or whitespace, then sorts by Content
        /// with the default string comparer, so "Bay 2", "  ", "Area 1" becomes "Area 1", "Bay 2".
        /// TitlePage is set only when all three reads succeed; if one throws, that list and the
        /// ones after it keep their previous values and only the message is logged.
        /// </summary>
        private void GetELNEBEXResources()
        {
            try
            {
                using (LocalDB _l = new LocalDB())
                {
                    LocationList = new ObservableCollection<ELNEBEXAuditLocation>(_l.GetELNEBEXLocationList().Where(p => !string.IsNullOrWhiteSpace(p.Content)).ToList().OrderBy(p => p.Content));
                    RegionList = new ObservableCollection<ELNEBEXAuditLocation>(_l.GetELNEBEXRegionList().Where(p => !string.IsNullOrWhiteSpace(p.Content)).ToList().OrderBy(p => p.Content));
                    RoleList = new ObservableCollection<ELNEBEXAuditLocation>(_l.GetELNEBEXRoleList(0).Where(p => !string.IsNullOrWhiteSpace(p.Content)).ToList().OrderBy(p => p.Content));
                    TitlePage = "Select Role or Location";
                }
            }
            catch (Exception ex)
            {
                using (FileHelper _file = new FileHelper())
                    _file.WriteText(ex.Message, "ELNEBEXLocationPageViewModel/");
            }
        }

        /// <summary>
        /// async void, so this try/catch is the only place its exceptions are handled.
        /// </summary>
        private async void ExecuteReturnBtn_Tapped(object sender)
        {
            try
            {
                TitlePage = "Select Role or Location";
                DialogHelper.ShowLoading("Loading...");
                // Yields for 60 ms so the loading indicator can be drawn before the next page is
                // built and set as MainPage.
                await Task.Delay(60);
                // Before "Role" is confirmed the user goes back to LoginPage; afterwards a new
                // ELNEBEXLocationPage replaces the current MainPage.
                if (IsDialogModelOn)
                {
                    Application.Current.MainPage = new LoginPage();
                }
                else
                {
                    Application.Current.MainPage = new ELNEBEXLocationPage();
                }
            }
            catch (Exception ex)
            {
                // The loading indicator is hidden here only on failure.
                DialogHelper.HideLoading();
                using (FileHelper _file = new FileHelper())
                    _file.WriteText(ex.Message, "iDynamic Audit/ExecuteReturnBtn_Tapped()");
            }
        }

        /// <summary>
        /// Handles a role tap: fills the confirm dialog, recolors the row and records the tier
        /// choice in NavParams at once, before the user confirms; "No" later restores only the
        /// color.
        /// </summary>
        private void ExecuteRolSelectionCommand(ELNEBEXAuditLocation _Rol)
        {
            try
            {
                using (LocalDB _l = new LocalDB())
                {
                    SelectedContent = _Rol.Content ?? "";
                    TitleForConfirm = "Confirm Region Role";
                    TitlePage = "Select Region";
                    IsConfirmDialogModelOn = true;

                    _Rol.BgColor = "#008000";
                    // The row is found by Content, not by reference, so the first item with equal
                    // Content is the one replaced by _Rol. If none matches, IndexOf gets null and
                    // returns -1, Insert(-1) throws ArgumentOutOfRangeException, and the catch
                    // logs it before NavParams are touched.
                    int index = RoleList.IndexOf(RoleList.Where(p => p.Content == _Rol.Content).FirstOrDefault());
                    RoleList.Remove(RoleList.Where(p => p.Content == _Rol.Content).FirstOrDefault());
                    // Remove followed by Insert at the same index raises collection-change events,
                    // so the bound list redraws the row with its new BgColor even if the item
                    // raises no change of its own.
                    RoleList.Insert(index, _Rol);

                    // Level 1 stores the item's key and trimmed name as tier 1. Level 2 stores
                    // them as tier 2, then reads the tier 2 record through GetTier02ByID, taking
                    // NLINK as the tier 1 key and FIELD02 as the tier 1 name, with one lookup per
                    // field. Any other level sets no tier keys but still writes LocationLevel
                    // below.
                    switch (_Rol.SaveTierLevel)
                    {
                        case 1:
                            // After level 1 or 2, exactly one of Ltier01On and Ltier02On is true,
                            // naming the tier that was chosen.
                            NavParams.Ltier01 = _Rol.SaveTierNpk;
                            NavParams.T1_FIELD02 = _Rol.Content.TrimEnd();
                            NavParams.Ltier01On = true;
                            NavParams.Ltier02On = false;
                            break;
                        case 2:
                            NavParams.Ltier02 = _Rol.SaveTierNpk;
                            NavParams.Ltier01On = false;
                            NavParams.Ltier02On = true;
                            NavParams.T2_FIELD02 = _Rol.Content.TrimEnd();
                            NavParams.Ltier01 = _l.GetTier02ByID(_Rol.SaveTierNpk).NLINK;
                            NavParams.T1_FIELD02 = _l.GetTier02ByID(_Rol.SaveTierNpk).FIELD02;
                            break;
                    }
                    NavParams.LocationLevel = _Rol.SaveTierLevel;
                    // Tier 3 is switched off whatever the level.
                    NavParams.Ltier03On = false;
                }
            }
            catch (Exception ex)
            {
                using (FileHelper _file = new FileHelper())
                    _file.WriteText(ex.Message, "iSafety Audit/ExecuteRolSelectionCommand()");
            }
        }

        /// <summary>
        /// Same steps as the role handler, including the Content lookup and the NavParams writes,
        /// but the confirm title and page title stay unchanged.
        /// </summary>
        private void ExecuteLocSelectionCommand(ELNEBEXAuditLocation _Loca)
        {
            try
            {
                using (LocalDB _l = new LocalDB())
                {
                    SelectedContent = _Loca.Content ?? "";
                    IsConfirmDialogModelOn = true;

                    _Loca.BgColor = "#008000";
                    int index = LocationList.IndexOf(LocationList.Where(p => p.Content == _Loca.Content).FirstOrDefault());
                    LocationList.Remove(LocationList.Where(p => p.Content == _Loca.Content).FirstOrDefault());
                    LocationList.Insert(index, _Loca);
                    switch (_Loca.SaveTierLevel)
                    {
                        case 1:
                            NavParams.Ltier01 = _Loca.SaveTierNpk;
                            NavParams.Ltier01On = true;
                            NavParams.Ltier02On = false;
                            NavParams.T1_FIELD02 = _Loca.Content.TrimEnd();
                            break;
                        case 2:
                            NavParams.Ltier02 = _Loca.SaveTierNpk;
                            NavParams.T2_FIELD02 = _Loca.Content.TrimEnd();
                            NavParams.Ltier01On = false;
                            NavParams.Ltier02On = true;
                            NavParams.Ltier01 = _l.GetTier02ByID(_Loca.SaveTierNpk).NLINK;
                            NavParams.T1_FIELD02 = _l.GetTier02ByID(_Loca.SaveTierNpk).FIELD02;
                            break;
                    }
                    NavParams.LocationLevel = _Loca.SaveTierLevel;
                    NavParams.Ltier03On = false;
                }
            }
            catch (Exception ex)
            {
                using (FileHelper _file = new FileHelper())
                    _file.WriteText(ex.Message, "iSafety Audit/ExecuteLocSelectionCommand()");
            }
        }

        /// <summary>
        /// A region tap goes straight from the region list to the role list, with no confirm dialog
        /// and no NavParams writes.
        /// </summary>
        private void ExecuteRegSelectionCommand(ELNEBEXAuditLocation _Reg)
        {
            try
            {
                using (LocalDB _l = new LocalDB())
                {
                    SelectedContent = _Reg.Content ?? "";
                    TitleForConfirm = "Confirm Region Role";
                    TitlePage = "Select Role";
                    IsRegionLViewOn = false;
                    IsRoleLViewOn = true;
                    // Keeps only roles whose Link equals the region's Id, in their current order.
                    // The source is the current RoleList, not a new database read.
                    RoleList = new ObservableCollection<ELNEBEXAuditLocation>(RoleList.Where(p => p.Link == _Reg.Id).ToList());
                }
            }
            catch (Exception ex)
            {
                using (FileHelper _file = new FileHelper())
                    _file.WriteText(ex.Message, "iSafety Audit ELNEBEX/ExecuteRegSelectionCommand()");
            }
        }

        /// <summary>
        /// async void and switching on the button's string parameter; the try/catch here is the
        /// only handler for its exceptions.
        /// </summary>
        private async void ExecuteConfirm_Tapped(string sender)
        {
            try
            {
                using (LocalDB _l = new LocalDB())
                {
                    switch (sender)
                    {
                        // Leaves the opening dialog for the region list; with IsDialogModelOn now
                        // false, Return rebuilds this page instead of going to LoginPage.
                        case "Role":
                            IsDialogModelOn = false;
                            IsConfirmDialogModelOn = false;
                            IsLocationLViewOn = false;
                            IsRegionLViewOn = true;
                            TitlePage = "Select Region";
                            break;
                        case "Location":
                            // Uses the MessagingCenter overload taking sender, message and
                            // argument: the sender is the MessageModel and the argument is the
                            // string "Role_Tapped", so subscribers must register for MessageModel
                            // with a string argument under "MessageForELNEBEXLocation". Title,
                            // SubTitle and Count travel unchanged in the model.
                            MessagingCenter.Send(new MessageModel() { Title = "Location", SubTitle = "#FF0000", Count = 3000 }, "MessageForELNEBEXLocation", "Role_Tapped");
                            IsConfirmDialogModelOn = false;
                            TitlePage = "Select Location";
                            break;
                        // Opens AuditPage with whatever NavParams the last role or location tap
                        // wrote; the 60 ms delay serves the same purpose as in
                        // ExecuteReturnBtn_Tapped.
                        case "Yes":
                            {
                                DialogHelper.ShowLoading("Loading...");
                                await Task.Delay(60);
                                Application.Current.MainPage = new AuditPage();
                            }
                            break;
                        // Only the last green item in each list is turned gray and reinserted to
                        // redraw; NavParams keep the values the tap wrote.
                        case "No":
                            {
                                // 2023-07-27 : refresh color
                                ELNEBEXAuditLocation _loca = LocationList.Where(p => p.BgColor == "#008000").LastOrDefault();
                                if (_loca != null)
                                {
                                    _loca.BgColor = "#C0C0C0";
                                    int index = LocationList.IndexOf(_loca);
                                    LocationList.Remove(_loca);
                                    LocationList.Insert(index, _loca);
                                }
                                ELNEBEXAuditLocation _rol = RoleList.Where(p => p.BgColor == "#008000").LastOrDefault();
                                if (_rol != null)
                                {
                                    _rol.BgColor = "#C0C0C0";
                                    int index = RoleList.IndexOf(_rol);
                                    RoleList.Remove(_rol);
                                    RoleList.Insert(index, _rol);
                                }
                                SelectedContent = "";
                                IsConfirmDialogModelOn = false;
                            }
                            break;
                        // Any other parameter leaves all state as it was.
                        default:
                            return;
                    }
                }
            }
            catch (Exception ex)
            {
                using (FileHelper _file = new FileHelper())
                    _file.WriteText(ex.Message, "iDynamic Audit for ELNEBEX/ExecuteConfirm_Tapped");
            }
        }
        #endregion
        #region Events
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The null-conditional invoke makes raising a no-op when nothing is subscribed.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
