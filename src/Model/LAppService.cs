using SQLite;
using System;

namespace QuaveVan.Model
{
    /// <summary>
    /// L app setting.
    /// </summary>
    public class LAppSetting
    {
        /// <summary>
        /// Gets or sets the I.
        /// </summary>
        /// <value>The I.</value>
        [PrimaryKey]
        public int ID { get; set; }

        /// <summary>
        /// Gets or sets the name of the app.
        /// </summary>
        /// <value>The name of the app.</value>
        public string AppTitle { get; set; }

        /// <summary>
        /// Gets or sets the background URL.
        /// </summary>
        /// <value>The background URL.</value>
        public string BackgroundUrl { get; set; }

        /// <summary>
        /// Gets or sets the logo.
        /// </summary>
        /// <value>The logo.</value>
        public byte[] Logo { get; set; }

        /// <summary>
        /// Gets or sets the primary colour.
        /// </summary>
        /// <value>The primary colour.</value>
        public string PrimaryColour { get; set; }

        /// <summary>
        /// Gets or sets the secondary colour.
        /// </summary>
        /// <value>The secondary colour.</value>
        public string SecondaryColour { get; set; }

        /// <summary>
        /// Gets or sets the SyncTime.
        /// </summary>
        /// <value>The SyncTime.</value>
        public DateTime SyncTime { get; set; }

        /// <summary>
        /// SQLite-net names each column after its property, so renaming one of these leaves
        /// existing rows without that value.
        /// </summary>
        public string Ref { get; set; }
        public string Content { get; set; }
        /// <summary>
        /// MaxLenght is the stored column name as spelled, and a different spelling creates a new,
        /// empty column.
        /// </summary>
        public int MaxLenght { get; set; }
        public string Description { get; set; }
        public Boolean IsVerified { get; set; }
    }

    /// <summary>
    /// L app setting.
    /// </summary>
    public class LAppSettings
    {
        /// <summary>
        /// Gets or sets the I.
        /// </summary>
        /// <value>The I.</value>
        [PrimaryKey]
        public int ID { get; set; }

        /// <summary>
        /// Gets or sets the name of the app.
        /// </summary>
        /// <value>The name of the app.</value>
        public string AppTitle { get; set; }

        /// <summary>
        /// Gets or sets the background URL.
        /// </summary>
        /// <value>The background URL.</value>
        public string BackgroundUrl { get; set; }

        /// <summary>
        /// Gets or sets the logo.
        /// </summary>
        /// <value>The logo.</value>
        public byte[] Logo { get; set; }

        /// <summary>
        /// Gets or sets the primary colour.
        /// </summary>
        /// <value>The primary colour.</value>
        public string PrimaryColour { get; set; }

        /// <summary>
        /// Gets or sets the secondary colour.
        /// </summary>
        /// <value>The secondary colour.</value>
        public string SecondaryColour { get; set; }

        /// <summary>
        /// Gets or sets the SyncTime.
        /// </summary>
        /// <value>The SyncTime.</value>
        public DateTime SyncTime { get; set; }

        /// <summary>
        /// LAppSettings is a separate table from LAppSetting because the table name follows the
        /// class name, so these columns are repeated there.
        /// </summary>
        public string Ref { get; set; }
        public string Content { get; set; }
        public int MaxLenght { get; set; }
        public string Description { get; set; }
        public Boolean IsVerified { get; set; }

        /// <summary>
        /// Only this class holds the sign-in flags and the access code, so rows read through
        /// LAppSetting carry none of them.
        /// </summary>
        public Boolean IsAzureSSO { get; set; }
        public Boolean IsSignedByAzureSSO { get; set; }
        /// <summary>
        /// The Azure and Workday flags are independent columns, and nothing here prevents both from
        /// being set.
        /// </summary>
        public Boolean IsSignedByWorkDayAssertion { get; set; }

        public string AccessCode { get; set; }

        /// <summary>
        /// The web service version the downloaded set-up belongs to; another version clears it.
        /// </summary>
        public string WSVersion { get; set; }
    }
}
