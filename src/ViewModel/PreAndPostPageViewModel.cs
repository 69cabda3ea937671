using System.Collections.Generic;
using System.Collections.ObjectModel;
using QuaveVan.Model;

namespace QuaveVan.ViewModel
{
    /// <summary>
    /// Pre/post question page model. The bar colour, risk lists, guidance and the audit note and
    /// photo commands come from SurveyLevelsViewModel built as the summary builds it (no restore
    /// of a saved audit); Items holds the questions the page shows.
    /// </summary>
    public class PreAndPostPageViewModel : SurveyLevelsViewModel
    {
        private ObservableCollection<Lweb_audit_setup_question> _Items { get; set; }
        public ObservableCollection<Lweb_audit_setup_question> Items { get => _Items; set { _Items = value; OnPropertyChanged("Items"); } }

        public PreAndPostPageViewModel()
        { }

        public PreAndPostPageViewModel(List<Lweb_audit_setup_question> _questions, bool _isPrePost) : base(NavParams.AuditNpk, NavParams.NToken, false, true)
        {
            Items = new ObservableCollection<Lweb_audit_setup_question>(_questions);
        }
    }
}
