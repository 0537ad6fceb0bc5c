using AspNet.Security.OpenIdConnect.Extensions;
using AspNet.Security.OpenIdConnect.Primitives;
using AspNet.Security.OpenIdConnect.Server;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.DependencyInjection;
using NLog;

namespace WelleVia.Authentication
{
    public class AuthorizationServerProvider : OpenIdConnectServerProvider
    {

        private static readonly Logger log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Called when the OpenID Connect server middleware receives a request on the token endpoint. This processès the 
        /// token request. In our case this is a password type request so we validate that case and then validate the user credentials
        /// and grant or refuse access to the API
        /// context contains the request and response details
        /// </summary>
        /// <param name="context">Context of the token request information</param>
        /// <returns>Task</returns>
        public override Task ValidateTokenRequest(ValidateTokenRequestContext context)
        {
            //we need to validate tht the request is a password request
            //as far as I could see we just need to reject everything else

            if (!context.Request.IsPasswordGrantType())
            {
                //we also need to validate that it is the client as well
                //but we don't have a legit client as per specification so we don't need to worry about this
                //see https://tools.ietf.org/html/rfc6749#section-1.3.3
                context.Reject(
                    error: OpenIdConnectConstants.Errors.UnsupportedGrantType,
                    description: "Only resource owner password credentials are accepted by this authorisation server");

                // A rejected request stops here. Every other request skips validation, which fits
                // because this server has no registered client to check.
                return Task.FromResult(0);

            }

            // Skip moves on without validating the client, and the grant type is checked again in
            // HandleTokenRequest.
            context.Skip();

            return Task.FromResult(0);
        }

        public override Task HandleTokenRequest(HandleTokenRequestContext context)
        {
            log.Info("Validate user: {0}", context.Request.Username);
            //only looking for Resource owner password grant type request
            if (!context.Request.IsPasswordGrantType())
            {
                context.Reject(
                    error: OpenIdConnectConstants.Errors.UnsupportedGrantType,
                    description: "Only password based authentication supported");
                return Task.CompletedTask;
            }


            //generates a cors header allowing requests from 
            //the external world
            context.HttpContext.Response.Headers
                        .Add("Access-Control-Allow-Origin", new[] { "*" });

            //get a user authentication service in preparation for use
            var userAccess = context.HttpContext.RequestServices.GetRequiredService<IUserAuthentication>();
            try
            {
                // The password is checked before the access right, so a bad password and an
                // unknown user give the same AccessDenied reply.
                if (userAccess.IsPasswordValid(context.Request.Username, context.Request.Password))
                {
                    if (userAccess.DoesUserHaveFullAccess(context.Request.Username))
                    {
                        //Allow authenticated users to issue access tokens to the protected resources
                        //http://stackoverflow.com/questions/25116509/resource-owner-password-credentials
                        //in other words, validate the resource owner and let them log in
                        //subject will become the users's name and is part of the identification token as well
                        //client token is simply a claim that something is a user, but in this case we use it for extra meaning

                        var identity = new ClaimsIdentity("ASOS");
                        // Both claims are sent to the access token and the id token. The subject
                        // is the user name exactly as it was submitted.
                        identity.AddClaim("sub", context.Request.Username, "access_token", "id_token");
                        identity.AddClaim("role", "user", "access_token", "id_token");

                        //we need a ticket to finalise the process
                        var ticket = new AuthenticationTicket(
                            new ClaimsPrincipal(identity),
                            new AuthenticationProperties(),
                            "ASOS");

                        log.Info($"User is valid, authorising");
                        // Validate issues the tokens for this ticket. Returning without calling
                        // Validate or Reject leaves the request unresolved.
                        context.Validate(ticket);

                    }
                    else
                    {
                        log.Warn("User: {0}, Does not have Full API Access role (1215)", context.Request.Username);
                        // A correct password without function 1215 gets InvalidGrant, which is
                        // different from the AccessDenied sent for bad credentials.
                        context.Reject(
                            error: OpenIdConnectConstants.Errors.InvalidGrant,
                            description: "User does not have Full API Access role (1215)");
                    }
                }
                else
                {
                    //we would assume this is invalid user name and password
                    log.Warn("Invalid login for user: {0}, user name or password invalid", context.Request.Username);
                    context.Reject(
                            error: OpenIdConnectConstants.Errors.AccessDenied,
                            description: "Username or Password is incorrect or QR code is invalid. Please check credentials and try again.");

                }
                return Task.CompletedTask;
            }
            catch (System.Exception x)
            {
                log.Error(x, "Unhandled Exception authenticating user");
                // The exception is logged and then rethrown, so the middleware decides the
                // response.
                throw;
            }


        }
    }
}
