/*
 * Prepares and drives the answer dialog for one survey level, whose lookup choices are ten
 * numbered entries, each with its own panel, text and colour. The dialog's BindingContext holds
 * that survey level, and the methods read it for each entry's colour and its flag that decides
 * whether a layout change follows. LookupBackgroundColor_Default clears the dialog to a hidden,
 * empty state, and LetLookupEntryTrueFalse then applies one chosen entry to the answer field.
 * GetExpanded_SurveyLevels supplies the survey levels of the current audit in index order.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using QuaveVan.Common;
using QuaveVan.Model;
using Acr.UserDialogs;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.CommunityToolkit.Extensions;

#endregion

namespace QuaveVan.View
{
    public partial class SummaryPage
    {
        /// <summary>
        /// Resets the dialog to its starting state: the answer and note are blank, the modify
        /// button is hidden, abandon is enabled, and every lookup panel, note panel and image is
        /// hidden or emptied.
        /// </summary>
        public void LookupBackgroundColor_Default()
        {
            // CustomDialog.BindingContext must already hold an SSurvey_LevelMerged, because S is
            // used below without a null check.
            SSurvey_LevelMerged S = CustomDialog.BindingContext as QuaveVan.Model.SSurvey_LevelMerged;
            EntrFor_Answer.Text = ""; EntryFor_CNote.Text = "";
            BtnFor_Modify.IsVisible = false;
            BtnFor_CustomDialog_Abandon.IsEnabled = true;
            SPnlFor_Image.IsVisible = false;
            SPanelFor_CNote.IsVisible = false;
            // Each panel is hidden and its entry text emptied together, so text from an earlier
            // question cannot show through.
            SPanelFor_LookupEntry1.IsVisible = false; LookupEntry1.Text = "";
            SPanelFor_LookupEntry2.IsVisible = false; LookupEntry2.Text = "";
            SPanelFor_LookupEntry3.IsVisible = false; LookupEntry3.Text = "";
            SPanelFor_LookupEntry4.IsVisible = false; LookupEntry4.Text = "";
            SPanelFor_LookupEntry5.IsVisible = false; LookupEntry5.Text = "";
            SPanelFor_LookupEntry6.IsVisible = false; LookupEntry6.Text = "";
            SPanelFor_LookupEntry7.IsVisible = false; LookupEntry7.Text = "";
            SPanelFor_LookupEntry8.IsVisible = false; LookupEntry8.Text = "";
            SPanelFor_LookupEntry9.IsVisible = false; LookupEntry9.Text = "";
            SPanelFor_LookupEntry10.IsVisible = false; LookupEntry10.Text = "";
            // Each entry's background comes from its own cmultiN_color hex string on the bound
            // level, so entry 4 always takes cmulti4_color.
            LookupEntry1.BackgroundColor = Color.FromHex(S.cmulti1_color);
            LookupEntry2.BackgroundColor = Color.FromHex(S.cmulti2_color);
            LookupEntry3.BackgroundColor = Color.FromHex(S.cmulti3_color);
            LookupEntry4.BackgroundColor = Color.FromHex(S.cmulti4_color);
            LookupEntry5.BackgroundColor = Color.FromHex(S.cmulti5_color);
            LookupEntry6.BackgroundColor = Color.FromHex(S.cmulti6_color);
            LookupEntry7.BackgroundColor = Color.FromHex(S.cmulti7_color);
            LookupEntry8.BackgroundColor = Color.FromHex(S.cmulti8_color);
            LookupEntry9.BackgroundColor = Color.FromHex(S.cmulti9_color);
            LookupEntry10.BackgroundColor = Color.FromHex(S.cmulti10_color);
            SpnlFor_Img1Note.IsVisible = false;
            // Clearing Source as well as hiding the image keeps an earlier photo from reappearing
            // when the image is shown again.
            Img1.Source = null; Img1.IsVisible = false;
            SpnlFor_Img2Note.IsVisible = false;
            Img2.Source = null; Img2.IsVisible = false;
            SpnlFor_Img3Note.IsVisible = false;
            Img3.Source = null; Img3.IsVisible = false;
        }



        /// <summary>
        /// Returns the survey levels whose AuditNpk matches NavParams.AuditNpk, sorted ascending by
        /// Index.
        /// </summary>
        public IEnumerable<SSurvey_LevelMerged> GetExpanded_SurveyLevels()
        {
            // Where and OrderBy are deferred, so the AuditNpk comparison runs when the caller
            // enumerates the result, not when this method returns.
            return new LocalDB().GetAllSurvey_Levels()
                    .Where(p => p.AuditNpk == NavParams.AuditNpk)
                    .OrderBy(p => p.Index);
        }



        /// <summary>
        /// Applies lookup entry EntryNumber (1 to 10) to the dialog. Its trimmed text goes into the
        /// answer field and its colour into NavParams.ChoosenAnswerColor. The layout then changes
        /// only when that entry's LMULTIn_ACT flag is false.
        /// </summary>
        private void LetLookupEntryTrueFalse(int EntryNumber , bool TurnToTrue , bool TurnToFalse)
        {
            bool ans_flag = false;
            SSurvey_LevelMerged SL = CustomDialog.BindingContext as SSurvey_LevelMerged;
            // A number outside 1 to 10 matches no case: the answer text and colour stay unchanged,
            // and ans_flag stays false, so the layout branch below still runs.
            switch (EntryNumber)
            {
                case 1:
                    ans_flag = SL.LMULTI1_ACT;
                    NavParams.ChoosenAnswerColor = SL.cmulti1_color;
                    EntrFor_Answer.Text = LookupEntry1.Text.TrimEnd();
                    break;
                case 2:
                    ans_flag = SL.LMULTI2_ACT;
                    NavParams.ChoosenAnswerColor = SL.cmulti2_color;
                    EntrFor_Answer.Text = LookupEntry2.Text.TrimEnd();
                    break;
                case 3:
                    ans_flag = SL.LMULTI3_ACT;
                    NavParams.ChoosenAnswerColor = SL.cmulti3_color;
                    EntrFor_Answer.Text = LookupEntry3.Text.TrimEnd();
                    break;
                case 4:
                    ans_flag = SL.LMULTI4_ACT;
                    NavParams.ChoosenAnswerColor = SL.cmulti4_color;
                    EntrFor_Answer.Text = LookupEntry4.Text.TrimEnd();
                    break;
                case 5:
                    ans_flag = SL.LMULTI5_ACT;
                    NavParams.ChoosenAnswerColor = SL.cmulti5_color;
                    EntrFor_Answer.Text = LookupEntry5.Text.TrimEnd();
                    break;
                case 6:
                    ans_flag = SL.LMULTI6_ACT;
                    NavParams.ChoosenAnswerColor = SL.cmulti6_color;
                    EntrFor_Answer.Text = LookupEntry6.Text.TrimEnd();
                    break;
                case 7:
                    ans_flag = SL.LMULTI7_ACT;
                    NavParams.ChoosenAnswerColor = SL.cmulti7_color;
                    EntrFor_Answer.Text = LookupEntry7.Text.TrimEnd();
                    break;
                case 8:
                    ans_flag = SL.LMULTI8_ACT;
                    NavParams.ChoosenAnswerColor = SL.cmulti8_color;
                    EntrFor_Answer.Text = LookupEntry8.Text.TrimEnd();
                    break;
                case 9:
                    ans_flag = SL.LMULTI9_ACT;
                    NavParams.ChoosenAnswerColor = SL.cmulti9_color;
                    EntrFor_Answer.Text = LookupEntry9.Text.TrimEnd();
                    break;
                case 10:
                    ans_flag = SL.LMULTI10_ACT;
                    NavParams.ChoosenAnswerColor = SL.cmulti10_color;
                    EntrFor_Answer.Text = LookupEntry10.Text.TrimEnd();
                    break;
            }
            SL = null;

            // When the entry's flag is true, the method stops here: the answer text and colour are
            // set, but no panel or button visibility changes.
            if (!ans_flag)
            {
                GridFor_Buttons.IsVisible = true;
                BtnFor_Modify.IsVisible = true;
                BtnFor_CustomDialog_Abandon.IsEnabled = true;
                SPanelFor_CNote.IsVisible = true;
                SPnlFor_Image.IsVisible = true;
                // The chosen entry's panel takes TurnToTrue and every other panel takes
                // TurnToFalse. For example, EntryNumber 3 with TurnToTrue true and TurnToFalse
                // false leaves only panel 3 visible.
                SPanelFor_LookupEntry1.IsVisible = (EntryNumber == 1 ? TurnToTrue : TurnToFalse);
                SPanelFor_LookupEntry2.IsVisible = (EntryNumber == 2 ? TurnToTrue : TurnToFalse);
                SPanelFor_LookupEntry3.IsVisible = (EntryNumber == 3 ? TurnToTrue : TurnToFalse);
                SPanelFor_LookupEntry4.IsVisible = (EntryNumber == 4 ? TurnToTrue : TurnToFalse);
                SPanelFor_LookupEntry5.IsVisible = (EntryNumber == 5 ? TurnToTrue : TurnToFalse);
                SPanelFor_LookupEntry6.IsVisible = (EntryNumber == 6 ? TurnToTrue : TurnToFalse);
                SPanelFor_LookupEntry7.IsVisible = (EntryNumber == 7 ? TurnToTrue : TurnToFalse);
                SPanelFor_LookupEntry8.IsVisible = (EntryNumber == 8 ? TurnToTrue : TurnToFalse);
                SPanelFor_LookupEntry9.IsVisible = (EntryNumber == 9 ? TurnToTrue : TurnToFalse);
                SPanelFor_LookupEntry10.IsVisible = (EntryNumber == 10 ? TurnToTrue : TurnToFalse);
                // The colour flag is set only when an item is selected. With no selection, the
                // answer and colour are still updated above.
                if (SelectedObj != null)
                {
                    SelectedObj.FlagFor_CChoosenColor = true;
                }
            }
        }


    }
}
