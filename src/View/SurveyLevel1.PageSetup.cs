/*
 * Sets up the level-1 audit page in its constructor. It wires connectivity, date-picker and
 * message events, and creates one BaseViewModel that it shares as the binding context of four
 * panels. It then reads the local user and picks the list template and location key from the
 * navigation parameters. After checking app settings for the current audit, it sizes controls in
 * either a phone branch or a tablet branch, with Android and iOS adjustments layered on top. The
 * drawing fields hold a SkiaSharp stroke style plus paths in progress and finished, and every
 * control access depends on InitializeComponent having run first.
 */
using System.Collections.Generic;
using System.Reflection;
using SkiaSharp;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaveVan.View;

/// <summary>
/// This page is where the auditor uses to audit a lavel 1 location.
/// </summary>
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class SurveyLevel1 : ContentPage
{
    #region Variables -------------------------------------------------------
    /// <summary>
    /// One instance serves as the binding context for the looper grid, image panel, dialog
    /// background and dialog window, so changing IsBusy or a button's visibility here updates all
    /// four views together.
    /// </summary>
    QuaveVan.ViewModel.BaseViewModel baseViewModel;
    QuaveVan.ViewModel.ResxViewModel resxViewModel;
    /// <summary>
    /// Holds the constructor's _Ignore argument, which is stored once during construction.
    /// </summary>
    bool DoNotGoBackToExistingAction;
    /// <summary>
    /// Stroke-only, blue, 10 units wide with round caps and joins. SKBlendMode.Src makes each
    /// stroke replace the destination pixels under it rather than alpha-blending with them.
    /// </summary>
    SkiaSharp.SKPaint paint = new()
    {
        Style = SKPaintStyle.Stroke,
        Color = SKColors.Blue,
        StrokeWidth = 10,
        StrokeCap = SKStrokeCap.Round,
        StrokeJoin = SKStrokeJoin.Round,
        BlendMode = SKBlendMode.Src
    };
    /// <summary>
    /// One path per long key while a stroke is being built. Being readonly fixes the dictionary
    /// reference, but entries can still be added and removed.
    /// </summary>
    readonly Dictionary<long, SKPath> inProgressPaths = new();
    /// <summary>
    /// Finished strokes, kept in the order they were added.
    /// </summary>
    readonly List<SKPath> completedPaths = new();
    #endregion
    #region Methods ----------------------------------------------------------
    /// <summary>
    /// Page Initial.
    /// </summary>
    /// <param name="_Ignore">If user abandons in progress SurveyLevel1 page and do not finish this action, the new spawn survey page would set to be default.</param>
    public SurveyLevel1(bool _Ignore)     // ignore parameter is to indicate if ignore checking Audit npk in database to decide spawn new survey page or go back existing survey page
    {
        // Must run before anything else here, because it creates every named control used below;
        // touching one earlier would meet a null reference.
        InitializeComponent();
        // The page draws its own app bar grids (GFor_AppBar and the others sized below), so the
        // standard navigation bar is hidden.
        NavigationPage.SetHasNavigationBar(this, false);

        // Subscribes to the static connectivity singleton, so Current_ConnectivityChanged runs
        // whenever network availability changes while the subscription lasts.
        Plugin.Connectivity.CrossConnectivity.Current.ConnectivityChanged += Current_ConnectivityChanged;

        // The question date picker's selection is routed to the handler named
        // DPickerForActions_DateSelected.
        DPickerForQuestion.DateSelected += DPickerForActions_DateSelected;

        // Starts not busy, with empty title and content and all three dialog buttons hidden, so
        // the shared dialog opens blank until something fills it.
        baseViewModel = new() { IsBusy = false, IsBusyFRL = false, Title = "", _Content="", Btn1_Visibility=false, Btn2_Visibility=false, Btn3_Visibility=false };
        resxViewModel = new();
        // The same instance is assigned four times, which keeps the looper, image panel and dialog
        // state in step.
        GridFor_Looper.BindingContext = baseViewModel;
        SPnlFor_Image.BindingContext = baseViewModel;
        GFor_DialogWindowBg.BindingContext = baseViewModel; 
        GFor_DialogWindow.BindingContext = baseViewModel;
        DoNotGoBackToExistingAction = _Ignore;

        // App.AppBarBackground is a hex colour string, converted here into a Xamarin.Forms Color.
        BtnFor_ReturnToAudit.BackgroundColor = Xamarin.Forms.Color.FromHex(App.AppBarBackground);
        // Loads the image from an embedded resource by its namespace-qualified name. The lambda
        // re-opens the stream each time the image source needs it.
        imgFor_Information.Source = ImageSource.FromStream(() => GetType().GetTypeInfo().Assembly.GetManifestResourceStream("QuaveVan.Asset.info.png"));    // <Image Source="info.png"> 不知道檔名為何無法綁定，因此程式碼方式處理
        imgFor_Information.HeightRequest = 32;
        imgFor_Information.WidthRequest = 32;
        // Same embedded-resource pattern for the notification image.
        ImgFor_Notification.Source = ImageSource.FromStream(() => GetType().GetTypeInfo().Assembly.GetManifestResourceStream("QuaveVan.Asset.FilterBtn.png"));
        // Runs after resxViewModel exists, since it is created on the line before.
        ProcessFor_Resx();

        // The using block disposes the local database right after the user is read, so only luser
        // outlives it.
        using (Common.LocalDB _localDB = new())      // Get values from localDB
        {
            luser = _localDB.GetUser();
        }

        // iOS, Android and the UWP string "Windows" all share one branch. Any other platform keeps
        // whatever template the XAML gives the list.
        switch (Device.RuntimePlatform)
        {
            case Device.iOS:
            case Device.Android:
            case "Windows": // UWP
                // App.DeviceType true means phone here and in the sizing branch further down.
                if (App.DeviceType)  // Device type: Mobile
                {
                    listViewFor_Slevels.HasUnevenRows = true;   // This is important for dimension's long adapting for iOS and Android
                    listViewFor_Slevels.ItemTemplate = (DataTemplate)Resources["TFor_Mobile"];
                }
                else   // Device type: Tablet 
                {
                    // Tablets on every listed platform, Android and Windows included, use the
                    // resource keyed TFor_iOS.
                    listViewFor_Slevels.ItemTemplate = (DataTemplate)Resources["TFor_iOS"];
                    listViewFor_Slevels.HasUnevenRows = true;  // This is important for dimension's long adapting for Windows.
                }
                break;
        }

        // Levels 1, 2 and 3 each pick the matching tier key and title field. For example, level 2
        // yields Location_NPK = Ltier02 and a title of T2_FIELD02 with trailing whitespace
        // removed. Any other level leaves both Location_NPK and the title label unchanged.
        switch (Model.NavParams.LocationLevel)   // If user select bottom left corner level; Ltier01, Ltier02 or Ltier03 for text forms bound Data.
        {
            case 1:
                Location_NPK = Model.NavParams.Ltier01;
                LblFor_Title.Text = Model.NavParams.T1_FIELD02.TrimEnd();
                break;
            case 2:
                Location_NPK = Model.NavParams.Ltier02;
                LblFor_Title.Text = Model.NavParams.T2_FIELD02.TrimEnd();
                break;
            case 3:
                Location_NPK = Model.NavParams.Ltier03;
                LblFor_Title.Text = Model.NavParams.T3_FIELD02.TrimEnd();
                break;
        }


        // Runs after Location_NPK and the title are set, passing the audit key and token from the
        // navigation parameters.
        CheckAppSetting(Model.NavParams.AuditNpk, Model.NavParams.NToken);    // If device DateTime has been  changed in the middle of the audit, and user login again with same user account, method would remove this existing Audit


        // Phone branch. The fixed widths and heights below are tuned for small screens, and the
        // else branch repeats most of them with larger tablet values.
        if (App.DeviceType)     // mobile
        {
            FrameFor_Looper.WidthRequest = 145;
            // These are static App values, so the phone sizes also reach any other code that reads
            // them.
            App.BtnYesWidth = 90;
            App.BtnNoWidth = 90;
            BtnFor_EditMobileMode.IsVisible = true;
            ImgToZoom.HeightRequest = 310;
            ImgToZoom.WidthRequest = 250;
            EditorFor_Img1Note.HeightRequest = 100;
            EditorFor_Img2Note.HeightRequest = 100;
            EditorFor_Img3Note.HeightRequest = 100;
            padView1.HeightRequest = 300;
            padView2.HeightRequest = 300;
            EntryFor_CNote.HeightRequest = 150;
            Btn1.WidthRequest = 90;
            Img1.WidthRequest = 90;
            Btn1_TakeAPicture.WidthRequest = 145;
            Btn1_PickAPicture.WidthRequest = 145;
            Btn2.WidthRequest = 90;
            Img2.WidthRequest = 90;
            Btn2_TakeAPicture.WidthRequest = 145;
            Btn2_PickAPicture.WidthRequest = 145;
            Btn3.WidthRequest = 90;
            Img3.WidthRequest = 90;
            Btn3_TakeAPicture.WidthRequest = 145;
            Btn3_PickAPicture.WidthRequest = 145;
            // Phone buttons are 12 units narrower than the shared width; for instance, a
            // ButtonWidthRequest of 150 gives 138.
            BtnFor_Delete.WidthRequest = App.ButtonWidthRequest - 12;
            BtnFor_Done.WidthRequest = App.ButtonWidthRequest - 12;
            BtnFor_CustomDialog_Abandon.WidthRequest = App.ButtonWidthRequest - 12;
            BtnFor_CustomDialog_Save.WidthRequest = App.ButtonWidthRequest - 12;

            // Shortens the caption-editing labels and placeholder so the row fits a phone width.
            BtnFor_UpdateCaption.WidthRequest = 58;
            BtnFor_UpdateCaption.Text = "Save";
            LblFor_CurrentCaptionLabel.WidthRequest = 69;
            LblFor_CurrentCaptionLabel.FontSize = 16;
            LblFor_CurrentCaptionLabel.Text = "Current";
            LblFor_NewCaption.WidthRequest = 69;
            LblFor_NewCaption.Text = "New";
            EntrFor_NewAcaption.FontSize = 16;
            EntrFor_NewAcaption.Placeholder = "Type new caption...";

            // Clear buttons start at 55 units on phones.
            BtnFor_Clear1.WidthRequest = 55;
            BtnFor_Clear2.WidthRequest = 55;
            BtnFor_Clear3.WidthRequest = 55;
            BtnFor_Clear4.WidthRequest = 55;
            BtnFor_Clear5.WidthRequest = 55;
            BtnFor_Clear6.WidthRequest = 55;
            BtnFor_Clear7.WidthRequest = 55;
            BtnFor_Clear8.WidthRequest = 55;
            BtnFor_Clear9.WidthRequest = 55;
            BtnFor_Clear10.WidthRequest = 55;
            BtnFor_TextClear.WidthRequest = 55;
            BtnFor_NumericClear.WidthRequest = 55;
            BtnFor_SelectedDateClear.WidthRequest = 55;
            BtnFor_SelectedRiskMatrixClear.WidthRequest = 55;
            BtnFor_SelectedMultiSelectListClear.WidthRequest = 55;

            BtnFor_AllComplated.Text = "Audit Completed";
            // Runs after the phone values above and overrides some of them: the caption button
            // goes from 58 to 75 and each clear button from 55 to 75. Moving this block above
            // those lines would let the 55-unit values win.
            if (Device.RuntimePlatform == Device.Android)  // Device platform: Android
            {
                SPanelFor_LeftCol.WidthRequest = 115;
                SPanelFor_RightCol.WidthRequest = 115;
                BtnFor_EditMobileMode.WidthRequest = 115;
                BtnFor_DrawDone.WidthRequest = 115;

                BtnFor_UpdateCaption.WidthRequest = 75;
                BtnFor_Clear1.WidthRequest = 75;
                BtnFor_Clear2.WidthRequest = 75;
                BtnFor_Clear3.WidthRequest = 75;
                BtnFor_Clear4.WidthRequest = 75;
                BtnFor_Clear5.WidthRequest = 75;
                BtnFor_Clear6.WidthRequest = 75;
                BtnFor_Clear7.WidthRequest = 75;
                BtnFor_Clear8.WidthRequest = 75;
                BtnFor_Clear9.WidthRequest = 75;
                BtnFor_Clear10.WidthRequest = 75;
                BtnFor_TextClear.WidthRequest = 75;
                BtnFor_NumericClear.WidthRequest = 75;
                BtnFor_SelectedDateClear.WidthRequest = 75;
                BtnFor_SelectedRiskMatrixClear.WidthRequest = 75;
                BtnFor_SelectedMultiSelectListClear.WidthRequest = 75;
            }

            (GFor_PhotoNoteAppBar.Parent as Frame).CornerRadius = 23;
            // The cast on the line before requires GFor_PhotoNoteAppBar to sit directly inside a
            // Frame; with any other parent, 'as' returns null and the assignment throws.
            GFor_PhotoNoteAppBar.HeightRequest = 45;

            (GFor_AppBar.Parent as Frame).CornerRadius = 23;
            GFor_AppBar.HeightRequest = 45;
            ImgFor_Notification.WidthRequest = 80;
            // Two statements share this line; the second sets the font size of the first child
            // Label inside the back button's StackLayout, so it depends on that child order.
            ImgFor_Back.WidthRequest = 80; (((ImgFor_Back.Content as StackLayout).Children[0]) as Label).FontSize = 24;

            (GFor_RPersonPopUpAppBar.Parent as Frame).CornerRadius = 23;
            GFor_RPersonPopUpAppBar.HeightRequest = 45;
            ImgFor_RPersonAuditNote.WidthRequest = 80;
            BtnFor_RPersonAbandon.WidthRequest = 100;
            BtnFor_RPersonComplete.WidthRequest = 100;
            TBlFor_RPersonName.WidthRequest = 60;
            TBlFor_RPersonRole.WidthRequest = 60;
            BtnFor_RPersonAdd.WidthRequest = 70;

            // Bottom margin of 80 for the audit note container on phones.
            FrmFor_AuditNoteContainer.Margin = new Thickness(10, 10, 10, 80);
            SPnlFor_MultiSelectListView.Margin = new Thickness(0, 5, 0, 5);
            GridFor_Risk.Margin = new Thickness(0, 52, 0, 0);
            GFor_Other.VerticalOptions = LayoutOptions.StartAndExpand;

            FrmFor_TextTypePopup.HeightRequest = 330;
            NotepadFor_TextType.HeightRequest = 160;

            // A minimum rather than a fixed height, so longer subtitles can still grow the row.
            GFor_SubTitle.MinimumHeightRequest = 46; // It will auto specify more height for subTitles if contents are more.
            SPnlFor_ImageProcessTitle.HeightRequest = 46;

            // Only when the guidance button is shown: the subtitle's right margin equals the
            // 47-unit square image so the text stays clear of it. The tablet branch uses 71 for
            // both.
            if (PageVm.IsAuditGuidanceBtnOn)                             // Send from Temp.PageParamsModel
            {
                LblFor_SubTitle.Margin = new Thickness(5, 2, 47, 2);
                ImageFor_AuditGuidance.HeightRequest = 47;
                ImageFor_AuditGuidance.WidthRequest = 47;
                ImageFor_ImageProcessAuditGuidance.HeightRequest = 47;
                ImageFor_ImageProcessAuditGuidance.WidthRequest = 47;
            }

            // The next line reaches into child index 1 of GFor_DisplayAuditPhoto, which it expects
            // to be a Frame holding a Grid, and gives that inner grid the same 50 height as its
            // container.
            GFor_AuditPhoto.HeightRequest = 80;
            ((GFor_DisplayAuditPhoto.Children[1] as Frame).Content as Grid).HeightRequest = 50;
            GFor_DisplayAuditPhoto.HeightRequest = 50;

            // The following line depends on the button's first child being a Label inside a
            // StackLayout.
            BtnFor_AuditNoteAndPhoto.WidthRequest = 80;
            (((BtnFor_AuditNoteAndPhoto.Content as StackLayout).Children[0]) as Label).FontSize = 24;

            // Audit note container margins of 2, 2, 2, 5 (left, top, right, bottom).
            FrmFor_AuditNoteContainer.Margin = new Thickness(2, 2, 2, 5);

            ((GFor_AuditNoteContainer.Children[3] as Grid).Children[0] as Button).HeightRequest = 35;
            ((GFor_AuditNoteContainer.Children[3] as Grid).Children[0] as Button).WidthRequest = 120;

            // The next three statements depend on child order: index 3 of GFor_AuditNoteContainer
            // must be a Grid whose first child is a Button, and the two buttons after need a Label
            // at index 0 of their StackLayout content.
            FrmFor_PhotoNoteAppBar.HeightRequest = 45;
            (((BtnFor_AuditNoteAndPhotoOnImage.Content as StackLayout).Children[0]) as Label).FontSize = 24;


            (((BtnFor_Delete.Content as StackLayout).Children[0]) as Label).FontSize = 24;
            (((BtnFor_Done.Content as StackLayout).Children[0] as Label)).FontSize = 24;

            // Phone height for the four options buttons; tablets use 77.
            BtnFor_AbandonOptions.HeightRequest = 57;
            BtnFor_ReturnToItLater.HeightRequest = 57;
            BtnFor_CompleteUnfinished.HeightRequest = 57;
            BtnFor_ReturnToAudit.HeightRequest = 57;
        }
        else   // tablet
        {
            // Tablet branch. The looper frame, side columns and draw-done button take the wider
            // values, with the columns using the shared App.ButtonWidthRequest.
            FrameFor_Looper.WidthRequest = 180;
            BtnFor_Edit_TabletMode.IsVisible = true;
            SPanelFor_LeftCol.WidthRequest = App.ButtonWidthRequest;
            SPanelFor_RightCol.WidthRequest = App.ButtonWidthRequest;
            BtnFor_DrawDone.WidthRequest = App.ButtonWidthRequest;

            EntryFor_CNote.HeightRequest = 400;
            BtnFor_TextType.FontSize = 22;
            EntrFor_NumericType.FontSize = 22;
            SPanelFor_CNote.Margin = new Thickness(0, 30, 0, 30);  // top, bottom

            SPnlFor_Image.Margin = new Thickness(0, 30, 0, 30);       

            // Thickness arguments run left, top, right, bottom, so only the horizontal sides get
            // 5.
            Btn1.Margin = new Thickness(5, 0, 5, 0);  // left, right
            Btn2.Margin = new Thickness(5, 0, 5, 0);
            Btn3.Margin = new Thickness(5, 0, 5, 0);

            // Each of the three image slots uses a 152-wide button and image, with 224-wide take
            // and pick buttons beneath.
            Btn1.WidthRequest = 152;
            Btn1.HeightRequest = 90;
            Img1.WidthRequest = 152;
            Btn1_TakeAPicture.WidthRequest = 224;    // Overiding SPnlFor_Img1Inner.WidthRequest = 152
            Btn1_PickAPicture.WidthRequest = 224;

            Btn2.WidthRequest = 152;
            Btn2.HeightRequest = 90;
            Img2.WidthRequest = 152;
            Btn2_TakeAPicture.WidthRequest = 224;    // Overiding SPnlFor_Img2Inner.WidthRequest = 152
            Btn2_PickAPicture.WidthRequest = 224;

            Btn3.WidthRequest = 152;
            Btn3.HeightRequest = 90;
            Img3.WidthRequest = 152;
            Btn3_TakeAPicture.WidthRequest = 224;    // Overiding SPnlFor_Img3Inner.WidthRequest = 152
            Btn3_PickAPicture.WidthRequest = 224;

            EntrFor_NewAcaption.HeightRequest = 50;
            BtnFor_UpdateCaption.WidthRequest = 125;

            ImgToZoom.HeightRequest = 530;
            ImgToZoom.WidthRequest = 460;

            EditorFor_Img1Note.HeightRequest = 180;
            EditorFor_Img2Note.HeightRequest = 180;
            EditorFor_Img3Note.HeightRequest = 180;

            BtnFor_Clear1.WidthRequest = 95;
            BtnFor_Clear2.WidthRequest = 95;
            BtnFor_Clear3.WidthRequest = 95;
            BtnFor_Clear4.WidthRequest = 95;
            BtnFor_Clear5.WidthRequest = 95;
            BtnFor_Clear6.WidthRequest = 95;
            BtnFor_Clear7.WidthRequest = 95;
            BtnFor_Clear8.WidthRequest = 95;
            BtnFor_Clear9.WidthRequest = 95;
            BtnFor_Clear10.WidthRequest = 95;

            BtnFor_TextClear.WidthRequest = 98;
            BtnFor_NumericClear.WidthRequest = 98;
            BtnFor_SelectedDateClear.WidthRequest = 98;
            BtnFor_SelectedRiskMatrixClear.WidthRequest = 98;
            BtnFor_SelectedMultiSelectListClear.WidthRequest = 98;

            // Unlike phones, Delete and Done take the full shared width, while the dialog's
            // Abandon and Save stay 12 narrower.
            BtnFor_Delete.WidthRequest = App.ButtonWidthRequest;
            BtnFor_Done.WidthRequest = App.ButtonWidthRequest;
            BtnFor_CustomDialog_Abandon.WidthRequest = App.ButtonWidthRequest - 12;
            BtnFor_CustomDialog_Save.WidthRequest = App.ButtonWidthRequest - 12;

            // The tablet branch sets corner radius on the named frames directly, where the phone
            // branch reaches them through each grid's Parent.
            FrmFor_AppBar.CornerRadius = 28;
            GFor_AppBar.HeightRequest = 56;
            ImgFor_Back.WidthRequest = 120; 
            (((ImgFor_Back.Content as StackLayout).Children[0]) as Label).FontSize = 34;

            ImgFor_Notification.WidthRequest = 100;


            FrmFor_PhotoNoteAppBar.CornerRadius = 28;
            GFor_PhotoNoteAppBar.HeightRequest = 56;

            FrmFor_PhotoNoteAppBar.HeightRequest = 54;
            (((BtnFor_AuditNoteAndPhotoOnImage.Content as StackLayout).Children[0]) as Label).FontSize = 30;

            (((BtnFor_Delete.Content as StackLayout).Children[0]) as Label).FontSize = 30;
            (((BtnFor_Delete.Content as StackLayout).Children[1]) as Label).FontSize = 30;
            (((BtnFor_Done.Content as StackLayout).Children[0]) as Label).FontSize = 30;


            FrmFor_RPersonPopUpAppBar.CornerRadius = 28;
            GFor_RPersonPopUpAppBar.HeightRequest = 56;
            ImgFor_RPersonAuditNote.WidthRequest = 100;
            BtnFor_RPersonAbandon.WidthRequest = 120;
            BtnFor_RPersonComplete.WidthRequest = 120;
            TBlFor_RPersonName.WidthRequest = 90;
            TBlFor_RPersonRole.WidthRequest = 90;
            BtnFor_RPersonAdd.WidthRequest = 90;

        

            // Tablet spacing for the multi-select list, risk grid and text popup; the text notepad
            // is as tall as its 500-unit popup.
            SPnlFor_MultiSelectListView.Margin = new Thickness(0, 10, 0, 5);
            GridFor_Risk.Margin = new Thickness(0, 70, 0, 0);

            GFor_Other.VerticalOptions = LayoutOptions.CenterAndExpand;
            FrmFor_TextTypePopup.HeightRequest = 500;
            NotepadFor_TextType.HeightRequest= 500;

            BtnFor_AbandonOptions.HeightRequest = 77;
            BtnFor_ReturnToItLater.HeightRequest = 77;
            BtnFor_CompleteUnfinished.HeightRequest = 77;
            BtnFor_ReturnToAudit.HeightRequest = 77;

            // Minimum heights, so long subtitles on tablets can still expand past 72.
            GFor_SubTitle.MinimumHeightRequest = 72;  // It will auto specify more height for subTitles if contents are more.
            SPnlFor_ImageProcessTitle.MinimumHeightRequest = 72;

            if (PageVm.IsAuditGuidanceBtnOn)                             // Send from Temp.PageParamsModel
            {
                LblFor_SubTitle.Margin = new Thickness(5, 2, 71, 2);
                ImageFor_AuditGuidance.HeightRequest = 71;
                ImageFor_AuditGuidance.WidthRequest = 71;
                ImageFor_ImageProcessAuditGuidance.HeightRequest = 71;
                ImageFor_ImageProcessAuditGuidance.WidthRequest = 71;
            }

            ((GFor_DisplayAuditPhoto.Children[1] as Frame).Content as Grid).HeightRequest = 100;
            GFor_AuditPhoto.HeightRequest = 160;
            GFor_DisplayAuditPhoto.HeightRequest = 100;

            BtnFor_AuditNoteAndPhoto.WidthRequest = 120;
            (((BtnFor_AuditNoteAndPhoto.Content as StackLayout).Children[0]) as Label).FontSize = 34;

            // Large bottom margin of 200 on tablets.
            FrmFor_AuditNoteContainer.Margin = new Thickness(30, 20, 30, 200);  // Left,Top,Right,Bottom
            
            ((GFor_AuditNoteContainer.Children[3] as Grid).Children[0] as Button).HeightRequest = 45;
            ((GFor_AuditNoteContainer.Children[3] as Grid).Children[0] as Button).WidthRequest = 140;
        }

        // Only iOS tablets reach the assignments inside. They set a radius of 23 on the back
        // control, the dialog buttons and the image app-bar buttons, and the last three
        // assignments repeat the values just set.
        if(Device.RuntimePlatform == Device.iOS)     // Device platform: iOS  //Issue: In ios, CornerRadius property does not work on a Button.
        {
            if (!App.DeviceType) // Tablet
            { 
                ImgFor_Back.CornerRadius=23;
                BtnFor_CustomDialog_Abandon.CornerRadius = 23;
                BtnFor_CustomDialog_Save.CornerRadius = 23;
                BtnFor_Delete.CornerRadius = 23;
                BtnFor_AuditNoteAndPhotoOnImage.CornerRadius = 23;
                BtnFor_Done.CornerRadius = 23;

                BtnFor_Delete.CornerRadius = 23;
                BtnFor_AuditNoteAndPhotoOnImage.CornerRadius = 23;
                BtnFor_Done.CornerRadius = 23;
            }
        } 


        // Runs after both device branches, so it replaces the 300 set on phones: both pads end at
        // 550 on every device.
        padView1.HeightRequest = 550;
        padView2.HeightRequest = 550;


        // Runs once layout is done, storing the current navigation parameters.
        Model.NavParams.SaveNavParams();     // For fast access when trigging the next level
        // Registers this page for "Notification" messages sent with a MessageModel. Each one
        // awaits Messager with that model's title, subtitle and count, and stays registered until
        // unsubscribed with the same page instance.
        MessagingCenter.Subscribe<Model.MessageModel, string>(this, "Notification", async (Model.MessageModel model, string args) =>
        {
            await Messager(model.Title , model.SubTitle, model.Count);
        });
    }
    #endregion
}
