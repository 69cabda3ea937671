/*
 * Drives the login page's start-up display and its upload helpers. Reception reads the stored app
 * settings and the current user to pick between a signed-in layout and a credentials or guest
 * layout, fading in the page parts and hiding the loading dialog. CheckUpload counts locally saved
 * records still waiting to be sent and flags them with the upload icon and notifications.
 * UploadImage, UploadSignature and Upload_HHunter_Image each post one image as multipart form data
 * to the web service's "/Post" endpoint and report "Success" or "Fail" as text; PhotoUploader
 * wraps UploadImage for a file path. MethodFor_UploadProcessException resets the page after a
 * failed upload.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Threading.Tasks;
using QuaveVan.Common;
//using QuaveVan.Interface;
using QuaveVan.Model;
//using QuaveVan.View.HazardHunter;
using QuaveVan.ViewModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaveVan.View
{
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// Runs as async void, so callers cannot await it; every failure is caught below, logged
        /// under "LoginPage/Reception()", and the loading dialog is still hidden.
        /// </summary>
        private async void Reception()
        {
            try
            {
                App.AppBarBackground = PageVm.AppBarBg;
                Preferences.Remove("IsAutoAuditSelect");
                if (!string.IsNullOrEmpty(""))
                {
                    EntryFor_Username.Text = "".Split('|')[0].ToString().Trim();
                    EntryFor_Password.Text = "".Split('|')[1].ToString().Trim();

                    LblFor_GuestModeMessage.IsVisible = true;
                    LblFor_YourName.IsVisible = false;
                    EntryFor_Username.IsVisible = false;
                    LblFor_Password.IsVisible = false;
                    EntryFor_Password.IsVisible = false;

                    SwitchForRememberMe.IsEnabled = true;
                    SwitchForRememberMe.IsVisible = false;
                    LblFor_RememberMe.IsVisible = false;

                    LblFor_AntAds.Text = "v " + App.VersionNumber_OnClient + " - " + (App.WebServiceUrl != App.WebServiceUrl_Beta ? "Live" : "Beta");
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        PageVm.IsMiniMenuOn = true;
                        FrmFor_AppBar.IsVisible = true;
                        await FrmFor_AppBar.FadeTo(1, 1000, Easing.CubicIn);
                    });
                }

                CheckForProgramUpdates();

                // When settings show an Azure SSO or WorkDay assertion sign-in, the page leaves
                // free mode and returns early. Otherwise it falls through to the layout logic
                // posted to the main thread below.
                using (LocalDB ctx = new LocalDB())
                {
                    var appSettingData = ctx.GetAppSettings();
                    if (appSettingData != null)
                    {
                        if (appSettingData.IsSignedByAzureSSO || appSettingData.IsSignedByWorkDayAssertion)
                        {
                            App.IsFreeMode = false;
                            BaseVm.IsFreeMode = false;
                            // Only a user with both a name and a password gets the signed-in
                            // layout. Without them, free mode is still switched off, but no
                            // fade-in runs and the loading dialog is not hidden on this path.
                            if (luser != null && !string.IsNullOrWhiteSpace(luser.Name) && !string.IsNullOrWhiteSpace(luser.Password))
                            {
                                BaseVm.AccessCode = appSettingData.AccessCode;

                                // Stores the lower-cased web service URL with trailing whitespace
                                // trimmed, paired with the access code copied from the app
                                // settings.
                                ctx.AddServiceSetting(new ServiceSetting()
                                {
                                    Address = App.WebServiceUrl.ToLower().TrimEnd(),
                                    Name = BaseVm.AccessCode
                                });

                                LblFor_GuestModeMessage.IsVisible = true;
                                LblFor_YourName.IsVisible = false;
                                EntryFor_Username.IsVisible = false;
                                LblFor_Password.IsVisible = false;
                                EntryFor_Password.IsVisible = false;

                                SwitchForRememberMe.IsEnabled = true;
                                SwitchForRememberMe.IsVisible = false;
                                LblFor_RememberMe.IsVisible = false;

                                // The awaits run one after another: logo 500, title 400, app bar
                                // 500, forms 400. The loading dialog is hidden only after all four
                                // fades finish.
                                await ImgFor_AntTopLogo.FadeTo(1, 500, Easing.CubicIn);
                                LblFor_AppTitle.IsVisible = true;
                                await LblFor_AppTitle.FadeTo(1, 400, Easing.CubicIn);
                                GFor_Main.Opacity = 1;
                                GFor_Main.IsVisible = true;
                                GFor_Main.IsEnabled = true;

                                PageVm.IsMiniMenuOn = true;
                                FrmFor_AppBar.IsVisible = true;
                                await FrmFor_AppBar.FadeTo(1, 500, Easing.CubicIn);

                                GFor_FormsWrapper.IsVisible = true;
                                await GFor_FormsWrapper.FadeTo(1, 400, Easing.CubicIn);

                                DialogHelper.HideLoading();
                            }

                            // The && binds tighter than ||, so the null-or-blank check covers only
                            // the "brisara" test. A null WebServiceUrl would throw on the later
                            // Contains calls and land in the catch.
                            if (!string.IsNullOrWhiteSpace(App.WebServiceUrl) && App.WebServiceUrl.Contains("brisara") ||
                                App.WebServiceUrl.Contains("elnebex-ws") || App.WebServiceUrl.Contains("mtrdev-ws"))
                            {
                                ImgFor_AntTopLogo.Source = ImageSource.FromStream(() => Assembly.GetAssembly(GetType()).GetManifestResourceStream($"QuaveVan.Asset.elnebex_TopLogo.png"));
                            }
                            // Returning here skips the main-thread layout block below, so the
                            // signed-in layout set above is the last one applied.
                            return;
                        }
                    }
                    // Reached when there are no app settings or neither sign-in flag is set. The
                    // layout work is queued to the main thread, and this method does not wait for
                    // it to finish.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // In verify mode, a non-guest user gets an extra app bar fade before the
                        // rest of the layout; the same fade is awaited again at the end.
                        if (luser != null && luser.IsGuest == false && App.IsVerifyMode)
                        {
                            PageVm.IsMiniMenuOn = true;
                            FrmFor_AppBar.IsVisible = true;
                            await FrmFor_AppBar.FadeTo(1, 1000, Easing.CubicIn);
                        }

                        // The name is compared lower-cased, so a user named "Audits" or "AUDITS"
                        // also stays in whatever mode was already set. Any other named user leaves
                        // free mode and sees the username, password and remember-me fields.
                        if (luser != null && !string.IsNullOrWhiteSpace(luser.Name) && luser.Name.ToLower() != "audits")
                        {
                            App.IsFreeMode = false;
                            BaseVm.IsFreeMode = false;
                            luser.IsGuest = false;

                            LblFor_GuestModeMessage.IsVisible = false;
                            LblFor_YourName.IsVisible = true;
                            EntryFor_Username.IsVisible = true;
                            LblFor_Password.IsVisible = true;
                            EntryFor_Password.IsVisible = true;

                            SwitchForRememberMe.IsEnabled = true;
                            SwitchForRememberMe.IsVisible = true;
                            SpnlFor_RememberMe.IsVisible = true;
                        }

                        // App.IsFreeMode is read after the step above may have cleared it. It
                        // stays true only when no qualifying user was found and no earlier code
                        // turned it off, and then the credential fields are hidden in favour of
                        // the guest message.
                        if (App.IsFreeMode == true)
                        {
                            LblFor_GuestModeMessage.IsVisible = true;
                            LblFor_YourName.IsVisible = false;
                            EntryFor_Username.IsVisible = false;
                            LblFor_Password.IsVisible = false;
                            EntryFor_Password.IsVisible = false;

                            SwitchForRememberMe.IsEnabled = true;
                            SwitchForRememberMe.IsVisible = false;
                            LblFor_RememberMe.IsVisible = false;
                        }
                        else
                        {
                            LblFor_GuestModeMessage.IsVisible = false;
                        }

                        PageVm.IsMiniMenuOn = true;
                        FrmFor_AppBar.IsVisible = true;
                        GFor_FormsWrapper.IsVisible = true;

                        // These fades are sequential: 500 + 400 + 400 + 1000 ms, so the loading
                        // dialog closes about 2.3 seconds after the block starts.
                        await ImgFor_AntTopLogo.FadeTo(1, 500, Easing.CubicIn);
                        await LblFor_AppTitle.FadeTo(1, 400, Easing.CubicIn);
                        await GFor_FormsWrapper.FadeTo(1, 400, Easing.CubicIn);
                        await FrmFor_AppBar.FadeTo(1, 1000, Easing.CubicIn);

                        DialogHelper.HideLoading();
                    });

                    // Runs without waiting for the posted layout block, so the logo source may be
                    // replaced before or while that block fades the logo in.
                    if (!string.IsNullOrWhiteSpace(App.WebServiceUrl) && App.WebServiceUrl.Contains("brisara") ||
                        App.WebServiceUrl.Contains("elnebex-ws") || App.WebServiceUrl.Contains("mtrdev-ws"))
                    {
                        ImgFor_AntTopLogo.Source = ImageSource.FromStream(() => Assembly.GetAssembly(GetType()).GetManifestResourceStream($"QuaveVan.Asset.elnebex_TopLogo.png"));
                    }
                }
            }
            catch (Exception e)
            {
                DialogHelper.HideLoading();
                using FileHelper fio = new FileHelper();
                fio.WriteText(e.Message, "LoginPage/Reception()");
            }
        }

        /// <summary>
        /// Also async void. The outer catch only logs, while a failure in the existing-actions
        /// query shows an alert to the user instead.
        /// </summary>
        public async void CheckUpload()
        {
            try
            {
                using LocalDB ctx = new LocalDB();

                // Saved audits with status "N" are the ones not yet uploaded.
                var getLSaved_Audit = (from p in ctx.GetAllLSaved_Audits()
                                       where p.Status == "N"
                                       select p).ToList();

                if (getLSaved_Audit.Count() > 0)
                {
                    ImgFor_Upload.IsVisible = true;
                    FrameFor_Notify.HeightRequest = 60;

                    // The count is pluralised with "(s)": 1 gives "1 Upload Waiting ", 3 gives "3
                    // Upload(s) Waiting ".
                    await NotificationManager(true, "#D6D632", "", string.Format("{0} Upload{1} Waiting ", getLSaved_Audit.Count().ToString(), getLSaved_Audit.Count() > 1 ? "(s)" : ""), true, 4000);
                }
                else
                {
                    ImgFor_Upload.IsVisible = false;
                }

                // Pending Hazard Hunter records only turn the upload icon on, with no message. A
                // zero count here leaves the icon as the audit check set it.
                var getLHazardHunter_Audit = (from p in ctx.GetAllHazardHunter()
                                              where p.Status == "N"
                                              select p).ToList();

                if (getLHazardHunter_Audit.Count() > 0)
                {
                    ImgFor_Upload.IsVisible = true;
                }

                try
                {
                    // Existing actions marked "S" are counted as waiting uploads.
                    var getLExisting_Actions = (from p in ctx.GetAllExisting_Actions()
                                                where p.cActionType == "S"
                                                select p).ToList();

                    if (getLExisting_Actions.Count() > 0)
                    {
                        // The same "{1}" suffix fills both slots: 1 gives "1 Existing Action
                        // Upload Waiting ", 2 gives "2 Existing Actions Uploads Waiting ".
                        await NotificationManager(true, "#D6D632", "", string.Format("{0} Existing Action{1} Upload{1} Waiting ", getLExisting_Actions.Count().ToString(), getLExisting_Actions.Count() > 1 ? "s" : ""), true, 4000);
                        ImgFor_Upload.IsVisible = true;
                    }
                }
                catch (Exception e)
                {
                    await DisplayAlert("Error occurred.", "Description: " + e.Message, "OK");
                }
            }
            catch (Exception e)
            {
                using FileHelper fio = new FileHelper();
                fio.WriteText(e.Message, "LoginPage/CheckUpload()");
            }
        }

        /// <summary>
        /// Sends the stream under the form field "image" with the file name _ImgName + ".jpg". The
        /// caller keeps ownership of the stream passed in.
        /// </summary>
        public async Task<string> UploadImage(Stream ImagePath, string _ImgName)
        {
            string Response = "";
            try
            {
                MultipartFormDataContent content = new MultipartFormDataContent {
                    { new StreamContent(ImagePath), "image", _ImgName + ".jpg" }
                };

                using HttpClient httpClient = new HttpClient();
                // ConfigureAwait(false) lets the rest of this method run off the UI thread, so
                // nothing after this line touches page controls.
                var uploadResponse = await httpClient.PostAsync(App.WebServiceUrl + "/Post", content).ConfigureAwait(false);
                // The status name is compared as text, so only 200 OK counts as success. Any other
                // code, including 201 Created, gives "Fail".
                if (uploadResponse.StatusCode.ToString() != "OK") { Response = "Fail"; }
                else Response = "Success";

                content.Dispose();
                content = null;
            }
            catch (Exception e)
            {
                // Any exception, whether from building the content or from the network, is logged
                // under "LoginPage/UploadImage" and reported as "Fail" rather than thrown.
                using (FileHelper fio = new FileHelper()) { fio.WriteText(e.Message, "LoginPage/UploadImage"); }
                Response = "Fail";
            }
            return Response;
        }

        /// <summary>
        /// Takes the signature as Base64 text, decodes it, and posts the bytes the same way
        /// UploadImage does.
        /// </summary>
        public async Task<string> UploadSignature(string _ImgBase64, string _ImgName)
        {
            string Status = "";
            try
            {
                // Text that is not valid Base64 throws a FormatException here, before any request
                // is made, and goes to the catch.
                byte[] _Bytes = Convert.FromBase64String(_ImgBase64);       

                Stream Mystream = new MemoryStream(_Bytes);
                MultipartFormDataContent content = new MultipartFormDataContent {
                { new StreamContent(Mystream), "image", _ImgName + ".jpg" }
                };

                using HttpClient httpClient = new HttpClient();
                var uploadResponse = await httpClient.PostAsync(App.WebServiceUrl + "/Post", content).ConfigureAwait(false);

                // As in UploadImage, only a status that prints as "OK" is treated as success.
                if (uploadResponse.StatusCode.ToString() != "OK") {
                    Status = "Fail"; }
                else
                {
                    Status = "Success";
                }

                Mystream.Dispose();
                _Bytes = null;
                Mystream = null;
                content.Dispose();
                content = null;
            }
            catch (Exception e) {
                // This runs after ConfigureAwait(false) when the post itself fails, so the alert
                // is sent to the UI thread.
                await Device.InvokeOnMainThreadAsync(() => DisplayAlert("Signature upload has fail", "Error detail is :" + e.Message.ToString(), "OK"));
                Status = "Fail"; 
            }
            return Status;
        }

        /// <summary>
        /// Decodes ImagePath as Base64 text, not as a file path, and posts the bytes to the same
        /// endpoint as the other uploaders.
        /// </summary>
        public async Task<string> Upload_HHunter_Image(string ImagePath, string _ImgName)
        {
            string Response = "";
            try
            {
                byte[] _Bytes = Convert.FromBase64String(ImagePath);

                Stream Mystream = new MemoryStream(_Bytes);
                MultipartFormDataContent content = new MultipartFormDataContent {
                { new StreamContent(Mystream), "image", _ImgName + ".jpg" }
                };

                using HttpClient httpClient = new HttpClient();
                var uploadResponse = await httpClient.PostAsync(App.WebServiceUrl + "/Post", content).ConfigureAwait(false);
                if (uploadResponse.StatusCode.ToString() != "OK") { Response = "Fail"; }
                else Response = "Success";

                Mystream.Dispose();
                _Bytes = null;
                Mystream = null;
                content.Dispose();
                content = null;
            }
            catch (Exception) { Response = "Fail"; }
            return Response;
        }

        /// <summary>
        /// Returns an empty string, not "Fail", when the file does not exist or the platform
        /// matches none of the listed cases. Callers that compare the result with "Fail" will not
        /// catch those outcomes.
        /// </summary>
        public async Task<string> PhotoUploader(string _Path, string _Name)
        {
            string _status = String.Empty;

            try
            {
                using FileHelper Fio = new FileHelper();
                if (Fio.Exists(_Path))
                {
                    // Each platform branch opens a stream for the path and hands it to
                    // UploadImage, mapping its "Success" through and anything else to "Fail".
                    switch (Device.RuntimePlatform)
                    {
                        case Device.iOS:
                            if (await UploadImage(new FileHelper().GetStream(_Path), _Name) == "Success")
                                _status = "Success";
                            else
                                _status = "Fail";
                            break;
                        case Device.Android:
                            if (await UploadImage(new FileHelper().GetStream(_Path), _Name) == "Success")
                                _status = "Success";
                            else
                                _status = "Fail";
                            break;
                        case "Windows":
                        case Device.UWP:
                            if (await UploadImage(new FileHelper().GetStream(_Path), _Name) == "Success")
                                _status = "Success";
                            else
                                _status = "Fail";
                            break;
                    }
                }
            }
            catch (Exception) { _status = "Fail"; }

            return _status;
        }

        /// <summary>
        /// Marshals all its work to the main thread so it can be called from upload code running on
        /// a background thread.
        /// </summary>
        void MethodFor_UploadProcessException(string _ex, string _location)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // Clears IsUploading and hides the loading dialog before the exception popup and
                // its backdrop are shown.
                IsUploading = false;
                DialogHelper.HideLoading();

                GFor_ExceptionPopupBg.IsVisible = true;
                GFor_ExceptionPopup.IsVisible = true;

                // Writes to the log only when the message is not blank; the popup is shown either
                // way.
                if (!string.IsNullOrWhiteSpace(_ex))
                {
                    using FileHelper fio = new FileHelper();
                    fio.WriteText(_ex, _location);
                }
            });
        }
    }
}
