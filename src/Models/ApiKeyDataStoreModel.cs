/*
 * Stores each generated API key with its creation time in Episerver's Dynamic Data Store, which is
 * created and remapped automatically.
 */
using System;
using EPiServer.Data;
using EPiServer.Data.Dynamic;

namespace LandaVel.Models
{
    [EPiServerDataStore(AutomaticallyCreateStore = true, AutomaticallyRemapStore = true)]
    public class ApiKeyDataStoreModel
    {
        public Identity Id { get; set; }

        [EPiServerDataIndex]
        public string ApiKey { get; set; }

        public DateTime DateGenerated { get; set; }
    }
}
