/*
 * Runs the pop-ups of the HazardHunter page: the image pop-up's abandon and continue buttons, the
 * leave confirmation raised by the Abandon and Save buttons, and the search box that filters the
 * focus, responsible or equipment lists. Each tap handler first awaits a short button animation,
 * then logs the action through SLogSurvery and closes, saves or opens a PopUpWindow. The search
 * handlers read CurrentState to pick the list being searched. They store the typed text in
 * TxtFor_Search or TxtFor_SearchKey and start the matching waitToShow timer method. The equipment
 * branches first probe LEquipment_Data to choose between an English-text query and a query through
 * LEquipment_Data_Languages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using QuaveVan.Assets;
using QuaveVan.DB.SqlLifeTimes;
using QuaveVan.JsonParam;
using QuaveVan.Model;
using QuaveVan.Net;
using QuaveVan.Settings_Config;
using QuaveVan.ViewModel;
using Newtonsoft.Json;
using Plugin.Media;
using SkiaSharp;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaveVan.View
{
    public partial class HazardHunter : ContentPage
    {
        #region PopUp Image

        /// <summary>
        /// Awaits the scale animation so it plays out before CancelPopUp runs.
        /// </summary>
        private async void BtnFor_PopUpAbandonTapGesture_Tapped(object sender, EventArgs e)
        {
            await BtnFor_PopUpAbandon.AnimationFor_ScaleXY_ImgAsync();
            CancelPopUp();
        }

        /// <summary>
        /// Same pattern as the abandon button: the animation is awaited first, then SavePopUp runs.
        /// </summary>
        private async void BtnFor_PopUpContinueTapGesture_Tapped(object sender, EventArgs e)
        {
            await BtnFor_PopUpContinue.AnimationFor_ScaleXY_ImgAsync();
            SavePopUp();
        }

        #endregion

        #region Images

        /// <summary>
        /// Opens the embedded PNG from this page's assembly; GetManifestResourceStream gives a new
        /// stream on each call, or null when no resource has that name.
        /// </summary>
        Stream GetPopUpAbandonStream()
        {
            return GetType().GetTypeInfo().Assembly.GetManifestResourceStream("QuaveVan.Asset.ImgFor_PopUpAbandon.png");
        }
        Stream GetPopUpCompleteStream()
        {
            return GetType().GetTypeInfo().Assembly.GetManifestResourceStream("QuaveVan.Asset.ImgFor_PopUpComplete.png");
        }

        /// <summary>
        /// Gives each button its image in two ways. SetStream receives a Task&lt;Stream&gt; built
        /// with the constructor, which does not start it. Source gets ImageSource.FromStream with
        /// the getter itself, so every image load calls the getter and opens a fresh stream.
        /// </summary>
        void init_Images()
        {
            BtnFor_PopUpAbandon.SetStream = new Task<Stream>(GetPopUpAbandonStream);
            BtnFor_PopUpContinue.SetStream = new Task<Stream>(GetPopUpCompleteStream);

            BtnFor_PopUpAbandon.Source = ImageSource.FromStream(GetPopUpAbandonStream);
            BtnFor_PopUpContinue.Source = ImageSource.FromStream(GetPopUpCompleteStream);
        }
        #endregion
        #region UserAddDailySaving Methodes
        /// <summary>
        /// Hides SPnlFor_ImageProcess before looking at the action, so every action clears that
        /// panel. Only OnSaveAbandness goes further and opens a confirmation dialog; OnSaveWork and
        /// any other value just return. The body has no await, so its work is finished by the time
        /// the task is returned.
        /// </summary>
        private async Task FinishForm(ActionResult actionResult)
        {
            SPnlFor_ImageProcess.IsVisible = false;
            switch (actionResult)
            {
                case ActionResult.OnSaveAbandness:
                    // Picks the dialog text by comparing list sizes. With 5 entries in
                    // Old_NotPoints and 3 in LDailySavingNote, the user is warned that unsaved
                    // data will be lost; with 3 and 3, only a plain confirmation is shown. In both
                    // dialogs only CONTINUE calls SetCurrentPage, and CANCEL only logs.
                    if (Old_NotPoints.Count > LDailySavingNote.Count)
                    {
                        var pictureOption = new PopUpWindow(this,
                                (new PopUpWindowBuilder()).SetTitle("On Leave")
                                .SetMessage("any Unsaved data would be lost, Are you sure you want to continue?")
                                .SetPositiveBtnText("CONTINUE")
                                .SetPositiveBtnFunc((() =>
                                {
                                    // The log text differs from the plain dialog's "Continue", so
                                    // the log records which dialog the user confirmed.
                                    SLogSurvery.Actions_Btn_Add(SGlobVar.CaEvN, "Survery", "FormFocus", "Continue discard saving");
                                    SetCurrentPage();
                                }))
                                .SetNegativeBtn_Visibility(true)
                                .SetNegativeBtnText("CANCEL")
                                .SetNegativeBtnFunc((() =>
                                {
                                    SLogSurvery.Actions_Btn_Add(SGlobVar.CaEvN, "Survery", "FormFocus", "Cancel discard saving");
                                }))
                        );
                        // The dialog is built over this page, and the user's choice is handled
                        // later by the button callbacks above.
                        pictureOption.Show();
                    }
                    else
                    {
                        var pictureOption = new PopUpWindow(this,
                            (new PopUpWindowBuilder()).SetTitle("On Leave")
                            .SetMessage("Are you sure you want to continue?")
                            .SetPositiveBtnText("CONTINUE")
                            .SetPositiveBtnFunc((() =>
                            {
                                SLogSurvery.Actions_Btn_Add(SGlobVar.CaEvN, "Survery", "FormFocus", "Continue");
                                SetCurrentPage();
                            }))
                            .SetNegativeBtn_Visibility(true)
                            .SetNegativeBtnText("CANCEL")
                            .SetNegativeBtnFunc((() =>
                            {
                                SLogSurvery.Actions_Btn_Add(SGlobVar.CaEvN, "Survery", "FormFocus", "No Continue");
                            }))
                        );
                        pictureOption.Show();
                    }
                    break;
                case ActionResult.OnSaveWork:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// LoopShow shows the busy indicator for the whole handler. LoopHiden runs after the try
        /// block, and also inside the catch when an exception is caught. The action runs only when
        /// the tap animation returns true.
        /// </summary>
        private async void BtnFor_AbandonTapGesture_Tapped(object sender, EventArgs e)
        {
            LoopShow();
            try
            {
                if (await BtnFor_Abandon.AnimationFor_SmallButtonTapAsync())
                {
                    // The button is disabled while the log call and FinishForm are started.
                    // Neither is awaited, so the button is enabled again as soon as both calls
                    // have returned their tasks.
                    BtnFor_Abandon.IsEnabled = false;
                    _ = SLogSurvery.Actions_Btn_Add(SGlobVar.CaEvN, "Survery", "HazardHunter", "Abandon");
                    // Opens the leave confirmation. Because the task is discarded, the handler
                    // goes on to LoopHiden without waiting for the user's answer.
                    _ = FinishForm(ActionResult.OnSaveAbandness);
                    BtnFor_Abandon.IsEnabled = true;
                }
            }
            catch (Exception)
            {
                LoopHiden();
            }
            LoopHiden();
        }

        /// <summary>
        /// Follows the same busy-indicator, animation and disable/enable pattern as the Abandon
        /// handler. Its FinishForm call with OnSaveWork only hides the image-process panel.
        /// </summary>
        private async void BtnFor_SaveTapGesture_Tappedasync(object sender, EventArgs e)
        {
            LoopShow();
            try
            {
                if (await BtnFor_Save.AnimationFor_SmallButtonTapAsync())
                {
                    BtnFor_Save.IsEnabled = false;
                    _ = SLogSurvery.Actions_Btn_Add(SGlobVar.CaEvN, "Survery", "HazardHunter", "Save");
                    _ = FinishForm(ActionResult.OnSaveWork);
                    BtnFor_Save.IsEnabled = true;
                }
            }
            catch (Exception)
            {
                LoopHiden();
            }
            LoopHiden();
        }
        #endregion

        #region PopUp List 

        /// <summary>
        /// Passes an empty string to the select method of whichever list is open. Any other state
        /// changes nothing, but the tap is still logged in every state.
        /// </summary>
        async void BtnFor_PopUpAbandonTapGesture1_Tapped(object sender, EventArgs e)
        {
            if (CurrentState == SPageCurrentState.Focus_List)
                await SelectFocus("");
            else if (CurrentState == SPageCurrentState.Responsible_List)
                await SelectResponsible("");
            else if (CurrentState == SPageCurrentState.Priority_List)
                await SelectPriority("");
            _ = SLogSurvery.GLog_Logger(
                          $@"HazardHunter", $@"POP_UP_ABANDON", $@"single clicked",
                          $@"", "HazardHunter", "INFO", $@"USER", DateTime.Now);
        }
        #endregion

        /// <summary>
        /// Uses the string returned by GetBase64Image as the manifest resource name inside this
        /// page's assembly.
        /// </summary>
        Stream GetAssetStream()
        {
            return GetType().GetTypeInfo().Assembly.GetManifestResourceStream(GetBase64Image());
        }

        /// <summary>
        /// Casts sender to Editor, so the handler must be wired only to an Editor. Empty or null
        /// text returns at once, so clearing the box neither restarts a timer nor writes a log.
        /// </summary>
        private async void EntryFor_POPUP_SEARCH_TextChanged(object sender, TextChangedEventArgs e)
        {
            Editor senderI = (Editor)sender;
            if (string.IsNullOrEmpty(senderI.Text))
            {
                return;
            }
            var sTblName = (senderI).TableName();
            // Default query over the Editor's own table: ID and TEXT_ENG (falling back to TEXT)
            // for rows whose TEXT contains the typed text, ordered by ID and capped at 500 rows.
            // Every branch below replaces it.
            string sql = $@"SELECT {sTblName}.ID,COALESCE({sTblName}.TEXT_ENG,{sTblName}.TEXT) as TEXT 
from {sTblName}  where {sTblName}.TEXT  Like('%{(senderI).Text}%') order by {sTblName}.ID  ASC LIMIT 500";
            if (CurrentState == SPageCurrentState.Responsible_List)
            {
                // With no company CID, the code finds the first focus whose CID is the user's CID
                // followed by at least one character. In LIKE, "_" matches any one character. For
                // example, a user CID "AB" matches "AB1" and "ABC-7" but not "AB".
                if (string.IsNullOrEmpty(SSettings.Company.CID))
                {
                    var Ids = await SHazardHunterDb.SHazardFocusDbInst.ConDB().FindWithQueryAsync<LHazardFocus>("select * from LHazardFocus where CID like ?", SSettings.User.User_CID + "_%");
                    if (Ids == null)
                    {
                        // A missing focus is replaced by a new LHazardFocus, so Ids.Id can still
                        // be read; it then holds that type's default Id.
                        Ids = new LHazardFocus();
                    }
                    sql = $"SELECT * from LUsers where Participant_ID = '{Ids.Id}'";
                }
                else
                {
                    sql = $"SELECT * from LUsers where CID = '{SSettings.Company.CID}'";
                }
                // The text is stored before the timer starts, so the responsible-list timer method
                // can read the latest text.
                TxtFor_Search = senderI.Text;
                waitToShow_TimerFor_Edittxt_Responsible();

                _ = SLogSurvery.GLog_Logger(
                       $@"Searcing {senderI.TableName()} with, Text = {(senderI).Text}, Table Text, ", "InspectionSearch", "EntryFor_SEARCH_TextChanged", "",
                       $@"", $@"Located in: HazardHunter.xaml.cs", "INFO", $@"OLD_LOGER-USER", DateTime.Now
                   );
            }
            else if (CurrentState == SPageCurrentState.Focus_List)
            {
                if (string.IsNullOrEmpty(SSettings.Company.CID))
                {
                    // Uses the same CID rule as the responsible branch, but matches focus rows
                    // directly in one query.
                    sql = $"SELECT * from LHazardFocus where CID like '{SSettings.User.User_CID}_%'";
                }
                else
                {
                    sql = $"SELECT * from LHazardFocus where CID = '{SSettings.Company.CID}'";
                }
                TxtFor_Search = senderI.Text;
                waitToShow_TimerFor_Edittxt_Focus();
                _ = SLogSurvery.GLog_Logger(
                       $@"Searcing {senderI.TableName()} with, Text = {(senderI).Text}, Table Text, ", "InspectionSearch", "EntryFor_SEARCH_TextChanged", "",
                       $@"", $@"Located in: HazardHunter.xaml.cs", "INFO", $@"OLD_LOGER-USER", DateTime.Now
                   );
            }
            else
            {
                // SkuNumber_Tbx and MakeModel_Tbx are collections of states. All three branches
                // below build the same two queries, so a state found in neither collection is
                // searched the same way.
                if (SkuNumber_Tbx.Contains(CurrentState))
                {
                    // Parameterized probe: any LEquipment_Data row whose TEXT contains the text
                    // selects the English query. With no match, the search goes through
                    // LEquipment_Data_Languages.TEXT_INT for the language code stored under
                    // LANGUAGE_ID in LSYSConfigTable. Both queries compare the upper-cased
                    // LObjectType with the upper-cased state caption, and a NULL type counts as
                    // 'EQU'. So a caption "Equ" matches rows with no type.
                    var CheckEnglish = await SSurveyDb.SSurveyInst.ConDB().FindWithQueryAsync<LEquipment_Data>("SELECT TEXT from LEquipment_Data where TEXT like ? limit 1", "%" + (senderI).Text + "%");
                    if (CheckEnglish != null)
                    {
                        sql = $@"SELECT * from LEquipment_Data where TEXT LIKE('%{(senderI).Text}%') and UPPER(COALESCE(LObjectType,'EQU'))='{GetCurrentStateCaption().ToUpper()}' LIMIT 500";
                    }
                    else
                    {
                        sql = $@"select * from LEquipment_Data where ID IN(SELECT Sys_Id from LEquipment_Data_Languages where TEXT_INT LIKE('%{(senderI).Text}%') 
and Language_Code = (Select LSYSConfigTable.VALUE from LSYSConfigTable where LSYSConfigTable.Key = 'LANGUAGE_ID') 
and UPPER(COALESCE(LObjectType,'EQU'))='{GetCurrentStateCaption().ToUpper()}') LIMIT 500";
                    }
                }
                else if (MakeModel_Tbx.Contains(CurrentState))
                {
                    var CheckEnglish = await SSurveyDb.SSurveyInst.ConDB().FindWithQueryAsync<LEquipment_Data>("SELECT TEXT from LEquipment_Data where TEXT like ? limit 1", "%" + (senderI).Text + "%");
                    if (CheckEnglish != null)
                    {
                        sql = $@"SELECT * from LEquipment_Data where TEXT LIKE('%{(senderI).Text}%') and UPPER(COALESCE(LObjectType,'EQU'))='{GetCurrentStateCaption().ToUpper()}' LIMIT 500";
                    }
                    else
                    {
                        sql = $@"select * from LEquipment_Data where ID IN(SELECT Sys_Id from LEquipment_Data_Languages where TEXT_INT LIKE('%{(senderI).Text}%') 
and Language_Code = (Select LSYSConfigTable.VALUE from LSYSConfigTable where LSYSConfigTable.Key = 'LANGUAGE_ID') and UPPER(COALESCE(LObjectType,'EQU'))='{GetCurrentStateCaption().ToUpper()}') LIMIT 500";
                    }
                }
                else
                {
                    var CheckEnglish = await SSurveyDb.SSurveyInst.ConDB().FindWithQueryAsync<LEquipment_Data>("SELECT TEXT from LEquipment_Data where TEXT like ? limit 1", "%" + (senderI).Text + "%");
                    if (CheckEnglish != null)
                    {
                        sql = $@"SELECT * from LEquipment_Data where TEXT LIKE('%{(senderI).Text}%') and UPPER(COALESCE(LObjectType,'EQU'))='{GetCurrentStateCaption().ToUpper()}' LIMIT 500";
                    }
                    else
                    {
                        sql = $@"select * from LEquipment_Data where ID IN(SELECT Sys_Id from LEquipment_Data_Languages where TEXT_INT LIKE('%{(senderI).Text}%') 
and Language_Code =(Select LSYSConfigTable.VALUE from LSYSConfigTable where LSYSConfigTable.Key = 'LANGUAGE_ID') and UPPER(COALESCE(LObjectType,'EQU'))='{GetCurrentStateCaption().ToUpper()}') LIMIT 500";
                    }
                }
                // Equipment searches store the text in TxtFor_SearchKey and use the general timer,
                // unlike the list branches, which use TxtFor_Search.
                TxtFor_SearchKey = senderI.Text;
                waitToShow_TimerFor_Edittxt();
                _ = SLogSurvery.GLog_Logger(
                       $@"Searcing {senderI.TableName()} with, Text = {(senderI).Text}, Table ItemName, ", "InspectionSearch", "EntryFor_SEARCH_TextChanged", "",
                       $@"", $@"Located in: HazardHunter.xaml.cs", "INFO", $@"OLD_LOGER-USER", DateTime.Now
                   );
            }
        }


        /// <summary>
        /// SearchBar version of the search handler: it reads SearchBar.Text instead of the sender.
        /// In the responsible and focus branches, both CID paths store the same text and start the
        /// same timer. sql has no initial value and is assigned only in the equipment branches.
        /// </summary>
        private async void EntryFor_POPUP_SEARCH_TextChangedAsync(object sender, TextChangedEventArgs e)
        {
            // An empty SearchBar returns early, matching the Editor handler.
            if (string.IsNullOrEmpty((SearchBar.Text)))
            {
                return;
            }
            string sql;
            if (CurrentState == SPageCurrentState.Responsible_List)
            {
                if (string.IsNullOrEmpty(SSettings.Company.CID))
                {
                    // Runs the same focus lookup as the Editor handler, with the same "_%" pattern
                    // on the user's CID.
                    var Ids = await SHazardHunterDb.SHazardFocusDbInst.ConDB().FindWithQueryAsync<LHazardFocus>("select * from LHazardFocus where CID like ?", SSettings.User.User_CID + "_%");
                    if (Ids == null)
                    {
                        Ids = new LHazardFocus();
                    }
                    TxtFor_Search = (SearchBar.Text);
                }
                else
                {
                    TxtFor_Search = (SearchBar.Text);
                }

                waitToShow_TimerFor_Edittxt_Responsible();


                _ = SLogSurvery.GLog_Logger(
                       $@"Search in InspectionPage with, Text = {(SearchBar.Text)}, Table ItemName, ", "InspectionSearch", "EntryFor_POPUP_SEARCH_TextChanged", "",
                       $@"", $@"Located in: InspectionPage.xaml.cs", "INFO", $@"OLD_LOGER-USER", DateTime.Now
                   );
            }
            else if (CurrentState == SPageCurrentState.Focus_List)
            {
                if (string.IsNullOrEmpty(SSettings.Company.CID))
                {
                    TxtFor_Search = (SearchBar.Text);
                }
                else
                {
                    TxtFor_Search = (SearchBar.Text);
                }

                waitToShow_TimerFor_Edittxt_Focus();

                _ = SLogSurvery.GLog_Logger(
                       $@"Search in InspectionPage with, Text = {(SearchBar.Text)}, Table ItemName, ", "InspectionSearch", "EntryFor_POPUP_SEARCH_TextChanged", "",
                       $@"", $@"Located in: InspectionPage.xaml.cs", "INFO", $@"OLD_LOGER-USER", DateTime.Now
                   );
            }
            else
            {
                // Same three-way equipment branching and probe as the Editor handler, using
                // SearchBar.Text in place of the Editor's text.
                if (SkuNumber_Tbx.Contains(CurrentState))
                {
                    var CheckEnglish = await SSurveyDb.SSurveyInst.ConDB().FindWithQueryAsync<LEquipment_Data>("SELECT TEXT from LEquipment_Data where TEXT like ? limit 1", "%" + (SearchBar.Text) + "%");
                    if (CheckEnglish != null)
                    {
                        sql = $@"SELECT * from LEquipment_Data where TEXT LIKE('%{(SearchBar.Text)}%') and UPPER(COALESCE(LObjectType,'EQU'))='{GetCurrentStateCaption().ToUpper()}' LIMIT 500";
                    }
                    else
                    {
                        sql = $@"select * from LEquipment_Data where ID IN(SELECT Sys_Id from LEquipment_Data_Languages where TEXT_INT LIKE('%{(SearchBar.Text)}%') 
and Language_Code = (Select LSYSConfigTable.VALUE from LSYSConfigTable where LSYSConfigTable.Key = 'LANGUAGE_ID') 
and UPPER(COALESCE(LObjectType,'EQU'))='{GetCurrentStateCaption().ToUpper()}') LIMIT 500";
                    }
                }
                else if (MakeModel_Tbx.Contains(CurrentState))
                {
                    var CheckEnglish = await SSurveyDb.SSurveyInst.ConDB().FindWithQueryAsync<LEquipment_Data>("SELECT TEXT from LEquipment_Data where TEXT like ? limit 1", "%" + (SearchBar.Text) + "%");
                    if (CheckEnglish != null)
                    {
                        sql = $@"SELECT * from LEquipment_Data where TEXT LIKE('%{(SearchBar.Text)}%') and UPPER(COALESCE(LObjectType,'EQU'))='{GetCurrentStateCaption().ToUpper()}' LIMIT 500";
                    }
                    else
                    {
                        sql = $@"select * from LEquipment_Data where ID IN(SELECT Sys_Id from LEquipment_Data_Languages where TEXT_INT LIKE('%{(SearchBar.Text)}%') 
and Language_Code = (Select LSYSConfigTable.VALUE from LSYSConfigTable where LSYSConfigTable.Key = 'LANGUAGE_ID') 
and UPPER(COALESCE(LObjectType,'EQU'))='{GetCurrentStateCaption().ToUpper()}') LIMIT 500";
                    }
                }
                else
                {
                    var CheckEnglish = await SSurveyDb.SSurveyInst.ConDB().FindWithQueryAsync<LEquipment_Data>("SELECT TEXT from LEquipment_Data where TEXT like ? limit 1", "%" + (SearchBar.Text) + "%");
                    if (CheckEnglish != null)
                    {
                        sql = $@"SELECT * from LEquipment_Data where TEXT LIKE('%{(SearchBar.Text)}%') and UPPER(COALESCE(LObjectType,'EQU'))='{GetCurrentStateCaption().ToUpper()}' LIMIT 500";
                    }
                    else
                    {
                        sql = $@"select * from LEquipment_Data where ID IN(SELECT Sys_Id from LEquipment_Data_Languages where TEXT_INT LIKE('%{(SearchBar.Text)}%') 
and Language_Code =(Select LSYSConfigTable.VALUE from LSYSConfigTable where LSYSConfigTable.Key = 'LANGUAGE_ID') 
and UPPER(COALESCE(LObjectType,'EQU'))='{GetCurrentStateCaption().ToUpper()}') LIMIT 500";
                    }
                }
                // Sets the key text before starting the timer, as in the Editor handler.
                TxtFor_SearchKey = (SearchBar.Text);
                waitToShow_TimerFor_Edittxt();
                _ = SLogSurvery.GLog_Logger(
                       $@"Search in InspectionPage with, Text = {(SearchBar.Text)}, Table ItemName, ", "InspectionSearch", "EntryFor_POPUP_SEARCH_TextChanged", "",
                       $@"", $@"Located in: InspectionPage.xaml.cs", "INFO", $@"OLD_LOGER-USER", DateTime.Now
                   );
            }




        }

        /// <summary>
        /// Clears SelectedItem after each tap so the tapped row does not stay selected. If sender
        /// is null, the cast gives null and the method returns before touching it.
        /// </summary>
        private void MyListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ListView senderI = (ListView)sender;
            if (senderI == null)
            {
                return;
            }
            (((ListView)sender)).SelectedItem = null;
        }
    }
}
