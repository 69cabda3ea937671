/*
 * Code-behind for a page that lists an audit's pre or post questions and opens the matching input
 * panel for the chosen question. The constructor binds a default view model, then calls
 * GetPreQuestions, which may swap in a loaded view model or leave the page for the survey levels
 * when no questions match. After that it sizes controls for phone or tablet, and reads the view
 * model again for the title bar colour. Completion is tracked by item colour: no "Red" items means
 * the all-completed button shows. NavTo_Summery and NavTo_SectionsPage leave the page by replacing
 * Application.Current.MainPage.
 */
using QuaveVan.Common;
using QuaveVan.ViewModel;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using QuaveVan.Model;
using Xamarin.Forms;

namespace QuaveVan.View
{
    [Xamarin.Forms.Xaml.XamlCompilationAttribute(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class PreAndPostPage : ContentPage
    {
        #region fields

        /// <summary>
        /// Replaced inside GetPreQuestions when questions are found, so any read after that call
        /// sees the loaded view model, not the empty one made in the constructor.
        /// </summary>
        PreAndPostPageViewModel PageVm;
        /// <summary>
        /// Set from the NavParams tier matching LocationLevel; stays 0 when the level is not 1, 2
        /// or 3.
        /// </summary>
        int Location_NPK;
        /// <summary>
        /// Unfinished paths stored by a 64-bit key, kept apart from the finished list below.
        /// </summary>
        readonly Dictionary<long, SKPath> inProgressPaths = new Dictionary<long, SKPath>();
        readonly List<SKPath> completedPaths = new List<SKPath>();
        /// <summary>
        /// Round caps and joins give smooth 10-unit strokes; Src blend mode writes the stroke
        /// colour over the pixels beneath instead of blending with them.
        /// </summary>
        readonly SKPaint paint = new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            Color = SKColors.Blue,
            StrokeWidth = 10,
            StrokeCap = SKStrokeCap.Round,
            StrokeJoin = SKStrokeJoin.Round,
            BlendMode = SKBlendMode.Src
        };
        #endregion

        public PreAndPostPage(bool _isPrePost, int _NpkOfSavedAudit)
        {
            // Must run first, because every named control used below is created by the XAML load.
            InitializeComponent();

            PageVm = new PreAndPostPageViewModel();

            // Temporary binding; GetPreQuestions rebinds to its own view model when questions
            // exist.
            BindingContext = PageVm;

            NavigationPage.SetHasNavigationBar(this, false);

            Plugin.Connectivity.CrossConnectivity.Current.ConnectivityChanged += new Plugin.Connectivity.Abstractions.ConnectivityChangedEventHandler(Current_ConnectivityChanged);

            // Stored before loading questions so the flag is set by the time the list is built.
            IsitPrePost = _isPrePost;

            // Loads and binds the list, and in pre mode may open the first question's input panel
            // before the layout code below runs.
            GetPreQuestions(_isPrePost);

            // Kept for NavTo_Summery, which passes it to Saved_PrePost.
            NpkOfSavedAudit = _NpkOfSavedAudit;
            ImgFor_Notification.Source = ImageSource.FromStream(() => GetType().GetTypeInfo().Assembly.GetManifestResourceStream("QuaveVan.Asset.FilterBtn.png"));

            if (_isPrePost)
            {
                ImgFor_Back.IsVisible = false;
                LblFor_SubTitle.Text = _isPrePost ? "Select post question" : "Select pre question";
            }

            // Runs after GetPreQuestions, so for levels 1 to 3 the tier's trimmed name replaces
            // the audit title set there; other levels keep the audit title.
            switch (NavParams.LocationLevel)
            {
                case 1:
                    Location_NPK = NavParams.Ltier01; LblFor_Title.Text = NavParams.T1_FIELD02.TrimEnd();
                    break;
                case 2:
                    Location_NPK = NavParams.Ltier02; LblFor_Title.Text = NavParams.T2_FIELD02.TrimEnd();
                    break;
                case 3:
                    Location_NPK = NavParams.Ltier03; LblFor_Title.Text = NavParams.T3_FIELD02.TrimEnd();
                    break;
                default:
                    break;
            }

            // Each "Notification" message from a MessageModel sender shows a banner built from the
            // model's Title, SubTitle and Count; the string argument is not used.
            MessagingCenter.Subscribe<MessageModel, string>
            (this, "Notification", async (MessageModel model, string args) =>
            {
                await Messager(model.Title, model.SubTitle, model.Count);
            });


            // The true branch is the non-tablet layout with smaller fixed sizes; the else branch
            // holds the tablet sizes.
            if (App.DeviceType)
            {
                //Setting Device Related Widths
                //Seting up Heights

                double BtnHeight = App.ButtonHeightRequest;
                double BtnWidth = App.ButtonWidthRequest;

                BtnFor_DateNotApplicable.WidthRequest = BtnWidth + 15;


                BtnFor_EditMobileMode.IsVisible = true;

                ImgToZoom.HeightRequest = 310;
                ImgToZoom.WidthRequest = 250;

                EditorFor_Img1Note.HeightRequest = 100;
                Btn1.WidthRequest = 90;

                Btn1_TakeAPicture.WidthRequest = 140;
                Btn1_PickAPicture.WidthRequest = 140;

                // The += changes BtnHeight itself, so the next button grows again: with a
                // ButtonHeightRequest of 40, Save gets 45 and DateNotApplicable gets 50.
                BtnFor_CustomDialog_Save.HeightRequest = BtnHeight += 5;
                BtnFor_CustomDialog_Save.WidthRequest = App.ButtonWidthRequest - 20;
                BtnFor_CustomDialog_Save.Margin = new Thickness(2, 2, 2, 0);

                BtnFor_DateNotApplicable.HeightRequest = BtnHeight += 5;
                BtnFor_DateNotApplicable.WidthRequest = App.ButtonWidthRequest - 5;
                BtnFor_DateNotApplicable.Margin = new Thickness(2, 2, 2, 0);

                BtnFor_Delete.WidthRequest = App.ButtonWidthRequest - 12;
                BtnFor_Done.WidthRequest = App.ButtonWidthRequest - 12;

                SPanelFor_LeftCol.WidthRequest = 115;
                SPanelFor_RightCol.WidthRequest = 115;

                BtnFor_EditMobileMode.WidthRequest = 115;

                BtnFor_DrawDone.WidthRequest = 115;

                EntryFor_NotePad.HeightRequest = 100;

                SPanelFor_TextEntry.Margin = new Thickness(0, 10, 0 , 5);
                SPanelFor_DateTime.Margin = new Thickness(0, 10, 0, 5);
                SPanelFor_NotePad.Margin = new Thickness(0, 10, 0, 5);
                EntryFor_SearchLookup.Margin = new Thickness(0, 0, 0, 3);
                GFor_Container.Margin = new Thickness(0);
                ((GFor_AppBar.Parent) as Frame).CornerRadius = 23;
                GFor_AppBar.HeightRequest = 45;

                ImgFor_Back.WidthRequest = 80;
                ((ImgFor_Back.Content as StackLayout).Children[0] as Label).FontSize = 24;

                ImgFor_Notification.WidthRequest = 80;

                BtnFor_AllComplated.WidthRequest = 80;
                // Read after GetPreQuestions, so this reflects the loaded view model's guidance
                // setting.
                if (PageVm.IsAuditGuidanceBtnOn)
                {
                    SPanelFor_SubTitle.HeightRequest = 46;
                    ImageFor_AuditGuidance.HeightRequest = 47;
                    ImageFor_AuditGuidance.WidthRequest = 47;
                }

                GFor_AuditPhoto.HeightRequest = 80;
                (((GFor_DisplayAuditPhoto.Children[1] as Frame).Content as Grid)).HeightRequest = 50;
                GFor_DisplayAuditPhoto.HeightRequest = 50;
                BtnFor_AuditNoteAndPhoto.WidthRequest = 80;
                ((BtnFor_AuditNoteAndPhoto.Content as StackLayout).Children[0] as Label).FontSize = 24;
                FrmFor_AuditNoteContainer.Margin = new Thickness(2, 2, 2, 5);

                (((GFor_AuditNoteContainer.Children[3] as Grid).Children[0]) as Button).HeightRequest = 35;
                (((GFor_AuditNoteContainer.Children[3] as Grid).Children[0]) as Button).WidthRequest = 120;

            }
            else
            {
                //tablet device settings
                double BtnHeight = App.ButtonWidthRequest;

                // Tablet width comes from the button width plus 15, e.g. 200 gives 215.
                BtnFor_DateNotApplicable.WidthRequest = BtnHeight + 15;
                BtnHeight = 0;


                if (PageVm.IsAuditGuidanceBtnOn)
                {
                    SPanelFor_SubTitle.HeightRequest = 72;
                    ImageFor_AuditGuidance.HeightRequest = 71;
                    ImageFor_AuditGuidance.WidthRequest = 71;
                }

                (((GFor_DisplayAuditPhoto.Children[1] as Frame).Content as Grid)).HeightRequest = 100;
                GFor_AuditPhoto.HeightRequest = 160;
                GFor_DisplayAuditPhoto.HeightRequest = 100;
                FrmFor_AuditNoteContainer.Margin = new Thickness(30, 20, 30, 200);
                BtnFor_AuditNoteAndPhoto.WidthRequest = 120;
                ((BtnFor_AuditNoteAndPhoto.Content as StackLayout).Children[0] as Label).FontSize = 34;

                (((GFor_AuditNoteContainer.Children[3] as Grid).Children[0]) as Button).HeightRequest = 45;
                (((GFor_AuditNoteContainer.Children[3] as Grid).Children[0]) as Button).WidthRequest = 140;


                Btn1.WidthRequest = 152;
                Btn1.HeightRequest = 90;
                Img1.WidthRequest = 152;

                ImgToZoom.WidthRequest = 460;
                ImgToZoom.HeightRequest = 530;

                FrameFor_Notify.WidthRequest = 600;

                Btn1_TakeAPicture.WidthRequest = 224;
                Btn1_PickAPicture.WidthRequest = 224;

                EditorFor_Img1Note.HeightRequest = 180;

                BtnFor_Edit_TabletMode.IsVisible = true;

                SPanelFor_LeftCol.WidthRequest = App.ButtonWidthRequest;
                SPanelFor_RightCol.WidthRequest = App.ButtonWidthRequest;
                BtnFor_DrawDone.WidthRequest = App.ButtonWidthRequest;
                BtnFor_Delete.WidthRequest = App.ButtonWidthRequest;
                BtnFor_Done.WidthRequest = App.ButtonWidthRequest;

                EntryFor_SearchLookup.HeightRequest = 45;
                EntryFor_SearchLookup.Margin = new Thickness(0, 0, 0, 15);

                GFor_Container.Margin = new Thickness(0);
                FrmFor_AppBar.CornerRadius = 28;
                GFor_AppBar.HeightRequest = 56;

                ImgFor_Back.WidthRequest = 100;
                ((ImgFor_Back.Content as StackLayout).Children[0] as Label).FontSize = 34;


                ImgFor_Notification.WidthRequest = 100;

                BtnFor_CustomDialog_Save.WidthRequest = App.ButtonWidthRequest;

                BtnFor_AllComplated.WidthRequest = 100;

            }

            //setting title bar color 
            LinearGradientBrush brush = new LinearGradientBrush
            {
                EndPoint = new Xamarin.Forms.Point(0, 1),
                GradientStops =
                {
					new GradientStop { Color = Color.FromHex(PageVm.AppBarBg), Offset = 0.1f },
                    new GradientStop { Color = Color.FromHex("#EBEBEB"), Offset = 1.0f }

                }
            };
            // The gradient fades from the view model's app bar colour at 10 % down to light grey
            // at the bottom.
            SPanelFor_SubTitle.Background = brush;

            // Only iOS tablets get the rounded corners of 23.
            if (Device.RuntimePlatform == Device.iOS && !App.DeviceType)
            {
                ImgFor_Back.CornerRadius = 23;
                BtnFor_CustomDialog_Save.CornerRadius = 23;
                BtnFor_Delete.CornerRadius = 23;
                BtnFor_Done.CornerRadius = 23;
            }

            //No Keyboard
            EntryFor_FullName.Keyboard = Keyboard.Create(KeyboardFlags.None);
            // KeyboardFlags.None turns off auto-capitalisation, spellcheck and suggestions for
            // these entries.
            EntryFor_Role.Keyboard = Keyboard.Create(KeyboardFlags.None);
            EntryFor_TextEntry.Keyboard = Keyboard.Create(KeyboardFlags.None);
            // Closes any loading indicator still showing from the navigation that opened this
            // page.
            DialogHelper.HideLoading();
        }

        private void GetBgAnimation()
        {
            var isConnected = App.IsConnected;
        }

        /// <summary>
        /// Returns the questions it bound, or an empty list when none match or loading fails.
        /// </summary>
        public IEnumerable<Lweb_audit_setup_question> GetPreQuestions(bool _isPrePost)
        {
            try
            {
                using (var db = new LocalDB())
                {
                    var preQus = new List<Lweb_audit_setup_question>();
                    if (_isPrePost)
                    {
                        // Post mode keeps modes 1 and 2, pre mode keeps modes 0 and 2, so a mode 2
                        // question appears in both; both modes filter to the current audit.
                        preQus = db.GetAllPrePostQuestions()
                            .Where(p => (p.mode == 2 || p.mode == 1) && p.audit_link == NavParams.AuditNpk).ToList();
                    }
                    else
                    {
                        preQus = db.GetAllPrePostQuestions()
                            .Where(p => (p.mode == 2 || p.mode == 0) && p.audit_link == NavParams.AuditNpk).ToList();
                    }

                    // With no questions the page hands off to the survey levels, and the method
                    // falls through to return an empty list.
                    if (preQus.Count() == 0)
                    {
                        NavigateToSurveyLevelsPage();
                    }
                    else
                    {
                        LblFor_Title.Text = NavParams.AuditTitle;

                        PageVm = new PreAndPostPageViewModel(preQus.ToList(), _isPrePost)
                        {
                            AuditNote = NavParams.AuditNotes
                        };

                        // Only the first type 9 (name and details) item is used for the
                        // placeholders.
                        var nameAndDetailList = PageVm.Items.Where(p => p.type == 9).FirstOrDefault();

                        //Name and Details
                        if (nameAndDetailList != null)
                        {
                            // PhotoNames is split on a literal pipe: "Name|Role" fills both
                            // placeholders, while text without a pipe fills only the name. A null
                            // PhotoNames throws and ends up in the catch below.
                            string[] photoList = System.Text.RegularExpressions.Regex.Split(nameAndDetailList.PhotoNames!, @"\|");

                            if (photoList != null && photoList.Count() >= 1)
                            {
                                EntryFor_FullName.Placeholder = photoList[0];
                                if (photoList.Count() > 1)
                                    EntryFor_Role.Placeholder = photoList[1];
                            }
                        }

                        BindingContext = PageVm;

                        // An item coloured "Red" is still unanswered; with none left the
                        // all-completed button is shown.
                        if (PageVm.Items.Where(p => p.color == "Red").Count() <= 0)
                        {
                            ListViewFor_PreAndPost!.ItemsSource = PageVm.Items;
                            BtnFor_AllComplated!.IsVisible = true;
                        }
                        else
                        {
                            BtnFor_AllComplated!.IsVisible = false;
                            ListViewFor_PreAndPost!.ItemsSource = PageVm.Items;

                            // Only pre mode auto-opens the first question; post mode just shows
                            // the list.
                            if (_isPrePost == false)
                            {
                                //Simulate 1st item
                                Lweb_audit_setup_question FirstItem = ListViewFor_PreAndPost.ItemsSource.OfType<Lweb_audit_setup_question>().FirstOrDefault()!;

                                // Set before the switch because the date branch binds its button
                                // to SelectedObj.
                                SelectedObj = FirstItem;
                                this.ListViewFor_PreAndPost.SelectedItem = FirstItem;

                                switch (FirstItem.type)
                                {
                                    // Each case opens the panel for the first item's question
                                    // type; a type not listed opens nothing.
                                    case 9: break; //signature Int 9

                                    case 0: //QuestionType.ShortFreeText "textEdit"
                                        CustomDialog.IsVisible = true;
                                        EntryFor_TextEntry.Unfocus();
                                        // Unfocus before Focus makes the entry gain focus again,
                                        // so the keyboard opens even if it already had focus.
                                        EntryFor_TextEntry.Focus();
                                        break;

                                    case 1://QuestionType.YesNo DateControl
                                        BtnFor_DateNotApplicable.IsVisible = true;
                                        BtnFor_DateNotApplicable.BindingContext = SelectedObj;
                                        break;

                                    case 2:

                                        var tilesLookup = GetPreQuestionLookup(FirstItem.OriginNpk).ToList();

                                        // An empty lookup leaves the dialog closed, since there is
                                        // nothing to choose from.
                                        if (tilesLookup.Count <= 0)
                                            break;

                                        listViewFor_Lookup.ItemsSource = tilesLookup;

                                        //Activate Search box
                                        EntryFor_SearchLookup.IsVisible = true;
                                        listViewFor_Lookup.IsVisible = true;
                                        SPanelFor_Lookup.IsVisible = true;
                                        CustomDialog.IsVisible = true;


                                        break;

                                    case 3://QuestionType.LongFreeText

                                        //Automatically Focus and Keyboard starts opens when text wrods start typing
                                        EntryFor_NotePad.Unfocus();
                                        EntryFor_NotePad.Focus();

                                        CustomDialog.IsVisible = true;

                                        break;

                                    case 4://QuestionType.OnlyTime Count Or DateShort

                                        CustomDialog.IsVisible = true;
                                        SPanelFor_TimePicker.IsVisible = true;

                                        break;



                                    case 6://Photo Capture
                                        CustomDialog.IsVisible = true;
                                        break;

                                    case 8:

                                        // The risk matrix needs both axes, so it stays off unless
                                        // both severity and likelihood lists have entries.
                                        if (PageVm.SeverityList.Count() > 0 && PageVm.LikelihoodList.Count() > 0)
                                        {
                                            PageVm.IsRiskMatrixOn = true;
                                        }
                                        break;
                                }
                            }
                           
                        }

                        return preQus;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged to file with the page and method tag, and the caller gets an
                // empty list.
                using var lib = new FileHelper();
                lib.WriteText(ex.Message, "PreandPostPage/GetPreQuestions");
            }

            return new List<Lweb_audit_setup_question>();
        }

        private void NavTo_Summery()
        {
            // Saves answers before navigating, so the summary sees the stored state.
            Saved_PrePost(NpkOfSavedAudit);
            
            DialogHelper.ShowLoading("Loading...");

            // Setting MainPage replaces the root page, so there is no back navigation to this
            // page; the summary gets only the survey levels whose colour equals App.Color001.
            Application.Current.MainPage = new SummaryPage(GetExpanded_SurveyLevels().Where(p => p.CColor == App.Color001).ToList()); 
        }

        #region customStagControls

        /// <summary>
        /// Get pre and post questions. (Without Answers)
        /// </summary>
        public IEnumerable<Lweb_audit_setup_question> GetPostQuestions()
        {
            // Unlike GetPreQuestions, this keeps every mode 1 or 2 question without filtering by
            // audit and binds the list directly.
            var postQus = new LocalDB().GetAllPrePostQuestions()
                .Where(p => p.mode == 2 || p.mode == 1).ToList();

            if (postQus != null)
            {
                ListViewFor_PreAndPost!.ItemsSource = postQus;

                return postQus;
            }

            return new List<Lweb_audit_setup_question>();
        }

        /// <summary>
        /// Only ever shows the button; it does not hide it when red items remain. The subtitle is
        /// cleared in both cases.
        /// </summary>
        private void CheckAllCompleted()
        {
            if (PageVm.Items.Where(p => p.color == "Red").Count() <= 0)
            {
                BtnFor_AllComplated!.IsVisible = true;
            }

            this.LblFor_SubTitle!.Text = "";
        }

        private async void NavTo_SectionsPage()
        {
            DialogHelper.ShowLoading("Loading...");
            // The short delay lets the loading indicator appear before the new page is built on
            // the UI thread.
            await Task.Delay(100);

            Application.Current.MainPage = new SurveyLevel1(false);
        }
        #endregion
    }
}
