/*
 * The page builds its view model, themes the navigation bar for the running platform, and makes
 * three images open a full-screen photo viewer when tapped. Choosing a merged survey row in the
 * grid recomputes the panel status colours from the merged survey rows. It then pushes a Level-1
 * edit page, either the single-selection page or the list page depending on the row's controls.
 * View-model property changes reselect the grid row, and when IsContinue turns true they push a
 * NewAuditLevel3QuestionPage and reset the flag. Report download marks the linked saved audit,
 * uploads, and shows the returned link in a web view, or falls back to the login page.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using QuaveVan.Common;
using QuaveVan.CustomRenderers;
using QuaveVan.Model;
using QuaveVan.View.Popups;
using QuaveVan.ViewModel;
using Newtonsoft.Json;
namespace QuaveVan.View
{
    public partial class SummaryPage : ContentPage
    {
        public SummaryPage()
        {
            InitializeComponent();
            // PageVm is assigned and used as BindingContext in one statement, so the
            // PropertyChanged subscription below always attaches to the same instance the XAML
            // bindings see.
            BindingContext = PageVm = new SummaryPageViewModel();

            // Android gets the material navigation-bar helper and other platforms get the material
            // theme, with the colour pair given as hex strings.
            if (Device.RuntimePlatform == "Android")
                this.UseMaterialNavigationBarAsCustomNavBar(this,"#e6e3da","#2a2927",null,false);
            else
            {
                this.SetMaterialTheme(this,"#af0307","#e6e3da",false);
            }
            NextButton.IconImageSource = ImageSource.FromFile($"{(Device.RuntimePlatform == "Android" ? "ForwardArrow.png" : "ForwardArrowiOS.png")}");
            // Each image's tap runs DisplayImageAsync on that image, which returns without opening
            // the viewer when the bound photo has no media file.
            Img1.GestureRecognizers.Add(new TapGestureRecognizer()
            { Command = new Command(async () => await DisplayImageAsync(Img1)) });
            Img2.GestureRecognizers.Add(new TapGestureRecognizer()
            { Command = new Command(async () => await DisplayImageAsync(Img2)) });
            Img3.GestureRecognizers.Add(new TapGestureRecognizer()
            { Command = new Command(async () => await DisplayImageAsync(Img3)) });           
            PageVm.PropertyChanged += PropertyChangedHandler; 

            

        }
        /// <summary>
        /// Only two property names matter here: "GridItemPosition" reselects the grid row, and
        /// IsContinue drives navigation to the Level-3 edit page.
        /// </summary>
        private async void PropertyChangedHandler(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "GridItemPosition")
            {

                // Clearing the selection first turns the next assignment into a real change even
                // when the same row is already selected, because assigning the current value again
                // is not a change.
                GridView.SelectedItem = null;
                GridView.SelectedItem = PageVm.SelectedMergedSl;
            }
            if (e.PropertyName == nameof(PageVm.IsContinue))
            {


                // Only a true value navigates. The reset to false below raises PropertyChanged
                // again, and that second pass falls through without doing anything.
                if (PageVm.IsContinue)
                {
                    Page OPage = this;
                    // The new page's view model is built from PageVm.SL1, and just below it
                    // receives the row currently selected on this page.
                    NewAuditLevel3QuestionPageViewModel NewSL2 = new NewAuditLevel3QuestionPageViewModel(PageVm.SL1);
                    NewAuditLevel3QuestionPage sl2 = new NewAuditLevel3QuestionPage(SurveyLevel.Two)
                    {
                        BindingContext = NewSL2,
                        Title = "Edit Level-3 Detail",
                        Margin = new Thickness(0)
                    };
                       



                    // This block of codes helps getting the selected Action from SL1 based on the Level
                    var selectedAction = PageVm.MergedSL2.Where(p => p.OriginNPK == PageVm.SelectedMergedSl.ParentNPK).FirstOrDefault();
                    NewSL2.SelectedMergedSl = PageVm.SelectedMergedSl;
                     
                    if (Device.RuntimePlatform == "Android")
                        this.UseMaterialNavigationBarAsCustomNavBar(sl2, "#e6e3da","#2a2927",null,false);
                    else
                    {
                        // On iOS the dark theme swaps which of the two colours is used for the bar
                        // and which for the text, compared with the light theme.
                        if (App.CurrentTheme == "Dark")
                        {
                            this.SetMaterialTheme(sl2, "#2a2927","#af0307");
                        }
                        else
                        {
                            this.SetMaterialTheme(sl2, "#af0307","#e6e3da");

                        }
                    }
                    // A 10 ms pause comes before the push, and the push itself runs without
                    // animation.
                    await Task.Delay(10);
                    await Navigation.PushAsync(sl2, false);

                    

                    PageVm.IsContinue = false;
                }
            }
        }



        /// <summary>
        /// Recomputes every panel colour from PageVm.SSurvey_LevelMerged and then opens the Level-1
        /// editor for the chosen row. Any exception stops the work and is reported on the page.
        /// </summary>
        private async void GridView_SelectionChanged(object sender, SelectedItemChangedEventArgs e)
        {


            try
            {
                //Deselect
                if (e.SelectedItem == null)
                {
                    // A null selection, such as the clearing done in PropertyChangedHandler, only
                    // closes the sub popup and skips all colour work and navigation.
                    PageVm.CloseSubPopup();
                    return;
                }



                var p = e.SelectedItem as SSurvey_LevelMerged;

                #region Application

                // With no Level-1 row whose answer equals Panel_Applications, the colour falls
                // back to "#2C3539".
                var SSp = PageVm.SSurvey_LevelMerged.Where(p1 => p1.CAnswer == PageVm.LAuditList.Panel_Applications && p1.SurveyLevel == 1).FirstOrDefault();
                PageVm.PanelApplicationColor = SSp == null ? "#2C3539" : SSp.CChoosenColor;
                // Still "#2C3539" (case-insensitive)? Then Level-3 type 7 and Level-2 type 8 rows
                // with answers are checked. The colour becomes "#008000" if any of them answers
                // Panel_Applications with colour "#FF9001" or "#F7DC73", and stays "#2C3539"
                // otherwise.
                if (PageVm.PanelApplicationColor.ToLower() == "#2C3539".ToLower())
                {
                    var ssl3 = PageVm.SSurvey_LevelMerged.Where(p1 =>
                        !string.IsNullOrWhiteSpace(p1.CAnswer) &&
                        p1.SurveyLevel > 1 &&
                        (
                            (p1.NTYPE == 7 && p1.SurveyLevel == 3) ||
                            (p1.NTYPE == 8 && p1.SurveyLevel == 2)
                            )).ToList();
                    PageVm.PanelApplicationColor = ssl3.Any(p1 => p1.CAnswer == PageVm.LAuditList.Panel_Applications && (p1.CChoosenColor == "#FF9001" || p1.CChoosenColor == "#F7DC73")) ? "#008000" : "#2C3539";
                }

                #endregion

                #region Location

                // Each location panel follows one pattern: detail rows come from a level/type
                // pair, and presence comes from Level-1 answers holding a keyword. Example: no
                // Level-1 answer contains "end fitting" gives "#FF0000". A match plus any detail
                // row coloured "#2C3539" gives "#008000". A match with no such row gives
                // "#2C3539".
                var Endp = PageVm.SSurvey_LevelMerged.Where(p1 =>
                (p1.SurveyLevel == 2 && p1.NTYPE == 4) ||
                (p1.SurveyLevel == 3 && p1.NTYPE == 3)).Select(p1 => p1).ToList();
                // Rows with an empty answer are skipped when matching the Level-1 answers.
                var END = PageVm.SSurvey_LevelMerged.Where(p1 => !string.IsNullOrEmpty(p1.CAnswer) && p1.CAnswer.ToLower().Contains("end fitting") && p1.SurveyLevel == 1).Select(p1 => p1).ToList();
                // A detail row with a null CChoosenColor throws on ToLower, which sends control to
                // the catch block and skips every later step.
                var ENDct = Endp.Where(p1 => p1.CChoosenColor.ToLower() == "#2C3539".ToLower()).ToList();
                PageVm.PanelEndColor = END.Any() ? (ENDct.Any() ? "#008000" : "#2C3539") : "#FF0000";

                var Hoursep = PageVm.SSurvey_LevelMerged.Where(p1 =>
                (p1.SurveyLevel == 2 && p1.NTYPE == 5) ||
                (p1.SurveyLevel == 3 && p1.NTYPE == 4)).Select(p1 => p1).ToList();
                // The keyword "hose" is matched against the lowercased answer, so capitalised
                // answers still count.
                var Hourese = PageVm.SSurvey_LevelMerged.Where(p1 => !string.IsNullOrEmpty(p1.CAnswer) && p1.CAnswer.ToLower().Contains("hose") && p1.SurveyLevel == 1).Select(p1 => p1).ToList();
                var Hoursect = Hoursep.Where(p1 => p1.CChoosenColor.ToLower() == "#2C3539".ToLower()).ToList();
                PageVm.PanelHoseColor = Hourese.Any() ? (Hoursect.Any() ? "#008000" : "#2C3539") : "#FF0000";


                var Cylp = PageVm.SSurvey_LevelMerged.Where(p1 =>
                (p1.SurveyLevel == 2 && p1.NTYPE == 6) ||
                (p1.SurveyLevel == 3 && p1.NTYPE == 5)).Select(p1 => p1).ToList();
                var Cyle = PageVm.SSurvey_LevelMerged.Where(p1 => !string.IsNullOrEmpty(p1.CAnswer) && p1.CAnswer.ToLower().Contains("cylinder") && p1.SurveyLevel == 1).Select(p1 => p1).ToList();
                var Cylct = Cylp.Where(p1 => p1.CChoosenColor.ToLower() == "#2C3539".ToLower()).ToList();
                PageVm.PanelCylinderColor = Cyle.Any() ? (Cylct.Any() ? "#008000" : "#2C3539") : "#FF0000";

                // Fittings use only Level-2 type 9 rows, and the Level-1 answer is trimmed before
                // matching the literal.
                var Fitp = PageVm.SSurvey_LevelMerged.Where(p1 =>
                (p1.SurveyLevel == 2 && p1.NTYPE == 9)).Select(p1 => p1).ToList();
                var Fite = PageVm.SSurvey_LevelMerged.Where(p1 =>
                !string.IsNullOrEmpty(p1.CAnswer) && p1.CAnswer.Trim().ToLower().Contains("fitings-swages".Trim().ToLower()) && p1.SurveyLevel == 1).Select(p1 => p1).ToList();
                var Fitect = Fitp.Where(p1 => p1.CChoosenColor.ToLower() == "#2C3539".ToLower()).ToList();
                PageVm.PanelFitingsColor = Fite.Any() ? (Fitect.Any() ? "#008000" : "#2C3539") : "#FF0000";

                #endregion

                #region Actions
                // Rows are keyed by lowercased answer + "-" + NPK and found with Contains.
                // Example: OriginParent "Main Line" with ParentNPK 12 searches for "mainline-12",
                // which a row answering "MainLine" with NPK 12 matches. Spaces are stripped from
                // the search text here but not from the row key.
                var applications = PageVm.SSurvey_LevelMerged.Where(p1 => p1.SurveyLevel == 2 && p1.NTYPE == 1 && (p1.CAnswer.ToLower() + "-" + p1.NPK).Contains(p.OriginParent.ToLower().Trim().Replace(" ", "") + "-" + p.ParentNPK)).FirstOrDefault();
                if (applications != null)
                {
                    // The second hop searches Level-2 type 2 rows using the application row's
                    // Parent and ParentNPK, with spaces stripped from both sides.
                    var actions = PageVm.SSurvey_LevelMerged.Where(p1 => p1.SurveyLevel == 2 && p1.NTYPE == 2 && (p1.CAnswer.ToLower() + "-" + p1.NPK).Trim().Replace(" ", "").Contains(applications.Parent.ToLower().Trim().Replace(" ", "") + "-" + applications.ParentNPK)).FirstOrDefault();



                    // The Level-3 colours are looked up only when an action row matches.
                    if (actions != null)
                    {
                    // Level-3 types 1 to 5 are keyed by the action row's OriginParent and
                    // ParentNPK. A missing row leaves that colour property at whatever value an
                    // earlier selection set.
                    var hose = PageVm.SSurvey_LevelMerged.Where(p1 => p1.SurveyLevel == 3 && p1.NTYPE == 1 && (p1.CAnswer.ToLower() + "-" + p1.NPK).Contains(actions.OriginParent.ToLower().Trim().Replace(" ", "") + "-" + actions.ParentNPK)).FirstOrDefault();
                    if (hose != null)
                    {
                        PageVm.HoseMeasureColor = hose.CChoosenColor;
                    }
                    var end = PageVm.SSurvey_LevelMerged.Where(p1 => p1.SurveyLevel == 3 && p1.NTYPE == 2 && (p1.CAnswer.ToLower() + "-" + p1.NPK).Contains(actions.OriginParent.ToLower().Trim().Replace(" ", "") + "-" + actions.ParentNPK)).FirstOrDefault();
                    if (end != null)
                    {
                        PageVm.EndColor = end.CChoosenColor;
                    }
                    var imea = PageVm.SSurvey_LevelMerged.Where(p1 => p1.SurveyLevel == 3 && p1.NTYPE == 3 && (p1.CAnswer.ToLower() + "-" + p1.NPK).Contains(actions.OriginParent.ToLower().Trim().Replace(" ", "") + "-" + actions.ParentNPK)).FirstOrDefault();
                    if (imea != null)
                    {
                        PageVm.ImpureMeasureColor = imea.CChoosenColor;
                    }

                    var cyl = PageVm.SSurvey_LevelMerged.Where(p1 => p1.SurveyLevel == 3 && p1.NTYPE == 4 && (p1.CAnswer.ToLower() + "-" + p1.NPK).Contains(actions.OriginParent.ToLower().Trim().Replace(" ", "") + "-" + actions.ParentNPK)).FirstOrDefault();
                    if (cyl != null)
                    {
                        PageVm.CylinderColor = cyl.CChoosenColor;
                    }
                    var act = PageVm.SSurvey_LevelMerged.Where(p1 => p1.SurveyLevel == 3 && p1.NTYPE == 5 && (p1.CAnswer.ToLower() + "-" + p1.NPK).Contains(actions.OriginParent.ToLower().Trim().Replace(" ", "") + "-" + actions.ParentNPK)).FirstOrDefault();
                    if (act != null)
                    {
                        PageVm.ActionColor = act.CChoosenColor;

                    }
                    }

                }
                #endregion


                // Only under the "Light" theme are the main buttons shown and the selection stored
                // in SelectedMergedSl. Other themes leave the previous value in place.
                if (App.CurrentTheme == "Light")
                {
                    MainButtons.IsVisible = true;
                    PageVm.SelectedMergedSl = p; 
                }

                var name = p.DisplayName;
                var type = p.DisplayName;
                // The Level-1 controls for the row's DisplayName decide the editor:
                // SingleSelection true opens the single page, otherwise the list page.
                var selectedPage = QuaveVan.Common.Constants.NewAuditlevel1Controls(p.DisplayName);
                QuaveVan.Common.Constants.LastPage detailsPage = selectedPage.SingleSelection ? Common.Constants.LastPage.SL1Single : Common.Constants.LastPage.SL1Multiple;
                switch (detailsPage)
                {
                    case Common.Constants.LastPage.SL1Single:
                        NewAuditSL1SinglePageViewModel NewSp1 = new NewAuditSL1SinglePageViewModel(p);
                        NewAuditSL1SinglePage sp1 = new NewAuditSL1SinglePage(name)
                        {
                            BindingContext = NewSp1,

                        };
                        sp1.SelectedSAction = p;

                        await Navigation.PushAsync(sp1);
                        break;
                    case Common.Constants.LastPage.SL1Multiple:
                        NewAuditSL1ListPageViewModel NewSp2 = new NewAuditSL1ListPageViewModel(p);
                        NewAuditSL1ListPage sp2 = new NewAuditSL1ListPage(name)
                        {
                            BindingContext = NewSp2,
                            Title = "Edit " + p.OriginParent,
                        };
                        // The list page gets a theme-dependent colour pair, while the single page
                        // is pushed without a theme call here.
                        if (App.CurrentTheme == "Dark")
                        {
                            this.SetMaterialTheme(sp2, "#2a2927","#e6e3da");

                        }
                        else
                        {
                            this.SetMaterialTheme(sp2, "#e6e3da","#2a2927");
                        }
                        await Navigation.PushAsync(sp2);
                        break;

                }
            }
            catch (Exception ex)
            {
                // Errors from colour recomputation or navigation are shown with the page title and
                // the exception message.
                await DependencyService.Get<IAudioService>().ShowErrorMessageOnPage(Title, ex.Message);
            }


        }



        /// <summary>
        /// Reads the PhotoInMerged bound to the tapped image. A null context or blank MediaFile
        /// returns silently, while a context of another type throws inside the try and shows the
        /// generic error.
        /// </summary>
        private async Task DisplayImageAsync(Image image)
        {
            try
            {
                await Task.Delay(10);
                var PhotoInMergedString = ((PhotoInMerged)image.BindingContext)?.MediaFile ?? "";
                if (string.IsNullOrWhiteSpace(PhotoInMergedString))
                    return;           
                            
                ImageSource = null;
                FileHelper Fio = new FileHelper();
                // The first five characters of the stored path are dropped before the stream is
                // opened, and a path shorter than five characters throws into the catch block. The
                // stream delegate runs only when the image source is loaded.
                ImageSource = ImageSource.FromStream(() => Fio.GetStream(PhotoInMergedString.Substring(5)));
                OpenPinchAndPanImageGrid();          


            }
            catch (Exception ex) 
            {
                await DependencyService.Get<IAudioService>().ShowErrorMessageOnPage(Title, $"Can't open image on your device");
            }
            
        }
        private void ClosePinchAndPanImageGrid()
        {
            OpenImageContainer.IsVisible = false;
        }
        /// <summary>
        /// Opening the viewer only makes OpenImageContainer visible; the image itself comes from
        /// the ImageSource set just before.
        /// </summary>
        private void OpenPinchAndPanImageGrid()
        {
            OpenImageContainer.IsVisible = true;
        }

        /// <summary>
        /// Report generation needs a connection. Without one the user is alerted and nothing is
        /// changed.
        /// </summary>
        private async void DownloadReport_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (!(App.IsConnected))
                {
                    await DisplayAlert("NO WIFI SIGNAL", "You need internet connection to generate Report", "OK");
                    return;
                }



                // The progress indicator is turned on, and a 100 ms pause comes before the
                // database and upload work starts.
                PageVm.EmailPromptTitle = "Report Generating";
                PageVm.ProgressIndicatorContent = "Please Wait...";
                PageVm.IsProgressIndicatorOn = true;
                await Task.Delay(100);
                using (LocalDB db = new LocalDB())
                {

                    // The current audit is looked up by NavParams.AuditNpk, and its OriginNpk
                    // links it to the saved audit changed below.
                    var CurrentAudit = db.GetSpecificAuditByNpk(NavParams.AuditNpk);

                    // Takes the first audit in status "I" or "N" linked to the current audit's
                    // OriginNpk.
                    var AuditToChange = db.GetAllLSaved_Audits().Where(p => (p.Status == "I" || p.Status == "N") && p.Audit_Npk == CurrentAudit.OriginNpk).FirstOrDefault();
                    if (AuditToChange != null)
                    {
                        // Rules is a pipe-separated list of key:value pairs. It asks for free
                        // mode, no email, and a returned report, with an empty email address.
                        AuditToChange.Rules = $"IsFreeMode:true|IsReportToEmail:false|IsReturnGeneratedReport:true|EmailAddress:";
                        db.UpdateSavedAudit(AuditToChange);
                    }
                    // Success means the upload result starts, case-insensitively, with a quote
                    // followed by "http". The quotes are then stripped to leave the link.
                    string result = await ProcessManager.Upload("Summary");
                    if (result.ToLower().StartsWith("\"http"))
                    {
                        PageVm.IsEmailMePromptOn = false;
                        PageVm.GeneratedReportContent = result.Replace("\"", "");
                        // The web view takes the link through Uri on Android and through Source on
                        // other platforms.
                        if (Device.RuntimePlatform == "Android")
                        {
                            PdfDisplayContainer.Children.Add(new AntWebView { Margin = new Thickness(0), BackgroundColor = Color.White,  HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill, Uri = PageVm.GeneratedReportContent }, 0, 0);


                        }

                        else
                        {
                            PdfDisplayContainer.Children.Add(new AntWebView { Margin=new Thickness(0), BackgroundColor=Color.White,  HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill, Source = PageVm.GeneratedReportContent }, 0, 0);
                        }
                        PageVm.IsGeneratedReportOn = true;
                    }
                    else
                    {
                        PageVm.IsEmailMePromptOn = false;
                        // On failure the prompts are hidden, an alert is shown, and MainPage is
                        // replaced with LoginPage, which discards this page's navigation stack.
                        PageVm.IsProgressIndicatorOn = false; await DisplayAlert("Fail", " Uploads is incomplete  result is : Fail Uploading Audits", "OK");
                        App.Current.MainPage = new LoginPage();
                        return;
                    }
                }

            }
            catch (Exception ex)
           { 
                // Exceptions are not shown to the user. The prompts are hidden and the message is
                // written to a file under a method tag by a FileHelper that is disposed when the
                // catch block ends.
                PageVm.IsEmailMePromptOn = false;
                PageVm.IsProgressIndicatorOn = false;
                using FileHelper fo = new FileHelper();
                fo.WriteText(ex.Message, "SurveyLevelsViewModel/DownloadReport_Tapped");
           }
        }
    }
}
