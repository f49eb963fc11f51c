/*
 * Keeps a single API key in the CMS dynamic data store. GenerateApiKey turns 32 cryptographically
 * random bytes into a base-62 string, deletes every stored key and saves the new one, so earlier
 * keys stop validating. IsValidApiKey accepts only an exact, case-sensitive match with a stored
 * key.
 */
using System;
using System.Linq;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;
using EPiServer.Data.Dynamic;
using EPiServer.Logging;
using LandaVel.Models;

namespace LandaVel.Classes.DataStore
{
    public class ApiKey
    {
        private readonly DynamicDataStore _ddsInstance;
        protected readonly ILogger Log = LogManager.GetLogger();

        public ApiKey()
        {
            // This is null when the factory has no instance, and IsValidApiKey then refuses every
            // key.
            _ddsInstance = DynamicDataStoreFactory.Instance?.GetStore(typeof(ApiKeyDataStoreModel));
        }

        public string GenerateApiKey()
        {
            var data = new byte[32];

            using (var crypto = RandomNumberGenerator.Create())
            {
                crypto.GetBytes(data);
            }

            var apiKey = ToBase62String(data);

            var toSave = new ApiKeyDataStoreModel
            {
                ApiKey = apiKey,
                DateGenerated = DateTime.Now.ToUniversalTime()
            };

            DeleteAnyApiKeys();

            _ddsInstance.Save(toSave);

            return apiKey;
        }

        public bool IsValidApiKey(string apiKey)
        {
            if (string.IsNullOrWhiteSpace(apiKey))
            {
                return false;
            }

            if (_ddsInstance == null)
            {
                return false;
            }

            var storedApiKey = LookupApiKey(apiKey);

            // A lookup miss returns null, which never equals the non-blank key, so the miss is
            // logged and refused.
            if (storedApiKey?.ApiKey != apiKey)
            {
                Log.Error("(LandaVelAPI) Api key incorrect.  Unauthorized.");
            }

            return storedApiKey?.ApiKey == apiKey;
        }

        private void DeleteAnyApiKeys()
        {
            var apiKeys = _ddsInstance.Items<ApiKeyDataStoreModel>();

            if (apiKeys.Count() == 0)
            {
                return;
            }

            foreach (var apiKey in apiKeys)
            {
                _ddsInstance.Delete(apiKey.Id);
            }
        }

        private ApiKeyDataStoreModel LookupApiKey(string apiKey)
        {
            return _ddsInstance.Items<ApiKeyDataStoreModel>().FirstOrDefault(x => x.ApiKey.Equals(apiKey));
        }

        private string ToBase62String(byte[] toConvert)
        {
            const string map = "0123456789" +
                               "abcdefghijklmnopqrstuvwxyz" +
                               "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            // The bytes are read as a little-endian signed integer, so the value may be negative.
            // Math.Abs on each remainder keeps the index within 0 to 61.
            var value = new BigInteger(toConvert);
            var sb = new StringBuilder();
            while (value != 0)
            {
                value = BigInteger.DivRem(value, map.Length, out BigInteger remainder);
                // Digits are prepended, so the most significant comes first. A value of 62 divides
                // to 1 remainder 0 and gives "10", while 61 maps to 'Z'.
                sb.Insert(0, map[Math.Abs((int)remainder)]);
            }
            return sb.ToString();
        }
    }
}
