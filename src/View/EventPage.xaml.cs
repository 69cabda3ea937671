/*
 * Shows the user's audit events from the local database in start-time order, with a notice when
 * there are none. Tapping an event that is not completed loads its audit, writes the event and its
 * tier location into NavParams, then starts the audit. Logout replaces the whole app page, and the
 * hardware back button does nothing.
 */
using System;
using System.Linq;
using QuaveVan.Common;
using QuaveVan.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaveVan.View
{
    /// <summary>
    /// Event mode: the user's scheduled audits (AuditEvent rows). A pick of an event not yet
    /// completed starts its audit at its location.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EventPage : ContentPage
    {
        public EventPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            GFor_AppBar.BackgroundColor = Color.FromHex(App.AppBarBackground);

            using (LocalDB ctx = new LocalDB())
            {
                // Every stored event is listed, completed ones included; they only become inert in
                // the tap handler.
                var events = ctx.GetAllAuditEvent().OrderBy(p => p.StartTime).ToList();
                ListViewFor_Events.ItemsSource = events;
                if (events.Count == 0)
                {
                    LblFor_Notify.Text = "There isn't any event";
                    LblFor_Notify.IsVisible = true;
                }
            }
            DialogHelper.HideLoading();
        }

        private async void ListViewFor_Events_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            (sender as ListView).SelectedItem = null;
            AuditEvent auditEvent = e.Item as AuditEvent;
            // Completed events stay visible but a tap on them is ignored.
            if (auditEvent == null || auditEvent.IsCompleted)
                return;

            LAuditList audit;
            using (LocalDB ctx = new LocalDB())
            {
                audit = ctx.GetSpecificAuditByNpk(auditEvent.AuditNpk);
                // An event whose AuditNpk matches no stored audit stops here, so NavParams is left
                // untouched.
                if (audit == null)
                {
                    await DisplayAlert("", "There isn't any Audit for this event", "OK");
                    return;
                }

                NavParams.SelectedEventID = auditEvent.EventID;
                NavParams.LocationLevel = auditEvent.TierLevel;
                // For tier levels 1 to 3 exactly one flag is true; for any other level all three
                // are false and the switch below sets no tier.
                NavParams.Ltier01On = auditEvent.TierLevel == 1;
                NavParams.Ltier02On = auditEvent.TierLevel == 2;
                NavParams.Ltier03On = auditEvent.TierLevel == 3;
                switch (auditEvent.TierLevel)
                {
                    case 1:
                        NavParams.Ltier01 = auditEvent.TierNpk;
                        // If no tier row has this id, the caption falls back to an empty string
                        // instead of null.
                        NavParams.T1_FIELD02 = ctx.GetTier01ByID(auditEvent.TierNpk)?.FIELD02 ?? "";
                        break;
                    case 2:
                        NavParams.Ltier02 = auditEvent.TierNpk;
                        NavParams.T2_FIELD02 = ctx.GetTier02ByID(auditEvent.TierNpk)?.FIELD02 ?? "";
                        break;
                    case 3:
                        NavParams.Ltier03 = auditEvent.TierNpk;
                        NavParams.T3_FIELD02 = ctx.GetTier03ByID(auditEvent.TierNpk)?.FIELD02 ?? "";
                        break;
                }
            }
            // The audit was read before the context was disposed, so it is started after the using
            // block.
            AuditPage.StartAudit(audit);
        }

        private void BtnFor_Logout_Clicked(object sender, EventArgs e)
        {
            // Replacing MainPage drops the whole navigation stack rather than pushing the login
            // page on top.
            Application.Current.MainPage = new LoginPage();
        }

        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();
            // Returning true consumes the back press, so this page cannot be left that way.
            return true;
        }
    }
}
