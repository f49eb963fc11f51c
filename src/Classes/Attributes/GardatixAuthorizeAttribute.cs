/*
 * Secures Web API actions with a shared key. OnAuthorization lets through any action or controller
 * marked AllowAnonymous. For every other request it reads the x-api-key header and checks it
 * against the stored key through GardatixAuthorization and ApiKey. Any failure is logged and
 * answered with a 403 instead of the base class's 401, and the body is a JSON list holding one
 * error.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
using System.Web.Http.Controllers;
using EPiServer.Logging;
using Newtonsoft.Json;
using LandaVel.Classes.Authorization;
using LandaVel.Models;

namespace LandaVel.Classes.Attributes
{
    /// <summary>
    /// This class is used for secure API end points which will return custom
    /// http codes for failed authorization.
    /// </summary>
    public class GardatixAuthorizeAttribute : AuthorizeAttribute
    {
        private const string HeaderApiKeyName = "x-api-key";
        private GardatixAuthorization _gardatixAuthorize;
        protected readonly ILogger Log = LogManager.GetLogger();

        /// <summary>
        /// Determines if the user is authorized
        /// </summary>
        /// <param name="actionContext"></param>
        /// <returns></returns>
        protected override bool IsAuthorized(HttpActionContext actionContext)
        {
            if (actionContext == null)
            {
                // A null context throws, so it surfaces as an error rather than as a 403 response.
                throw new Exception("GardatixAuthorization actionContext is null.  Unauthorized.");
            }

            // This is built on each call, so every check reads the key store as it is at that
            // moment.
            _gardatixAuthorize = new GardatixAuthorization();

            var headers = actionContext.Request?.Headers;

            if (headers == null)
            {
                Log.Error("(LandaVelAPI) actionContext Request/Headers/Authorization is null.  Unauthorized.");
                return false;
            }

            string apiKey;

            try
            {
                // GetValues throws InvalidOperationException when the header is absent, hence the
                // catch. When the header is sent more than once, only its first value is checked.
                apiKey = actionContext.Request.Headers.GetValues(HeaderApiKeyName)?.FirstOrDefault();
            }
            catch (InvalidOperationException)
            {
                Log.Error("(LandaVelAPI) Authorization token is missing.  Unauthorized.");
                return false;
            }

            // An empty header value is logged and refused without touching the key store.
            if (!string.IsNullOrEmpty(apiKey))
            {
                return _gardatixAuthorize.IsAuthorized(apiKey);
            }
            Log.Error("(LandaVelAPI) Authorization x-api-key is empty.  Unauthorized.");
            return false;
        }

        /// <summary>
        /// Determine is authorization is required
        /// </summary>
        /// <param name="actionContext"></param>
        public override void OnAuthorization(HttpActionContext actionContext)
        {
            // This short-circuits, so anonymous endpoints never read the header. The base
            // implementation is not called, so no principal or role checks run.
            if (SkipAuthorization(actionContext) || IsAuthorized(actionContext))
            {
                return;
            }

            HandleUnauthorizedRequest(actionContext);
        }

        /// <summary>
        /// Called when an unauthorized request has been detected.
        /// Returns a message in JSON along with a 403 Forbidden response 
        /// code.
        /// </summary>
        /// <param name="actionContext"></param>
        protected override void HandleUnauthorizedRequest(HttpActionContext actionContext)
        {
            var error = new ErrorModel
            {
                Message = "(LandaVelor) Authorization failed.",
                Code = "403 Forbidden"
            };

            var errors = new ErrorsModel
            {
                Errors = new System.Collections.Generic.List<ErrorModel>
                {
                    error
                }
            };

            var contentResult = new HttpResponseMessage
            {
                StatusCode = HttpStatusCode.Forbidden,
                Content = new StringContent(JsonConvert.SerializeObject(errors))
            };

            // StringContent defaults to text/plain, so the JSON content type is set explicitly.
            contentResult.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            // Setting Response ends the pipeline here, and the action does not run.
            actionContext.Response = contentResult;
        }

        /// <summary>
        ///     Determines if the requested action has a <see cref="System.Web.Http.AllowAnonymousAttribute" />.
        /// </summary>
        /// <param name="actionContext">The context.</param>
        /// <returns>
        ///     true if skipping authorization; otherwise, false.
        /// </returns>
        private static bool SkipAuthorization(HttpActionContext actionContext)
        {
            // An AllowAnonymous attribute on either the action or its controller is enough to skip
            // the check.
            return actionContext.ActionDescriptor.GetCustomAttributes<AllowAnonymousAttribute>().Any() ||
                   actionContext.ControllerContext.ControllerDescriptor.GetCustomAttributes<AllowAnonymousAttribute>().Any();
        }
    }
}
