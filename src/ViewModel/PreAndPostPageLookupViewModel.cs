/*
 * Holds selectable audit setup lookup rows and builds a second list of new entries, each with a
 * cloned Data and the same Selected flag.
 */
using QuaveVan.Model;
using System.Collections.Generic;

namespace QuaveVan.ViewModel
{
    public class PreAndPostPageLookupViewModel
    {

        public PreAndPostPageLookupViewModel(List<SelectableData<Lweb_audit_setup_lookup>> data)
        {
            DataList = data;
        }
        /// <summary>
        /// Leaves DataList null, so it must be set before GetNewData is called.
        /// </summary>
        public PreAndPostPageLookupViewModel()
        {
        }

        public List<SelectableData<Lweb_audit_setup_lookup>> DataList { get; set; }

        public List<SelectableData<Lweb_audit_setup_lookup>> GetNewData()
        {
            var newlist = new List<SelectableData<Lweb_audit_setup_lookup>>();
            foreach (var item in DataList)
            {
                // Each entry is a new wrapper, so changing its Selected flag leaves DataList
                // unchanged.
                newlist.Add(new SelectableData<Lweb_audit_setup_lookup>
                {
                    Data = item.Data.Clone(),
                    Selected = item.Selected
                });
            }
            return newlist;
        }
    }
}
