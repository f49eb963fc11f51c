/*
 * Builds API items for media and folders and filters media by MIME type. A configured instance is
 * created from a pipe-separated rule string. GetItem then loads the content in the current culture
 * and drops anything unpublished, any excluded media, and anything that is neither media nor a
 * folder. Each item it keeps becomes a new item with ID, name and URL, and each one adds one to
 * the inherited total count. Image width and height are read from the binary only when
 * MetaDataIncluded is set.
 */
using System;
using System.Drawing;
using System.Linq;
using EPiServer;
using EPiServer.Core;
using EPiServer.ServiceLocation;
using Newtonsoft.Json;
using LandaVel.Interfaces;

namespace LandaVel.Classes
{
    public enum ContentItemType
    {
        Content,
        Media
    }
    public enum MimeTypeMode
    {
        IncludeOnly,
        ExcludeOnly,
        IncludeAll
    }

    public class MediaApiItem : ApiItem
    {
        [JsonIgnore]
        public MimeTypeMode MimeTypeMode;
        [JsonIgnore]
        public string[] MimeTypeRules;

        [JsonProperty("mimeType", Order = 4)]
        public string MimeType { get; set; }

        [JsonProperty("width", Order = 5)]
        public int? Width { get; set; }

        [JsonProperty("height", Order = 6)]
        public int? Height { get; set; }

        [JsonProperty("duration", Order = 7)]
        public float? Duration { get; set; }

        [JsonIgnore]
        public bool MetaDataIncluded { get; set; }

        public MediaApiItem() {}

        public MediaApiItem(string mimeTypes)
        {
            // The rule string is lowercased, its first character is dropped, and it is split on
            // '|', so "xImage|Video" gives the rules ["image", "video"]. Math.Min keeps an empty
            // string from throwing and leaves one empty rule. The mode is derived from the full
            // string.
            MimeTypeRules = mimeTypes.ToLowerInvariant().Substring(Math.Min(mimeTypes.Length, 1)).Split('|');
            MimeTypeMode = GetMimeTypeMode(mimeTypes);
        }

        public IApiItem GetMediaItem(int itemId)
        {
            var contentReference = new ContentReference(itemId);
            return GetItem(contentReference, 0);
        }

        public override IApiItem GetItem(ContentReference contentReference, int currentLevel)
        {
            var content = ViewContentRetriever.GetContent(contentReference, CurrentCulture);
            var isPublished = PublishedStateAssessor.IsPublished(content, PagePublishedStatus.Published);

            if (!isPublished)
            {
                return null;
            }

            if (IsExcludedMedia(content))
            {
                return null;
            }

            // The default constructor is used, so the new item holds no rules.
            var item = new MediaApiItem
            {
                Id = contentReference.ID,
                Name = content.Name,
                Url = GetItemUrl(contentReference)
            };

            if (content is IContentMedia)
            {
                item.MimeType = ((MediaData) content).MimeType;
                if (item.MimeType != null && item.MimeType.StartsWith("image") && MetaDataIncluded)
                {
                    // The stored binary is decoded as an image only to read its width and height.
                    using (var stream = ((MediaData) content).BinaryData.OpenRead())
                    using (var image = Image.FromStream(stream))
                    {
                        item.Height = image.Height;
                        item.Width = image.Width;
                    }
                }
            } else if (!(content is ContentFolder))
            {
                return null;
            }

            TotalItemCount++;

            return item;
        }

        private bool IsExcludedMedia(IContent content)
        {
            if (!(content is IContentMedia))
            {
                return false;
            }
            
            var mimeType = ((MediaData) content).MimeType?.ToLowerInvariant();

            if (mimeType == null)
            {
                return false;
            }

            switch (MimeTypeMode)
            {
                case MimeTypeMode.IncludeOnly :
                    // Rules match as prefixes of the lowercased type. With IncludeOnly and
                    // ["image"], "image/png" is kept and "video/mp4" is excluded.
                    return !MimeTypeRules.Any(rule => mimeType.StartsWith(rule));

                case MimeTypeMode.ExcludeOnly :
                    return MimeTypeRules.Any(rule => mimeType.StartsWith(rule));

                default :
                    return false;
            }
        }
    }
}
