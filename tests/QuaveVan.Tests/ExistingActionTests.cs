using System.Linq;
using Xamarin.Forms;
using Xunit;
using Xunit.Abstractions;

namespace QuaveVan.Tests
{
    public class ExistingActionTests
    {
        readonly ITestOutputHelper output;
        public ExistingActionTests(ITestOutputHelper output) { this.output = output; }

        [Fact]
        public void Explore()
        {
            Harness.SignIn();
            output.WriteLine(Harness.Texts);
        }
    }
}
