/*
 * Checks the API key that guards the readers, through requests to availablelanguages. A key
 * generated while signed in is base62 and accepted, and generating again refuses the old key. A
 * null, empty or wrong key gets 403 with a JSON errors body. Asking for a key without signing in
 * gets 401 and leaves the current key working.
 */
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LandaVel.Tests
{
    public class ApiKeyTests
    {
        private readonly Site _site = new Site();

        private async Task AssertRefused(string apiKey)
        {
            var response = await _site.Send("availablelanguages", apiKey);

            Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
            Assert.Equal("application/json", response.Content.Headers.ContentType.MediaType);
            // A refusal must also carry the errors body, whose first entry's code is the status
            // text.
            Assert.Equal("403 Forbidden", (string)JToken.Parse(await response.Content.ReadAsStringAsync())["errors"][0]["code"]);
        }

        [Fact]
        public async Task GenerateApiKey_AsWebAdmin_GivesABase62KeyThatReadersAccept()
        {
            var apiKey = await _site.GenerateApiKey();

            Assert.Matches(new Regex("^[0-9a-zA-Z]{30,}$"), apiKey);
            Assert.Equal(HttpStatusCode.OK, (await _site.Send("availablelanguages", apiKey)).StatusCode);
        }

        [Fact]
        public async Task GenerateApiKey_Again_RefusesTheOldKey()
        {
            var oldKey = await _site.GenerateApiKey();
            var newKey = await _site.GenerateApiKey();

            await AssertRefused(oldKey);
            Assert.Equal(HttpStatusCode.OK, (await _site.Send("availablelanguages", newKey)).StatusCode);
        }

        [Theory]
        [InlineData(null)]
        [InlineData("")]
        [InlineData("wrong")]
        public async Task Readers_WithoutTheCurrentKey_AreForbiddenWithTheErrorsBody(string apiKey)
        {
            // A key exists first, so these keys are refused for not matching it, not for there
            // being no key at all.
            await _site.GenerateApiKey();

            await AssertRefused(apiKey);
        }

        [Fact]
        public async Task GenerateApiKey_NotSignedIn_IsRefusedAndMakesNoKey()
        {
            var apiKey = await _site.GenerateApiKey();

            Assert.Equal(HttpStatusCode.Unauthorized, (await _site.Send("generateapikey")).StatusCode);
            // Still OK, so the refused call made no new key.
            Assert.Equal(HttpStatusCode.OK, (await _site.Send("availablelanguages", apiKey)).StatusCode);
        }
    }
}
