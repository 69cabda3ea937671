/*
 * Fills the summary page's counters from a list of merged survey items and opens a filtered list
 * when a color counter is tapped. GroupeByColor reads the local user, stamps the current time and
 * the user's display name, then sorts the items into four groups by SurveyLevel/NTYPE pairs and
 * five groups by CChoosenColor. Each non-empty group puts its count on a button, takes its first
 * item as that button's binding context, and shows its frame. The click handlers filter
 * _GlobalComlatedSurveyList, not the list passed to GroupeByColor, so the counts and the opened
 * list agree only when the caller passes that same list. Each handler hands the filtered items to
 * PageVm and swaps CustomDialog for listViewFor_Slevel1.
 */
using Acr.UserDialogs;
using QuaveVan.Common;
using QuaveVan.Directive;
using QuaveVan.Methods;
using QuaveVan.Model;
using QuaveVan.View.Pages;
using QuaveVan.ViewModel;
using Plugin.Connectivity;
using SQLite;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
namespace QuaveVan.View
{
    public partial class SummaryPage : ContentPage
    {

        /// <summary>
        /// Only groups with at least one item are updated, so a group that is empty on this call
        /// keeps whatever text, context and visibility its button and frame had before.
        /// </summary>
        public void GroupeByColor(List<SSurvey_LevelMerged> _obj)
        {
            // The database is disposed when the block ends, and only the user lookup uses it.
            using (LocalDB database = new LocalDB())
            {
                LUser GetUser = database.GetUser();

                // With no stored user nothing on the page changes, not even the counters.
                if (GetUser != null)
                {
                    // Formatted with the device's current culture, so the shown text varies by
                    // locale.
                    LblFor_Date_RO.Text = System.DateTime.Now.ToString();
                    LblFor_Name_RO.Text = !string.IsNullOrWhiteSpace(GetUser.cDisplay_name) ? GetUser.cDisplay_name.TrimEnd() : "";

                    // && binds tighter than ||, so this reads as (level 2 and NTYPE 4) or (level 3
                    // and NTYPE 3); the same NTYPE means a different group at each level, e.g. a
                    // level 3 item with NTYPE 4 lands in Numeric, not here.
                    List<SSurvey_LevelMerged> TextBased = _obj.Where(p => p.SurveyLevel == 2 && p.NTYPE == 4 || p.SurveyLevel == 3 && p.NTYPE == 3).Select(p => p).ToList();
                    if (TextBased != null && TextBased.Count() > 0)
                    {
                        // The context is set before BackgroundColor is read on the next line, so
                        // if the button's background is bound to the item, the frame border copies
                        // the resolved color.
                        BtnFor_TextBasedAnswers.BindingContext = TextBased.Select(p => p).FirstOrDefault();
                        FrameFor_TextBasedAnswers.BorderColor = BtnFor_TextBasedAnswers.BackgroundColor;
                        // The button text is the group size, e.g. three matching items show "3".
                        BtnFor_TextBasedAnswers.Text = TextBased.Select(p => p).ToList().Count().ToString();
                        BtnFor_TextBasedAnswers.IsVisible = BtnFor_TextBasedAnswers.Text != "0";
                        FrameFor_TextBasedAnswers.IsVisible = BtnFor_TextBasedAnswers.Text != "0";
                    }
                    // Level 2 uses NTYPE 5 and level 3 uses NTYPE 4, one lower than at level 2, as
                    // in the other level-split groups.
                    List<SSurvey_LevelMerged> Numeric = _obj.Where(p => p.SurveyLevel == 2 && p.NTYPE == 5 || p.SurveyLevel == 3 && p.NTYPE == 4).Select(p => p).ToList();
                    if (Numeric != null && Numeric.Count() > 0)
                    {
                        BtnFor_NumericBasedAnswers.BindingContext = Numeric.Select(p => p).FirstOrDefault();
                        FrameFor_NumericBasedAnswers.BorderColor = BtnFor_NumericBasedAnswers.BackgroundColor;
                        BtnFor_NumericBasedAnswers.Text = Numeric.Select(p => p).ToList().Count().ToString();
                        BtnFor_NumericBasedAnswers.IsVisible = BtnFor_NumericBasedAnswers.Text != "0";
                        FrameFor_NumericBasedAnswers.IsVisible = BtnFor_NumericBasedAnswers.Text != "0";
                    }

                    // Same pattern again with NTYPE 6 at level 2 and 5 at level 3.
                    List<SSurvey_LevelMerged> DateBased = _obj.Where(p => p.SurveyLevel == 2 && p.NTYPE == 6 || p.SurveyLevel == 3 && p.NTYPE == 5).Select(p => p).ToList();
                    if (DateBased != null && DateBased.Count() > 0)
                    {
                        BtnFor_DateBasedAnswers.BindingContext = DateBased.Select(p => p).FirstOrDefault();
                        FrameFor_DateBasedAnswers.BorderColor = BtnFor_DateBasedAnswers.BackgroundColor;
                        BtnFor_DateBasedAnswers.Text = DateBased.Select(p => p).ToList().Count().ToString();
                        BtnFor_DateBasedAnswers.IsVisible = BtnFor_DateBasedAnswers.Text != "0";
                        FrameFor_DateBasedAnswers.IsVisible = BtnFor_DateBasedAnswers.Text != "0";
                    }
                    // Only level 2 items count here; no level 3 pair is matched.
                    List<SSurvey_LevelMerged> MultiSelect = _obj.Where(p => p.SurveyLevel == 2 && p.NTYPE == 9).Select(p => p).ToList();
                    if (MultiSelect != null && MultiSelect.Count() > 0)
                    {
                        BtnFor_MultiSelectBasedAnswers.BindingContext = MultiSelect.Select(p => p).FirstOrDefault();
                        FrameFor_MultiSelectBasedAnswers.BorderColor = BtnFor_MultiSelectBasedAnswers.BackgroundColor;
                        BtnFor_MultiSelectBasedAnswers.Text = MultiSelect.Select(p => p).ToList().Count().ToString();
                        BtnFor_MultiSelectBasedAnswers.IsVisible = BtnFor_MultiSelectBasedAnswers.Text != "0";
                        FrameFor_MultiSelectBasedAnswers.IsVisible = BtnFor_MultiSelectBasedAnswers.Text != "0";

                    }
                    // The color groups compare CChoosenColor with exact string literals, so the
                    // same color in other letter case or without the # is not counted. An item can
                    // fall into both a type group above and one color group.
                    List<SSurvey_LevelMerged> green = _obj.Where(p => p.CChoosenColor == "#008000").Select(p => p).ToList();
                    if (green.Count() > 0)
                    {
                        BtnFor_FlagFor_cmulti1_color.BindingContext = green.Select(p => p).FirstOrDefault();
                        FrameFor_BtnFor_FlagFor_cmulti1_color.BorderColor = BtnFor_FlagFor_cmulti1_color.BackgroundColor;
                        BtnFor_FlagFor_cmulti1_color.Text = green.Select(p => p).ToList().Count().ToString();
                        // Only the frame is made visible here; the button's own IsVisible is left
                        // as it is, unlike the type groups above.
                        FrameFor_BtnFor_FlagFor_cmulti1_color.IsVisible = true;
                    }
                    List<SSurvey_LevelMerged> Orange = _obj.Where(p => p.CChoosenColor == "#FF9001").Select(p => p).ToList();
                    if (Orange.Count() > 0)
                    {
                        BtnFor_FlagFor_cmulti2_color.BindingContext = Orange.Select(p => p).FirstOrDefault();
                        FrameFor_BtnFor_FlagFor_cmulti2_color.BorderColor = BtnFor_FlagFor_cmulti2_color.BackgroundColor;
                        BtnFor_FlagFor_cmulti2_color.Text = Orange.Select(p => p).ToList().Count().ToString();
                        FrameFor_BtnFor_FlagFor_cmulti2_color.IsVisible = true;
                    }
                    List<SSurvey_LevelMerged> yellow = _obj.Where(p => p.CChoosenColor == "#F7DC73").Select(p => p).ToList();
                    if (yellow.Count() > 0)
                    {
                        BtnFor_FlagFor_cmulti3_color.BindingContext = yellow.Select(p => p).FirstOrDefault();
                        FrameFor_BtnFor_FlagFor_cmulti3_color.BorderColor = BtnFor_FlagFor_cmulti3_color.BackgroundColor;
                        BtnFor_FlagFor_cmulti3_color.Text = yellow.Select(p => p).ToList().Count().ToString();
                        FrameFor_BtnFor_FlagFor_cmulti3_color.IsVisible = true;
                    }
                    List<SSurvey_LevelMerged> red = _obj.Where(p => p.CChoosenColor == "#FF0000").Select(p => p).ToList();
                    if (red.Count() > 0)
                    {
                        BtnFor_FlagFor_cmulti4_color.BindingContext = red.Select(p => p).FirstOrDefault();
                        FrameFor_BtnFor_FlagFor_cmulti4_color.BorderColor = BtnFor_FlagFor_cmulti4_color.BackgroundColor;
                        BtnFor_FlagFor_cmulti4_color.Text = red.Select(p => p).ToList().Count().ToString();
                        FrameFor_BtnFor_FlagFor_cmulti4_color.IsVisible = true;
                    }
                    // The literal here must match the one used by the fifth color button's handler
                    // for its count and its list to agree.
                    List<SSurvey_LevelMerged> lightgray = _obj.Where(p => p.CChoosenColor == "#808080").Select(p => p).ToList();
                    if (lightgray.Count() > 0)
                    {
                        BtnFor_FlagFor_cmulti5_color.BindingContext = lightgray.Select(p => p).FirstOrDefault();
                        FrameFor_BtnFor_FlagFor_cmulti5_color.BorderColor = BtnFor_FlagFor_cmulti5_color.BackgroundColor;
                        BtnFor_FlagFor_cmulti5_color.Text = lightgray.Select(p => p).ToList().Count().ToString();
                        FrameFor_BtnFor_FlagFor_cmulti5_color.IsVisible = true;
                    }
                }
            }
        }
        /// <summary>
        /// Each color handler repeats one pattern with its own literal: turn off scores, rebuild
        /// the list, rebind, and switch panels. The literal must match the one used for the same
        /// button in GroupeByColor.
        /// </summary>
        void BtnFor_FlagFor_cmulti1_color_Clicked(System.Object sender, System.EventArgs args)
        {
            PageVm.IsScoresOn = false;
            // ShowHide is set to true on each matching item as it is selected, so every row in the
            // new list starts with that flag on. A new ObservableCollection replaces the old one
            // rather than being filled in place.
            PageVm.SurveyLevelsList = new ObservableCollection<SSurvey_LevelMerged>(_GlobalComlatedSurveyList.Where(p => p.CChoosenColor == "#008000").Select(p => { p.ShowHide = true; return p; }).ToList());
            // Assigning PageVm again makes the page's bindings pick up the replaced
            // SurveyLevelsList and the IsScoresOn change.
            this.BindingContext = PageVm;
            // The list is shown and CustomDialog hidden in the same step, so only one of the two
            // panels is visible afterwards.
            listViewFor_Slevel1.IsVisible = true;
            CustomDialog.IsVisible = false;
        }
        void BtnFor_FlagFor_cmulti2_color_Clicked(System.Object sender, System.EventArgs args)
        {
            PageVm.IsScoresOn = false;
            // Same as the first handler, filtered on the second color literal.
            PageVm.SurveyLevelsList = new ObservableCollection<SSurvey_LevelMerged>(_GlobalComlatedSurveyList.Where(p => p.CChoosenColor == "#FF9001").Select(p => { p.ShowHide = true; return p; }).ToList());
            this.BindingContext = PageVm;
            listViewFor_Slevel1.IsVisible = true;
            CustomDialog.IsVisible = false;
        }
        void BtnFor_FlagFor_cmulti3_color_Clicked(System.Object sender, System.EventArgs args)
        {
            PageVm.IsScoresOn = false;
            // Same as the first handler, filtered on the third color literal.
            PageVm.SurveyLevelsList = new ObservableCollection<SSurvey_LevelMerged>(_GlobalComlatedSurveyList.Where(p => p.CChoosenColor == "#F7DC73").Select(p => { p.ShowHide = true; return p; }).ToList());
            this.BindingContext = PageVm;
            listViewFor_Slevel1.IsVisible = true;
            CustomDialog.IsVisible = false;
        }
    }
}
