/*
 * Filters the combined survey list into the summary list and computes audit scores. The filter
 * handlers share one pattern: select rows from _GlobalComlatedSurveyList by flag colour or by a
 * pair of level and type codes, put them in PageVm.SurveyLevelsList, rebind the page, show the
 * list and hide CustomDialog. GetSetAuditScore totals each scored answer into an overall
 * percentage for LblFor_SummaryTitle. When the audit's section-score flag is on, it also collects
 * the level-one section of each answer and builds a per-section percentage from saved results
 * through GetSavedResultsBySL1. OnSizeAllocated sizes the answer and lookup entries to the page
 * width.
 */
using QuaveVan.Common;
using QuaveVan.Model;
using QuaveVan.ViewModel;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;
using static QuaveVan.Common.GlobalEnums;

namespace QuaveVan.View
{
    public partial class SummaryPage : ContentPage
    {
        private void BtnFor_FlagFor_cmulti4_color_Clicked(object sender, EventArgs args)
        {
            // Turning scores off first means the filtered question list is shown in place of the
            // section score view.
            PageVm.IsScoresOn = false;
            // Keeps only rows whose chosen colour string is exactly "#FF0000", so the match is
            // case-sensitive, and sets ShowHide to true on each match before it is listed.
            PageVm.SurveyLevelsList = new System.Collections.ObjectModel.ObservableCollection<SSurvey_LevelMerged>(_GlobalComlatedSurveyList.Where(p => p.CChoosenColor == "#FF0000").Select(p => { p.ShowHide = true; return p; }).ToList());

            // The page is bound to PageVm again after SurveyLevelsList is replaced, and the same
            // step follows in every filter handler.
            this.BindingContext = PageVm;
            listViewFor_Slevel1.IsVisible = true;
            CustomDialog.IsVisible = false;
        }
        private void BtnFor_FlagFor_cmulti5_color_Clicked(object sender, EventArgs args)
        {
            PageVm.IsScoresOn = false;
            // Same as the red filter, but it matches "#808080" exactly.
            PageVm.SurveyLevelsList = new System.Collections.ObjectModel.ObservableCollection<SSurvey_LevelMerged>(_GlobalComlatedSurveyList.Where(p => p.CChoosenColor == "#808080").Select(p => { p.ShowHide = true; return p; }).ToList());
            this.BindingContext = PageVm;
            listViewFor_Slevel1.IsVisible = true;
            CustomDialog.IsVisible = false;
        }
        private void BtnFor_FlagFor_cmulti6_color_Clicked(object sender, EventArgs args)
        {
        }
        private void BtnFor_FlagFor_cmulti7_color_Clicked(object sender, EventArgs args)
        {
        }
        private void BtnFor_FlagFor_cmulti8_color_Clicked(object sender, EventArgs args)
        {
        }
        private void BtnFor_FlagFor_cmulti9_color_Clicked(object sender, EventArgs args)
        {
        }
        private void BtnFor_FlagFor_cmulti10_color_Clicked(object sender, EventArgs args)
        {
        }
        private void BtnFor_TextBasedAnswers_Clicked(object sender, EventArgs args)
        {
            PageVm.IsScoresOn = false;
            // Each answer kind is keyed by a level and type pair whose type code at level 2 is one
            // higher than at level 3: text is type 3 at level 3 or type 4 at level 2. Rows at any
            // other level are dropped.
            PageVm.SurveyLevelsList = new System.Collections.ObjectModel.ObservableCollection<SSurvey_LevelMerged>(_GlobalComlatedSurveyList.Where(p => (p.SurveyLevel == 3 && p.NTYPE == 3) || (p.SurveyLevel == 2 && p.NTYPE == 4 ) ).Select(p => { return p; }).ToList());
            this.BindingContext = PageVm;
            listViewFor_Slevel1.IsVisible = true;
            CustomDialog.IsVisible = false;
        }
        private void BtnFor_NumericBasedAnswers_Clicked(object sender, EventArgs args)
        {
            PageVm.IsScoresOn = false;
            // Numeric answers are type 4 at level 3 or type 5 at level 2.
            PageVm.SurveyLevelsList = new System.Collections.ObjectModel.ObservableCollection<SSurvey_LevelMerged>(_GlobalComlatedSurveyList.Where(p => (p.SurveyLevel == 3 && p.NTYPE == 4) || (p.SurveyLevel == 2 && p.NTYPE == 5)).Select(p => { return p; }).ToList());
            this.BindingContext = PageVm;
            listViewFor_Slevel1.IsVisible = true;
            CustomDialog.IsVisible = false;
        }
        private void BtnFor_DateBasedAnswers_Clicked(object sender, EventArgs args)
        {
            PageVm.IsScoresOn = false;
            // Date answers are type 5 at level 3 or type 6 at level 2.
            PageVm.SurveyLevelsList = new System.Collections.ObjectModel.ObservableCollection<SSurvey_LevelMerged>(_GlobalComlatedSurveyList.Where(p => (p.SurveyLevel == 3 && p.NTYPE == 5) || (p.SurveyLevel == 2 && p.NTYPE == 6)).Select(p => { return p; }).ToList());
            this.BindingContext = PageVm;
            listViewFor_Slevel1.IsVisible = true;
            CustomDialog.IsVisible = false;
        }
        private void BtnFor_MultiSelectBasedAnswers_Clicked(object sender, EventArgs e)
        {
            PageVm.IsScoresOn = false;
            // Unlike the other kinds, multi-select uses type 9 at every level above 1.
            PageVm.SurveyLevelsList = new System.Collections.ObjectModel.ObservableCollection<SSurvey_LevelMerged>(_GlobalComlatedSurveyList.Where(p => (p.SurveyLevel > 1 && p.NTYPE == 9)).Select(p => { return p; }).ToList());
            this.BindingContext = PageVm;
            listViewFor_Slevel1.IsVisible = true;
            CustomDialog.IsVisible = false;
        }
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            var widthMin = App.Moin25CurrentWidth;
            // The assignment expression stores width minus 15 in Width_ of a new ViewModelForWidth
            // and also yields it, so a page 400 wide gives entries 385 wide.
            var widthImages = new ViewModelForWidth().Width_ = width - 15;
            #region FOr Answer entry query
            // The answer entry and all ten lookup panels and entries get the same width, so a new
            // lookup needs its own pair of lines here.
            EntrFor_Answer.WidthRequest = widthImages;
            #endregion

