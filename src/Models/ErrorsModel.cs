/*
 * Error body shape: an errors array whose entries each carry a code string and a message;
 * Build500Error fills in a single entry.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace LandaVel.Models
{
    public class ErrorModel
    {
        [JsonProperty(PropertyName = "code")]
        public string Code { get; set; }

        [JsonProperty(PropertyName = "message")]
        public string Message { get; set; }
    }

    public class ErrorsModel
    {
        [JsonProperty(PropertyName = "errors")]
        public List<ErrorModel> Errors { get; set; }
    }
}
