/*
 * Handles the login page's UI events: a hidden rapid-tap gesture that opens a system-info menu,
 * that menu's actions (return home, data deletion, reset, diagnostics upload, live/beta
 * switching), the activation and guest-start screens, a display-name popup, recovery-mode choices
 * and focus-driven layout shifts. The handlers share state with the rest of the partial class:
 * NumberOfTaps and LastTap for the tap counter, IsUploading between the upload button and the
 * connectivity listener, Remember between the switch and the display-name popup, and the PageVm
 * and BaseVm view models that feed the bound screens. Screens swap by sliding GFor_Main sideways
 * and fading GFor_Menu in, and the reverse on return.
 */
using System;
using Xamarin.Forms;
using Xamarin.Essentials;
using QuaveVan.Model;
using System.Threading.Tasks;
using QuaveVan.Common;
using System.Linq;
using System.Collections.Generic;
using QuaveVan.ViewModel;

namespace QuaveVan.View
{
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// Counts rapid taps on the version label. A tap within 1000 ms of the previous one (or the
        /// very first tap, when LastTap is null) adds one to NumberOfTaps. When a tap arrives and
        /// the count already stands at 19, the menu opens instead, so from a count of 0 it takes 20
        /// quick taps. A gap of a second or more restarts the count at 1, treating that tap as the
        /// first.
        /// </summary>
        private async void LblFor_AntAds_Tapped(object sender, EventArgs e)
        {
            if (!LastTap.HasValue || (DateTime.Now - LastTap.Value).TotalMilliseconds < 1000)
            {
                if (NumberOfTaps == 19)
                {
                    using (LocalDB sdb = new LocalDB())
                    {
                        // The stored service address has trailing whitespace trimmed and a space
                        // plus two newlines appended; with no stored setting or a blank address
                        // the URL stays empty.
                        string URL = (sdb.GetServiceAdress() != null && !string.IsNullOrWhiteSpace(sdb.GetServiceAdress().Address)) ? sdb.GetServiceAdress().Address.TrimEnd() + " \n\n" : "";
                        // Only saved audits whose Status is "N" count as awaiting upload.
                        List<LSaved_Audit> lSaved_Audits = sdb.GetAllLSaved_Audits().Where(p => p.Status == "N").Select(p => p).ToList();
                        int AllAuditsCount = sdb.GetCountOfAudits();
                        LUser LUser = sdb.GetUser();

                        PageVm.TitleForSysInfo = PageVm.AppTitle;
                        PageVm.SubTitleForSysInfo = "Version: " + App.VersionNumber_OnClient;

                        PageVm.LblForSys00 = "Setup";
                        // Setup shows "Exist" whenever at least one audit is stored, whatever its
                        // status.
                        PageVm.LblForSys00_ = AllAuditsCount > 0 ? "Exist" : "Doesn't exist" ?? "";

                        PageVm.LblForSys01 = "Last User";
                        // Falls back to "N/A" when there is no stored user or its UserID is zero
                        // or negative.
                        PageVm.LblForSys01_ = ((LUser != null && LUser.UserID > 0) ? LUser.Name : "N/A") ?? "";

                        PageVm.LblForSys02 = "Awaiting Upload";
                        PageVm.LblForSys02_ = ((lSaved_Audits != null && lSaved_Audits.Count() > 0) ? lSaved_Audits.Count().ToString() : "0") ?? "";

                        PageVm.DescForSysInfo = "Url: " + ((!string.IsNullOrWhiteSpace(URL)) ? URL : "");

                        // The menu is made visible at opacity 0 before the slide so the fade runs
                        // from transparent. With App.DeviceType true the main grid moves a fixed
                        // 300 units; otherwise it moves by App.CurrentWidth. The main grid is
                        // hidden only after both animations have finished.
                        if (App.DeviceType)
                        {
                            GFor_Menu.IsVisible = true;
                            GFor_Menu.Opacity = 0;

                            await GFor_Main.TranslateTo(300, 0, 900, Easing.CubicIn);
                            await GFor_Menu.FadeTo(1, 500, Easing.CubicIn);

                            GFor_Main.IsVisible = false;
                        }
                        else
                        {
                            GFor_Menu.IsVisible = true;
                            GFor_Menu.Opacity = 0;

                            await GFor_Main.TranslateTo(App.CurrentWidth, 0, 900, Easing.CubicIn);
                            await GFor_Menu.FadeTo(1, 500, Easing.CubicIn);

                            GFor_Main.IsVisible = false;
                        }
                        // Once the menu has opened, another full run of rapid taps is needed to
                        // open it again.
                        NumberOfTaps = 0; //Reset taps regardless of desired functionality
                        LastTap = null;
                    }
                }
                else
                {
                    NumberOfTaps += 1;
                    LastTap = DateTime.Now;
                }
            }
            else
            {
                NumberOfTaps = 1;
                LastTap = DateTime.Now;
            }
        }
        /// <summary>
        /// Remember is read later by the display-name popup to set the stored user's RememberMe.
        /// Both entries lose focus and the mini menu collapses so the toggle leaves the form
        /// settled.
        /// </summary>
        private void SwitchForRememberMe_Toggled(object sender, ToggledEventArgs e)
        {
            Remember = e.Value;

            EntryFor_Password.Unfocus();
            EntryFor_Username.Unfocus();
            ExpanderFor_MiniMenu.IsExpanded = false;
        }
        /// <summary>
        /// IsUploading is raised first so that a connectivity drop during the upload is sent by
        /// Connectivity_ConnectivityChanged to MethodFor_UploadProcessException.
        /// </summary>
        private async void SPanelFor_BtnFor_Upload_Clicked(object sender, EventArgs e)
        {
            try
            {
                IsUploading = true;

                if (!App.IsConnected)
                {
                    // With no connection the shared upload-failure path runs with an empty message
                    // and location, and the dialog is never shown.
                    MethodFor_UploadProcessException("", "");
                    return;
                }

                // The wait dialog is shown before UploadProcess starts so the user sees progress
                // while photos go up.
                await FuncForCustomDialog(true, "Uploading Please Wait!..", "Uploading Assessments this could take some minutes depending on the number of photos being uploaded");
                UploadProcess();
            }
            catch (Exception ex)
            {
                // On failure the loading indicator is hidden and the message is written to the log
                // file, tagged with this handler's name.
                DialogHelper.HideLoading();
                using (FileHelper fh = new FileHelper()) fh.WriteText(ex.Message, "LoginPage/SPanelFor_BtnFor_Upload_Clicked");
            }
            IsUploading = false;
        }
        /// <summary>
        /// App.IsConnected becomes true only for full internet access; any other NetworkAccess
        /// level counts as disconnected.
        /// </summary>
        private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                App.IsConnected = true;

