/*
 * Handles activating the app with a code on the login page, plus the eight single-character entry
 * boxes that collect that code and the buttons that open and cancel the activation panel.
 * BtnFor_ActivateApp_Tapped switches to non-free mode and shows the code step, and
 * BtnFor_ActivationBack_Tapped clears the boxes and returns to free mode. The activation method
 * sends the code and a device description to ServicesManager.GetRerify and reads the reply as an
 * error notice, a failure or the web service base URL. With a URL, it downloads the app settings,
 * replaces the local settings store and rebuilds the view models and bindings. It then either
 * shows the username/password form or hands off to MethodForEnterTheSystemByWorkdayAssertion when
 * the settings ask for SSO.
 */
using QuaveVan.Common;
using QuaveVan.Model;
using QuaveVan.ViewModel;
using System;
using System.Linq;
using System.Net.Http;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace QuaveVan.View
{
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// Being async void, nothing can await this method or see its exceptions, so the catch at
        /// the end does all failure handling: it only hides the loading dialog, leaving the page in
        /// whatever state it had reached. The employee ID and pass key are used only on the
        /// IsAzureSSO path.
        /// </summary>
        private async void ActivateAppForWorkdayAssertion(bool _IsFreeMode, string _ActivationCode, string _EmployeeID, string _PassKey)
        {
            try
            {
                // In free mode the activation panel flags are cleared on the UI thread; the same
                // block runs again after the loading dialog appears and once more after BaseVm is
                // replaced.
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (_IsFreeMode)
                    {
                        BaseVm.IsActivationOn = false;
                        BaseVm.ActivationStep2 = false;
                    }
                });

                // Kept as the code that is sent to the service and later stored as
                // BaseVm.AccessCode and as the ServiceSetting name.
                string MergedAccessCodes = _ActivationCode;

                //show loading
                QuaveVan.Common.DialogHelper.ShowLoading("Processing...");

                //for showing loading
                await System.Threading.Tasks.Task.Delay(100);

                // Cleared again after the delay, since the loading dialog can run between the
                // first dispatch and this point.
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (_IsFreeMode)
                    {
                        BaseVm.IsActivationOn = false;
                        BaseVm.ActivationStep2 = false;
                    }
                });

                // Activation needs the service, so offline the loading dialog is hidden and the
                // exception popup is shown instead; nothing is stored.
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    QuaveVan.Common.DialogHelper.HideLoading();

                    GFor_ExceptionPopupBg.IsVisible = true;
                    GFor_ExceptionPopup.IsVisible = true;
                    LblFor_ExceptionPopupTitle.Text = "No Internet!";
                    TBlFor_ExceptionPopupContent002.Text = "Sorry but you need an Internet Connection to use this System for the first time. We need to download the Setup.";
                }
                else
                {
                    ServicesManager ctx_ServicesManager = new ServicesManager();

                    // The second argument joins Platform, Model, Name, Idiom and Version with '|'
                    // characters. The third is the literal "IsSmilator" on a virtual device and
                    // otherwise the DeviceIDTracker ID, so emulators all send the same identifier.
                    string FlagResponse = await ctx_ServicesManager.GetRerify(MergedAccessCodes, DeviceInfo.Platform + "|" + DeviceInfo.Model + "|" + DeviceInfo.Name + "|" + DeviceInfo.Idiom + "|" + DeviceInfo.Version, (DeviceInfo.DeviceType == DeviceType.Virtual ? "IsSmilator" : (new DeviceIDTracker()).GetDeviceID()), AppInfo.PackageName??"", AppInfo.VersionString);

                    // An empty or whitespace reply counts as a rejected code and goes to the
                    // incorrect-code notification below.
                    if (!string.IsNullOrWhiteSpace(FlagResponse))
                    {
                        // Any '!' in the reply marks a notice, and the first character is dropped
                        // for display, e.g. "!Code expired" shows "Code expired". The method
                        // returns with no stored state changed.
                        if (FlagResponse.Contains("!"))
                        {
                            QuaveVan.Common.DialogHelper.HideLoading();

                            GFor_ExceptionPopupBg.IsVisible = true;
                            GFor_ExceptionPopup.IsVisible = true;
                            LblFor_ExceptionPopupTitle.Text = "Notice!";
                            TBlFor_ExceptionPopupContent002.Text = FlagResponse.Substring(1);
                            return;
                        }
                        else
                        {
                            // Any other non-empty reply is taken as the service base URL, and from
                            // here the main grid is shown and the previous local data is cleared.
                            GFor_Main.Opacity = 1;
                            GFor_Main.IsVisible = true;
                            GFor_Main.IsEnabled = true;
                            BaseVm.IsActivationOn = false;

                            // The settings request below appends "DynamicGetAppSettings" straight
                            // to this value, so the reply must already end with whatever separator
                            // that path needs.
                            App.WebServiceUrl = FlagResponse;
                            App.IsFreeMode = _IsFreeMode;
                            BaseVm.IsFreeMode = _IsFreeMode;

                            // Local data is wiped before the new settings are fetched. If the
                            // download or parsing fails, the catch leaves the app with no old data
                            // and no new settings.
                            DeleteAll();

                            LocalDB LocalObj = new LocalDB();

                            //Get SettingObj from the web service
                            HttpClient ServicesHttpClient = new HttpClient();
                            // GetStringAsync throws on a failing HTTP status, which ends up in the
                            // catch at the bottom of the method.
                            var GetSettingsResponse = await ServicesHttpClient.GetStringAsync(App.WebServiceUrl + "DynamicGetAppSettings" + "?cpasskey=CPASSKEY_PLACEHOLDER");

                            // A JSON reply of "null" gives a null object; then nothing below is
                            // stored, but the UI steps after this block still run.
                            LAppSettings SApp_Setting = Newtonsoft.Json.JsonConvert.DeserializeObject<LAppSettings>(GetSettingsResponse);

                            if (SApp_Setting != null)
                            {
                                // The settings always start as not SSO-signed and carry the
                                // entered code; the SSO branch further down rewrites them if
                                // needed.
                                SApp_Setting.IsSignedByAzureSSO = false;
                                SApp_Setting.AccessCode = _ActivationCode;

                                // IsVerified is set when App.IsVerifyMode is on or the activation
                                // is not in free mode; otherwise it keeps the value from the
                                // service.
                                if (App.IsVerifyMode)
                                {
                                    SApp_Setting.IsVerified = true;
                                }

                                if (!_IsFreeMode)
                                {
                                    App.IsFreeMode = false;
                                    BaseVm.IsFreeMode = false;
                                    SApp_Setting.IsVerified = true;
                                }


                                // Whoever is remembered, and any loaded user with both a name and
                                // a password, is no longer treated as a guest once the app is
                                // activated.
                                UserObjForRemember.IsGuest = false;

                                if (luser != null && !string.IsNullOrWhiteSpace(luser.Name) && !string.IsNullOrWhiteSpace(luser.Password))
                                {
                                    luser.IsGuest = false;
                                }


                                // Deleting before adding keeps exactly one settings record in the
                                // local store.
                                LocalObj.DeleteAllAppSetting();
                                LocalObj.AddAppSettings(SApp_Setting);


                                // New view models replace the old ones. Every control bound to the
                                // previous BaseVm must be given the new instance, which the
                                // assignments after the dispatch below do.
                                PageVm = new LoginPageViewModel();
                                this.BindingContext = PageVm;

                                BaseVm = new BaseViewModel { AccessCode = MergedAccessCodes };

                                // The delegate runs later on the UI thread and reads the BaseVm
                                // field at that moment, which by then is the new instance.
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    if (_IsFreeMode)
                                    {
                                        BaseVm.IsActivationOn = false;
                                        BaseVm.ActivationStep2 = false;
                                    }
                                });

                                FrmFor_Activation.BindingContext = BaseVm;
                                FrmFor_PrivacyPolicy.BindingContext = BaseVm;
                                GFor_ExpanderButton001.BindingContext = BaseVm;
                                GFor_ExpanderButton002.BindingContext = BaseVm;
                                GFor_ActivationProcess.BindingContext = BaseVm;
                                GFor_ProgressPopupBg.BindingContext = BaseVm;
                                GFor_ProgressPopup.BindingContext = BaseVm;
                                GFor_DialogWindowBg.BindingContext = BaseVm;
                                GFor_DialogWindow.BindingContext = BaseVm;

                                // The service address is stored lower-cased with trailing
                                // whitespace trimmed, under the activation code as its name.
                                LocalObj.AddServiceSetting(new ServiceSetting { Address = App.WebServiceUrl.ToLower().TrimEnd(), Name = MergedAccessCodes });
                            }

                            // These steps run whether or not settings were parsed, and they read
                            // PageVm after it may have been replaced above.
                            LblFor_AppTitle.IsVisible = true;
                            GFor_FormsWrapper.IsVisible = true;
                            PageVm.IsMiniMenuOn = true;

                            FrmFor_AppBar.IsVisible = true;
                            await FrmFor_AppBar.FadeTo(1, 500, Easing.CubicIn);

                            // Outside free mode, when the settings do not ask for SSO, the
                            // username/password form is revealed after the logo and title fade in.
                            if (!_IsFreeMode && !SApp_Setting.IsAzureSSO)
                            {
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    await ImgFor_AntTopLogo.FadeTo(1, 500, Easing.CubicIn);
                                    await LblFor_AppTitle.FadeTo(1, 400, Easing.CubicIn);

                                    // The sizes depend on App.DeviceType: 80x80 for the login
                                    // image and 90 for the mini menu grid when it is true,
                                    // otherwise 126x127 and 110.
                                    ImgFor_Login.HeightRequest = App.DeviceType ? 80 : 126;
                                    ImgFor_Login.WidthRequest = App.DeviceType ? 80 : 127;

                                    GFor_ActivationProcess.IsVisible = false;

                                    ((ExpanderFor_MiniMenu.Content as Frame).Content as Grid).HeightRequest = App.DeviceType ? 90 : 110;

                                    LblFor_YourName.IsVisible = true;
                                    EntryFor_Username.IsVisible = true;
                                    LblFor_Password.IsVisible = true;
                                    EntryFor_Password.IsVisible = true;


                                    SwitchForRememberMe.IsEnabled = true;
                                    SwitchForRememberMe.IsVisible = true;
                                    SpnlFor_RememberMe.IsVisible = true;
                                    LblFor_RememberMe.IsVisible = true;

                                    await FrmFor_AppBar.FadeTo(1, 500, Easing.CubicIn);
                                });
                            }

                            // The SSO path stores the settings a second time, now flagged as
                            // signed by Workday assertion. It hides the credential fields and
                            // passes the employee ID and pass key to
                            // MethodForEnterTheSystemByWorkdayAssertion.
                            if (SApp_Setting != null && SApp_Setting.IsAzureSSO)
                            {
                                LocalObj.DeleteAllAppSetting();

                                SApp_Setting.IsSignedByAzureSSO = false;
                                SApp_Setting.IsSignedByWorkDayAssertion = true;

                                LocalObj.AddAppSettings(SApp_Setting);

                                EntryFor_Username.IsVisible = false;
                                EntryFor_Password.IsVisible = false;
                                SwitchForRememberMe.IsEnabled = true;
                                SwitchForRememberMe.IsVisible = false;
                                LblFor_RememberMe.IsVisible = false;
                                LblFor_AntAds.Text = "v " + App.VersionNumber_OnClient + " - © Sample Software Co.";

                                // The method returns right after this call, so the closing
                                // HideLoading call below does not run on this path.
                                MethodForEnterTheSystemByWorkdayAssertion(_EmployeeID, _PassKey);
                                return;
                            }

                        }
                    }
                    else
                    {
                        // A blank reply leaves the stored data untouched, shows an error line on
                        // the activation panel and a red notification for 4000 ms.
                        QuaveVan.Common.DialogHelper.HideLoading();
                        BaseVm.Lbl02 = "Sorry your activation code was incorrect";

                        await NotificationManager(true, "#ff0000", "", "Please check your activation code", true, 4000);
                    }
                }

                // Reached on the offline path and after the non-SSO success path, so the loading
                // dialog is hidden in both cases.
                QuaveVan.Common.DialogHelper.HideLoading();
            }
            catch (Exception ex)
            {
                QuaveVan.Common.DialogHelper.HideLoading();
            }
        }

        /// <summary>
        /// Each of the eight boxes holds one character of the code. Setting Text inside the handler
        /// raises TextChanged again, but the net result is the same: the first character typed is
        /// upper-cased and kept. Any extra character is dropped, so if the box holds "A" and the
        /// user types "b", "Ab" becomes "AB" and is trimmed back to "A".
        /// </summary>
        private void EntryFor_ActivationCode001_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The connectivity check runs first, so any change while offline, clearing included,
            // shows the no-internet popup and the text is left as typed; an empty box is otherwise
            // ignored.
            if (IsThereInternet() && EntryFor_ActivationCode001.Text.Length > 0)
            {
                BaseVm.Lbl02 = "";

                EntryFor_ActivationCode001.Text = EntryFor_ActivationCode001.Text.ToUpper();

                if (EntryFor_ActivationCode001.Text.Length > 1)
                {
                    var RemoveLastChar = EntryFor_ActivationCode001.Text.Remove(EntryFor_ActivationCode001.Text.Length - 1);

                    EntryFor_ActivationCode001.Text = RemoveLastChar;
                }
                else
                {
                    // With exactly one character the focus moves on to the next box, so typing the
                    // code flows through boxes 001 to 008.
                    EntryFor_ActivationCode002.Focus();
                }
            }
        }

        private void EntryFor_ActivationCode002_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (IsThereInternet() && EntryFor_ActivationCode002.Text.Length > 0)
            {
                BaseVm.Lbl02 = "";

                EntryFor_ActivationCode002.Text = EntryFor_ActivationCode002.Text.ToUpper();

                if (EntryFor_ActivationCode002.Text.Length > 1)
                {
                    var RemoveLastChar = EntryFor_ActivationCode002.Text.Remove(EntryFor_ActivationCode002.Text.Length - 1);

                    EntryFor_ActivationCode002.Text = RemoveLastChar;
                }
                else
                {
                    EntryFor_ActivationCode003.Focus();
                }
            }
        }

        private void EntryFor_ActivationCode003_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (IsThereInternet() && EntryFor_ActivationCode003.Text.Length > 0)
            {
                BaseVm.Lbl02 = "";

                EntryFor_ActivationCode003.Text = EntryFor_ActivationCode003.Text.ToUpper();

                if (EntryFor_ActivationCode003.Text.Length > 1)
                {
                    var RemoveLastChar = EntryFor_ActivationCode003.Text.Remove(EntryFor_ActivationCode003.Text.Length - 1);

                    EntryFor_ActivationCode003.Text = RemoveLastChar;
                }
                else
                {
                    EntryFor_ActivationCode004.Focus();
                }
            }
        }

        private void EntryFor_ActivationCode004_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (IsThereInternet() && EntryFor_ActivationCode004.Text.Length > 0)
            {
                BaseVm.Lbl02 = "";

                EntryFor_ActivationCode004.Text = EntryFor_ActivationCode004.Text.ToUpper();

                if (EntryFor_ActivationCode004.Text.Length > 1)
                {
                    var RemoveLastChar = EntryFor_ActivationCode004.Text.Remove(EntryFor_ActivationCode004.Text.Length - 1);

                    EntryFor_ActivationCode004.Text = RemoveLastChar;
                }
                else
                {
                    EntryFor_ActivationCode005.Focus();
                }
            }
        }

        private void EntryFor_ActivationCode005_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (IsThereInternet() && EntryFor_ActivationCode005.Text.Length > 0)
            {
                BaseVm.Lbl02 = "";

                EntryFor_ActivationCode005.Text = EntryFor_ActivationCode005.Text.ToUpper();

                if (EntryFor_ActivationCode005.Text.Length > 1)
                {
                    var RemoveLastChar = EntryFor_ActivationCode005.Text.Remove(EntryFor_ActivationCode005.Text.Length - 1);

                    EntryFor_ActivationCode005.Text = RemoveLastChar;
                }
                else
                {
                    EntryFor_ActivationCode006.Focus();
                }
            }
        }

        private void EntryFor_ActivationCode006_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (IsThereInternet() && EntryFor_ActivationCode006.Text.Length > 0)
            {
                BaseVm.Lbl02 = "";

                EntryFor_ActivationCode006.Text = EntryFor_ActivationCode006.Text.ToUpper();

                if (EntryFor_ActivationCode006.Text.Length > 1)
                {
                    var RemoveLastChar = EntryFor_ActivationCode006.Text.Remove(EntryFor_ActivationCode006.Text.Length - 1);

                    EntryFor_ActivationCode006.Text = RemoveLastChar;
                }
                else
                {
                    EntryFor_ActivationCode007.Focus();
                }
            }
        }

        private void EntryFor_ActivationCode007_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (IsThereInternet() && EntryFor_ActivationCode007.Text.Length > 0)
            {
                BaseVm.Lbl02 = "";

                EntryFor_ActivationCode007.Text = EntryFor_ActivationCode007.Text.ToUpper();

                if (EntryFor_ActivationCode007.Text.Length > 1)
                {
                    var RemoveLastChar = EntryFor_ActivationCode007.Text.Remove(EntryFor_ActivationCode007.Text.Length - 1);

                    EntryFor_ActivationCode007.Text = RemoveLastChar;
                }
                else
                {
                    EntryFor_ActivationCode008.Focus();
                }
            }
        }

        /// <summary>
        /// The last box has no next box to focus, so it only upper-cases and trims to one
        /// character.
        /// </summary>
        private void EntryFor_ActivationCode008_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (IsThereInternet() && EntryFor_ActivationCode008.Text.Length > 0)
            {
                BaseVm.Lbl02 = "";

                EntryFor_ActivationCode008.Text = EntryFor_ActivationCode008.Text.ToUpper();

                if (EntryFor_ActivationCode008.Text.Length > 1)
                {
                    var RemoveLastChar = EntryFor_ActivationCode008.Text.Remove(EntryFor_ActivationCode008.Text.Length - 1);

                    EntryFor_ActivationCode008.Text = RemoveLastChar;
                }
            }
        }

        /// <summary>
        /// Returns whether the device has Internet access. When it does not, the popup is also
        /// shown as a side effect, so callers need not show it themselves.
        /// </summary>
        bool IsThereInternet()
        {
            bool Result = true;

            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                Result = false;

                GFor_ExceptionPopupBg.IsVisible = true;
                GFor_ExceptionPopup.IsVisible = true;
                LblFor_ExceptionPopupTitle.Text = "No Internet!";
                TBlFor_ExceptionPopupContent002.Text = "Sorry but you need an Internet Connection to use this System for the first time. We need to download the Setup.";
                // The message is set to span two grid rows here, unlike the same popup text set in
                // the activation method.
                Grid.SetRowSpan(TBlFor_ExceptionPopupContent002, 2);
            }

            return Result;
        }

        /// <summary>
        /// Resets the activation panel to its intro step, empties all eight boxes and removes their
        /// focus. Clearing the boxes raises their TextChanged handlers, which ignore empty text
        /// when online.
        /// </summary>
        private void BtnFor_ActivationBack_Tapped(object sender, EventArgs e)
        {
            //resetting the welcome part
            BaseVm.ActivationWelcome = false;
            BaseVm.ActivationStepInfo = true;
            BaseVm.Lbl00 = "Welcome to the \nDravinix Audit Suite";
            BaseVm.ActivationStepInfo1 = false;
            BaseVm.ActivationStepInfo2 = false;
            BaseVm.ActivationStep2 = false;

            EntryFor_ActivationCode001.Text = "";
            EntryFor_ActivationCode002.Text = "";
            EntryFor_ActivationCode003.Text = "";
            EntryFor_ActivationCode004.Text = "";
            EntryFor_ActivationCode005.Text = "";
            EntryFor_ActivationCode006.Text = "";
            EntryFor_ActivationCode007.Text = "";
            EntryFor_ActivationCode008.Text = "";

            EntryFor_ActivationCode001.Unfocus();
            EntryFor_ActivationCode002.Unfocus();
            EntryFor_ActivationCode003.Unfocus();
            EntryFor_ActivationCode004.Unfocus();
            EntryFor_ActivationCode005.Unfocus();
            EntryFor_ActivationCode006.Unfocus();
            EntryFor_ActivationCode007.Unfocus();
            EntryFor_ActivationCode008.Unfocus();

            // Leaving activation puts the app back into free mode, undoing the switch made when
            // the Activate button was tapped.
            App.IsFreeMode = true;
            BaseVm.IsFreeMode = true;
        }

        /// <summary>
        /// Opens the activation code step. The labels are cleared and then set again with the
        /// prompt text, and the first code box is flagged as focused and given a highlight colour.
        /// </summary>
        private void BtnFor_ActivateApp_Tapped(object sender, EventArgs e)
        {
            BaseVm.IsActivationOn = true;

            BaseVm.Title = "Wellcome";
            BaseVm.ActivationWelcome = false;
            BaseVm.Lbl00 = "";
            BaseVm.Lbl01 = "";
            BaseVm.Lbl02 = "";

            BaseVm.ActivationStep2 = true;
            BaseVm.Lbl00 = "Please enter your Dravinix Customer Number below to Connect to your Web Application";
            BaseVm.Lbl01 = "Select Continue";
            BaseVm.Lbl02 = "";

            BaseVm.TBox001Focused = true;
            BaseVm.TBox001Color = "#fcb569";

            // Entering a code implies non-free mode until the Back button restores free mode.
            App.IsFreeMode = false;
            BaseVm.IsFreeMode = false;
        }
    }
}
