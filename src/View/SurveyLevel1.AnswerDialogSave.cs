/*
 * Handles the answer dialog on a survey page: saving an answer, recording the chosen responsible
 * persons, uploading or finishing the audit, and animating the audit note popup. Chosen persons
 * are written back to the local database and joined into one "Name~Role|Name~Role" string on the
 * selected item and on the dialog's binding context. Saving checks the text, numeric and date
 * inputs, then updates the level 2 or level 3 record, recalculates the total score in the view
 * model and checks whether every question is done. Uploading saves the audit first, then either
 * opens the pre/post assessment page, when such questions exist for this audit, or runs the upload
 * straight away.
 */
using QuaveVan.Common;
using QuaveVan.Model;
using QuaveVan.ViewModel;
using Newtonsoft.Json;
using Plugin.DeviceInfo;
using SQLite;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaveVan.View
{
    public partial class SurveyLevel1 : ContentPage
    {
        #region @Variable Section


        /// <summary>
        /// View model shared by this page. It is the binding context for the person title and audit
        /// note image, and it holds the popup flags, the audit photo path and the total score.
        /// </summary>
        private SurveyLevelsViewModel PageVm;

        /// <summary>
        /// Tier key for this location. It is used to find an in-progress saved audit and to load
        /// the responsible-person list.
        /// </summary>
        private int Location_NPK;
        /// <summary>
        /// Key handed to PreAndPostPage after Saved_Audit runs in JustUpload.
        /// </summary>
        private int ReturnedNpkOfSavedAudit;
        #endregion @Variable Section

        #region @Function 0 - MethodFor_SelectedQRPerson|||1 - ProcessFor_ReponsiblePerson


        /// <summary>
        /// Writes every ticked responsible person back to the database, tied to the current
        /// question. Their names and roles go onto the question as one joined string. Failures are
        /// logged to a file and never shown to the user.
        /// </summary>
        private void MethodFor_SelectedQRPerson()
        {
            try
            {
                using (LocalDB ctx = new LocalDB())
                {
                    // OfType skips any items that are not selectable persons, and only entries
                    // whose Selected flag is set are kept.
                    var QRList = LViewFor_RPerson.ItemsSource.OfType<SelectableData<Model.LResponsiblePerson>>().Where(p => p.Selected).ToList();

                    if (QRList.Count() > 0)
                    {
                        // Two people, A as Manager and B as Lead, give "A~Manager|B~Lead". The
                        // first entry has no leading separator.
                        string SelectedQRPersons = "";
                        foreach (SelectableData<Model.LResponsiblePerson> item in QRList)
                        {
                            // A copy is stored with IsSelected false and QPK set to the current
                            // question's NPK, which links the person record to this question.
                            Model.LResponsiblePerson LResponsiblePerson = new Model.LResponsiblePerson
                            {
                                ID = item.Data.ID,
                                EMail = item.Data.EMail,
                                Name = item.Data.Name,
                                Role = item.Data.Role,
                                IsSelected = false,
                                QPK = SelectedObj.NPK,
                                SavedAuditPK = item.Data.SavedAuditPK,
                                SavedQPK = item.Data.SavedQPK,
                                AuditPK = item.Data.AuditPK,
                                Tier_Npk = item.Data.Tier_Npk,
                                Tier_Level = item.Data.Tier_Level,
                            };
                            ctx.UpdateRPerson(LResponsiblePerson);
                            SelectedQRPersons = String.IsNullOrWhiteSpace(SelectedQRPersons) ? item.Data.Name + "~" + item.Data.Role : SelectedQRPersons + "|" + item.Data.Name + "~" + item.Data.Role;
                        }
                        // The dialog's context must be an SSurvey_LevelMerged, or the cast gives
                        // null and the exception lands in the catch below. Setting both objects
                        // keeps the open dialog in step with the item.
                        SelectedObj.QRPerson = SelectedQRPersons;
                        (CustomDialog.BindingContext as SSurvey_LevelMerged).QRPerson = SelectedQRPersons;
                    }
                    else
                    {
                        // When no one is ticked, only the selected item is cleared, and the dialog
                        // context keeps its earlier string.
                        SelectedObj.QRPerson = "";
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is written to a text log with this source tag and is not rethrown.
                using (FileHelper FileHelper = new FileHelper())
                {
                    //Manage Error Handling for Report
                    FileHelper.WriteText(ex.Message, "Survey_Level1.xaml.cs/MethodFor_SelectedQRPerson");
                }
            }
        }

        //Start R_Person Method
        private bool ProcessFor_ReponsiblePerson(bool _isQRPerson, bool IsAction)
        {
            // The starting value is overwritten in both branches: true when the person panel is
            // shown, false otherwise. IsAction only picks the string bound to the complete button.
            bool Result = true;
            //Set Complete Button String true=Q.R,false:Audit
            BtnFor_RPersonComplete.BindingContext = IsAction ? "IsNegativeAnswer" : "IsPositive";

            // The database is opened even when the panel is not shown. Returning inside the using
            // still disposes it.
            using (LocalDB ctx = new LocalDB())
            {
                if (_isQRPerson)
                {
                    GFor_ResponsiblePerson.IsVisible = true;
                    GFor_ResponsiblePerson.BindingContext = CustomDialog.BindingContext;
                    GFor_QRPersonTitle.BindingContext = PageVm;
                    ImgFor_RPersonAuditNote.BindingContext=PageVm;
                    // Looks for an in-progress save (status "I") for this audit, level and
                    // location. If several match, only the first is used.
                    var unfinishedSave = ctx.GetAllLSaved_Audits().Where(p => p.Audit_Npk == NavParams.AuditNpk && p.Tier_Level == NavParams.LocationLevel && p.Tier_Npk == Location_NPK && p.Status == "I").FirstOrDefault();
                    if (unfinishedSave != null)
                    {
                        GetMultiListDataForRPerson(unfinishedSave.npk, Location_NPK, NavParams.LocationLevel);
                    }
                    else
                    {
                        // Zero is passed when no in-progress save exists, so the list loads
                        // without a saved audit key.
                        GetMultiListDataForRPerson(0, Location_NPK, NavParams.LocationLevel);
                    }
                    Result = true;
                }
                else
                {
                    Result = false;
                }
                return Result;
            }
        }

        #endregion @Function 0 - MethodFor_SelectedQRPerson|||1 - ProcessFor_ReponsiblePerson

        #region @Function 3 - UploadAndGatherAssesses

        /// <summary>
        /// Hides the complete panel and counts the pre/post questions (mode 1 or 2) linked to this
        /// audit. For example, a count of 3 shows the generating message, saves and opens
        /// PreAndPostPage. A count of 0 shows the uploading message, saves and uploads.
        /// </summary>
        private async void JustUpload()
        {

            using (LocalDB ctx = new LocalDB())
            {
                SPanelFor_ComplateButton.IsVisible = false;
                //Check if Pre Post Assesses exist
                int prePostCount = ctx.GetAllPrePostQuestions().Where(p => (p.mode == 2 || p.mode == 1) && p.audit_link == NavParams.AuditNpk).ToList().Count();
                if (prePostCount > 0)
                {
                    await FuncForCustomDialog("Please Wait!..", "Generating Assessments this could take some minutes depending on the number of photos being uploaded");
                    Saved_Audit();
                    // Setting MainPage replaces the whole page root instead of pushing onto the
                    // navigation stack.
                    Application.Current.MainPage = new PreAndPostPage(true, ReturnedNpkOfSavedAudit);
                }
                else
                {
                    await FuncForCustomDialog("Uploading Please Wait!..", "Uploading Assessments this could take some minutes depending on the number of photos being uploaded");
                    Saved_Audit();
                    UploadProcess();
                }
                // Runs on both paths, including after the main page has been replaced.
                BtnFor_AllComplated.IsEnabled = true;
            }
        }

        #endregion @Function 3 - UploadAndGatherAssesses

        #region @Function 5 - AuditNotePhoto

        /// <summary>
        /// Opening sets both opacities to 0 first so the fade starts from invisible. The background
        /// then fades to 0.8 and the container to 1, one after the other, about 500 ms in total.
        /// Closing fades both out before clearing the flag.
        /// </summary>
        private async Task AuditNoteAnimation(bool _IsOn)
        {
            if (_IsOn)
            {
                //Prepare for Openning
                GFor_AuditNoteBg.Opacity = 0;
                FrmFor_AuditNoteContainer.Opacity = 0;
                // The popup flag is raised before fading so bound elements are showing while their
                // opacity rises.
                PageVm.IsAuditPopupOn = true;

                await GFor_AuditNoteBg.FadeTo(0.8, 250, Easing.CubicInOut);
                await FrmFor_AuditNoteContainer.FadeTo(1, 250, Easing.CubicInOut);

                //Add focus on Notes Keyboard is Open
                if (PageVm.IsAuditNoteOn) { EditorFor_AuditNote.Unfocus(); EditorFor_AuditNote.Focus(); };

            }
            else
            {
                await GFor_AuditNoteBg.FadeTo(0, 250, Easing.CubicInOut);
                await FrmFor_AuditNoteContainer.FadeTo(0, 250, Easing.CubicInOut);
                // Cleared only after both fades finish, so the popup stays up during the fade out.
                PageVm.IsAuditPopupOn = false;
                EditorFor_AuditNote.Unfocus();
                //Prevent Qucik Opening
                await Task.Delay(60);
            }
        }

        #endregion @Function 5 - AuditNotePhoto

        #region @Function 6 - Custom Message

        /// <summary>
        /// The wait dialog is awaited first. The abandon options and complete panel are then
        /// hidden, the audit is saved as complete-unfinished, and the page moves to the summary
        /// page.
        /// </summary>
        public async void MethodFor_CompleteUnfinished()
        {
            await FuncForCustomDialog("PREPARING 'Complete - Unfinished'", "Please wait as this will take a few seconds");
            GridFor_AbandonOptions.IsVisible = false;
            GridFor_AbandonOptionsBg.IsVisible = false;
            SPanelFor_ComplateButton.IsVisible = false;
            BtnFor_AllComplated.IsEnabled = true;
            SaveAuditFor_CompleteUnFinished();
            NavToSummeryPage();
        }

        /// <summary>
        /// Dispatches on the title string. Titles not listed fall to the default case and change
        /// nothing.
        /// </summary>
        private async Task Messager(string _Title, string _Color, int _Interval)
        {
            switch (_Title)
            {
                case "OpenAuditNote":
                    {
                        await AuditNoteAnimation(true);
                        break;
                    }
                case "CloseAuditNote":
                    {
                        await AuditNoteAnimation(false);
                        break;
                    }
                // Assumes the first child of the photo grid is a Frame whose content is an Image.
                case "ClearAuditPhoto":
                    {
                        (((GFor_DisplayAuditPhoto.Children[0] as Frame).Content) as Image).Source = null;
                        break;
                    }
                case "ReTakeAuditPhoto":
                case "PickAuditPhoto":
                    {
                        // A blank photo path leaves the current image as it is.
                        if (string.IsNullOrWhiteSpace(PageVm.AuditPhotoSource)) { break; }

                        // On iOS the image is read as a stream through FileHelper. On Android,
                        // "Windows" and UWP it is loaded by file path, and on any other platform
                        // nothing is set.
                        switch (Device.RuntimePlatform)
                        {
                            case Device.iOS:
                                (((GFor_DisplayAuditPhoto.Children[0] as Frame).Content) as Image).Source = ImageSource.FromStream(() => new FileHelper().GetStream(PageVm.AuditPhotoSource));
                                break;
                            case Device.Android:
                            case "Windows":
                            case Device.UWP:
                                (((GFor_DisplayAuditPhoto.Children[0] as Frame).Content) as Image).Source = ImageSource.FromFile(PageVm.AuditPhotoSource);
                                break;
                        }
                        break;
                    }
                default:
                    { break; }
            }
        }

        #endregion @Function 6 - Custom Message

        #region @Event Zone

        /// <summary>
        /// Copies the sender's text, or "" when it is null, into the answer button and the notepad.
        /// It then hides the image, clear, note and save controls, opens the notepad popup and
        /// gives it focus.
        /// </summary>
        private void BtnFor_TextType_Clicked(object sender, EventArgs e)
        {
            //Open NotPad PopUp
            BtnFor_TextType.Text = (sender as Button).Text ?? "";
            NotepadFor_TextType.Text = BtnFor_TextType.Text;
            SPnlFor_Image.IsVisible = false;
            BtnFor_TextType.IsVisible = false;
            BtnFor_TextClear.IsVisible = false;
            GFor_TextTypePopupBg.IsVisible = true;
            FrmFor_TextTypePopup.IsVisible = true;
            NotepadFor_TextType.Focus();

            SPanelFor_CNote.IsVisible = false;
            BtnFor_CustomDialog_Save.IsVisible = false;
        }

        /// <summary>
        /// Typed text becomes the answer on both the hidden entry and the button, and the save
        /// controls come back. Blank text clears the answer, closes the dialog, clears the list
        /// selection and leaves only Abandon visible.
        /// </summary>
        private void BtnFor_TextTypeNotePadContinue_Clicked(object sender, EventArgs e)
        {
            //Display Answer as Entry
            GFor_TextTypePopupBg.IsVisible = false;
            FrmFor_TextTypePopup.IsVisible = false;
            if (!string.IsNullOrWhiteSpace(NotepadFor_TextType.Text))
            {
                SPanelFor_TextTypeAnswer.IsVisible = true;
                BtnFor_TextType.IsVisible = true;
                BtnFor_TextClear.IsVisible = true;
                EntrFor_Answer.Text = NotepadFor_TextType.Text;
                BtnFor_TextType.Text = NotepadFor_TextType.Text;
                BtnFor_CustomDialog_Save.IsVisible = true;
                SPnlFor_Image.IsVisible = true;
                SPanelFor_CNote.IsVisible = true;

            }
            else
            {
                BtnFor_TextType.Text = "";
                EntrFor_Answer.Text = "";

                SPanelFor_TextTypeAnswer.IsVisible = false;
                listViewFor_Slevels.IsVisible = true;
                listViewFor_Slevels.SelectedItem = null;
                CustomDialog.IsVisible = false;
                SPanelFor_CNote.IsVisible = false;
                SPnlFor_Image.IsVisible = false;
                BtnFor_CustomDialog_Abandon.IsVisible = true;
                BtnFor_CustomDialog_Save.IsVisible = false;
            }
        }

        /// <summary>
        /// Only opens the abandon options. Nothing is saved here.
        /// </summary>
        private void ImgFor_Back_Tapped(object sender, EventArgs e)
        {
            GridFor_AbandonOptionsBg.IsVisible = true;
            GridFor_AbandonOptions.IsVisible = true;
            GridFor_CaptionChange.IsVisible = false;
        }

        /// <summary>
        /// Checks run in this order: text answer, numeric answer, unpicked date, then empty answer.
        /// The first three clear SelectedObj and the list selection before returning.
        /// </summary>
        public void BtnFor_CustomDialog_Save_Clicked(object sender, EventArgs e)
        {
            try
            {

                // The dialog is hidden and the list shown before validation, so a failed check
                // also leaves the dialog closed.
                ImgFor_Back.IsVisible = true;
                CustomDialog.IsVisible = false;
                listViewFor_Slevels.IsVisible = true;
                if (SPanelFor_TextTypeAnswer.IsVisible && string.IsNullOrWhiteSpace(BtnFor_TextType.Text))
                {
                    LblFor_NotifyFor_TextType.Text = "Please type Answer and hit save button";
                    LblFor_NotifyFor_TextType.IsVisible = true;

                    LookupBackgroundColor_Default();//Starus Bar
                    SelectedObj = null;
                    listViewFor_Slevels.SelectedItem = null;
                    return;
                }
                else if (SPanelFor_TextTypeAnswer.IsVisible && !string.IsNullOrWhiteSpace(BtnFor_TextType.Text))
                {
                    EntrFor_Answer.Text = BtnFor_TextType.Text;
                    LblFor_NotifyFor_TextType.IsVisible = false;
                }
                if (SPanelFor_NumericTypeAnswer.IsVisible && string.IsNullOrWhiteSpace(EntrFor_NumericType.Text))
                {
                    LblFor_NotifyFor_NumericType.Text = "Please Enter numeric characters and hit save button";
                    LblFor_NotifyFor_NumericType.IsVisible = true;

                    LookupBackgroundColor_Default();//Starus Bar
                    SelectedObj = null;
                    listViewFor_Slevels.SelectedItem = null;
                    return;
                }
                else if (SPanelFor_NumericTypeAnswer.IsVisible && !string.IsNullOrWhiteSpace(EntrFor_NumericType.Text))
                {
                    EntrFor_Answer.Text = EntrFor_NumericType.Text;
                    LblFor_NotifyFor_NumericType.IsVisible = false;
                }
                //For Validate Apllication By BtnFor_SelectTheDate
                if (BtnFor_SelectTheDate.IsVisible)
                {
                    // The alert is not awaited, so the method returns while it is still showing.
                    DisplayAlert("Notice !...", "Please select a Date", "Ok");
                    LookupBackgroundColor_Default();//Starus Bar
                    SelectedObj = null;
                    listViewFor_Slevels.SelectedItem = null;
                    return;
                }
                // Only an exact empty string stops here. In this case the selection is kept,
                // unlike in the checks above.
                if (EntrFor_Answer.Text == "")
                {
                    DisplayAlert("Notice !...", "Please choose one of the answer and hit save button", "Ok");
                    return;
                }
                LblFor_SubTitle.IsVisible = false;

                // Trailing whitespace is removed from the audit title.
                LblFor_Title.Text = GetAuditByNPK().TrimEnd();
                LblFor_SubTitle.Text = "";
                if (PageVm.IsAuditGuidanceBtnOn)
                {
                    // With the guidance button on, the subtitle row gets a minimum height of 46
                    // when App.DeviceType is true and 72 otherwise.
                    if (App.DeviceType)
                    {
                        GFor_SubTitle.MinimumHeightRequest = 46;
                    }
                    else
                    {
                        GFor_SubTitle.MinimumHeightRequest = 72;
                    }
                }

                // Level 1 answers are not written in this switch. Levels 2 and 3 are saved with
                // App.Color001 and then have their selection cleared.
                switch ((CustomDialog.BindingContext as SSurvey_LevelMerged).SurveyLevel)
                {
                    case 1:
                        break;
                    case 2:
                        UpdateLSurvey_Level2(SelectedObj, App.Color001);
                        SelectedObj = null;
                        listViewFor_Slevels.SelectedItem = null;
                        break;
                    case 3:
                        UpdateLSurvey_Level3(SelectedObj, App.Color001);
                        SelectedObj = null;
                        listViewFor_Slevels.SelectedItem = null;
                        break;
                }

                //Calculate overall Scores
                PageVm.TotalScores = ProcessManager.QuestionScoreCalculate().ToString();

                // Runs after the score recalculation, so it sees the answer just saved.
                CheckIfAllComplated();
                LookupBackgroundColor_Default();//Starus Bar

                BtnFor_CustomDialog_Abandon.IsVisible = false;
                BtnFor_CustomDialog_Save.IsVisible = false;

            }
            catch (Exception ex)
            {
                // Any exception from the steps above is shown to the user as an alert.
                DisplayAlert("Detail of error:", ex.Message, "Ok");
                
            }
        }

        #endregion @Event Zone
    }
}
