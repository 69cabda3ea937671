/*
 * Holds the signed-in user as a SQLite row. Its table key id is separate from the service's
 * UserID. Every public property here is stored as a column.
 */
using System;
using SQLite;

namespace QuaveVan.Model
{
    /// <summary>
    /// The signed-in user: the Login reply of the web service and the one row of the local LUser table.
    /// </summary>
    public class LUser
    {
        /// <summary>
        /// Assigned by SQLite when a row with id 0 is inserted, so it says nothing about the
        /// service's user.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }
        public int UserID { get; set; }
        public string Name { get; set; }
        public string Password { get; set; }
        public string cDisplay_name { get; set; }
        public string OldDisplay_name { get; set; }
        public bool ISurveys_On { get; set; }
        public string UserNotify { get; set; }
        public string Rules { get; set; }
        public bool IsAutoLogoutTimerOn { get; set; }
        public string AzureId { get; set; }
        /// <summary>
        /// The nullable members stay null when no value was given, which differs from false or
        /// zero.
        /// </summary>
        public DateTime? EntegrationTime { get; set; }
        public bool? Ltiers_on { get; set; }
        public int? nOverrideEndTier { get; set; }
        /// <summary>
        /// Not nullable, so it reads DateTime.MinValue until set.
        /// </summary>
        public DateTime dUpdated { get; set; }
        public bool IsGuest { get; set; }
        public bool RememberMe { get; set; }
        public bool RemindMe { get; set; }
        public string title { get; set; }
        public string subtitle { get; set; }
    }
}
