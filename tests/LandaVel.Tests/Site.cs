/*
 * Test helper that boots the example site's Web API setup in memory, with no network, using the
 * repository's example content file and source folder. Tests call Send for raw responses, or Read,
 * which first gets a fresh API key through the admin-authorized generateapikey route and then
 * fetches a path with that key. The assembly attribute turns off parallel test execution, so tests
 * that share a site run one at a time.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Web.Http;
using LandaVel.Example;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LandaVel.Tests
{
    /// <summary>The example site, joined as its start joins it, on its content file, served in memory.</summary>
    public class Site
    {
        public const string Admin = "Basic YWRtaW46c2VjcmV0"; // admin:secret

        public readonly HttpClient Client;

        public Site([CallerFilePath] string thisFile = "")
        {
            // The compiler fills thisFile with this source file's path, so climbing two folders
            // reaches the repository root whatever the build output directory is; callers should
            // leave it unset.
            var root = Path.Combine(Path.GetDirectoryName(thisFile), "..", "..");
            var config = new HttpConfiguration();
            Startup.Register(config, new NameValueCollection
            {
                { "contentFile", Path.Combine(root, "example", "content.json") },
                { "addOnFolder", Path.Combine(root, "src") },
                { "user", "admin" },
                { "password", "secret" },
                { "roles", "Editors,WebAdmins" }
            });
            // The trailing slash keeps the version segment when relative paths such as
            // "generateapikey" are resolved against this base.
            Client = new HttpClient(new HttpServer(config)) { BaseAddress = new Uri("http://site.test/gardatixapi/v1.0/") };
        }

        public async Task<HttpResponseMessage> Send(string path, string apiKey = null, string authorization = null)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, path);
            if (apiKey != null)
            {
                request.Headers.Add("x-api-key", apiKey);
            }
            if (authorization != null)
            {
                // Parse expects a "scheme value" string and throws FormatException on malformed
                // input.
                request.Headers.Authorization = AuthenticationHeaderValue.Parse(authorization);
            }
            return await Client.SendAsync(request);
        }

        public async Task<string> GenerateApiKey()
        {
            var response = await Send("generateapikey", authorization: Admin);
            Assert.Equal(200, (int)response.StatusCode);
            // The body is a JSON string token holding the key, so Value<string> unwraps it.
            return JToken.Parse(await response.Content.ReadAsStringAsync()).Value<string>();
        }

        /// <summary>A reader's JSON body, called with a newly generated key.</summary>
        public async Task<JToken> Read(string path)
        {
            // Every Read makes two requests, because it generates a new key each time.
            var response = await Send(path, await GenerateApiKey());
            Assert.Equal(200, (int)response.StatusCode);
            return JToken.Parse(await response.Content.ReadAsStringAsync());
        }
    }
}