            #region Lookup 1
            SPanelFor_LookupEntry1.WidthRequest = widthImages;
            LookupEntry1.WidthRequest = widthImages;
            #endregion

            #region Lookup 2
            SPanelFor_LookupEntry2.WidthRequest = widthImages;
            LookupEntry2.WidthRequest = widthImages;
            #endregion

            #region Lookup 3
            SPanelFor_LookupEntry3.WidthRequest = widthImages;
            LookupEntry3.WidthRequest = widthImages;
            #endregion

            #region Lookup 4
            SPanelFor_LookupEntry4.WidthRequest = widthImages;
            LookupEntry4.WidthRequest = widthImages;
            #endregion

            #region Lookup 5
            SPanelFor_LookupEntry5.WidthRequest = widthImages;
            LookupEntry5.WidthRequest = widthImages;
            #endregion

            #region Lookup 6
            SPanelFor_LookupEntry6.WidthRequest = widthImages;
            LookupEntry6.WidthRequest = widthImages;
            #endregion

            #region Lookup 7
            SPanelFor_LookupEntry7.WidthRequest = widthImages;
            LookupEntry7.WidthRequest = widthImages;
            #endregion

            #region Lookup 8
            SPanelFor_LookupEntry8.WidthRequest = widthImages;
            LookupEntry8.WidthRequest = widthImages;
            #endregion

            #region Lookup 9
            SPanelFor_LookupEntry9.WidthRequest = widthImages;
            LookupEntry9.WidthRequest = widthImages;
            #endregion

