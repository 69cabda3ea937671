/*
 * Small helpers for a survey page: two loaders for embedded image resources, a handler that
 * forwards a message model's fields to Messager, a method that shows three buttons, and predicates
 * that test saved audits, severity and likelihood records and merged survey items against the
 * page's current selection and navigation parameters.
 */
#pragma warning disable CA1422
using System;
using System.IO;
using System.Reflection;
using QuaveVan.ViewModel;
using QuaveVan.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaveVan.View
{
    public partial class SurveyLevel1: ContentPage
    {
        Stream GetInfoIconStream()
        {
            // Looks the resource up in the assembly of the runtime type; GetManifestResourceStream
            // returns null when no resource has that name.
            return IntrospectionExtensions.GetTypeInfo(GetType()).Assembly.GetManifestResourceStream("QuaveVan.Asset.info.png");
        }

        Stream GetFilterButtonStream()
        {
            return IntrospectionExtensions.GetTypeInfo(GetType()).Assembly.GetManifestResourceStream("SafetyMaster.Asset.FilterBtn.png");
        }

        async void OnMessageReceived(MessageModel model, string args)
        {
            #region 订阅消息
            // The args parameter is not read.
            await Messager(model.Title, model.SubTitle, model.Count);
            #endregion
        }

        private void ShowButtons()
        {
            #region 初始化
            baseViewModel.Btn1_Visibility = true;
            baseViewModel.Btn2_Visibility = true;
            baseViewModel.Btn3_Visibility = true;
            #endregion
        }

        Boolean IsIncompleteSavedAudit(LSaved_Audit p)
        {
            // All five conditions must hold, so only records with status "I" for this location,
            // level, audit and user match.
            return
                p.Tier_Npk == Location_NPK &&
                p.Tier_Level == NavParams.LocationLevel &&
                p.Audit_Npk == NavParams.AuditNpk &&
                p.User_Npk == luser.UserID &&
                p.Status == "I";
        }

        Boolean MatchesSelectedSeverity(LAudits_Risk_Severity p)
        {
            // Matches by nId, not by reference.
            return p.nId == SelectedSeverityObj.nId;
        }

        Boolean MatchesSelectedLikelihood(LAudits_Risk_Likelihood p)
        {
            return p.nId == SelectedLikelihoodObj.nId;
        }

        Boolean IsActiveChildQuestion(SSurvey_LevelMerged s)
        {
            // Uses the character of cAuditcontrol at index NToken; for example, "NYN" with NToken
            // 1 gives "Y" and passes, while a string shorter than NToken + 1 makes Substring
            // throw.
            return s.SurveyLevel == 3 && s.NLINK == SelectedObj.OriginNPK && s.cAuditcontrol.Substring(NavParams.NToken, 1) == "Y";
        }

        Boolean IsActiveChildItem(SSurvey_LevelMerged p)
        {
            return p.SurveyLevel == 3 && p.NLINK == SelectedObj.OriginNPK && p.cAuditcontrol.Substring(NavParams.NToken, 1) == "Y";
        }

        Boolean IsChildOfSelected(SSurvey_LevelMerged p)
        {
            // The same parent and level test without the cAuditcontrol flag.
            return p.NLINK == SelectedObj.OriginNPK && p.SurveyLevel == 3;
        }

        Boolean IsSelectedSeverity(LAudits_Risk_Severity p)
        {
            return p.nId == SelectedSeverityObj.nId;
        }

        Boolean IsSelectedLikelihood(LAudits_Risk_Likelihood p)
        {
            return p.nId == SelectedLikelihoodObj.nId;
        }

    }
}
