/*
 * Runs the sign-in sequence, once from the login button and once through AutoLogin after a single
 * sign-on reply has filled the boxes. The order is fixed: recover an unsaved audit if one exists,
 * apply guest credentials in free mode, require a password, reset the navigation parameters, then
 * sign in online or against the data already on the device. Online, it checks the service address
 * and version, drops another user's setup, downloads through ServicesManager.UserLogin and routes
 * by the returned user. Offline, it needs a stored sync record, a stored user and a downloaded
 * audit list. The login button stays disabled from the reset until an exit that keeps the user on
 * this page re-enables it.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using SQLite;
using QuaveVan.Common;
using Xamarin.Essentials;
using QuaveVan.ViewModel;
using QuaveVan.Model;

namespace QuaveVan.View
{
	public partial class LoginPage : ContentPage
	{
		/// <summary>
		/// This handler is async void, so the catch at the end is the only place its failures
		/// surface. There they are logged and the button is enabled again.
		/// </summary>
		private async void ImgFor_Login_Clicked(object sender, EventArgs e)
		{
			try
			{


				using (LocalDB ctx = new LocalDB())
				{
					// The button hands off to the browser only when auto log-out is set and the
					// stored settings show single sign-on was both enabled and used.
					// GetAppSettings is read again for each test.
					if (App.TSFor_AutoLogOut.TotalSeconds > 0 && ctx.GetAppSettings() != null && ctx.GetAppSettings().IsAzureSSO && ctx.GetAppSettings().IsSignedByAzureSSO)
					{
						// The customer access code goes into the sign-in address together with a
						// callback into the app. The answer returns through the deep-link route
						// that Messager handles, so this handler stops here.
						await Launcher.OpenAsync($"https://signin.example/Customer/{BaseVm.AccessCode}/Azure/Saml/Login?callbackUrl=fieldapp:%2F%2FApp%2Fauth%2Fazure");
						return;
					}
				}
				// AdminAccessProcess calls ToLower on the username, so it runs only when the
				// username is not empty.
				if (!string.IsNullOrEmpty(EntryFor_Username.Text))
				{
					if (await AdminAccessProcess())
					{
						return;
					}
				}

				// An unsaved audit takes priority over signing in: the recovery panel opens and
				// nothing else runs.
				if (Model.NavParams.LoadNavParams())
				{
					string p = "N/A";
					// A LocationLevel of 1, 2 or 3 selects the matching tier name; any other level
					// shows "N/A".
					switch (Model.NavParams.LocationLevel)
					{
						case 1:
							p = Model.NavParams.T1_FIELD02;
							break;
						case 2:
							p = Model.NavParams.T2_FIELD02;
							break;
						case 3:
							p = Model.NavParams.T3_FIELD02;
							break;
					}

					BaseVm.IsRecoveryModeOn = true;
						BaseVm.Title = "Audit Recovery";
						BaseVm.SubTitle = "An Unsaved Audit was found";
						BaseVm.Lbl00 = "Audit Name";
						BaseVm.Lbl00_ = Model.NavParams.AuditTitle;
					BaseVm.Lbl01 = "Location";
					BaseVm.Lbl01_ = p;
					BaseVm.Lbl02 = "Started";
					BaseVm.Lbl02_ = Model.NavParams.AuditStartTime.ToString();
					BaseVm.Description = "The application will now re-launch this Audit.";
						BaseVm.BorColor = "#FFFFFF";
						BaseVm.ButtonTitle = "OK";
					

					return;

				}

				// Free mode substitutes the shared guest credentials before the password check, so
				// that check passes. The stored user, if any, is marked as guest so the next login
				// sends the guest flag.
				if (App.IsFreeMode)
				{
						BaseVm.IsFreeMode = true;
						EntryFor_Username.Text = "audits";
						EntryFor_Password.Text = "audits";
						if (luser != null)
						{
						luser.IsGuest = true;
						using(var ctx=new LocalDB())
						{
						ctx.UpdateUser(luser);
						}
						}
				}


				// A blank password shows the red top banner for 2 s and stops, before the button
				// is disabled.
				if (string.IsNullOrWhiteSpace(EntryFor_Password.Text))
					{
					await NotificationManager(true, "#FF0000", "", "Please enter your password", true, 2000);




					return;
					}

					if (!string.IsNullOrWhiteSpace(EntryFor_Username.Text) && !string.IsNullOrEmpty(EntryFor_Password.Text))
					{
					// Outside the debugger, the username ERRORTEST throws on purpose so the catch
					// below logs it. Otherwise SubmitErrorsAsync is awaited before the sign-in
					// continues.
					if (!System.Diagnostics.Debugger.IsAttached)
						{
							if (EntryFor_Username.Text.ToUpper() == "ERRORTEST")
							{
								throw new Exception("Test Exception Message");
							}
							await SubmitErrorsAsync();


						}
						// From here the button stays disabled until an exit enables it again or
						// the page is replaced. The navigation parameters are reset so no tier,
						// token or event from an earlier session carries over.
						ImgFor_Login.IsEnabled = false;
						Model.NavParams.Ltier01 = 0;
						Model.NavParams.Ltier01On = false;
						Model.NavParams.Ltier02 = 0;
						Model.NavParams.Ltier02On = false;
						Model.NavParams.Ltier03 = 0;
						Model.NavParams.Ltier03On = false;
						Model.NavParams.NToken = -1;
						Model.NavParams.SLNpk = 0;
						Model.NavParams.SLvl = 0;
						Model.NavParams.T1_FIELD02 = "";
						Model.NavParams.T2_FIELD02 = "";
						Model.NavParams.T3_FIELD02 = "";
						Model.NavParams.LBA = false;
						Model.NavParams.IsQRPerson = false;
						Model.NavParams.SelectedEventID = -1;
					// A case-insensitive admin/admin opens the admin page without contacting the
					// service.
					if (EntryFor_Username.Text.ToLower() == "admin" && EntryFor_Password.Text.ToLower() == "admin")
						{
						Xamarin.Forms.Application.Current.MainPage = new AdminPage();
						return;
						}

						// CheckConnection refreshes App.IsConnected, which chooses between the
						// online and offline branches.
						ProcessManager.CheckConnection();
						if (App.IsConnected)
						{
						// Without a service address nothing can be called, so a bottom banner
						// shows and the sign-in ends.
						if (App.WebServiceUrl == null || App.WebServiceUrl == string.Empty)
						{
							await NotificationManager(false, "#FF0000", "", "The WebService Address is not configured", true, 2000);
							DialogHelper.HideLoading();
							ImgFor_Login.IsEnabled = true;
							return;
						}

						

						// Started without await, so the update prompt may appear while the sign-in
						// carries on.
						CheckForProgramUpdates();

							using (var ctx = new LocalDB())
							{
							// When audits are stored and the recorded sync login differs from the
							// typed one, the setup is dropped so this user's setup is downloaded.
							// The comparison ignores case, so "Auditor1" and "AUDITOR1" count as
							// the same user.
							if (ctx.GetCountOfAudits() > 0)
							{
								var login = ctx.GetSycronDetail();

								if (login != null)
								{
									if (login.UserName.ToLower() != EntryFor_Username.Text.ToLower() || login.Password.ToLower() != EntryFor_Password.Text.ToLower())
									{
										ClearLocalDb();
									}
								}
							}
							}

						
							var response = await new ServicesManager().GetVersion();

							if (!string.IsNullOrWhiteSpace(response))
							{
								// The version text is lowered and stripped of dots, quotes and
								// "beta", then read as an integer. For example, "1.2.5" in quotes
								// becomes 125 and is compared with App.MinWebApiVersion. Any other
								// leftover character makes Convert.ToInt32 throw, which the catch
								// logs.
								if (Convert.ToInt32((response.ToLower()).Replace(".", "").Replace("\"", "").Replace("beta", "")) < App.MinWebApiVersion)
								{
									DialogHelper.HideLoading();
									ImgFor_Login.IsEnabled = true;
									await DisplayAlert("Web api version ", "Web Api version needs upgrading. \n\n minimum version required is " + App.MinWebApiVersion.ToString(), "OK");
									return;
								}
							}
							else
							{
								// An empty version reply is treated as no service at this address.
								DialogHelper.HideLoading();
								await DisplayAlert("Web api not found ", "Web api not found", "OK");
								ImgFor_Login.IsEnabled = true;
								return;
							}
							using (var IdleMng = new IdleTimerManager())
							{
								// The idle timer controller is switched on for the download and
								// switched off again in the failure and valid-user branches below.
								IdleMng.IdleController(true);
							}

							LUser objUser = null;

							// The display-name box's text is sent only when it holds something.
							// This is how a name typed into the display-name popup reaches the
							// service on the next attempt. The guest flag comes from the previous
							// user, or from App.IsFreeMode when there is none.
							objUser = await new ServicesManager().UserLogin(EntryFor_Username.Text.Trim(), EntryFor_Password.Text.Trim(), Remember, !string.IsNullOrWhiteSpace(TbxFor_DisplayNamePopUp.Text) ? TbxFor_DisplayNamePopUp.Text : "", luser != null ? luser.IsGuest : App.IsFreeMode);
						luser = objUser;

						// Null and a user named "Error" are the two failure results. The sync
						// record is dropped, the downloader panel closes, a message matching each
						// case is shown, and the failure is logged with the result's subtitle.
						if (luser == null || luser.Name == "Error")
							{
							using (var IdleMng = new IdleTimerManager())
							{
								IdleMng.IdleController(false);
							}
							var tLoacldb = new LocalDB();
								tLoacldb.DeleteAllSyncronisation();
								DialogHelper.HideLoading();


								BaseVm.IsDownloaderOn = false;
								BaseVm.Title = "";
								BaseVm.Lbl01 = "";

								if (luser == null)
								{
									await DisplayAlert("", "There was a problem downloading and processing your data. Please try again when you have a signal", "OK");
								}
								else
								{
									await DisplayAlert("", "Your signal failed during the downloading and the transfer has failed. Please try again when you have a signal", "OK");
								}

								using (FileHelper objFO = new FileHelper())
								{
									objFO.WriteText(" App Name: " + App.AppTitle + ", User Name: " + EntryFor_Username.Text + " Expection occurred while synchronising @'" + luser?.subtitle + "' the process terminated.", "LoginPage/ChagesDetector()");
									// luser is cleared so the next attempt's guest flag falls back
									// to App.IsFreeMode.
									luser = null;
								}
								ImgFor_Login.IsEnabled = true;
								return;
							}

							// A positive UserID is a valid account. Zero or less leads to the
							// invalid-credentials branch below.
							if (luser.UserID > 0)
							{
							using (var IdleMng = new IdleTimerManager())
							{
								IdleMng.IdleController(false);
							}
							using (var opctx = new LocalDB())
								{
									opctx.DeleteOldAudits("S", 7);
								}

								// The account's feature rules are applied before any page opens.
								ProcessManager.FeatureProcessor(luser.Rules);


								// A user without a display name stays on this page with the
								// display-name popup open. KeyboardFlags.None turns off
								// suggestions and automatic capitalisation for the name box.
								if (string.IsNullOrWhiteSpace(luser.OldDisplay_name))
								{
									TbxFor_DisplayNamePopUp.Keyboard = Keyboard.Create(KeyboardFlags.None);
									DialogHelper.HideLoading();
									BaseVm.IsDownloaderOn = false;
									BaseVm.Title = "";
									BaseVm.Lbl01 = "";
									ImgFor_Login.IsEnabled = true;

									GFor_DisplayNamePopupBg.IsVisible = true;
									GFor_DisplayNamePopUp.IsVisible = true;
									return;
								}
								else
								{
									// Survey access decides navigation. In event mode EventPage
									// opens; otherwise AuditNavigationProcess picks the location
									// page. Without access, the account's notice text is shown and
									// the user stays here.
									if (luser.ISurveys_On)
									{
										if (App.IsEventModeOn)
										{
											NavigateToEventPage();
										}
										else
										{
											AuditNavigationProcess();
										}
										DialogHelper.HideLoading();
										return;
									}
									else
									{
										await DisplayAlert("Notice !", "Dear Auditor" + luser.UserNotify, "OK");
										DialogHelper.HideLoading();
										ImgFor_Login.IsEnabled = true;
										return;
									}
								}
							}
							else
							{
								DialogHelper.HideLoading();
								BaseVm.IsDownloaderOn = false;
								BaseVm.Title = "";
								BaseVm.Lbl01 = "";

								await DisplayAlert("", "Sorry but your Username or Password is not valid on the system. Please type in valid Username and Password", "Continue");

								if (string.IsNullOrWhiteSpace(""))
								{
									// Only the password is cleared, so the username can be kept or
									// corrected.
									EntryFor_Password.Text = string.Empty;
								}
								ImgFor_Login.IsEnabled = true;
								return;
							}



						}
						else
						{
						using (var ctx = new LocalDB())
						{
						// Offline sign-in needs an earlier sync record and a stored user; without
						// either there is no setup to work with.
						if (ctx.GetSycronDetail() == null)
							{
								DialogHelper.HideLoading();
								await DisplayAlert("No WIFI Signal", "\n Sorry but you do not have a signal so we cannot download the setup. Please ensure you have internet connection to continue", "Continue");
								ImgFor_Login.IsEnabled = true;
								return;
							}


							if (ctx.GetUser() == null)
							{
								DialogHelper.HideLoading();
								await DisplayAlert("No WIFI Signal", "\n Sorry but you do not have a signal so we cannot download the setup. Please ensure you have internet connection to continue", "Continue");
								ImgFor_Login.IsEnabled = true;
								return;
							}

							// The typed credentials are checked against the local store. A null
							// result is refused with one message, and a user with an empty name
							// with another.
							luser = ctx.CheckUserLocaly(EntryFor_Username.Text.Trim(), EntryFor_Password.Text.Trim());

							if (luser != null)
							{
								if (!string.IsNullOrEmpty(luser.Name))
								{



								// Old stored audits are pruned locally before routing, as the
								// online path does after a valid login.
								ctx.DeleteOldAudits("S", 7);

									// The display-name and survey checks are the same as on the
									// online path, applied to the stored user.
									if (string.IsNullOrWhiteSpace(luser.OldDisplay_name))
									{
										DialogHelper.HideLoading();
										GFor_DisplayNamePopupBg.IsVisible = true;
										GFor_DisplayNamePopUp.IsVisible = true;
										ImgFor_Login.IsEnabled = true;
										return;
									}
									else
									{
										if (!luser.ISurveys_On)
										{
											DialogHelper.HideLoading();
											await DisplayAlert("Notice !", "Dear Auditor" + luser.UserNotify, "OK");
											ImgFor_Login.IsEnabled = true;
											return;
										}

									}
									//GetAllAuditList
									if (ctx.GetAllAuditList().Count() > 0)
									{
										// With a downloaded audit list, the user continues offline
										// on the current setup. AuditNavigationProcess is used
										// here even when event mode is on.
										await DisplayAlert("", "You do not have a signal but you can continue using the App with the current SETUP.", "Continue");
										AuditNavigationProcess();

										DialogHelper.HideLoading();
									}
									else
									{
										DialogHelper.HideLoading();
										// An empty audit list means no setup is available offline,
										// so the sign-in is refused.
										await DisplayAlert("No WIFI Signal", "\n Sorry but you do not have a signal so we cannot download the setup. Please ensure you have internet connection to continue", "Continue");
										ImgFor_Login.IsEnabled = true;
										return;
									}

								}
								else
								{
									DialogHelper.HideLoading();
									BaseVm.IsDownloaderOn = false;
									BaseVm.Title = "";
									BaseVm.Lbl01 = "";

									await DisplayAlert("Sorry", "\n There is no Internet connection and your login credentials do not match those on this device.", "Continue");

									// Only the password is cleared after a local mismatch.
									EntryFor_Password.Text = string.Empty;
									ImgFor_Login.IsEnabled = true;
									return;
								}
							}
							else
							{
								DialogHelper.HideLoading();
								BaseVm.IsDownloaderOn = false;
								BaseVm.Title = "";
								BaseVm.Lbl01 = "";

								await DisplayAlert("", "Sorry but you cannot continue because you do not have a Signal. The Audits require downloading.", "Continue");


								EntryFor_Password.Text = string.Empty;
								ImgFor_Login.IsEnabled = true;
								return;
							}
						}

						}

					}

				}

				catch (Exception ex)
				{
					using (FileHelper objFO = new FileHelper())
					{
						// Logged under the handler's name. Loading is hidden and the button
						// enabled so the user can try again.
						objFO.WriteText(ex.Message, "LoginPage/ImgFor_Login_Clicked");
					}
					DialogHelper.HideLoading();
					ImgFor_Login.IsEnabled = true;

				}

			}

		private void NavigateToEventPage()
		{
			// Reached only after a successful online sign-in while App.IsEventModeOn is set.
			Xamarin.Forms.Application.Current.MainPage = new EventPage();
		}

		/// <summary>
		/// Runs the same sequence as ImgFor_Login_Clicked for credentials already placed in the
		/// boxes, as EnterTheSystem does after single sign-on. It skips the single sign-on redirect
		/// and the early admin check, and submits errors before anything else.
		/// </summary>
		public async void AutoLogin()
		{
			try
			{
				await SubmitErrorsAsync();
				// Recovery still comes before the sign-on result: an unsaved audit opens the
				// recovery panel and the filled credentials are not used.
				if (Model.NavParams.LoadNavParams())
				{
					string p = "N/A";
					switch (Model.NavParams.LocationLevel)
					{
						case 1:
							p = Model.NavParams.T1_FIELD02;
							break;
						case 2:
							p = Model.NavParams.T2_FIELD02;
							break;
						case 3:
							p = Model.NavParams.T3_FIELD02;
							break;
					}

					BaseVm.IsRecoveryModeOn = true;
					BaseVm.Title = "Audit Recovery";
					BaseVm.SubTitle = "An Unsaved Audit was found";
					BaseVm.Lbl00 = "Audit Name";
					BaseVm.Lbl00_ = Model.NavParams.AuditTitle;
					BaseVm.Lbl01 = "Location";
					BaseVm.Lbl01_ = p;
					BaseVm.Lbl02 = "Started";
					BaseVm.Lbl02_ = Model.NavParams.AuditStartTime.ToString();
					BaseVm.Description = "The application will now re-launch this Audit.";
					BaseVm.BorColor = "#FFFFFF";
					BaseVm.ButtonTitle = "OK";
					return;

				}

				// In free mode the credentials filled by single sign-on are replaced by the guest
				// ones.
				if (App.IsFreeMode)
				{
					BaseVm.IsFreeMode = true;
					EntryFor_Username.Text = "audits";
					EntryFor_Password.Text = "audits";
					if (luser != null)
					{
						luser.IsGuest = true;
						using (var ctx = new LocalDB())
						{
							ctx.UpdateUser(luser);
						}
					}
				}


				// A blank password returned by the sign-on service stops here with the red banner,
				// just as a typed blank one does.
				if (string.IsNullOrWhiteSpace(EntryFor_Password.Text))
				{
					await NotificationManager(true, "#FF0000", "", "Please enter your password", true, 2000);




					return;
				}

				if (!string.IsNullOrWhiteSpace(EntryFor_Username.Text) && !string.IsNullOrEmpty(EntryFor_Password.Text))
				{

					if (!System.Diagnostics.Debugger.IsAttached)
					{
						if (EntryFor_Username.Text.ToUpper() == "ERRORTEST")
						{
							throw new Exception("Test Exception Message");
						}
						await SubmitErrorsAsync();


					}
					ImgFor_Login.IsEnabled = false;
					Model.NavParams.Ltier01 = 0;
					Model.NavParams.Ltier01On = false;
					Model.NavParams.Ltier02 = 0;
					Model.NavParams.Ltier02On = false;
					Model.NavParams.Ltier03 = 0;
					Model.NavParams.Ltier03On = false;
					Model.NavParams.NToken = -1;
					Model.NavParams.SLNpk = 0;
					Model.NavParams.SLvl = 0;
					Model.NavParams.T1_FIELD02 = "";
					Model.NavParams.T2_FIELD02 = "";
					Model.NavParams.T3_FIELD02 = "";
					Model.NavParams.LBA = false;
					Model.NavParams.IsQRPerson = false;
					Model.NavParams.SelectedEventID = -1;
					if (EntryFor_Username.Text.ToLower() == "admin" && EntryFor_Password.Text.ToLower() == "admin")
					{
						Xamarin.Forms.Application.Current.MainPage = new AdminPage();
						return;
					}

					ProcessManager.CheckConnection();
					if (App.IsConnected)
					{
						if (App.WebServiceUrl == null || App.WebServiceUrl == string.Empty)
						{
							await NotificationManager(false, "#FF0000", "", "The WebService Address is not configured", true, 2000);
							DialogHelper.HideLoading();
							ImgFor_Login.IsEnabled = true;
							return;
						}

						

						// As in the button handler, the update check runs in the background while
						// sign-in continues.
						CheckForProgramUpdates();

						using (var ctx = new LocalDB())
						{
						if (ctx.GetCountOfAudits() > 0)
						{
							var login = ctx.GetSycronDetail();

							if (login != null)
							{
								// The same user-switch check as the button handler drops another
								// user's setup before downloading.
								if (login.UserName.ToLower() != EntryFor_Username.Text.ToLower() || login.Password.ToLower() != EntryFor_Password.Text.ToLower())
								{
									ClearLocalDb();
								}
							}
						}
						}


						var response = await new ServicesManager().GetVersion();

						if (!string.IsNullOrWhiteSpace(response))
						{
							// Same version parsing as the button handler, so a reply of 1.2.5
							// becomes 125.
							if (Convert.ToInt32((response.ToLower()).Replace(".", "").Replace("\"", "").Replace("beta", "")) < App.MinWebApiVersion)
							{
								DialogHelper.HideLoading();
								ImgFor_Login.IsEnabled = true;
								await DisplayAlert("Web api version ", "Web Api version needs upgrading. \n\n minimum version required is " + App.MinWebApiVersion.ToString(), "OK");
								return;
							}
						}
						else
						{
							DialogHelper.HideLoading();
							// An empty version reply ends the sign-in; only the alert's wording
							// differs from the button handler's.
							await DisplayAlert("Web service not found ", "Web service not found", "OK");
							ImgFor_Login.IsEnabled = true;
							return;
						}
						using (var IdleMng = new IdleTimerManager())
						{
							IdleMng.IdleController(true);
						}

						LUser objUser = null;
						// Unlike the button handler, the guest flag here is true only when a
						// previous user exists and is a guest; App.IsFreeMode is not consulted.
						objUser = await new ServicesManager().UserLogin(EntryFor_Username.Text.Trim(), EntryFor_Password.Text.Trim(), Remember, !string.IsNullOrWhiteSpace(TbxFor_DisplayNamePopUp.Text) ? TbxFor_DisplayNamePopUp.Text : "", luser != null && luser.IsGuest);
						luser = objUser;
						if (luser == null || luser.Name == "Error")
						{
							using (var IdleMng = new IdleTimerManager())
							{
								IdleMng.IdleController(false);
							}
							var tLoacldb = new LocalDB();
							tLoacldb.DeleteAllSyncronisation();
							DialogHelper.HideLoading();


							BaseVm.IsDownloaderOn = false;
							BaseVm.Title = "";
							BaseVm.Lbl01 = "";

							if (luser == null)
							{
								await DisplayAlert("", "There was a problem downloading and processing your data. Please try again when you have a signal", "OK");
							}
							else
							{
								await DisplayAlert("", "Your signal failed during the downloading and the transfer has failed. Please try again when you have a signal", "OK");
							}

							using (FileHelper objFO = new FileHelper())
							{
								objFO.WriteText(" App Name: " + App.AppTitle + ", User Name: " + EntryFor_Username.Text + " Expection occurred while synchronising @'" + luser?.subtitle + "' the process terminated.", "LoginPage/ChagesDetector()");
								// Clearing luser makes the next attempt start without a previous
								// user.
								luser = null;
							}
							ImgFor_Login.IsEnabled = true;
							return;
						}

						// luser cannot be null here because the branch above returns on null.
						if (luser != null && luser.UserID > 0)
						{
							using (var IdleMng = new IdleTimerManager())
							{
								IdleMng.IdleController(false);
							}
							using (var opctx = new LocalDB())
							{
								opctx.DeleteOldAudits("S", 7);
							}

							// Rules are applied only when the account sends some.
							if (!string.IsNullOrWhiteSpace(luser.Rules))
							{
								ProcessManager.FeatureProcessor(luser.Rules);
							}


							if (string.IsNullOrWhiteSpace(luser.OldDisplay_name))
							{
								TbxFor_DisplayNamePopUp.Keyboard = Keyboard.Create(KeyboardFlags.None);
								DialogHelper.HideLoading();
								BaseVm.IsDownloaderOn = false;
								BaseVm.Title = "";
								BaseVm.Lbl01 = "";
								ImgFor_Login.IsEnabled = true;

								GFor_DisplayNamePopupBg.IsVisible = true;
								GFor_DisplayNamePopUp.IsVisible = true;
								return;
							}
							else
							{
								if (luser.ISurveys_On)
								{
									if (App.IsEventModeOn)
									{
										NavigateToEventPage();
									}
									else
									{
										AuditNavigationProcess();
									}
									DialogHelper.HideLoading();
									return;
								}
								else
								{
									await DisplayAlert("Notice !", "Dear Auditor" + luser.UserNotify, "OK");
									DialogHelper.HideLoading();
									ImgFor_Login.IsEnabled = true;
									return;
								}
							}
						}
						else
						{
							DialogHelper.HideLoading();
							BaseVm.IsDownloaderOn = false;
							BaseVm.Title = "";
							BaseVm.Lbl01 = "";

							await DisplayAlert("", "Sorry but your Username or Password is not valid on the system. Please type in valid Username and Password", "Continue");

							if (string.IsNullOrWhiteSpace(""))
							{
								EntryFor_Password.Text = string.Empty;
							}
							ImgFor_Login.IsEnabled = true;
							return;
						}



					}
					else
					{
						// The offline branch follows the button handler's: sync record, stored
						// user, local credential match, then the audit list.
						using (var ctx = new LocalDB())
						{

							if (ctx.GetSycronDetail() == null)
							{
								DialogHelper.HideLoading();
								await DisplayAlert("No WIFI Signal", "\n Sorry but you do not have a signal so we cannot download the setup. Please ensure you have internet connection to continue", "Continue");
								ImgFor_Login.IsEnabled = true;
								return;
							}


							if (ctx.GetUser() == null)
							{
								DialogHelper.HideLoading();
								await DisplayAlert("No WIFI Signal", "\n Sorry but you do not have a signal so we cannot download the setup. Please ensure you have internet connection to continue", "Continue");
								ImgFor_Login.IsEnabled = true;
								return;
							}

							// The local match uses the credentials the sign-on service placed in
							// the boxes, trimmed.
							luser = ctx.CheckUserLocaly(EntryFor_Username.Text.Trim(), EntryFor_Password.Text.Trim());

							if (luser != null)
							{
								if (!string.IsNullOrEmpty(luser.Name))
								{



									ctx.DeleteOldAudits("S", 7);

									if (string.IsNullOrWhiteSpace(luser.OldDisplay_name))
									{
										DialogHelper.HideLoading();
										GFor_DisplayNamePopupBg.IsVisible = true;
										GFor_DisplayNamePopUp.IsVisible = true;
										ImgFor_Login.IsEnabled = true;
										return;
									}
									else
									{
										if (!luser.ISurveys_On)
										{
											DialogHelper.HideLoading();
											await DisplayAlert("Notice !", "Dear Auditor" + luser.UserNotify, "OK");
											ImgFor_Login.IsEnabled = true;
											return;
										}

									}
									//GetAllAuditList
									if (ctx.GetAllAuditList().Count() > 0)
									{
										await DisplayAlert("", "You do not have a signal but you can continue using the App with the current SETUP.", "Continue");
										// Offline continuation opens the location page even in
										// event mode.
										AuditNavigationProcess();

										DialogHelper.HideLoading();
									}
									else
									{
										DialogHelper.HideLoading();
										await DisplayAlert("No WIFI Signal", "\n Sorry but you do not have a signal so we cannot download the setup. Please ensure you have internet connection to continue", "Continue");
										ImgFor_Login.IsEnabled = true;
										return;
									}

								}
								else
								{
									DialogHelper.HideLoading();
									BaseVm.IsDownloaderOn = false;
									BaseVm.Title = "";
									BaseVm.Lbl01 = "";

									await DisplayAlert("Sorry", "\n There is no Internet connection and your login credentials do not match those on this device.", "Continue");

									EntryFor_Password.Text = string.Empty;
									ImgFor_Login.IsEnabled = true;
									return;
								}
							}
							else
							{
								DialogHelper.HideLoading();
								BaseVm.IsDownloaderOn = false;
								BaseVm.Title = "";
								BaseVm.Lbl01 = "";

								await DisplayAlert("", "Sorry but you cannot continue because you do not have a Signal. The Audits require downloading.", "Continue");


								EntryFor_Password.Text = string.Empty;
								ImgFor_Login.IsEnabled = true;
								return;
							}
						}

					}

				}

			}
			catch (Exception ex)
			{
				// The catch shows the exception text in an alert instead of writing it to the log.
				// It leaves the loading overlay and the button as they were.
				await DisplayAlert("Debug Mode", "\n Exception Detail: " + ex.Message, "Continue");
			
			}

		}
	}
}
