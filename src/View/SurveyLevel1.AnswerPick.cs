/*
 * Records the answer the inspector picks for the question bound to CustomDialog, then either ends
 * the step or opens the dialog's follow-up controls. Options 1 to 10 come from the matching
 * LookupEntry text, and types 11 to 15 come from the date, text, numeric, multi-select or
 * risk-matrix controls. Each case writes the trimmed text into EntrFor_Answer and into the shared
 * NavParams.ChoosenAnswer and ChoosenAnswerColor, where other code reads the current choice.
 * Options 1 to 10 may hand off to NotApplicableChecker or to an action page and return early.
 * Otherwise the handled flag decides whether the save, abandon, note, image and responsible-person
 * steps are revealed.
 */
using System;
using System.ComponentModel.Design;
using System.Runtime.InteropServices.ComTypes;
using Acr.UserDialogs;
using QuaveVan.Model;
using QuaveVan.ViewModel;
using Plugin.DeviceInfo;
using Plugin.DeviceInfo.Abstractions;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Settings;
using Xamarin.Essentials;
using Xamarin.Forms;



namespace QuaveVan.View
{
    public partial class SurveyLevel1 : ContentPage
    {
        #region inspector answering form event handlers
        /// <summary>
        /// Handles one answer pick. _answerNum selects the option or input type. TurnToTrue becomes
        /// the visibility of the picked option's clear button and lookup panel, and TurnToFalse,
        /// which defaults to false, goes to every other one. Because the method is async void,
        /// callers cannot await it, so the navigation below finishes after the caller has moved on.
        /// </summary>
        async void AnswerProcess(int _answerNum, bool TurnToTrue, bool TurnToFalse = false)
    {
        // Stays false unless a case sets it. It decides at the end whether the follow-up controls
        // are shown.
        var _isAnswerHandled = false;
        // The dialog's binding context must be an SSurvey_LevelMerged. The as cast yields null for
        // any other type, and the first property read in cases 1 to 15 would then throw.
        var selectedModel = CustomDialog.BindingContext as SSurvey_LevelMerged;

                // Cases 1 to 10 follow one pattern: they read the option's action flag, colour,
                // lookup text and number. Cases 11 to 15 are free-form types that always count as
                // handled.
                switch (_answerNum)
                {
                    case 1:
                            // LMULTI1_ACT marks an option that leads straight to an action page
                            // instead of the inline follow-up controls.
                            _isAnswerHandled = selectedModel.LMULTI1_ACT;
                            // The colour and answer text are stored before either early return, so
                            // NotApplicableChecker and the action page both see the current
                            // choice.
                            QuaveVan.Model.NavParams.ChoosenAnswerColor = selectedModel.cmulti1_color;
                            EntrFor_Answer.Text = LookupEntry1.Text.TrimEnd();
                            QuaveVan.Model.NavParams.ChoosenAnswer = EntrFor_Answer.Text;
                            // The not-applicable path needs NMULTI1 equal to -1 and an empty
                            // CAnswer. For example, NMULTI1 = -1 and CAnswer = "" goes to
                            // NotApplicableChecker, while CAnswer = "Yes" falls through to the
                            // action check.
                            if (selectedModel.NMULTI1 == -1 && selectedModel.CAnswer.Length < 1)
                            {
                                // This check comes first, so the not-applicable path wins even
                                // when LMULTI1_ACT is true. The return skips the clear-button and
                                // panel updates.
                                NotApplicableChecker(selectedModel); return;
                            }
                            else if (_isAnswerHandled) { await HelperToNavigateToActionPage(selectedModel.cmulti1_color); return; }
                        // Reaching this break means the option was neither not-applicable nor
                        // action-driven, so the flag is false and the follow-up controls are
                        // revealed below.
                        break;
                    case 2:
                            // Same as case 1, using LMULTI2_ACT, cmulti2_color, LookupEntry2 and
                            // NMULTI2.
                            _isAnswerHandled = selectedModel.LMULTI2_ACT;
                            QuaveVan.Model.NavParams.ChoosenAnswerColor = selectedModel.cmulti2_color;
                            EntrFor_Answer.Text = LookupEntry2.Text.TrimEnd();
                            QuaveVan.Model.NavParams.ChoosenAnswer = EntrFor_Answer.Text;
                            // Like every case from 1 to 10, this reads the shared CAnswer, so an
                            // empty existing answer is required for the not-applicable route.
                            if (selectedModel.NMULTI2 == -1 && selectedModel.CAnswer.Length < 1)
                            {
                                NotApplicableChecker(selectedModel); return;
                            }
                            else if (_isAnswerHandled) { await HelperToNavigateToActionPage(selectedModel.cmulti2_color); return; }
                        break;
                    case 3:
                            // Same pattern for option 3. Note that the text is trimmed only at the
                            // end, so leading spaces in the lookup text are kept.
                            _isAnswerHandled = selectedModel.LMULTI3_ACT;
                            QuaveVan.Model.NavParams.ChoosenAnswerColor = selectedModel.cmulti3_color;
                            EntrFor_Answer.Text = LookupEntry3.Text.TrimEnd();
                            QuaveVan.Model.NavParams.ChoosenAnswer = EntrFor_Answer.Text;
                            if (selectedModel.NMULTI3 == -1 && selectedModel.CAnswer.Length < 1)
                            {
                                NotApplicableChecker(selectedModel); return;
                            }
                            else if (_isAnswerHandled) { await HelperToNavigateToActionPage(selectedModel.cmulti3_color); return; }
                        break;
                    case 4:
                            // Same pattern for option 4, with its own action flag and colour.
                            _isAnswerHandled = selectedModel.LMULTI4_ACT;
                            QuaveVan.Model.NavParams.ChoosenAnswerColor = selectedModel.cmulti4_color;
                            EntrFor_Answer.Text = LookupEntry4.Text.TrimEnd();
                            QuaveVan.Model.NavParams.ChoosenAnswer = EntrFor_Answer.Text;
                            if (selectedModel.NMULTI4 == -1 && selectedModel.CAnswer.Length < 1)
                            {
                                NotApplicableChecker(selectedModel); return;
                            }
                            else if (_isAnswerHandled) { await HelperToNavigateToActionPage(selectedModel.cmulti4_color); return; }
                        break;
                    case 5:
                            // Same pattern for option 5.
                            _isAnswerHandled = selectedModel.LMULTI5_ACT;
                            QuaveVan.Model.NavParams.ChoosenAnswerColor = selectedModel.cmulti5_color;
                            EntrFor_Answer.Text = LookupEntry5.Text.TrimEnd();
                            QuaveVan.Model.NavParams.ChoosenAnswer = EntrFor_Answer.Text;
                            if (selectedModel.NMULTI5 == -1 && selectedModel.CAnswer.Length < 1)
                            {
                                NotApplicableChecker(selectedModel); return;
                            }
                            else if (_isAnswerHandled) { await HelperToNavigateToActionPage(selectedModel.cmulti5_color); return; }
                        break;
                    case 6:
                            // Same pattern for option 6.
                            _isAnswerHandled = selectedModel.LMULTI6_ACT;
                            QuaveVan.Model.NavParams.ChoosenAnswerColor = selectedModel.cmulti6_color;
                            EntrFor_Answer.Text = LookupEntry6.Text.TrimEnd();
                            QuaveVan.Model.NavParams.ChoosenAnswer = EntrFor_Answer.Text;
                            if (selectedModel.NMULTI6 == -1 && selectedModel.CAnswer.Length < 1)
                            {
                                NotApplicableChecker(selectedModel); return;
                            }
                            else if (_isAnswerHandled) { await HelperToNavigateToActionPage(selectedModel.cmulti6_color); return; }
                        break;
                    case 7:
                            // Same pattern for option 7.
                            _isAnswerHandled = selectedModel.LMULTI7_ACT;
                            QuaveVan.Model.NavParams.ChoosenAnswerColor = selectedModel.cmulti7_color;
                            EntrFor_Answer.Text = LookupEntry7.Text.TrimEnd();
                            QuaveVan.Model.NavParams.ChoosenAnswer = EntrFor_Answer.Text;
                            if (selectedModel.NMULTI7 == -1 && selectedModel.CAnswer.Length < 1)
                            {
                                NotApplicableChecker(selectedModel); return;
                            }
                            else if (_isAnswerHandled) { await HelperToNavigateToActionPage(selectedModel.cmulti7_color); return; }
                        break;
                    case 8:
                            // Same pattern for option 8.
                            _isAnswerHandled = selectedModel.LMULTI8_ACT;
                            QuaveVan.Model.NavParams.ChoosenAnswerColor = selectedModel.cmulti8_color;
                            EntrFor_Answer.Text = LookupEntry8.Text.TrimEnd();
                            QuaveVan.Model.NavParams.ChoosenAnswer = EntrFor_Answer.Text;
                            if (selectedModel.NMULTI8 == -1 && selectedModel.CAnswer.Length < 1)
                            {
                                NotApplicableChecker(selectedModel); return;
                            }
                            else if (_isAnswerHandled) { await HelperToNavigateToActionPage(selectedModel.cmulti8_color); return; }
                        break;
                    case 9:
                            // Same pattern for option 9.
                            _isAnswerHandled = selectedModel.LMULTI9_ACT;
                            QuaveVan.Model.NavParams.ChoosenAnswerColor = selectedModel.cmulti9_color;
                            EntrFor_Answer.Text = LookupEntry9.Text.TrimEnd();
                            QuaveVan.Model.NavParams.ChoosenAnswer = EntrFor_Answer.Text;
                            if (selectedModel.NMULTI9 == -1 && selectedModel.CAnswer.Length < 1)
                            {
                                NotApplicableChecker(selectedModel); return;
                            }
                            else if (_isAnswerHandled) { await HelperToNavigateToActionPage(selectedModel.cmulti9_color); return; }
                        break;
                    case 10:
                            // Same pattern for option 10, the last of the lookup options whose
                            // clear button and panel are toggled below.
                            _isAnswerHandled = selectedModel.LMULTI10_ACT;
                            QuaveVan.Model.NavParams.ChoosenAnswerColor = selectedModel.cmulti10_color;
                            EntrFor_Answer.Text = LookupEntry10.Text.TrimEnd();
                            QuaveVan.Model.NavParams.ChoosenAnswer = EntrFor_Answer.Text;
                            if (selectedModel.NMULTI10 == -1 && selectedModel.CAnswer.Length < 1)
                            {
                                NotApplicableChecker(selectedModel); return;
                            }
                            else if (_isAnswerHandled) { await HelperToNavigateToActionPage(selectedModel.cmulti10_color); return; }
                        break;
                    case 11:
                        // Setting the flag to true means the reveal block after the switch is
                        // skipped for this type. The method ends once the value is stored.
                        _isAnswerHandled = true;
                        // Types 11 to 14 share this fixed colour string instead of taking a colour
                        // from the model.
                        QuaveVan.Model.NavParams.ChoosenAnswerColor = "#F2FAAA";
                        // The date answer is taken from the button's displayed text, not from a
                        // separate date value.
                        EntrFor_Answer.Text = BtnFor_SelectedDate.Text.TrimEnd();
                        QuaveVan.Model.NavParams.ChoosenAnswer = EntrFor_Answer.Text;
                        break;
                    case 12:
                        _isAnswerHandled = true;
                        QuaveVan.Model.NavParams.ChoosenAnswerColor = "#F2FAAA";
                        // Unlike the other types, this copies the trimmed text onto the button as
                        // well as into EntrFor_Answer, so ChoosenAnswer takes the entered text.
                        BtnFor_TextType.Text = EntrFor_TextType.Text.TrimEnd();
                        EntrFor_Answer.Text = BtnFor_TextType.Text;
                        QuaveVan.Model.NavParams.ChoosenAnswer = EntrFor_Answer.Text;
                        break;
                    case 13:
                        _isAnswerHandled = true;
                        QuaveVan.Model.NavParams.ChoosenAnswerColor = "#F2FAAA";
                        // The numeric answer is stored as trimmed text with no parsing, so
                        // ChoosenAnswer holds whatever was typed.
                        EntrFor_Answer.Text = EntrFor_NumericType.Text.TrimEnd();
                        QuaveVan.Model.NavParams.ChoosenAnswer = EntrFor_Answer.Text;
                        break;
                    case 14:
                        _isAnswerHandled = true;
                        QuaveVan.Model.NavParams.ChoosenAnswerColor = "#F2FAAA";
                        EntrFor_Answer.Text = BtnFor_SelectedMultiSelectList.Text.TrimEnd();
                        QuaveVan.Model.NavParams.ChoosenAnswer = EntrFor_Answer.Text;
                        break;
                    case 15:
                        _isAnswerHandled = true;
                        // The colour follows the risk display frame's current background,
                        // converted by ToHex. The stored colour therefore matches the rating shown
                        // to the inspector.
                        QuaveVan.Model.NavParams.ChoosenAnswerColor = FrameFor_RiskRateDisplay.BackgroundColor.ToHex();
                        // The answer text is the risk-matrix button's label, trimmed like the
                        // other types.
                        EntrFor_Answer.Text = BtnFor_SelectedRiskMatrix.Text.TrimEnd();
                        QuaveVan.Model.NavParams.ChoosenAnswer = EntrFor_Answer.Text;
                        break;

                    // Any number outside 1 to 15 leaves the flag false and stores nothing. The
                    // reveal block then runs, and every clear button and panel gets TurnToFalse.
                    default:
                        break;
                }

            // This clears only the local reference. The model stays as the dialog's binding
            // context.
            selectedModel = null;

            // This block is reached for options 1 to 10 that are neither not-applicable nor
            // action-driven, and for unmatched numbers.
            if (!_isAnswerHandled)
            {
                // Showing Save and enabling Abandon lets the inspector finish or drop the answer,
                // together with its note and image, inside the dialog.
                BtnFor_CustomDialog_Save.IsVisible = true;
                BtnFor_CustomDialog_Abandon.IsEnabled = true;
                SPanelFor_CNote.IsVisible = true;

                SPnlFor_Image.IsVisible = true;

                    // The three view-model button flags are queued onto the main thread. They may
                    // therefore change after this method has set the other controls and called the
                    // responsible-person step.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        baseViewModel.Btn1_Visibility = true;
                        baseViewModel.Btn2_Visibility = true;
                        baseViewModel.Btn3_Visibility = true;
                    });

