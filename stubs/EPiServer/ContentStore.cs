/*
 * Stand-in for EPiServer CMS (the host program that loads this add-on), not the real product: one
 * in-memory content store filled from a JSON content file, serving content, the published state,
 * the enabled languages and URLs. Loading it sets SiteDefinition.Current and ContentReference.RootPage.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Web;
using Newtonsoft.Json.Linq;

namespace EPiServer
{
    /// <summary>
    /// IsPublished below ignores its status argument and answers from the Published flag read from
    /// the content file. EPiServer instead checks the item against the status asked for, publish
    /// dates included.
    /// </summary>
    public class ContentStore : IViewContentRetriever, IPublishedStateAssessor, ILanguageBranchRepository
    {
        private readonly List<ContentBase> _items = new List<ContentBase>();
        private readonly List<LanguageBranch> _languages;

        public ContentStore(string contentFile)
        {
            var site = JObject.Parse(File.ReadAllText(contentFile));
            var folder = Path.GetDirectoryName(Path.GetFullPath(contentFile));

            SiteDefinition.Current = new SiteDefinition
            {
                RootPage = new ContentReference((int)site["rootPage"]),
                SiteAssetsRoot = new ContentReference((int)site["siteAssetsRoot"]),
                ContentAssetsRoot = new ContentReference((int)site["contentAssetsRoot"])
            };
            ContentReference.RootPage = SiteDefinition.Current.RootPage;

            _languages = site["languages"].Select(language => new LanguageBranch
            {
                LanguageID = (string)language["id"],
                Name = (string)language["name"]
            }).ToList();

            foreach (var item in site["items"])
            {
                var kind = (string)item["kind"];
                var content = kind == "page" ? new PageData() : kind == "folder" ? (ContentBase)new ContentFolder() : new MediaData
                {
                    MimeType = (string)item["mimeType"],
                    BinaryData = new Blob(Path.Combine(folder, (string)item["file"]))
                };
                content.ContentLink = new ContentReference((int)item["id"]);
                content.ParentLink = new ContentReference((int?)item["parent"] ?? 0);
                content.Name = (string)item["name"];
                content.Published = (bool?)item["published"] ?? true;
                content.Property.AddRange((item["properties"] ?? new JArray()).Select(ToPropertyData));
                _items.Add(content);
            }
        }

        /// <summary>
        /// A property's JSON value gives its kind: text, a whole or decimal number, true/false, or,
        /// under "url" instead of "value", a URL.
        /// </summary>
        private static PropertyData ToPropertyData(JToken property)
        {
            var data = new PropertyData { Name = (string)property["name"], IsPropertyData = !((bool?)property["system"] ?? false) };
            var value = property["value"];

            if (property["url"] != null)
            {
                data.Value = new Url((string)property["url"]);
                data.Type = PropertyDataType.Url;
            }
            else if (value?.Type == JTokenType.Integer)
            {
                data.Value = (int)value;
                data.Type = PropertyDataType.Number;
            }
            else if (value?.Type == JTokenType.Float)
            {
                data.Value = (double)value;
                data.Type = PropertyDataType.FloatNumber;
            }
            else if (value?.Type == JTokenType.Boolean)
            {
                data.Value = (bool)value;
                data.Type = PropertyDataType.Boolean;
            }
            else
            {
                data.Value = (string)value;
                data.Type = PropertyDataType.String;
            }

            data.PropertyValueType = data.Value?.GetType() ?? typeof(string);
            return data;
        }

        private ContentBase Find(ContentReference contentLink) => _items.FirstOrDefault(item => item.ContentLink == contentLink);

        public IContent GetContent(ContentReference contentLink)
        {
            return Find(contentLink) ?? throw new ContentNotFoundException($"Content with id {contentLink.ID} was not found.");
        }

        /// <summary>The culture is taken and not used: items carry no language branches.</summary>
        public IContent GetContent(ContentReference contentLink, CultureInfo culture) => GetContent(contentLink);

        public IEnumerable<IContent> GetChildren(ContentReference contentLink) => _items.Where(item => item.ParentLink == contentLink);

        public bool IsPublished(IContent content, PagePublishedStatus status) => ((ContentBase)content).Published;

        public IList<LanguageBranch> ListEnabled() => _languages;

        /// <summary>
        /// "/{language}/" and the URL segments of the item's ancestors below the root and its own,
        /// a page's ending in '/'; the root has no URL.
        /// </summary>
        public string GetUrl(ContentReference contentLink, string language)
        {
            var content = (ContentBase)GetContent(contentLink);
            var segments = new List<string>();

            for (var item = content; item != null && item.ContentLink != ContentReference.RootPage; item = Find(item.ParentLink))
            {
                // Segments come from each item's name, lower-cased with spaces made hyphens, where
                // EPiServer uses each item's URL segment. Careers, under Team, About Us and Start,
                // gives /en/start/about-us/team/careers/.
                segments.Insert(0, item.Name.ToLowerInvariant().Replace(' ', '-'));
            }

            if (segments.Count == 0)
            {
                return null;
            }

            return $"/{language}/{string.Join("/", segments)}{(content is PageData ? "/" : "")}";
        }
    }
}

namespace EPiServer.Web
{
    public interface IViewContentRetriever
    {
        IContent GetContent(ContentReference contentLink);

        IContent GetContent(ContentReference contentLink, CultureInfo culture);
    }

    public class SiteDefinition
    {
        public static SiteDefinition Current { get; set; }

        public ContentReference RootPage { get; set; }

        public ContentReference SiteAssetsRoot { get; set; }

        public ContentReference ContentAssetsRoot { get; set; }
    }
}

namespace EPiServer.Web.Routing
{
    public class UrlResolver
    {
        private readonly ContentStore _store;

        public UrlResolver(ContentStore store)
        {
            _store = store;
        }

        public string GetUrl(ContentReference contentLink, string language) => _store.GetUrl(contentLink, language);
    }
}

namespace EPiServer.DataAbstraction
{
    public interface ILanguageBranchRepository
    {
        IList<LanguageBranch> ListEnabled();
    }

    public class LanguageBranch
    {
        public string LanguageID { get; set; }

        public string Name { get; set; }
    }
}
