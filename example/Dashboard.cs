/*
 * Stand-in for the CMS dashboard, not a rebuild of it: for a signed-in user it shows each gadget
 * that the add-on registers with [Component], its title, description and widget, loading Dojo and
 * the dojo paths that the add-on's module.config maps. Anyone else gets a Basic challenge.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using EPiServer.Shell.ViewComposition;
using Newtonsoft.Json;

namespace LandaVel.Example
{
    public class Dashboard : HttpMessageHandler
    {
        private readonly Assembly _addOn;
        private readonly string _addOnFolder;

        public Dashboard(Assembly addOn, string addOnFolder)
        {
            _addOn = addOn;
            _addOnFolder = addOnFolder;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (request.GetRequestContext().Principal?.Identity?.IsAuthenticated != true)
            {
                var challenge = new HttpResponseMessage(HttpStatusCode.Unauthorized);
                challenge.Headers.WwwAuthenticate.Add(new AuthenticationHeaderValue("Basic", "realm=\"CMS\""));
                return Task.FromResult(challenge);
            }

            // module.config's dojo paths are relative to the add-on's client resources.
            var paths = XDocument.Load(Path.Combine(_addOnFolder, "module.config")).Descendants("paths").Elements("add")
                .ToDictionary(add => (string)add.Attribute("name"), add => "/ClientResources/" + (string)add.Attribute("path"));

            var gadgets = _addOn.GetTypes()
                .Where(type => type.IsDefined(typeof(ComponentAttribute)))
                .Select(type => (ComponentDefinitionBase)Activator.CreateInstance(type))
                .Select(gadget => $@"<section><h2>{WebUtility.HtmlEncode(gadget.Title)}</h2><p>{WebUtility.HtmlEncode(gadget.Description)}</p>
<div data-dojo-type=""{WebUtility.HtmlEncode(gadget.ClientModule)}""></div></section>");

            var html = $@"<!DOCTYPE html>
<html><head><title>Dashboard</title>
<script>var dojoConfig = {{ async: true, paths: {JsonConvert.SerializeObject(paths)} }};</script>
<script src=""/node_modules/dojo/dojo.js""></script>
<script>require([""dojo/parser"", ""dojo/domReady!""], function (parser) {{ parser.parse(); }});</script>
</head><body><h1>Dashboard</h1>
{string.Concat(gadgets)}
</body></html>";

            return Task.FromResult(new HttpResponseMessage { Content = new StringContent(html, Encoding.UTF8, "text/html") });
        }
    }
}
