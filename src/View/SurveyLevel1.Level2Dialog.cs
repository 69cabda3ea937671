/*
 * Handles a tap on a level-2 survey row on the SurveyLevel1 page, either sending red-flagged rows
 * on to actions or responsible-person handling, or preparing the shared CustomDialog for the row's
 * answer type in NTYPE. The row is kept in SelectedObj, and the method reads and writes page state
 * that other handlers also use: NavParams, PageVm, Selected_Servey_Levell_2_NPK and WaitUntill.
 * Before the type switch, every answer panel is hidden, so each case only turns on what it needs
 * and restores any saved CAnswer, CNote and CPhoto into its controls. Rows handled by case 1 with
 * ExpandControl off open no dialog; instead they expand or collapse their level-3 children in
 * PageVm.SurveyLevelsList. Paths that do not return early end by setting WaitUntill to true.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using QuaveVan.Common;
using QuaveVan.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Connectivity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace QuaveVan.View
{
    public partial class SurveyLevel1 : ContentPage
    {

        /// <summary>
        /// Declared async void, so the caller cannot await it or catch its exceptions; the awaits
        /// inside are the alert dialogs and the fade-in of the multi-select list.
        /// </summary>
        private async void Survey_Level2_SelectedAsync(SSurvey_LevelMerged _survey_LevelMerged)
        {
            // Stored in the page field so the dialog bindings and the later steps of this method
            // all work on the same row object.
            SelectedObj = _survey_LevelMerged;

            // Binding happens before any panel is shown, so that controls bound into CustomDialog
            // already reflect this row when they appear.
            CustomDialog.BindingContext = SelectedObj;
            // Hidden on every selection so that a grid left visible by an earlier row does not
            // carry over.
            GFor_ResponsiblePerson.IsVisible = false;

			// Not red-flagged: the dialog is opened and every type-specific panel is reset to
			// hidden, so that the switch below decides on its own which controls this row needs.
			if (SelectedObj.FlagForRed == false)
			{
				CustomDialog.IsVisible = true;
			
				BtnFor_AllComplated.IsVisible = false;
				listViewFor_Slevels.IsVisible = false;
				SPanelFor_TextTypeAnswer.IsVisible = false;
				SPanelFor_NumericTypeAnswer.IsVisible = false;
				SPanelFor_DateTypeAnswer.IsVisible = false;
				DPickerForQuestion.IsVisible = false;
				BtnFor_SelectTheDate.IsVisible = false;
				SPanelFor_AnsweredMultiSelectList.IsVisible = false;

				// Shown by default here; the case 1 expand path hides it again along with the
				// dialog.
				BtnFor_CustomDialog_Abandon.IsVisible = true;
			}
			//IF THIS was a checkpoint with a red flag -- Action Required!!
            else if (SelectedObj.FlagForRed == true)
            {
                #region for red flag
                // Red-flag path: the level, the row key, the stored answer and its colour are put
                // into NavParams for the page that handles the action, and none of the dialog
                // setup below runs.
                NavParams.SLvl = 2;
                NavParams.SLNpk = SelectedObj.OriginNPK;

                NavParams.ChoosenAnswer = SelectedObj.CAnswer;
                // Falls back to "#F2FAAA" when no colour was stored, the same value the text,
                // numeric, date and multi-select cases write as the chosen colour.
                NavParams.ChoosenAnswerColor = !string.IsNullOrWhiteSpace(SelectedObj.CChoosenColor) ? SelectedObj.CChoosenColor : "#F2FAAA";

                // IsQRPerson decides between handling the responsible person in place and
                // navigating straight to the actions page.
                if (NavParams.IsQRPerson)
                {
                    ProcessFor_ReponsiblePerson(true, true);
                }
                else
                {
                    NavTo_ActionsPage();
                }
                // Returning here also skips the final WaitUntill assignment.
                return;
                #endregion
            }
			#region shows/hide - based on form type
			// TrimEnd removes trailing padding from the description; it needs mdesc_long to be
			// non-null.
			LblFor_SubTitle.IsVisible = true;
            LblFor_SubTitle.Text = SelectedObj.mdesc_long.TrimEnd();

            // The back image is hidden for every type except 1, and this method never sets it
            // visible again.
            if (SelectedObj.NTYPE != 1)
            {
                ImgFor_Back.IsVisible = false;
            }
            // The guidance panel is shown only when MGUIDANCE has non-blank text; the unanswered
            // multi-select path hides it again further down.
            if (string.IsNullOrWhiteSpace(SelectedObj.MGUIDANCE))
            {
                SPanelFor_Guidance.IsVisible = false;
            }
            else
            {
                SPanelFor_Guidance.BindingContext = SelectedObj;
                SPanelFor_Guidance.IsVisible = true;
            }

            // NTYPE is converted to an int; values without a case here skip the switch, so only
            // the panels that were visible before the switch remain.
            switch (Convert.ToInt32(SelectedObj.NTYPE))
            {
                // Text answers: a saved answer is shown on a button with a clear button, a note
                // field and an image panel; without one, the text popup opens and focus moves to
                // its notepad so typing can start at once.
                case 4:
                    #region textype show/hides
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

                        // A missing note becomes an empty string so the entry never shows null.
                        EntryFor_CNote.Text = !string.IsNullOrWhiteSpace(SelectedObj.CNote) ? SelectedObj.CNote : "";
                        SPanelFor_CNote.IsVisible = true;
                        SPnlFor_Image.IsVisible = true;
                        if (!string.IsNullOrWhiteSpace(SelectedObj.CPhoto))
                        {
                            // A stored photo is handed back to the image panel so that reopening
                            // an answered row shows it again.
                            MethodForSelectedPhotoReSet(SelectedObj.CPhoto);
                        }
                    }
                    else
                    {
                        BtnFor_TextType.IsVisible = false;
                        BtnFor_TextClear.IsVisible = false;
                        GFor_TextTypePopupBg.IsVisible = true;
                        FrmFor_TextTypePopup.IsVisible = true;
                        NotepadFor_TextType.Focus();
                    }

                    // Each typed case ends this way: the answer buttons are hidden, FlagForBlack
                    // is cleared and the chosen colour is forced to "#F2FAAA". These changes are
                    // made on the model itself before anything is saved.
                    HideAswerButtons();
                    SelectedObj.FlagForBlack = false;

                    SelectedObj.CChoosenColor = "#F2FAAA";
                    SelectedObj.FlagFor_CChoosenColor = true;
                    #endregion
                    break;
                // Numeric answers: unlike text, the numeric panel, note, image panel and save
                // button are shown whether or not an answer exists; only the clear button depends
                // on it.
                case 5:
                    #region digittype show/hides

                    if (!string.IsNullOrWhiteSpace(SelectedObj.CAnswer))
                    {
                        LblFor_NotifyFor_NumericType.IsVisible = false;
                        EntrFor_NumericType.Text = SelectedObj.CAnswer;
                        BtnFor_NumericClear.IsVisible = true;
                        if (!string.IsNullOrWhiteSpace(SelectedObj.CPhoto))
                        {
                            MethodForSelectedPhotoReSet(SelectedObj.CPhoto);
                        }
                    }
                    else
                    {
                        BtnFor_NumericClear.IsVisible = false;
                    }
                    // The note is restored even when no numeric answer exists yet.
                    EntryFor_CNote.Text = !string.IsNullOrWhiteSpace(SelectedObj.CNote) ? SelectedObj.CNote : "";
                    SelectedObj.CChoosenColor = "#F2FAAA";
                    SelectedObj.FlagForBlack = false;

                    SelectedObj.FlagFor_CChoosenColor = true;
                    SPanelFor_NumericTypeAnswer.IsVisible = true;
                    BtnFor_CustomDialog_Save.IsVisible = true;
                    SPanelFor_CNote.IsVisible = true;
                    SPnlFor_Image.IsVisible = true;
                    HideAswerButtons();
                    #endregion
                    break;
                // Date answers: first the "pick a date" state is set as the default, then it is
                // switched to the "answered" state if CAnswer holds text.
                case 6:
                    #region datetype show/hides
                    SPanelFor_AnsweredDate.IsVisible = false;
                    SPanelFor_DateTypeAnswer.IsVisible = true;
                    BtnFor_SelectedDate.IsVisible = true;
                    BtnFor_SelectTheDate.IsVisible = true;
                    BtnFor_SelectedDateClear.IsVisible = false;

                    //IF Answer has date SET to show
                    if (!string.IsNullOrWhiteSpace(SelectedObj.CAnswer))
                    {
                        SPanelFor_AnsweredDate.IsVisible = true;
                        BtnFor_SelectTheDate.IsVisible = false;
                        BtnFor_SelectedDateClear.IsVisible = true;
                        // The stored date text goes both on the button the user sees and into
                        // EntrFor_Answer.
                        BtnFor_SelectedDate.Text = SelectedObj.CAnswer;
                        EntrFor_Answer.Text = SelectedObj.CAnswer;
                        EntryFor_CNote.Text = !string.IsNullOrWhiteSpace(SelectedObj.CNote) ? SelectedObj.CNote : "";
                        if (!string.IsNullOrWhiteSpace(SelectedObj.CPhoto))
                        {
                            MethodForSelectedPhotoReSet(SelectedObj.CPhoto);
                        }
                    }
                    BtnFor_CustomDialog_Save.IsVisible = true;

                    SelectedObj.FlagForBlack = false;
                    SelectedObj.FlagFor_CChoosenColor = true;
                    SelectedObj.CChoosenColor = "#F2FAAA";
                    SPanelFor_CNote.IsVisible = true;
                    SPnlFor_Image.IsVisible = true;
                    HideAswerButtons();

                    #endregion
                    break;
                // Risk rater: the severity and likelihood lists are reset, any saved pair of ids
                // is restored from PhotoNames, and the matrix is recomputed from them.
                case 7:
                    #region Risk Rater
                    SPnlFor_Image.IsVisible = false;

                    // Select is lazy, so ToList is what actually runs the lambda that clears
                    // IsSelected and greys every item with "#CCCCCC"; the resulting list itself is
                    // discarded.
                    PageVm.SeverityList.Select(p=> {
                        p.IsSelected = false;
                        p.Color = "#CCCCCC";
                        return p; }).ToList();
                    PageVm.LikelihoodList.Select(p => {
                        p.IsSelected = false;
                        p.Color = "#CCCCCC";
                        return p; }).ToList();


                    listViewFor_Severity.BindingContext = PageVm;
                    listViewFor_Likelihood.BindingContext = PageVm;

                    // The titles and both selected objects are reset so that a previous risk row's
                    // choice does not carry over into this one.
                    LblFor_TitleOfSeverity.Text = "Select Severity";
                    LblFor_TitleOfLikelihood.Text = "Select Likelihood";
                    SelectedSeverityObj = null;
                    SelectedLikelihoodObj = null;

                    if (!string.IsNullOrWhiteSpace(SelectedObj.CAnswer))
                    {
                        EntryFor_CNote.Text = !string.IsNullOrWhiteSpace(SelectedObj.CNote) ? SelectedObj.CNote : "";

                        int SeverityId = 0;
                        int LikelihoodId = 0;
                        // PhotoNames is split on '|' and parts 1 and 2 are read as ids, e.g.
                        // "a|3|2" gives SeverityId 3 and LikelihoodId 2; part 0 is not used here,
                        // and there must be at least three parts with numeric text in both id
                        // positions or Convert.ToInt32 or the index throws.
                        string[] riskIdParts = SelectedObj.PhotoNames.Split('|');
                        SeverityId = Convert.ToInt32(riskIdParts[1]);
                        LikelihoodId = Convert.ToInt32(riskIdParts[2]);

                        // An id of 0 or below means nothing was chosen; otherwise the item is
                        // found by nId, and FirstOrDefault leaves null when none matches.
                        if (SeverityId > 0)
                            SelectedSeverityObj = listViewFor_Severity.ItemsSource.OfType<LAudits_Risk_Severity>().FirstOrDefault(p => p.nId == SeverityId);

                        if (LikelihoodId > 0)
                            SelectedLikelihoodObj = listViewFor_Likelihood.ItemsSource.OfType<LAudits_Risk_Likelihood>().FirstOrDefault(p => p.nId == LikelihoodId);


                        // The list selection and the title, which shows cDesc, are only set when a
                        // matching item was found.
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
                        // Both ids are passed on as they are, including 0 for a missing side.
                        CalculateRiskMatrix(SeverityId, LikelihoodId);

                        // The matrix button shows the stored answer text rather than a value
                        // recomputed here.
                        BtnFor_SelectedRiskMatrix.Text = SelectedObj.CAnswer;
                    }
                    else
                    {
                        BtnFor_SelectedRiskMatrix.BackgroundColor = Color.FromHex("#F7DC73");
                        SPanelFor_AnsweredRiskMatrix.IsVisible = false;
                        BtnFor_SelectedRiskMatrix.IsVisible = false;
                        BtnFor_SelectedRiskMatrixClear.IsVisible = false;
                        BtnFor_RiskContinue.IsVisible = false;
                        FrameFor_RiskRateDisplay.IsVisible = false;
                    }

                    // GetRiskPad runs in both branches, after any restored selection.
                    GetRiskPad();

                    BtnFor_CustomDialog_Save.IsVisible = true;
                    SelectedObj.FlagForBlack = false;

                    SelectedObj.FlagFor_CChoosenColor = true;
                    // The chosen colour is read from whatever background the matrix button has at
                    // this point, not from a fixed value as in the other typed cases.
                    SelectedObj.CChoosenColor = BtnFor_SelectedRiskMatrix.BackgroundColor.ToHex();
                    SPanelFor_CNote.IsVisible = true;
                    HideAswerButtons();

                    #endregion
                    break;
                // Types 1 and 8 share a case label and are split apart again by the NTYPE check
                // below.
                case 1:
                case 8:
                    if (Convert.ToInt32(SelectedObj.NTYPE) == 8)
                    {
                        #region for lookup type
                        // Saved lookup answer: CAnswer is compared with CMULTI1 to CMULTI10 in
                        // order, and the first exact match wins; NavParams.ChoosenAnswer receives
                        // that option's colour string, not its text. An answer that matches none
                        // of them calls no AnswerProcess.
                        if (!string.IsNullOrWhiteSpace(SelectedObj.CAnswer))
                        {
                            BtnFor_CustomDialog_Save.IsVisible = true;

                            // Exact string equality is used, so option text with trailing spaces
                            // (the unanswered path trims them only for display) does not match a
                            // trimmed answer.
                            if (SelectedObj.CMULTI1 == SelectedObj.CAnswer)
                            {
                                NavParams.ChoosenAnswer = SelectedObj.cmulti1_color;
                                LookupEntry1.Text = SelectedObj.CMULTI1;
                                LookupEntry1.BackgroundColor = Color.FromHex(SelectedObj.cmulti1_color);
                                EntryFor_CNote.Text = !string.IsNullOrWhiteSpace(SelectedObj.CNote) ? SelectedObj.CNote : "";
                                AnswerProcess(1, true);
                            }
                            else if (SelectedObj.CMULTI2 == SelectedObj.CAnswer)
                            {
                                NavParams.ChoosenAnswer = SelectedObj.cmulti2_color;
                                LookupEntry2.Text = SelectedObj.CMULTI2;
                                LookupEntry2.BackgroundColor = Color.FromHex(SelectedObj.cmulti2_color);
                                EntryFor_CNote.Text = !string.IsNullOrWhiteSpace(SelectedObj.CNote) ? SelectedObj.CNote : "";
                                AnswerProcess(2, true);
                            }
                            else if (SelectedObj.CMULTI3 == SelectedObj.CAnswer)
                            {
                                NavParams.ChoosenAnswer = SelectedObj.cmulti3_color;
                                LookupEntry3.Text = SelectedObj.CMULTI3;
                                LookupEntry3.BackgroundColor = Color.FromHex(SelectedObj.cmulti3_color);
                                EntryFor_CNote.Text = !string.IsNullOrWhiteSpace(SelectedObj.CNote) ? SelectedObj.CNote : "";
                                AnswerProcess(3, true);
                            }
                            else if (SelectedObj.CMULTI4 == SelectedObj.CAnswer)
                            {
                                NavParams.ChoosenAnswer = SelectedObj.cmulti4_color;
                                LookupEntry4.Text = SelectedObj.CMULTI4;
                                LookupEntry4.BackgroundColor = Color.FromHex(SelectedObj.cmulti4_color);
                                EntryFor_CNote.Text = !string.IsNullOrWhiteSpace(SelectedObj.CNote) ? SelectedObj.CNote : "";
                                AnswerProcess(4, true);
                            }
                            else if (SelectedObj.CMULTI5 == SelectedObj.CAnswer)
                            {
                                NavParams.ChoosenAnswer = SelectedObj.cmulti5_color;
                                LookupEntry5.Text = SelectedObj.CMULTI5;
                                LookupEntry5.BackgroundColor = Color.FromHex(SelectedObj.cmulti5_color);
                                EntryFor_CNote.Text = !string.IsNullOrWhiteSpace(SelectedObj.CNote) ? SelectedObj.CNote : "";
                                AnswerProcess(5, true);
                            }
                            else if (SelectedObj.CMULTI6 == SelectedObj.CAnswer)
                            {
                                NavParams.ChoosenAnswer = SelectedObj.cmulti6_color;
                                LookupEntry6.Text = SelectedObj.CMULTI6;
                                LookupEntry6.BackgroundColor = Color.FromHex(SelectedObj.cmulti6_color);
                                EntryFor_CNote.Text = !string.IsNullOrWhiteSpace(SelectedObj.CNote) ? SelectedObj.CNote : "";
                                AnswerProcess(6, true);
                            }
                            else if (SelectedObj.CMULTI7 == SelectedObj.CAnswer)
                            {
                                NavParams.ChoosenAnswer = SelectedObj.cmulti7_color;
                                LookupEntry7.Text = SelectedObj.CMULTI7;
                                LookupEntry7.BackgroundColor = Color.FromHex(SelectedObj.cmulti7_color);
                                EntryFor_CNote.Text = !string.IsNullOrWhiteSpace(SelectedObj.CNote) ? SelectedObj.CNote : "";
                                AnswerProcess(7, true);
                            }
                            else if (SelectedObj.CMULTI8 == SelectedObj.CAnswer)
                            {
                                NavParams.ChoosenAnswer = SelectedObj.cmulti8_color;
                                LookupEntry8.Text = SelectedObj.CMULTI8;
                                LookupEntry8.BackgroundColor = Color.FromHex(SelectedObj.cmulti8_color);
                                EntryFor_CNote.Text = !string.IsNullOrWhiteSpace(SelectedObj.CNote) ? SelectedObj.CNote : "";
                                AnswerProcess(8, true);
                            }
                            else if (SelectedObj.CMULTI9 == SelectedObj.CAnswer)
                            {
                                NavParams.ChoosenAnswer = SelectedObj.cmulti9_color;
                                LookupEntry9.Text = SelectedObj.CMULTI9;
                                LookupEntry9.BackgroundColor = Color.FromHex(SelectedObj.cmulti9_color);
                                EntryFor_CNote.Text = !string.IsNullOrWhiteSpace(SelectedObj.CNote) ? SelectedObj.CNote : "";
                                AnswerProcess(9, true);
                            }
                            else if (SelectedObj.CMULTI10 == SelectedObj.CAnswer)
                            {
                                NavParams.ChoosenAnswer = SelectedObj.cmulti10_color;
                                LookupEntry10.Text = SelectedObj.CMULTI10;
                                LookupEntry10.BackgroundColor = Color.FromHex(SelectedObj.cmulti10_color);
                                EntryFor_CNote.Text = !string.IsNullOrWhiteSpace(SelectedObj.CNote) ? SelectedObj.CNote : "";
                                AnswerProcess(10, true);
                            }
                            // The image panel is shown only when a photo is stored; otherwise it
                            // keeps the visibility set earlier.
                            if (!string.IsNullOrWhiteSpace(SelectedObj.CPhoto))
                            {
                                MethodForSelectedPhotoReSet(SelectedObj.CPhoto);
                                SPnlFor_Image.IsVisible = true;
                            }

                            // The note is set again from CNote without the empty-string fallback,
                            // replacing what the matching branch wrote.
                            EntrFor_Answer.Text = SelectedObj.CAnswer;
                            EntryFor_CNote.Text = SelectedObj.CNote;

                            listViewFor_Slevels.IsVisible = false;
                        }
						else
						{
							// The view-model flags for the three answer buttons are set to true
							// while their SPnlFor_Btn panels are hidden; the note and image panels
							// stay hidden until an option is chosen.
							baseViewModel.Btn1_Visibility = true;
							baseViewModel.Btn2_Visibility = true;
							baseViewModel.Btn3_Visibility = true;
							SPnlFor_Image.IsVisible = false;
							SPnlFor_Btn1.IsVisible = false;
							SPnlFor_Btn2.IsVisible = false;
							SPnlFor_Btn3.IsVisible = false;
							SPanelFor_CNote.IsVisible = false;

							// When all ten option texts are blank, the user is told there is
							// nothing to select and is sent back to the list with the dialog
							// hidden.
							if (string.IsNullOrWhiteSpace(SelectedObj.CMULTI1) && string.IsNullOrWhiteSpace(SelectedObj.CMULTI2)
									 && string.IsNullOrWhiteSpace(SelectedObj.CMULTI3) && string.IsNullOrWhiteSpace(SelectedObj.CMULTI4)
									&& string.IsNullOrWhiteSpace(SelectedObj.CMULTI5) && string.IsNullOrWhiteSpace(SelectedObj.CMULTI6)
									&& string.IsNullOrWhiteSpace(SelectedObj.CMULTI7) && string.IsNullOrWhiteSpace(SelectedObj.CMULTI8)
									&& string.IsNullOrWhiteSpace(SelectedObj.CMULTI9) && string.IsNullOrWhiteSpace(SelectedObj.CMULTI10))
							{
								await DisplayAlert("There are no options to select", "", "OK");
								listViewFor_Slevels.IsVisible = true;
								CustomDialog.IsVisible = false;
							}
							// The same message is shown when no option is enabled, counting a null
							// lmultiN_anson as not enabled.
							if ((SelectedObj.lmulti1_anson == false || SelectedObj.lmulti1_anson == null) &&
								(SelectedObj.lmulti2_anson == false || SelectedObj.lmulti2_anson == null) &&
								(SelectedObj.lmulti3_anson == false || SelectedObj.lmulti3_anson == null) &&
								(SelectedObj.lmulti4_anson == false || SelectedObj.lmulti4_anson == null) &&
								(SelectedObj.lmulti5_anson == false || SelectedObj.lmulti5_anson == null) &&
								(SelectedObj.lmulti6_anson == false || SelectedObj.lmulti6_anson == null) &&
								(SelectedObj.lmulti7_anson == false || SelectedObj.lmulti7_anson == null) &&
								(SelectedObj.lmulti8_anson == false || SelectedObj.lmulti8_anson == null) &&
								(SelectedObj.lmulti9_anson == false || SelectedObj.lmulti9_anson == null) &&
								(SelectedObj.lmulti10_anson == false || SelectedObj.lmulti10_anson == null))
							{
								await DisplayAlert("There are no options to select", "", "OK");
								listViewFor_Slevels.IsVisible = true;
								CustomDialog.IsVisible = false;
							}

							// Each of the ten entries is visible only when its lmultiN_anson is
							// exactly true; it gets its colour from cmultiN_color and its trimmed
							// text from CMULTIN, and its container panel copies the entry's
							// visibility. Color.FromHex and TrimEnd are called for every entry,
							// hidden ones included.
							LookupEntry1.IsVisible = SelectedObj.lmulti1_anson == true ? true : false;
							LookupEntry1.BackgroundColor = Color.FromHex(SelectedObj.cmulti1_color);
							LookupEntry1.Text = SelectedObj.CMULTI1.TrimEnd();
							SPanelFor_LookupEntry1.IsVisible = LookupEntry1.IsVisible;
							
							LookupEntry2.IsVisible = SelectedObj.lmulti2_anson == true ? true : false;
							LookupEntry2.BackgroundColor = Color.FromHex(SelectedObj.cmulti2_color);
							LookupEntry2.Text = SelectedObj.CMULTI2.TrimEnd();
							SPanelFor_LookupEntry2.IsVisible = LookupEntry2.IsVisible;

							LookupEntry3.IsVisible = SelectedObj.lmulti3_anson == true ? true : false;
							LookupEntry3.BackgroundColor = Color.FromHex(SelectedObj.cmulti3_color);
							LookupEntry3.Text = SelectedObj.CMULTI3.TrimEnd();
							SPanelFor_LookupEntry3.IsVisible = LookupEntry3.IsVisible;

							LookupEntry4.IsVisible = SelectedObj.lmulti4_anson == true ? true : false;
							LookupEntry4.BackgroundColor = Color.FromHex(SelectedObj.cmulti4_color);
							LookupEntry4.Text = SelectedObj.CMULTI4.TrimEnd();
							SPanelFor_LookupEntry4.IsVisible = LookupEntry4.IsVisible;

							LookupEntry5.IsVisible = SelectedObj.lmulti5_anson == true ? true : false;
							LookupEntry5.BackgroundColor = Color.FromHex(SelectedObj.cmulti5_color);
							LookupEntry5.Text = SelectedObj.CMULTI5.TrimEnd();
							SPanelFor_LookupEntry5.IsVisible = LookupEntry5.IsVisible;

							LookupEntry6.IsVisible = SelectedObj.lmulti6_anson == true ? true : false;
							LookupEntry6.BackgroundColor = Color.FromHex(SelectedObj.cmulti6_color);
							LookupEntry6.Text = SelectedObj.CMULTI6.TrimEnd();
							SPanelFor_LookupEntry6.IsVisible = LookupEntry6.IsVisible;

							LookupEntry7.IsVisible = SelectedObj.lmulti7_anson == true ? true : false;
							LookupEntry7.BackgroundColor = Color.FromHex(SelectedObj.cmulti7_color);
							LookupEntry7.Text = SelectedObj.CMULTI7.TrimEnd();
							SPanelFor_LookupEntry7.IsVisible = LookupEntry7.IsVisible;

							LookupEntry8.IsVisible = SelectedObj.lmulti8_anson == true ? true : false;
							LookupEntry8.BackgroundColor = Color.FromHex(SelectedObj.cmulti8_color);
							LookupEntry8.Text = SelectedObj.CMULTI8.TrimEnd();
							SPanelFor_LookupEntry8.IsVisible = LookupEntry8.IsVisible;

							LookupEntry9.IsVisible = SelectedObj.lmulti9_anson == true ? true : false;
							LookupEntry9.BackgroundColor = Color.FromHex(SelectedObj.cmulti9_color);
							LookupEntry9.Text = SelectedObj.CMULTI9.TrimEnd();
							SPanelFor_LookupEntry9.IsVisible = LookupEntry9.IsVisible;

							LookupEntry10.IsVisible = SelectedObj.lmulti10_anson == true ? true : false;
							LookupEntry10.BackgroundColor = Color.FromHex(SelectedObj.cmulti10_color);
							LookupEntry10.Text = SelectedObj.CMULTI10.TrimEnd();
							SPanelFor_LookupEntry10.IsVisible = LookupEntry10.IsVisible;
						}

                        // Set here for lookups and also at the end of the method.
                        WaitUntill = true;
                        #endregion
                    }
                    else {

                        // Type 1 rows open no dialog when ExpandControl is false; the row instead
                        // toggles its level-3 children in the list. When ExpandControl is true,
                        // nothing in this case runs.
                        if (!ExpandControl)
                        {
                            CustomDialog.IsVisible = false;
                            BtnFor_CustomDialog_Abandon.IsVisible = false;
                            listViewFor_Slevels.IsVisible = true;

                            #region expand logic
                            // Snapshot of the level-1 and level-2 rows currently listed, used as
                            // the base when children are inserted.
                            var _sv_Levels = listViewFor_Slevels.ItemsSource.OfType<SSurvey_LevelMerged>().Where(p => p.SurveyLevel < 3).ToList();

                            // Selected_Servey_Levell_2_NPK holds the OriginNPK of the expanded
                            // row. Example: with it at 0, tapping row 12 expands it and stores 12;
                            // tapping 12 again collapses it and resets to 0; tapping 15 while 12
                            // is open rebuilds the list for 15.
                            if (Selected_Servey_Levell_2_NPK != SelectedObj.OriginNPK)
                            {
                                //IF is called from red flag tokens -- need to find and reset view
                                if (NavParams.NToken > -1)
                                {
                                    // From a red-flag token, only level-3 children whose
                                    // cAuditcontrol has "Y" at position NToken are kept, and the
                                    // list is replaced by just those rows, without the level-1 and
                                    // level-2 rows. If none match, the list is left as it was; a
                                    // cAuditcontrol shorter than NToken + 1 makes Substring throw.
                                    if (GetExpanded_SurveyLevels().Where(s => s.SurveyLevel == 3 && s.NLINK == SelectedObj.OriginNPK && s.cAuditcontrol.Substring(NavParams.NToken, 1) == "Y").OrderBy(p => p.OriginNPK).Count() > 0)
                                    {
                                        PageVm.SurveyLevelsList = new ObservableCollection<SSurvey_LevelMerged>(GetExpanded_SurveyLevels()
                                                                                                                .Where(p => p.SurveyLevel == 3 &&
                                                                                                                            p.NLINK == SelectedObj.OriginNPK && 
                                                                                                                            p.cAuditcontrol.Substring(NavParams.NToken, 1) == "Y").ToList());
                                    }

                                }//END: IF is called from red flag tokens -- need to find and reset view
                                else 
                                { 
                                    #region if called from normal actions click
                                    // LocalDB is disposed by the using block once this row's
                                    // level-3 children have been read.
                                    using (var local_DB = new LocalDB())
                                    {
                                        // The children are appended to the snapshot and everything
                                        // is ordered by Index, so each child lands under its
                                        // parent; children of any other row that was expanded are
                                        // not in the snapshot and so drop out.
                                        _sv_Levels.AddRange(local_DB.GetListOf_SL3ByOriginNPK(SelectedObj.OriginNPK).ToList());
                                        PageVm.SurveyLevelsList = new ObservableCollection<SSurvey_LevelMerged>(_sv_Levels.OfType<SSurvey_LevelMerged>().OrderBy(x => x.Index).ToList());
                                        // Clearing the temporary list does not affect the new
                                        // collection, because ToList already copied its items.
                                        _sv_Levels.Clear();
                                    }
                                    #endregion 
                                } //END: if called from normal actions click

                                Selected_Servey_Levell_2_NPK = SelectedObj.OriginNPK;
                                // Returns before the final WaitUntill assignment.
                                return;
                            }
                            else
                            {
                                // Collapse: the children are first copied with ToList so they can
                                // be removed from the live ObservableCollection without changing
                                // it while it is being enumerated.
                                var _sv_Level3s = PageVm.SurveyLevelsList.Where(p => p.NLINK == SelectedObj.OriginNPK && p.SurveyLevel == 3).ToList();
                                foreach (var item in _sv_Level3s)
                                {
                                    PageVm.SurveyLevelsList.Remove(item);
                                }
                                Selected_Servey_Levell_2_NPK = 0; //Reset Id
                            }
                            #endregion
                        }

                    }
                    break;
                // Multi-select list: a saved answer is shown as a count with a clear button;
                // without one, the selectable list fades in, provided cMultiSelectOptions holds
                // any options.
                case 9:
                    #region for multi select list process from CDF
                    SPnlFor_Image.IsVisible = false;
                    if (!string.IsNullOrWhiteSpace(SelectedObj.CAnswer))
                    {
                        BtnFor_CustomDialog_Save.IsVisible = true;

                        NavParams.ChoosenAnswerColor = "#F2FAAA";

                        // CAnswer is split on '-', e.g. "x-y-z" gives 3 parts and "3 selected"; an
                        // answer with no '-' counts as 1. Regex.Split never returns null, so the
                        // check always passes.
                        string[] _ArrayAnswers = Regex.Split(SelectedObj.CAnswer, @"\-");
                        if (_ArrayAnswers != null)
                        {
                            BtnFor_SelectedMultiSelectList.Text = _ArrayAnswers.Count() + " selected";
                        }
                        BtnFor_SelectedMultiSelectList.BackgroundColor = Color.FromHex("#BFBFBF");

                        EntryFor_CNote.Text = !string.IsNullOrWhiteSpace(SelectedObj.CNote) ? SelectedObj.CNote : "";
                        AnswerProcess(14, true);
                        SPanelFor_AnsweredMultiSelectList.BindingContext = SelectedObj;
                        SPanelFor_AnsweredMultiSelectList.IsVisible = true;
                        BtnFor_SelectedMultiSelectList.IsVisible = true;
                        BtnFor_SelectedMultiSelectListClear.IsVisible = true;

                        // Loaded in both branches so the full option list is available whatever
                        // the filter.
                        GetMultiListData(SelectedObj);

                        EntrFor_Answer.Text = SelectedObj.CAnswer;
                        EntryFor_CNote.Text = SelectedObj.CNote;

                        listViewFor_Slevels.IsVisible = false;
                    }
                    else
                    {
                        // With no options defined, the user is sent back to the list and the
                        // method returns, skipping the settings below and the final WaitUntill.
                        if (string.IsNullOrWhiteSpace(SelectedObj.cMultiSelectOptions))
                        {
                            await DisplayAlert("There are no options to select", "", "OK");
                            listViewFor_Slevels.IsVisible = true;
                            CustomDialog.IsVisible = false;
                            return;
                        }
                        SPanelFor_AnsweredMultiSelectList.BindingContext = SelectedObj;
                        SPanelFor_AnsweredMultiSelectList.IsVisible = false;
                        BtnFor_SelectedMultiSelectList.IsVisible = false;
                        BtnFor_SelectedMultiSelectListClear.IsVisible = false;
                        //--To display all list cause of filter---
                        GetMultiListData(SelectedObj);
                        //--END: To display all list cause of filter---
                        SPanelFor_Guidance.IsVisible = false;
                        // The list starts at opacity 0 and fades to 1 over 500 ms; guidance was
                        // hidden just before to make room for it.
                        SPnlFor_MultiSelectListView.IsVisible = true;
                        ListviewFor_MultiSelect.Opacity = 0;
                        ListviewFor_MultiSelect.IsVisible = true;
                        await ListviewFor_MultiSelect.FadeTo(1, 500, Easing.CubicIn);
                    }
                    // The save button is shown and the chosen colour set for both branches, but
                    // the note panel stays hidden for this type, unlike the other typed cases.
                    BtnFor_CustomDialog_Save.IsVisible = true;
                    SelectedObj.FlagForBlack = false;

                    SelectedObj.FlagFor_CChoosenColor = true;
                    SelectedObj.CChoosenColor = "#F2FAAA";
                    SPanelFor_CNote.IsVisible = false;

                    HideAswerButtons();
                    #endregion
                    break;
            }
            #endregion

            // Reached by every path that did not return early.
            WaitUntill = true;
        }


    }
}
