/*
 * Walks the Episerver content tree from a root id and builds a nested tree of id, name and URL
 * nodes for JSON output. The controller sets language, culture, depth limit and item kind on one
 * instance, then calls GetItems, which checks the root before AddItem_Recursion creates a new
 * ApiItem for each node through GetItem, counting them in the caller's TotalItemCount. The
 * JsonIgnore members are request settings and services, so only Id, Name, Url and Children reach
 * the response. Depth is cut by MaxNumLevel unless NoMaxLevel is set, and in content mode media
 * children are skipped.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using EPiServer.Core.Internal;
using EPiServer.DataAbstraction;
using EPiServer.Web.Routing;
using EPiServer.ServiceLocation;
using EPiServer.Web;
using LandaVel.Interfaces;
using EPiServer.Logging;
using EPiServer.Filters;
using System.Web;
using EPiServer.Core;

namespace LandaVel.Classes
{
	public class ApiItem : IApiItem
	{
		[JsonProperty(PropertyName = "id", Required = Required.DisallowNull, Order = 1)]
		public int Id { get; set; }

		[JsonProperty(PropertyName = "name", Required = Required.DisallowNull, Order = 2)]
		public string Name { get; set; }

		[JsonProperty(PropertyName = "url", Order = 3)]
		public string Url { get; set; }

		[JsonProperty(PropertyName = "children", Order = 10)]
		public List<IApiItem> Children { get; set; }

		[JsonIgnore]
		public string Language;

		[JsonIgnore]
		public CultureInfo CurrentCulture;

		[JsonIgnore]
		public int MaxNumLevel;

		[JsonIgnore]
		public bool NoMaxLevel;

		[JsonIgnore]
		public int TotalItemCount;

		[JsonIgnore]
		public ContentItemType CurrentContentItemType;

		[JsonIgnore]
		protected ContentLoader ContentLoader;

		[JsonIgnore]
		protected ILanguageBranchRepository LanguageBranchRepository;

		[JsonIgnore]
		protected UrlResolver UrlResolver;

		[JsonIgnore]
		protected IViewContentRetriever ViewContentRetriever;

        [JsonIgnore]
        protected IPublishedStateAssessor PublishedStateAssessor;

		[JsonIgnore]
		public readonly ILogger Log = LogManager.GetLogger();

		/// <summary>
		/// Taking the five services as arguments lets the walk run without the service locator; the
		/// parameterless constructor below resolves the same five.
		/// </summary>
		public ApiItem(ContentLoader contentLoader, ILanguageBranchRepository languageBranchRepository, UrlResolver urlResolver, IViewContentRetriever viewContentRetriever, IPublishedStateAssessor publishedStateAssessor)
		{
			ContentLoader = contentLoader;
			LanguageBranchRepository = languageBranchRepository;
			UrlResolver = urlResolver;
			ViewContentRetriever = viewContentRetriever;
            PublishedStateAssessor = publishedStateAssessor;
			TotalItemCount = 0;
		}

		public ApiItem() : this(ServiceLocator.Current.GetInstance<ContentLoader>(),
				ServiceLocator.Current.GetInstance<ILanguageBranchRepository>(),
				ServiceLocator.Current.GetInstance<UrlResolver>(),
				ServiceLocator.Current.GetInstance<IViewContentRetriever>(),
                ServiceLocator.Current.GetInstance<IPublishedStateAssessor>())
		{

		}

		/// <summary>
		/// Called from the controller to retrieve all child items underneath. If maxLevel is null, it will retrieve all items directly and indirectly underneath back to the
		/// start page.
		/// </summary>
		/// <param name="rootItemId">The root itemId we are retrieving. This should actually always start as the start page item id.</param>
		/// <param name="currentLevel">The starting level. Should start as 0.</param>
		/// <returns></returns>
		public virtual IApiItem GetItems(int rootItemId, int currentLevel)
		{
			IContent content;
			var contentReference = new ContentReference(rootItemId);

			try
			{
				// The root page is fetched without a culture, while every other item is fetched in
				// CurrentCulture.
				if (contentReference == ContentReference.RootPage)
				{
					content = ViewContentRetriever.GetContent(contentReference); // Workaround to fix epi exception for root page, possibly fixed in Episerver 11
				}
				else
				{
					content = ViewContentRetriever.GetContent(contentReference, CurrentCulture);
				}
			}
			catch (ContentNotFoundException e)
			{
				// A missing id ends the walk with null, which the controller turns into an error
				// body.
				Log.Error($"(LandaVelAPI) Content with id {rootItemId} was not found or is not yet published.", e);
				return null;
			}
			catch (NullReferenceException e)
			{
				Log.Error($"(LandaVelAPI) Content with id {rootItemId} and culture {CurrentCulture.Name} is null.", e);
				return null;
			}

			// In this class a media root also yields null, as does content that failed to load.
			if (content == null || content is IContentMedia)
			{
				return null;
			}

            var isPublished = PublishedStateAssessor.IsPublished(content, PagePublishedStatus.Published);

            if (!isPublished)
            {
                return null;
            }

			return AddItem_Recursion(content, currentLevel);
		}

		/// <summary>
		/// Builds one node and, depth permitting, its children: make the node, stop if MaxNumLevel
		/// is 0, load and filter the published children, then either mark a cut-off or recurse into
		/// targeted children.
		/// </summary>
		public IApiItem AddItem_Recursion(IContent item, int currentLevel)
		{
			var contentReference = item.ContentLink;

			var apiContent = GetItem(contentReference, currentLevel);

			if (apiContent == null)
			{
				return null;
			}

			// MaxNumLevel 0 returns the node alone, and is checked before the NoMaxLevel test.
			if (MaxNumLevel == 0)
			{
				return apiContent;
			}

			var childItems = ContentLoader.GetChildren<IContent>(contentReference, CurrentCulture).ToList();
			// FilterPublished drops unpublished children from the list, so the later checks only
			// see published items.
			new FilterPublished().Filter(childItems);

			// Depth cut-off: with MaxNumLevel 2, nodes at levels 0 and 1 recurse and a node at
			// level 2 stops here (2 > 1). An empty Children list then tells clients more items
			// exist below, while a null Children means there are none of the targeted kind.
			if (currentLevel > MaxNumLevel - 1 && !NoMaxLevel)
			{
				if (childItems.Any() && ContainsTargetedContentTypes(childItems))
				{
					apiContent.Children = new List<IApiItem>();//empty array
				}
				return apiContent;
			}

			if (!childItems.Any())
			{
				return apiContent;
			}

			if (!ContainsTargetedContentTypes(childItems)) // We need this to return the content if there exists at least one item of targeted type in the childItems list. Then we will check each childItem one at a time and only add the ones of the targeted type.
			{
				return apiContent;
			}

			apiContent.Children = new List<IApiItem>();

			foreach (var child in childItems)
			{
				if (IsNotTargetedContentType(child)) // If not page and looking for page content, don't send down the chain.
				{
					continue;
				}
				// The child is built at currentLevel + 1 and the counter is stepped back
				// afterwards, so every sibling gets the same level.
				apiContent.Children.Add(AddItem_Recursion(child, ++currentLevel));
				currentLevel--;
			}

			// Media that the mime-type rules exclude come back as null and are left out.
			apiContent.Children.RemoveAll(child => child == null);

			return apiContent;
		}

		/// <summary>
		/// True only when walking pages and the item is media; in media mode no child is skipped
		/// here.
		/// </summary>
		private bool IsNotTargetedContentType(IContent content)
		{
			return CurrentContentItemType == ContentItemType.Content && content is IContentMedia;
		}

		/// <summary>
		/// Creates a new ApiItem node for the reference and counts it on this instance; unpublished
		/// content gives null and is not counted.
		/// </summary>
		public virtual IApiItem GetItem(ContentReference contentReference, int currentLevel)
		{
			IContent content;
			if (contentReference == ContentReference.RootPage)
			{
				content = ViewContentRetriever.GetContent(contentReference); // Workaround to fix epi exception for root page, possibly fixed in Episerver 11
			}
			else
			{
				content = ViewContentRetriever.GetContent(contentReference, CurrentCulture);
			}

			var isPublished = PublishedStateAssessor.IsPublished(content, PagePublishedStatus.Published);

			if (!isPublished)
			{
				return null;
			}

			var apiContent = new ApiItem
			{
				Id = contentReference.ID,
				Name = content.Name,
				Url = GetItemUrl(contentReference)
			};

			TotalItemCount++;

			return apiContent;
		}

		/// <summary>
		/// In content mode, true when at least one child is not media; in media mode every list
		/// counts as targeted.
		/// </summary>
		public bool ContainsTargetedContentTypes(List<IContent> items)
		{
			if (CurrentContentItemType == ContentItemType.Content)
			{
				return items.Count(x => !(x is IContentMedia)) > 0;
			}
			else // CurrentContentItemType = Media
			{
				return true;
			}
		}

		/// <summary>
		/// Reads only the first character: '-image/png' gives ExcludeOnly, '^image/png' gives
		/// IncludeOnly, and any other start gives IncludeAll. An empty string throws
		/// IndexOutOfRangeException, so callers must pass at least one character.
		/// </summary>
		public MimeTypeMode GetMimeTypeMode(string mimeTypes)
		{
			if (mimeTypes[0] == '-')
			{
				return MimeTypeMode.ExcludeOnly;
			}

			if (mimeTypes[0] == '^')
			{
				return MimeTypeMode.IncludeOnly;
			}

			return MimeTypeMode.IncludeAll;
		}

        /// <summary>
        /// Builds the full content item URL.
        /// </summary>
        /// <param name="contentReference">The episerver contnet reference.</param>
        /// <returns>The full content item URL. (http://example.com/contentitemUrl)</returns>
        public string GetItemUrl(ContentReference contentReference)
        {
            var url = UrlResolver.GetUrl(contentReference, Language);
            var host = HttpContext.Current.Request.Url.Host;
            var scheme = HttpContext.Current.Request.Url.Scheme;

            if (string.IsNullOrEmpty(url))
            {
                return null;
            }

            return $"{scheme}://{host}{url}";
        }
    }
}
