using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;

namespace QuaveVan.Model
{
    /// <summary>
    /// Where the user is in an audit: the audit, the chosen location and the question being answered.
    /// SaveNavParams keeps this place so that an audit broken off can be taken up again after a restart.
    /// </summary>
    public static class NavParams
    {
        const string SavedKey = "NavParams";

        public static int AuditNpk { get; set; }
        public static string AuditTitle { get; set; }
        public static string AuditNotes { get; set; }
        public static DateTime? AuditStartTime { get; set; }
        public static int LocationLevel { get; set; }
        public static int Ltier01 { get; set; }
        public static int Ltier02 { get; set; }
        public static int Ltier03 { get; set; }
        public static bool Ltier01On { get; set; }
        public static bool Ltier02On { get; set; }
        public static bool Ltier03On { get; set; }
        public static string T1_FIELD02 { get; set; }
        public static string T2_FIELD02 { get; set; }
        public static string T3_FIELD02 { get; set; }
        public static int SLNpk { get; set; }
        public static int SLvl { get; set; }
        public static int SL1_NPK { get; set; }
        public static int SL2_NPK { get; set; }
        public static int SL3_NPK { get; set; }
        public static string ChoosenAnswer { get; set; }
        public static string ChoosenAnswerColor { get; set; }
        public static bool IsQRPerson { get; set; }
        public static bool LBA { get; set; }
        public static bool HHunter { get; set; }
        public static string InOut { get; set; }
        public static int SelectedEventID { get; set; }
        public static int IncrementChecker { get; set; }
        public static int NToken { get; set; }
        public static int UserNlink { get; set; }

        /// <summary>The key of the chosen location at its level (null when no level is chosen).</summary>
        public static int? LocationNPK => LocationLevel == 1 ? Ltier01 : LocationLevel == 2 ? Ltier02 : LocationLevel == 3 ? Ltier03 : (int?)null;

        static IEnumerable<System.Reflection.PropertyInfo> Saved => typeof(NavParams).GetProperties().Where(p => p.CanWrite);

        public static void SaveNavParams()
        {
            Preferences.Set(SavedKey, JsonConvert.SerializeObject(Saved.ToDictionary(p => p.Name, p => p.GetValue(null))));
        }

        /// <summary>Puts back the place last saved; true when there was one.</summary>
        public static bool LoadNavParams()
        {
            string saved = Preferences.Get(SavedKey, null);
            if (string.IsNullOrEmpty(saved))
            {
                return false;
            }
            var values = JsonConvert.DeserializeObject<Dictionary<string, JToken>>(saved);
            foreach (var p in Saved.Where(p => values.ContainsKey(p.Name)))
            {
                p.SetValue(null, values[p.Name].ToObject(p.PropertyType));
            }
            return true;
        }

        public static void ClearSavedNavParams()
        {
            Preferences.Remove(SavedKey);
        }
    }
}
