/*
 * Uploads locally stored error logs for the login page, sending each non-blank log with app and
 * device details to the web service and deleting it once the service accepts it.
 */
using QuaveVan.Common;
using QuaveVan.Model;
using QuaveVan.ViewModel;
using Plugin.DeviceInfo;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Settings;
using SQLite;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace QuaveVan.View
{
    public partial class LoginPage : ContentPage
    {
        #region Submit Error Logs
        /// <summary>
        /// Each log is handled on its own: its text is read, submitted, and the file is deleted
        /// only when the submission returns true.
        /// </summary>
        private async Task SubmitErrorsAsync()
        {
            // Any exception ends the whole pass silently, and logs not yet deleted stay on disk
            // for a later call.
            try
            {
                // When offline nothing is read or deleted, so every log waits for a later call.
                if (App.IsConnected)
                {
                    using (var _fileHelper = new FileHelper())
                    {
                        var errorLogs = _fileHelper.GetErrorLogs();
                        if (errorLogs.Any())
                        {
                            foreach (var _logName in errorLogs)
                            {
                                var logText = _fileHelper.ReadText(_logName);

                                // Blank or whitespace-only logs are skipped but not deleted, so
                                // they stay in storage.
                                if (!string.IsNullOrWhiteSpace(logText))
                                {
                                    //success error submission
                                    if (await new ServicesManager().SubmitError(new ErrorStruct()
                                    {
                                        ErrorDesc = logText,
                                        AppName = App.AppTitle,
                                        Version = $"v{App.VersionNumber_OnClient}",
                                        WebServ = App.WebServiceUrl,
                                        DeviceInfo = $"Model    :{CrossDeviceInfo.Current.Model}\nPlatform:    {Device.RuntimePlatform}\nOS Version: {CrossDeviceInfo.Current.Version}"
                                    }))
                                    {
                                        // Deleting only after a true result keeps a rejected log
                                        // on disk so it can be sent again.
                                        _fileHelper.Delete(_logName);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion
    }
}
