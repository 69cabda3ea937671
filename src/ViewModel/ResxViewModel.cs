using System.Collections.Generic;
using QuaveVan.Common;
using QuaveVan.Model;

namespace QuaveVan.ViewModel
{
    /// <summary>
    /// The downloaded resource texts (Ref and Content pairs) that pages use for their labels.
    /// </summary>
    public class ResxViewModel
    {
        public List<LAppSetting> ResxList { get; set; }

        public ResxViewModel()
        {
            using (LocalDB ctx = new LocalDB())
            {
                ResxList = ctx.GetResxList();
            }
        }
    }
}
