/*
 * Stand-in for the CMS sign-in, not a rebuild of it: Basic credentials checked against the one user
 * and password in App.config, the signed-in user getting the roles listed there. Wrong or missing
 * credentials leave the request anonymous.
 */
using System;
using System.Net.Http;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace LandaVel.Example
{
    public class SignIn : DelegatingHandler
    {
        private readonly string _user;
        private readonly string _credentials;
        private readonly string[] _roles;

        public SignIn(string user, string password, string[] roles)
        {
            _user = user;
            _credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{user}:{password}"));
            _roles = roles;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var authorization = request.Headers.Authorization;

            if (string.Equals(authorization?.Scheme, "Basic", StringComparison.OrdinalIgnoreCase) && authorization.Parameter == _credentials)
            {
                request.GetRequestContext().Principal = new GenericPrincipal(new GenericIdentity(_user, "Basic"), _roles);
            }

            return base.SendAsync(request, cancellationToken);
        }
    }
}
