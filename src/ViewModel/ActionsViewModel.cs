/*
 * Builds the bindable model of the action page. It takes the audit-wide state from
 * SurveyLevelsViewModel and adds the actions of the current question, plus the flags and button
 * titles the page switches. The numbered constructor reads NavParams.AuditNpk, NToken and SLNpk,
 * so these must already hold the current audit and question when it runs. Each change is announced
 * through OnPropertyChanged under the public property's name.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;
using QuaveVan.Common;
using QuaveVan.Model;

namespace QuaveVan.ViewModel
{
    /// <summary>
    /// Action page model. The bar colour, risk lists, guidance and the audit note and photo
    /// commands come from SurveyLevelsViewModel built as the summary builds it (no restore of a
    /// saved audit); ActionList holds the level-2 or level-3 actions of the chosen question.
    /// </summary>
    public class ActionsViewModel : SurveyLevelsViewModel
    {
        /// <summary>
        /// Assigning a new collection through ActionList tells the page to rebind. Adding or
        /// removing rows in the existing collection is announced by the ObservableCollection
        /// itself, without this notification.
        /// </summary>
        private ObservableCollection<LSurvey_LevelsActionsMerged> _ActionList { get; set; }
        public ObservableCollection<LSurvey_LevelsActionsMerged> ActionList { get => _ActionList; set { _ActionList = value; OnPropertyChanged("ActionList"); } }
        private string _BtnTitleForActionBy { get; set; }
        public string BtnTitleForActionBy { get => _BtnTitleForActionBy; set { _BtnTitleForActionBy = value; OnPropertyChanged("BtnTitleForActionBy"); } }
        private string _BtnTitleForDueDate { get; set; }
        public string BtnTitleForDueDate { get => _BtnTitleForDueDate; set { _BtnTitleForDueDate = value; OnPropertyChanged("BtnTitleForDueDate"); } }
        private bool _IsActionByOn { get; set; }
        public bool IsActionByOn { get => _IsActionByOn; set { _IsActionByOn = value; OnPropertyChanged("IsActionByOn"); } }
        private bool _IsCaptionEditorOn { get; set; }
        public bool IsCaptionEditorOn { get => _IsCaptionEditorOn; set { _IsCaptionEditorOn = value; OnPropertyChanged("IsCaptionEditorOn"); } }
        private bool _IsCompleteOnSiteOn { get; set; }
        public bool IsCompleteOnSiteOn { get => _IsCompleteOnSiteOn; set { _IsCompleteOnSiteOn = value; OnPropertyChanged("IsCompleteOnSiteOn"); } }
        private bool _IsDisplayOnlySelectedActionOn { get; set; }
        public bool IsDisplayOnlySelectedActionOn { get => _IsDisplayOnlySelectedActionOn; set { _IsDisplayOnlySelectedActionOn = value; OnPropertyChanged("IsDisplayOnlySelectedActionOn"); } }
        private bool _IsDueDateOn { get; set; }
        public bool IsDueDateOn { get => _IsDueDateOn; set { _IsDueDateOn = value; OnPropertyChanged("IsDueDateOn"); } }
        private bool _IsEditableIconOn { get; set; }
        public bool IsEditableIconOn { get => _IsEditableIconOn; set { _IsEditableIconOn = value; OnPropertyChanged("IsEditableIconOn"); } }
        private bool _IsListOfActionByOn { get; set; }
        public bool IsListOfActionByOn { get => _IsListOfActionByOn; set { _IsListOfActionByOn = value; OnPropertyChanged("IsListOfActionByOn"); } }
        private bool _IsListOfDueDateOn { get; set; }
        public bool IsListOfDueDateOn { get => _IsListOfDueDateOn; set { _IsListOfDueDateOn = value; OnPropertyChanged("IsListOfDueDateOn"); } }
        private bool _IsNew { get; set; }
        public bool IsNew { get => _IsNew; set { _IsNew = value; OnPropertyChanged("IsNew"); } }
        private bool _IsNewActionByOn { get; set; }
        public bool IsNewActionByOn { get => _IsNewActionByOn; set { _IsNewActionByOn = value; OnPropertyChanged("IsNewActionByOn"); } }
        private bool _IsNewActionOn { get; set; }
        public bool IsNewActionOn { get => _IsNewActionOn; set { _IsNewActionOn = value; OnPropertyChanged("IsNewActionOn"); } }
        private bool _IsNewDueDateOn { get; set; }
        public bool IsNewDueDateOn { get => _IsNewDueDateOn; set { _IsNewDueDateOn = value; OnPropertyChanged("IsNewDueDateOn"); } }
        private string _ValueForDisplayOnlySelectedAction { get; set; }
        public string ValueForDisplayOnlySelectedAction { get => _ValueForDisplayOnlySelectedAction; set { _ValueForDisplayOnlySelectedAction = value; OnPropertyChanged("ValueForDisplayOnlySelectedAction"); } }

        /// <summary>
        /// Runs the base class's parameterless constructor and nothing else, so ActionList stays
        /// null and no actions are loaded.
        /// </summary>
        public ActionsViewModel()
        { }

        /// <summary>
        /// _QuestionLevel picks the table. Levels 2 and 3 read that level's action rows, and any
        /// other value gives an empty list. Only rows whose NLINK equals NavParams.SLNpk are kept.
        /// For example, level 3 with SLNpk 42 lists only the level-3 actions linked to 42.
        /// </summary>
        public ActionsViewModel(int _QuestionLevel) : base(NavParams.AuditNpk, NavParams.NToken, false, true)
        {
            // The rows are copied into new objects before the context is disposed, so edits to
            // ActionList rows do not change the objects the query returned.
            using (LocalDB ctx = new LocalDB())
            {
                // The level tables share the merged row's column names, so each row is copied
                // across by name. Only levels 2 and 3 have actions.
                var actions = _QuestionLevel == 2 ? JsonConvert.SerializeObject(ctx.GetAllSurvey_Level2_Actions().Where(p => p.NLINK == NavParams.SLNpk).ToList())
                    : _QuestionLevel == 3 ? JsonConvert.SerializeObject(ctx.GetAllSurvey_Level3_Actions().Where(p => p.NLINK == NavParams.SLNpk).ToList())
                    : "[]";
                // Json.NET matches names regardless of case and skips columns the merged type
                // lacks. Merged properties with no matching column keep their defaults. The "[]"
                // case gives an empty collection rather than null, so the page binds to no rows.
                ActionList = JsonConvert.DeserializeObject<ObservableCollection<LSurvey_LevelsActionsMerged>>(actions);
            }
        }
    }
}
