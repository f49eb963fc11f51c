/*
 * Serves the voice-assistant integration's JSON endpoints under gardatixapi/v1.0: an admin-only key
 * generator, content and media tree readers, a per-item field reader, a single media reader and a
 * language list. Each reader builds a fresh helper per request (ApiItem, MediaApiItem,
 * FieldApiItem or LanguageApiItem), sets its language, culture and depth limits, asks it for data,
 * and wraps the result in a response model with a timestamp and item count. An empty lookup
 * becomes an ErrorsModel body through Build500Error, which also logs it. Requests share no state
 * besides the logger and the serializer settings.
 */
using System;
using System.Net;
using System.Web.Http;
using Newtonsoft.Json;
using EPiServer.Logging;
using EPiServer.Web;
using System.Collections.Generic;
using LandaVel.Classes;
using LandaVel.Classes.Attributes;
using LandaVel.Classes.DataStore;
using LandaVel.Models;

namespace LandaVel.Controllers
{
	[RoutePrefix("gardatixapi/v1.0")]
	public class GardatixApiController : ApiController
	{
		public readonly ILogger Log = LogManager.GetLogger();
		/// <summary>
		/// Tells Json.NET to write objects that refer back to themselves instead of stopping with
		/// an error, so a nested IApiItem tree is not rejected over a reference loop.
		/// </summary>
		private readonly JsonSerializerSettings _settings = new JsonSerializerSettings
		{
			ReferenceLoopHandling = ReferenceLoopHandling.Serialize
		};

        /// <summary>
        /// Generates a new API key and returns it
        /// </summary>
        /// <returns>The new API key</returns>
        [Route("generateapikey")]
        [HttpGet]
        [Authorize(Roles = "Administrators,WebAdmins")]
        public IHttpActionResult GenerateApiKey()
        {
            // Key creation is left to ApiKey; this endpoint only returns its result as JSON, and
            // the Authorize attribute limits it to the Administrators and WebAdmins roles.
            var apiKey = new ApiKey();
            var newApiKey = apiKey.GenerateApiKey();

            return Json(newApiKey);
        }

        /// <summary>
        /// Retrieves page and content items in the requested language
        /// </summary>
        /// <param name="language">Language code for the language we are sending</param>
        /// <param name="rootItemId">If we do not want to include all pages and content, we can specify a root id for the page tree we want to send</param>
        /// <param name="numLevels">Number of levels of the root page that should be included</param>
        /// <returns></returns>
        [Route("{language}/content/{rootItemId?}/{numLevels:int?}")]
        [HttpGet]
        [GardatixAuthorize]
        public IHttpActionResult GetContentItems(string language, int rootItemId = -1, int numLevels = -1)
        {
            Log.Information($"LandaVelAPI - GetContentItems initialized.");

            // A new ApiItem per request starts TotalItemCount at zero, because every node found
            // during the walk increments the count on this instance. CultureInfo throws for a
            // language code it does not know, before any content is read.
            var apiItem = new ApiItem
            {
                CurrentContentItemType = ContentItemType.Content,
                Language = language,
                CurrentCulture = new System.Globalization.CultureInfo(language),
                MaxNumLevel = numLevels
            };

            // -1 is the route default meaning no id was given; the walk then starts at the site's
            // root page, so the whole page tree is sent.
            if (rootItemId == -1)
            {
                rootItemId = SiteDefinition.Current.RootPage.ID;
                Log.Information($"LandaVelAPI - Get pages and content assets");

            }

            // -1 lifts the depth limit. For example, numLevels 1 returns the root plus its direct
            // children, numLevels 0 returns the root alone, and -1 returns every level.
            if (numLevels == -1)
            {
                apiItem.NoMaxLevel = true;
                Log.Information($"LandaVelAPI - Get all levels");
            }

            // Level 0 marks the root.
            var rootItem = apiItem.GetItems(rootItemId, 0);

            // null covers a missing id, a failure to load in this culture, a media item and an
            // unpublished item, which is why the message lists all of them.
            if (rootItem == null)
            {
                return Json(Build500Error($"Content with id {rootItemId} was not found in {apiItem.CurrentCulture.DisplayName}, is media or is not yet published."));
            }

            // Items always holds the single root node and the rest of the tree hangs off its
            // Children, while ItemCount counts every node added during the walk.
            var response = new ContentItemResponseModel
            {
                ItemCount = apiItem.TotalItemCount,
                ResponseDateTime = DateTime.Now,
                Items = new List<Interfaces.IApiItem>
                {
                    rootItem
                }
            };

            Log.Information($"LandaVelAPI - Returning response of {response.Items} items.");

            return Json(response, _settings);
        }

