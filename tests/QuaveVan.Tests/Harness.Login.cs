using System.IO;
using System.Text.Json.Nodes;
using QuaveVan.Model;

namespace QuaveVan.Tests
{
    public static partial class Harness
    {
        /// <summary>What the web service stand-in keeps of one kind of upload, by the key it returned.</summary>
        public static JsonObject Uploads(string kind) =>
            JsonNode.Parse(File.ReadAllText(Web.StorePath))["Uploads"][kind]?.AsObject() ?? new JsonObject();

        /// <summary>Picks the entry of this keyword in the hidden menu's list, as a person taps it.</summary>
        public static void Choose(string keyword) => ChooseRow<LMenu>("ListViewFor_Menu", m => m.Keyword == keyword, select: true);
    }
}
