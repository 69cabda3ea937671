/*
 * Checks that a fresh device opens on the activation welcome, and that signing in stores the audit
 * list and the user in LocalDB and then shows the location pick.
 */
using Xunit;

namespace QuaveVan.Tests
{
    public class StartTests
    {
        [Fact]
        public void NewDeviceStartsOnTheActivationWelcome()
        {
            Harness.NewDevice();
            Harness.Start();
            Assert.IsType<View.LoginPage>(Harness.Shown);
            Assert.Contains("Continue as a guest or enter your activation code", Harness.Texts);
        }

        [Fact]
        public void SignInDownloadsTheSetupAndOpensTheLocationPick()
        {
            Harness.SignIn();
            using (var db = new Common.LocalDB())
            {
                Assert.NotEmpty(db.GetAllAuditList());
                Assert.Equal("auditor", db.GetUser().Name);
            }
            Assert.Contains("North Site", Harness.Texts);
        }
    }
}
