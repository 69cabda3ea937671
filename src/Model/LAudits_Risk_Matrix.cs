using SQLite;

namespace QuaveVan.Model
{
    /// <summary>
    /// L audits_ risk_ matrix.
    /// </summary>
    public class LAudits_Risk_Matrix
    {
        /// <summary>
        /// Gets or sets the npk.
        /// </summary>
        /// <value>The npk.</value>
        [PrimaryKey, AutoIncrement]
        public int npk { get; set; }

        /// <summary>
        /// Gets or sets the audit npk.
        /// </summary>
        /// <value>The audit npk.</value>
        public int nAuditNpk { get; set; }

        /// <summary>
        /// Gets or sets the severity.
        /// </summary>
        /// <value>The severity.</value>
        public int nSeverity { get; set; }

        /// <summary>
        /// Gets or sets the likelihood.
        /// </summary>
        /// <value>The likelihood.</value>
        public int nLikelihood { get; set; }

        /// <summary>
        /// Gets or sets the risk.
        /// </summary>
        /// <value>The risk.</value>
        public string cRisk { get; set; }

        /// <summary>
        /// Gets or sets the color.
        /// </summary>
        /// <value>The color.</value>
        public string Color { get; set; }

        /// <summary>
        /// Gets or sets the color text.
        /// </summary>
        /// <value>The color text.</value>
        public string ColorText { get; set; }
    }
}