                // Only the picked option gets TurnToTrue, and each of the others gets TurnToFalse.
                // For example, _answerNum = 3 with TurnToTrue = true and the default TurnToFalse
                // shows BtnFor_Clear3 and hides clear buttons 1, 2 and 4 to 10.
                BtnFor_Clear1.IsVisible = _answerNum == 1 ? TurnToTrue : TurnToFalse;
                BtnFor_Clear2.IsVisible = _answerNum == 2 ? TurnToTrue : TurnToFalse;
                BtnFor_Clear3.IsVisible = _answerNum == 3 ? TurnToTrue : TurnToFalse;
                BtnFor_Clear4.IsVisible = _answerNum == 4 ? TurnToTrue : TurnToFalse;
                BtnFor_Clear5.IsVisible = _answerNum == 5 ? TurnToTrue : TurnToFalse;
                BtnFor_Clear6.IsVisible = _answerNum == 6 ? TurnToTrue : TurnToFalse;
                BtnFor_Clear7.IsVisible = _answerNum == 7 ? TurnToTrue : TurnToFalse;
                BtnFor_Clear8.IsVisible = _answerNum == 8 ? TurnToTrue : TurnToFalse;
                BtnFor_Clear9.IsVisible = _answerNum == 9 ? TurnToTrue : TurnToFalse;
                BtnFor_Clear10.IsVisible = _answerNum == 10 ? TurnToTrue : TurnToFalse;
                BtnFor_SelectedMultiSelectListClear.IsVisible = _answerNum == 14 ? TurnToTrue : TurnToFalse;
                BtnFor_SelectedRiskMatrixClear.IsVisible = _answerNum == 15 ? TurnToTrue : TurnToFalse;