        /// <summary>
        /// Retrieves media and metadata items in the requested language 
        /// </summary>
        /// <param name="language">Language code for the language we are sending</param>
        /// <param name="rootMediaId">If we do not want to include all media, we can specify a root id for the media tree we want to send</param>
        /// <param name="numLevels">Number of levels of the media that should be included</param>
        /// <returns>200 Success or 500 Error</returns>
        [Route("{language}/media-with-metadata/{mimetypes}/{rootMediaId?}/{numLevels:int?}")]
        [HttpGet]
        [GardatixAuthorize]
        public IHttpActionResult GetMediaWithMetadata(string language, string mimeTypes, int rootMediaId = -1, int numLevels = -1)
        {
            // Passes straight through with includeMetaData set to true; everything else, including
            // the empty mimeTypes check, happens in GetMediaItems.
            return GetMediaItems(language, mimeTypes, rootMediaId, numLevels, true);
        }

        /// <summary>
        /// Retrieves media in the requested language 
        /// </summary>
        /// <param name="language">Language code for the language we are sending</param>
        /// <param name="rootMediaId">If we do not want to include all media, we can specify a root id for the media tree we want to send</param>
        /// <param name="numLevels">Number of levels of the media that should be included</param>
        /// <param name="includeMetaData">Do we want to include the descriptive meta data-if assigned</param>
        /// <returns>200 Success or 500 Error</returns>
        [Route("{language}/media/{mimetypes}/{rootMediaId?}/{numLevels:int?}")]
        [HttpGet]
        [GardatixAuthorize]
        public IHttpActionResult GetMediaItems(string language, string mimeTypes, int rootMediaId = -1, int numLevels = -1, bool includeMetaData = false)
        {
            Log.Information($"LandaVelAPI - GetMediaItems initialized.");

            // The mimetypes path segment is required; an empty value gets an error body before any
            // media is read.
            if (string.IsNullOrEmpty(mimeTypes))
            {
                return Json(Build500Error("MimeTypes node must be included."));
            }

            // MediaApiItem takes the raw mimeTypes string; ApiItem.GetMimeTypeMode reads a leading
            // '-' as exclude-only and a leading '^' as include-only.
            var apiItem = new MediaApiItem(mimeTypes)
			{
				CurrentContentItemType = ContentItemType.Media,
				Language = language,
				CurrentCulture = new System.Globalization.CultureInfo(language),
                MaxNumLevel = numLevels
			};

            if (includeMetaData)
            {
                apiItem.MetaDataIncluded = true;
            }

			if (numLevels == -1)
			{
                apiItem.NoMaxLevel = true;
                Log.Information($"LandaVelAPI - Get all levels.");
            }

            // Placeholder holding default Id and Name; only the default-root branch below replaces
            // it, and the check before adding it to the response relies on those defaults.
            Interfaces.IApiItem relatedMediaItem = new MediaApiItem();

            // With no root given, two trees are read: the site assets folder as the main root and
            // the content assets folder as a second, related tree. Both walks use the same
            // apiItem, so TotalItemCount covers both.
            if (rootMediaId == -1)
			{
                rootMediaId = SiteDefinition.Current.SiteAssetsRoot.ID;
                var rootAssetsMediaId = SiteDefinition.Current.ContentAssetsRoot.ID;
				relatedMediaItem = apiItem.GetItems(rootAssetsMediaId, 0);

				if (relatedMediaItem == null)
				{
					return Json(Build500Error($"Content with id {rootMediaId} was not found or is not yet published."));
				}

                Log.Information($"LandaVelAPI - Get all site and page media assets.");
            }

            var rootItem = apiItem.GetItems(rootMediaId, 0);

            if (rootItem == null)
            {
                return Json(Build500Error("Requested root item is null or not yet published. ID: " + rootMediaId));
            }

            var response = new MediaItemResponseModel
            {
                ItemCount = apiItem.TotalItemCount,
                ResponseDateTime = DateTime.Now,
                MetaDataIncluded = includeMetaData,
				Items = new List<Interfaces.IApiItem>
				{
					rootItem
				}
            };

            // Id 0 and a null Name are what the placeholder still holds, so the related tree is
            // added as a second item only when it was actually loaded.
            if (relatedMediaItem.Id != 0 && relatedMediaItem.Name != null)
			{
				response.Items.Add(relatedMediaItem);
            }

            Log.Information($"LandaVelAPI - Returning response of {response.Items} items.");

            return Json(response, _settings);
        }

