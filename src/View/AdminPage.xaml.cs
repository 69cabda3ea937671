using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaveVan.View
{
    /// <summary>
    /// The page the admin sign-in opens. Nothing in the app tells what it held; it leads back to the
    /// login page.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdminPage : ContentPage
    {
        public AdminPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        private void BtnFor_Back_Clicked(object sender, EventArgs e)
        {
            Application.Current.MainPage = new LoginPage();
        }
    }
}