            #region Lookup 10
            SPanelFor_LookupEntry10.WidthRequest = widthImages;
            LookupEntry10.WidthRequest = widthImages;
            #endregion

        }
        private async Task FuncForCustomDialog(bool _isOn, string _title, string _content)
        {
            // Updates the shared base view model's busy flag, title and content together.
            baseViewModel.IsBusyFRL = _isOn;
            baseViewModel.Title = _title;
            baseViewModel._Content = _content;
            // Callers that await this method resume only after a 60 ms delay.
            await Task.Delay(60);

        }
        private void GetSetAuditScore(List<SSurvey_LevelMerged> _obj)
        {
            try
            {
                Console.WriteLine("it is here: GetSetAuditScore()");
                // Only answered rows count toward the score: scored questions are type 7 at level
                // 3 or type 8 at level 2. The SurveyLevel > 1 test is implied by both pairs.
                var answeredList = _obj.Where(p => !string.IsNullOrWhiteSpace(p.CAnswer) && p.SurveyLevel > 1 && ((p.NTYPE == 7 && p.SurveyLevel == 3) || (p.NTYPE == 8 && p.SurveyLevel == 2)) ).ToList();
                int countForDivd = 0;
                decimal actualSum = 0;
                decimal maxSum = 0;
                var listOfScoreTitlePercent = new List<LScore>();
                var listOfLevelOneUnique = new List<SSurvey_LevelMerged>();
                Console.WriteLine(string.Format("answeredList.Count :{0}", answeredList.Count()));

                foreach (var item in answeredList)
                {
                    // Each answer's maximum and actual scores come from ProcessManager, and only
                    // answers with a positive maximum can affect the totals or the section list.
                    var maxScore = ProcessManager.GetMaxScore(item);
                    var getActualScore = ProcessManager.GetActualScore(item);
                    if (maxScore > 0)
                    {                     
                        
                        // A negative actual score leaves the answer out of both sums and the
                        // count. For example, scores 3/4 and 5/5 give actualSum 8, maxSum 9 and
                        // countForDivd 2.
                        if (getActualScore > -1 && maxScore > -1)
                        {
                            maxSum += maxScore;
                            actualSum += getActualScore;
                            countForDivd++;
                        }
                        // A new database connection is opened per qualifying answer, and the
                        // audit's IsSummarySectionScoresOn flag is read again each time.
                        using (var _dbForSummary = new LocalDB())
                        {
                            // When the flag is set, the section-score button and score view are
                            // turned on even if no section percentage is produced later.
                            if (_dbForSummary.GetSpecificAuditByNpk(NavParams.AuditNpk).IsSummarySectionScoresOn == true)
                            {
                                PageVm.IsSectionScoresBtnOn = true;
                                PageVm.IsScoresOn = true;
                                if (item.SurveyLevel > 1)
                                {
                                    // A low type code links straight to a level-one row. Any other
                                    // type links to a level-two row, whose own link leads to the
                                    // level-one section.
                                    if (item.NTYPE <= 1)
                                    {
                                        if (_dbForSummary.GetSL1ByOriginNPK(item.NLINK) != null)
                                        {
                                            listOfLevelOneUnique.Add(_dbForSummary.GetSL1ByOriginNPK(item.NLINK));
                                        }
                                    }
                                    else
                                    {
                                        listOfLevelOneUnique.Add(_dbForSummary.GetSL1ByOriginNPK(_dbForSummary.GetSL2ByOriginNPK(item.NLINK).NLINK));
                                    }
                                }
                            }
                        }
                    }
                }
                Console.WriteLine(string.Format("ListOfSL1.Count :{0}", listOfLevelOneUnique.Count()));
                // Several answers share a section, so sections are grouped by OriginNPK and only
                // the first of each group is scored.
                foreach (var _item in listOfLevelOneUnique.GroupBy(s => s?.OriginNPK).Select(g => g.First()).ToList())
                {
                        using (var _sectionDB = new LocalDB())
                        {
                            decimal _actualSumSection = 0;
                            decimal _maxSumSection = 0;
                            // The saved results for this section supply the stored score and
                            // maximum, not ProcessManager.
                            var _ListOfAnsweredQuest = GetSavedResultsBySL1(_item);
                            Console.WriteLine(string.Format("ListOfAnsweredQuest.Count :{0}", _ListOfAnsweredQuest.Count()));
                            if (_ListOfAnsweredQuest.Count() > 0)
                            {
                                foreach (var _itemAnswer in _ListOfAnsweredQuest)
                                {
                                decimal getScoreAnswer = _itemAnswer.nscore.Value;
                                    decimal getMaxScoreAnswer = _itemAnswer.nmaxscore.Value;
                                    // The same rule as the overall total applies here: the maximum
                                    // must be positive and the score must not be negative.
                                    if (getMaxScoreAnswer > 0)
                                    {
                                   if(getScoreAnswer > -1 && getMaxScoreAnswer > -1)
                                   {
                                        _maxSumSection += getMaxScoreAnswer;
                                        _actualSumSection += getScoreAnswer;
                                   }
                                    }
                                }
                            }

                            // A section with zero actual points adds no row, so it is missing from
                            // the list instead of shown as 0%.
                            if (_actualSumSection > 0 && _maxSumSection > 0)
                            {
                                int sectionPercent = 0;
                                double O = Convert.ToDouble(_maxSumSection);
                                // Halves round up on doubles: 3 of 8 gives 37.5, so
                                // the result is 38%.
                                sectionPercent = Convert.ToInt32(Math.Round(((double)_actualSumSection / O) * 100, MidpointRounding.AwayFromZero));
                                listOfScoreTitlePercent.Add(new LScore() { Title = _item.CDESC, Score = string.Format("{0}%", sectionPercent) });
                            }
                        }
                    

                }
                // With no section rows, ScoreList is left as it was instead of being cleared.
                if (listOfScoreTitlePercent.Count() > 0)
                {
                    PageVm.ScoreList = new System.Collections.ObjectModel.ObservableCollection<LScore>(listOfScoreTitlePercent);
                }

                // With no counted answers, the title label keeps its previous text.
                if (countForDivd > 0)
                {

                    // maxSum is above zero whenever countForDivd is, because only positive max
                    // scores are counted, so this division cannot be by zero. The sum is decimal
                    // and halves round up. For example, 7
                    // of 8 gives 87.5, which rounds to 88, and 1 of 3 gives 33.33, which
                    // rounds to 33.
                    var FinalAnswer = Convert.ToInt32(Math.Round(actualSum / maxSum * 100, MidpointRounding.AwayFromZero));
                    LblFor_SummaryTitle.Text = "Audit Score: " + FinalAnswer + "%";
                }


            }
            catch (Exception ex)
            {
                // Any exception stops scoring at that point and is only logged, so view model
                // changes made before the failure stay in place.
                Console.WriteLine("Exception occured detail is:" + ex.Message);
            }
        }
        private List<LSaved_Result> GetSavedResultsBySL1(SSurvey_LevelMerged _SL1)
        {
            // Returns the saved results for the given level-one section as read from the local
            // database. An empty combined list returns an empty list.
            using (var _databaseContext = new LocalDB())
            {
                var listOfAnsResults = new List<LSaved_Result>();
                foreach (var _sl1Item in _GlobalComlatedSurveyList.Select(p => p).ToList())
                {
                    // Each query uses the element's AuditNpk with the section's OriginNPK, and the
                    // list returned is the one from the last element.
                    listOfAnsResults = _databaseContext.GetListOfSaved_ResultBySL1OriginNpk(_sl1Item.AuditNpk, _SL1.OriginNPK);
                }

                return listOfAnsResults;
            }

        }
        /// <summary>
        /// Reads a string as a boolean, returning false when parsing fails.
        /// </summary>
        private bool BoolNullCheck(string cpassed)
        {
            bool isBoolSurvey = false;
            try
            {
                // Convert.ToBoolean returns false for null and accepts "true" or "false" in any
                // letter case. Any other text throws FormatException, which the empty catch turns
                // into false.
                isBoolSurvey = Convert.ToBoolean(cpassed);
            }
            catch { }
            return isBoolSurvey;
        }
    }
}
