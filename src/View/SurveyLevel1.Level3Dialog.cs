/*
 * Opens the answer dialog for a level-3 survey question picked from the level list, or sends a
 * red-flagged question straight on to the action flow. The picked item is kept in SelectedObj and
 * bound to CustomDialog. Every answer panel is then hidden, and the question's NTYPE chooses which
 * panel to show: text, numeric, date, risk rating, single-choice lookup or multi-select. Each
 * branch fills its panel from the saved CAnswer, CNote and CPhoto when the question already has an
 * answer, and otherwise shows the empty input. The method returns early with an alert when a
 * lookup or multi-select question has nothing to choose. For a return from the action or summary
 * flow it then re-runs the list tap handler for the matching level-2 item, and finally sets
 * WaitUntill.
 */
using QuaveVan.Model;
using System;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace QuaveVan.View
{
    public partial class SurveyLevel1 : ContentPage
    {
        /// <summary>
        /// WhereFrom only matters at the end: the text "FromActionOrSummery" turns on the level-2
        /// re-tap, and any other value skips it. Every early return leaves WaitUntill unchanged.
        /// </summary>
        private void Survey_Level3_Selected(SSurvey_LevelMerged selectedObj, string WhereFrom)
        {
            // SelectedObj is the page-wide field that the other dialog handlers read, so it is
            // replaced before anything else. Binding CustomDialog to it makes the dialog's
            // bindings show this question's fields.
            SelectedObj = selectedObj;
            CustomDialog.BindingContext = SelectedObj;
            // The responsible-person grid is hidden on every selection, so a grid left open by an
            // earlier question does not carry over.
            GFor_ResponsiblePerson.IsVisible = false;
            #region Manage Defaut UI For Each Answers
            // The red flag splits the method. A question without it gets the dialog set up below,
            // and a question with it never opens the dialog.
            if (!SelectedObj.FlagForRed)
            {

                // All typed answer panels, the date picker and the multi-select summary are hidden
                // here, so each case below only has to switch on its own controls.
                CustomDialog.IsVisible = true;
                BtnFor_AllComplated.IsVisible = false;
                listViewFor_Slevels.IsVisible = false;

                SPanelFor_TextTypeAnswer.IsVisible = false;
                SPanelFor_NumericTypeAnswer.IsVisible = false;
                SPanelFor_DateTypeAnswer.IsVisible = false;
                DPickerForQuestion.IsVisible = false;
                BtnFor_SelectTheDate.IsVisible = false;

                SPanelFor_AnsweredMultiSelectList.IsVisible = false;
                BtnFor_CustomDialog_Abandon.IsVisible = true;
            }
            else if (SelectedObj.FlagForRed)
            {
                // The red path records level 3, the item's OriginNPK and its saved answer in
                // NavParams, so the page reached next can read which question it came from.
                NavParams.SLvl = 3;
                NavParams.SLNpk = SelectedObj.OriginNPK;
                NavParams.ChoosenAnswer = SelectedObj.CAnswer;
                // Falls back to the same pale yellow "#F2FAAA" that the text, numeric, date and
                // multi-select cases write as the chosen colour when the item has none.
                NavParams.ChoosenAnswerColor = !string.IsNullOrWhiteSpace(SelectedObj.CChoosenColor) ? SelectedObj.CChoosenColor : "#F2FAAA";
                // With NavParams.IsQRPerson set, the responsible-person process runs instead of
                // moving to the actions page.
                if (NavParams.IsQRPerson)
                {
                    ProcessFor_ReponsiblePerson(true, true);
                }
                else
                {
                    NavTo_ActionsPage();
                }

                // Returns before the subtitle, the guidance and the type switch, so none of the
                // dialog setup runs for a red-flagged question.
                return;
            }
            #endregion
            LblFor_SubTitle.IsVisible = true;
            // TrimEnd is called on mdesc_long directly, so the question text must be non-null
            // here. The back image is hidden while the dialog is open.
            LblFor_SubTitle.Text = SelectedObj.mdesc_long.TrimEnd();
            ImgFor_Back.IsVisible = false;

            // The guidance panel appears only when MGUIDANCE has visible text, and it is rebound
            // to the current item each time it is shown.
            if (string.IsNullOrWhiteSpace(SelectedObj.MGUIDANCE)) { SPanelFor_Guidance.IsVisible = false; }
            else
            {
                SPanelFor_Guidance.BindingContext = SelectedObj;
                SPanelFor_Guidance.IsVisible = true;
            }

            // NTYPE is converted to an int to choose the case. Any value not listed falls to
            // default, and the dialog then stays with only the common setup above.
            switch (Convert.ToInt32(SelectedObj.NTYPE))
            {
                #region QType==3 || SRanswer==C : Text Type
                // Text question. With a saved answer, the answer becomes the caption of
                // BtnFor_TextType, with a clear button, note and image beside it. Without one, the
                // text popup opens over the dialog.
                case 3:
                    if (!string.IsNullOrWhiteSpace(SelectedObj.CAnswer))
                    {
                        SPanelFor_TextTypeAnswer.IsVisible = true;
                        BtnFor_TextType.IsVisible = true;
                        GFor_TextTypePopupBg.IsVisible = false;
                        FrmFor_TextTypePopup.IsVisible = false;

                        BtnFor_TextClear.IsVisible = true;
                        BtnFor_TextType.Text = SelectedObj.CAnswer;
                        LblFor_NotifyFor_TextType.IsVisible = false;
                        BtnFor_CustomDialog_Save.IsVisible = true;


                        // A blank or null CNote becomes "", so the note entry never shows a null.
                        EntryFor_CNote.Text = !string.IsNullOrWhiteSpace(SelectedObj.CNote) ? SelectedObj.CNote : "" ;
                        SPanelFor_CNote.IsVisible = true;


                        SPnlFor_Image.IsVisible = true;
                        if (!string.IsNullOrWhiteSpace(SelectedObj.CPhoto))
                        {
                            // The saved photo is shown again only when CPhoto is non-blank. The
                            // image panel itself is already visible for any answered text
                            // question.
                            MethodForSelectedPhotoReSet(SelectedObj.CPhoto);
                        }
                    }
                    else
                    {
                        // In the unanswered case the answer button and clear button are hidden and
                        // the popup's background and frame are shown. The save button and note
                        // panel are not switched on here.
                        BtnFor_TextType.IsVisible = false;
                        BtnFor_TextClear.IsVisible = false;
                        GFor_TextTypePopupBg.IsVisible = true;
                        FrmFor_TextTypePopup.IsVisible = true;

                        // Puts focus on the popup's editor so that typing can start at once.
                        NotepadFor_TextType.Focus();
                    }


                    HideAswerButtons();

                    // These three settings are written onto the shared item object whether or not
                    // the question has an answer. FlagForBlack is cleared and the chosen colour is
                    // fixed at "#F2FAAA".
                    SelectedObj.FlagForBlack = false;
                    SelectedObj.CChoosenColor = "#F2FAAA";
                    SelectedObj.FlagFor_CChoosenColor = true;

                    break;
                #endregion

                #region QType==4 || SRanswer==N : Numeric Type
                // Numeric question. A saved answer is placed in the numeric entry and the clear
                // button is shown. Without one, only the clear button is hidden, and the entry
                // keeps whatever text it already had.
                case 4:
                    if (!string.IsNullOrWhiteSpace(SelectedObj.CAnswer))
                    {
                        LblFor_NotifyFor_NumericType.IsVisible = false;
                        EntrFor_NumericType.Text = SelectedObj.CAnswer;
                        BtnFor_NumericClear.IsVisible = true;

                        if (!string.IsNullOrWhiteSpace(SelectedObj.CPhoto))
                        {
                            MethodForSelectedPhotoReSet(SelectedObj.CPhoto);
                            // Unlike the text case, the photo panel is shown here only when a
                            // photo exists. The panel is then shown below in every case anyway.
                            SPnlFor_Image.IsVisible = true;
                        }
                    }
                    else
                    {
                        BtnFor_NumericClear.IsVisible = false;
                    }

                    // Unlike the text case, the note is filled whether or not there is an answer.
                    EntryFor_CNote.Text = !string.IsNullOrWhiteSpace(SelectedObj.CNote) ? SelectedObj.CNote : "";

                    SelectedObj.FlagForBlack = false;
                    SelectedObj.CChoosenColor = "#F2FAAA";
                    SelectedObj.FlagFor_CChoosenColor = true;
                    
                    
                    // The numeric panel, save button, note panel and image panel are shown in both
                    // branches.
                    SPanelFor_NumericTypeAnswer.IsVisible = true;
                    BtnFor_CustomDialog_Save.IsVisible = true;
                    SPanelFor_CNote.IsVisible = true;
                    SPnlFor_Image.IsVisible = true;

                    HideAswerButtons();

                    break;
                #endregion
                #region QType==5 || SRanswer==D : Date Type
                // Date question. It starts in the unanswered layout: the answered-date panel and
                // clear button are hidden and the select-date button is shown. A saved answer then
                // swaps these around.
                case 5:
                    SPanelFor_AnsweredDate.IsVisible = false;
                    SPanelFor_DateTypeAnswer.IsVisible = true;
                    BtnFor_SelectedDate.IsVisible = true;
                    BtnFor_SelectTheDate.IsVisible = true;
                    BtnFor_SelectedDateClear.IsVisible = false;
                    if (!string.IsNullOrWhiteSpace(SelectedObj.CAnswer))
                    {
                        SPanelFor_AnsweredDate.IsVisible = true;
                        BtnFor_SelectTheDate.IsVisible = false;
                        BtnFor_SelectedDateClear.IsVisible = true;
                        // The saved date string is shown as given on the selected-date button and
                        // is mirrored into EntrFor_Answer. It is not parsed here.
                        BtnFor_SelectedDate.Text = SelectedObj.CAnswer;
                        EntrFor_Answer.Text = SelectedObj.CAnswer;

                        EntryFor_CNote.Text = !string.IsNullOrWhiteSpace(SelectedObj.CNote) ? SelectedObj.CNote : "";

                        if (!string.IsNullOrWhiteSpace(SelectedObj.CPhoto))
                        {
                            MethodForSelectedPhotoReSet(SelectedObj.CPhoto);
                        }
                    }


                    // Save, note and image are shown for dates in both branches. The note text is
                    // filled only when an answer exists.
                    BtnFor_CustomDialog_Save.IsVisible = true;
                    SelectedObj.FlagForBlack = false;
                    SelectedObj.FlagFor_CChoosenColor = true;
                    SelectedObj.CChoosenColor = "#F2FAAA";
                    SPanelFor_CNote.IsVisible = true;
                    SPnlFor_Image.IsVisible = true;
                    HideAswerButtons();
                    break;
                #endregion
                #region QType==6 || SRanswer==R : RiskRate Type
                // Risk-rating question. Both lookup lists are reset and rebound, the selections
                // and titles are cleared, and then both are rebuilt from the saved answer if there
                // is one.
                case 6:
                    SPnlFor_Image.IsVisible = false;
                    // Select is lazy. The ToList call is what runs the lambda, setting every
                    // severity to unselected grey "#CCCCCC". The list it builds is not kept.
                    PageVm.SeverityList.Select(p => { p.IsSelected = false; p.Color = "#CCCCCC"; return p; }).ToList<LAudits_Risk_Severity>();
                    // The binding context must be set before the lookups below read ItemsSource.
                    // Otherwise the lookups run against the previous binding.
                    listViewFor_Severity.BindingContext = PageVm;
                    PageVm.LikelihoodList.Select(p => { p.IsSelected = false; p.Color = "#CCCCCC"; return p; }).ToList<LAudits_Risk_Likelihood>();
                    listViewFor_Likelihood.BindingContext = PageVm;
                    // The titles and the selected objects are reset so that choices from the
                    // previous risk question cannot remain when this one has no saved ids.
                    LblFor_TitleOfSeverity.Text = "Select Severity";
                    LblFor_TitleOfLikelihood.Text = "Select Likelihood";
                    SelectedSeverityObj = null;
                    SelectedLikelihoodObj = null;
                    if (!string.IsNullOrWhiteSpace(SelectedObj.CAnswer))
                    {
                            // The note is filled only for an answered risk question. The
                            // unanswered branch leaves the entry as it was.
                            EntryFor_CNote.Text = !string.IsNullOrWhiteSpace(SelectedObj.CNote) ? SelectedObj.CNote : ""; 

                        int SeverityId = 0;
                        int LikelihoodId = 0;
                        // The severity and likelihood ids are read from PhotoNames, not from
                        // CAnswer. Parts 1 and 2 of the '|'-split are used, so the value needs at
                        // least three parts. For example "x|2|4" gives severity 2 and likelihood
                        // 4.
                        var strAry = SelectedObj.PhotoNames.Split('|');
                        SeverityId = Convert.ToInt32(strAry[1]);
                        LikelihoodId = Convert.ToInt32(strAry[2]);
                        // An id of 0 or below skips the lookup and leaves that object null, which
                        // keeps its list unselected and its default title. An id with no matching
                        // nId also gives null.
                        if (SeverityId > 0) { SelectedSeverityObj = listViewFor_Severity.ItemsSource.OfType<LAudits_Risk_Severity>().FirstOrDefault(p => p.nId == SeverityId); }
                        if (LikelihoodId > 0) { SelectedLikelihoodObj = listViewFor_Likelihood.ItemsSource.OfType<LAudits_Risk_Likelihood>().FirstOrDefault(p => p.nId == LikelihoodId); }

                        // Highlights the saved severity in its list and puts its cDesc into the
                        // title, for example "Selected Severity :[High]".
                        if (listViewFor_Severity.ItemsSource != null && SelectedSeverityObj != null)
                        {
                            listViewFor_Severity.SelectedItem = listViewFor_Severity.ItemsSource.OfType<LAudits_Risk_Severity>().FirstOrDefault(p => p.nId == SelectedSeverityObj.nId);
                            LblFor_TitleOfSeverity.Text = "Selected Severity :[" + SelectedSeverityObj.cDesc + "]";
                        }

                        if (listViewFor_Likelihood.ItemsSource != null && SelectedLikelihoodObj != null)
                        {
                            listViewFor_Likelihood.SelectedItem = listViewFor_Likelihood.ItemsSource.OfType<LAudits_Risk_Likelihood>().FirstOrDefault(p => p.nId == SelectedLikelihoodObj.nId);
                            LblFor_TitleOfLikelihood.Text = "Selected Likelihood :[" + SelectedLikelihoodObj.cDesc + "]";
                        }


                        // The ids go to CalculateRiskMatrix as parsed, including a 0 for a part
                        // that was never chosen. The saved CAnswer text then becomes the matrix
                        // button's caption.
                        CalculateRiskMatrix(SeverityId, LikelihoodId);
                        BtnFor_SelectedRiskMatrix.Text = SelectedObj.CAnswer;
                    }
                    else
                    {
                        // When unanswered, the matrix button takes the neutral yellow. The chosen
                        // colour below is copied from it.
                        BtnFor_SelectedRiskMatrix.BackgroundColor = Color.FromHex("#F7DC73");
                        // Unanswered: the matrix button, its answered panel, the clear and
                        // continue buttons and the rating display are all hidden until a severity
                        // and a likelihood are chosen.
                        BtnFor_SelectedRiskMatrix.IsVisible = false;
                        SPanelFor_AnsweredRiskMatrix.IsVisible = false;
                        BtnFor_SelectedRiskMatrixClear.IsVisible = false;
                        BtnFor_RiskContinue.IsVisible = false;
                        FrameFor_RiskRateDisplay.IsVisible = false;
                    }

                    // GetRiskPad runs in both the answered and unanswered branches, after the
                    // lists have been reset.
                    GetRiskPad();
                    BtnFor_CustomDialog_Save.IsVisible = true;
                    SelectedObj.FlagForBlack = false;
                    SelectedObj.FlagFor_CChoosenColor = true;
                    // This must stay after the answered/unanswered branch above. The chosen colour is read from the
                    // matrix button, so it reflects either the recalculated risk colour or the
                    // unanswered default.
                    SelectedObj.CChoosenColor = BtnFor_SelectedRiskMatrix.BackgroundColor.ToHex();
                    // The image panel was hidden at the start of this case and is not shown again
                    // for risk questions. Only the note panel is shown.
                    SPanelFor_CNote.IsVisible = true;
                    HideAswerButtons();
                    break;
                #endregion

                #region Type=1,7 OR Image or Multiple selection with textual display (Lookups only) 
                // Types 1 and 7 share a single-choice lookup. An answered question shows its
                // chosen option. An unanswered one lists the allowed options, built from up to ten
                // CMULTI slots.
                case 1:
                case 7:
                    SPanelFor_TextTypeAnswer.IsVisible = false;
                    SPanelFor_NumericTypeAnswer.IsVisible = false;
                    if (!string.IsNullOrWhiteSpace(SelectedObj.CAnswer))
                    {
                        #region QR Person Details Flow Activate 
                        // Navigates straight to ActionPage with the item's QRPerson and returns.
                        // This replaces Application.Current.MainPage instead of pushing a page.
                        if (SelectedObj.FlagForRed)
                        {
                            NavParams.SLvl = 3;
                            NavParams.SLNpk = selectedObj.OriginNPK;
                            NavParams.ChoosenAnswer = SelectedObj.CAnswer;
                            Application.Current.MainPage = new QuaveVan.View.ActionPage("Question Page", selectedObj.QRPerson);
                            return;
                        }

                        #endregion

                        // The answer is matched against the options in order from 1 to 10, by
                        // exact, case-sensitive string equality. The first match wins, so options
                        // with the same text resolve to the lowest slot. When nothing matches, no
                        // entry is filled and AnswerProcess is not called.
                        if (SelectedObj.CMULTI1 == SelectedObj.CAnswer)
                        {
                            // On this path NavParams.ChoosenAnswer gets the option's colour
                            // string, not the answer text that the red-flag path stores.
                            NavParams.ChoosenAnswer = SelectedObj.cmulti1_color;
                            LookupEntry1.Text = SelectedObj.CMULTI1;
                            LookupEntry1.BackgroundColor = Color.FromHex(SelectedObj.cmulti1_color);
                            EntryFor_CNote.Text = !string.IsNullOrWhiteSpace(SelectedObj.CNote) ? SelectedObj.CNote : "";
                            // The option's slot number is passed to AnswerProcess, for example 1
                            // for CMULTI1, together with the same two flags used for every slot.
                            AnswerProcess(1, true, false);
                        }
                        else if (SelectedObj.CMULTI2 == SelectedObj.CAnswer)
                        {
                            NavParams.ChoosenAnswer = SelectedObj.cmulti2_color;
                            LookupEntry2.Text = SelectedObj.CMULTI2;
                            LookupEntry2.BackgroundColor = Color.FromHex(SelectedObj.cmulti2_color);
                            EntryFor_CNote.Text = !string.IsNullOrWhiteSpace(SelectedObj.CNote) ? SelectedObj.CNote : "";
                            AnswerProcess(2, true, false);
                        }
                        else if (SelectedObj.CMULTI3 == SelectedObj.CAnswer)
                        {
                            NavParams.ChoosenAnswer = SelectedObj.cmulti3_color;
                            LookupEntry3.Text = SelectedObj.CMULTI3;
                            LookupEntry3.BackgroundColor = Color.FromHex(SelectedObj.cmulti3_color);
                            EntryFor_CNote.Text = !string.IsNullOrWhiteSpace(SelectedObj.CNote) ? SelectedObj.CNote : "";
                            AnswerProcess(3, true, false);
                        }
                        else if (SelectedObj.CMULTI4 == SelectedObj.CAnswer)
                        {
                            NavParams.ChoosenAnswer = SelectedObj.cmulti4_color;
                            LookupEntry4.Text = SelectedObj.CMULTI4;
                            LookupEntry4.BackgroundColor = Color.FromHex(SelectedObj.cmulti4_color);
                            EntryFor_CNote.Text = !string.IsNullOrWhiteSpace(SelectedObj.CNote) ? SelectedObj.CNote : "";
                            AnswerProcess(4, true, false);
                        }
                        else if (SelectedObj.CMULTI5 == SelectedObj.CAnswer)
                        {
                            NavParams.ChoosenAnswer = SelectedObj.cmulti5_color;
                            LookupEntry5.Text = SelectedObj.CMULTI5;
                            LookupEntry5.BackgroundColor = Color.FromHex(SelectedObj.cmulti5_color);
                            EntryFor_CNote.Text = !string.IsNullOrWhiteSpace(SelectedObj.CNote) ? SelectedObj.CNote : "";
                            AnswerProcess(5, true, false);
                        }
                        else if (SelectedObj.CMULTI6 == SelectedObj.CAnswer)
                        {
                            NavParams.ChoosenAnswer = SelectedObj.cmulti6_color;
                            LookupEntry6.Text = SelectedObj.CMULTI6;
                            LookupEntry6.BackgroundColor = Color.FromHex(SelectedObj.cmulti6_color);
                            EntryFor_CNote.Text = !string.IsNullOrWhiteSpace(SelectedObj.CNote) ? SelectedObj.CNote : "";
                            AnswerProcess(6, true, false);
                        }
                        else if (SelectedObj.CMULTI7 == SelectedObj.CAnswer)
                        {
                            NavParams.ChoosenAnswer = SelectedObj.cmulti7_color;
                            LookupEntry7.Text = SelectedObj.CMULTI7;
                            LookupEntry7.BackgroundColor = Color.FromHex(SelectedObj.cmulti7_color);
                            EntryFor_CNote.Text = !string.IsNullOrWhiteSpace(SelectedObj.CNote) ? SelectedObj.CNote : "";
                            AnswerProcess(7, true, false);
                        }
                        else if (SelectedObj.CMULTI8 == SelectedObj.CAnswer)
                        {
                            NavParams.ChoosenAnswer = SelectedObj.cmulti8_color;
                            LookupEntry8.Text = SelectedObj.CMULTI8;
                            LookupEntry8.BackgroundColor = Color.FromHex(SelectedObj.cmulti8_color);
                            EntryFor_CNote.Text = !string.IsNullOrWhiteSpace(SelectedObj.CNote) ? SelectedObj.CNote : "";
                            AnswerProcess(8, true, false);
                        }
                        else if (SelectedObj.CMULTI9 == SelectedObj.CAnswer)
                        {
                            NavParams.ChoosenAnswer = SelectedObj.cmulti9_color;
                            LookupEntry9.Text = SelectedObj.CMULTI9;
                            LookupEntry9.BackgroundColor = Color.FromHex(SelectedObj.cmulti9_color);
                            EntryFor_CNote.Text = !string.IsNullOrWhiteSpace(SelectedObj.CNote) ? SelectedObj.CNote : "";
                            AnswerProcess(9, true, false);
                        }
                        else if (SelectedObj.CMULTI10 == SelectedObj.CAnswer)
                        {
                            NavParams.ChoosenAnswer = SelectedObj.cmulti10_color;
                            LookupEntry10.Text = SelectedObj.CMULTI10;
                            LookupEntry10.BackgroundColor = Color.FromHex(SelectedObj.cmulti10_color);
                            EntryFor_CNote.Text = !string.IsNullOrWhiteSpace(SelectedObj.CNote) ? SelectedObj.CNote : "";
                            AnswerProcess(10, true, false);
                        }

                        // The photo and image panel are restored only when CPhoto is non-blank. An
                        // answered lookup without a photo leaves the image panel as it was.
                        if (!string.IsNullOrWhiteSpace(SelectedObj.CPhoto))
                        {
                            MethodForSelectedPhotoReSet(SelectedObj.CPhoto);
                            SPnlFor_Image.IsVisible = true;
                        }
                        // These run after the option chain, so they hold the final values. CNote
                        // is assigned here without the "" fallback used inside each branch.
                        EntrFor_Answer.Text = SelectedObj.CAnswer;
                        EntryFor_CNote.Text = SelectedObj.CNote;
                        listViewFor_Slevels.IsVisible = false;
                    }
                    else
                    {
                        // Unanswered: the image, the three button panels and the note stay hidden
                        // until an option is picked.
                        SPnlFor_Image.IsVisible = false;
                        SPnlFor_Btn1.IsVisible = false;
                        SPnlFor_Btn2.IsVisible = false;
                        SPnlFor_Btn3.IsVisible = false;
                        SPanelFor_CNote.IsVisible = false;

                        // The two "no options" checks are independent and each returns after its
                        // alert, so the lookup entries are not filled in for such a question.
                        if (string.IsNullOrWhiteSpace(SelectedObj.CMULTI1)
                                && string.IsNullOrWhiteSpace(SelectedObj.CMULTI2)
                                && string.IsNullOrWhiteSpace(SelectedObj.CMULTI3)
                                && string.IsNullOrWhiteSpace(SelectedObj.CMULTI4)
                                && string.IsNullOrWhiteSpace(SelectedObj.CMULTI5)
                                && string.IsNullOrWhiteSpace(SelectedObj.CMULTI6)
                                && string.IsNullOrWhiteSpace(SelectedObj.CMULTI7)
                                && string.IsNullOrWhiteSpace(SelectedObj.CMULTI8)
                                && string.IsNullOrWhiteSpace(SelectedObj.CMULTI9)
                                && string.IsNullOrWhiteSpace(SelectedObj.CMULTI10))
                        {
                            // DisplayAlert is not awaited. The dialog is hidden and the level list
                            // is shown again at once, while the alert is still on screen.
                            DisplayAlert("There are no options to select", "", "OK");
                            listViewFor_Slevels.IsVisible = true;
                            CustomDialog.IsVisible = false;
                            return;
                        }


                        // A question whose options all have blank text is caught by the check
                        // above. This check also rejects options that have text but no lmulti flag
                        // equal to true, since a null flag counts as not on.
                        if (SelectedObj.lmulti1_anson != true 
                            && SelectedObj.lmulti2_anson != true 
                            && SelectedObj.lmulti3_anson != true 
                            && SelectedObj.lmulti4_anson != true 
                            && SelectedObj.lmulti5_anson != true 
                            && SelectedObj.lmulti6_anson != true 
                            && SelectedObj.lmulti7_anson != true 
                            && SelectedObj.lmulti8_anson != true 
                            && SelectedObj.lmulti9_anson != true 
                            && SelectedObj.lmulti10_anson != true)
                        {
                            DisplayAlert("There are no options to select", "", "OK");
                            listViewFor_Slevels.IsVisible = true;
                            CustomDialog.IsVisible = false;
                            return;
                        }

                        // Each entry and its panel are visible only when that slot's lmulti flag
                        // is exactly true. TrimEnd and Color.FromHex still run on all ten slots,
                        // including hidden ones, so every CMULTI value and colour must be present.
                        LookupEntry1.IsVisible = SelectedObj.lmulti1_anson == true;
                        LookupEntry1.Text = SelectedObj.CMULTI1.TrimEnd();
                        LookupEntry1.BackgroundColor = Color.FromHex(SelectedObj.cmulti1_color);
                        SPanelFor_LookupEntry1.IsVisible = LookupEntry1.IsVisible;

                        LookupEntry2.IsVisible = SelectedObj.lmulti2_anson == true;
                        LookupEntry2.Text = SelectedObj.CMULTI2.TrimEnd();
                        LookupEntry2.BackgroundColor = Color.FromHex(SelectedObj.cmulti2_color);
                        SPanelFor_LookupEntry2.IsVisible = LookupEntry2.IsVisible;

                        LookupEntry3.IsVisible = SelectedObj.lmulti3_anson == true;
                        LookupEntry3.Text = SelectedObj.CMULTI3.TrimEnd();
                        LookupEntry3.BackgroundColor = Color.FromHex(SelectedObj.cmulti3_color);
                        SPanelFor_LookupEntry3.IsVisible = LookupEntry3.IsVisible;

                        LookupEntry4.IsVisible = SelectedObj.lmulti4_anson == true;
                        LookupEntry4.Text = SelectedObj.CMULTI4.TrimEnd();
                        LookupEntry4.BackgroundColor = Color.FromHex(SelectedObj.cmulti4_color);
                        SPanelFor_LookupEntry4.IsVisible = LookupEntry4.IsVisible;

                        LookupEntry5.IsVisible = SelectedObj.lmulti5_anson == true;
                        LookupEntry5.Text = SelectedObj.CMULTI5.TrimEnd();
                        LookupEntry5.BackgroundColor = Color.FromHex(SelectedObj.cmulti5_color);
                        SPanelFor_LookupEntry5.IsVisible = LookupEntry5.IsVisible;

                        LookupEntry6.IsVisible = SelectedObj.lmulti6_anson == true;
                        LookupEntry6.Text = SelectedObj.CMULTI6.TrimEnd();
                        LookupEntry6.BackgroundColor = Color.FromHex(SelectedObj.cmulti6_color);
                        SPanelFor_LookupEntry6.IsVisible = LookupEntry6.IsVisible;

                        LookupEntry7.IsVisible = SelectedObj.lmulti7_anson == true;
                        LookupEntry7.Text = SelectedObj.CMULTI7.TrimEnd();
                        LookupEntry7.BackgroundColor = Color.FromHex(SelectedObj.cmulti7_color);
                        SPanelFor_LookupEntry7.IsVisible = LookupEntry7.IsVisible;

                        LookupEntry8.IsVisible = SelectedObj.lmulti8_anson == true;
                        LookupEntry8.Text = SelectedObj.CMULTI8.TrimEnd();
                        LookupEntry8.BackgroundColor = Color.FromHex(SelectedObj.cmulti8_color);
                        SPanelFor_LookupEntry8.IsVisible = LookupEntry8.IsVisible;

                        LookupEntry9.IsVisible = SelectedObj.lmulti9_anson == true;
                        LookupEntry9.Text = SelectedObj.CMULTI9.TrimEnd();
                        LookupEntry9.BackgroundColor = Color.FromHex(SelectedObj.cmulti9_color);
                        SPanelFor_LookupEntry9.IsVisible = LookupEntry9.IsVisible;

                        LookupEntry10.IsVisible = SelectedObj.lmulti10_anson == true;
                        LookupEntry10.Text = SelectedObj.CMULTI10.TrimEnd();
                        LookupEntry10.BackgroundColor = Color.FromHex(SelectedObj.cmulti10_color);
                        SPanelFor_LookupEntry10.IsVisible = LookupEntry10.IsVisible;
                    }
                    break;
                #endregion
                #region QType==9 || SRanswer==MultiSelect 
                // Multi-select question. The saved answer is a '-'-joined list of picks. Answered
                // questions show a summary button, and unanswered ones open the pick list with a
                // fade-in.
                case 9:
                    if (!string.IsNullOrWhiteSpace(SelectedObj.CAnswer))
                    {
                        BtnFor_CustomDialog_Save.IsVisible = true;
                        // Unlike the lookup case, ChoosenAnswerColor is set to the fixed yellow
                        // instead of an option colour.
                        NavParams.ChoosenAnswerColor = "#F2FAAA";
                        // The number of picks is the number of '-'-separated parts. For example
                        // "A-B-C" shows "3 selected" on a grey "#BFBFBF" button.
                        var rexAry = Regex.Split(SelectedObj.CAnswer, @"\-");
                        if (rexAry != null)
                        {
                            BtnFor_SelectedMultiSelectList.Text = $"{rexAry.Count<string>()} selected";
                        }
                        BtnFor_SelectedMultiSelectList.BackgroundColor = Color.FromHex("#BFBFBF");
                        EntryFor_CNote.Text = !string.IsNullOrWhiteSpace(SelectedObj.CNote) ? SelectedObj.CNote : "";
                        // The multi-select path calls AnswerProcess with 14 instead of an option
                        // slot from 1 to 10.
                        AnswerProcess(14, true, false);
                        SPanelFor_AnsweredMultiSelectList.BindingContext = SelectedObj;
                        SPanelFor_AnsweredMultiSelectList.IsVisible = true;
                        BtnFor_SelectedMultiSelectList.IsVisible = true;
                        BtnFor_SelectedMultiSelectListClear.IsVisible = true;
                        GetMultiListData(SelectedObj);
                        EntrFor_Answer.Text = SelectedObj.CAnswer;
                        EntryFor_CNote.Text = SelectedObj.CNote;
                        listViewFor_Slevels.IsVisible = false;
                    }
                    else
                    {

                        // A question with blank cMultiSelectOptions has nothing to list. It shows
                        // the alert, returns to the level list and leaves before the pick list is
                        // built.
                        if (string.IsNullOrWhiteSpace(SelectedObj.cMultiSelectOptions))
                        {
                            SPnlFor_Image.IsVisible = false;
                            DisplayAlert("There are no options to select", "", "OK");
                            listViewFor_Slevels.IsVisible = true;
                            CustomDialog.IsVisible = false;
                            return;
                        }
                        // Both branches bind the summary panel to the item and call
                        // GetMultiListData. The unanswered branch keeps the summary and its
                        // buttons hidden.
                        SPanelFor_AnsweredMultiSelectList.BindingContext = SelectedObj;
                        SPanelFor_AnsweredMultiSelectList.IsVisible = false;
                        BtnFor_SelectedMultiSelectList.IsVisible = false;
                        BtnFor_SelectedMultiSelectListClear.IsVisible = false;
                        GetMultiListData(SelectedObj);

                        // The guidance panel is hidden here even if the common setup above showed
                        // it.
                        SPanelFor_Guidance.IsVisible = false;
                        SPnlFor_MultiSelectListView.IsVisible = true;
                        // Opacity starts at 0 and FadeTo brings the list to full opacity over 500
                        // ms with CubicIn easing. The animation is not awaited, so the method
                        // carries on while it runs.
                        ListviewFor_MultiSelect.Opacity = 0;
                        ListviewFor_MultiSelect.IsVisible = true;
                        ListviewFor_MultiSelect.FadeTo(1, 500, Easing.CubicIn);
                    }

                    BtnFor_CustomDialog_Save.IsVisible = true;
                    SelectedObj.FlagForBlack = false;
                    SelectedObj.FlagFor_CChoosenColor = true;
                    SelectedObj.CChoosenColor = "#F2FAAA";
                    // For multi-select, the note and image panels are hidden at the end of both
                    // branches, which overrides anything set earlier in the case.
                    SPanelFor_CNote.IsVisible = false;
                   SPnlFor_Image.IsVisible = false;
                    HideAswerButtons();
                    break;
                #endregion
                default:
                    break;
            }

            // This runs only when the call comes from the action or summary flow and NavParams
            // still points at a level-3 entry with a positive SL3_NPK.
            if (WhereFrom == "FromActionOrSummery" && NavParams.SL3_NPK > 0 && NavParams.SLvl == 3)
            {
                // The parent is the first level-list item with OriginNPK equal to
                // NavParams.SL2_NPK and SurveyLevel 2. If there is no such item, the re-tap is
                // skipped.
                var SL2AsParent = listViewFor_Slevels.ItemsSource.OfType<SSurvey_LevelMerged>().Where(p => p.OriginNPK == NavParams.SL2_NPK && p.SurveyLevel == 2).FirstOrDefault();
                if (SL2AsParent != null)
                {
                    // The tap handler runs on a task started here, and Task.WaitAll blocks this
                    // method until that task's delegate returns.
                    Task.WaitAll(Task.Factory.StartNew(() => { ListViewFor_Slevels_TappedAsync(SL2AsParent, "FromActionOrSummery"); }));
                }
            }
            // This is reached only on paths without an early return, so the red-flag and
            // no-options exits leave WaitUntill as it was.
            WaitUntill = true;
        }

    }
}
