/*
 * Response body for the content tree endpoint: a timestamp, the total node count and the root
 * items, written under camel-case JSON names.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using LandaVel.Interfaces;

namespace LandaVel.Models
{
    public class ContentItemResponseModel
    {
        [JsonProperty(PropertyName = "responseDateTime")]
        public DateTime ResponseDateTime { get; set; }

        [JsonProperty(PropertyName = "itemCount")]
        public int ItemCount { get; set; }

        [JsonProperty(PropertyName = "items")]
        public List<IApiItem> Items { get; set; }
    }
}
