/*
 * Stand-in for the host, an EPiServer site on IIS, that loads this add-on: not a rebuild of it. It
 * does the host's part and no more: it fills the CMS stand-in (stubs/EPiServer) from the content
 * file, hosts Web API with OWIN's self-host and maps the attribute routes, gives each request an
 * HttpContext as IIS would, signs users in (SignIn.cs) and shows the dashboard (Dashboard.cs).
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Threading;
using System.Web;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using EPiServer;
using EPiServer.Core.Internal;
using EPiServer.ServiceLocation;
using EPiServer.Web.Routing;
using LandaVel.Controllers;
using Microsoft.Owin;
using Microsoft.Owin.FileSystems;
using Microsoft.Owin.Hosting;
using Microsoft.Owin.StaticFiles;
using Owin;

namespace LandaVel.Example
{
    public static class Program
    {
        public static void Main()
        {
            var url = ConfigurationManager.AppSettings["url"];

            using (WebApp.Start<Startup>(url))
            {
                Console.WriteLine($"Site started at {url}; the dashboard is at {url}dashboard");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }

    public class Startup
    {
        public void Configuration(IAppBuilder app)
        {
            var settings = ConfigurationManager.AppSettings;
            var config = new HttpConfiguration();
            Register(config, settings);

            app.UseStaticFiles(new StaticFileOptions
            {
                RequestPath = new PathString("/node_modules"),
                FileSystem = new PhysicalFileSystem(Path.GetFullPath(settings["nodeModules"]))
            });
            app.UseStaticFiles(new StaticFileOptions
            {
                RequestPath = new PathString("/ClientResources"),
                FileSystem = new PhysicalFileSystem(Path.GetFullPath(Path.Combine(settings["addOnFolder"], "ClientResources")))
            });
            app.UseWebApi(config);
        }

        /// <summary>
        /// What the CMS and the site do before the add-on's controller answers: the services, the
        /// attribute routes, the sign-in, each request's HttpContext and the dashboard.
        /// </summary>
        public static void Register(HttpConfiguration config, NameValueCollection settings)
        {
            var store = new ContentStore(settings["contentFile"]);
            ServiceLocator.Current = new ServiceLocator(store, new ContentLoader(store), new UrlResolver(store));

            // Naming the add-on's assembly loads it, so that the attribute routes find its controller.
            var addOn = typeof(GardatixApiController).Assembly;
            config.MapHttpAttributeRoutes();
            config.MessageHandlers.Add(new SignIn(settings["user"], settings["password"], settings["roles"].Split(',')));
            config.Filters.Add(new HttpContextFromRequest());
            config.Routes.MapHttpRoute("dashboard", "dashboard", null, null, new Dashboard(addOn, settings["addOnFolder"]));
        }
    }

    /// <summary>Gives each request an HttpContext.Current built from its URL, as IIS would.</summary>
    public class HttpContextFromRequest : ActionFilterAttribute
    {
        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            var uri = actionContext.Request.RequestUri;
            HttpContext.Current = new HttpContext(new HttpRequest("", uri.GetLeftPart(UriPartial.Path), uri.Query.TrimStart('?')), new HttpResponse(TextWriter.Null));
        }
    }
}
