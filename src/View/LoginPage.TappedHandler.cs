/*
 * Handles taps on the login screen, chosen by a string key, and shows sync progress text.
 * Tapped_Handler takes the key from its sender, writes a log line naming the tapped control, then
 * runs one branch: open the stored web page, reset and spin the colour keys, run a sync, check the
 * typed credentials against the locally stored user, or clear the form. The sync branch hands a
 * ChagesDetector to Sync. Its ShowMessage turns an exception flag or a progress string into
 * loading-dialog text, with a fixed pause after each. Branches that leave the screen replace
 * Application.Current.MainPage with Page_Home, and ShowNotify slides a coloured notice frame in
 * and out.
 */
using QuaveVan.Common;
using QuaveVan.Connect;
using QuaveVan.Model;
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaveVan.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// Carries no state, so one instance per sync run is enough.
        /// </summary>
        public class ChagesDetector
        {
            /// <summary>
            /// An exception takes priority: it logs the message and returns without looking at
            /// _isChange. Otherwise each matching text shows its own dialog in turn.
            /// </summary>
            public async Task ShowMessage(bool _isException, bool _isChange, string _theMessage)
            {
                if (_isException)
                {
                    DialogHelper.ShowLoading("", "Your signal failed during the downloading and the transfer has failed. Please try again when you have a signal");

                    // Reads the stored user's Name with no null check, unlike the Sync and Login
                    // log lines, so an empty user table throws here.
                    using (FileHelper _file = new FileHelper())
                    using (LocalDB _localDB = new LocalDB())

                        _file.WriteText(" Attantion of Admin.... The App Name: " + App.AppTitle + ", User Name: " + _localDB.GetUser().Name + " Expection occurred while synchronising @'" + _theMessage + "' the process terminated.", "QuaveVan/LoginPage/ChagesDetector()");


                   

                    return;
                }

                if (_isChange)
                {
                    // These two strings mark the final step. "16 of 16" first shows the completion
                    // text for 4 seconds. It then also passes the check below, which shows the
                    // progress text for 2 more seconds.
                    if (_theMessage == "16 of 16" || _theMessage == "(3 of 3)")
                    {
                        DialogHelper.ShowLoading("\n\n The SETUP has now been updated onto your mobile device successfuly. \n\n");
                        await Task.Delay(4000);
                    }
                    if (_theMessage == "IsEndOutstandingActions")
                    {
                        DialogHelper.ShowLoading("\n\n The Outstanding actions have been successfully downloaded \n\n");
                        await Task.Delay(5000);
                    }
                    if (_theMessage == "IsOutstandingActions")
                    {
                        DialogHelper.ShowLoading("\n\n The Outstanding actions are being downloaded to your mobile \n\n Please Wait");
                        await Task.Delay(4000);
                    }
                    // Any text other than the two outstanding-action markers counts as a progress
                    // step and is shown inside the message.
                    if (_theMessage != "IsOutstandingActions" && _theMessage != "IsEndOutstandingActions")
                    {
                        DialogHelper.ShowLoading("\n\n The SETUP on the web has changed and these changes are being updated onto your mobile device. \n\n  " + _theMessage + "\n\nPlease Wait");
                        await Task.Delay(2000);
                    }
                }
            }

        }

        private async void Tapped_Handler(object sender, EventArgs e)
        {
            // The sender must be a string key. Any other object makes this cast throw before any
            // branch runs.
            string _TappedKey = (string)sender;





            #region "WebView"

            if (_TappedKey == "webpage")
            {
                using (FileHelper _file = new FileHelper())
                using (LocalDB _localDB = new LocalDB())

                    _file.WriteText(" Attantion of Admin.... The App Name: " + App.AppTitle + ", User Name: " + _localDB.GetUser().Name + " The webpage was clicked..", "QuaveVan/LoginPage/Tapped_Handler() 'webpage' was clicked..");

                await System.Threading.Tasks.Task.Delay(600);
                // The address comes from the "StrPageWeb" setting. With the default empty string
                // the Uri constructor throws.
                Device.OpenUri(new Uri(Settings.Get("StrPageWeb", "")));
                return;
            }



            #endregion


#region "Error Message"

if (_TappedKey == "Error Message")
{
    using (FileHelper _file = new FileHelper())
    using (LocalDB _localDB = new LocalDB())

        _file.WriteText(" Attantion of Admin.... The App Name: " + App.AppTitle + ", User Name: " + _localDB.GetUser().Name + " The error message was clicked.", "QuaveVan/LoginPage/Tapped_Handler() 'message' was clicked..");


    // The four keys are reset to white and normal scale before the page spins. Their colours are
    // restored at the end.
    LBLPinkKey.BackgroundColor = Color.White;
    LBLBlueKey.BackgroundColor = Color.White;
    LBLRedKey.BackgroundColor = Color.White;
    LBLYellowKey.BackgroundColor = Color.White;
    LBLPinkKey.ScaleTo(1, 100, Easing.Linear);
    LBLBlueKey.ScaleTo(1, 100, Easing.Linear);
    LBLRedKey.ScaleTo(1, 100, Easing.Linear);
    LBLYellowKey.ScaleTo(1, 100, Easing.Linear);

    await System.Threading.Tasks.Task.Delay(1000);
    // Only the last rotation is awaited, so the reset below waits for that call alone.
    this.RotateTo(2600, 3000);
    this.RotateTo(0, 1200, Easing.SpringIn);
    this.RotateTo(2600, 3000);
    this.RotateTo(0, 1200, Easing.SpringIn);
    await this.RotateTo(2600, 3000);

    // The control labels are hidden and emptied, and their text colour is set back to white.
    LBLPinkControl.IsVisible = false;
    LBLBlueControl.IsVisible = false;
    LBLRedControl.IsVisible = false;
    LBLYellowControl.IsVisible = false;
    LBLPinkControl.TextColor = Color.White;
    LBLBlueControl.TextColor = Color.White;
    LBLRedControl.TextColor = Color.White;
    LBLYellowControl.TextColor = Color.White;

    LBLPinkControl.Text = "";
    LBLBlueControl.Text = "";
    LBLRedControl.Text = "";
    LBLYellowControl.Text = "";

    LBLPinkKey.BackgroundColor = Color.FromHex( "#ff52d0");
    LBLBlueKey.BackgroundColor = Color.FromHex("#4a98f7");
    LBLRedKey.BackgroundColor = Color.FromHex("#ff6262");
    LBLYellowKey.BackgroundColor = Color.FromHex("#ffe28c");

    return;
}


#endregion



#region "Sync"

            if (_TappedKey == "Sync")
            {


                // Uses GetUser()?.Name, so a device with no stored user can still log the tap.
                using (FileHelper _file = new FileHelper())
                using (LocalDB _localDB = new LocalDB())

                    _file.WriteText(" Attantion of Admin.... The App Name: " + App.AppTitle + ", User Name: " + _localDB.GetUser()?.Name + " The sync button was clicked..", "QuaveVan/LoginPage/Tapped_Handler() 'Sync' was clicked..");



                // Each step waits a fixed time so its message can be read. A sync therefore takes
                // at least 6 seconds of waiting before Sync.Start runs.
                DialogHelper.ShowLoading("", "Checking Connectivity..");
                await System.Threading.Tasks.Task.Delay(2000);
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    
                    DialogHelper.ShowLoading("", "Verifying online status..");

                    await System.Threading.Tasks.Task.Delay(2000);
                    //test if the site is open

                    if (CrossHelper.IsTestWebsites())
                    {
                        DialogHelper.ShowLoading("", "Getting available updates please wait..");
                        await Task.Delay(2000);
                        // The detector is passed to Sync, so progress and failures appear in the
                        // same loading dialog.
                        ChagesDetector _dedector = new ChagesDetector();
                        Sync _Sychronise = new Sync(_dedector);
                        await _Sychronise.Start();
                        await Task.Delay(2000);
                        DialogHelper.HideLoading();
                        //UPDATE the username with session information
                        Label_Username.Text = new LocalDB().GetUser().Name;
                        // The page changes only after the sync has finished and the stored user
                        // name has been copied to the label.
                        Application.Current.MainPage = new Page_Home();

                    }
                    else
                    {
                        // The device is online but the server check failed, so nothing is synced
                        // and the page stays as it is.
                        DialogHelper.ShowLoading("", "The server is down, please try again later..");
                        await Task.Delay(2000);
                        DialogHelper.HideLoading();
                    }

                }
                else
                {
                    DialogHelper.ShowLoading("","No online connection, please try again when you have connectivity..");
                    await Task.Delay(2000);
                    DialogHelper.HideLoading();
                }
                return;
            }



            #endregion


            #region "Login"

            if (_TappedKey == "Login")
            {
                using (FileHelper _file = new FileHelper())
                using (LocalDB _localDB = new LocalDB())

                    _file.WriteText(" Attantion of Admin.... The App Name: " + App.AppTitle + ", User Name: " + _localDB.GetUser()?.Name + " The login button was clicked..", "QuaveVan/LoginPage/Tapped_Handler() 'Login' was clicked..");

                DialogHelper.ShowLoading("", "Logging in to system..");
                await System.Threading.Tasks.Task.Delay(2000);
                // Starts false, so every path that does not match stays on this page.
                bool _IsValid = false;

                try
                {
                    LocalDB _local = new LocalDB();
                    User _user = _local.GetUser();
                    // With no stored user the branch shows no message and falls through to the
                    // HideLoading below.
                    if (_user != null)
                        if (_user.UserName == EntryFor_Username.Text && _user.Password == EntryFor_Password.Text)
                        {
                            _IsValid = true;
                            await Task.Delay(1000);
                        }
                        else
                        {
                            DialogHelper.ShowLoading("", "Invalid credentials, please try again..");
                            await Task.Delay(2000);
                            DialogHelper.HideLoading();
                        }
                    // A match is exact and case-sensitive on both the user name and the password.
                    if (_IsValid) Application.Current.MainPage = new Page_Home();


                }
                catch (Exception)
                {
                    DialogHelper.ShowLoading("", "The login attempt was unsuccessful. Please try again.");
                    await Task.Delay(2000);
                    DialogHelper.HideLoading();

                }

                // Runs on every path, so the dialog is always closed before the method returns.
                DialogHelper.HideLoading();
                return;

            }
            #endregion


            #region "Clear Form"

            if (_TappedKey == "Clear Form")
            {

                using (FileHelper _file = new FileHelper())
                using (LocalDB _localDB = new LocalDB())

                    _file.WriteText(" Attantion of Admin.... The App Name: " + App.AppTitle + ", User Name: " + _localDB.GetUser().Name + " The clear form button was clicked..", "QuaveVan/LoginPage/Tapped_Handler() 'Clear Form' was clicked..");


                    // Also re-enables both entries and puts focus back on the user name, so typing
                    // can start again straight away.
                    EntryFor_Username.Text = "";
                    EntryFor_Password.Text = "";

                    EntryFor_Username.Focus();
                    EntryFor_Username.IsEnabled = true;
                    EntryFor_Password.IsEnabled = true;

                
            }

            #endregion
        }



        /// <summary>
        /// _IsTop picks the edge. _Milliseconds is how long the frame stays in view between the two
        /// 900 ms slides.
        /// </summary>
        async Task ShowNotify(bool _IsTop, bool _IsVisible, string _Color, string _Content ,int _Milliseconds)
        {
            if (_IsTop == true)
            {
                FrameFor_Notify.VerticalOptions = LayoutOptions.StartAndExpand;
                // From the top, the frame starts 300 units above its slot and TranslateTo(0, 300)
                // moves it down into view. TranslateTo(0, -300) then moves it 600 units up, out of
                // view.
                FrameFor_Notify.Margin = new Thickness(0, -300, 0, 0);
                FrameFor_Notify.IsVisible = _IsVisible;
                FrameFor_Notify.BackgroundColor = Color.FromHex(_Color);
                LblFor_Notify.Text = _Content;
                await FrameFor_Notify.TranslateTo(0, 300, 900, Easing.CubicInOut);
                await Task.Delay( _Milliseconds );
                await FrameFor_Notify.TranslateTo(0, -300, 900, Easing.CubicInOut);
                FrameFor_Notify.IsVisible = false;
            }
            else
            {
                // From the bottom, the frame starts 300 units below its slot. It slides to 10 and
                // then back to 300 before it is hidden.
                FrameFor_Notify.VerticalOptions = LayoutOptions.EndAndExpand;
                FrameFor_Notify.Margin = new Thickness(0, 300, 0, 0);
                FrameFor_Notify.IsVisible = _IsVisible;
                FrameFor_Notify.BackgroundColor = Color.FromHex(_Color);
                LblFor_Notify.Text = _Content;
                await FrameFor_Notify.TranslateTo(0, 10, 900, Easing.CubicInOut);
                await Task.Delay( _Milliseconds );
                await FrameFor_Notify.TranslateTo(0, 300, 900, Easing.CubicInOut);
                FrameFor_Notify.IsVisible = false;
            }

        }
    }


}
