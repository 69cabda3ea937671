/*
 * Rebuilds the SurveyLevel1 page after its work is done, so that titles, the view model, the
 * colours and the selected survey level are fresh again. ReInitWhenAllAreDone reads NavParams and
 * creates a new SurveyLevelsViewModel, then binds it and paints the header gradient from the
 * model's app bar colour. It then picks one level to open: a level saved in LocalDB's modify
 * record, an NavParams.SLNpk target, or the only level in the list. Otherwise it updates scores
 * and checks whether everything is completed. The loading dialog is hidden on every path,
 * including exceptions.
 */
using System;
using System.Linq;
using Acr.UserDialogs;
using QuaveVan.Common;
using QuaveVan.Model;
using QuaveVan.ViewModel;
using Plugin.Settings;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using Xamarin.Forms.Xaml;

namespace QuaveVan.View
{
    public partial class SurveyLevel1 : ContentPage
    {
        /// <summary>
        /// Declared async void, so callers cannot await it, and every failure must be handled by
        /// the catch below.
        /// </summary>
        private async void ReInitWhenAllAreDone(int auditNpk, string callBy)
        {
            try
            {
                // A location level of zero or less puts the audit name in the main title and
                // clears the subtitle; otherwise the name goes into the subtitle, which is made
                // visible.
                if (NavParams.LocationLevel <= 0)
                {
                    LblFor_Title.Text = GetAuditByNPK().TrimEnd();
                    LblFor_SubTitle.Text = "";
                }
                else
                {
                    LblFor_SubTitle.IsVisible = true;
                    LblFor_SubTitle.Text = GetAuditByNPK().TrimEnd();
                }

                // The view model is rebuilt from NavParams, not from the method's arguments.
                PageVm = new SurveyLevelsViewModel(NavParams.AuditNpk, NavParams.NToken, ExpandControl, false);

                // With no levels, the loading dialog is hidden and an alert is shown, but
                // BindingContext stays unchanged and execution continues.
                if (PageVm.SurveyLevelsList.Count <= 0)
                {
                    DialogHelper.HideLoading();
                    await DisplayAlert("", "There isnt any questions", "OK");
                }
                else
                {
                    BindingContext = PageVm;
                }

                // The gradient runs from the default start (0,0) to (0,1), so it fades from top to
                // bottom: the app bar colour at 10% and light grey at the bottom.
                GFor_SubTitle.Background = new LinearGradientBrush
                {
                    EndPoint = new Point(0, 1),
                    GradientStops =
                    {
                        new GradientStop { Color = Color.FromHex(PageVm.AppBarBg), Offset = 0.1f },
                        new GradientStop { Color = Color.FromHex("#EBEBEB"), Offset = 1.0f },
                    }
                };

                // The same brush instance is reused, so both panels match.
                SPnlFor_ImageProcessTitle.Background = GFor_SubTitle.Background;
                // Re-runs the size logic with the stored app dimensions so the layout matches the
                // rebuilt content.
                OnSizeAllocated(App.CurrentWidth, App.CurrentHight);
                BtnFor_SelectedDate.BackgroundColor = Color.FromHex("#7D8C9D");
                GFor_RPersonPopUpAppBar.BackgroundColor = Color.FromHex(PageVm.AppBarBg);

                if (NavParams.SLNpk>0)
                {
                    // If the first attempt to scroll to and expand the target level reports
                    // failure, it is tried exactly once more.
                    if (!MethodForScrollToSL1ThanExpand())
                    {
                        MethodForScrollToSL1ThanExpand();
                    }
                }
                
                // With no target level and exactly one level in the list, that level is opened as
                // if it had been tapped, with the "Default" source.
                if (NavParams.SLNpk<=0 && PageVm.SurveyLevelsList.Count() == 1)
                {
                    var value = listViewFor_Slevels.ItemsSource.OfType<SSurvey_LevelMerged>().FirstOrDefault();
                    if (value != null)
                    {
                        ListViewFor_Slevels_TappedAsync(value, "Default");
                    }
                }

                #region Auto Intalize
                var mObj = new LocalDB().GetModify();
                // A saved modify record reopens its level 2 or level 3 item, matched on OriginNPK
                // and level, and restores its photo path when that path is not blank.
                if (mObj.Audit_Npk != 0)
                {
                    switch (mObj.SurveyLevel)
                    {
                        case 2:
                        {
                            var sl2Obj = PageVm.SurveyLevelsList.Where(a => a.OriginNPK == mObj.SLevel2_Npk && a.SurveyLevel == 2).FirstOrDefault();
                            {
                                if (sl2Obj != null)
                                {
                                    if (!string.IsNullOrWhiteSpace(sl2Obj.CPhoto))
                                    {
                                        _photoPaths = sl2Obj.CPhoto;
                                    }
                                    Survey_Level2_SelectedAsync(sl2Obj);
                                }
                            }
                            break;
                        }
                        case 3:
                        {
                            var sl3Obj = PageVm.SurveyLevelsList.Where(a => a.OriginNPK == mObj.SLevel3_Npk && a.SurveyLevel == 3).FirstOrDefault();
                            {
                                if (sl3Obj != null)
                                {
                                    if (!string.IsNullOrWhiteSpace(sl3Obj.CPhoto))
                                    {
                                        _photoPaths = sl3Obj.CPhoto;
                                    }
                                    Survey_Level3_Selected(sl3Obj, "FromActionOrSummery");
                                }
                            }
                            break;
                        }
                    }
                    // Returns early, so scores and completion are not checked on this path, even
                    // when no item matched.
                    DialogHelper.HideLoading();
                    return;
                }
                #endregion
                
                if (PageVm.IsDisplayScoresOn)
                {
                    PageVm.TotalScores = ProcessManager.QuestionScoreCalculate().ToString();
                }

                CheckIfAllComplated();

                DialogHelper.HideLoading();
            }
            catch (Exception ex)
            {
                DialogHelper.HideLoading();
                await DisplayAlert("Exception occurred!", "Detail: " + ex.Message, "OK");
            }
        }
    }
}
