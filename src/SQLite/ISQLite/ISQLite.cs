using SQLite;

namespace QuaveVan.SQLite.ISQLite
{
    /// <summary>
    /// Platform projects supply the connection so shared code stays free of per-platform file
    /// paths.
    /// </summary>
    public interface ISQLite
    {
        /// <summary>
        /// The global:: prefix is needed because the enclosing QuaveVan.SQLite namespace would
        /// otherwise shadow the SQLite library namespace.
        /// </summary>
        global::SQLite.SQLiteConnection GetConnection();
    }
}
