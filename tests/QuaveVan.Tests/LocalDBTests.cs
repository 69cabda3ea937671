/*
 * Exercises LocalDB directly on its SQLite store, opening one LocalDB per fact in a using block so
 * it is disposed at the end. The facts cover the offline credential lookup, the purge of old sent
 * audits together with their child rows, the row-by-row update of a tier list, and the choice of
 * stored service address.
 */
using System;
using System.Linq;
using QuaveVan.Common;
using QuaveVan.Model;
using Xunit;

namespace QuaveVan.Tests
{
    /// <summary>The LocalDB rules the jobs rest on, on a real SQLite file.</summary>
    public class LocalDBTests
    {
        /// <summary>
        /// xUnit builds a new instance of the class for every fact, so Harness.NewDevice runs
        /// before each one.
        /// </summary>
        public LocalDBTests() => Harness.NewDevice();

        [Fact]
        public void OfflineCredentialCheckMatchesNameAndPasswordOnly()
        {
            using (var db = new LocalDB())
            {
                db.AddUser(new LUser { UserID = 7, Name = "auditor", Password = "Password1", cDisplay_name = "Test Auditor" });
                // The right name and password give back the stored row, here UserID 7.
                Assert.Equal(7, db.CheckUserLocaly("auditor", "Password1").UserID);
                // "password1" differs from the stored "Password1" only in case, and it still gives
                // null, so the match is case-sensitive.
                Assert.Null(db.CheckUserLocaly("auditor", "password1"));
                Assert.Null(db.CheckUserLocaly("someone", "Password1"));
            }
        }

        [Fact]
        public void PurgeOfSentAuditsTakesOnlyOldSentOnesWithTheirRows()
        {
            using (var db = new LocalDB())
            {
                // Only this row is both sent ("S") and older than the 7 days passed below. The
                // recent row is too new, and the waiting row has the wrong status despite its age.
                var old = new LSaved_Audit { Status = "S", SendDateTime = DateTime.Now.AddDays(-8) };
                var recent = new LSaved_Audit { Status = "S", SendDateTime = DateTime.Now.AddHours(-1) };
                var waiting = new LSaved_Audit { Status = "N", SendDateTime = DateTime.Now.AddDays(-8) };
                db.AddLSaved_Audits(old); db.AddLSaved_Audits(recent); db.AddLSaved_Audits(waiting);
                // old.npk is read after AddLSaved_Audits, so the add has to fill the key back into
                // the object. The child rows link to it through nlink.
                db.AddLSaved_Results(new LSaved_Result { nlink = old.npk });
                db.AddLSaved_PrePosts(new LSaved_PrePost { nlink = old.npk });

                Assert.Equal("OK", db.DeleteOldAudits("S", 7));

                var left = db.GetAllLSaved_Audits().Select(a => a.npk).ToList();
                Assert.DoesNotContain(old.npk, left);
                Assert.Contains(recent.npk, left);
                Assert.Contains(waiting.npk, left);
                // The purge also takes the result and pre/post rows whose nlink points at the
                // removed audit.
                Assert.DoesNotContain(db.GetAllLSaved_Results(), r => r.nlink == old.npk);
                Assert.DoesNotContain(db.GetAllLSaved_PrePosts(), p => p.nlink == old.npk);
            }
        }

        [Fact]
        public void AListOfLocationsIsUpdatedRowByRow()
        {
            using (var db = new LocalDB())
            {
                db.AddLocation01List(new[] { new LAPP_TIER01 { NPK = 1, FIELD01 = "North" }, new LAPP_TIER01 { NPK = 2, FIELD01 = "South" } });
                var sites = db.GetAll_LAPP_Tier01().ToList();
                sites.ForEach(l => l.FIELD01 += " Site");
                // Each edited row in the list is written back, so both names change, not just the
                // first.
                db.UpdateLocations01(sites);
                Assert.Equal(new[] { "North Site", "South Site" }, db.GetAll_LAPP_Tier01().OrderBy(l => l.NPK).Select(l => l.FIELD01));
            }
        }

        [Fact]
        public void StoredServiceAddressIsTheFirstNonEmptyOne()
        {
            using (var db = new LocalDB())
            {
                // With no rows stored, GetServiceAdress still returns an object, and only its
                // Address is null.
                Assert.Null(db.GetServiceAdress().Address);
                // The blank address is skipped. Of the two non-empty ones, the first added wins,
                // so insertion order decides.
                db.AddServiceSetting(new ServiceSetting { Address = "", Name = "blank" });
                db.AddServiceSetting(new ServiceSetting { Address = "http://127.0.0.1:5080/api/", Name = "first" });
                db.AddServiceSetting(new ServiceSetting { Address = "http://127.0.0.1:5081/api/", Name = "second" });
                Assert.Equal("first", db.GetServiceAdress().Name);
            }
        }
    }
}
