using Xamarin.Forms;

namespace QuaveVan.View.PoPUp
{
    /// <summary>
    /// Popup that Hazard Hunter shows in an "i" session after a save or an abandon; OK closes it.
    /// </summary>
    public class ReportProgress : Xamarin.CommunityToolkit.UI.Views.Popup
    {
        public ReportProgress()
        {
            var ok = new Button { Text = "OK" };
            ok.Clicked += (s, e) => Dismiss(null);
            Content = ok;
        }
    }
}
