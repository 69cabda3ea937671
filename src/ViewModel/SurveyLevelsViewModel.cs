/*
 * Builds the screen state for one audit's survey questions from the local database, and can resume
 * an incomplete saved audit. The constructor loads every survey level into DefListOfQuestions and
 * picks header colours and note or photo options from the current audit. When a matching
 * incomplete saved audit exists and the page was not opened from the summary, it replays the saved
 * answers and actions into the survey tables, then deletes those saved rows. UpdateForSL2 and
 * UpdateForSL3 recolour parent rows from their children's answer state. The remaining handlers
 * save the audit photo and note, or upload the audit to get a report link, reading keys from the
 * static NavParams.
 */
using QuaveVan.Common;
using QuaveVan.Model;
using QuaveVan.View;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Settings.Abstractions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace QuaveVan.ViewModel
{
    /// <summary>
    /// Every bound property raises PropertyChanged through OnPropertyChanged. Most setters first
    /// compare with the stored value and stay silent when it is unchanged. The popup and visibility
    /// flags (IsAuditNoteAndPhotoBtnOn, IsAuditPopupOn, IsAuditPhotoOn, IsDisplayAuditPhotoOn,
    /// IsZoomedAuditPhotoPopupOn, IsAuditNoteOn, IsRiskMatrixOn, IsScoresOn, IsPhotoNoteVisible)
    /// notify on every assignment, even when the value is the same.
    /// </summary>
    public class SurveyLevelsViewModel : INotifyPropertyChanged
    {
        #region BindingProperties

        /// <summary>
        /// Backing store for the list the page binds to. The constructor assigns it up to twice,
        /// and the final assignment holds only the level-1 rows.
        /// </summary>
        private ObservableCollection<SSurvey_LevelMerged> _surveyLevelsList;
        /// <summary>
        /// Flat list of every survey level for the current audit, with levels 1, 2 and 3 mixed
        /// together. A child points to its parent by setting NLINK equal to the parent's OriginNPK.
        /// The restore, UpdateForSL2 and UpdateForSL3 change its items in place. It is a plain
        /// List, so the view sees those changes only through the shared item objects or when
        /// SurveyLevelsList is rebuilt from it.
        /// </summary>
        private List<SSurvey_LevelMerged> DefListOfQuestions;

        /// <summary>
        /// Holds only the severity rows whose nAuditNpk matches NavParams.AuditNpk; the constructor
        /// fills it.
        /// </summary>
        private ObservableCollection<LAudits_Risk_Severity> _SeverityList;

        /// <summary>
        /// Holds only the likelihood rows whose nAuditNpk matches NavParams.AuditNpk; the
        /// constructor fills it.
        /// </summary>
        private ObservableCollection<LAudits_Risk_Likelihood> _LikelihoodList;

     
         private ObservableCollection<LScore>       _ScoreList;
        
        /// <summary>
        /// The current user from the local database, loaded in the constructor. PickAPicture builds
        /// photo names from luser.Name. TakeAPicture reloads it first.
        /// </summary>
        protected LUser luser;

        /// <summary>
        /// The setter is private and raises no PropertyChanged, so a binding will not see a change
        /// to this value.
        /// </summary>
        public bool IsBusy { get; private set; }

        /// <summary>
        /// The inequality test compares references. Assigning a new collection notifies the view.
        /// Adding to or changing items in the existing collection does not pass through this
        /// setter.
        /// </summary>
        public ObservableCollection<SSurvey_LevelMerged> SurveyLevelsList
        {
            get { return _surveyLevelsList; }
            set
            {
                if (_surveyLevelsList != value)
                {
                    _surveyLevelsList = value;
                    OnPropertyChanged("SurveyLevelsList");
                }
            }
        }
        public ObservableCollection<LAudits_Risk_Severity> SeverityList
        {
            get { return _SeverityList; }
            set
            {
                if (_SeverityList != value)
                {
                    _SeverityList = value;
                    OnPropertyChanged("SeverityList");
                }
            }
        }
        public ObservableCollection<LAudits_Risk_Likelihood> LikelihoodList
        {
            get { return _LikelihoodList; }
            set
            {
                if (_LikelihoodList != value)
                {
                    _LikelihoodList = value;
                    OnPropertyChanged("LikelihoodList");
                }
            }
        }





        public ObservableCollection<LScore> ScoreList
        {
            get { return _ScoreList; }
            set
            {
                if (_ScoreList != value)
                {
                    _ScoreList = value;
                    OnPropertyChanged("ScoreList");
                }
            }
        }
        /// <summary>
        /// Like the other underscore members below, this backing store is a private auto-property
        /// rather than a field. The compare-and-notify setter works the same either way.
        /// </summary>
        private string _AppBarBg { get; set; }
        /// <summary>
        /// The constructor uses the app settings' SecondaryColour when AppTitle is non-blank, and a
        /// fixed hex colour otherwise. Both choices are overridden when App.WebServiceUrl contains
        /// the marker text tested there.
        /// </summary>
        public string AppBarBg
        {
            get => _AppBarBg;
            set
            {
                if (_AppBarBg != value)
                {
                    _AppBarBg = value;
                    OnPropertyChanged("AppBarBg");     
                }
            }
        }
        

        /// <summary>
        /// The constructor sets this to false, then to true only when the current audit has notes
        /// or photo turned on.
        /// </summary>
        private bool _IsAuditNoteAndPhotoBtnOn { get; set; }
        /// <summary>
        /// represent the audit note and photo button to show 
        /// </summary>
        public bool IsAuditNoteAndPhotoBtnOn
        {
            get => _IsAuditNoteAndPhotoBtnOn;
            set
            {
                _IsAuditNoteAndPhotoBtnOn = value;
                OnPropertyChanged("IsAuditNoteAndPhotoBtnOn");
            }
        }
        /// <summary>
        /// represent flag who to display audit note and photo popup
        /// </summary>
        public bool IsAuditPopupOn
        {
            get => _IsAuditPopupOn;
            set
            {
                _IsAuditPopupOn = value;
                OnPropertyChanged("IsAuditPopupOn");
            }
        }

        public Command<string> OpenAuditPhoto { get; set; }

        private bool _IsAuditPopupOn { get; set; }

        /// <summary>
        /// The constructor creates this as a Command&lt;string&gt;, like the other ICommand members
        /// here, and the handler ignores the parameter.
        /// </summary>
        public ICommand CloseAuditPhoto { get; private set; }
        public Command<string> ReTakeAuditPhoto { get; set; }

        /// <summary>
        /// Bound to DeleteAuditPhoto_Tapped, which asks for confirmation before clearing the photo
        /// from the audit records and deleting the file.
        /// </summary>
        public ICommand DeleteAuditPhoto { get; private set; }

        /// <summary>
        /// Holds the file path of the audit photo; an empty string means no photo.
        /// OpenZoomedAuditPhoto_Tapped, DeletePicture and DeleteAuditPhoto_Tapped each test it with
        /// IsNullOrWhiteSpace before acting.
        /// </summary>
        private string _AuditPhotoSource { get; set; }
        /// <summary>
        /// represent the audit Photo Source
        /// </summary>
        public string AuditPhotoSource
        {
            get => _AuditPhotoSource;
            set
            {
                if (_AuditPhotoSource != value)
                {
                    _AuditPhotoSource = value;
                    OnPropertyChanged("AuditPhotoSource");
                }
            }
        }
        /// <summary>
        /// represent the audit photo to show 
        /// </summary>
        public bool IsAuditPhotoOn
        {
            // Mirrors the current audit's isAuditPhotoOn flag, copied in the constructor.
            get => _IsAuditPhotoOn;
            set
            {
                _IsAuditPhotoOn = value;
                OnPropertyChanged("IsAuditPhotoOn");
            }
        }

        private bool _IsDisplayAuditPhotoOn { get; set; }
        /// <summary>
        /// represent the audit display photo to show 
        /// </summary>
        public bool IsDisplayAuditPhotoOn
        {
            // True when a photo path exists. The constructor sets it from the audit's
            // AuditPhotoPath. Taking or picking a photo turns it on, and a confirmed delete turns
            // it off.
            get => _IsDisplayAuditPhotoOn;
            set
            {
                _IsDisplayAuditPhotoOn = value;
                OnPropertyChanged("IsDisplayAuditPhotoOn");
            }
        }

        private bool _IsZoomedAuditPhotoPopupOn { get; set; }
        /// <summary>
        ///  represent flag who to display audit zoomed photo popup
        /// </summary>
        public bool IsZoomedAuditPhotoPopupOn
        {
            // OpenZoomedAuditPhoto_Tapped turns this on only when AuditPhotoSource is non-blank;
            // CloseZoomedAuditPhoto_Tapped turns it off.
            get => _IsZoomedAuditPhotoPopupOn;
            set
            {
                _IsZoomedAuditPhotoPopupOn = value;
                OnPropertyChanged("IsZoomedAuditPhotoPopupOn");
            }
        }
        /// <summary>
        /// oeprn when the audit zoomed photo is click   
        /// </summary>
        public Command<string> OpenZoomedAuditPhoto { get; set; }

        /// <summary>
        /// close when the audit zoomed photo is click   
        /// </summary>
        public ICommand CloseZoomedAuditPhoto { get; private set; }


        /// <summary>
        /// Unlike its neighbours, this backing store is a plain field.
        /// </summary>
        private bool _IsAuditPhotoOn;

        public Command<string> OpenAuditNote { get; set; }

        public ICommand CloseAuditNote { get; private set; }

        public Command<string> TakeAuditPhoto { get; set; }

        /// <summary>
        /// Runs SelectAuditPhoto_Tapped, which starts PickAPicture from the device gallery.
        /// </summary>
        public ICommand SelectAuditPhoto { get; private set; }

        private bool _IsAuditNoteOn { get; set; }
        /// <summary>
        /// represent the audit note to show 
        /// </summary>
        public bool IsAuditNoteOn
        {
            // Mirrors the current audit's isAuditNotesOn flag, copied in the constructor.
            get => _IsAuditNoteOn;
            set
            {
                _IsAuditNoteOn = value;
                OnPropertyChanged("IsAuditNoteOn");
            }
        }

        /// <summary>
        /// Set in the constructor from the audit's note and photo flags. With both flags on, the
        /// combined title wins.
        /// </summary>
        private string _TitleForAuditNote { get; set; }
        /// <summary>
        /// represent the title of audit Note
        /// </summary>
        public string TitleForAuditNote
        {
            get
            {
                return _TitleForAuditNote;
            }
            set
            {
                if (_TitleForAuditNote != value)
                {
                    _TitleForAuditNote = value;
                    OnPropertyChanged("TitleForAuditNote");
                }
            }
        }

        /// <summary>
        /// The note text. The constructor restores it from NavParams.AuditNotes or from an
        /// incomplete saved audit. CloseAuditNote_Tapped writes it back to NavParams and the saved
        /// audit. PickAPicture also copies it into the saved audit.
        /// </summary>
        private string _AuditNote { get; set; }
        /// <summary>
        /// represent the audit Note
        /// </summary>
        public string AuditNote
        {
            get
            {
                return _AuditNote;
            }
            set
            {
                if (_AuditNote != value)
                {
                    _AuditNote = value;
                    OnPropertyChanged("AuditNote");
                }
            }
        }

        private string _BorColorForAuditNote { get; set; }
        /// <summary>
        /// represent the border color for audit note
        /// </summary>
        public string BorColorForAuditNote
        {
            get
            {
                return _BorColorForAuditNote;
            }
            set
            {
                if (_BorColorForAuditNote != value)
                {
                    _BorColorForAuditNote = value;
                    OnPropertyChanged("BorColorForAuditNote");
                }
            }
        }

        private string _ButtonContentForAuditNote { get; set; }
        /// <summary>
        /// represent the button content for audit note
        /// </summary>
        public string ButtonContentForAuditNote
        {
            get
            {
                return _ButtonContentForAuditNote;
            }
            set
            {
                if (_ButtonContentForAuditNote != value)
                {
                    _ButtonContentForAuditNote = value;
                    OnPropertyChanged("ButtonContentForAuditNote");
                }
            }
        }

        /// <summary>
        /// The constructor sizes the note popup by App.DeviceType; see the sizing steps there.
        /// </summary>
        private double _HeightForAuditNotepad { get; set; }
        /// <summary>
        /// represent to height for the audit note image
        /// </summary>
        public double HeightForAuditNotepad
        {
            get
            {
                return _HeightForAuditNotepad;
            }
            set
            {
                if (_HeightForAuditNotepad != value)
                {
                    _HeightForAuditNotepad = value;
                    OnPropertyChanged("HeightForAuditNotepad");
                }
            }
        }

        private double _HeightForAuditNote { get; set; }
        /// <summary>
        /// represent to height for the audit note to show 
        /// </summary>
        public double HeightForAuditNote
        {
            get
            {
                return _HeightForAuditNote;
            }
            set
            {
                if (_HeightForAuditNote != value)
                {
                    _HeightForAuditNote = value;
                    OnPropertyChanged("HeightForAuditNote");
                }
            }
        }

        private double _WidthForAuditNotepad { get; set; }
        /// <summary>
        /// represent to width for the audit note image
        /// </summary>
        public double WidthForAuditNotepad
        {
            get
            {
                return _WidthForAuditNotepad;
            } 
            set
            {
                if (_WidthForAuditNotepad != value)
                {
                    _WidthForAuditNotepad = value;
                    OnPropertyChanged("WidthForAuditNotepad");
                }
            }
        }

        /// <summary>
        /// Command slot for opening the risk matrix; it is paired with CloseRiskMatrix and the
        /// IsRiskMatrixOn flag below.
        /// </summary>
        public Command<string> OpenRiskMatrix { get; set; }
        public ICommand CloseRiskMatrix { get; private set; }

        private bool _IsRiskMatrixOn { get; set; }
        /// <summary>
        /// represent the risk matrix to show 
        /// </summary>
        public bool IsRiskMatrixOn
        {
            get => _IsRiskMatrixOn;
            set
            {
                _IsRiskMatrixOn = value;
                OnPropertyChanged("IsRiskMatrixOn");
            }
        }

        /// <summary>
        /// The constructor resets this to false before it reads any audit data.
        /// </summary>
        private bool _IsSectionScoresBtnOn { get; set; }
        /// <summary>
        /// represent the SectionScores button to show 
        /// </summary>
        public bool IsSectionScoresBtnOn
        {
            get => _IsSectionScoresBtnOn;
            set
            {
                if (_IsSectionScoresBtnOn != value)
                {
                    _IsSectionScoresBtnOn = value;
                    OnPropertyChanged("IsSectionScoresBtnOn");
                }
            }
        }

        /// <summary>
        /// Like IsSectionScoresBtnOn, the constructor clears this at the start.
        /// </summary>
        private bool _IsScoresOn { get; set; }
        /// <summary>
        /// represent the SectionScores to show 
        /// </summary>
        public bool IsScoresOn
        {
            get => _IsScoresOn;
            set
            {
                _IsScoresOn = value;
                OnPropertyChanged("IsScoresOn");
            }
        }


        /// <summary>
        /// The constructor turns this on only when the current audit's nRunningScore is above zero.
        /// </summary>
        private bool _IsDisplayScoresOn { get; set; }
        /// <summary>
        /// represent the display scores to show 
        /// </summary>
        public bool IsDisplayScoresOn
        {
            get => _IsDisplayScoresOn;
            set
            {
                if (_IsDisplayScoresOn != value)
                {
                    _IsDisplayScoresOn = value;
                    OnPropertyChanged("IsDisplayScoresOn");
                }
            }
        }

        private string _TotalScores { get; set; }
        /// <summary>
        /// represent the total for running scores display
        /// </summary>
        public string TotalScores
        {
            get
            {
                return _TotalScores;
            }
            set
            {
                if (_TotalScores != value)
                {
                    _TotalScores = value;
                    OnPropertyChanged("TotalScores");
                }
            }
        }
        public Command OpenAuditGuidance { get; set; }
        public ICommand CloseAuditGuidance { get; private set; }

        /// <summary>
        /// The constructor turns this on only when the audit's AuditGuidanceHTML is non-blank, so
        /// an audit without guidance shows no button.
        /// </summary>
        private bool _IsAuditGuidanceBtnOn { get; set; }
        /// <summary>
        /// represent the display audit Guidance button to show 
        /// </summary>
        public bool IsAuditGuidanceBtnOn
        {
            get => _IsAuditGuidanceBtnOn;
            set
            {
                if (_IsAuditGuidanceBtnOn != value)
                {
                    _IsAuditGuidanceBtnOn = value;
                    OnPropertyChanged("IsAuditGuidanceBtnOn");
                }
            }
        }

        /// <summary>
        /// OpenAuditGuidance_Tapped and CloseAuditGuidance_Tapped toggle this flag.
        /// </summary>
        private bool _IsAuditGuidanceOn { get; set; }
        /// <summary>
        /// represent the display audit Guidance button to show 
        /// </summary>
        public bool IsAuditGuidanceOn
        {
            get => _IsAuditGuidanceOn;
            set
            {
                if (_IsAuditGuidanceOn != value)
                {
                    _IsAuditGuidanceOn = value;
                    OnPropertyChanged("IsAuditGuidanceOn");
                }
            }
        }

        private string _AuditGuidanceTitle { get; set; }
        /// <summary>
        /// represent th title for the audit guidance content
        /// </summary>
        public string AuditGuidanceTitle
        {
            get
            {
                return _AuditGuidanceTitle;
            }
            set
            {
                if (_AuditGuidanceTitle != value)
                {
                    _AuditGuidanceTitle = value;
                    OnPropertyChanged("AuditGuidanceTitle");
                }
            }
        }

        /// <summary>
        /// Holds the audit's AuditGuidanceHTML, or an empty string when that is blank.
        /// </summary>
        private string _AuditGuidanceContent { get; set; }
        /// <summary>
        /// represent the audit guidance content
        /// </summary>
        public string AuditGuidanceContent
        {
            get
            {
                return _AuditGuidanceContent;
            }
            set
            {
                if (_AuditGuidanceContent != value)
                {
                    _AuditGuidanceContent = value;
                    OnPropertyChanged("AuditGuidanceContent");
                }
            }
        }

        /// <summary>
        /// represent th openning for the generated report
        /// </summary>
        public Command OpenGeneratedReport { get; set; }
        /// <summary>
        /// Runs CloseGeneratedReport_Tapped, which resets the report prompts and replaces the main
        /// page with AuditPage.
        /// </summary>
        public ICommand CloseGeneratedReport { get; private set; }


        /// <summary>
        /// DownloadReport_Tapped turns this on once the upload returns a link.
        /// </summary>
        private bool _IsGeneratedReportOn { get; set; }
        /// <summary>
        /// represent the genreted report to show 
        /// </summary>
        public bool IsGeneratedReportOn
        {
            get => _IsGeneratedReportOn;
            set
            {
                if (_IsGeneratedReportOn != value)
                {
                    _IsGeneratedReportOn = value;
                    OnPropertyChanged("IsGeneratedReportOn");
                }
            }
        }

        /// <summary>
        /// DownloadReport_Tapped turns this off on success, on failure and on exception.
        /// CloseGeneratedReport_Tapped and CloseFreeModePrompt_Tapped turn it off too.
        /// </summary>
        private bool _IsEmailMePromptOn { get; set; }
        /// <summary>
        /// represent the email me prompt to show 
        /// </summary>
        public bool IsEmailMePromptOn
        {
            get => _IsEmailMePromptOn;
            set
            {
                if (_IsEmailMePromptOn != value)
                {
                    _IsEmailMePromptOn = value;
                
                    OnPropertyChanged("IsEmailMePromptOn");
                }
            }
        }


        /// <summary>
        /// Only hides the email prompt; it changes nothing else.
        /// </summary>
        public ICommand CloseFreeModePrompt { get; private set; }


        /// <summary>
        /// EmailMeReport_Tapped sets this to true together with the email title.
        /// </summary>
        private bool _IsEmailMeChecked { get; set; }
        /// <summary>
        /// represent the email me click event
        /// </summary>
        public bool IsEmailMeChecked
        {
            get => _IsEmailMeChecked;
            set
            {
                if (_IsEmailMeChecked != value)
                {
                    _IsEmailMeChecked = value;
                    OnPropertyChanged("IsEmailMeChecked");
                }
            }
        }

        public Command EmailMeReport { get; set; }
        public Command DownloadReport { get; set; }

        /// <summary>
        /// Title sequence: the constructor sets "How do you want the Report? ".
        /// EmailMeReport_Tapped changes it to the email-address title. DownloadReport_Tapped shows
        /// "Report Generating", and CloseGeneratedReport_Tapped restores the first title.
        /// </summary>
        private string _EmailPromptTitle { get; set; }
        /// <summary>
        /// represent the email prompt title
        /// </summary>
        public string EmailPromptTitle
        {
            get => _EmailPromptTitle;
            set
            {
                if (_EmailPromptTitle != value)
                {
                    _EmailPromptTitle = value;
                    OnPropertyChanged("EmailPromptTitle");
                }
            }
        }
        /// <summary>
        /// The constructor fixes the prompt at a height of 280 and a width of 420, whatever the
        /// device type.
        /// </summary>
        private double _HeightForEmailMePrompt { get; set; }
        /// <summary>
        ///  represent the height for the email prompt
        ///  
        /// </summary>
        public double HeightForEmailMePrompt
        {
            get => _HeightForEmailMePrompt;
            set
            {
                if (_HeightForEmailMePrompt != value)
                {
                    _HeightForEmailMePrompt = value;
                    OnPropertyChanged("HeightForEmailMePrompt");
                }
            }
        }
        /// <summary>
        /// represent the width for the email prompt
        /// </summary>
        private double _WidthForEmailMePrompt { get; set; }
        public double WidthForEmailMePrompt
        {
            get => _WidthForEmailMePrompt;
            set
            {
                if (_WidthForEmailMePrompt != value)
                {
                    _WidthForEmailMePrompt = value;
                    OnPropertyChanged("WidthForEmailMePrompt");
                }
            }
        }

        private string _GeneratedReportTitle { get; set; }
        /// <summary>
        /// represent the title for generated report
        /// </summary>
        public string GeneratedReportTitle
        {
            get
            {
                return _GeneratedReportTitle;
            }
            set
            {
                if (_GeneratedReportTitle != value)
                {
                    _GeneratedReportTitle = value;
                    OnPropertyChanged("GeneratedReportTitle");
                }
            }
        }

        /// <summary>
        /// After a successful upload this holds the returned report link, with every double quote
        /// removed.
        /// </summary>
        private string _GeneratedReportContent { get; set; }
        /// <summary>
        /// represent the Content to generated report
        /// </summary>
        public string GeneratedReportContent
        {
            get
            {
                return _GeneratedReportContent;
            }
            set
            {
                if (_GeneratedReportContent != value)
                {
                    _GeneratedReportContent = value;
                    OnPropertyChanged("GeneratedReportContent");
                }
            }
        }

        /// <summary>
        /// The constructor sets this to false.
        /// </summary>
        private bool _IsEmailMeContinueBtnOn { get; set; }
        /// <summary>
        /// represent the email me continue button to show 
        /// </summary>
        public bool IsEmailMeContinueBtnOn
        {
            get => _IsEmailMeContinueBtnOn;
            set
            {
                if (_IsEmailMeContinueBtnOn != value)
                {
                    _IsEmailMeContinueBtnOn = value;
                    OnPropertyChanged("IsEmailMeContinueBtnOn");
                }
            }
        }

        /// <summary>
        /// DownloadReport_Tapped turns this on before its short delay and upload, and turns it off
        /// on failure or exception.
        /// </summary>
        private bool _IsProgressIndicatorOn { get; set; }
        /// <summary>
        /// represent the progress indicator when uploading 
        /// </summary>
        public bool IsProgressIndicatorOn
        {
            get => _IsProgressIndicatorOn;
            set
            {
                if (_IsProgressIndicatorOn != value)
                {
                    _IsProgressIndicatorOn = value;
                    OnPropertyChanged("IsProgressIndicatorOn");
                }
            }
        }

        private string _ProgressIndicatorContent { get; set; }
        /// <summary>
        /// represent the progress indicator Content  
        /// </summary>
        public string ProgressIndicatorContent
        {
            get => _ProgressIndicatorContent;
            set
            {
                if (_ProgressIndicatorContent != value)
                {
                    _ProgressIndicatorContent = value;
                    OnPropertyChanged("ProgressIndicatorContent");
                }
            }
        }

        private bool _IsPhotoNoteVisible { get; set; }
        /// <summary>
        /// represent the photo note to show
        /// </summary>
        public bool IsPhotoNoteVisible
        {
            get => _IsPhotoNoteVisible;
            set
            {
                _IsPhotoNoteVisible = value;
                OnPropertyChanged("IsPhotoNoteVisible");
            }
        }
        #endregion

        /// <summary>
        /// Leaves every command, collection and text at its default, so bindings to the commands
        /// have nothing to run.
        /// </summary>
        public SurveyLevelsViewModel()
        { }

        /// <summary>
        /// The constructor runs inside one try. Any exception is logged by message only, and
        /// construction ends there, so members that come later (the commands, lists and report
        /// defaults) stay unset. _AuditNpk is used only to find the incomplete saved audit. A true
        /// _FromSummary skips the restore of saved answers.
        /// </summary>
        public SurveyLevelsViewModel(int? _AuditNpk, int? nToken, bool Expand,bool _FromSummary)
        {
            try
            {
           
                //Clean The score value 
                IsDisplayScoresOn = false;
                IsScoresOn = false;
                IsSectionScoresBtnOn = false;      
            

                // A single LocalDB context serves every read and write in the constructor and is
                // disposed when the block ends.
                using (LocalDB ctx = new LocalDB())
                {
                  
                    luser = ctx.GetUser();
                    var appsettings = ctx.GetAppSettings();
                    // The test is on AppTitle, yet the value used is SecondaryColour, so a
                    // settings row with a title but no secondary colour gives a null AppBarBg.
                    if (appsettings != null && !string.IsNullOrWhiteSpace(appsettings.AppTitle))
                    {
                        AppBarBg = appsettings.SecondaryColour;
                    }
                    else
                    {
                        AppBarBg = "#FB8506";
                    }
                    // This check comes after both branches above, so the marker URL overrides the
                    // settings colour and the default alike.
                    if (!string.IsNullOrWhiteSpace(App.WebServiceUrl) && App.WebServiceUrl.Contains("//elnebex"))
                    {
                        AppBarBg = "#673BB8";
                    }
                    // IncrementChecker is a counter in NavParams that goes up by one on each
                    // construction. The existing-actions pass further down runs only when the
                    // result is zero or less. For example, -1 before this step becomes 0 and the
                    // pass runs, while 0 becomes 1 and the pass is skipped.
                    NavParams.IncrementChecker = NavParams.IncrementChecker + 1;
                    // The current audit's fields are read directly from here on, so an audit with
                    // key NavParams.AuditNpk is expected to exist.
                    var CurrectAudit = ctx.GetSpecificAuditByNpk(NavParams.AuditNpk);
                    if (CurrectAudit.nRunningScore > 0)
                    {
                        IsDisplayScoresOn = true;
                    }
                    // Picks the tier key for the current location level. For example,
                    // LocationLevel 2 takes NavParams.Ltier02. Any level other than 1, 2 or 3
                    // leaves TierNpk at 0, so only saved audits stored with tier key 0 can match.
                    int TierNpk = 0;
                    switch (NavParams.LocationLevel)
                    {
                        case 1:
                            TierNpk = NavParams.Ltier01;
                            break;
                        case 2:
                            TierNpk = NavParams.Ltier02;
                            break;
                        case 3:
                            TierNpk = NavParams.Ltier03;
                            break;
                    }
                    // ToList gives a List that the restore and UpdateForSL2/UpdateForSL3 can
                    // index, remove from and insert into.
                    DefListOfQuestions = ctx.GetAllSurvey_LevelsByAuditNpk(NavParams.AuditNpk).ToList();
                    #region AuditNote
                    // Defaults for the note and photo popup come first; the block below replaces
                    // them when the audit has either feature on.
                    IsAuditNoteAndPhotoBtnOn = false;
                    OpenAuditNote = new Command<string>(OpenAuditNote_Tapped);
                    CloseAuditNote = new Command<string>(CloseAuditNote_Tapped);
                    // The restore below sets the note again from the saved audit.
                    AuditNote = !string.IsNullOrWhiteSpace(NavParams.AuditNotes) ? NavParams.AuditNotes : "";
                    // A false App.DeviceType selects the larger sizes (320, 195, 570) and a true
                    // one the smaller (180, 122, 340). The heights change again below when the
                    // audit has both notes and photo on.
                    HeightForAuditNotepad = !App.DeviceType ? 320 : 180;
                    HeightForAuditNote = !App.DeviceType ? 195 : 122;
                    WidthForAuditNotepad = !App.DeviceType ? 570 : 340;
                    // The photo starts out cleared so that an audit with both features off shows
                    // no stale path.
                    AuditPhotoSource = "";
                    IsDisplayAuditPhotoOn = false;
                    TakeAuditPhoto = new Command<string>(TakeAuditPhoto_Tapped);
                    SelectAuditPhoto = new Command<string>(SelectAuditPhoto_Tapped);
                    ReTakeAuditPhoto = new Command<string>(ReTakeAuditPhoto_Tapped);
                    DeleteAuditPhoto = new Command<string>(DeleteAuditPhoto_Tapped);
                    IsZoomedAuditPhotoPopupOn = false;
                    OpenZoomedAuditPhoto = new Command<string>(OpenZoomedAuditPhoto_Tapped);
                    CloseZoomedAuditPhoto = new Command<string>(CloseZoomedAuditPhoto_Tapped);


                    IsAuditPopupOn = false;
                    // When both flags are off, the note and photo button stays hidden and the
                    // title, border and button text stay unset.
                    if (CurrectAudit.isAuditNotesOn || CurrectAudit.isAuditPhotoOn)
                    {
                        BorColorForAuditNote = "#FFFFFF";
                        // The three title checks run in order and each overwrites the one before.
                        // Notes only gives "  Audit Note  ", photo only gives "Audit Photo", and
                        // both give the combined title with the taller sizes.
                        if (CurrectAudit.isAuditNotesOn)
                        {
                            TitleForAuditNote = "  Audit Note  ";
                        }
                        if (CurrectAudit.isAuditPhotoOn)
                        {
                            TitleForAuditNote = "Audit Photo";
                        }
                        if (CurrectAudit.isAuditNotesOn && CurrectAudit.isAuditPhotoOn)
                        {
                            TitleForAuditNote = "  Audit Photo & Note  ";
                            // With both features on, the notepad height becomes 620 (or 360) and
                            // the note height 315 (or 195). The width keeps its earlier value.
                            HeightForAuditNotepad = !App.DeviceType ? 620 : 360;
                            HeightForAuditNote = !App.DeviceType ? 315 : 195;
                        }
                        ButtonContentForAuditNote = "CLOSE";
                        IsAuditNoteAndPhotoBtnOn = true;
                        IsAuditNoteOn = CurrectAudit.isAuditNotesOn;
                        AuditPhotoSource = !string.IsNullOrWhiteSpace(CurrectAudit.AuditPhotoPath) ? CurrectAudit.AuditPhotoPath : "";
                        IsAuditPhotoOn = CurrectAudit.isAuditPhotoOn;
                        // The photo area is shown only when the audit already stores a non-blank
                        // photo path.
                        IsDisplayAuditPhotoOn = !string.IsNullOrWhiteSpace(CurrectAudit.AuditPhotoPath) ? true : false;
                    }
                    #endregion



                    // Finds the first incomplete saved audit (Status "I") for the _AuditNpk
                    // parameter, the current location level, the tier key chosen above and the
                    // current user. ctx.GetUser() runs inside the predicate, once for each row
                    // tested.
                    var IncompleteAudit = ctx.GetAllLSaved_Audits().Where(p => p.Audit_Npk == _AuditNpk && p.Tier_Level == NavParams.LocationLevel && p.Tier_Npk == TierNpk && p.User_Npk == ctx.GetUser().UserID && p.Status == "I").FirstOrDefault();
                    // The saved state is replayed only when such a row exists and the page was not
                    // opened from the summary.
                    if (IncompleteAudit!=null && !_FromSummary)
                    {
                        // The explicit cast needs AuditDateTimeStart to hold a value. If no saved
                        // results are found, the start time is replaced with the current time
                        // further down.
                        NavParams.AuditStartTime = (DateTime)IncompleteAudit.AuditDateTimeStart;
                        // The saved note replaces the one taken from NavParams above, and it is
                        // stored in both places so they agree.
                        AuditNote = NavParams.AuditNotes = !string.IsNullOrWhiteSpace(IncompleteAudit.Audit_Notes) ? IncompleteAudit.Audit_Notes : "";
                        AuditPhotoSource = !string.IsNullOrWhiteSpace(IncompleteAudit.AuditPhotoPath) ? IncompleteAudit.AuditPhotoPath : "";

                        // Saved results belong to this saved audit through nlink equal to the
                        // saved audit's npk.
                        var SavedResult = ctx.GetAllLSaved_Results().Where(p=>p.nlink == IncompleteAudit.npk).ToList();

                        if (SavedResult.Count() > 0)
                        {
                            // The sl1, sl2 and sl3 keys of the last row in list order go into
                            // NavParams, and a null key becomes 0.
                            var LastSavedQ = SavedResult.LastOrDefault();
                            NavParams.SL1_NPK = LastSavedQ.sl1_npk ?? 0;
                            NavParams.SL2_NPK = LastSavedQ.sl2_npk ?? 0;
                            NavParams.SL3_NPK = LastSavedQ.sl3_npk ?? 0;
                            foreach (var SavedQ in SavedResult)
                            {
                                // A level-3 answer has a positive sl3 key. A null sl3_npk makes
                                // this comparison false, so such a row takes the level-1/level-2
                                // branch.
                                if (SavedQ.sl3_npk > 0)
                                {
                                    // Matching on both the origin key and the parent link picks
                                    // the level-3 item under the saved level-2 parent, not an item
                                    // with the same origin under another parent.
                                    var sl3 = DefListOfQuestions.Where(p =>
                                       p.OriginNPK == SavedQ.sl3_npk &&
                                       p.NLINK == SavedQ.sl2_npk
                                      ).FirstOrDefault();
                                    sl3.FlagForRed = SavedQ.IsAction;
                                    sl3.CAnswer = SavedQ.canswer;
                                    sl3.lOKOn = false;
                                    sl3.CAnsverShowHide = true;
                                    // Setting CColor to App.Color001 here matters: UpdateForSL3
                                    // reads the children's colours before it updates this item, so
                                    // this answer already counts as done when the parent section
                                    // is recoloured.
                                    sl3.CColor = App.Color001;
                                    sl3.CNote = SavedQ.cnotes;
                                    sl3.CNoteShowHide = !string.IsNullOrWhiteSpace(SavedQ.cnotes);
                                    sl3.CChoosenColor = SavedQ.ChoosenColor;
                                    sl3.FlagForBlack = false;
                                    sl3.FlagFor_CChoosenColor = true;
                                    // CNoteShowHide is assigned twice in this block. The value
                                    // copied from SavedQ.CNoteShowHide comes second and is the one
                                    // that stays.
                                    sl3.CPhotoShowHide = SavedQ.CPhotoShowHide;
                                    sl3.CNoteShowHide = SavedQ.CNoteShowHide;
                                    sl3.QRPerson = SavedQ.QRPerson;

                                    if (sl3.NTYPE == 6)
                                    {
                                        sl3.PhotoNames = SavedQ.PhotoNames;
                                    }
                                    // Photo data is copied only when the saved row has a non-blank
                                    // cPhoto, and then the photo area is forced visible.
                                    if (!string.IsNullOrWhiteSpace(SavedQ.cPhoto))
                                    {
                                        sl3.Photo_Base64For_Img1 = SavedQ.Photo_Base64For_Img1;
                                        sl3.Photo_Base64For_Img2 = SavedQ.Photo_Base64For_Img2;
                                        sl3.Photo_Base64For_Img3 = SavedQ.Photo_Base64For_Img3;
                                        sl3.PhotoNotes = SavedQ.PhotoNotes;
                                        sl3.PhotoNames = SavedQ.PhotoNames;
                                        sl3.CPhoto = SavedQ.cPhoto;
                                        sl3.CPhotoShowHide = true;
                                    }


                                    var sl33 = DefListOfQuestions
                                       .Where(p => p.OriginNPK == (int)SavedQ.sl2_npk)
                                       .ToList();


                                    // The answer is saved to the survey table first. UpdateForSL3
                                    // then recolours the parent section and its level-1 row from
                                    // the in-memory list.
                                    ctx.UpdateSurvey_Level3(sl3);
                                    UpdateForSL3(sl3, App.Color001);

                                }
                                else
                                {
                                    // A level-1 answer is a saved row whose sl2 and sl3 keys are
                                    // both 0. Its text goes into the level-1 item's mdesc_long and
                                    // CDESC.
                                    var Sl1 = DefListOfQuestions
                                        .Where(p => p.OriginNPK == SavedQ.sl1_npk && SavedQ.sl2_npk == 0 && SavedQ.sl3_npk == 0 && p.SurveyLevel == 1)
                                        .FirstOrDefault();

                                    if (Sl1 != null)
                                    {
                                        Sl1.mdesc_long = SavedQ.canswer;
                                        Sl1.CDESC = SavedQ.canswer;
                                        Sl1.CAnsverShowHide = true;
                                        Sl1.CColor = App.Color001;
                                        // Removing the item and inserting it back at the same
                                        // index leaves the list's order and contents as they were.
                                        int index = DefListOfQuestions.IndexOf(Sl1);
                                        DefListOfQuestions.Remove(Sl1);
                                        DefListOfQuestions.Insert(index, Sl1);

                                        ctx.UpdateSurvey_Level2(Sl1);

                                    }
                                    // This lookup runs for every non-level-3 row, including one
                                    // that just matched a level-1 item. For such a row the sl2 key
                                    // is 0, so only a level-2 item with OriginNPK 0 could match.
                                    var SL2 = DefListOfQuestions
                                        .Where(p => p.OriginNPK == SavedQ.sl2_npk && p.SurveyLevel == 2)
                                        .FirstOrDefault();
                                    if (SL2 != null)
                                    {
                                        SL2.FlagForRed = SavedQ.IsAction;
                                        SL2.CAnswer = SavedQ.canswer;
                                        SL2.lOKOn = false;
                                        SL2.CAnsverShowHide = true;
                                        SL2.CColor = App.Color001;
                                        SL2.CNote = SavedQ.cnotes;
                                        SL2.CNoteShowHide = !string.IsNullOrWhiteSpace(SavedQ.cnotes);
                                        SL2.CChoosenColor = SavedQ.ChoosenColor;
                                        SL2.FlagForBlack = false;
                                        SL2.FlagFor_CChoosenColor = true;
                                        SL2.CPhotoShowHide = SavedQ.CPhotoShowHide;
                                        SL2.CNoteShowHide = SavedQ.CNoteShowHide;
                                        SL2.QRPerson = SavedQ.QRPerson;
                                        // For this NTYPE the photo names are copied even when the
                                        // row has no cPhoto.
                                        if (SL2.NTYPE == 7)
                                        {
                                            SL2.PhotoNames = SavedQ.PhotoNames;
                                        }
                                        if (!string.IsNullOrWhiteSpace(SavedQ.cPhoto))
                                        {
                                            SL2.Photo_Base64For_Img1 = SavedQ.Photo_Base64For_Img1;
                                            SL2.Photo_Base64For_Img2 = SavedQ.Photo_Base64For_Img2;
                                            SL2.Photo_Base64For_Img3 = SavedQ.Photo_Base64For_Img3;
                                            SL2.PhotoNotes = SavedQ.PhotoNotes;
                                            SL2.PhotoNames = SavedQ.PhotoNames;
                                            SL2.CPhoto = SavedQ.cPhoto;
                                            SL2.CPhotoShowHide = true;
                                        }

                                        var Sl22 = DefListOfQuestions
                                        .Where(p => p.NLINK == SavedQ.sl1_npk)
                                        .ToList();

                                        // SL2.CAnswer is already set when UpdateForSL2 runs,
                                        // because that method decides the level-1 colour from
                                        // whether each sibling has an answer.
                                        ctx.UpdateSurvey_Level2(SL2);
                                        UpdateForSL2(SL2);
                                        //Update DefListOfQuestions
                                        var index = DefListOfQuestions.IndexOf(SL2);
                                        DefListOfQuestions.Remove(SL2);
                                        DefListOfQuestions.Insert(index, SL2);
                                    }
                                }
                            

                                // Saved actions belong to a saved result through nLink equal to
                                // the result's npk. They are replayed for level-1, level-2 and
                                // level-3 rows alike.
                                var Sactions = ctx.GetAllLSaved_Actions()
                                .Where(p => p.nLink == SavedQ.npk)
                                .ToList();
                       
                                if (Sactions.Count() >0)
                                {

                                    foreach (var SavedActionObj in Sactions)
                                    {
                                        // nActionLevel picks the target table. Levels other than 2
                                        // and 3 write nothing, but their saved action is still
                                        // deleted after the switch.
                                        switch (SavedActionObj.nActionLevel)
                                        {
                                            case 2:
                                                // The first step looks for a non-new level-2 action
                                                // with the same OriginNpk and overwrites its fields
                                                // from the saved action. Several fields are assigned
                                                // twice with the same source values.
                                                var Level2Action = ctx.GetAllSurvey_Level2_Actions().Where(p => p.OriginNpk == SavedActionObj.OriginNpk && p.IsNew == false).FirstOrDefault();
                                                if (Level2Action != null)
                                                {
                                                    Level2Action.NLINK = (int)SavedQ.sl2_npk;
                                                    Level2Action.cNote = SavedActionObj.cNotes;
                                                    Level2Action.IsNew = SavedActionObj.IsNew;
                                                    Level2Action.MACTION = SavedActionObj.cAction;
                                                    Level2Action.ActionBy = SavedActionObj.cResponsible;
                                                    Level2Action.ChoosenDueDate = SavedActionObj.ChoosenDueDate;
                                                    Level2Action.nFreq = SavedActionObj.nFreq;
                                                    Level2Action.ntimebase = SavedActionObj.ntimebase;
                                                    Level2Action.DefaultNtimebase = SavedActionObj.DefaultNtimebase;
                                                    Level2Action.nType_id = SavedActionObj.nType_id;
                                                    Level2Action.DefaultNType_id = SavedActionObj.DefaultNType_id;
                                                    Level2Action.cDueDate = SavedActionObj.cDueDate;
                                                    Level2Action.cActionStatus = Level2Action.cActionStatus;
                                                    Level2Action.CDESC = SavedActionObj.cAction;
                                                    Level2Action.MACTION = SavedActionObj.cAction;
                                                    Level2Action.nFreq = SavedActionObj.nFreq;
                                                    Level2Action.ntimebase = SavedActionObj.ntimebase;
                                                    Level2Action.DefaultNtimebase = SavedActionObj.DefaultNtimebase;
                                                    Level2Action.ChoosenDueDate = SavedActionObj.ChoosenDueDate;
                                                    Level2Action.nType_id = SavedActionObj.nType_id;
                                                    Level2Action.DefaultNType_id = SavedActionObj.DefaultNType_id;
                                                    Level2Action.cDueDate = SavedActionObj.cDueDate;
                                                    Level2Action.ActionBy = Level2Action.ActionBy;
                                                    // A blank or null saved note is stored as an empty
                                                    // string.
                                                    Level2Action.cNote = !string.IsNullOrWhiteSpace(SavedActionObj.cNotes) ? SavedActionObj.cNotes : "";
                                                    // Restored actions get a fixed colour and icon text
                                                    // rather than the saved ones.
                                                    Level2Action.Color = "#FF0000";
                                                    Level2Action.FontIcon = "--";
                                                    if (!string.IsNullOrWhiteSpace(SavedActionObj.cPhoto))
                                                    {
                                                        Level2Action.Photo_Base64For_Img1 = SavedActionObj.Photo_Base64For_Img1;
                                                        Level2Action.Photo_Base64For_Img2 = SavedActionObj.Photo_Base64For_Img2;
                                                        Level2Action.Photo_Base64For_Img3 = SavedActionObj.Photo_Base64For_Img3;
                                                        Level2Action.PhotoNotes = SavedActionObj.PhotoNotes;
                                                        Level2Action.PhotoNames = SavedActionObj.PhotoNames;
                                                        Level2Action.CPhoto = SavedActionObj.cPhoto;
                                                        Level2Action.CPhotoShowHide = true;
                                                    }

                                                    ctx.UpdateSurvey_Level2_Actions(Level2Action);
                                                }
                                                else
                                                {
                                                    // Inside this inner try, any error while looking up
                                                    // or inserting a level-2 action is swallowed, so the
                                                    // loop moves on to the next saved action and still
                                                    // deletes this one.
                                                    try
                                                    {
                                                        // The fallback matches on the action text alone. A
                                                        // match is written back unchanged, without copying
                                                        // the saved fields into it.
                                                        var level2Exists = ctx.GetAllSurvey_Level2_Actions().Where(p => p.MACTION == SavedActionObj.cAction).FirstOrDefault();
                                                        if (level2Exists != null)
                                                        {
                                                            ctx.UpdateSurvey_Level2_Actions(level2Exists);
                                                        }
                                                        else
                                                        {
                                                            // When no action matches by key or text, a new one
                                                            // is built from the saved action and linked to the
                                                            // saved result's sl2 key.
                                                            var Level2ActionObj = new LSURVEY_LEVEL2_ACTIONS()
                                                            {
                                                                NLINK = (int)SavedQ.sl2_npk,
                                                                OriginNpk = SavedActionObj.OriginNpk,
                                                                cActionStatus = SavedActionObj.cActionStatus,
                                                                CDESC = SavedActionObj.cAction,
                                                                MACTION = SavedActionObj.cAction,
                                                                nFreq = SavedActionObj.nFreq,
                                                                ntimebase = SavedActionObj.ntimebase,
                                                                DefaultNtimebase = SavedActionObj.DefaultNtimebase,
                                                                ChoosenDueDate = SavedActionObj.ChoosenDueDate,
                                                                nType_id = SavedActionObj.nType_id,
                                                                DefaultNType_id = SavedActionObj.DefaultNType_id,
                                                                cDueDate = SavedActionObj.cDueDate,
                                                                ActionBy = SavedActionObj.cResponsible,
                                                                cNote = !string.IsNullOrWhiteSpace(SavedActionObj.cNotes) ? SavedActionObj.cNotes : "",
                                                                IsNew = SavedActionObj.IsNew,
                                                                Color="#FF0000",
                                                                FontIcon = "✔",
                                                            };
                                                            if (!string.IsNullOrWhiteSpace(SavedActionObj.cPhoto))
                                                            {
                                                                Level2ActionObj.Photo_Base64For_Img1 = SavedActionObj.Photo_Base64For_Img1;
                                                                Level2ActionObj.Photo_Base64For_Img2 = SavedActionObj.Photo_Base64For_Img2;
                                                                Level2ActionObj.Photo_Base64For_Img3 = SavedActionObj.Photo_Base64For_Img3;
                                                                Level2ActionObj.PhotoNotes = SavedActionObj.PhotoNotes;
                                                                Level2ActionObj.PhotoNames = SavedActionObj.PhotoNames;
                                                                Level2ActionObj.CPhoto = SavedActionObj.cPhoto;
                                                                Level2ActionObj.CPhotoShowHide = true;
                                                            }
                                                            // An action that the user created during the audit
                                                            // (IsNew) is inserted with OriginNpk 0 rather than
                                                            // the saved origin key.
                                                            if (SavedActionObj.IsNew == true)
                                                            {
                                                                Level2ActionObj.OriginNpk = 0;
                                                            }
                                                            ctx.AddNewSurvey_Action2(Level2ActionObj);
                                                        }

                                                    }
                                                    catch (Exception)
                                                    {
                                                    }
                                                }                  

                                                break;
                                            case 3:
                                                // The level-3 path follows the level-2 pattern, but
                                                // it has no inner try: an error here reaches the
                                                // constructor's catch and ends the replay.
                                                var Level3Action = ctx.GetAllSurvey_Level3_Actions().Where(p => p.OriginNpk == SavedActionObj.OriginNpk && p.IsNew == false).FirstOrDefault();
                                                if (Level3Action != null)
                                                {
                                                    Level3Action.OriginNpk = SavedActionObj.OriginNpk;
                                                    Level3Action.cNote = SavedActionObj.cNotes;
                                                    Level3Action.IsNew = SavedActionObj.IsNew;
                                                    Level3Action.MACTION = SavedActionObj.cAction;
                                                    Level3Action.ActionBy = SavedActionObj.cResponsible;
                                                    Level3Action.ChoosenDueDate = SavedActionObj.ChoosenDueDate;
                                                    Level3Action.nFreq = SavedActionObj.nFreq;
                                                    Level3Action.nTimeBase = SavedActionObj.ntimebase;
                                                    Level3Action.DefaultNtimebase = SavedActionObj.DefaultNtimebase;
                                                    Level3Action.nType_id = SavedActionObj.nType_id;
                                                    Level3Action.DefaultNType_id = SavedActionObj.DefaultNType_id;
                                                    Level3Action.cActionStatus = SavedActionObj.cActionStatus;
                                                    // The action is linked to the saved result's level-3
                                                    // key. The cast needs sl3_npk to hold a value.
                                                    Level3Action.NLINK = (int)SavedQ.sl3_npk;
                                                    Level3Action.CDESC = SavedActionObj.cAction;
                                                    Level3Action.MACTION = SavedActionObj.cAction;
                                                    Level3Action.nFreq = SavedActionObj.nFreq;
                                                    Level3Action.DefaultNtimebase = SavedActionObj.DefaultNtimebase;
                                                    Level3Action.ChoosenDueDate = SavedActionObj.ChoosenDueDate;
                                                    Level3Action.nType_id = SavedActionObj.nType_id;
                                                    Level3Action.DefaultNType_id = SavedActionObj.DefaultNType_id;
                                                    Level3Action.cDueDate = SavedActionObj.cDueDate;
                                                    Level3Action.ActionBy = SavedActionObj.cResponsible;
                                                    // This reads the note copied from the saved action a
                                                    // few steps earlier and turns a blank or null value
                                                    // into an empty string.
                                                    Level3Action.cNote = !string.IsNullOrWhiteSpace(Level3Action.cNote) ? Level3Action.cNote : "";
                                                    Level3Action.Color = "#FF0000";
                                                    Level3Action.FontIcon = "✔";
                                                    if (!string.IsNullOrWhiteSpace(SavedActionObj.cPhoto))
                                                    {
                                                        Level3Action.Photo_Base64For_Img1 = SavedActionObj.Photo_Base64For_Img1;
                                                        Level3Action.Photo_Base64For_Img2 = SavedActionObj.Photo_Base64For_Img2;
                                                        Level3Action.Photo_Base64For_Img3 = SavedActionObj.Photo_Base64For_Img3;
                                                        Level3Action.PhotoNotes = SavedActionObj.PhotoNotes;
                                                        Level3Action.PhotoNames = SavedActionObj.PhotoNames;
                                                        Level3Action.CPhoto = SavedActionObj.cPhoto;
                                                        Level3Action.CPhotoShowHide = true;
                                                    }

                                                    ctx.UpdateSurvey_Level3_Actions(Level3Action);
                                                }
                                                else
                                                {
                                                    var level3Exits = ctx.GetAllSurvey_Level3_Actions().Where(p => p.MACTION == SavedActionObj.cAction).FirstOrDefault();
                                                    if (level3Exits != null)
                                                    {
                                                        ctx.UpdateSurvey_Level3_Actions(level3Exits);
                                                    }
                                                    else
                                                    {
                                                        // New level-3 actions are linked to the saved
                                                        // result's sl3 key. As in level 2, IsNew actions get
                                                        // OriginNpk 0 below.
                                                        var Level3ActionObj = new LSURVEY_LEVEL3_ACTIONS()
                                                        {
                                                            NLINK = (int)SavedQ.sl3_npk,
                                                            OriginNpk = SavedActionObj.OriginNpk,
                                                            cActionStatus = SavedActionObj.cActionStatus,
                                                            CDESC = SavedActionObj.cAction,
                                                            MACTION = SavedActionObj.cAction,
                                                            nFreq = SavedActionObj.nFreq,
                                                            nTimeBase = SavedActionObj.ntimebase,
                                                            DefaultNtimebase = SavedActionObj.DefaultNtimebase,
                                                            ChoosenDueDate = SavedActionObj.ChoosenDueDate,
                                                            nType_id = SavedActionObj.nType_id,
                                                            DefaultNType_id = SavedActionObj.DefaultNType_id,
                                                            cDueDate = SavedActionObj.cDueDate,
                                                            ActionBy = SavedActionObj.cResponsible,
                                                            cNote = !string.IsNullOrWhiteSpace(SavedActionObj.cNotes) ? SavedActionObj.cNotes : "",
                                                            IsNew = SavedActionObj.IsNew,
                                                            Color = "#FF0000",
                                                            FontIcon = "--",
                                                        };
                                                        if (!string.IsNullOrWhiteSpace(SavedActionObj.cPhoto))
                                                        {
                                                            Level3ActionObj.Photo_Base64For_Img1 = SavedActionObj.Photo_Base64For_Img1;
                                                            Level3ActionObj.Photo_Base64For_Img2 = SavedActionObj.Photo_Base64For_Img2;
                                                            Level3ActionObj.Photo_Base64For_Img3 = SavedActionObj.Photo_Base64For_Img3;
                                                            Level3ActionObj.PhotoNotes = SavedActionObj.PhotoNotes;
                                                            Level3ActionObj.PhotoNames = SavedActionObj.PhotoNames;
                                                            Level3ActionObj.CPhoto = SavedActionObj.cPhoto;
                                                            Level3ActionObj.CPhotoShowHide = true;
                                                        }
                                                        if (SavedActionObj.IsNew == true)
                                                        {
                                                            Level3ActionObj.OriginNpk = 0;
                                                        }
                                                        ctx.AddNewSurvey_Action3(Level3ActionObj);
                                                    }

                                                }



                                                break;
                                            default:
                                                break;
                                        }
                                        // Each saved action is deleted once it is handled,
                                        // whatever its level, so a later construction does not
                                        // replay it again.
                                        ctx.DeleteSpecificLSaved_Action(SavedActionObj);
                                    }
                                }

                                // The saved result is deleted only after all of its actions have
                                // been processed.
                                ctx.DeleteSpecificLSaved_Result(SavedQ);
                            }
                        }
                        else
                        {
                            // With no saved results, the start time read from the saved audit is
                            // replaced by the current time.
                            NavParams.AuditStartTime = DateTime.Now;
                        }
                        // Deleting the saved audit row means this restore cannot run twice for the
                        // same incomplete audit.
                        ctx.DeleteSpecificLSaved_Audit(IncompleteAudit);
                       
                        #region =================Updating Colour=================  
                        // This list of all levels ordered by Index is replaced below by the
                        // level-1-only list, which is the one the page finally binds to.
                        SurveyLevelsList = new ObservableCollection<SSurvey_LevelMerged>(DefListOfQuestions.ToList().Select(p => p).ToList().OrderBy(p => p.Index));
                        #endregion
                    }

                    if (NavParams.IncrementChecker <= 0)
                    {
                        var EActions = ListOfExistingActions();
                        if (EActions.Count > 0)
                        {
                            // Marks level-2 and level-3 items of NTYPE above 1 that have an
                            // existing action. A level-2 item matches on NLevel2 and a level-3
                            // item on NLevel3. For example, a level-2 item with OriginNPK 15
                            // matches an existing action whose NLevel2 is 15. The Select sets
                            // lEAOn on each match, and ToList forces it to run.
                            var UEActions = DefListOfQuestions.ToList().Where(p => p.SurveyLevel > 1 && p.NTYPE > 1)
                                .Where(x => EActions.Any(y => (x.OriginNPK == y.NLevel2 && x.SurveyLevel == 2) || (x.OriginNPK == y.NLevel3 && x.SurveyLevel == 3)))
                                .Select(
                                p => { p.lEAOn = true; return p; }
                                ).ToList();

                            // The batch update runs only when at least one item was marked.
                            if (UEActions.Count() > 0)
                            {
                                ctx.UpdateSurvey_Levels(UEActions);
                            }
                        }
                    }
               



                    // The page's main list holds only the level-1 rows. Lower levels stay in
                    // DefListOfQuestions.
                    SurveyLevelsList = new ObservableCollection<SSurvey_LevelMerged>(DefListOfQuestions.Where(p => p.SurveyLevel == 1).ToList());

                 

                    // Severity and likelihood lists are filtered by NavParams.AuditNpk, like the
                    // question list.
                    SeverityList = new ObservableCollection<LAudits_Risk_Severity>(ctx.GetAllLAudits_Risk_Severity().Where(p => p.nAuditNpk == NavParams.AuditNpk).ToList());
                    LikelihoodList = new ObservableCollection<LAudits_Risk_Likelihood>(ctx.GetAllLAudits_Risk_Likelihood().Where(p => p.nAuditNpk == NavParams.AuditNpk).ToList());

                    OpenAuditGuidance = new Command(OpenAuditGuidance_Tapped);
                    CloseAuditGuidance = new Command(CloseAuditGuidance_Tapped);
                    // The guidance button and its content both depend on the audit's
                    // AuditGuidanceHTML being non-blank.
                    IsAuditGuidanceBtnOn = !string.IsNullOrWhiteSpace(CurrectAudit.AuditGuidanceHTML);
                    IsAuditGuidanceOn = false;
                    AuditGuidanceTitle = "Guidance";
                    AuditGuidanceContent = !string.IsNullOrWhiteSpace(CurrectAudit.AuditGuidanceHTML) ? CurrectAudit.AuditGuidanceHTML : "";
                    EmailMeReport = new Command(EmailMeReport_Tapped);
                    DownloadReport = new Command(DownloadReport_Tapped);

                    CloseGeneratedReport = new Command(CloseGeneratedReport_Tapped);
                    CloseFreeModePrompt = new Command(CloseFreeModePrompt_Tapped);

                    //Report
                    IsGeneratedReportOn = false;
                    GeneratedReportTitle = "Audit Report";
                    GeneratedReportContent = "";
                    EmailPromptTitle = "How do you want the Report? ";
                    HeightForEmailMePrompt = 280;
                    WidthForEmailMePrompt = 420;
                    IsEmailMeContinueBtnOn = false;
                    IsProgressIndicatorOn = false;
                    ProgressIndicatorContent = "";
                    IsEmailMePromptOn = false;

                }
            }
            catch (Exception ex)
            {
                // Only the exception message is written to the log file, and the exception is not
                // rethrown. The object is left partly set up.
                using (FileHelper logging = new FileHelper()) 
                {
                    logging.WriteText(ex.Message, "SurveyLevelsViewModel/");
                }

            }

        }

        #region Methods
        /// <summary>
        /// Returns the existing actions for the current audit, location level and tier key, leaving
        /// out those with action type "S" or "I". It returns an empty list when nothing matches or
        /// any exception occurs, and never null.
        /// </summary>
        private List<LExisting_Actions> ListOfExistingActions()
        {
            try
            {
                using (LocalDB ctx = new LocalDB()) {
                    // The same level-to-tier mapping as in the constructor; an unknown level gives
                    // tier key 0.
                    int TierNpk = 0;
                    switch (NavParams.LocationLevel)
                    {
                        case 1:
                            TierNpk = NavParams.Ltier01;
                            break;
                        case 2:
                            TierNpk = NavParams.Ltier02;
                            break;
                        case 3:
                            TierNpk = NavParams.Ltier03;
                            break;
                    }
                    var CheckingEAObj = ctx.GetAllExisting_Actions().Where(p => p.cActionType != "S" && p.cActionType != "I" && p.Tier_Npk == TierNpk && p.Tier == NavParams.LocationLevel && p.Audit_Npk == NavParams.AuditNpk).ToList();
                    if (CheckingEAObj.Count() > 0)
                    {
                        return CheckingEAObj.ToList();
                    }
                }


            }
            catch (Exception)
            {
                return new List<LExisting_Actions>();
            }
            return new List<LExisting_Actions>();
        }

        /// <summary>
        /// Recolours the level-1 parent of a level-2 item. If any level-2 sibling with NTYPE above
        /// 1 still has a blank CAnswer, the parent gets App.Color002, otherwise App.Color001. For
        /// example, with three level-2 questions under one parent and one left unanswered, the
        /// parent becomes Color002. Errors are logged by message and swallowed.
        /// </summary>
        private void UpdateForSL2(SSurvey_LevelMerged _sL2)
        {
            try
            {
                using (LocalDB ctx = new LocalDB()) {
                    // The parent is the level-1 item whose OriginNPK equals the child's NLINK.
                    // When there is none, nothing changes.
                    var _Sl1 = DefListOfQuestions.Where(p => p.SurveyLevel == 1 && p.OriginNPK == _sL2.NLINK).FirstOrDefault();
                    if (_Sl1 != null)
                    {
                        if (DefListOfQuestions.ToList().Where(p => p.NLINK == _Sl1.OriginNPK && p.SurveyLevel == 2 && p.NTYPE > 1 && String.IsNullOrWhiteSpace(p.CAnswer)).Count() > 0)
                        {
                            _Sl1.CColor = App.Color002;
                            // The parent is saved before the in-memory copy is updated. In this
                            // branch FirstOrDefault runs the Select lambda for the first matching
                            // item only, while the ToList in the other branch runs it for every
                            // match.
                            ctx.UpdateSurvey_Levels(_Sl1);
                            DefListOfQuestions.Where(p => p.OriginNPK == _Sl1.OriginNPK).Select(p=> { p.CColor = App.Color002; p.BtnNO_BGColor = "#c7c7c7";  return p; }).FirstOrDefault();
                        }
                        else
                        {
                            _Sl1.CColor = App.Color001;
                            ctx.UpdateSurvey_Levels(_Sl1);
                            DefListOfQuestions.Where(p => p.OriginNPK == _Sl1.OriginNPK).Select(p => { p.CColor = App.Color001;  p.BtnNO_BGColor = "#c7c7c7"; return p; }).ToList();
                        }
                    }


                }
            }
            catch (Exception ex)
            {
                using (FileHelper logging = new FileHelper()) {

                    logging.WriteText(ex.Message, "SurveyLevelsViewModel.cs/UpdateForSL2");

                }

            }
        }

        #endregion

        #region ColorLegendsKey
        /// <summary>
        /// Guidance popup handlers that only toggle IsAuditGuidanceOn; the parameter is ignored.
        /// </summary>
        private void CloseAuditGuidance_Tapped(object obj)
        {
            IsAuditGuidanceOn = false;
        }
        private void OpenAuditGuidance_Tapped(object obj)
        {
            IsAuditGuidanceOn = true;

        }
        #endregion

        #region Audit Photo & Note
        //Image Pick up                   
        private async void PickAPicture()
        {
            // PickAPicture is async void, so its callers cannot await it. Failures after the user
            // picks a photo land in the catch below and show an alert.
            try
            {
                // On devices that cannot pick photos, the user gets an alert and nothing changes.
                if (!CrossMedia.Current.IsPickPhotoSupported)
                {
                    await Application.Current.MainPage.DisplayAlert("not supported", "Pick a photo is not supported.", "OK");
                    return;
                }
                // Size and compression come from App settings; a cancelled pick returns null.
                var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions() { PhotoSize = App.ImagePhotoSize, CompressionQuality = App.ImageCompressionLevel });
                if (file == null)
                    return;
                using (LocalDB ctx = new LocalDB())
                {
                    var su = luser.Name;
                    var sd = "-P-";
                    // The photo name is the user name, "-P-", then the current time in
                    // yyyy-MM-dd-HH-mm-ss-fff format, so two picks within the same millisecond
                    // would get the same name.
                    var _PhotoName = su + sd + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss-fff");
                    using (FileHelper fio = new FileHelper()) {
                        // A failed save shows an alert, but the code goes on to record file.Path
                        // on the audit.
                        if (!fio.SaveImage(file.GetStream(), file.Path))
                        {
                            await Application.Current.MainPage.DisplayAlert("Unsuccess", "Saving a photo unsuccess, Please try again", "OK");

                        }
                    }
                    // The iOS, Android and Windows/UWP branches do the same steps. On any other
                    // platform the audit records are not updated, but the photo area is still
                    // turned on below.
                    switch (Device.RuntimePlatform)
                    {
                        case Device.iOS:
                            using (FileHelper filehelper = new FileHelper())
                            {
                                AuditPhotoSource = file.Path;
                                // The view is told through MessagingCenter that a photo was
                                // picked. The unsubscribe that follows removes any subscription
                                // this object holds for that message.
                                MessagingCenter.Send(new MessageModel { Title = "PickAuditPhoto", SubTitle = "#CCCC7A", Count = 3000 }, "Notification", "PickAuditPhoto");
                                MessagingCenter.Unsubscribe<MessageModel>(this, "PickAuditPhoto");
                            }
                            // The photo name and path are stored on the current audit and, when
                            // one exists, on its saved audit. The saved audit also receives the
                            // current note text.
                            var CurrectAudit1 = ctx.GetSpecificAuditByNpk(NavParams.AuditNpk);
                            CurrectAudit1.AuditPhotoName = _PhotoName;
                            CurrectAudit1.AuditPhotoPath = file.Path;
                            ctx.UpdateSpecificAudit(CurrectAudit1);

                            var SavedAudit = ctx.GetSpecificSavedAuditByNpk(NavParams.AuditNpk);
                            if (SavedAudit != null)
                            {
                                SavedAudit.AuditPhotoName = _PhotoName;
                                SavedAudit.Audit_Notes = AuditNote;
                                SavedAudit.AuditPhotoPath = file.Path;
                                ctx.UpdateSavedAudit(SavedAudit);
                            }

                            break;
                        case Device.Android:
                            using (FileHelper filehelper = new FileHelper())
                            {
                                AuditPhotoSource = file.Path;
                                MessagingCenter.Send(new MessageModel { Title = "PickAuditPhoto", SubTitle = "#CCCC7A", Count = 3000 }, "Notification", "PickAuditPhoto");
                                MessagingCenter.Unsubscribe<MessageModel>(this, "PickAuditPhoto");
                            }

                            var CurrectAudit = ctx.GetSpecificAuditByNpk(NavParams.AuditNpk);
                            CurrectAudit.AuditPhotoName = _PhotoName;

                            CurrectAudit.AuditPhotoPath = file.Path;
                            ctx.UpdateSpecificAudit(CurrectAudit);

                            var SavedAudit1 = ctx.GetSpecificSavedAuditByNpk(NavParams.AuditNpk);
                            if (SavedAudit1 != null)
                            {
                                SavedAudit1.AuditPhotoName = _PhotoName;
                                SavedAudit1.Audit_Notes = AuditNote;
                                SavedAudit1.AuditPhotoPath = file.Path;
                                ctx.UpdateSavedAudit(SavedAudit1);
                            }
                          
                            break;
                        case "Windows":
                        case Device.UWP:
                            using (FileHelper filehelper = new FileHelper())
                            {

                                AuditPhotoSource = file.Path;
                                MessagingCenter.Send(new MessageModel { Title = "PickAuditPhoto", SubTitle = "#CCCC7A", Count = 3000 }, "Notification", "PickAuditPhoto");
                                MessagingCenter.Unsubscribe<MessageModel>(this, "PickAuditPhoto");
                            }

                            var CurrectAudit2 = ctx.GetSpecificAuditByNpk(NavParams.AuditNpk);
                            CurrectAudit2.AuditPhotoName = _PhotoName;
                            CurrectAudit2.AuditPhotoPath = file.Path;
                            ctx.UpdateSpecificAudit(CurrectAudit2);

                            var SavedAudit2 = ctx.GetSpecificSavedAuditByNpk(NavParams.AuditNpk);
                            if (SavedAudit2 != null)
                            {
                                SavedAudit2.AuditPhotoName = _PhotoName;
                                SavedAudit2.Audit_Notes = AuditNote;
                                SavedAudit2.AuditPhotoPath = file.Path;
                                ctx.UpdateSavedAudit(SavedAudit2);
                            }
                           
                            break;
                    }
                    _PhotoName = "";
                    // The photo area is shown once a file has been picked, even if the database
                    // steps above did nothing.
                    IsDisplayAuditPhotoOn = true;
                }

            }
            catch (Exception)
            {
                // Any exception in picking, saving or updating the database ends up here with the
                // same alert.
                await Application.Current.MainPage.DisplayAlert("Camera is not awailable", "Camera is having issue Please Contact Northwind Software.", "OK");
            }
        }

        /// <summary>
        /// TakeAPicture returns a Task, so ReTakeAuditPhoto_Tapped can wait for it before comparing
        /// paths.
        /// </summary>
        private async Task TakeAPicture()
        {

            try
            {
                // The user is reloaded here, because luser.Name is used to build the photo name.
                luser = new LocalDB().GetUser();
                // The media plugin must be initialised before its camera availability flags are
                // read.
                await CrossMedia.Current.Initialize();
                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    await Application.Current.MainPage.DisplayAlert("No Camera", ":( No Camera Awailable", "OK");
                    return;
                }
                var su = luser.Name;
                var sd = "-AuditPhoto-";
                // The photo name is the user name, "-AuditPhoto-", then the time to the
                // millisecond. The camera options use it as the file name.
                var _PhotoName = su + sd + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss-fff");
                // SaveToAlbum also stores a copy in the device album. Cancelling the camera
                // returns null, and the method exits leaving AuditPhotoSource unchanged.
                var file = await CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions { Name = _PhotoName, SaveToAlbum = true, PhotoSize = App.ImagePhotoSize, CompressionQuality = App.ImageCompressionLevel });
                if (file == null)
                    return;

                var filename = file.Path;

                using (FileHelper filehelper = new FileHelper())
                {
                    AuditPhotoSource = filename;
                    // The "ReTakeAuditPhoto" notification is sent after both a first capture and a
                    // retake.
                    MessagingCenter.Send(new MessageModel { Title = "ReTakeAuditPhoto", SubTitle = "#CCCC7A", Count = 3000 }, "Notification", "ReTakeAuditPhoto");
                    MessagingCenter.Unsubscribe<MessageModel>(this, "ReTakeAuditPhoto");
                }
                // Only the current audit record gets the new name and path here. PickAPicture also
                // updates the saved audit.
                using (LocalDB ctx = new LocalDB())
                {
                    var CurrectAudit = ctx.GetSpecificAuditByNpk(NavParams.AuditNpk);
                    CurrectAudit.AuditPhotoName = _PhotoName;
                    CurrectAudit.AuditPhotoPath = filename;
                    ctx.UpdateSpecificAudit(CurrectAudit);

                }

                _PhotoName = "";
                IsDisplayAuditPhotoOn = true;

            }
            catch (Exception)
            {
                await Application.Current.MainPage.DisplayAlert("Camera is not awailable", "Camera is having issue Please Contact Northwind Software.", "OK");
            }

        }
        /// <summary>
        /// Opening the zoomed view needs a non-blank photo path; with no photo the tap does
        /// nothing.
        /// </summary>
        private void OpenZoomedAuditPhoto_Tapped(string obj)
        {

            if (!string.IsNullOrWhiteSpace(AuditPhotoSource))
            {
                IsZoomedAuditPhotoPopupOn = true;
            }
        }
        private void CloseZoomedAuditPhoto_Tapped(string obj)
        {
            IsZoomedAuditPhotoPopupOn = false;

        }
        /// <summary>
        /// The note and photo flags are read again from the database, and the popup message is sent
        /// only when one of them is on. Any error is swallowed.
        /// </summary>
        private void OpenAuditNote_Tapped(object _sender)
        {
            try
            {
                using (LocalDB ctx = new LocalDB())
                {
                    var CurrectAudit = ctx.GetSpecificAuditByNpk(NavParams.AuditNpk);
                    if (CurrectAudit.isAuditNotesOn || CurrectAudit.isAuditPhotoOn)
                    {

                        MessagingCenter.Send(new MessageModel { Title = "OpenAuditNote", SubTitle = "#CCCC7A", Count = 3000 }, "Notification", "OpenAuditNote");
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The close message is sent first. The note is then copied to NavParams.AuditNotes and,
        /// when one exists, to the saved audit, so a later restore of that saved audit gets the
        /// edited text.
        /// </summary>
        private void CloseAuditNote_Tapped(object _sender)
        {
            try
            {
                using (LocalDB ctx = new LocalDB()) {
                    MessagingCenter.Send(new MessageModel { Title = "CloseAuditNote", SubTitle = "#CCCC7A", Count = 3000 }, "Notification", "CloseAuditNote");

                    NavParams.AuditNotes = AuditNote;
                    var SavedAudit = ctx.GetSpecificSavedAuditByNpk(NavParams.AuditNpk);
                    if (SavedAudit != null)
                    {
                        SavedAudit.Audit_Notes = AuditNote;
                        ctx.UpdateSavedAudit(SavedAudit);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Waits for TakeAPicture; it handles its own errors with an alert, and anything else is
        /// ignored here.
        /// </summary>
        private async void TakeAuditPhoto_Tapped(object _sender)
        {
            try
            {       
                await TakeAPicture();
            }
            catch (Exception)
            {
            }

        }
        /// <summary>
        /// PickAPicture is async void and is called without await, so this catch sees only errors
        /// thrown before its first await. Later failures are handled inside PickAPicture.
        /// </summary>
        private async void SelectAuditPhoto_Tapped(object _sender)
        {
            try
            {
                PickAPicture();
            }
            catch (Exception)
            {
                await Application.Current.MainPage.DisplayAlert("Camera is not awailable", "Camera is having issue Please Contact Northwind Software.", "OK");
            }

        }
        private async void ReTakeAuditPhoto_Tapped(object _sender)
        {
            try
            {
                // The old file is deleted only once a new photo has replaced it, so a
                // cancelled capture keeps it.
                string OldPhotoSource = AuditPhotoSource;
                await TakeAPicture();
                // With a changed, non-blank old path, the old file is deleted if it exists. For
                // example, an old path a.jpg and a new path b.jpg removes a.jpg.
                if (AuditPhotoSource != OldPhotoSource && !string.IsNullOrWhiteSpace(OldPhotoSource))
                    using (FileHelper helper = new FileHelper())
                        if (helper.Exists(OldPhotoSource)) helper.Delete(OldPhotoSource);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Runs only when a photo path is set and the user confirms. All errors, including database
        /// failures, are swallowed without a message.
        /// </summary>
        private async void DeleteAuditPhoto_Tapped(object _sender)
        {
            try
            {
                using (LocalDB ctx = new LocalDB())
                {
                    if (!string.IsNullOrWhiteSpace(AuditPhotoSource))
                    {
                        bool Confirm = await Application.Current.MainPage.DisplayAlert("Delete Photo", " \n Are you sure you want to delete the photo?", "YES", "NO");
                        if (Confirm)
                        {
                            // The database records are cleared before the file is deleted.
                            // AuditPhotoSource itself is not cleared, so DeletePicture can still
                            // find the file through it.
                            IsDisplayAuditPhotoOn = false;

                            var CurrectAudit = ctx.GetSpecificAuditByNpk(NavParams.AuditNpk);
                            CurrectAudit.AuditPhotoPath = "";
                            CurrectAudit.AuditPhotoName = "";
                            CurrectAudit.AuditPhotoSource = null;
                            ctx.UpdateSpecificAudit(CurrectAudit);
                            var SavedAudit = ctx.GetSpecificSavedAuditByNpk(NavParams.AuditNpk);
                            if (SavedAudit != null)
                            {
                                SavedAudit.AuditPhotoPath = "";
                                SavedAudit.AuditPhotoName = "";
                                SavedAudit.AuditPhotoSource = null;
                                ctx.UpdateSavedAudit(SavedAudit);

                            }
                            DeletePicture();
                            MessagingCenter.Send(new MessageModel { Title = "ClearAuditPhoto", SubTitle = "#CCCC7A", Count = 3000 }, "Notification", "ClearAuditPhoto");
                            MessagingCenter.Unsubscribe<MessageModel>(this, "ClearAuditPhoto");
                        }

                    }

                }
            }
            catch (Exception)
            {
            }

        }
        /// <summary>
        /// Deletes the file at AuditPhotoSource. It does nothing when the path is blank or the file
        /// is missing, and it leaves the property unchanged.
        /// </summary>
        public void DeletePicture()
        {
            if (!string.IsNullOrWhiteSpace(AuditPhotoSource))
            {
                using (FileHelper helper = new FileHelper()) {
                    if (helper.Exists(AuditPhotoSource))
                        helper.Delete(AuditPhotoSource);
                }
            }
        }
        #endregion

        #region EmailMePrompt
        /// <summary>
        /// Switches the prompt to email mode by ticking IsEmailMeChecked and changing the title; no
        /// upload happens here.
        /// </summary>
        private void EmailMeReport_Tapped(object obj)
        {
            IsEmailMeChecked = true;
            EmailPromptTitle = "Enter your Email Address";

        }

        /// <summary>
        /// Needs a network connection. It tags the saved audit with report rules, uploads, and
        /// shows the returned link. On failure it alerts and returns to the login page. On
        /// exception it closes the prompt and logs the message.
        /// </summary>
        public async void DownloadReport_Tapped(object obj)
        {
            try {
                if (!App.IsConnected)
                {
                    await Application.Current.MainPage.DisplayAlert("NO WIFI SIGNAL", "You need internet connection to generate Report", "OK");
                    return;

                }

                EmailPromptTitle = "Report Generating";
                ProgressIndicatorContent = "Please Wait...";
                IsProgressIndicatorOn = true;
                // The short delay yields to the UI so the progress indicator can show before the
                // database and upload work begins.
                await Task.Delay(100);

                using (LocalDB ctx = new LocalDB())
                {
                    var CurrentAudit = ctx.GetSpecificAuditByNpk(NavParams.AuditNpk);
                    // The first saved audit with status "I" or "N" whose audit key equals the
                    // current audit's OriginNpk.
                    var SavedAudit = ctx.GetAllLSaved_Audits().Where(p =>(p.Status =="I" || p.Status == "N") && p.Audit_Npk== CurrentAudit.OriginNpk).FirstOrDefault();
                    if (SavedAudit != null)
                    {
                        // The rules are key:value pairs separated by "|", and EmailAddress is left
                        // empty. Only a saved audit found by the query above is tagged.
                        SavedAudit.Rules = "IsFreeMode:true|IsReportToEmail:false|IsReturnGeneratedReport:true|EmailAddress:";
                        ctx.UpdateSavedAudit(SavedAudit);
                    }
                    // Runnig Upload Method 
                    var result = await ProcessManager.Upload("Summary");

                    // A success result is text that begins with a double quote followed by http,
                    // in any letter case. The quotes are then removed to leave the bare link.
                    if (result.ToLower().StartsWith("\"http"))
                    {
                        IsEmailMePromptOn = false;
                        var PdfUrl = result.Replace("\"", "");
                        GeneratedReportContent = PdfUrl;
                        IsGeneratedReportOn = true;


                    }
                    else
                    {
                        IsEmailMePromptOn = false;
                        IsProgressIndicatorOn = false;
                        await Application.Current.MainPage.DisplayAlert("Fail", " Uploads is incomplete  result is : Fail Uploading Audits", "OK");
                        // After the failure alert, the whole main page is replaced with a new
                        // LoginPage.
                        Application.Current.MainPage = new LoginPage();
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception hides the prompt and progress indicator and logs only the message.
                IsEmailMePromptOn = false;
                IsProgressIndicatorOn = false;
                using (FileHelper logging = new FileHelper())
                {
                    logging.WriteText(ex.Message, "SurveyLevelsViewModel/DownloadReport_Tapped");
                }
            }

        }

        /// <summary>
        /// Returns the integer percentage of _Current over _Size, or 0 when either value is zero or
        /// negative. For example, 50 of 200 gives 25. Convert.ToInt32 rounds halves to the nearest
        /// even number, so 1 of 8 (12.5) gives 12.
        /// </summary>
        private int PercentageDownloaded(float _Size, float _Current)
        {
            var tpd = 0;
            if (_Size > 0 && _Current > 0)
            {
                tpd = Convert.ToInt32((_Current / _Size) * 100);
            }
            return tpd;
        }
        private void CloseGeneratedReport_Tapped(object obj)
        {
            // The report and prompt flags and the title are reset before a new AuditPage replaces
            // the main page, with a loading dialog shown first.
            EmailPromptTitle = "How do you want the Report? ";
            IsGeneratedReportOn = false;
            IsEmailMePromptOn = false;
            DialogHelper.ShowLoading("Loading...");
                 Task.Delay(60);
            Application.Current.MainPage = new AuditPage();
        }

        /// <summary>
        /// Only hides the email prompt, leaving the report state as it is.
        /// </summary>
        private void CloseFreeModePrompt_Tapped(object obj)
        {
            IsEmailMePromptOn = false;
        }
        #endregion
        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The null-conditional call means no event is raised when nothing is subscribed. Being
        /// virtual, it lets a derived class change how notifications are raised.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        /// <summary>
        /// update for the sl3 for section "1"
        /// </summary>
        public void UpdateForSL3(SSurvey_LevelMerged _sL3, string _Color)
        {
            // Recolours the level-2 section and the level-1 row above a level-3 item, then copies
            // the item's answer state into the list. The children's colours are read before this
            // item's own update at the end, so the caller must set _sL3.CColor first, as the
            // restore does. Errors are logged by message and swallowed.
            try
            {
                using (LocalDB ctx = new LocalDB())
                {

                    // The parent must be a level-2 item with NTYPE 1 whose OriginNPK equals the
                    // item's NLINK. When the parent is not of that type, nothing is recoloured or
                    // copied.
                    var _Sl2AsSection = DefListOfQuestions.Where(p => p.OriginNPK == _sL3.NLINK && p.SurveyLevel == 2 && p.NTYPE == 1).Select(p => p).FirstOrDefault();
                    if (_Sl2AsSection!=null)
                    {
                        var _Sl1 = DefListOfQuestions.Where(p => p.OriginNPK == _Sl2AsSection.NLINK && p.SurveyLevel == 1).Select(p => p).FirstOrDefault();
                        // If any level-3 child of the section is still "White" or App.Color002,
                        // the section becomes Color002, otherwise Color001. For example, children
                        // coloured Color001, Color001 and "White" make the section Color002.
                        if (DefListOfQuestions.ToList().Where(p => p.NLINK == _Sl2AsSection.OriginNPK && p.SurveyLevel == 3 && (p.CColor == "White" || p.CColor == App.Color002)).Count() > 0)
                        {                        
                                _Sl2AsSection.FlagForRed = false;
                                _Sl2AsSection.CColor = App.Color002;
                                // The section filter above requires NTYPE 1, so both flags set
                                // here come out false.
                                _Sl2AsSection.FlagForBlack =  _Sl2AsSection.NTYPE == 1 ? false : true;
                                _Sl2AsSection.FlagFor_CChoosenColor = _Sl2AsSection.NTYPE == 1 ? false : true;
                                ctx.UpdateSurvey_Levels(_Sl2AsSection);
                                // FirstOrDefault stops at the first item with the section's
                                // OriginNPK, so the colour lambda runs for that item only. The
                                // remove and insert that follow leave the list order unchanged.
                                var section = DefListOfQuestions.Where(p => p.OriginNPK == _Sl2AsSection.OriginNPK).Select(p => { p.CColor = App.Color002;  return p; }).FirstOrDefault();
                                int index = DefListOfQuestions.IndexOf(section);
                                DefListOfQuestions.Remove(section);
                                DefListOfQuestions.Insert(index, section);

                        }
                        else
                        {               

                                _Sl2AsSection.FlagForBlack = false;
                                _Sl2AsSection.FlagForRed = false;
                                _Sl2AsSection.FlagFor_CChoosenColor = _Sl2AsSection.NTYPE == 1 ? false : true;
                                _Sl2AsSection.CColor = App.Color001;
                                ctx.UpdateSurvey_Levels(_Sl2AsSection);
                                var section = DefListOfQuestions.Where(p => p.OriginNPK == _Sl2AsSection.OriginNPK).Select(p => { p.CColor = App.Color001; return p; }).FirstOrDefault();
                                int index = DefListOfQuestions.IndexOf(section);
                                DefListOfQuestions.Remove(section);
                                DefListOfQuestions.Insert(index, section);

                        }


                        // The level-1 row becomes App.Color002 when any of its level-2 sections is
                        // "White" or Color002. Because the section was recoloured just above, the
                        // new section colour feeds into this result.
                        if (DefListOfQuestions.Where(p => p.NLINK == _Sl1.OriginNPK && p.SurveyLevel == 2 && p.NTYPE == 1 && (p.CColor == "White" || p.CColor == App.Color002)).ToList().Count() > 0)
                        {
                                _Sl1.CColor = App.Color002;
                                ctx.UpdateSurvey_Levels(_Sl1);

                                var Level2 = DefListOfQuestions.Where(p => p.OriginNPK == _Sl1.OriginNPK).Select(p => { p.CColor = App.Color002; return p; }).FirstOrDefault();
                                int index = DefListOfQuestions.IndexOf(Level2);
                                DefListOfQuestions.Remove(Level2);
                                DefListOfQuestions.Insert(index, Level2);
                        }
                        else
                        {
                                _Sl1.CColor = App.Color001;
                                ctx.UpdateSurvey_Levels(_Sl1);
                                var Level2 = DefListOfQuestions.Where(p => p.OriginNPK == _Sl1.OriginNPK).Select(p => { p.CColor = App.Color001; return p; }).FirstOrDefault();                        
                                int index = DefListOfQuestions.IndexOf(Level2);
                                DefListOfQuestions.Remove(Level2);
                                DefListOfQuestions.Insert(index, Level2);
                        }

                        //L3 Updating
                        DefListOfQuestions.Where(p => p.NPK == _sL3.NPK).Select(p => { p.CColor = App.Color001; p.CAnswer = _sL3.CAnswer; p.CAnsverShowHide = _sL3.CAnsverShowHide; p.CChoosenColor = _sL3.CChoosenColor; p.FlagFor_CChoosenColor = true;  p.CNote = _sL3.CNote; p.CNoteShowHide = _sL3.CNoteShowHide;
                            // Inside this lambda, each item with the same NPK as _sL3 is marked
                            // answered: its colour becomes Color001, its flags are cleared, and
                            // its answer, note and photo fields are copied from _sL3. The ToList
                            // at the end makes the lambda run for every match.
                            p.FlagForBlack = false; p.FlagForRed = false;
                            p.CPhoto = _sL3.CPhoto; p.PhotoNames = _sL3.PhotoNames; p.PhotoNotes = _sL3.PhotoNotes; p.Photo_Base64For_Img1 = _sL3.Photo_Base64For_Img1;
                            p.Photo_Base64For_Img2 = _sL3.Photo_Base64For_Img2;
                            p.Photo_Base64For_Img3 = _sL3.Photo_Base64For_Img3; p.CPhotoShowHide = _sL3.CPhotoShowHide;
                            p.lOKOn = false;
                            return p; 
                        }).ToList();
                        // _sL3 is taken out and put back at its own index, so the list order stays
                        // as it was.
                        int indexTemp1 = DefListOfQuestions.IndexOf(_sL3);
                        DefListOfQuestions.Remove(_sL3);
                        DefListOfQuestions.Insert(indexTemp1, _sL3);


                    }

                }
            }
            catch (Exception ex)
            {
                using (FileHelper logging = new FileHelper())
                {

                    logging.WriteText(ex.Message, "SurveyLevelsViewModel.cs/UpdateForSL3");

                }

            }


        }

    }
}
