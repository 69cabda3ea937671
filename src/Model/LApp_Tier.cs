using System;
using SQLite;

namespace QuaveVan.Model
{
    /// <summary>
    /// L app tier01.
    /// </summary>
    public class LAPP_TIER01
    {
        /// <summary>
        /// Gets or sets the npk.
        /// </summary>
        /// <value>The npk.</value>
        [PrimaryKey]
        public int NPK { get; set; }

        /// <summary>
        /// Gets or sets the origin npk.
        /// </summary>
        /// <value>The origin npk.</value>
        public int OriginNpk { get; set; }

        /// <summary>
        /// Gets or sets the field01.
        /// </summary>
        /// <value>The field01.</value>
        public string FIELD01 { get; set; }

        /// <summary>
        /// Gets or sets the field02.
        /// </summary>
        /// <value>The field02.</value>
        public string FIELD02 { get; set; }

        /// <summary>
        /// Gets or sets the tupdatedtime.
        /// </summary>
        /// <value>The tupdatedtime.</value>
        public DateTime TUPDATE_DTIME { get; set; }

        /// <summary>
        /// Gets or sets the image visibility.
        /// </summary>
        /// <value>The image visibility.</value>
        public bool IsImageVisible { get; set; }

        /// <summary>
        /// What this level is called (site, department, ...).
        /// </summary>
        public string TBL_LEVELNAME { get; set; }
    }

    /// <summary>
    /// L app tier02.
    /// </summary>
    public class LAPP_TIER02
    {
        /// <summary>
        /// Gets or sets the npk.
        /// </summary>
        /// <value>The npk.</value>
        [PrimaryKey]
        public int NPK { get; set; }

        /// <summary>
        /// Gets or sets the origin npk.
        /// </summary>
        /// <value>The origin npk.</value>
        public int OriginNpk { get; set; }

        /// <summary>
        /// Gets or sets the nlink.
        /// </summary>
        /// <value>The nlink.</value>
        public int NLINK { get; set; }

        /// <summary>
        /// Gets or sets the field01.
        /// </summary>
        /// <value>The field01.</value>
        public string FIELD01 { get; set; }

        /// <summary>
        /// Gets or sets the field02.
        /// </summary>
        /// <value>The field02.</value>
        public string FIELD02 { get; set; }

        /// <summary>
        /// Gets or sets the tupdatedtime.
        /// </summary>
        /// <value>The tupdatedtime.</value>
        public DateTime TUPDATE_DTIME { get; set; }

        /// <summary>
        /// Gets or sets the image visibility.
        /// </summary>
        /// <value>The image visibility.</value>
        public bool IsImageVisible { get; set; }
    }

    /// <summary>
    /// L app tier03.
    /// </summary>
    public class LAPP_TIER03
    {
        /// <summary>
        /// Gets or sets the npk.
        /// </summary>
        /// <value>The npk.</value>
        [PrimaryKey]
        public int NPK { get; set; }

        /// <summary>
        /// Gets or sets the origin npk.
        /// </summary>
        /// <value>The origin npk.</value>
        public int OriginNpk { get; set; }

        /// <summary>
        /// Gets or sets the nlink.
        /// </summary>
        /// <value>The nlink.</value>
        public int NLINK { get; set; }

        /// <summary>
        /// Gets or sets the field01.
        /// </summary>
        /// <value>The field01.</value>
        public string FIELD01 { get; set; }

        /// <summary>
        /// Gets or sets the field02.
        /// </summary>
        /// <value>The field02.</value>
        public string FIELD02 { get; set; }

        /// <summary>
        /// Gets or sets the tupdatedtime.
        /// </summary>
        /// <value>The tupdatedtime.</value>
        public DateTime TUPDATE_DTIME { get; set; }

        /// <summary>
        /// Gets or sets the image visibility.
        /// </summary>
        /// <value>The image visibility.</value>
        public bool IsImageVisible { get; set; }
    }
}
