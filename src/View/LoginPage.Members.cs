/*
 * Holds the login page's shared state and the helpers its sign-in handlers call. These cover
 * start-up checks on the stored activation and service address, activation by access code, single
 * sign-on replies, admin and audit navigation, local data wipes and the sliding notice banner.
 * Single sign-on replies reach Messager, which fills the username and password boxes and hands
 * over to AutoLogin, so both routes end in the same sign-in sequence. The luser and Remember
 * fields are shared with the sign-in handlers and with ChagesDetector.DownloadServerChanges_New,
 * which reads them back through Application.Current.MainPage. Data wipes come in layers:
 * ClearLocalDb drops only the downloaded setup, DeleteSavedData drops work in progress, and
 * DeleteAll drops both plus users and settings.
 */
using QuaveVan.Common;
using QuaveVan.Model;
using QuaveVan.ViewModel;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace QuaveVan.View
{
    /// <summary>
    /// Fields and helper members of LoginPage that its other parts call.
    /// </summary>
    public partial class LoginPage : ContentPage
    {
        #region Fields
        BaseViewModel BaseVm;
        LoginPageViewModel PageVm;
        /// <summary>
        /// The user from the latest sign-in attempt, online or local. It is null until one returns
        /// and is reset to null after a failed download. Its IsGuest flag chooses the guest
        /// argument sent to the service on the next attempt.
        /// </summary>
        LUser luser;
        LUser UserObjForRemember;
        RowDefinition RuntimeRowHeight;
        bool IsUploading;
        /// <summary>
        /// Passed unchanged as the remember flag to ServicesManager.UserLogin and to
        /// CheckSercerConnectionAndRecordCount.
        /// </summary>
        bool Remember;
        int NumberOfTaps;
        DateTime? LastTap;
        #endregion

        #region Start-up
        /// <summary>
        /// A device that holds a verified settings row has been activated already.
        /// </summary>
        private bool SkipActivationProcess()
        {
            using (LocalDB ctx = new LocalDB())
            {
                // With no settings row, as on a fresh install, the device counts as not activated
                // and the method returns false.
                LAppSettings settings = ctx.GetAppSettings();
                return settings != null && settings.IsVerified;
            }
        }

        /// <summary>
        /// Opens the activation panel on its welcome step.
        /// </summary>
        private void CheckAccessMode()
        {
            // The welcome text and step are set before the panel is switched on, so the panel
            // appears already filled.
            BaseVm.Lbl00 = "Welcome to the \nDravinix Audit Suite";
            BaseVm.ActivationWelcome = true;
            BaseVm.IsActivationOn = true;
        }

        /// <summary>
        /// Restores the web service address stored by the activation.
        /// </summary>
        private void ReSetServiceAddress()
        {
            using (LocalDB ctx = new LocalDB())
            {
                ServiceSetting setting = ctx.GetServiceAdress();
                // A blank stored address leaves whatever App.WebServiceUrl already holds.
                if (!string.IsNullOrWhiteSpace(setting.Address))
                    App.WebServiceUrl = setting.Address;
            }
        }

        /// <summary>
        /// Offers the installer when the update file names a newer version than this one.
        /// </summary>
        private async void CheckForProgramUpdates()
        {
            try
            {
                // Chooses the checker and installer addresses for the running platform. Any
                // platform other than iOS and Android gets the Windows pair.
                string checker = Device.RuntimePlatform == Device.iOS ? App.Auto_UpdateChecker_iOS : Device.RuntimePlatform == Device.Android ? App.Auto_UpdateChecker_Android : App.Auto_UpdateChecker_Windows;
                string installer = Device.RuntimePlatform == Device.iOS ? App.Installer_iOS : Device.RuntimePlatform == Device.Android ? App.Installer_Android : App.Installer_Windows;

                using (HttpClient httpClient = new HttpClient())
                {
                    // Trim drops surrounding whitespace from the downloaded text so that
                    // Version.TryParse can accept it.
                    string latest = (await httpClient.GetStringAsync(checker)).Trim();

                    // The prompt appears only when both strings parse and the server's version is
                    // higher. For example, "2.5.0" against "2.4.9" prompts, while "2.4.9" against
                    // itself does not. An unparsable string on either side skips the prompt
                    // without a message. The alert is the last condition, so it is shown only when
                    // a newer version exists.
                    if (Version.TryParse(latest, out Version latestVersion) && Version.TryParse(App.VersionNumber_OnClient, out Version currentVersion) && latestVersion > currentVersion
                        && await DisplayAlert("Update", "Version " + latest + " is available. Do you want to install it now?", "Yes", "No"))
                    {
                        // Launcher hands the installer address to the system, which opens it
                        // outside the app.
                        await Launcher.OpenAsync(installer);
                    }
                }
            }
            catch (Exception ex)
            {
                // The sign-in handlers start this async void method without awaiting it, so every
                // failure, including a lost network, has to be caught here. The failure is only
                // logged, and sign-in carries on.
                using (FileHelper fio = new FileHelper()) fio.WriteText(ex.Message, "LoginPage/CheckForProgramUpdates()");
            }
        }
        #endregion

        #region Activation
        /// <summary>
        /// Sends the access code to the activation server: the guest code in free mode, otherwise
        /// the eight boxes.
        /// </summary>
        private void MethodForActivateApp(bool _IsFreeMode)
        {
            // In C# a null Text concatenates as an empty string, so an empty box shortens the code
            // instead of throwing.
            string accessCode = _IsFreeMode ? BaseVm.AccessCode :
                EntryFor_ActivationCode001.Text + EntryFor_ActivationCode002.Text + EntryFor_ActivationCode003.Text + EntryFor_ActivationCode004.Text +
                EntryFor_ActivationCode005.Text + EntryFor_ActivationCode006.Text + EntryFor_ActivationCode007.Text + EntryFor_ActivationCode008.Text;

            // The two empty strings leave the extra single sign-on arguments unset for a plain
            // code activation.
            ActivateAppForWorkdayAssertion(_IsFreeMode, accessCode, "", "");
        }

        private void FrmFor_SignInBtn_Tapped(object sender, EventArgs e)
        {
            MethodForActivateApp(false);
        }

        private void FrmFor_KeyBtn_Tapped(object sender, EventArgs e)
        {
            // The key's text comes from the tap gesture's parameter. The cast throws if that
            // parameter is not a string.
            OnLblTappedXAsync(sender, e, (string)((TappedEventArgs)e).Parameter);
        }

        private void BtnFor_ExceptionPopup_Continue_Clicked(object sender, EventArgs e)
        {
            // The backdrop and the popup are hidden together so that no bare dimmed layer is left
            // on screen.
            GFor_ExceptionPopupBg.IsVisible = false;
            GFor_ExceptionPopup.IsVisible = false;
        }
        #endregion

        #region Single sign-on
        /// <summary>
        /// Handles the single sign-on replies that ProcessManager.LoginByDeepLink posts. Every login
        /// page made since the start is still subscribed; only the one shown signs in.
        /// </summary>
        private async void Messager(string _Title, string _SubTitle, int _Interval)
        {
            // Returning here keeps older login pages that are still subscribed from acting on the
            // reply.
            if (Application.Current.MainPage != this) return;
            try
            {
                switch (_Title)
                {
                    case "LoginForAzureActiveDirectorySSO":
                        // The subtitle is split on '~' and only its first piece goes to SSOLogin.
                        // A successful result then flows through EnterTheSystem into AutoLogin.
                        EnterTheSystem(await new ServicesManager().SSOLogin(_SubTitle.Split('~')[0], "CPASSKEY_PLACEHOLDER"));
                        break;
                    case "LoginForWorkday":
                        // Here the subtitle is split on '|'. The second piece becomes the access
                        // code and the first piece the third argument. A subtitle without '|'
                        // throws IndexOutOfRangeException, which the catch logs.
                        ActivateAppForWorkdayAssertion(false, _SubTitle.Split('|')[1], _SubTitle.Split('|')[0], "CPASSKEY_PLACEHOLDER");
                        break;
                }
            }
            catch (Exception ex)
            {
                // Hides any loading overlay the sign-on flow left open, so the page is usable
                // again.
                DialogHelper.HideLoading();
                using (FileHelper fio = new FileHelper()) fio.WriteText(ex.Message, "LoginPage/Messager()");
            }
        }

        private async void MethodForEnterTheSystemByWorkdayAssertion(string _EmployeeID, string _PassKey)
        {
            try
            {
                LUser workdayUser = await new ServicesManager().WorkDayLogin(_EmployeeID, _PassKey);
                // Loading is hidden before EnterTheSystem, because AutoLogin may show its own
                // alerts and popups.
                DialogHelper.HideLoading();
                EnterTheSystem(workdayUser);
            }
            catch (Exception ex)
            {
                DialogHelper.HideLoading();
                using (FileHelper fio = new FileHelper()) fio.WriteText(ex.Message, "LoginPage/MethodForEnterTheSystemByWorkdayAssertion()");
            }
        }

        /// <summary>
        /// Signs in with the credentials the single sign-on service returned.
        /// </summary>
        private void EnterTheSystem(LUser _User)
        {
            // A blank name from the service stops here, without filling the boxes or starting a
            // sign-in.
            if (string.IsNullOrWhiteSpace(_User.Name)) return;

            EntryFor_Username.Text = _User.Name;
            EntryFor_Password.Text = _User.Password;
            // AutoLogin then runs the full sign-in with these values as though they had been
            // typed.
            AutoLogin();
        }
        #endregion

        #region Login
        /// <summary>
        /// The admin account opens the admin page before the free-mode credentials replace it.
        /// </summary>
        private Task<bool> AdminAccessProcess()
        {
            // The match ignores case, so "ADMIN"/"Admin" also opens the admin page. The username
            // must not be null, which the button handler checks before calling. The result is
            // wrapped in Task.FromResult because nothing here awaits.
            if (EntryFor_Username.Text.ToLower() == "admin" && EntryFor_Password.Text?.ToLower() == "admin")
            {
                Application.Current.MainPage = new AdminPage();
                return Task.FromResult(true);
            }
            return Task.FromResult(false);
        }

        private void AuditNavigationProcess()
        {
            // A service address containing any of the three host fragments opens the alternative
            // location page. Every other address starts at Location01.
            if (App.WebServiceUrl.Contains("brisara") || App.WebServiceUrl.Contains("elnebex-ws") || App.WebServiceUrl.Contains("mtrdev-ws"))
                Application.Current.MainPage = new ELNEBEXLocationPage();
            else
                Application.Current.MainPage = new Location01();
        }
        #endregion

        #region Local data
        /// <summary>
        /// Another user's setup is on the device: drop it so this user's is downloaded.
        /// </summary>
        private void ClearLocalDb()
        {
            // Only the setup is dropped; saved audits, users and settings stay.
            DeleteSetupData();
        }

        private void DeleteSetupData()
        {
            using (LocalDB ctx = new LocalDB())
            {
                // ClearCacheData also clears the stored service version along with the setup
                // tables.
                new ChagesDetector().ClearCacheData(ctx);
            }
        }

        private void DeleteSavedData()
        {
            using (LocalDB ctx = new LocalDB())
            {
                ctx.DeleteAllLSaved_Audits();
                ctx.DeleteAllLSaved_Results();
                ctx.DeleteAllLSaved_Actions();
                ctx.DeleteAllSaved_PrePosts();
                ctx.DeleteAllLSaved_Existing_Actions();
                ctx.DeleteAllHazardHunter();
                ctx.DeleteAllRPersonList();
                ctx.DeleteAllModify();
            }
            // The saved navigation parameters are cleared as well, so LoadNavParams no longer
            // finds an unsaved audit to recover.
            NavParams.ClearSavedNavParams();
        }

        private void DeleteAll()
        {
            // Each step opens and disposes its own LocalDB. Users, app settings and service
            // settings are removed last.
            DeleteSetupData();
            DeleteSavedData();
            using (LocalDB ctx = new LocalDB())
            {
                ctx.DeleteAllUsers();
                ctx.DeleteAllAppSetting();
                ctx.DeleteAllServiceSettings();
            }
        }
        #endregion

        #region Popups
        private async Task FuncForCustomDialog(bool _isOn, string _title, string _content)
        {
            // The 60 ms delay yields to the UI thread so the new dialog state can render before
            // the caller carries on.
            BaseVm.IsBusyFRL = _isOn;
            BaseVm.Title = _title;
            BaseVm._Content = _content;
            await Task.Delay(60);
        }

        /// <summary>
        /// Shows download progress as "n of total".
        /// </summary>
        private async Task DoWork(int _Count, int _Total)
        {
            // For 3 of 10, the label reads "3 of 10" and the bar animates to 0.3 over 250 ms. A
            // total of zero updates only the label.
            LblFor_Progress.Text = string.Format("{0} of {1}", _Count, _Total);
            if (_Total > 0)
                await PBar.ProgressTo((double)_Count / _Total, 250, Easing.Linear);
        }

        async Task NotificationManager(bool _IsTop, string _Color, string _Title, string _Content, bool _IsVisible, int _Milliseconds)
        {
            // The top banner starts 300 units above its slot and slides down 300 into view. The
            // bottom banner starts 300 below and slides up to 10. Each slide takes 900 ms, so with
            // _Milliseconds at 2000 the awaiting caller waits about 3.8 s. _Title is not
            // displayed.
            if (_IsTop == true)
            {
                FrameFor_Notify.VerticalOptions = LayoutOptions.StartAndExpand;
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
        #endregion

        /// <summary>
        /// Keeps the local setup in step with the web service (ServicesManager.UserLogin).
        /// </summary>
        public class ChagesDetector
        {
            /// <summary>
            /// Drops the downloaded setup and its version, so the next sign-in downloads it anew.
            /// </summary>
            public void ClearCacheData(LocalDB ctx)
            {
                // Empties the downloaded setup tables listed below; saved audits and stored users
                // are left in place.
                ctx.DeleteAllAuditList();
                ctx.DeleteAllLBA();
                ctx.DeleteAllAuditControlAnswers();
                ctx.DeleteAllSurvey_Level2_Actions();
                ctx.DeleteAllSurvey_Level3_Actions();
                ctx.DeleteAllSurvey_Action_Times();
                ctx.DeleteAllSurvey_Action_Types();
                ctx.DeleteAllLocations01();
                ctx.DeleteAllLocations02();
                ctx.DeleteAllLocations03();
                ctx.DeleteAllSyncronisation();
                ctx.DeleteAllSurvey_Levels();
                ctx.DeleteAllExisting_Actions();
                ctx.DeleteAllLocationCaptions();
                ctx.DeleteAllPrePostQuestions();
                ctx.DeleteAllPrePostLookup();
                ctx.DeleteAllLAudits_Risk_Matrix();
                ctx.DeleteAllLAudits_Risk_Severity();
                ctx.DeleteAllLAudits_Risk_Likelihood();
                ctx.DeleteAllResxList();
                ctx.DeleteAllELNEBEXLocations();
                ctx.DeleteAllAuditEventList();

                // Clearing WSVersion marks the setup as absent. With no settings row, only the
                // tables are emptied.
                LAppSettings settings = ctx.GetAppSettings();
                if (settings != null)
                {
                    settings.WSVersion = null;
                    ctx.UpdateAppSetting(settings);
                }
            }

            /// <summary>
            /// Downloads the whole setup of web service version _version for the user signing in
            /// on the login page. A failed download throws, so the version is not stored.
            /// </summary>
            public async Task DownloadServerChanges_New(string _version)
            {
                // The credentials are read straight from the page's boxes, so this needs the login
                // page to be the main page. Any other page makes the cast throw
                // InvalidCastException.
                LoginPage page = (LoginPage)Application.Current.MainPage;

                // The guest flag comes from the last signed-in user, or from App.IsFreeMode when
                // there is none.
                LUser result = await new ServicesManager().CheckSercerConnectionAndRecordCount(page.EntryFor_Username.Text.Trim(), page.EntryFor_Password.Text.Trim(), page.Remember, page.luser != null ? page.luser.IsGuest : App.IsFreeMode);

                // A null result or one named "Error" counts as a failure. The message carries the
                // version and the service's subtitle, which is empty when the result is null.
                if (result == null || result.Name == "Error")
                    throw new Exception("Setup " + _version + " download failed @" + result?.subtitle);
            }
        }
    }
}
