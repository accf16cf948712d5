/*
 * Tests ApiService.GetPresentationLinkbaseTree, which keeps the tree in linkbase.paf. With no
 * saved file it fetches the tree from the API, orders role types by English label and saves them.
 * With a saved file it returns that tree. When the request fails it returns an empty tree and
 * saves nothing.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Torrora.Platform.Models.DataModels;
using Torrora.Platform.Services;
using Xunit;

namespace Torrora.Platform.Tests
{
    public class LinkbaseTests
    {
        private static readonly string LinkbaseFile = Path.Combine(AddInHost.DataFolder, "DorneLor", "linkbase.paf");

        public LinkbaseTests()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(LinkbaseFile));
            File.Delete(LinkbaseFile);
        }

        [Fact]
        public async Task TreeComesOrderedByEnglishLabelAndIsSaved()
        {
            AddInHost.StartSignedIn("anna@example.com", "Tagging-2026");

            var tree = await ApiService.GetPresentationLinkbaseTree();

            // The first eight characters of each English label are the bracketed role number, so
            // this checks the sort order.
            Assert.Equal(new[] { "[110000]", "[210000]", "[320000]" }, tree.RoleTypes.Select(r => r.EnglishLabel.Substring(0, 8)));
            var dimension = tree.RoleTypes.First().Items[0].Children[1];
            Assert.Equal("xbrldt:dimensionItem", dimension.ElementDetail.SubstitutionGroup);
            Assert.Equal("ifrs-full:SeparateMember", dimension.Children[0].Children[0].ElementDetail.Name);
            // The saved file holds the same three role types that were returned.
            Assert.Equal(3, JsonConvert.DeserializeObject<LinkbaseTree>(File.ReadAllText(LinkbaseFile)).RoleTypes.Count());
        }

        [Fact]
        public async Task SavedTreeIsUsedWithoutAskingTheApi()
        {
            // A saved session signs the add-in in without a password, unlike StartSignedIn.
            AddInHost.Start(AddInHost.ValidSession());
            var saved = new LinkbaseTree { RoleTypes = new[] { new RoleType { DefinitionLabels = { new DefinitionLabel { Language = "en", Label = "Saved" } } } } };
            File.WriteAllText(LinkbaseFile, JsonConvert.SerializeObject(saved));

            var tree = await ApiService.GetPresentationLinkbaseTree();

            Assert.Equal("Saved", tree.RoleTypes.Single().EnglishLabel);
        }

        [Fact]
        public async Task FailedRequestGivesEmptyTree()
        {
            AddInHost.StartApi();
            // Signing in from the saved session instead of through the API is what makes the tree
            // request fail here.
            AddInHost.Start(AddInHost.ValidSession());

            var tree = await ApiService.GetPresentationLinkbaseTree();

            Assert.Empty(tree.RoleTypes);
            // Nothing is saved after a failure, so a later call fetches the tree again.
            Assert.False(File.Exists(LinkbaseFile));
        }
    }
}
