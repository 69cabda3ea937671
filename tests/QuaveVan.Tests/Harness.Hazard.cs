using QuaveVan.Model;
using Xamarin.Forms;

namespace QuaveVan.Tests
{
    public static partial class Harness
    {
        /// <summary>
        /// Signs in and opens audit 2 "Hazard Spotting" (a hazard hunt) at North Site, answers its pre questions
        /// (who is affected, a photo of the hazard) and finishes them, as a person would, up to Hazard Hunter.
        /// </summary>
        public static View.HazardHunter OpenHazardHunter()
        {
            OpenAudit("Hazard Spotting");
            Until(() => Shown is View.PreAndPostPage, "the pre questions");
            ChooseRow<Lweb_audit_setup_question>("ListViewFor_PreAndPost", q => q.type == 6);
            ChooseRow<SelectableData<Lweb_audit_setup_lookup>>("ListviewFor_MultiSelect", l => l.Data.caption == "Staff");
            Tap("BtnFor_CustomDialog_Save");
            ChooseRow<Lweb_audit_setup_question>("ListViewFor_PreAndPost", q => q.type == 7);
            TakePhoto();
            Tap("BtnFor_DrawDone");
            Until(() => Find<Xamarin.Forms.View>("BtnFor_AllComplated").IsVisible, "the pre questions answered");
            Tap("BtnFor_AllComplated");
            Until(() => Shown is View.HazardHunter, "Hazard Hunter");
            return (View.HazardHunter)Shown;
        }

        /// <summary>Picks focus, responsible and priority from their lists on Hazard Hunter and writes the note.</summary>
        public static void FillHazard(string note)
        {
            Tap("BtnFor_Focus");
            Until(() => Find<Xamarin.Forms.View>("GFor_FocusListView").IsVisible, "the focus list");
            ChooseRow<SSurvey_LevelMerged>("ListViewFor_Focus", f => f.CDESC == "Electrical");
            Tap("BtnFor_Responsible");
            ChooseRow<LSURVEY_ACTION_TYPES>("ListViewFor_Responsible", r => r.CDESC == "Site Manager");
            Tap("BtnFor_Priority");
            ChooseRow<LSURVEY_ACTION_TIMES>("ListViewFor_Priority", p => p.CDESC == "High - 1 Day");
            Type("EntryFor_CNote", note);
        }

    }
}
