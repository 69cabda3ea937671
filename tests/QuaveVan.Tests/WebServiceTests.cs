using System.Threading.Tasks;
using QuaveVan.Common;
using Xunit;

namespace QuaveVan.Tests
{
    /// <summary>The web service stand-in, reached through the app's own ServicesManager.</summary>
    public class WebServiceTests
    {
        [Fact]
        public async Task SignInThroughUserLoginChecksThePassword()
        {
            Harness.StartBehindActivation();
            // The setup download reads the credentials the user typed on the login page.
            Harness.Type("EntryFor_Username", "auditor");
            Harness.Type("EntryFor_Password", "Password1");

            var wrong = await new ServicesManager().UserLogin("auditor", "password1", false, "", false);
            Assert.Equal(0, wrong.id);

            var right = await new ServicesManager().UserLogin("auditor", "Password1", false, "", false);
            Assert.True(right.id > 0);
            Assert.Equal("Test Auditor", right.cDisplay_name);
        }
    }
}
