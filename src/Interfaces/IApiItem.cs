/*
 * Defines the common shape of API items: ID, name, URL and a list of child items.
 */
using System.Collections.Generic;

namespace LandaVel.Interfaces
{
    public interface IApiItem
    {
        int Id { get; set; }

        string Name { get; set; }

        string Url { get; set; }

        List<IApiItem> Children { get; set; }
    }
}
