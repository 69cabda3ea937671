/*
 * Adds and picks the person responsible for an action on the current audit, and moves the caption
 * editor's rows when its entry gains or loses focus. Adding a person saves a record to the local
 * database, reloads the list and switches the view-model flags from the new-person form back to
 * the list. Picking a person stores it in SelectedActionBy, titles the button and may show the due
 * date picker or the save button. A message callback passes notification data to Messager.
 */
using QuaveVan.Common;
using QuaveVan.Model;
using SignaturePad.Forms;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaveVan.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActionPage : ContentPage
    {
        private void BtnFor_AddNewActionBy_Clicked(object sender, EventArgs Args)
        {
            // Both name and e-mail must be non-blank before the e-mail format is checked;
            // otherwise only an alert is shown and nothing is stored.
            if (!string.IsNullOrWhiteSpace(EntrFor_NameFor_New_ActionBy.Text)
                && !string.IsNullOrWhiteSpace(EntrFor_emailFor_New_ActionBy.Text))
            {
                try
                {
                    // The LocalDB instance is disposed when the block ends, including when the
                    // insert throws.
                    using ( var DbLocal = new LocalDB() )
                    {
                        if(isValidEmail(EntrFor_emailFor_New_ActionBy.Text))
                        {
                            // NLINK ties the new record to the current audit, and IsNew marks it
                            // for the filter below.
                            DbLocal.AddOneSurvey_Action_Type ( new Model.LSURVEY_ACTION_TYPES ()
                            {
                                CDESC = EntrFor_NameFor_New_ActionBy.Text,
                                cEmail_address = EntrFor_emailFor_New_ActionBy.Text,
                                NLINK = NavParams.AuditNpk,
                                TCREATION_DTIME = DateTime.Now,
                                IsNew = true
                            });
                            ListviewFor_Responsible.ItemsSource = GetSurveyActionTypesList ()
                                .Where(p => p.NLINK == NavParams.AuditNpk)
                                .OrderBy(p => p.CDESC);

                            // This replaces the previous assignment, keeping only records with
                            // IsNew set, still sorted by CDESC because Where keeps the existing
                            // order.
                            ListviewFor_Responsible.ItemsSource = ListviewFor_Responsible.ItemsSource.OfType<Model.LSURVEY_ACTION_TYPES>().ToList().Where(p => p.IsNew).ToList();
                            
                            PageVm.IsListOfActionByOn = true;
                            PageVm.IsNewActionByOn = false;

                            // Clearing the entries means the next new person starts from an empty
                            // form.
                            EntrFor_NameFor_New_ActionBy.Text = "";
                            EntrFor_emailFor_New_ActionBy.Text = "";
                        }
                        else
                        {
                            DisplayAlert ( "Notice!" , "Please check e-Mail and try again" , "OK" );
                        }
                    }
                }
                catch ( Exception exc )
                {
                    // DisplayAlert is not awaited, so the handler returns while the alert is still
                    // showing.
                    DisplayAlert ( "Fail!" , "Inserting Responsible is Fail, Description is:" + exc.Message , "OK" );
                }
            }
            else
            {
                DisplayAlert ( "Notice!" , "Please check Name and email and try again" , "OK" );
            }
        }
        private void EntrFor_NewAcaption_Focused ( object sender , FocusEventArgs e )
        {
            // While the entry has focus, the new caption label and entry sit in rows 1 and 2 above
            // the current caption; losing focus swaps them back.
            FrmFor_CaptionEditorContainer.VerticalOptions = LayoutOptions.StartAndExpand;
            Grid.SetRow(LblFor_NewCaption, 1);
            Grid.SetRow(EntrFor_NewAcaption, 2);
            Grid.SetRow(LblFor_CurrentCaptionLabel, 3);
            Grid.SetRow(LblFor_CurrentCaption, 4);
        }
        private void EntrFor_NewAcaption_UnFocused ( object sender , FocusEventArgs e )
        {
            FrmFor_CaptionEditorContainer.VerticalOptions = LayoutOptions.CenterAndExpand;
            Grid.SetRow(LblFor_CurrentCaptionLabel, 1);
            Grid.SetRow(LblFor_CurrentCaption, 2);
            Grid.SetRow(LblFor_NewCaption, 3);
            Grid.SetRow(EntrFor_NewAcaption, 4);
        }
        private void ListviewFor_Responsible_ItemSelected ( object sender , SelectedItemChangedEventArgs e )
        {
            // A null item arrives when the selection is cleared, so nothing is changed.
            if ( e.SelectedItem == null )
            {
                return;
            }

            if ( listViewFor_Actions.SelectedItem != null )
            {
                // The due date picker is shown when the chosen action has no positive default time
                // base, for example 0.
                if (((Model.LSurvey_LevelsActionsMerged) listViewFor_Actions.SelectedItem).DefaultNtimebase <= 0)
                {
                    PageVm.IsDueDateOn = true;
                }
            }

            PageVm.IsListOfActionByOn = false;
            SelectedActionBy = ( e.SelectedItem as LSURVEY_ACTION_TYPES );
            PageVm.BtnTitleForActionBy = ( e.SelectedItem as LSURVEY_ACTION_TYPES ).CDESC;

            if(BtnFor_Lookup.BorderColor == Color.FromHex("#c20032"))
            {
                BtnFor_Lookup.BorderColor = Color.FromHex("#9A9A9A");
            }

            // The save button appears only once the due date title is no longer the placeholder
            // text.
            if (PageVm.BtnTitleForDueDate != "Pick the date")
            {
                BtnFor_CustomDialog_Save.IsVisible = true;
            }


            // If the new-person form is still flagged as showing, it switches to the action-by
            // view and the layout is adjusted.
            if ( PageVm.IsNewActionByOn )
            {
                PageVm.IsNewActionByOn = false;
                PageVm.IsActionByOn = true;

                DeviceAndPlatformOptimisation ();
            }
        }
        async void OnNotificationMessage(MessageModel model, string args)
        {
            await Messager (model.Title, model.SubTitle, model.Count);
        }
    }
}