                // The lookup panels follow the same rule as the clear buttons, so at most the
                // picked option's panel uses TurnToTrue. With _answerNum = 3, only
                // SPanelFor_LookupEntry3 can be shown.
                SPanelFor_LookupEntry1.IsVisible = _answerNum == 1 ? TurnToTrue : TurnToFalse;
                SPanelFor_LookupEntry2.IsVisible = _answerNum == 2 ? TurnToTrue : TurnToFalse;
                SPanelFor_LookupEntry3.IsVisible = _answerNum == 3 ? TurnToTrue : TurnToFalse;
                SPanelFor_LookupEntry4.IsVisible = _answerNum == 4 ? TurnToTrue : TurnToFalse;
                SPanelFor_LookupEntry5.IsVisible = _answerNum == 5 ? TurnToTrue : TurnToFalse;
                SPanelFor_LookupEntry6.IsVisible = _answerNum == 6 ? TurnToTrue : TurnToFalse;
                SPanelFor_LookupEntry7.IsVisible = _answerNum == 7 ? TurnToTrue : TurnToFalse;
                SPanelFor_LookupEntry8.IsVisible = _answerNum == 8 ? TurnToTrue : TurnToFalse;
                SPanelFor_LookupEntry9.IsVisible = _answerNum == 9 ? TurnToTrue : TurnToFalse;
                SPanelFor_LookupEntry10.IsVisible = _answerNum == 10 ? TurnToTrue : TurnToFalse;
                SPanelFor_AnsweredMultiSelectList.IsVisible = _answerNum == 14 ? TurnToTrue : TurnToFalse;
                SPanelFor_AnsweredRiskMatrix.IsVisible = _answerNum == 15 ? TurnToTrue : TurnToFalse;

                // listing of responsible people data and set binding with flag - responsible person
                if (SelectedObj != null) { SelectedObj.FlagFor_CChoosenColor = true; }
                // This runs after the chosen-colour flag is set on SelectedObj, if there is one.
                // It passes the shared IsQRPerson flag and false.
                ProcessFor_ReponsiblePerson(QuaveVan.Model.NavParams.IsQRPerson, false);
            }
}

        #endregion

    }
}
