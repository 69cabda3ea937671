/*
 * Lists first-tier locations from the local database, sorted by FIELD02, and lets the user filter
 * them or tap one to move deeper. The constructor tracks connectivity, binds a view model, sizes
 * controls by App.DeviceType, paints the title gradient, then loads the caption and the list.
 * Tapping a row or its arrow writes the chosen tier into static NavParams fields before replacing
 * Application.Current.MainPage, so the next page gets its selection from that shared state rather
 * than from a constructor argument. A row with second-tier children opens Location02; otherwise
 * the audit page opens, but only if tier-one audits exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using QuaveVan.ViewModel;
using Xamarin.Forms;
using QuaveVan.Model;
using QuaveVan.Common;
using System.Reflection;
using Plugin.Settings;
using Plugin.Connectivity;

namespace QuaveVan
{
    /// <summary>
    /// Tier1 List
    /// </summary>
    public partial class Location01 : ContentPage
    {
        /// <summary>
        /// Supplies AppBarBg, the top colour of the title gradient, and is the page's
        /// BindingContext.
        /// </summary>
        private Location01ViewModel PageVm;
        /// <summary>
        /// Defaults to an Auto width; the constructor sets it to Star when App.DeviceType is true.
        /// </summary>
        private ColumnDefinition RuntimeColumnWith = new ColumnDefinition() { Width = GridLength.Auto };
        public Location01()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            // The handler keeps the static App.IsConnected flag matched to the plugin's
            // connectivity state for as long as this page stays subscribed.
            CrossConnectivity.Current.ConnectivityChanged += Current_ConnectivityChanged;

            PageVm = new Location01ViewModel();
            BindingContext = PageVm;
            // The stream is opened from the assembly's embedded resources, so the manifest name
            // must match the embedded file's resource name exactly.
            ImgFor_Notification.Source = ImageSource.FromStream(() => GetType().GetTypeInfo().Assembly.GetManifestResourceStream("QuaveVan.Asset.FilterBtn.png"));

            #region Device Setting

            // Two layout profiles: the true branch uses a 45 app-bar height and 24 back-label
            // font, the false branch uses 56 and 34 and also widens the notification frame to 600.
            if (App.DeviceType)
            {
                GFor_Container.Margin = new Thickness(10, 0);
                RuntimeColumnWith = new ColumnDefinition() { Width = GridLength.Star };
                (GFor_AppBar.Parent as Xamarin.Forms.Frame).CornerRadius = 23;
                GFor_AppBar.HeightRequest = 45;
                ImgFor_Notification.WidthRequest = 80;
                ImgFor_Back.WidthRequest = 80;
                ((((ContentView)ImgFor_Back).Content as StackLayout).Children[0] as Label).FontSize = 24;
            }
            else
            {
                GFor_Container.Margin = new Thickness(10, 0);
                FrameFor_Notify.WidthRequest = 600;
                RuntimeColumnWith = new ColumnDefinition() { Width = GridLength.Auto };
                FrmFor_AppBar.CornerRadius = 28;
                (GFor_AppBar.Parent as Xamarin.Forms.Frame).Margin = new Thickness(10, 0, 10, 10);
                GFor_AppBar.HeightRequest = 56;

                ImgFor_Notification.WidthRequest = 100;
                ImgFor_Back.WidthRequest = 120;
                ((((ContentView)ImgFor_Back).Content as StackLayout).Children[0] as Label).FontSize = 34;
            }

            #endregion

            #region HeadTitle Gradient Color
            // With the default start point, the gradient runs top to bottom from the view model's
            // colour at 10% to light grey at the bottom edge.
            GFor_Title.Background = new LinearGradientBrush
            {
                EndPoint = new Point(0, 1),
                GradientStops =
                {
                    new GradientStop { Color = Color.FromHex(PageVm.AppBarBg), Offset = 0.1f },
                    new GradientStop { Color = Color.FromHex("#EBEBEB"), Offset = 1.0f },
                }
            };
            if (Device.RuntimePlatform == "iOS" && !App.DeviceType)
            {
                ImgFor_Back.CornerRadius = 23;
            }
            #endregion

            // The caption and the list each open their own LocalDB context.
            GetLocationCaption();
            GetLocation01();
        }

        void OnSearchBarTextChanged(object sender, TextChangedEventArgs e)
        {
            // Cleared first so the list stays empty when the filtered query returns null.
            listView.ItemsSource = null;
            using (LocalDB ctx = new LocalDB())
            {
                var filteredLTIER01 = ctx.GetFilteredTier01List(e.NewTextValue);
                // ToList materialises the rows while ctx is still open.
                if (filteredLTIER01 != null)
                    listView.ItemsSource = filteredLTIER01.ToList();
            }
        }

        /// <summary>
        /// Get LocationLevel1
        /// </summary>
        public void GetLocation01()
        {
            try
            {
                using (LocalDB ctx = new LocalDB())
                {
                    // Rows with a blank FIELD02 are dropped and the rest sorted ascending by
                    // FIELD02, the same field shown as the selection name.
                    listView.ItemsSource = ctx.GetLocation01List().Where(p => !string.IsNullOrWhiteSpace(p.FIELD02)).OrderBy(p => p.FIELD02);
                    // The loading indicator is hidden on both the success path and the caught
                    // NullReferenceException path.
                    DialogHelper.HideLoading();
                }
            }
            catch (NullReferenceException ex)
            {
                DialogHelper.HideLoading();
                DisplayAlert("", "There isn't any departments Please contact to Example Systems Ltd.", "OK");
            }
        }

        /// <summary>
        /// Show Audits in Tier1
        /// </summary>
        /// <param name="sender"> Tapped object </param>
        /// <param name="args"> Event arguments </param>
        private async void LblFor_RightArrow_TapGestureRecognizerTapped(object sender, EventArgs args)
        {
            Label tappedLabel = sender as Label;
            // The label's BindingContext is its row's LAPP_TIER01; a blank FIELD02 stops
            // navigation with a notice.
            if (string.IsNullOrWhiteSpace((tappedLabel.BindingContext as LAPP_TIER01).FIELD02))
            { await DisplayAlert("Notice", "Couldn't collect Tier1's FIELD02", "OK"); }
            else
            {
                // Records the tier-one key and trimmed name, level 1, and turns on only the
                // tier-one flag before leaving the page.
                NavParams.Ltier01 = (tappedLabel.BindingContext as LAPP_TIER01).NPK;
                NavParams.T1_FIELD02 = (tappedLabel.BindingContext as LAPP_TIER01).FIELD02.TrimEnd();
                NavParams.LocationLevel = 1;
                NavParams.Ltier01On = true;
                NavParams.Ltier02On = false;
                NavParams.Ltier03On = false;

                NavTo_AuditPage();
            }
        }

        /// <summary>
        /// Fire-and-forget: the 40 ms pause lets the loading indicator appear before the audit page
        /// is built and set as MainPage.
        /// </summary>
        private async void NavTo_AuditPage()
        {
            DialogHelper.ShowLoading("Loading...");
            await Task.Delay(40);
            Application.Current.MainPage = new View.AuditPage();
        }

        /// <summary>
        /// Get Tier2 List From Tier1 clicked
        /// </summary>
        public IEnumerable<LAPP_TIER02> GetLocation02(int idsi)
        {
            // Called from OnSelection only to count second-tier rows under the tapped tier.
            using (LocalDB ctx = new LocalDB())
            {
                return ctx.GetLocation02List(idsi);
            }
        }

        /// <summary>
        /// Message
        /// </summary>
        private async Task NotificationManager(bool _IsTop, string _Color, string _Title, string _Content, bool _IsVisible, int _Milliseconds)
        {
            // Top mode starts the frame 300 above its slot via the margin, slides it down 300 into
            // view, waits, then slides it back; bottom mode starts 300 below and slides to 10.
            // Each slide takes 900 ms, so a 2000 ms hold shows the message for about 3.8 s in
            // total.
            if (_IsTop)
            {
                FrameFor_Notify.VerticalOptions = LayoutOptions.StartAndExpand;

                FrameFor_Notify.Margin = new Thickness(0, -300, 0, 0);
                FrameFor_Notify.IsVisible = _IsVisible;
                FrameFor_Notify.BackgroundColor = Color.FromHex(_Color);
                LblFor_Notify.Text = _Content;
                await FrameFor_Notify.TranslateTo(0, 300, 900, Easing.CubicInOut);
                await Task.Delay(_Milliseconds);
                await FrameFor_Notify.TranslateTo(0, -300, 900, Easing.CubicInOut);
                FrameFor_Notify.IsVisible = false;
            }
            else
            {
                FrameFor_Notify.VerticalOptions = LayoutOptions.EndAndExpand;

                FrameFor_Notify.Margin = new Thickness(0, 300, 0, 0);
                FrameFor_Notify.IsVisible = _IsVisible;
                FrameFor_Notify.BackgroundColor = Color.FromHex(_Color);
                LblFor_Notify.Text = _Content;
                await FrameFor_Notify.TranslateTo(0, 10, 900, Easing.CubicInOut);
                await Task.Delay(_Milliseconds);
                await FrameFor_Notify.TranslateTo(0, 300, 900, Easing.CubicInOut);
                FrameFor_Notify.IsVisible = false;
            }
        }

        /// <summary>
        /// Root location Go to back button
        /// </summary>
        /// <param name="sender"> Tapped object </param>
        /// <param name="e"> Event arguments </param>
        private async void ImgFor_Back_Tapped(object sender, EventArgs e)
        {
            using (LocalDB ctx = new LocalDB())
            {
                // With no audits stored the tap does nothing and the page stays.
                var Audits = ctx.GetAllAuditList().ToList();
                if (Audits.Count() > 0)
                {
                    DialogHelper.ShowLoading("Loading...");
                    await Task.Delay(100);
                    // Main_Page is chosen only when NavParams.HHunter is set and at least one
                    // audit has any tier flag on; otherwise the app returns to LoginPage.
                    if (NavParams.HHunter && Audits.Where(p => p.LTIER_L1ON == true || p.LTIER_L2ON == true || p.LTIER_L3ON == true).Count() > 0)
                    { Application.Current.MainPage = new View.Main_Page(); }
                    else
                    { Application.Current.MainPage = new View.LoginPage(); }
                }
            }
        }

        /// <summary>
        /// ListReview Selection Event
        /// </summary>
        /// <param name="sender"> Tapped object </param>
        /// <param name="e"> Event arguments </param>
        private async void OnSelection(object sender, ItemTappedEventArgs e)
        {
            // A tap with no item is ignored.
            if (e.Item == null)
                return;

            LAPP_TIER01 tierisSelected = e.Item as LAPP_TIER01;
            (sender as ListView).SelectedItem = null;

            try
            {
                // Tier-one state is written first, so later branches only need to adjust the
                // flags.
                NavParams.Ltier01 = tierisSelected.NPK;
                NavParams.T1_FIELD02 = tierisSelected.FIELD02.TrimEnd();
                NavParams.LocationLevel = 1;
                NavParams.Ltier01On = true;
                NavParams.Ltier02On = false;
                NavParams.Ltier03On = false;

                // if tapped Location is Empty Goto Audit View
                if (tierisSelected.NPK > 0)
                {
                    // Any second-tier row switches the flags to tier two and opens Location02
                    // instead of the audit page.
                    if (GetLocation02(tierisSelected.NPK).Count() > 0)
                    {
                        NavParams.Ltier01On = false;
                        NavParams.Ltier02On = true;
                        NavParams.Ltier03On = false;

                        // Goto Tier 2 Level
                        DialogHelper.ShowLoading("Please Wait...");
                        await Task.Delay(40);
                        Application.Current.MainPage = new Location02();
                    }
                    else
                    {
                        using (LocalDB ctx = new LocalDB())
                        {
                            // Counts audits flagged for tier one that are not location-based; zero
                            // keeps the user on this page with an alert.
                            var Audits = ctx.GetAllAuditList().Where(p => p.LTIER_L1ON == true && p.llocationBased == false).ToList().Count();
                            if (Audits <= 0)
                            {
                                await DisplayAlert("", "There isn't any Audit under this department :" + tierisSelected.FIELD02, "OK");
                                return;
                            }
                        }

                        // Flags are set back to tier one before the audit page opens.
                        NavParams.Ltier01On = true;
                        NavParams.Ltier02On = false;
                        NavParams.Ltier03On = false;

                        NavTo_AuditPage();
                    }
                }
            }
            catch (NullReferenceException ex)
            {
                // A NullReferenceException here, such as from a null FIELD02, still opens the
                // audit page with whatever NavParams values were set before the throw.
                NavTo_AuditPage();
            }
        }

        private void GetLocationCaption()
        {
            using (LocalDB ctx = new LocalDB())
            {
                // Asks for the level-1 caption; a blank one leaves the label unchanged and shows
                // an alert.
                if (!string.IsNullOrWhiteSpace(ctx.GetLocationCaptions(1)))
                {
                    LblFor_Caption.Text = string.Format("Select {0}", ctx.GetLocationCaptions(1));
                }
                else
                {
                    DisplayAlert("", "This tier has no caption", "OK");
                }
            }
        }

        private void ImgFor_Notification_Clicked(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Copies the event's IsConnected value into the app-wide flag.
        /// </summary>
        private void Current_ConnectivityChanged(object sender, Plugin.Connectivity.Abstractions.ConnectivityChangedEventArgs e)
        {
            if (!e.IsConnected)
            {
                App.IsConnected = false;
            }
            else
            {
                App.IsConnected = true;
            }
        }

        /// <summary>
        /// Returning true consumes the hardware back press, so leaving the page only happens
        /// through ImgFor_Back.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();
            return true;
        }
    }
}