                //If user has manually stoped uploading
                if (!IsUploading)
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Touches a control, so the change is posted to the main thread.
                        ImgFor_Login.IsEnabled = true;
                    });
            }
            else
            {
                App.IsConnected = false;

                //Oher wise goes to login and throws an error that is already saved;
                if (IsUploading)
                    MethodFor_UploadProcessException("Connection drop just after user click upload this exception is exactly in UploadProcess()", "LoginPage/UploadProcess()");
            }
        }

        #region EVENTS STUFF
        /// <summary>
        /// Returns from the menu to the login view: clears the username, hides the menu, shows the
        /// main grid and slides it back to x = 0, undoing the offset from the tap handler.
        /// </summary>
        private async void ImgFor_MenuToLogin_Tapped(object sender, EventArgs e)
        {
            EntryFor_Username.Text = "";

            if (App.DeviceType)
            {
                GFor_Menu.IsVisible = false;
                GFor_Menu.Opacity = 0;

                GFor_Main.Opacity = 1;
                GFor_Main.IsVisible = true;
            }
            else
            {
                GFor_Menu.IsVisible = false;
                GFor_Menu.Opacity = 0;

                GFor_Main.Opacity = 1;
                GFor_Main.IsVisible = true;
            }

            await GFor_Main.TranslateTo(0, 0, 900, Easing.CubicInOut);
        }
        /// <summary>
        /// Returning true consumes the hardware back press, so the page cannot be left this way;
        /// the base call's result is not used.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();
            return true;
        }
        private async void ListViewFor_Menu_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing SelectedItem below raises this event again with a null item; this return
            // stops that second pass.
            if (e.SelectedItem == null) return;

            try
            {
                LMenu item = e.SelectedItem as LMenu;
                // Clearing the selection lets the same menu entry be picked again next time.
                ListViewFor_Menu.SelectedItem = null;

                // Dispatches on the menu item's Keyword; a keyword matching no case does nothing.
                // Exceptions not handled in a case end at the outer catch without any message.
                switch (item.Keyword)
                {
                    case "Home":
                        EntryFor_Username.Text = "";

                        if (App.DeviceType)
                        {
                            GFor_Menu.IsVisible = false;
                            GFor_Menu.Opacity = 0;

                            GFor_Main.Opacity = 1;
                            GFor_Main.IsVisible = true;
                        }
                        else
                        {
                            GFor_Menu.IsVisible = false;
                            GFor_Menu.Opacity = 0;

                            GFor_Main.Opacity = 1;
                            GFor_Main.IsVisible = true;
                        }
                        await GFor_Main.TranslateTo(0, 0, 900, Easing.CubicInOut);

                        break;

                    case "Delete Setup Data":
                        try
                        {
                            // DisplayAlert returns true only for the accept button, so data is
                            // deleted only on Confirm.
                            if (await DisplayAlert("Delete Setup Data", "\nIf you wish to delete Setup Data, select CONFIRM otherwise select CANCEL", "Confirm", "Cancel"))
                            {
                                DeleteSetupData();
                            }
                        }
                        catch (Exception ex)
                        {
                            await DisplayAlert("Exception occurred", "Detail of the exception is : " + ex, "OK");
                        }
                        break;

                    case "Delete Saved Data":
                        try
                        {
                            if (await DisplayAlert("Delete Saved Data", "\nIf you wish to delete Saved Data, select CONFIRM otherwise select CANCEL", "Confirm", "Cancel"))
                            {
                                DeleteSavedData();
                            }
                        }
                        catch (Exception ex)
                        {
                            await DisplayAlert("Exception occurred", "Detail of the exception is : " + ex, "OK");
                        }
                        break;

                    case "Reset Application":
                        if (await DisplayAlert("Reset Application", "\nIf you wish to reset the Application, select CONFIRM otherwise select CANCEL", "Confirm", "Cancel"))
                        {
                            DeleteAll();
                        }
                        break;

                    case "Send Diagnostic Data":
                        // The stream FileHelper returns for "admin" is uploaded under the name
                        // "LocalDb". A success notice appears only when the result is exactly
                        // "Success"; any other result shows nothing, and an exception shows a red
                        // failure notice.
                        if (await DisplayAlert("Send Diagnostic Data", "If you wish to send the diagnostic Data to Fabrikam select CONFIRM otherwise select CANCEL", "Confirm", "Cancel"))
                        {
                            try
                            {
                                await NotificationManager(true, "#008000", "", "Collecting DATA Please Wait...", true, 2000);
                                FileHelper fh = new FileHelper();
                                string sUploadResult = await UploadImage(fh.GetStream("admin"), "LocalDb");
                                if (sUploadResult == "Success") await NotificationManager(true, "#008000", "", "Upload Result : Success", true, 2000);
                            }
                            catch (Exception)
                            {
                                await NotificationManager(true, "#ff0000", "", "Upload Result : Fail", true, 2000);
                            }
                        }
                        break;

                    // Clears all data without asking, then opens the activation flow by calling
                    // its handler directly with null arguments.
                    case "Enter Activation Code":
                        DeleteAll();
                        BtnFor_ActivateApp_Tapped(null, null);
                        break;

                    case "Mode":
                        // The current mode is inferred by comparing the active URL with the beta
                        // URL; anything else is reported as Live.
                        string CurrentMode = App.WebServiceUrl == App.WebServiceUrl_Beta ? "Beta" : "Live";
                        // The sheet has no cancel or destroy button; dismissing it yields neither
                        // "Live" nor "Beta", so nothing changes.
                        string selectedMode = await DisplayActionSheet("You are currently connected to the: " + CurrentMode + ", Please select target system", null, null, "Live", "Beta");

                        if (selectedMode == "Live")
                        {
                            // Choosing Live when already off the beta URL returns at once without
                            // changing anything.
                            if (App.WebServiceUrl != App.WebServiceUrl_Beta) return;

                            string ChangedMode = await DisplayActionSheet("Are you sure you want to change to Live Mode? Warning, this will clear your current data on this mobile.", null, null, "Yes", "No");
                            if (ChangedMode == "Yes")
                            {
                                // Saved navigation parameters and the local database file are
                                // cleared before the URL changes, so no data from the other system
                                // is carried across.
                                NavParams.ClearSavedNavParams();
                                new FileHelper().Delete("DeleteDb");
                                // The live branch sets a fixed address and, unlike the beta
                                // branch, stores no ServiceSetting and keeps the menu on screen.
                                App.WebServiceUrl = "https://transfer.example/api/";
                                await DisplayAlert("Mode Changed to Live", "", "OK");
                                LblFor_AntAds.Text = "v " + App.VersionNumber_OnClient + " - Live";
                            }
                        }
                        else if (selectedMode == "Beta")
                        {
                            string ChangedMode = await DisplayActionSheet("Are you sure you want to change to Beta Mode? Warning, this will clear your current data on this mobile.", null, null, "Yes", "No");
                            if (ChangedMode == "Yes")
                            {
                                NavParams.ClearSavedNavParams();
                                new FileHelper().Delete("DeleteDb");
                                App.WebServiceUrl = App.WebServiceUrl_Beta;
                                using (LocalDB sdb = new LocalDB())
                                    sdb.AddServiceSetting(new ServiceSetting() { Address = App.WebServiceUrl.ToLower().TrimEnd(), Name = "SelmeNo mode changed to Beta" });

                                await DisplayAlert("Mode Changed to Beta", "", "OK");
                                LblFor_AntAds.Text = "v " + App.VersionNumber_OnClient + " - Beta";

                                // After switching to beta the page returns to the login view, as
                                // the Home entry does.
                                if (App.DeviceType)
                                {
                                    GFor_Menu.IsVisible = false;
                                    GFor_Menu.Opacity = 0;

                                    GFor_Main.Opacity = 1;
                                    GFor_Main.IsVisible = true;
                                }
                                else
                                {
                                    GFor_Menu.IsVisible = false;
                                    GFor_Menu.Opacity = 0;

                                    GFor_Main.Opacity = 1;
                                    GFor_Main.IsVisible = true;
                                }
                                await GFor_Main.TranslateTo(0, 0, 900, Easing.CubicInOut);
                            }
                        }

                        break;
                }
            }
            catch { }
        }
        private void BtnFor_CustomDialogOk_Clicked(object sender, EventArgs Args)
        {

        }
        #endregion

        #region Activation Screen Events
        /// <summary>
        /// Moves the activation flow from the welcome panel to the step-info panel.
        /// </summary>
        private void BtnFor_ContinueAsGuest_Tapped(object sender, EventArgs Args)
        {
            BaseVm.ActivationWelcome = false;
            BaseVm.ActivationStepInfo = true;
        }
        private async void BtnFor_StartAsGuest_Clicked(object sender, EventArgs Args)
        {
            // Free mode is set before the connection check, so these flags stay set even when the
            // offline alert is shown and nothing else runs.
            App.IsFreeMode = true;
            BaseVm.IsFreeMode = true;
            BaseVm.ActivationStepInfo = false;
            if (!App.IsConnected)
            {
                await DisplayAlert("No WIFI Signal", "\n Sorry but you do not have a signal so we cannot download the setup. Please ensure you have internet connection to continue", "Continue");
            }

            // Checked again after the alert; with no connection the rest of the guest setup is
            // skipped.
            if (App.IsConnected)
            {
                using (LocalDB ctx = new LocalDB())
                {
                    App.IsVerifyMode = true;

                    App.IsFreeMode = true;
                    BaseVm.IsFreeMode = true;
                    BaseVm.IsActivationOn = false;
                    BaseVm.ActivationStep2 = false;
                    // A fixed access code is assigned for free mode.
                    BaseVm.AccessCode = "7655D68D";
                    // luser is replaced with the built-in guest account when there is none or it is already a
                    // guest. A stored non-guest user is kept and still activated in free mode.
                    if (luser == null || luser.IsGuest)
                    {
                        // The guest account's Name and Password match the values later placed in
                        // the hidden username and password entries.
                        luser = new LUser()
                        {
                            IsGuest = true,
                            cDisplay_name = "FREEMODE",
                            IsAutoLogoutTimerOn = true,
                            Name = "audits",
                            Password = "audits",
                            RememberMe = true,
                            Rules = "{\"name\":\"FREEMODE\",\"props\":[{\"isActive\":true}]}",
                            title = "Free",
                            UserNotify = "Please Activate to start Premium version",
                        };

                        // All stored users are removed so the guest becomes the only stored user.
                        ctx.DeleteAllUsers();
                        ctx.AddUser(luser);
                    }

                    MethodForActivateApp(true);
                    // The entries are filled with the guest credentials and then hidden, so the
                    // login form can proceed without the user typing anything.
                    EntryFor_Username.Text = "audits";
                    EntryFor_Password.Text = "audits";
                    EntryFor_GuestEmail.Text = "audits";
                    EntryFor_GuestFullName.Text = "audits";

                    LblFor_GuestModeMessage.IsVisible = true;
                    LblFor_YourName.IsVisible = false;
                    EntryFor_Username.IsVisible = false;
                    LblFor_Password.IsVisible = false;
                    EntryFor_Password.IsVisible = false;

                    // The switch is enabled but hidden along with its label, so the guest's
                    // RememberMe setting stays as stored.
                    SwitchForRememberMe.IsEnabled = true;

                    SwitchForRememberMe.IsVisible = false;
                    LblFor_RememberMe.IsVisible = false;

                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        PageVm.IsMiniMenuOn = true;

                        // The app bar is made visible before fading so the fade is seen; the work
                        // is posted to the main thread.
                        FrmFor_AppBar.IsVisible = true;
                        await FrmFor_AppBar.FadeTo(1, 1000, Easing.CubicIn);
                    });
                }
            }
        }
        /// <summary>
        /// Switches from the info panel to activation step 2, sets the prompt texts, focuses and
        /// highlights the first text box, and leaves free mode.
        /// </summary>
        private void BtnFor_GotoActivation_Clicked(object sender, EventArgs Args)
        {
            BaseVm.ActivationStepInfo = false;

            BaseVm.ActivationStep2 = true;
            BaseVm.IsActivationOn = true;

            BaseVm.Title = "Wellcome";
            BaseVm.Lbl00 = "";
            BaseVm.Lbl01 = "";
            BaseVm.Lbl02 = "";

            BaseVm.ActivationStep2 = true;
            BaseVm.Lbl00 = "Please enter your Dravinix Customer Number below to Connect to your Web Application";
            BaseVm.Lbl01 = "Select Continue";
            BaseVm.Lbl02 = "";
            BaseVm.TBox001Focused = true;
            BaseVm.TBox001Color = "#fcb569";

            App.IsFreeMode = false;
            BaseVm.IsFreeMode = false;
        }
        #endregion

        #region DisplayNamePopup Events
        /// <summary>
        /// The username must be non-blank and the password non-empty (whitespace is accepted), and
        /// then the display name must be non-blank. The stored user gets the new display name and
        /// the Remember value from the switch. When no user is stored nothing happens and no
        /// message is shown. After saving, navigation goes to the event page when App.IsEventModeOn
        /// is set, otherwise to the audit flow.
        /// </summary>
        private async void BtnFor_DisplayNamePopUpContinue_Clicked(object sender, EventArgs Args)
        {
            if (!string.IsNullOrWhiteSpace(EntryFor_Username.Text) && !string.IsNullOrEmpty(EntryFor_Password.Text))
            {
                if (!string.IsNullOrWhiteSpace(TbxFor_DisplayNamePopUp.Text))
                {
                    using (LocalDB sdb = new LocalDB())
                    {
                        LUser user = sdb.GetUser();
                        if (user != null)
                        {
                            user.RememberMe = Remember;
                            user.cDisplay_name = TbxFor_DisplayNamePopUp.Text;
                            user.RememberMe = Remember;
                            sdb.UpdateUser(user);

                            TbxFor_DisplayNamePopUp.Unfocus();

                            ImgFor_Login.IsEnabled = true;

                            if (App.IsEventModeOn) //event models check is here
                                NavigateToEventPage();
                            else
                                AuditNavigationProcess();
                        }
                    }
                }
                else
                {
                    await NotificationManager(false, "#FF0000", "", "Please add name and try again!...", true, 2000);
                }
            }
            else
            {
                await NotificationManager(false, "#FF0000", "", "Please check your user name and password", true, 2000);
            }
        }
        #endregion

        #region Recovery Popup Events
        /// <summary>
        /// Accepting recovery clears the saved navigation parameters and opens SurveyLevel1 as the
        /// new root page. The short delay lets the loading indicator render before the page is
        /// replaced.
        /// </summary>
        private async void BtnFor_RecoveryModeOK_Tapped(object sender, EventArgs Args)
        {
            NavParams.ClearSavedNavParams();
            BaseVm.IsRecoveryModeOn = false;
            DialogHelper.ShowLoading("Loading...");
            await Task.Delay(60);

            Application.Current.MainPage = new SurveyLevel1(false);
        }
        /// <summary>
        /// Declining recovery hides the popup, awaits the "RecoveryClear" step, and then continues
        /// exactly as a tap on the login image would.
        /// </summary>
        private async void BtnFor_IgnoreRecoveryMode_Tapped(object sender, EventArgs Args)
        {
            BaseVm.IsRecoveryModeOn = false;
            await ProcessManager.Defaulter("RecoveryClear");
            ImgFor_Login_Clicked(null, null);
        }
        #endregion

        #region Touch Effects
        /// <summary>
        /// With App.DeviceType true, focusing a field moves the form up from grid row 3 to row 2;
        /// the matching unfocus handler moves it back. The mini menu is collapsed so it does not
        /// cover the form.
        /// </summary>
        private void TbxFor_Username_Focused(object sender, FocusEventArgs e)
        {
            if (App.DeviceType)
                Grid.SetRow(GFor_FormsWrapper, 2);

            ExpanderFor_MiniMenu.IsExpanded = false;
        }
        private void TbxFor_Username_UnFocused(object sender, FocusEventArgs e)
        {
            if (App.DeviceType)
                Grid.SetRow(GFor_FormsWrapper, 3);
        }
        /// <summary>
        /// Same layout shift and menu collapse as the username field, applied to the password
        /// field.
        /// </summary>
        private void TbxFor_Password_Focused(object sender, FocusEventArgs e)
        {
            if (App.DeviceType)
                Grid.SetRow(GFor_FormsWrapper, 2);

            ExpanderFor_MiniMenu.IsExpanded = false;
        }
        private void TbxFor_Password_UnFocused(object sender, FocusEventArgs e)
        {
            if (App.DeviceType)
                Grid.SetRow(GFor_FormsWrapper, 3);
        }
        #endregion
    }
}
