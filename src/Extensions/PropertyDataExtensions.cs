/*
 * Turns a property's value into what the API sends: null stays null, an EPiServer.Url becomes the
 * string form of its Uri, and anything else becomes its ToString() text.
 */
using EPiServer.Core;

namespace LandaVel.Extensions
{
    public static class PropertyDataExtensions
    {
        public static object GetApiValue(this PropertyData propertyData)
        {
            if (propertyData.Value == null)
                return null;

            switch (propertyData.PropertyValueType.ToString())
            {
                case "EPiServer.Url":
                    return (propertyData.Value as EPiServer.Url).Uri.ToString();
                default:
                    return propertyData.Value.ToString();
            }
        }
    }
}
