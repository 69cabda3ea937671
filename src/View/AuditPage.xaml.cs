using System;
using System.Linq;
using System.Threading.Tasks;
using QuaveVan.Common;
using QuaveVan.Model;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaveVan.View
{
    /// <summary>
    /// The audits of the location chosen on the location pages (NavParams.LocationLevel and its tier):
    /// the same audits the location pages count before they open this page. A pick starts the audit;
    /// the button of a row opens the outstanding actions of that audit at this location.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AuditPage : ContentPage
    {
        public AuditPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            GFor_AppBar.BackgroundColor = Color.FromHex(App.AppBarBackground);

            switch (NavParams.LocationLevel)
            {
                case 1: LblFor_Title.Text = NavParams.T1_FIELD02?.TrimEnd(); break;
                case 2: LblFor_Title.Text = NavParams.T2_FIELD02?.TrimEnd(); break;
                case 3: LblFor_Title.Text = NavParams.T3_FIELD02?.TrimEnd(); break;
            }

            using (LocalDB ctx = new LocalDB())
            {
                var audits = ctx.GetAuditListByTierLevel(NavParams.LocationLevel).Where(p => p.llocationBased == false).ToList();
                ListViewFor_Audits.ItemsSource = audits;
                if (audits.Count == 0)
                {
                    LblFor_Notify.Text = "There isn't any Audit under this department :" + LblFor_Title.Text;
                    LblFor_Notify.IsVisible = true;
                }
            }
            DialogHelper.HideLoading();
        }

        private void ListViewFor_Audits_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            (sender as ListView).SelectedItem = null;
            if (e.Item is LAuditList audit)
                StartAudit(audit);
        }

        /// <summary>
        /// Makes the audit the current one and opens its pre questions (mode 0 or 2), or its sections
        /// when it has none. The existing-actions pass of the sections runs once for a new start.
        /// </summary>
        internal static async void StartAudit(LAuditList _audit)
        {
            NavParams.AuditNpk = _audit.OriginNpk;
            NavParams.AuditTitle = _audit.CDESC.TrimEnd();
            NavParams.AuditNotes = "";
            NavParams.AuditStartTime = DateTime.Now;
            NavParams.IncrementChecker = -1;
            Preferences.Set("IsExistingActionOn", "0");

            DialogHelper.ShowLoading("Loading...");
            await Task.Delay(60);
            bool hasPreQuestions;
            using (LocalDB ctx = new LocalDB())
                hasPreQuestions = ctx.GetAllPrePostQuestions().Any(p => (p.mode == 0 || p.mode == 2) && p.audit_link == NavParams.AuditNpk);

            if (hasPreQuestions)
                Application.Current.MainPage = new PreAndPostPage(false, 0);
            else
                Application.Current.MainPage = new SurveyLevel1(false);
        }

        /// <summary>
        /// Opens the first outstanding action of the audit at this location, after fetching them when
        /// the audit keeps its actions on the server.
        /// </summary>
        private async void BtnFor_ExistingActions_Clicked(object sender, EventArgs e)
        {
            LAuditList audit = (sender as Button).BindingContext as LAuditList;
            NavParams.AuditNpk = audit.OriginNpk;
            NavParams.AuditTitle = audit.CDESC.TrimEnd();
            int tierNpk = NavParams.LocationNPK ?? 0;

            if (audit.IsExistingActionsOnlineMode && App.IsConnected)
            {
                DialogHelper.ShowLoading("Downloading...");
                LUser user;
                using (LocalDB ctx = new LocalDB())
                    user = ctx.GetUser();
                await new ServicesManager().GetExistingActionsByAudit(user.Name, user.Password, audit.OriginNpk, NavParams.LocationLevel, tierNpk);
                DialogHelper.HideLoading();
            }

            LExisting_Actions action;
            using (LocalDB ctx = new LocalDB())
                action = ctx.GetExistingActionsByTierAndAuditNpk(NavParams.LocationLevel, tierNpk, audit.OriginNpk).FirstOrDefault(p => p.cActionType != "S" && p.cActionType != "I");
            if (action == null)
            {
                await DisplayAlert("", "There isn't any outstanding action for this audit", "OK");
                return;
            }
            Preferences.Set("IsExistingActionOn", "1");
            Application.Current.MainPage = new ExistingAction(action);
        }

        private void BtnFor_Back_Clicked(object sender, EventArgs e)
        {
            DialogHelper.ShowLoading("Loading...");
            switch (NavParams.LocationLevel)
            {
                case 2: Application.Current.MainPage = new Location02(); break;
                case 3: Application.Current.MainPage = new Location03(); break;
                default: Application.Current.MainPage = new Location01(); break;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();
            return true;
        }
    }
}