        /// <summary>
        /// Retrieves all, or a specified field from a single content item
        /// </summary>
        /// <param name="language">Language code for the language we are sending</param>
        /// <param name="itemId">The EPiServer integer content id</param>
        /// <param name="fieldName">By default all fields will be sent. If you add this param you can optionally include a specific field name</param>
        /// <returns>200 Success or 500 Error</returns>
        [Route("{language}/fields/{itemId}/{fieldName?}")]
        [HttpGet]
        [GardatixAuthorize]
        public IHttpActionResult GetFieldsForItem(string language, int itemId, string fieldName = "")
        {
            Log.Information($"LandaVelAPI - GetFieldsForItem initialized.");

            var fieldItem = new FieldApiItem(language);
            fieldItem.Get(itemId, fieldName);

            // ItemNotFound is set only when loading the item threw, which separates a missing item
            // from an item that has none of the requested fields.
            if (fieldItem.FieldCount == 0 && fieldItem.ItemNotFound)
            {
                return Json(Build500Error($"Content with id {itemId} was not found or is not yet published."));

            }

            // Also reached when the item loaded but is unpublished or has no properties, because
            // those paths leave FieldCount at 0 without setting ItemNotFound.
            if (fieldItem.FieldCount == 0)
            {
                return Json(Build500Error($"Content with id {itemId} does not contain a field named '{fieldName}'."));
            }

            var response = new FieldResponseModel
            {
                ResponseDateTime = DateTime.Now,
                Id = itemId,
                Name = fieldItem.ItemName,
                FieldCount = fieldItem.FieldCount,
                Fields = fieldItem.FieldList
            };
            Log.Information($"LandaVelAPI - GetFieldsForItem returned.");

            return Json(response, _settings);
        }

		/// <summary>
		/// Retrieves metadata and properties on a media item
		/// </summary>
		/// <param name="language">Language code for the language we are sending</param>
		/// <param name="itemId">The EPiServer integer content id</param>
		/// <returns>200 Success or 500 Error</returns>
		[Route("{language}/media-item/{itemId}")]
		[HttpGet]
		[GardatixAuthorize]
		public IHttpActionResult GetMediaItem(string language, int itemId)
		{
			Log.Information($"LandaVelAPI - GetMediaItem initialized.");

			// 'all' as mimeTypes, MaxNumLevel 0 and metadata on, so the helper produces just the
			// one item with its metadata; GetMediaItem is used here instead of the tree walk.
			var apiItem = new MediaApiItem("all")
			{
				CurrentContentItemType = ContentItemType.Media,
				Language = language,
				CurrentCulture = new System.Globalization.CultureInfo(language),
				MaxNumLevel = 0,
				MetaDataIncluded = true
			};

			var rootItem = apiItem.GetMediaItem(itemId);

			if (rootItem == null)
			{
				return Json(Build500Error($"Media with id {itemId} was not found, is not media, or is not yet published."));
			}

			var response = new MediaItemResponseModel
			{
				ItemCount = apiItem.TotalItemCount,
				ResponseDateTime = DateTime.Now,
				MetaDataIncluded = true,
				Items = new List<Interfaces.IApiItem>
				{
					rootItem
				}
			};

			Log.Information($"LandaVelAPI - GetFieldsForItem returned.");

			return Json(response, _settings);
		}

        /// <summary>
        /// Retrieves a list of all available languages
        /// </summary>
        /// <returns>200 Success or 500 Error</returns>
        [Route("availablelanguages")]
        [HttpGet]
        [GardatixAuthorize]
        public IHttpActionResult GetSupportedLanguages()
        {
            Log.Information($"LandaVelAPI - GetSupportedLanguages initialized.");

            var avlLang = new LanguageApiItem();

            var supportedLanguages = avlLang.GetLanguages();

            // Only an empty list produces the error body; otherwise the languages are reduced to
            // the simple model by ConvertToSimpleLanguageModel before serializing.
            if (supportedLanguages != null && supportedLanguages.Count == 0)
            {
                return Json(Build500Error("No Available Languages Found."));
            }

            Log.Information($"LandaVelAPI - GetSupportedLanguages returned.");

            return Json(avlLang.ConvertToSimpleLanguageModel(supportedLanguages), _settings);
        }

        /// <summary>
        /// Build an HTTP 500 Json Message
        /// </summary>
        /// <param name="message">Message to include with 500 error</param>
        /// <returns>ErrorModel</returns>
        public ErrorsModel Build500Error(string message)
        {
            // Builds an errors array with a single entry whose Code is the text '500 Internal
            // Error', formed from HttpStatusCode.InternalServerError. Callers pass the result to
            // Json, so the 500 is reported inside the body.
            var apiError = new ErrorsModel();
            var errors = new List<ErrorModel>();
            var error = new ErrorModel
            {
                Code = $"{(int)HttpStatusCode.InternalServerError} Internal Error",
                Message = message
            };

            errors.Add(error);
            apiError.Errors = errors;

            // Logged at error level, so every error response also leaves a log entry.
            Log.Error("(LandaVelAPI) - " + message);
            return apiError;
        }
    }
}
