using SQLite;

namespace QuaveVan.Model
{
    /// <summary>
    /// L Control Answer.
    /// </summary>
    public class LControlAnswer
    {
        /// <summary>
        /// Gets or sets the npk.
        /// </summary>
        /// <value>The npk.</value>
        [PrimaryKey]
        public int npk { get; set; }

        /// <summary>
        /// Gets or sets the nlink.
        /// </summary>
        /// <value>The nlink.</value>
        public int? nlink { get; set; }

        /// <summary>
        /// Gets or sets the cdesc.
        /// </summary>
        /// <value>The cdesc.</value>
        public string cdesc { get; set; }

        /// <summary>
        /// Gets or sets the lon.
        /// </summary>
        /// <value>The lon.</value>
        public bool? lon { get; set; }

        /// <summary>
        /// Gets or sets the token.
        /// </summary>
        /// <value>The token.</value>
        public int? token { get; set; }
    }
}
