using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaveVan.View
{
    /// <summary>
    /// The home page an abandoned audit returns to in hazard-hunter mode: on to the location list
    /// (whose back button returns here in that mode) or out to the login page.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Main_Page : ContentPage
    {
        public Main_Page()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            Common.DialogHelper.HideLoading();
        }

        private void BtnFor_Audits_Clicked(object sender, EventArgs e)
        {
            Application.Current.MainPage = new Location01();
        }

        private void BtnFor_Logout_Clicked(object sender, EventArgs e)
        {
            Application.Current.MainPage = new LoginPage();
        }
    }
}
