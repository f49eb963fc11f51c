/*
 * One field of a content item as sent to clients. Order fixes the JSON property order, only
 * fieldName must be non-null when written, and fieldValue holds the string from GetApiValue.
 */
using Newtonsoft.Json;

namespace LandaVel.Models
{
    public class ContentFieldModel
    {
        [JsonProperty(PropertyName = "fieldName", Required = Required.DisallowNull, Order = 1)]
        public string FieldName { get; set; }

        [JsonProperty(PropertyName = "fieldValue", Order = 2)]
        public object FieldValue { get; set; }

        [JsonProperty(PropertyName = "fieldValueType", Order = 3)]
        public string FieldValueType { get; set; }

        [JsonProperty(PropertyName = "fieldPropertyType", Order = 4)]
        public string FieldPropertyType { get; set; }

        [JsonProperty(PropertyName = "isSystemField", Order = 5)]
        public bool IsSystemField { get; set; }
    }
}
