// Stand-in for AspNet.Security.OpenIdConnect.Server, .Primitives, .Extensions and
// AspNet.Security.OAuth.Validation (not served for ASP.NET Core 2.3 here), with the members this
// program calls: a token endpoint for form posts that asks OpenIdConnectServerProvider to validate
// and handle the request and issues the ticket it validates as a data-protected access token, with
// the subject and the claims destined for the access token, and a "Bearer" scheme that accepts
// those tokens until they expire.
using System;
using System.Linq;
using System.Security.Claims;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using AspNet.Security.OpenIdConnect.Primitives;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json.Linq;

namespace AspNet.Security.OpenIdConnect.Primitives
{
    public static class OpenIdConnectConstants
    {
        public static class Errors
        {
            public const string AccessDenied = "access_denied";
            public const string InvalidClient = "invalid_client";
            public const string InvalidGrant = "invalid_grant";
            public const string InvalidRequest = "invalid_request";
            public const string ServerError = "server_error";
            public const string UnsupportedGrantType = "unsupported_grant_type";
        }

        public static class GrantTypes
        {
            public const string Password = "password";
        }
    }

    /// <summary>
    /// The library's request holds every posted parameter; this stub keeps only grant_type,
    /// username and password, so client_id, scope and the rest are dropped.
    /// </summary>
    public class OpenIdConnectRequest
    {
        public OpenIdConnectRequest(IFormCollection form)
        {
            GrantType = form["grant_type"];
            Username = form["username"];
            Password = form["password"];
        }

        public string GrantType { get; }
        public string Username { get; }
        public string Password { get; }
    }

    public static class OpenIdConnectExtensions
    {
        public static bool IsPasswordGrantType(this OpenIdConnectRequest request)
        {
            return string.Equals(request.GrantType, OpenIdConnectConstants.GrantTypes.Password, StringComparison.Ordinal);
        }
    }
}

namespace AspNet.Security.OpenIdConnect.Extensions
{
    public static class OpenIdConnectExtensions
    {
        /// <summary>
        /// Claim property naming the tokens a claim is written into, separated by spaces.
        /// </summary>
        private const string Destinations = ".destinations";

        public static void AddClaim(this ClaimsIdentity identity, string type, string value, params string[] destinations)
        {
            var claim = new Claim(type, value);
            claim.Properties[Destinations] = string.Join(" ", destinations);
            identity.AddClaim(claim);
        }

        public static bool HasDestination(this Claim claim, string destination)
        {
            return claim.Properties.TryGetValue(Destinations, out string destinations) && destinations.Split(' ').Contains(destination);
        }
    }
}

namespace AspNet.Security.OpenIdConnect.Server
{
    using AspNet.Security.OpenIdConnect.Extensions;

    public class OpenIdConnectServerProvider
    {
        public virtual Task ValidateTokenRequest(ValidateTokenRequestContext context) => Task.CompletedTask;

        public virtual Task HandleTokenRequest(HandleTokenRequestContext context) => Task.CompletedTask;
    }

    public abstract class TokenRequestContext
    {
        protected TokenRequestContext(HttpContext httpContext, OpenIdConnectRequest request)
        {
            HttpContext = httpContext;
            Request = request;
        }

        public HttpContext HttpContext { get; }
        public OpenIdConnectRequest Request { get; }
        public bool IsRejected { get; private set; }
        public string Error { get; private set; }
        public string ErrorDescription { get; private set; }

        public void Reject(string error, string description = null)
        {
            IsRejected = true;
            Error = error;
            ErrorDescription = description;
        }
    }

    /// <summary>
    /// The library's context also offers Validate for an authenticated client; this stub has only
    /// Skip, so the handler issues a token only when the provider skips client authentication.
    /// </summary>
    public class ValidateTokenRequestContext : TokenRequestContext
    {
        public ValidateTokenRequestContext(HttpContext httpContext, OpenIdConnectRequest request) : base(httpContext, request) { }

        public bool IsSkipped { get; private set; }

        /// <summary>
        /// Goes on without authenticating the client.
        /// </summary>
        public void Skip() => IsSkipped = true;
    }

    public class HandleTokenRequestContext : TokenRequestContext
    {
        public HandleTokenRequestContext(HttpContext httpContext, OpenIdConnectRequest request) : base(httpContext, request) { }

        public AuthenticationTicket Ticket { get; private set; }

        public void Validate(AuthenticationTicket ticket) => Ticket = ticket;
    }

    public class OpenIdConnectServerOptions : AuthenticationSchemeOptions
    {
        public bool AllowInsecureHttp { get; set; }
        public PathString TokenEndpointPath { get; set; }
        public TimeSpan AccessTokenLifetime { get; set; } = TimeSpan.FromHours(1);
        public OpenIdConnectServerProvider Provider { get; set; } = new OpenIdConnectServerProvider();
    }

    public static class OpenIdConnectServerDefaults
    {
        public const string AuthenticationScheme = "ASOS";

        /// <summary>
        /// Purpose of the data protector that protects access tokens; the Bearer scheme reads them
        /// with the same one.
        /// </summary>
        public const string AccessTokenPurpose = "AspNet.Security.OpenIdConnect.Server.AccessToken";

        public static ISecureDataFormat<AuthenticationTicket> AccessTokenFormat(IServiceProvider services) =>
            new TicketDataFormat(services.GetRequiredService<IDataProtectionProvider>().CreateProtector(AccessTokenPurpose));
    }

    public class OpenIdConnectServerHandler : AuthenticationHandler<OpenIdConnectServerOptions>, IAuthenticationRequestHandler
    {
        public OpenIdConnectServerHandler(IOptionsMonitor<OpenIdConnectServerOptions> options, ILoggerFactory logger, UrlEncoder encoder, ISystemClock clock)
            : base(options, logger, encoder, clock) { }

