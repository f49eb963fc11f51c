/*
 * Response bodies for the field endpoint and the media endpoints, with JSON names fixed by
 * attributes so the C# property names do not reach clients.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using LandaVel.Interfaces;

namespace LandaVel.Models
{
    public class FieldResponseModel
    {
        /// <summary>
        /// Required.DisallowNull makes Json.NET throw while writing if a marked value is null, so a
        /// null Name or Fields stops the field response.
        /// </summary>
        [JsonProperty(PropertyName = "responseDateTime", Required = Required.DisallowNull)]
		public DateTime ResponseDateTime { get; set; }

        [JsonProperty(PropertyName = "fieldCount", Required = Required.DisallowNull)]
        public int FieldCount { get; set; }

        [JsonProperty(PropertyName = "itemId", Required = Required.DisallowNull)]
        public int Id { get; set; }

        [JsonProperty(PropertyName = "itemName", Required = Required.DisallowNull)]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "fields", Required = Required.DisallowNull)]
        public List<ContentFieldModel> Fields { get; set; }
    }

	public class MediaItemResponseModel
	{
		[JsonProperty(PropertyName = "responseDateTime")]
		public DateTime ResponseDateTime { get; set; }

		[JsonProperty(PropertyName = "itemCount")]
		public int ItemCount { get; set; }

        [JsonProperty(PropertyName = "metadataIncluded")]
        public bool MetaDataIncluded { get; set; }

		[JsonProperty(PropertyName = "items")]
		public List<IApiItem> Items { get; set; }
	}
}
