using System.Collections.Generic;
using QuaveVan.Model;
using Xamarin.Forms;

namespace QuaveVan.View
{
    /// <summary>
    /// The fields the other parts of this page use but none of them declares.
    /// </summary>
    public partial class PreAndPostPage : ContentPage
    {
        Lweb_audit_setup_question SelectedObj;
        LAudits_Risk_Severity SelectedSeverityObj;
        LAudits_Risk_Likelihood SelectedLikelihoodObj;
        List<SelectableData<Lweb_audit_setup_lookup>> MultiSelectlist;
        LUser luser;
        string _photoPaths, _photoNotes, _photoNames;
        string Base64For_Img1;
        string SelectedDateTime, SelectedTime;
        bool IsitPrePost, IsPhotoDrawEnable;
        int NpkOfSavedAudit;
    }
}