        protected override Task<AuthenticateResult> HandleAuthenticateAsync() => Task.FromResult(AuthenticateResult.NoResult());

        /// <summary>
        /// This stub serves only the token endpoint and returns only an access token; the library
        /// also serves its other endpoints when their paths are set and can return refresh and
        /// identity tokens.
        /// </summary>
        public async Task<bool> HandleRequestAsync()
        {
            if (!Request.Path.Equals(Options.TokenEndpointPath))
            {
                return false;
            }
            if (!Request.IsHttps && !Options.AllowInsecureHttp)
            {
                await WriteError(OpenIdConnectConstants.Errors.InvalidRequest, "This server only accepts HTTPS requests.");
                return true;
            }
            if (!HttpMethods.IsPost(Request.Method) || !Request.HasFormContentType)
            {
                await WriteError(OpenIdConnectConstants.Errors.InvalidRequest, "A token request must be a form POST.");
                return true;
            }

            var request = new OpenIdConnectRequest(await Request.ReadFormAsync());
            if (string.IsNullOrEmpty(request.GrantType))
            {
                await WriteError(OpenIdConnectConstants.Errors.InvalidRequest, "The mandatory 'grant_type' parameter is missing.");
                return true;
            }

            var validate = new ValidateTokenRequestContext(Context, request);
            await Options.Provider.ValidateTokenRequest(validate);
            if (validate.IsRejected)
            {
                await WriteError(validate.Error, validate.ErrorDescription);
                return true;
            }
            if (!validate.IsSkipped)
            {
                await WriteError(OpenIdConnectConstants.Errors.InvalidClient, "The client was not validated.");
                return true;
            }

            var handle = new HandleTokenRequestContext(Context, request);
            await Options.Provider.HandleTokenRequest(handle);
            if (handle.IsRejected || handle.Ticket == null)
            {
                await WriteError(handle.Error ?? OpenIdConnectConstants.Errors.InvalidGrant, handle.ErrorDescription);
                return true;
            }

            var properties = handle.Ticket.Properties;
            properties.IssuedUtc = Clock.UtcNow;
            properties.ExpiresUtc = Clock.UtcNow + Options.AccessTokenLifetime;
            var principal = new ClaimsPrincipal(handle.Ticket.Principal.Identities.Select(identity => new ClaimsIdentity(
                identity.Claims.Where(c => c.Type == "sub" || c.HasDestination("access_token")), identity.AuthenticationType)));
            var token = OpenIdConnectServerDefaults.AccessTokenFormat(Context.RequestServices)
                .Protect(new AuthenticationTicket(principal, properties, handle.Ticket.AuthenticationScheme));
            await WriteJson(StatusCodes.Status200OK, new JObject
            {
                ["access_token"] = token,
                ["token_type"] = "Bearer",
                ["expires_in"] = (long)Options.AccessTokenLifetime.TotalSeconds
            });
            return true;
        }

        private Task WriteError(string error, string description)
        {
            var body = new JObject { ["error"] = error };
            if (description != null)
            {
                body["error_description"] = description;
            }
            return WriteJson(StatusCodes.Status400BadRequest, body);
        }

        private Task WriteJson(int status, JObject body)
        {
            Response.StatusCode = status;
            Response.ContentType = "application/json;charset=UTF-8";
            Response.Headers["Cache-Control"] = "no-cache";
            Response.Headers["Pragma"] = "no-cache";
            return Response.WriteAsync(body.ToString(Newtonsoft.Json.Formatting.None));
        }
    }
}

namespace AspNet.Security.OAuth.Validation
{
    public class OAuthValidationOptions : AuthenticationSchemeOptions
    {
    }

    public class OAuthValidationHandler : AuthenticationHandler<OAuthValidationOptions>
    {
        public OAuthValidationHandler(IOptionsMonitor<OAuthValidationOptions> options, ILoggerFactory logger, UrlEncoder encoder, ISystemClock clock)
            : base(options, logger, encoder, clock) { }

        protected override Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            string header = Request.Headers["Authorization"];
            if (string.IsNullOrEmpty(header) || !header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            {
                return Task.FromResult(AuthenticateResult.NoResult());
            }

            var ticket = AspNet.Security.OpenIdConnect.Server.OpenIdConnectServerDefaults.AccessTokenFormat(Context.RequestServices).Unprotect(header.Substring(7).Trim());
            if (ticket == null)
            {
                return Task.FromResult(AuthenticateResult.Fail("Invalid access token."));
            }
            if (ticket.Properties.ExpiresUtc < Clock.UtcNow)
            {
                return Task.FromResult(AuthenticateResult.Fail("Expired access token."));
            }
            return Task.FromResult(AuthenticateResult.Success(new AuthenticationTicket(ticket.Principal, ticket.Properties, Scheme.Name)));
        }
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    using AspNet.Security.OAuth.Validation;
    using AspNet.Security.OpenIdConnect.Server;

    public static class OpenIdConnectServerBuilderExtensions
    {
        public static AuthenticationBuilder AddOpenIdConnectServer(this AuthenticationBuilder builder, Action<OpenIdConnectServerOptions> configuration)
        {
            return builder.AddScheme<OpenIdConnectServerOptions, OpenIdConnectServerHandler>(OpenIdConnectServerDefaults.AuthenticationScheme, configuration);
        }

        /// <summary>
        /// The library's AddOAuthValidation can take options; this stub accepts none and always
        /// registers the scheme as "Bearer".
        /// </summary>
        public static AuthenticationBuilder AddOAuthValidation(this AuthenticationBuilder builder)
        {
            return builder.AddScheme<OAuthValidationOptions, OAuthValidationHandler>("Bearer", _ => { });
        }
    }
}
