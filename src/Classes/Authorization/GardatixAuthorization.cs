/*
 * Validates a token by passing it to an ApiKey store wrapper, which each instance creates once in
 * its constructor.
 */
using LandaVel.Classes.DataStore;

namespace LandaVel.Classes.Authorization
{
    public class GardatixAuthorization
    {
        private readonly ApiKey _apiKeyClass;

        public GardatixAuthorization()
        {
            _apiKeyClass = new ApiKey();
        }

        public bool IsAuthorized(string token)
        {
            return _apiKeyClass.IsValidApiKey(token);
        }
    }
}
