/*
 * This partial page code sizes and styles the action page's controls, loads the actions for a
 * question level, fills in localized labels and handles the first photo slot's buttons.
 * DeviceAndPlatformOptimisation takes one of two size sets depending on App.DeviceType, then
 * rounds some buttons on iOS. LoadActions builds a new ActionsViewModel, stores it in PageVm and
 * makes it the BindingContext. ProcessFor_Resx writes into PageVm, so it must run after
 * LoadActions. Many steps reach controls by indexing into a layout's Children and casting the
 * result, so they depend on the exact XAML tree shape.
 */
using System;
using System.Linq;
using System.Timers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using QuaveVan.Model;
using QuaveVan.Common;
using QuaveVan.ViewModel;
using Xamarin.CommunityToolkit.UI.Views;

namespace QuaveVan.View
{
    public partial class ActionPage : ContentPage
    {
        /// <summary>
        /// Sets sizes, fonts and margins in place, with no return value. Any exception, such as a
        /// failed cast or an out-of-range Children index, goes to the catch at the bottom and is
        /// discarded. Every adjustment after the failing line then keeps its XAML default.
        /// </summary>
        public void DeviceAndPlatformOptimisation()
        {
            try
            {
                // A true App.DeviceType takes the smaller size set and shows the mobile-mode edit
                // button. Any other value takes the else branch, which shows the tablet-mode edit
                // button.
                if (App.DeviceType == true)
                {
                    BtnFor_EditMobileMode.IsVisible = true;
                    // The Delete and Done widths come from the shared App.ButtonWidthRequest minus
                    // 12. For example, a shared width of 100 gives each button a width of 88.
                    BtnFor_Delete.WidthRequest = App.ButtonWidthRequest - 12;
                    BtnFor_Done.WidthRequest = App.ButtonWidthRequest - 12;
                    // These two widths are overwritten later in this same branch (95 and 85), and
                    // the last assignment is the one that counts.
                    BtnFor_CustomDialog_Abandon.WidthRequest = 110;
                    BtnFor_CustomDialog_Save.WidthRequest = 110;
                    BtnFor_Done.WidthRequest = App.ButtonWidthRequest - 12;

                    // The Children[0] and Children[1] casts below reach unnamed layouts inside
                    // named frames, and the trailing notes say which layout is meant. If the XAML
                    // order changes, the wrong element gets sized or the cast throws.
                    EntrFor_NewAction.HeightRequest = 40;
                    ((StackLayout)((Grid)GFor_NewAction.Content).Children[0]).HeightRequest = 45; //StkFor_NewAction

                    ((StackLayout)((Grid)GFor_NewAction.Content).Children[1]).HeightRequest = 85; //StkFor_SelectActionByDate

                    ((Grid)((Grid)GFor_ViewOnlySelectedAction.Children[0]).Children[0]).HeightRequest = 45; //StkFor_ReadOnlySelectedAction

                    // The date button is 40 high, while the header rows around it are 45.
                    BtnFor_Date.HeightRequest = 40;

                    listViewFor_Date.Margin = new Thickness(5, 5, 5, 5);

                    // The name and email entries use the same font size and height so the two
                    // lookup fields line up.
                    EntrFor_NameFor_New_ActionBy.FontSize = 16;
                    EntrFor_NameFor_New_ActionBy.HeightRequest = 45;
                    EntrFor_emailFor_New_ActionBy.FontSize = 16;
                    EntrFor_emailFor_New_ActionBy.HeightRequest = 45;
                    BtnFor_Lookup.HeightRequest = 40;

                    ListviewFor_Responsible.Margin = new Thickness(5, 5, 5, 5);

                    ((StackLayout)((Grid)GFor_CompleteOnSite.Content).Children[0]).HeightRequest = 45;
                    ((StackLayout)((Grid)GFor_Notes.Content).Children[0]).HeightRequest = 45;
                    ((StackLayout)((Grid)GFor_Media.Content).Children[0]).HeightRequest = 45; //StkAppBar
                    ((StackLayout)((Grid)GFor_Media.Content).Children[1]).HeightRequest = 86; //SPnlFor_ImageButtonAndText

                    // The three photo slots get identical sizes: an 85 by 85 button, an image 85
                    // wide by 70 high, and take and pick buttons that are each 147 wide and 85
                    // high.
                    Btn1.WidthRequest = 85;
                    Btn1.HeightRequest = 85;
                    Img1.WidthRequest = 85;
                    Img1.HeightRequest = 70;
                    Btn1_TakeAPicture.WidthRequest = 147;
                    Btn1_PickAPicture.WidthRequest = 147;
                    Btn1_TakeAPicture.HeightRequest = 85;
                    Btn1_PickAPicture.HeightRequest = 85;

                    Btn2.WidthRequest = 85;
                    Btn2.HeightRequest = 85;
                    Img2.WidthRequest = 85;
                    Img2.HeightRequest = 70;
                    Btn2_TakeAPicture.WidthRequest = 147;
                    Btn2_PickAPicture.WidthRequest = 147;
                    Btn2_TakeAPicture.HeightRequest = 85;
                    Btn2_PickAPicture.HeightRequest = 85;

                    Btn3.WidthRequest = 85;
                    Btn3.HeightRequest = 85;
                    Img3.WidthRequest = 85;
                    Img3.HeightRequest = 70;
                    Btn3_TakeAPicture.WidthRequest = 147;
                    Btn3_PickAPicture.WidthRequest = 147;
                    Btn3_TakeAPicture.HeightRequest = 85;
                    Btn3_PickAPicture.HeightRequest = 85;

                    // The zoom image is 310 by 250 on this path and 530 by 460 on the other.
                    ImgToZoom.HeightRequest = 310; //-ImageView
                    ImgToZoom.WidthRequest = 250;

                    // The three image note editors share one height per path: 100 here and 180 on
                    // the other path.
                    EditorFor_Img1Note.HeightRequest = 100;
                    EditorFor_Img2Note.HeightRequest = 100;
                    EditorFor_Img3Note.HeightRequest = 100;

                    // This path uses shorter caption texts ("Save", "Current", "New") and a
                    // 16-point font.
                    BtnFor_UpdateCaption.Text = "Save";
                    LblFor_CurrentCaptionLabel.FontSize = 16;
                    LblFor_CurrentCaptionLabel.Text = "Current";
                    LblFor_NewCaption.Text = "New";
                    EntrFor_NewAcaption.FontSize = 16;
                    EntrFor_NewAcaption.Placeholder = "Type new caption...";

                    // The question button is 47 square here, which matches the 47 square guidance
                    // images that LoadActions sets on this path.
                    BtnFor_DisplayQuestion.HeightRequest = 47;
                    BtnFor_DisplayQuestion.WidthRequest = 47;

                    // On both iOS and Android, the mobile edit button and the draw-done button
                    // request a width of 115. On "Windows" and any other platform they keep their
                    // XAML widths.
                    switch (Device.RuntimePlatform)
                    {
                        case Device.iOS:
                        case Device.Android:
                            BtnFor_EditMobileMode.WidthRequest = 115;
                            BtnFor_DrawDone.WidthRequest = 115;
                            break;
                        case "Windows":
                            break;
                    }

                    ((Frame)GFor_PhotoNoteAppBar.Parent).CornerRadius = 23;
                    GFor_PhotoNoteAppBar.HeightRequest = 45;
                    ((Label)((StackLayout)BtnFor_AuditNoteAndPhotoOnImage.Content).Children[0]).FontSize = 24;
                    ((Label)((StackLayout)BtnFor_Delete.Content).Children[0]).FontSize = 24;
                    ((Label)((StackLayout)BtnFor_Done.Content).Children[0]).FontSize = 24;
                    ((Frame)GFor_AppBar.Parent).CornerRadius = 23;
                    GFor_AppBar.HeightRequest = 45;
                    BtnFor_Clear.WidthRequest = 120;
                    BtnFor_GoBack.WidthRequest = 80;
                    ((Label)((StackLayout)BtnFor_GoBack.Content).Children[0]).FontSize = 24;
                    BtnFor_New.WidthRequest = 80;
                    // These values replace the 110 widths set near the top of this branch.
                    BtnFor_CustomDialog_Abandon.WidthRequest = 95;
                    BtnFor_CustomDialog_Save.WidthRequest = 85;
                    GFor_AuditPhoto.HeightRequest = 80;
                    ((Grid)((Frame)GFor_DisplayAuditPhoto.Children[1]).Content).HeightRequest = 50; //SplFor_AddPhotoScreen
                    GFor_DisplayAuditPhoto.HeightRequest = 50;
                    BtnFor_AuditNoteAndPhotoOnImage.WidthRequest = 120;
                    BtnFor_AuditNoteAndPhoto.WidthRequest = 80;
                    ((Label)((StackLayout)BtnFor_AuditNoteAndPhoto.Content).Children[0]).FontSize = 24;
                    // The audit note container gets small margins here and large ones (30, 20, 30,
                    // 200) on the other path.
                    FrmFor_AuditNoteContainer.Margin = new Thickness(2, 2, 2, 5);
                    ((Button)((Grid)GFor_AuditNoteContainer.Children[3]).Children[0]).HeightRequest = 35;
                    ((Button)((Grid)GFor_AuditNoteContainer.Children[3]).Children[0]).WidthRequest = 120;
                    // The section title labels all get a uniform 5 margin on this path only.
                    LblFor_NewActionTitle.Margin = new Thickness(5);
                    LblFor_ReadOnlySelectedAction.Margin = new Thickness(5);
                    LblFor_TitleFor_CNote.Margin = new Thickness(5);
                    ((Label)((StackLayout)((Grid)GFor_Media.Content).Children[0]).Children[0]).Margin = new Thickness(5);
                    LblForActionComplate.Margin = new Thickness(5);
                }
                else
                {
                    // This is the larger size set. Unlike Delete and Done on the other path, the
                    // draw-done button here takes the full App.ButtonWidthRequest with nothing
                    // subtracted.
                    BtnFor_Edit_TabletMode.IsVisible = true;

                    BtnFor_DrawDone.WidthRequest = App.ButtonWidthRequest;

                    // Every section header row here is 54 high, against 45 on the other path.
                    LblFor_PageTitle.FontSize = 36;
                    ((Grid)((Grid)GFor_ViewOnlySelectedAction.Content).Children[0]).HeightRequest = 54; //StkFor_ReadOnlySelectedAction
                    ((StackLayout)((Grid)GFor_NewAction.Content).Children[0]).HeightRequest = 54; //StkFor_NewAction
                    ((StackLayout)((Grid)GFor_CompleteOnSite.Content).Children[0]).HeightRequest = 54;
                    ((StackLayout)((Grid)GFor_Notes.Content).Children[0]).HeightRequest = 54;
                    ((StackLayout)((Grid)GFor_Media.Content).Children[0]).HeightRequest = 54; //StkAppBar

                    // The photo slots are wider here, at 152 for buttons and images and 224 for
                    // take and pick. Image heights are not set on this path, so they keep their
                    // XAML values.
                    Btn1.WidthRequest = 152;
                    Btn1.HeightRequest = 90;
                    Img1.WidthRequest = 152;
                    Btn1_TakeAPicture.WidthRequest = 224;
                    Btn1_PickAPicture.WidthRequest = 224;

                    Btn2.WidthRequest = 152;
                    Btn2.HeightRequest = 90;
                    Img2.WidthRequest = 152;
                    Btn2_TakeAPicture.WidthRequest = 224;
                    Btn2_PickAPicture.WidthRequest = 224;

                    Btn3.WidthRequest = 152;
                    Btn3.HeightRequest = 90;
                    Img3.WidthRequest = 152;
                    Btn3_TakeAPicture.WidthRequest = 224;
                    Btn3_PickAPicture.WidthRequest = 224;

                    ImgToZoom.HeightRequest = 530; //-ImageView
                    ImgToZoom.WidthRequest = 460;
                    EditorFor_Img1Note.HeightRequest = 180;
                    EditorFor_Img2Note.HeightRequest = 180;
                    EditorFor_Img3Note.HeightRequest = 180;

                    // Only iOS changes the caption entry height and the update button width on
                    // this path. Android and "Windows" leave them unchanged.
                    switch (Device.RuntimePlatform)
                    {
                        case Device.iOS:
                            EntrFor_NewAcaption.HeightRequest = 50;
                            BtnFor_UpdateCaption.WidthRequest = 125;
                            break;
                        case Device.Android:
                            break;
                        case "Windows":
                            break;
                    }

                    // The two picker lists get a top margin of 20 here, against 5 on the other
                    // path.
                    ListviewFor_Responsible.Margin = new Thickness(5, 20, 5, 5);
                    listViewFor_Date.Margin = new Thickness(5, 20, 5, 5);

                    EntrFor_NameFor_New_ActionBy.HeightRequest = 45;
                    EntrFor_emailFor_New_ActionBy.HeightRequest = 45;
                    // The Save button is made visible only if the new-action grid is visible at
                    // the moment this runs. Otherwise its visibility is left as it is.
                    if (GFor_NewAction.IsVisible == true)
                    {
                        BtnFor_CustomDialog_Save.IsVisible = true;
                    }

                    // The question button is 71 square, which matches the 71 square guidance
                    // images that LoadActions sets on this path.
                    BtnFor_DisplayQuestion.HeightRequest = 71;
                    BtnFor_DisplayQuestion.WidthRequest = 71;
                    ((Grid)((Frame)GFor_DisplayAuditPhoto.Children[1]).Content).HeightRequest = 100; //SplFor_AddPhotoScreen
                    GFor_DisplayAuditPhoto.HeightRequest = 100;
                    GFor_AuditPhoto.HeightRequest = 160;
                    BtnFor_AuditNoteAndPhoto.WidthRequest = 120;
                    ((Label)((StackLayout)BtnFor_AuditNoteAndPhoto.Content).Children[0]).FontSize = 34;

                    GFor_PhotoNoteAppBar.HeightRequest = 54;
                    ((Label)((StackLayout)BtnFor_AuditNoteAndPhotoOnImage.Content).Children[0]).FontSize = 30;
                    ((Label)((StackLayout)BtnFor_Delete.Content).Children[0]).FontSize = 30;
                    ((Label)((StackLayout)BtnFor_Delete.Content).Children[1]).FontSize = 30;
                    ((Label)((StackLayout)BtnFor_Done.Content).Children[0]).FontSize = 30;
                    // A corner radius of 28 paired with an app bar height of 56 is half the
                    // height, which gives rounded ends.
                    FrmFor_AppBar.CornerRadius = 28;
                    GFor_AppBar.HeightRequest = 56;
                    FrmFor_PhotoNoteAppBar.CornerRadius = 28;
                    BtnFor_New.WidthRequest = 100;
                    BtnFor_Clear.WidthRequest = 140;
                    BtnFor_GoBack.WidthRequest = 100;
                    ((Label)((StackLayout)BtnFor_GoBack.Content).Children[0]).FontSize = 34;
                    // These repeat the widths already set just above, so the result is the same.
                    BtnFor_New.WidthRequest = 100;
                    BtnFor_Clear.WidthRequest = 140;
                    BtnFor_AuditNoteAndPhotoOnImage.WidthRequest = 140;
                    // The large bottom margin of 200 keeps the note container well clear of the
                    // bottom edge on this path.
                    FrmFor_AuditNoteContainer.Margin = new Thickness(30, 20, 30, 200);

                    ((Button)((Grid)GFor_AuditNoteContainer.Children[3]).Children[0]).HeightRequest = 45;
                    ((Button)((Grid)GFor_AuditNoteContainer.Children[3]).Children[0]).WidthRequest = 140;
                }

                // This runs after either branch. Only iOS with a non-true App.DeviceType gets the
                // 23 corner radius on these bar and dialog buttons.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    if (App.DeviceType != true)
                    {
                        BtnFor_GoBack.CornerRadius = 23;
                        BtnFor_CustomDialog_Abandon.CornerRadius = 23;
                        BtnFor_Clear.CornerRadius = 23;
                        BtnFor_CustomDialog_Save.CornerRadius = 23;
                        BtnFor_New.CornerRadius = 23;
                        BtnFor_Delete.CornerRadius = 23;
                        BtnFor_AuditNoteAndPhotoOnImage.CornerRadius = 23;
                        BtnFor_Done.CornerRadius = 23;
                    }
                }
            }
            catch (Exception Msg)
            {
                // The message is captured but not shown or logged, so a failure here is silent.
                string ErrorMessage = Msg.Message;
            }
        }

