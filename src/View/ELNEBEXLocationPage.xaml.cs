using QuaveVan.Common;
using QuaveVan.Model;
using QuaveVan.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaveVan.View
{
    /// <summary>
    /// The view of ELNEBEXLocationPageViewModel: pick a location, or a region and then a role, and
    /// confirm it to open its audits.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ELNEBEXLocationPage : ContentPage
    {
        ELNEBEXLocationPageViewModel PageVm;

        public ELNEBEXLocationPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            PageVm = new ELNEBEXLocationPageViewModel();
            BindingContext = PageVm;

            // "Location" on the first dialog: the view model closes it and the location list opens.
            MessagingCenter.Subscribe<MessageModel, string>(this, "MessageForELNEBEXLocation", (model, args) =>
            {
                if (model.Title == "Location")
                {
                    PageVm.IsDialogModelOn = false;
                    PageVm.IsLocationLViewOn = true;
                }
            });
            DialogHelper.HideLoading();
        }

        private void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            (sender as ListView).SelectedItem = null;
            Command select = sender == ListViewFor_Location ? PageVm.SelectedLoc : sender == ListViewFor_Region ? PageVm.SelectedReg : PageVm.SelectedRol;
            select.Execute(e.Item);
        }

        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();
            return true;
        }
    }
}
