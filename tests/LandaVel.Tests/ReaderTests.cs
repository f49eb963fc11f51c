/*
 * Reads each reader through Site.Read and checks the JSON sent for the site's known items: which
 * items come, their order and count, URLs, MIME types, image sizes and fields. Ids that are
 * missing, unpublished or of the wrong kind must give the errors body with code 500. Nodes
 * flattens the item tree so nested children count and can be found by id.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LandaVel.Tests
{
    public class ReaderTests
    {
        private readonly Site _site = new Site();

        /// <summary>
        /// Depth first, each item before its children; a children entry that is null or missing
        /// counts as an empty list.
        /// </summary>
        private static IEnumerable<JToken> Nodes(JToken items) => items.SelectMany(item => new[] { item }.Concat(Nodes(item["children"] as JArray ?? new JArray())));

        private static string[] Names(JToken body) => Nodes(body["items"]).Select(node => (string)node["name"]).ToArray();

        private static void AssertError(JToken body, string message)
        {
            Assert.Equal("500 Internal Error", (string)body["errors"][0]["code"]);
            Assert.Contains(message, (string)body["errors"][0]["message"]);
        }

        [Fact]
        public async Task Content_SendsThePublishedPageTreeFromTheRoot()
        {
            var body = await _site.Read("en/content");

            var names = Names(body);
            // The order is the tree walked depth first from the root, and itemCount counts every
            // nested item, not only the top ones.
            Assert.Equal(new[] { "Root", "Global Assets", "Images", "Content Assets", "Start", "About Us", "Team", "Careers", "News" }, names);
            Assert.Equal(names.Length, (int)body["itemCount"]);
            var careers = Nodes(body["items"]).Single(node => (int)node["id"] == 9);
            // The path follows ContentStore.GetUrl: the names of Careers and its ancestors below
            // the root, lower-cased with spaces as hyphens, after /en/, with a closing slash
            // because Careers is a page.
            Assert.Equal("http://site.test/en/start/about-us/team/careers/", (string)careers["url"]);
        }

        [Fact]
        public async Task Content_CutAtNumLevels_MarksCutChildrenWithAnEmptyList()
        {
            var body = await _site.Read("en/content/5/1");

            Assert.Equal(new[] { "Start", "About Us", "News" }, Names(body));
            Assert.Equal(3, (int)body["itemCount"]);
            var children = body["items"][0]["children"];
            // About Us has children (Team) that the one-level cut leaves out, sent as an empty
            // list; News, which has none, sends null.
            Assert.Empty(children[0]["children"]);
            Assert.Equal(JTokenType.Null, children[1]["children"].Type);
            Assert.Equal(new[] { "Start" }, Names(await _site.Read("en/content/5/0")));
        }

        [Theory]
        [InlineData("en/content/99")]
        [InlineData("en/content/12")]
        [InlineData("en/content/10")]
        public async Task Content_MissingMediaOrUnpublishedRoot_GivesTheErrorsBody(string path)
        {
            AssertError(await _site.Read(path), "was not found in English, is media or is not yet published.");
        }

        [Fact]
        public async Task Media_WithoutRoot_SendsSiteAssetsThenContentAssets()
        {
            var body = await _site.Read("en/media/all");

            Assert.Equal(new[] { "Global Assets", "Content Assets" }, body["items"].Select(item => (string)item["name"]));
            // Two top folders but eight items in all, counting everything nested under them.
            Assert.Equal(8, (int)body["itemCount"]);
            var nodes = Nodes(body["items"]).ToList();
            // Items 11 (the Images folder) and 16 send a null mimeType, while the media item 15
            // sends its own.
            Assert.Equal(JTokenType.Null, nodes.Single(node => (int)node["id"] == 11)["mimeType"].Type);
            Assert.Equal(JTokenType.Null, nodes.Single(node => (int)node["id"] == 16)["mimeType"].Type);
            Assert.Equal("image/png", (string)nodes.Single(node => (int)node["id"] == 15)["mimeType"]);
        }

        [Theory]
        [InlineData("^image", "image/png")]
        [InlineData("-video", "image/png,application/pdf")]
        [InlineData("all", "image/png,application/pdf,video/mp4")]
        public async Task Media_MimeTypeModes_KeepOnlyTheMatchingMedia(string mimeTypes, string kept)
        {
            // The mode is escaped because it goes in the path; 11 is the Images folder, whose kept
            // media come back as its children.
            var body = await _site.Read($"en/media/{System.Uri.EscapeDataString(mimeTypes)}/11");

            var media = body["items"][0]["children"];
            Assert.Equal(kept.Split(','), media.Select(item => (string)item["mimeType"]));
            // The folder plus the media it kept: 2, 3 and 4 for the three rows.
            Assert.Equal(media.Count() + 1, (int)body["itemCount"]);
        }

        [Fact]
        public async Task MediaWithMetadata_SendsOnlyTheGivenFolderWithImageSizes()
        {
            var body = await _site.Read("en/media-with-metadata/%5Eimage/11");

            Assert.Equal(new[] { "Images", "logo.png" }, Names(body));
            var logo = body["items"][0]["children"][0];
            Assert.Equal(40, (int)logo["width"]);
            Assert.Equal(30, (int)logo["height"]);
        }

        [Fact]
        public async Task MediaItem_SendsMimeTypeAndImageSize_AndRefusesAPage()
        {
            var logo = (await _site.Read("en/media-item/12"))["items"][0];

            Assert.Equal("image/png", (string)logo["mimeType"]);
            Assert.Equal(40, (int)logo["width"]);
            Assert.Equal(30, (int)logo["height"]);
            AssertError(await _site.Read("en/media-item/5"), "Media with id 5 was not found, is not media");
        }

        [Fact]
        public async Task Fields_SendsEveryPropertyOfTheItem()
        {
            var body = await _site.Read("en/fields/5");

            Assert.Equal(8, (int)body["fieldCount"]);
            Assert.Equal("Start", (string)body["itemName"]);
            var fields = body["fields"].ToDictionary(field => (string)field["fieldName"]);
            Assert.True((bool)fields["PageName"]["isSystemField"]);
            Assert.False((bool)fields["Title"]["isSystemField"]);
            // PageSize is a whole number in the content file, so ToPropertyData stores an int: the
            // value is sent as the text "10" and its type as System.Int32.
            Assert.Equal("10", (string)fields["PageSize"]["fieldValue"]);
            Assert.Equal("System.Int32", (string)fields["PageSize"]["fieldValueType"]);
            Assert.Equal("https://example.com/docs", (string)fields["ExternalLink"]["fieldValue"]);
            // ExternalLink has a url instead of a value, so ToPropertyData gives it the Url kind.
            Assert.Equal("Url", (string)fields["ExternalLink"]["fieldPropertyType"]);
        }

        [Fact]
        public async Task Fields_ListedNames_MatchCaseInsensitivelyInThePropertyOrder()
        {
            var body = await _site.Read("en/fields/5/showinmenu,%20TITLE");

            // Names are matched ignoring case and the leading space, and come in the item's
            // property order, Title before ShowInMenu, not in the order asked for.
            Assert.Equal(new[] { "Title", "ShowInMenu" }, body["fields"].Select(field => (string)field["fieldName"]));
            Assert.Equal(2, (int)body["fieldCount"]);
        }

        [Theory]
        [InlineData("en/fields/5/Nope", "does not contain a field named 'Nope'.")]
        [InlineData("en/fields/99", "Content with id 99 was not found or is not yet published.")]
        [InlineData("en/fields/10", "Content with id 10 does not contain a field named ''.")]
        public async Task Fields_UnknownFieldUnknownIdAndUnpublishedItem_GiveTheErrorsBody(string path, string message)
        {
            AssertError(await _site.Read(path), message);
        }

        [Fact]
        public async Task AvailableLanguages_SendsTheEnabledLanguages()
        {
            var body = await _site.Read("availablelanguages");

            // Here the keys are Languages, LanguageId and Name, capitalised unlike the other
            // readers' keys, in the order ListEnabled gives them.
            Assert.Equal(new[] { "en:English", "sv:Svenska" }, body["Languages"].Select(language => $"{language["LanguageId"]}:{language["Name"]}"));
        }
    }
}
