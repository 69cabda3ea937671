using QuaveVan.Model;
using QuaveVan.Presentation;
using SingnaturePad;
using System.Timers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Device = Xamarin.Forms.Device;

namespace QuaveVan.View
{
    //[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SurveyLevel1 : ContentPage
    {
    }
}