        /// <summary>
        /// Replaces PageVm and the BindingContext with a new view model for the given level, so
        /// bindings made earlier point to the new instance afterward. IsBusy is set to false and
        /// the loading dialog is hidden on both the success path and the error path.
        /// </summary>
        private void LoadActions(int _QuestionLevel)//ie Once a question has been clicked the actions for that question are diplayed
        {
            try
            {
                BaseVm.IsBusy = true;

                PageVm = new ActionsViewModel(_QuestionLevel);
                BindingContext = PageVm;

                // The start point is left at its default, so with the end point at (0,1) the
                // gradient runs from top to bottom. It goes from the view model's AppBarBg hex
                // colour at 10 percent down to light grey at the bottom.
                SPanelFor_SubTitle.Background = new LinearGradientBrush
                {
                    EndPoint = new Point(0, 1),
                    GradientStops =
                    {
                        new GradientStop
                        {
                            Color = Color.FromHex(PageVm.AppBarBg),
                            Offset = 0.1f
                        },
                        new GradientStop
                        {
                            Color = Color.FromHex("#EBEBEB"),
                            Offset = 1.0f
                        }
                    }
                };

                // The image-process title shares the same brush instance, so both headers show the
                // same gradient.
                SPnlFor_ImageProcessTitle.Background = SPanelFor_SubTitle.Background;

                // The using block disposes the LocalDB after the lookup and layout steps,
                // including on the success path before the method returns.
                using (var db = new LocalDB())
                {
                    // NavParams.AuditNpk selects the audit record. If no record is found, the
                    // block below is skipped and the default colours and row order are kept.
                    var CurrentAuditRecord = db.GetSpecificAuditByNpk(NavParams.AuditNpk);

                    if (CurrentAuditRecord != null)
                    {
                        // If lCompleteAction holds null, this cast throws, and the catch below
                        // turns that into an alert.
                        PageVm.IsCompleteOnSiteOn = (bool)CurrentAuditRecord.lCompleteAction;
                        EntryFor_CNote.BackgroundColor = Color.FromHex("#FFFFFF");
                        BtnFor_ActionCompleteOnSiteNo.BackgroundColor = Color.FromHex("#00BFFF");
                        BtnFor_ActionCompleteOnSiteYes.BackgroundColor = Color.FromHex("#d0d0d0");
                        // These calls reorder the sections so that complete-on-site is in row 3,
                        // media in row 4 and notes in row 5.
                        Grid.SetRow(GFor_CompleteOnSite, 3);
                        Grid.SetRow(GFor_Media, 4);
                        Grid.SetRow(GFor_Notes, 5);
                    }

                    if (App.DeviceType == true)
                    {
                        SPnlFor_ImageProcessTitle.MinimumHeightRequest = 46;
                        SPanelFor_SubTitle.MinimumHeightRequest = 46;

                        if (PageVm.IsAuditGuidanceBtnOn == true)
                        {
                            // The right margin of 47 equals the guidance image width, which keeps
                            // the subtitle text from running under the image.
                            LblFor_SubTitle.Margin = new Thickness(5, 2, 47, 2);

                            ImageFor_AuditGuidance.HeightRequest = 47;
                            ImageFor_AuditGuidance.WidthRequest = 47;
                            ImageFor_ImageProcessAuditGuidance.HeightRequest = 47;
                            ImageFor_ImageProcessAuditGuidance.WidthRequest = 47;
                        }

                    }
                    else
                    {
                        // The headers here have a minimum height of 72, just above the 71 guidance
                        // image size, so the image fits inside.
                        SPnlFor_ImageProcessTitle.MinimumHeightRequest = 72;
                        SPanelFor_SubTitle.MinimumHeightRequest = 72;

                        if (PageVm.IsAuditGuidanceBtnOn == true)
                        {
                            ImageFor_AuditGuidance.HeightRequest = 71;
                            ImageFor_AuditGuidance.WidthRequest = 71;

                            ImageFor_ImageProcessAuditGuidance.HeightRequest = 71;
                            ImageFor_ImageProcessAuditGuidance.WidthRequest = 71;
                        }
                    }

                    // Levels 2 and 3 share the same logic. Any other level skips both the
                    // auto-open and the message.
                    switch (_QuestionLevel)
                    {
                        case 2:
                            // Count() is the LINQ count. A value of zero or less means the list
                            // has no actions.
                            if (PageVm.ActionList.Count() <= 0)
                            {
                                // With no actions, a visit from anywhere other than
                                // "ExistingActionPage" opens the new-action form straight away. A
                                // visit from that page shows a red notice instead.
                                if (WhereFrom != "ExistingActionPage")
                                {
                                    OpenNewAction();
                                }
                                else
                                {
                                    LblFor_SubTitle.IsVisible = true;
                                    LblFor_SubTitle.Text = "Your previous Action is still outstanding";
                                    LblFor_SubTitle.TextColor = Color.Red;
                                }
                            }
                            break;

                        case 3:
                            if (PageVm.ActionList.Count() <= 0)
                            {
                                if (WhereFrom != "ExistingActionPage")
                                {
                                    OpenNewAction();
                                }
                                else
                                {
                                    LblFor_SubTitle.IsVisible = true;
                                    LblFor_SubTitle.Text = "Your previous Action is still outstanding";
                                    LblFor_SubTitle.TextColor = Color.Red;
                                }
                            }
                            break;
                    }
                    // These steps run inside the using block, so they happen before the database
                    // is disposed.
                    BaseVm.IsBusy = false;

                    DialogHelper.HideLoading();
                }
            }
            catch (Exception e)
            {
                // DisplayAlert is not awaited, so the method returns while the alert is still on
                // screen.
                string errorMessage = e.Message;
                BaseVm.IsBusy = false;
                DialogHelper.HideLoading();
                DisplayAlert("Error", errorMessage, "OK");
            }
        }

