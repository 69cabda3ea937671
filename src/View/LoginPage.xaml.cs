/*
 * Builds the login screen in code behind the XAML. After the markup loads, the constructor creates
 * the view models and binds the page to LoginPageViewModel. It binds the popup, progress and
 * activation overlays to a separate BaseViewModel and loads embedded images. It then resizes many
 * elements for phone or tablet according to App.DeviceType. Many of those tweaks reach controls by
 * their position in the XAML tree instead of by name, so the markup and these indexes must change
 * together. Two MessagingCenter subscriptions let other code drive the progress overlay and the
 * notification display. The constructor ends with connection, activation, service address and
 * upload checks, refills a remembered user's credentials, and calls Reception.
 */
using QuaveVan.Common;
using QuaveVan.Model;
using QuaveVan.ViewModel;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using Xamarin.Forms.Xaml;
//using static QuaveVan.Common.UploadHelper;
using AuditConfig = QuaveVan.Model.AuditConfig;
using Connectivity = Xamarin.Essentials.Connectivity;
using LUser = QuaveVan.Model.LUser;

namespace QuaveVan.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// The steps here depend on their order. Named controls exist only after
        /// InitializeComponent. BaseVm must exist before the overlays are bound to it. The stored
        /// user is read early but written into the form only near the end. Each constructed page
        /// also subscribes to one static connectivity event and two MessagingCenter messages.
        /// </summary>
        public LoginPage()
        {
            // RuntimeRowHeight is given a value before InitializeComponent, so it is already set
            // while the XAML loads. Both device branches below assign it again: Auto on phones and
            // Star on tablets.
            RuntimeRowHeight = new RowDefinition() { Height = GridLength.Auto };
            // Creates every x:Name element used below. Any access to EntryFor_Username,
            // GFor_ActivationContainer and the rest must come after this call, or the field is
            // still null.
            InitializeComponent();


            // Set Local DB

            LocalDB LDb = new LocalDB();

            // Set Models and Vms

            BaseVm = new BaseViewModel();

            // A fresh, empty LUser kept in a field. The stored session is read separately into
            // luser further down, and only luser feeds the remember-me fields.
            UserObjForRemember = new LUser();

            // The page-level view model. It supplies the hex colour behind the path brush that is
            // set up after the device branches.
            PageVm = new LoginPageViewModel();

            // Set on the page itself, so every child without its own context inherits PageVm. The
            // overlays assigned below replace it with BaseVm.
            this.BindingContext = PageVm;


            // Set Entry Keyboard

            EntryFor_Username.Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence);

            // The static Essentials event keeps a reference to this page and calls
            // Connectivity_ConnectivityChanged on each network change until the handler is
            // removed.
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;

            // The username entry gets sentence capitalisation, while the password entry gets an
            // empty flag set. No automatic capitalisation is therefore applied to what the user
            // types as a password.
            EntryFor_Password.Keyboard = Keyboard.Create(KeyboardFlags.None);

            // Set SystemVersion AND NavigationPageHasNavigationBar

            LblFor_AntAds.Text = "v" + App.VersionNumber_OnClient;

            // Hides the navigation bar when this page sits inside a NavigationPage. The page's own
            // GFor_AppBar and the path shapes fill the top area instead.
            NavigationPage.SetHasNavigationBar(this, false);

            // Set Built In BingingContext

            FrmFor_RecoveryModeContainer.BindingContext = BaseVm;

            // Runs the page's size handler directly with the app-wide width and height, so
            // size-dependent layout is applied before the platform allocates real size. It runs
            // before the device branch below, so the sizes that branch sets are not yet in place
            // during this call.
            this.OnSizeAllocated(App.CurrentWidth, App.CurrentHight);

            // From here, each overlay gets BaseVm as its context instead of the inherited PageVm.
            // The Mes001 handler writes IsDownloaderOn, Title and Lbl01 on this same BaseVm
            // instance, so these elements are where bindings can reflect those writes.
            GFor_ProgressPopupBg.BindingContext = BaseVm;

            GFor_ProgressPopup.BindingContext = BaseVm;

            GFor_DialogWindowBg.BindingContext = BaseVm;

            FrmFor_Activation.BindingContext = BaseVm;

            GFor_DialogWindow.BindingContext = BaseVm;

            FrmFor_PrivacyPolicy.BindingContext = BaseVm;

            GFor_ExpanderButton001.BindingContext = BaseVm;

            GFor_ExpanderButton002.BindingContext = BaseVm;

            GFor_ActivationProcess.BindingContext = BaseVm;

            // Read User Session

            luser = LDb.GetUser();

            // Load Images

            ImgFor_Settings.Source = ImageSource.FromStream(() => GetType().GetTypeInfo().Assembly.GetManifestResourceStream("QuaveVan.Asset.BackArrow.png"));

            // The FromStream lambda runs only when the image actually loads, not here.
            // GetManifestResourceStream returns null when the name does not match an embedded
            // resource's logical name exactly, prefix and case included, and the image then stays
            // empty.
            ImgFor_Upload.Source = ImageSource.FromStream(() => GetType().GetTypeInfo().Assembly.GetManifestResourceStream("QuaveVan.Asset.UploadBtn.png"));

            ImgFor_MenuToLogin.Source = ImageSource.FromStream(() => GetType().GetTypeInfo().Assembly.GetManifestResourceStream("QuaveVan.Asset.SideToLogin.png"));

            // This is the one image whose resource name comes from App.OfflineBG instead of a
            // literal. The property is read when the stream is opened, not when the source is
            // assigned.
            ImgFor_Ofline.Source = ImageSource.FromStream(() => GetType().GetTypeInfo().Assembly.GetManifestResourceStream(App.OfflineBG));

            BtnFor_ActivationBack.Source = ImageSource.FromStream(() => GetType().GetTypeInfo().Assembly.GetManifestResourceStream("QuaveVan.Asset.ImgFor_SectionBackBtn.png"));

            ImgFor_LogoInAccessMode.Source = ImageSource.FromStream(() => GetType().GetTypeInfo().Assembly.GetManifestResourceStream("QuaveVan.Asset.Logo.png"));

            ImgFor_AntTopLogo.Source = ImageSource.FromStream(() => GetType().GetTypeInfo().Assembly.GetManifestResourceStream("QuaveVan.Asset.smartaa_TopLogo.png"));

            ImgFor_AntBottomLogo.Source = ImageSource.FromStream(() => GetType().GetTypeInfo().Assembly.GetManifestResourceStream("QuaveVan.Asset.LogoForANTAds.png"));

            // Last of the embedded images. Every name above must match the assembly's embedded
            // resource names.
            ImgFor_FingerLogin.Source = ImageSource.FromStream(() => GetType().GetTypeInfo().Assembly.GetManifestResourceStream("QuaveVan.Asset.ImgFor_FingerprintButton.png"));


            // Tablet - Arrange Screen by hight

            if (App.DeviceType) // phone
            {
                #region LoginPage Phone

                #region Image Constraint

                // A true App.DeviceType takes this phone branch, and the else branch covers
                // tablets. Each branch sets its own values for many of the same controls; the
                // phone logo here is 340 by 90, the tablet logo 520 by 120.
                ImgFor_AntTopLogo.WidthRequest = 340;

                ImgFor_AntTopLogo.HeightRequest = 90;

                // This is the first phone title size. It is replaced later in this same branch,
                // and the margin set just below is assigned again there with identical values.
                LblFor_AppTitle.FontSize = 24;

                LblFor_AppTitle.Margin = new Thickness(10, -15, 10, 10);

                // The phone bottom logo is 150 by 50 with no bottom margin. The tablet branch uses
                // 190 by 90.
                ImgFor_AntBottomLogo.HeightRequest = 50;

                ImgFor_AntBottomLogo.WidthRequest = 150;

                ImgFor_AntBottomLogo.Margin = new Thickness(5, 5, 5, 0);

                #endregion

                #region Layout

                // Only one of the two decorative path shapes is visible. The tablet branch flips
                // both flags, and both shapes still get the same brush after the branches.
                PFor_Mobile.IsVisible = true;

                PFor_Tablet.IsVisible = false;

                #endregion

                #region Form Input Area

                // Form Wrapper

                GFor_FormsWrapper.WidthRequest = 277;

                (ImgFor_Login.Children[0] as Ellipse).HeightRequest = 50;

                (ImgFor_Login.Children[0] as Ellipse).WidthRequest = 50;

                // On phones, the entry font and height depend on the platform: 16 and 32 on iOS,
                // 14 and 35 on Android. Any other platform keeps the values from the XAML.
                switch (Device.RuntimePlatform)
                {
                    case Device.iOS:
                        EntryFor_Password.FontSize = 16;
                        EntryFor_Username.FontSize = 16;
                        EntryFor_Username.HeightRequest = 32;
                        EntryFor_Password.HeightRequest = 32;
                        break;
                    case Device.Android:
                        EntryFor_Password.FontSize = 14;
                        EntryFor_Username.FontSize = 14;
                        EntryFor_Username.HeightRequest = 35;
                        EntryFor_Password.HeightRequest = 35;
                        break;
                    default:
                        break;
                }

                // Negative top margins pull each label and entry up into the space above it, which
                // tightens the phone form. The tablet branch uses zero or positive margins
                // instead.
                LblFor_YourName.Margin = new Thickness(0, -15, 0, 0);

                EntryFor_Username.Margin = new Thickness(0, -20, 0, 0);

                EntryFor_Username.VerticalOptions = LayoutOptions.StartAndExpand;

                LblFor_Password.Margin = new Thickness(0, -15, 0, 0);

                EntryFor_Password.Margin = new Thickness(0, -20, 0, 0);

                EntryFor_Password.VerticalOptions = LayoutOptions.StartAndExpand;

                // -18 lifts the remember-me row toward the password entry. The tablet branch
                // pushes it down by 20.
                SpnlFor_RememberMe.Margin = new Thickness(0, -18, 0, 0);

                // The version label shows "v" plus App.VersionNumber_OnClient, as set above. It is
                // 12 points on phones, and the tablet branch leaves its XAML size.
                LblFor_AntAds.FontSize = 12;

                #endregion

                #region Bar And Border Radius

                (GFor_MenuAppBar.Parent as Frame).CornerRadius = 23;

                (GFor_AppBar.Parent as Frame).CornerRadius = 23;
                (GFor_AppBar.Parent as Frame).Margin = new Thickness(5);

                // The app bar and the menu bar are both 45 tall on phones, and their button images
                // are 80 wide. The upload image's -8 right margin lets it extend past the bar's
                // right edge.
                GFor_AppBar.HeightRequest = 45;
                ImgFor_Settings.WidthRequest = 80;

                GFor_MenuAppBar.HeightRequest = 45;
                ImgFor_MenuToLogin.WidthRequest = 80;

                ImgFor_Upload.WidthRequest = 80;
                ImgFor_Upload.Margin = new Thickness(0, 0, -8, 0);

                #endregion

                #region System Info

                // Sys Info

                FrmFor_SysInfoContainer.Margin = new Thickness(5);

                // Assigns the same Auto value given before InitializeComponent, so the row sizes
                // to its content. The tablet branch uses Star, which makes the row take the
                // remaining space.
                RuntimeRowHeight = new RowDefinition() { Height = GridLength.Auto };

                #endregion

                #region ProgressPopup

                // The phone progress popup is 470 by 190. The tablet branch makes it 482 by 245
                // and sets a larger top margin on the progress label.
                GFor_ProgressPopup.HeightRequest = 190;

                GFor_ProgressPopup.WidthRequest = 470;

                LblFor_ProgressPopupTitle.Margin = new Thickness(0, 5, 0, 0);

                TBlFor_ProgressPopupContent001.Margin = new Thickness(10, 0, 10, 20);

                LblFor_Progress.Margin = new Thickness(5, 10, 5, 0);

                #endregion

                #region Recovery Mode Container

                // The recovery container's height is fixed at 410 only on phones. Tablets keep the
                // height from the XAML.
                GFor_RecoveryModeContainer.HeightRequest = 410;

                // Overrides the 24 set at the start of this branch. On phones the title therefore
                // ends up at App.LabelfontSize, not 24.
                LblFor_AppTitle.FontSize = App.LabelfontSize;

                LblFor_AppTitle.Margin = new Thickness(10, -15, 10, 10);

                // The phone notification frame is fixed at 280 by 65. The tablet branch sets only
                // its width, to 600.
                FrameFor_Notify.HeightRequest = 65;

                FrameFor_Notify.WidthRequest = 280;

                GFor_ExceptionPopup.Margin = new Thickness(10, 0, 10, 0);

                #endregion

                #region DialogWindow

                (GFor_DisplayNamePopUp.Content as Grid).HeightRequest = 180;

                (GFor_DisplayNamePopUp.Content as Grid).WidthRequest = 470;

                // The display-name text box is 38 tall on phones and 45 on tablets. The triangle
                // is 25 by 25 here and 50 by 50 on tablets.
                TbxFor_DisplayNamePopUp.HeightRequest = 38;

                BorderFor_Triangle.HeightRequest = 25;

                BorderFor_Triangle.WidthRequest = 25;

                #endregion

                #region Activation Process

                // The activation title bar and its background are both 45 tall on phones. On
                // tablets the bar is 95 tall over a 65 tall background.
                GFor_ActivationTBar.HeightRequest = 45;

                GFor_ActivationTBarBg.HeightRequest = 45;

                ImgFor_LogoInAccessMode.WidthRequest = 340;

                ImgFor_LogoInAccessMode.HeightRequest = 116;

                // The access-mode logo is 340 by 116 on phones. The tablet branch uses 370 by 150.
                ImgFor_LogoInAccessMode.Margin = new Thickness(0, 9, 0, 5);

                // A -10 bottom margin lets the triangle overlap the element below it. The
                // statements that follow reach rows by position:
                // GFor_ActivationContainer.Children[1] to [5], the controls inside each row, and a
                // keypad grid at Children[5].Children[9]. In that grid, Children[0] holds eight
                // frames, Children[1] to [18] are key frames, and [19] is a label. Each `as` cast
                // yields null when the element at an index has another type, so reordering the
                // XAML children breaks these lines. The Resources[...] styles are looked up in
                // this page's resource dictionary.
                BorderFor_Triangle.Margin = new Thickness(0, 0, 0, -10);

                // 01
                ((GFor_ActivationContainer.Children[1] as Grid).Children[0] // Lbl
                    as Label).FontSize = 22;

                ((GFor_ActivationContainer.Children[1] as Grid).Children[1] // Lbl
                    as Label).FontSize = 20;

                // 02
                ((GFor_ActivationContainer.Children[2] as Grid).Children[0] // Lbl
                    as Label).FontSize = 16;

                // Send
                ((GFor_ActivationContainer.Children[2] as Grid).Children[1] // Lbl
                    as Label).FontSize = 13;

                // 03

                ((GFor_ActivationContainer.Children[3] as Grid).Children[0] // Lbl
                    as Label).FontSize = App.LabelMicrofontSize;

                (GFor_ActivationContainer.Children[3] as Grid).Children[1] // Entry
                    .HeightRequest = 30;

                (GFor_ActivationContainer.Children[3] as Grid).Children[2] // Entry
                    .HeightRequest = 30;

                (GFor_ActivationContainer.Children[3] as Grid).Children[3] // Lbl
                    .Margin = new Thickness(2, 1, 2, 1);

                ((GFor_ActivationContainer.Children[3] as Grid).Children[3] // Lbl
                    as Label).FontSize = App.LabelfontSize;

                ((GFor_ActivationContainer.Children[3] as Grid).Children[3] // Lbl
                    as Label).FontSize = App.LabelfontSize - 4;

                (GFor_ActivationContainer.Children[3] as Grid).Children[4] // Frame
                    .Margin = new Thickness(20, -10, 20, 0);

                (((GFor_ActivationContainer.Children[3] as Grid).Children[4] as Frame).Content // Stack
                    as StackLayout).Padding = new Thickness(-6);

                ((((GFor_ActivationContainer.Children[3] as Grid).Children[4] as Frame).Content // Stack / Lbl
                     as StackLayout).Children[0] as Label).Margin = new Thickness(0);

                ((((GFor_ActivationContainer.Children[3] as Grid).Children[4] as Frame).Content // Stack / Lbl
                     as StackLayout).Children[0] as Label).FontSize = 8;

                (GFor_ActivationContainer.Children[3] as Grid).Children[5] // Image
                    .HeightRequest = 33;

                (GFor_ActivationContainer.Children[3] as Grid).Children[5] // Image
                    .Margin = new Thickness(0, 0, 0, 10);

                (GFor_ActivationContainer.Children[4] as Grid).Children[1] // Grid
                    .HeightRequest = 33;

                (GFor_ActivationContainer.Children[4] as Grid).Children[1] // Grid
                    .Margin = new Thickness(5, 1, 5, 20);

                ((GFor_ActivationContainer.Children[4] as Grid).Children[1] as Grid).Children[0] // image
                    .HeightRequest = 33;

                // Grid Consents
                (GFor_ActivationContainer.Children[5] as Grid) // Grid
                    .Margin = new Thickness(5, 5, 5, 5);

                (GFor_ActivationContainer.Children[5] as Grid).Children[0] // Lbl
                    .Margin = new Thickness(5, -18, 5, 0);

                (GFor_ActivationContainer.Children[5] as Grid).Children[1] // Entry-1
                    .Margin = new Thickness(0);

                (GFor_ActivationContainer.Children[5] as Grid).Children[2] // Entry-2
                    .Margin = new Thickness(0);

                (GFor_ActivationContainer.Children[5] as Grid).Children[3] // Entry-3
                    .Margin = new Thickness(0);

                (GFor_ActivationContainer.Children[5] as Grid).Children[4] // Entry-4
                    .Margin = new Thickness(0);

                (GFor_ActivationContainer.Children[5] as Grid).Children[5] // Entry-5
                    .Margin = new Thickness(0);

                (GFor_ActivationContainer.Children[5] as Grid).Children[6] 
                    .Margin = new Thickness(0);

                (GFor_ActivationContainer.Children[5] as Grid).Children[7] // Entry-7
                    .Margin = new Thickness(0);

                (GFor_ActivationContainer.Children[5] as Grid).Children[8] // Entry-8
                    .Margin = new Thickness(0);

                ((GFor_ActivationContainer.Children[5] as Grid).Children[1] // Entry-1
                    as Entry).FontSize = App.LabelfontSize;

                ((GFor_ActivationContainer.Children[5] as Grid).Children[2] // Entry-2
                    as Entry).FontSize = App.LabelfontSize;

                ((GFor_ActivationContainer.Children[5] as Grid).Children[3] // Entry-3
                    as Entry).FontSize = App.LabelfontSize;

                ((GFor_ActivationContainer.Children[5] as Grid).Children[4] // Entry-4
                    as Entry).FontSize = App.LabelfontSize;

                ((GFor_ActivationContainer.Children[5] as Grid).Children[5] // Entry-5
                    as Entry).FontSize = App.LabelfontSize;

                ((GFor_ActivationContainer.Children[5] as Grid).Children[6]
                    as Entry).FontSize = App.LabelfontSize;

                ((GFor_ActivationContainer.Children[5] as Grid).Children[7] // Entry-7
                    as Entry).FontSize = App.LabelfontSize;

                ((GFor_ActivationContainer.Children[5] as Grid).Children[8] // Entry-8
                    as Entry).FontSize = App.LabelfontSize;

                (((GFor_ActivationContainer.Children[5] as Grid).Children[9] as Grid) // Grid
                    .Children[0] as Grid) // Grid
                    .Margin = new Thickness(5, 0, 5, 5);

                // 01

                ((((GFor_ActivationContainer.Children[5] as Grid).Children[9] as Grid) // Grid
                    .Children[0] as Grid) // Grid
                    .Children[1] as Frame) // Frm
                    .Style = Resources["StyleFor_TBoxFrmFor_KeyBoardMobile"] as Style;

                ((((GFor_ActivationContainer.Children[5] as Grid).Children[9] as Grid) // Grid
                    .Children[0] as Grid) // Grid
                    .Children[1] as Frame) // Frm
                    .Content // Lbl
                    .HeightRequest = 40;


                // 02

                ((((GFor_ActivationContainer.Children[5] as Grid).Children[9] as Grid) // Grid
                    .Children[0] as Grid) // Grid
                    .Children[2] as Frame) // Frm
                    .Style = Resources["StyleFor_TBoxFrmFor_KeyBoardMobile"] as Style;

                ((((GFor_ActivationContainer.Children[5] as Grid).Children[9] as Grid) // Grid
                    .Children[0] as Grid) // Grid
                    .Children[2] as Frame) // Frm
                    .Content // Lbl
                    .HeightRequest = 40;


                // 03

                ((((GFor_ActivationContainer.Children[5] as Grid).Children[9] as Grid) // Grid
                    .Children[0] as Grid) // Grid
                    .Children[3] as Frame) // Frm
                    .Style = Resources["StyleFor_TBoxFrmFor_KeyBoardMobile"] as Style;

                ((((GFor_ActivationContainer.Children[5] as Grid).Children[9] as Grid) // Grid
                    .Children[0] as Grid) // Grid
                    .Children[3] as Frame) // Frm
                    .Content // Lbl
                    .HeightRequest = 40;


                // 04

                ((((GFor_ActivationContainer.Children[5] as Grid).Children[9] as Grid) // Grid
                    .Children[0] as Grid) // Grid
                    .Children[4] as Frame) // Frm
                    .Style = Resources["StyleFor_TBoxFrmFor_KeyBoardMobile"] as Style;

                ((((GFor_ActivationContainer.Children[5] as Grid).Children[9] as Grid) // Grid
                    .Children[0] as Grid) // Grid
                    .Children[4] as Frame) // Frm
                    .Content // Lbl
                    .HeightRequest = 40;

                // 05

                ((((GFor_ActivationContainer.Children[5] as Grid).Children[9] as Grid) // Grid
                    .Children[0] as Grid) // Grid
                    .Children[5] as Frame) // Frm
                    .Style = Resources["StyleFor_TBoxFrmFor_KeyBoardMobile"] as Style;

                ((((GFor_ActivationContainer.Children[5] as Grid).Children[9] as Grid) // Grid
                    .Children[0] as Grid) // Grid
                    .Children[5] as Frame) // Frm
                    .Content // Lbl
                    .HeightRequest = 40;

                // 06

                ((((GFor_ActivationContainer.Children[5] as Grid).Children[9] as Grid) // Grid
                    .Children[0] as Grid) // Grid
                    .Children[6] as Frame) // Frm
                    .Style = Resources["StyleFor_TBoxFrmFor_KeyBoardMobile"] as Style;

                ((((GFor_ActivationContainer.Children[5] as Grid).Children[9] as Grid) // Grid
                    .Children[0] as Grid) // Grid
                    .Children[6] as Frame) // Frm
                    .Content // Lbl
                    .HeightRequest = 40;

                // 07

                ((((GFor_ActivationContainer.Children[5] as Grid).Children[9] as Grid) // Grid
                    .Children[0] as Grid) // Grid
                    .Children[7] as Frame) // Frm
                    .Style = Resources["StyleFor_TBoxFrmFor_KeyBoardMobile"] as Style;

                ((((GFor_ActivationContainer.Children[5] as Grid).Children[9] as Grid) // Grid
                    .Children[0] as Grid) // Grid
                    .Children[7] as Frame) // Frm
                    .Content // Lbl
                    .HeightRequest = 40;


                // 08

                ((((GFor_ActivationContainer.Children[5] as Grid).Children[9] as Grid) // Grid
                    .Children[0] as Grid) // Grid
                    .Children[8] as Frame) // Frm
                    .Style = Resources["StyleFor_TBoxFrmFor_KeyBoardMobile"] as Style;

                ((((GFor_ActivationContainer.Children[5] as Grid).Children[9] as Grid) // Grid
                    .Children[0] as Grid) // Grid
                    .Children[8] as Frame) // Frm
                    .Content // Lbl
                    .HeightRequest = 40;


                // Keys

                (((GFor_ActivationContainer.Children[5] as Grid).Children[9] as Grid) // Grid
                    .Children[1] as Frame) // Frm
                    .Style = Resources["StyleFor_FrmFor_KeyBoardMobile"] as Style;

                (((GFor_ActivationContainer.Children[5] as Grid).Children[9] as Grid) // Grid
                    .Children[2] as Frame) // Frm
                    .Style = Resources["StyleFor_FrmFor_KeyBoardMobile"] as Style;

                (((GFor_ActivationContainer.Children[5] as Grid).Children[9] as Grid) // Grid
                    .Children[3] as Frame) // Frm
                    .Style = Resources["StyleFor_FrmFor_KeyBoardMobile"] as Style;

                (((GFor_ActivationContainer.Children[5] as Grid).Children[9] as Grid) // Grid
                    .Children[4] as Frame) // Frm
                    .Style = Resources["StyleFor_FrmFor_KeyBoardMobile"] as Style;

                (((GFor_ActivationContainer.Children[5] as Grid).Children[9] as Grid) // Grid
                    .Children[5] as Frame) // Frm
                    .Style = Resources["StyleFor_FrmFor_KeyBoardMobile"] as Style;

                (((GFor_ActivationContainer.Children[5] as Grid).Children[9] as Grid) // Grid
                    .Children[6] as Frame) // Frm
                    .Style = Resources["StyleFor_FrmFor_KeyBoardMobile"] as Style;

                (((GFor_ActivationContainer.Children[5] as Grid).Children[9] as Grid) // Grid
                    .Children[7] as Frame) // Frm
                    .Style = Resources["StyleFor_FrmFor_KeyBoardMobile"] as Style;

                (((GFor_ActivationContainer.Children[5] as Grid).Children[9] as Grid) // Grid
                    .Children[8] as Frame) // Frm
                    .Style = Resources["StyleFor_FrmFor_KeyBoardMobile"] as Style;

                (((GFor_ActivationContainer.Children[5] as Grid).Children[9] as Grid) // Grid
                    .Children[9] as Frame) // Frm
                    .Style = Resources["StyleFor_FrmFor_KeyBoardMobile"] as Style;

                (((GFor_ActivationContainer.Children[5] as Grid).Children[9] as Grid) // Grid
                    .Children[10] as Frame) // Frm
                    .Style = Resources["StyleFor_FrmFor_KeyBoardMobile"] as Style;

                (((GFor_ActivationContainer.Children[5] as Grid).Children[9] as Grid) // Grid
                    .Children[11] as Frame) // Frm
                    .Style = Resources["StyleFor_FrmFor_KeyBoardMobile"] as Style;

                (((GFor_ActivationContainer.Children[5] as Grid).Children[9] as Grid) // Grid
                    .Children[12] as Frame) // Frm
                    .Style = Resources["StyleFor_FrmFor_KeyBoardMobile"] as Style;

                (((GFor_ActivationContainer.Children[5] as Grid).Children[9] as Grid) // Grid
                    .Children[13] as Frame) // Frm
                    .Style = Resources["StyleFor_FrmFor_KeyBoardMobile"] as Style;

                (((GFor_ActivationContainer.Children[5] as Grid).Children[9] as Grid) // Grid
                    .Children[14] as Frame) // Frm
                    .Style = Resources["StyleFor_FrmFor_KeyBoardMobile"] as Style;

                (((GFor_ActivationContainer.Children[5] as Grid).Children[9] as Grid) // Grid
                    .Children[15] as Frame) // Frm
                    .Style = Resources["StyleFor_FrmFor_KeyBoardMobile"] as Style;

                (((GFor_ActivationContainer.Children[5] as Grid).Children[9] as Grid) // Grid
                    .Children[16] as Frame) // Frm
                    .Style = Resources["StyleFor_FrmFor_KeyBoardMobile"] as Style;

                (((GFor_ActivationContainer.Children[5] as Grid).Children[9] as Grid) // Grid
                    .Children[17] as Frame) // Frm
                    .Style = Resources["StyleFor_FrmFor_KeyBoardMobile"] as Style;

                (((GFor_ActivationContainer.Children[5] as Grid).Children[9] as Grid) // Grid
                    .Children[18] as Frame) // Frm
                    .Style = Resources["StyleFor_FrmFor_KeyBoardMobile"] as Style;


                (((GFor_ActivationContainer.Children[5] as Grid).Children[9] as Grid) // Grid
                    .Children[19] as Label) // Lbl + Icon
                    .Margin = new Thickness(5, 5, 5, 0);

                (((GFor_ActivationContainer.Children[5] as Grid).Children[9] as Grid) // Grid
                    .Children[19] as Label) // Lbl + Icon
                    .VerticalOptions = LayoutOptions.End;

                (((GFor_ActivationContainer.Children[5] as Grid).Children[9] as Grid) // Grid
                    .Children[19] as Label) // Lbl + Icon
                    .FontSize = 9;

                // The activation back button is 33 tall on phones and 54 on tablets. In the chain
                // above, the label at Children[3].Children[3] gets its font size twice and keeps
                // App.LabelfontSize - 4, so a LabelfontSize of 16 leaves it at 12.
                BtnFor_ActivationBack.HeightRequest = 33;

                #endregion

                #region  SYs Info

                // This assigns the same five-unit margin already set in the System Info region.
                // The tablet branch instead insets this frame by 60 horizontally and 40
                // vertically.
                FrmFor_SysInfoContainer.Margin = new Thickness(5, 5, 5, 5);

                #endregion

                #region MiniMenu

                (GFor_For_MiniMenu.Children[0] as Label).FontSize = 30;

                // Small negative margins push the mini menu toward the screen edge. Its grid is 64
                // by 64 on phones and 71 by 71 on tablets.
                ExpanderFor_MiniMenu.Margin = new Thickness(2, -2, -2, 0);

                GFor_For_MiniMenu.Margin = new Thickness(2, -4, -2, -2);

                GFor_For_MiniMenu.HeightRequest = 64;

                GFor_For_MiniMenu.WidthRequest = 64;


                #endregion

                #endregion
            }
            else // teblet
            {

                #region LoginPage - Tablet

                #region Error Popup Constraint

                // On tablets only the notification frame's width is set, to 600. Its height stays
                // as the XAML defines it.
                FrameFor_Notify.WidthRequest = 600;

                #endregion

                #region Image Constraint

                // The tablet logo is 520 by 120. The title is set to 70 points and pinned to the
                // top of its cell.
                ImgFor_AntTopLogo.WidthRequest = 520;

                ImgFor_AntTopLogo.HeightRequest = 120;

                LblFor_AppTitle.FontSize = 70;

                LblFor_AppTitle.VerticalOptions = LayoutOptions.Start;

                LblFor_AppTitle.Margin = new Thickness(10, -5, 10, 0);

                // The bottom logo is 190 by 90 on tablets. The Form Input Area region below
                // assigns the same two values again.
                ImgFor_AntBottomLogo.HeightRequest = 90;

                ImgFor_AntBottomLogo.WidthRequest = 190;

                #endregion

                #region SYs Info

                // The tablet branch zeroes the margin of GFor_SysInfoContainer, while the phone
                // branch sets the margin of FrmFor_SysInfoContainer instead.
                GFor_SysInfoContainer.Margin = new Thickness(0);

                // Star gives the runtime row all the space left by the other rows, where the phone
                // branch sizes it to its content.
                RuntimeRowHeight = new RowDefinition() { Height = GridLength.Star };

                #endregion

                #region ProgressPopup

                LblFor_Progress.Margin = new Thickness(5, 20, 5, 0);

                // Shows the tablet path shape. The phone shape is hidden in the Layout region just
                // below.
                PFor_Tablet.IsVisible = true;

                #endregion


                #region Layout

                PFor_Mobile.IsVisible = false;

                #endregion

                #region Form Input Area

                LblFor_YourName.Margin = new Thickness(0, 0, 0, 0);

                LblFor_Password.Margin = new Thickness(0, 4, 0, 0);

                // Tablet entries are 56 tall on every platform. Phone heights depend on the
                // platform switch.
                EntryFor_Username.HeightRequest = 56;

                EntryFor_Password.HeightRequest = 56;

                GFor_FormsWrapper.WidthRequest = 340;
                // The tablet form is 340 wide and starts 200 units below the top of its cell.
                GFor_FormsWrapper.Margin = new Thickness(0, 200, 0, 0);

                (ImgFor_Login.Children[0] as Ellipse).HeightRequest = 64;

                (ImgFor_Login.Children[0] as Ellipse).WidthRequest = 64;

                SpnlFor_RememberMe.Margin = new Thickness(0, 20, 0, 0);

                ImgFor_AntBottomLogo.HeightRequest = 90;

                ImgFor_AntBottomLogo.WidthRequest = 190;

                #endregion

                #region Bar And Border Radius

                // Tablet bars use a 28 corner radius, where the phone branch uses 23. The app bar
                // is 56 tall here and 45 on phones.
                FrmFor_AppBar.CornerRadius = 28;

                (GFor_MenuAppBar.Parent as Frame).CornerRadius = 28;

                GFor_AppBar.HeightRequest = 56;

                // The in-menu version label's font is set only on tablets. Phones keep its XAML
                // size.
                LblFor_VersionInMenu.FontSize = 22;

                #endregion

                #region DialogWindow
  
                (GFor_DisplayNamePopUp.Content as Grid).HeightRequest = 200;

                (GFor_DisplayNamePopUp.Content as Grid).WidthRequest = 482;

                TbxFor_DisplayNamePopUp.HeightRequest = 45;

                // The tablet progress popup is 482 by 245, with a 15-unit top margin above its
                // content text.
                GFor_ProgressPopup.HeightRequest = 245;

                GFor_ProgressPopup.WidthRequest = 482;

                TBlFor_ProgressPopupContent001.Margin = new Thickness(10, 15, 10, 5);

                #endregion


                #region Activation Process

                // The tablet activation title bar is 95 tall over a 65-tall background.
                GFor_ActivationTBar.HeightRequest = 95;

                GFor_ActivationTBarBg.HeightRequest = 65;

                // A -22 bottom margin makes the 50 by 50 triangle overlap the element below it.
                BorderFor_Triangle.Margin = new Thickness(0, 0, 0, -22);

                BorderFor_Triangle.HeightRequest = 50;

                BorderFor_Triangle.WidthRequest = 50;

                ImgFor_LogoInAccessMode.HeightRequest = 150;

                ImgFor_LogoInAccessMode.WidthRequest = 370;

                // The tablet chain that follows depends on the same child indexes as the phone
                // branch. The serial entries are set 50 tall, and the eight consent entries get
                // font 30 and margin 5. The keypad frames are not restyled here, so they keep
                // their XAML style on tablets.
                ImgFor_LogoInAccessMode.Margin = new Thickness(2, 4, 2, 2);

                // Welcome

                ((GFor_ActivationContainer.Children[1] as Grid).Children[0] as Label).FontSize = 30;

                // 02 Lbls
                ((GFor_ActivationContainer.Children[2] as Grid).Children[0] as Label).FontSize = 28; // Lbl-A
                ((GFor_ActivationContainer.Children[2] as Grid).Children[1] as Label).FontSize = 22; // Lbl-B

                // Key 03

                ((GFor_ActivationContainer.Children[3] as Grid).Children[0] // Checking
                    as Label).FontSize = App.LabelfontSize;

                ((GFor_ActivationContainer.Children[3] as Grid).Children[1] // SerialA
                    as Entry).HeightRequest = 50;

                ((GFor_ActivationContainer.Children[3] as Grid).Children[2] // SerialB
                    as Entry).HeightRequest = 50;

                ((GFor_ActivationContainer.Children[3] as Grid).Children[3] // Consent
                    as Label).Margin = new Thickness(5, 10, 5, 5);

                ((GFor_ActivationContainer.Children[3] as Grid).Children[3] // Consent
                    as Label).FontSize = App.LabelfontSize;

                ((GFor_ActivationContainer.Children[3] as Grid).Children[4] // Continue
                    as Frame).Margin = new Thickness(20, 5, 20, 0);

                ((((GFor_ActivationContainer.Children[3] as Grid).Children[4] // Continue / Stack / lbl
                    as Frame).Content as StackLayout).Children[0] as Label).Margin = new Thickness(5);

                ((((GFor_ActivationContainer.Children[3] as Grid).Children[4] // Visit / Stack / lbl
                as Frame).Content as StackLayout).Children[0] as Label).FontSize = 14;

                (GFor_ActivationContainer.Children[3] as Grid).Children[5] // Image
                    .HeightRequest = 54;

                (GFor_ActivationContainer.Children[3] as Grid).Children[5] // Image
                    .Margin = new Thickness(20, 0, 20, 20);

                // Key 04

                ((GFor_ActivationContainer.Children[4] as Grid).Children[1] // grid \ btn
                    as Grid).Margin = new Thickness(5, 5, 5, 20);

                ((GFor_ActivationContainer.Children[4] as Grid).Children[1] // grid \ btn
                    as Grid).HeightRequest = 56;

                (((GFor_ActivationContainer.Children[4] as Grid).Children[1] as Grid).Children[0] // grid \ btn \ Icon
                    as Image).HeightRequest = 54;

                // Key 05
                GFor_ActivationContainer.Children[5] // Grid
                    .Margin = new Thickness(15, 5, 15, 5);


                ((GFor_ActivationContainer.Children[5] as Grid).Children[0] // Lable Consent
                    as Label).Margin = new Thickness(5, 5, 5, -20);


                ((GFor_ActivationContainer.Children[5] as Grid).Children[1] // Entry-1
                    as Entry).Margin = new Thickness(5);

                ((GFor_ActivationContainer.Children[5] as Grid).Children[2] // Entry-2
                    as Entry).Margin = new Thickness(5);

                ((GFor_ActivationContainer.Children[5] as Grid).Children[3] // Entry-3
                    as Entry).Margin = new Thickness(5);

                ((GFor_ActivationContainer.Children[5] as Grid).Children[4] // Entry-4
                    as Entry).Margin = new Thickness(5);

                ((GFor_ActivationContainer.Children[5] as Grid).Children[5] // Entry-5
                    as Entry).Margin = new Thickness(5);

                ((GFor_ActivationContainer.Children[5] as Grid).Children[6]
                    as Entry).Margin = new Thickness(5);

                ((GFor_ActivationContainer.Children[5] as Grid).Children[7] // Entry-7
                    as Entry).Margin = new Thickness(5);

                ((GFor_ActivationContainer.Children[5] as Grid).Children[8] // Entry-8
                    as Entry).Margin = new Thickness(5);


                ((GFor_ActivationContainer.Children[5] as Grid).Children[1] // Entry-1
                    as Entry).FontSize = 30;

                ((GFor_ActivationContainer.Children[5] as Grid).Children[2] // Entry-2
                    as Entry).FontSize = 30;

                ((GFor_ActivationContainer.Children[5] as Grid).Children[3] // Entry-3
                    as Entry).FontSize = 30;

                ((GFor_ActivationContainer.Children[5] as Grid).Children[4] // Entry-4
                    as Entry).FontSize = 30;

                ((GFor_ActivationContainer.Children[5] as Grid).Children[5] // Entry-5
                    as Entry).FontSize = 30;

                ((GFor_ActivationContainer.Children[5] as Grid).Children[6]
                    as Entry).FontSize = 30;

                ((GFor_ActivationContainer.Children[5] as Grid).Children[7] // Entry-7
                    as Entry).FontSize = 30;

                ((GFor_ActivationContainer.Children[5] as Grid).Children[8] // Entry-8
                    as Entry).FontSize = 30;


                (((GFor_ActivationContainer.Children[5] as Grid).Children[9] as Grid) // Grid
                    .Children[0] as Grid) // Grid
                    .Margin = new Thickness(5, 50, 5, 40);

                (((GFor_ActivationContainer.Children[5] as Grid).Children[9] as Grid) // Grid
                    .Children[19] as Label) // Lbl + Icon
                    .FontSize = App.LabelMicrofontSize;

                (((GFor_ActivationContainer.Children[5] as Grid).Children[9] as Grid) // Grid
                    .Children[19] as Label) // Lbl + Icon
                    .Margin = new Thickness(5, 10, 5, 15);

                (((GFor_ActivationContainer.Children[5] as Grid).Children[9] as Grid) // Grid
                    .Children[19] as Label) // Lbl + Icon
                    .VerticalOptions = LayoutOptions.Fill;

                // The tablet back button is 54 tall, matching the 54-tall image in the activation
                // row above.
                BtnFor_ActivationBack.HeightRequest = 54;

                #endregion

                #region  SYs Info

                // On tablets the system info frame is inset 60 on the sides and 40 top and bottom.
                FrmFor_SysInfoContainer.Margin = new Thickness(60, 40, 60, 40);

                #endregion

                #region MiniMenu

                // The tablet mini menu is 71 by 71, with almost no offset from the edge.
                ExpanderFor_MiniMenu.Margin = new Thickness(2, 0, 0, -2);

                GFor_For_MiniMenu.Margin = new Thickness(2, 0, 2, -2);

                GFor_For_MiniMenu.HeightRequest = 71;

                GFor_For_MiniMenu.WidthRequest = 71;

                #endregion

                #endregion
            }


        

            ((ExpanderFor_MiniMenu.Content as Frame) // Frame
                    .Content as Grid) // Grid
                        .HeightRequest = 160;

            // Everything from here on applies to both device types, starting with the mini menu's
            // inner grid, which is fixed at 160 tall. One brush built from PageVm.AppBarBg is then
            // shared by both path shapes.
            var brush = ProcessManager.GetColorBrushFromHex(PageVm.AppBarBg);

            // Fill and stroke use the same brush on both shapes, so the hidden shape already
            // matches if its visibility is flipped later.
            PFor_Tablet.Fill = brush;

            PFor_Tablet.Stroke = brush;

            PFor_Mobile.Fill = brush;

            PFor_Mobile.Stroke = brush;

            // Receives only messages sent with MessageModel as the sender type and the key
            // "Mes001". The string argument is ignored. Because MessagingCenter takes an Action,
            // this async lambda runs as async void, and the sender does not wait for DoWork to
            // finish.
            MessagingCenter.Subscribe<MessageModel, string>(this, "Mes001", async (model, args) =>
            {
                // The BaseVm flags and texts are set before the await, so overlays bound to BaseVm
                // can update before DoWork starts.
                BaseVm.IsDownloaderOn = true;

                BaseVm.Title = model.Title;

                BaseVm.Lbl01 = model.SubTitle;

                // Passes the message's Count and Percentage through unchanged.
                await DoWork(model.Count, model.Percentage);
            });

            // Gives the view model a way to show a message on this page. Title, SubTitle and Count
            // go straight to Messager, and the string argument is ignored.
            MessagingCenter.Subscribe<MessageModel, string>(this, "LoginPageViewModelNotify", (model, args) =>
            {
                Messager(model.Title, model.SubTitle, model.Count);
            });

            // Runs once the subscriptions are in place, so messages raised during these checks can
            // reach the handlers above.
            ProcessManager.CheckConnection();

            // CheckAccessMode runs only when SkipActivationProcess returns false.
            if (!SkipActivationProcess()) CheckAccessMode();

            // Runs after the activation check and before the upload check, in that fixed order.
            ReSetServiceAddress();

            // Last of the startup checks, and it runs before any saved credentials are written
            // into the form.
            CheckUpload();

            //Remember Me / Write UserDate In Field

            if (luser != null && luser.RememberMe == true)
            {
                // The null check covers GetUser returning no stored user. Fields are filled only
                // when that record's RememberMe is true.
                EntryFor_Username.Text = luser.Name;

                // The password text comes from the stored LUser record exactly as GetUser returned
                // it.
                EntryFor_Password.Text = luser.Password;

                // Sets the switch to match the stored flag, which is always true inside this
                // branch.
                SwitchForRememberMe.IsToggled = luser.RememberMe;
            }

            // Called last, after the form may already hold the remembered name and password.
            Reception();

        }

    }
}
