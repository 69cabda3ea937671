using SQLite;

namespace QuaveVan.Model
{
    /// <summary>
    /// L captions.
    /// </summary>
    public class LCaptions
    {
        /// <summary>
        /// Gets or sets the ID.
        /// </summary>
        /// <value>The ID.</value>
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        /// <summary>
        /// Gets or sets the location01 caption.
        /// </summary>
        /// <value>The location01 caption.</value>
        public string Location1Caption { get; set; }

        /// <summary>
        /// Gets or sets the location02 caption.
        /// </summary>
        /// <value>The location02 caption.</value>
        public string Location2Caption { get; set; }

        /// <summary>
        /// Gets or sets the location03 caption.
        /// </summary>
        /// <value>The location03 caption.</value>
        public string Location3Caption { get; set; }
    }
}