        /// <summary>
        /// Uses PageVm, so this must run after LoadActions has assigned it.
        /// </summary>
        private void ProcessFor_Resx()
        {
            // Each label text comes from GetResx with an ACTINP_ key.
            LblFor_NewActionTitle.Text = GetResx("ACTINP_NEW_LBL");
            LblFor_ByDate.Text = GetResx("ACTINP_DATE_LBL");
            // The due-date and action-by button titles are set on PageVm properties rather than
            // directly on controls, which is why PageVm must already exist.
            PageVm.BtnTitleForDueDate = GetResx("ACTINP_DATE_BTN");
            LblFor_ActionBy.Text = GetResx("ACTINP_ACTBY_LBL");
            PageVm.BtnTitleForActionBy = GetResx("ACTINP_ACTBY_BTN");
            LblFor_TitleFor_CNote.Text = GetResx("ACTINP_NOTES_LBL");
            LblForActionComplate.Text = GetResx("ACTINP_ACOMP_LBL");

            // One localized word is fetched once and given a slot number per button. For example,
            // a value of "Photo" gives "Photo 1", "Photo 2" and "Photo 3".
            string data = GetResx("ACTINP_PHOTO_LBL");
            Btn1.Text = data + " 1";
            Btn2.Text = data + " 2";
            Btn3.Text = data + " 3";

            ((Label)((StackLayout)BtnFor_CustomDialog_Abandon.Content).Children[0]).Text = GetResx("ACTINP_ABDN_BTN");
            ((Label)((StackLayout)BtnFor_CustomDialog_Save.Content).Children[0]).Text = GetResx("ACTINP_SAVE_BTN");
        }

        /// <summary>
        /// Hides all three slot buttons and their images and shows slot 1's panel of take and pick
        /// choices. Nothing in this handler makes the hidden controls visible again.
        /// </summary>
        private void Btn1_Clicked(object sender, EventArgs Args)
        {
            Btn1.IsVisible = false;
            Img1.IsVisible = false;
            Btn2.IsVisible = false;
            Img2.IsVisible = false;
            Btn3.IsVisible = false;
            Img3.IsVisible = false;
            SPnlFor_Btn1.IsVisible = true;
        }

        /// <summary>
        /// Passes slot number 1 so that TakeAPicture knows which of the three photo slots it is
        /// filling.
        /// </summary>
        private void Btn1_TakeAPicture_Clicked(object sender, EventArgs Args)
        {
            TakeAPicture(1);
        }
    }
}
