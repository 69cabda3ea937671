/*
 * Shows the third-tier locations under the tier-2 location chosen earlier (NavParams.Ltier02).
 * They are read from LocalDB, sorted by FIELD02, and can be filtered with a search bar. The
 * constructor sizes the layout from App.DeviceType, then fills the caption and the list. Tapping a
 * row or its arrow label stores the tier-3 choice in the static NavParams and replaces
 * Application.Current.MainPage with AuditPage. Back replaces it with Location02, and the
 * connectivity handler keeps App.IsConnected current.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;
using QuaveVan.ViewModel;
using QuaveVan.Model;
using QuaveVan.Common;
using QuaveVan.View;
using Acr.UserDialogs;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;

namespace QuaveVan
{
    public partial class Location03 : ContentPage
    {
        #region Initialize the basic variables
        /// <summary>
        /// Bound as the page's BindingContext; its AppBarBg colour starts the title gradient.
        /// </summary>
        private Location03ViewModel PageVm;
        private ColumnDefinition RuntimeColumnWith = new ColumnDefinition { Width = GridLength.Auto };
        #endregion

        #region Initialize the features initially
        public Location03()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
            // The handler subscribes to the static CrossConnectivity event when the page is built,
            // and the code shown never removes it.
            CrossConnectivity.Current.ConnectivityChanged += Current_ConnectivityChanged;
            // Shows the tier-2 name saved by the previous page, with trailing spaces removed.
            LblFor_LocationCaption2.Text = NavParams.T2_FIELD02.TrimEnd();

            PageVm = new Location03ViewModel();
            BindingContext = PageVm;

            // The image is read from an embedded resource through a stream factory, so the
            // resource name must match the assembly's manifest name exactly.
            ImgFor_Notification.Source = ImageSource.FromStream(() => GetType().GetTypeInfo().Assembly.GetManifestResourceStream("QuaveVan.Asset.FilterBtn.png"));

            // When App.DeviceType is true the app bar is smaller (height 45, back width 80, font
            // 24). Otherwise it gets height 56, back width 120 and font 34.
            if (App.DeviceType)
            {
                GFor_Container.Margin = new Thickness(10, 0);
                RuntimeColumnWith = new ColumnDefinition { Width = GridLength.Star };
                (GFor_AppBar.Parent as Frame).CornerRadius = 23;
                GFor_AppBar.HeightRequest = 45;
                ImgFor_Back.WidthRequest = 80;
                ImgFor_Notification.WidthRequest = 80;
                (((ImgFor_Back.Content as StackLayout).Children[0]) as Label).FontSize = 24;
            }
            else
            {
                GFor_Container.Margin = new Thickness(10, 0);
                FrameFor_Notify.WidthRequest = 600;

                RuntimeColumnWith = new ColumnDefinition { Width = GridLength.Auto };
                FrmFor_AppBar.CornerRadius = 28;
                GFor_AppBar.HeightRequest = 56;
                ImgFor_Back.WidthRequest = 120;
                ImgFor_Notification.WidthRequest = 100;
                (((ImgFor_Back.Content as StackLayout).Children[0]) as Label).FontSize = 34;
            }

            // EndPoint (0,1) with the default start (0,0) makes a vertical gradient from AppBarBg
            // at 10% down to light grey at the bottom.
            GFor_Title.Background = new LinearGradientBrush { EndPoint = new Point(0, 1), GradientStops = { new GradientStop { Color = Color.FromHex(PageVm.AppBarBg), Offset = 0.1f }, new GradientStop { Color = Color.FromHex("#EBEBEB"), Offset = 1.0f } } };

            if (Device.RuntimePlatform == "iOS" && !App.DeviceType)
            {
                ImgFor_Back.CornerRadius = 23;
            }

            // The caption is set first. FillListView then hides any loading dialog still showing
            // from the page that navigated here.
            GetLocationCaption();
            FillListView(NavParams.Ltier02);
        }
        #endregion

        #region A event handler of Seach key words for Position into ListView
        void OnSearchBarTextChanged(object sender, TextChangedEventArgs e)
        {
            // The list is cleared first, so it stays empty when the filtered result is null.
            listView.ItemsSource = null;
            using (var lite = new LocalDB())
            {
                // Only the children of NavParams.Ltier02 are searched, as on the tier 2 page.
                var Tier03Lst = lite.GetFilteredTier03List(NavParams.Ltier02, e.NewTextValue);
                if (Tier03Lst != null)
                {
                    // ToList copies the results before the LocalDB is disposed at the end of the
                    // using block.
                    listView.ItemsSource = Tier03Lst.ToList();
                }
            }
        }
        #endregion

        #region Navigate the user to AuditPage
        async void NavTo_AuditPage()
        {
            // The loading dialog stays up while MainPage is replaced, and nothing here hides it.
            // Replacing MainPage leaves no back stack.
            DialogHelper.ShowLoading("Loading...");
            Application.Current.MainPage = new AuditPage();
        }
        #endregion

        #region Get a title of Location 3 and its all items
        void GetLocationCaption()
        {
            // For example, if GetLocationCaptions(3) returns "Room", the label reads "Select
            // Room".
            LblFor_LocationCaption3.Text = string.Format("Select {0}", new LocalDB().GetLocationCaptions(3));
        }
        #endregion

        #region Fill Tier 3 list into ListView
        public void FillListView(int _tier02Npk)
        {
            try
            {
                using (var db = new LocalDB())
                {
                    // Sorts the tier-3 rows of the given tier-2 key by FIELD02 in ascending order.
                    var Tier03Lst = from P in db.GetLocation03List(_tier02Npk)
                                    orderby P.FIELD02
                                    select P;

                    // When there are no rows, the search bar keeps its XAML visibility and the
                    // list is left unchanged.
                    if (Tier03Lst.Count() > 0)
                    {
                        SearchBar.IsVisible = true;
                        listView.ItemsSource = Tier03Lst;
                    }
                }
                // The loading dialog is hidden on both the success path and the
                // NullReferenceException path.
                DialogHelper.HideLoading();
            }
            catch (NullReferenceException)
            {
                DialogHelper.HideLoading();
                DisplayAlert("", "There isn't any departments please contact administrator", "OK");
            }
        }
        #endregion

        #region A task for displaying notification on the screen
        /// <summary>
        /// Slides FrameFor_Notify in from the top or bottom, shows _Content on a _Color background,
        /// waits _Milliseconds, slides back and hides it. Each run takes 1800 ms of animation plus
        /// the wait.
        /// </summary>
        private async Task NotificationManager(bool _IsTop, string _Color, string _Title, string _Content, bool _IsVisible, int _Milliseconds)
        {
            if (_IsTop)
            {
                FrameFor_Notify.VerticalOptions = LayoutOptions.StartAndExpand;
                FrameFor_Notify.Margin = new Thickness(0, -300, 0, 0);
                FrameFor_Notify.IsVisible = _IsVisible;
                FrameFor_Notify.BackgroundColor = Color.FromHex(_Color);
                LblFor_Notify.Text = _Content;

                // From the top the frame starts 300 units above via its margin, moves down to
                // offset 300, and later returns to -300.
                await FrameFor_Notify.TranslateTo(0, 300, 900, Easing.CubicInOut);
                await Task.Delay(_Milliseconds);
                await FrameFor_Notify.TranslateTo(0, -300, 900, Easing.CubicInOut);
                FrameFor_Notify.IsVisible = false;
            }
            else
            {
                // From the bottom it starts 300 units down via its margin, rises to offset 10,
                // then drops back to 300.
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
        #endregion

        #region A back event handler on Page
        /// <summary>
        /// Builds a fresh Location02 as MainPage, so this page is not kept.
        /// </summary>
        async void ImgFor_Back_Tapped(object sender, EventArgs e)
        {
            DialogHelper.ShowLoading("Please wait...");
            Application.Current.MainPage = new Location02();
        }
        #endregion

        #region A event handler for Notifications
        void ImgFor_Notification_Clicked(object sender, EventArgs e)
        {
        }
        #endregion

        #region An event handler for handling a process of a selected tier03
        async void LblFor_RightArrow_TapGestureRecognizerTapped(object sender, EventArgs args)
        {
            Label tappedLabel;
            tappedLabel = sender as Label;

            // The arrow label's BindingContext is the row's LAPP_TIER03. A null, empty or
            // whitespace FIELD02 shows an alert and keeps the user on this page.
            if (string.IsNullOrWhiteSpace((tappedLabel.BindingContext as LAPP_TIER03).FIELD02?.TrimEnd()))
            {
                await DisplayAlert("", "Couldn't collect Tier3's FIELD02", "OK");
                return;
            }
            
            // The choice is written to the static NavParams before MainPage is replaced, so the
            // shared state holds it for the next page.
            NavParams.Ltier03 = (tappedLabel.BindingContext as LAPP_TIER03).NPK;
            NavParams.T3_FIELD02 = (tappedLabel.BindingContext as LAPP_TIER03).FIELD02;
            NavParams.LocationLevel = 3;
            
            // Exactly one tier flag is left on, marking tier 3 as the selected level.
            NavParams.Ltier01On = false;
            NavParams.Ltier02On = false;
            NavParams.Ltier03On = true;

            NavTo_AuditPage(); // Location03 is the last insert location.
        }
        #endregion

        #region An event handler for a selection event of ListView
        void OnSelection(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null) return;

            LAPP_TIER03 Tier03 = e.Item as LAPP_TIER03;
            (sender as ListView).SelectedItem = null;

            // Navigate the user step by step
            try
            {
                // Rows with an NPK of zero or less are ignored.
                if (Tier03.NPK > 0)
                {
                    NavParams.Ltier03 = Tier03.NPK;
                    NavParams.T3_FIELD02 = Tier03.FIELD02;
                    NavParams.LocationLevel = 3;
                    NavParams.Ltier01On = false;
                    NavParams.Ltier02On = false;
                    NavParams.Ltier03On = true;

                    NavTo_AuditPage(); // Location03 is the last insert location.
                }
            }
            catch (NullReferenceException)
            {
                // If the item is not a LAPP_TIER03, Tier03 is null and Tier03.NPK throws. The page
                // then still navigates, but NavParams keeps its earlier values.
                NavTo_AuditPage();
            }
        }
        #endregion

        #region Connectivity event handing event.
        /// <summary>
        /// Mirrors the connection state into the global App.IsConnected flag.
        /// </summary>
        private void Current_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            if (e.IsConnected)
            {
                // Connected to a network, either wifi or cellular
                App.IsConnected = true;
            }
            else
            {
                // Not connected to anything
                App.IsConnected = false;
            }
        }
        #endregion

        #region Override the hardware back event
        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();

            // Returning true marks the hardware back press as handled, so it does not leave this
            // page.
            return true;
        }
        #endregion
    }
}
