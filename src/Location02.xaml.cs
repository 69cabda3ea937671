/*
 * Shows the second-level locations (tier-two records) under the tier-one key stored in NavParams,
 * lets the user filter them by search text, and moves on when a row or its arrow is tapped. Page
 * changes go through the static NavParams fields (tier keys, captions, LocationLevel and the three
 * tier flags), which the next page reads, and each change replaces Application.Current.MainPage
 * instead of pushing onto a stack. A loading dialog is shown before each swap, and this page hides
 * it in FillListView once its list is loaded. Connectivity events are copied into App.IsConnected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using QuaveVan.Common;
using QuaveVan.Model;
using QuaveVan.View;
using QuaveVan.ViewModel;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using ViewCell = Xamarin.Forms.ViewCell;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Device = Xamarin.Forms.Device;
using ListView = Xamarin.Forms.ListView;
namespace QuaveVan
{
    public partial class Location02 : ContentPage
    {
        /// <summary>
        /// View model used as the binding context. It starts with IsOn false and loading texts, and
        /// it also supplies the app-bar colour used for the gradient.
        /// </summary>
        Location02ViewModel PageVm;
        ColumnDefinition RuntimeColumnWith = new ColumnDefinition { Width = GridLength.Auto };

        public Location02()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            CrossConnectivity.Current.ConnectivityChanged += Current_ConnectivityChanged;

            // The tier-one caption selected on the previous page, with trailing spaces removed.
            LblFor_LocationCaption1.Text = NavParams.T1_FIELD02.TrimEnd();

            PageVm = new Location02ViewModel
            {
                IsOn = false,
                _Title = "Loading Tiers",
                _Content = "Please Wait..."
            };

            BindingContext = PageVm;

            // The filter icon is read from an embedded resource in the assembly that contains this
            // page type.
            ImgFor_Notification.Source = ImageSource.FromStream(() => GetType()
                .GetTypeInfo().Assembly.GetManifestResourceStream("QuaveVan.Asset.FilterBtn.png"));

            #region override Device Property base on runtime device
            // App.DeviceType chooses between two sets of sizes. The true branch gives a 45-high
            // app bar with a 24pt back label; the other gives 56 high with 34pt.
            if (App.DeviceType)
            {
                GFor_Container.Margin = new Thickness(10, 0);

                RuntimeColumnWith = new ColumnDefinition { Width = GridLength.Star };
                RuntimeColumnWith = new ColumnDefinition { Width = GridLength.Star };

                ((GFor_AppBar.Parent as Frame)!).CornerRadius = 23;
                GFor_AppBar.HeightRequest = 45;
                ImgFor_Back.WidthRequest = 80;
                ImgFor_Notification.WidthRequest = 80;
                ((((ImgFor_Back.Content as StackLayout)!).Children[0] as Label)!).FontSize = 24;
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
                ((((ImgFor_Back.Content as StackLayout)!).Children[0] as Label)!).FontSize = 34;
            }
            #endregion

            #region GradientAppbar
            // StartPoint defaults to (0,0), so an EndPoint of (0,1) makes the gradient run top to
            // bottom. It goes from the view model's AppBarBg colour at 10% to light grey at the
            // bottom edge.
            GFor_Title.Background = new LinearGradientBrush
            {
                EndPoint = new Point(0, 1),
                GradientStops =
                {
                    new GradientStop {Color = Color.FromHex(PageVm.AppBarBg), Offset = 0.1f},
                    new GradientStop {Color = Color.FromHex("#EBEBEB"), Offset = 1.0f},
                }
            };

            #endregion


            #region Overriding font for IOS
            // Applies only on iOS when App.DeviceType is false.
            if (Device.RuntimePlatform == "iOS" && App.DeviceType == false)
            {
                ImgFor_Back.CornerRadius = 23;
            }
            #endregion

            // Fills the second caption before the list. FillListView also hides any loading dialog
            // left by the page that opened this one.
            GetLocationCaption();
            FillListView(NavParams.Ltier01);

        }
        /// <summary>
        /// Goes back by replacing the root page with Location01, not by popping.
        /// </summary>
        async void ImgFor_Back_Tapped(object sender, EventArgs e)
        {
            DialogHelper.ShowLoading("Please wait...");
            Application.Current.MainPage = new Location01();
        }
        async void LblFor_RightArrow_TapGestureRecognizerTapped(object sender, EventArgs args)
        {
            var SenderLabel = sender as Label;

            // A row whose FIELD02 is blank cannot be opened from its arrow. The user gets an alert
            // and stays here.
            if (string.IsNullOrWhiteSpace((SenderLabel!.BindingContext as LAPP_TIER02)!.FIELD02?.TrimEnd()))
                await DisplayAlert("", "Couldn't collect Tier2's FIELD02", "OK");
            else
            {
                NavParams.Ltier02 = (SenderLabel.BindingContext as LAPP_TIER02)!.NPK;
                NavParams.T2_FIELD02 = (SenderLabel.BindingContext as LAPP_TIER02)!.FIELD02;
                // The arrow always goes to the audit page at level 2, even when tier-three records
                // exist, and it does not check the audit list the way a row tap does.
                NavParams.LocationLevel = 2;
                NavParams.Ltier01On = false;
                NavParams.Ltier02On = true;
                NavParams.Ltier03On = false;

                NavTo_AuditPage();
            }
        }

        /// <summary>
        /// Row tap: goes to Location03 if the row has tier-three children, or else to the audit
        /// page at level 2.
        /// </summary>
        async void OnSelection(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null)
            {
                return;
            }

            var _SelectedItem = e.Item as LAPP_TIER02;

            (sender as ListView)!.SelectedItem = null;

            try
            {
                // Rows with an NPK of zero or less are ignored.
                if (_SelectedItem!.NPK > 0)
                {
                    // GetLocation03 returns an empty list when its query throws, so a failed
                    // lookup falls through to the level-2 branch.
                    if (GetLocation03(_SelectedItem.NPK)!.Any())
                    {
                        NavParams.Ltier02 = _SelectedItem.NPK;
                        NavParams.T2_FIELD02 = _SelectedItem.FIELD02.TrimEnd();
                        NavParams.LocationLevel = 3;
                        NavParams.Ltier03On = true;
                        NavParams.Ltier01On = false;
                        NavParams.Ltier02On = false;
                        DialogHelper.ShowLoading("Please Wait...");
                        Application.Current.MainPage = new Location03();
                    }
                    else
                    {
                        NavParams.Ltier02 = _SelectedItem.NPK;
                        NavParams.T2_FIELD02 = _SelectedItem.FIELD02.TrimEnd();
                        NavParams.LocationLevel = 2;
                        NavParams.Ltier01On = false;
                        NavParams.Ltier02On = true;
                        NavParams.Ltier03On = false;

                        using (var ctx = new LocalDB())
                        {
                            // The audit page is opened only if at least one audit has LTIER_L2ON
                            // set and llocationBased false. Otherwise the user gets an alert, but
                            // NavParams already holds the level-2 values.
                            if (ctx.GetAllAuditList().Where(p => p.LTIER_L2ON && p.llocationBased == false).ToList()
                                    .Count <= 0)
                            {
                                await DisplayAlert("",
                                    "There isn't any Audit under this department :" + _SelectedItem.FIELD02, "OK");
                                return;
                            }
                        }
                        NavTo_AuditPage();
                    }
                }
            }
            catch (NullReferenceException)
            {
                NavTo_AuditPage();
            }
        }

        private void ImgFor_Notification_Clicked(object sender, EventArgs e)
        {
        }

        private void Current_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            if (e.IsConnected)
            {
                App.IsConnected = true;
            }
            else
            {
                App.IsConnected = false;
            }
        }

        /// <summary>
        /// Returning true marks the hardware back button as handled, so it does not leave this
        /// page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();

            return true;
        }

        private void OnSearchBarTextChanged(object sender, TextChangedEventArgs e)
        {
            // The list is cleared first, so if the filter returns null the list stays empty.
            listView.ItemsSource = null;

            using (var ctx = new LocalDB())
            {
                // The search is limited to the current tier-one key and uses the new text in the
                // search bar.
                var someLists = ctx.GetFilteredTier02List(NavParams.Ltier01, e.NewTextValue);

                if (someLists != null) listView.ItemsSource = someLists.ToList();
            }
        }

        private async void NavTo_AuditPage()
        {
            DialogHelper.ShowLoading("Loading...");
            Application.Current.MainPage = new AuditPage();
        }

        private void GetLocationCaption()
        {
            using var ctx = new LocalDB();

            // Produces "Select " followed by the caption stored for level 2.
            LblFor_LocationCaption2.Text = $"Select {ctx.GetLocationCaptions(2)}";
        }

        public IEnumerable<LAPP_TIER03>? GetLocation03(int idsi)
        {
            try
            {
                var ctx = new LocalDB();

                return ctx.GetLocation03List(idsi);
            }
            catch (Exception)
            {
                // Any exception gives an empty list instead of null, so callers can call Any() on
                // the result.
                return new List<LAPP_TIER03>();
            }
        }

        public void FillListView(int _tier01Npk)
        {
            try
            {
                using (var ctx = new LocalDB())
                {
                    // Records are sorted by FIELD02.
                    var recs = ctx.GetLocation02List(_tier01Npk).OrderBy(p => p.FIELD02);

                    // The search bar and list source are set only when at least one record exists.
                    // With none, the list stays empty and the search bar keeps its XAML
                    // visibility.
                    if (System.Linq.Enumerable.Count<LAPP_TIER02>(recs) > 0)
                    {
                        SearchBar.IsVisible = true;
                        listView.ItemsSource = recs;
                    }
                }
                DialogHelper.HideLoading();
            }
            catch (NullReferenceException)
            {
                DialogHelper.HideLoading();
                DisplayAlert("", "There isn't any departments please contact administrator", "OK");
            }
        }

        /// <summary>
        /// Slides a coloured banner in, keeps it for _Milliseconds and slides it out again. Each
        /// slide takes 900 ms, so a 2000 ms call lasts about 3800 ms.
        /// </summary>
        private async Task NotificationManager(bool _IsTop, string _Color, string _Title, string _Content, bool _IsVisible,
            int _Milliseconds)
        {
            if (_IsTop)
            {
                FrameFor_Notify.VerticalOptions = LayoutOptions.StartAndExpand;

                // At the top, the margin of -300 starts the frame off screen, and translating by
                // 300 brings it back to its laid-out position.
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

                // At the bottom, the margin of 300 pushes the frame down. It then slides to a Y
                // offset of 10 and returns to 300 before it is hidden.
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
    }
}
