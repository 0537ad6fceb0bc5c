/*
 * Handles one request from a gateway by replaying it against this service's own API on localhost
 * and sending the filled-in response back. Authentication requests take a separate path: after
 * processing, the outcome is written to the gateway audit log, and a one-time code may be sent by
 * SMS. All other requests go to the processor's normal path. AuthResult carries the authentication
 * outcome from the processor to this code.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using WelleVia.Configuration;

namespace WelleVia.WebSocketsClient
{
    public class SignalRClientMethods
    {
        private readonly ILogger<SignalRClientMethods> log;
        private readonly ISignalRMessageProcessor _processor;
        private readonly IHTTPConfig _config;


        public SignalRClientMethods(ISignalRMessageProcessor processor, IHTTPConfig config, ILogger<SignalRClientMethods> log)
        {
            this.log = log;
            _processor = processor ?? throw new ArgumentNullException(nameof(processor));
            _config = config ?? throw new ArgumentNullException(nameof(config));

        }

        public async Task ProcessIncomingMessage(GatewayHelper.SignalRRequestMessage message, IHubConnectionWrapper connection)
        {
            var baseUrl = "http://localhost:";
            if (_config.UseHttps)
            {
                baseUrl = "https://localhost:";
            }

            baseUrl += _config.Port;
            // The response starts as a generic 500 error tagged with the request ID. The processor
            // is expected to overwrite it, and this default is what gets sent if it does not.
            GatewayHelper.SignalRResponseMessage response = new GatewayHelper.SignalRResponseMessage
            {
                Code = 500,
                Id = message.Id,
                Data = "An unknown error occurred processing request."
            };

            // The literal must match the token endpoint path set in Startup.
            if (message.Url == "/api/v1/auth")
            {
                AuthResult result =
                    await _processor.ProcessAuthMessage(message, baseUrl, response);

                if (result.Status == AuthStatus.Authorised)
                {
                    await connection.AuditLogAuthSuccess(result.Practice, result.User, "Authentication successful");
                }
                else
                {
                    // Every brace in the response text is doubled before it goes into the audit
                    // message, so {x} is sent as {{x}}.
                    await connection.AuditLogAuthFailure(result.Practice, result.User, "Authentication failure: "+ response.Data.Replace("{", "{{").Replace("}", "}}"));
                }

                // The SMS is sent only when the processor asks for one and supplies a mobile
                // number. It follows the failure audit entry written above.
                if (result.Status == AuthStatus.UnauthorisedSendSMS && result.MobileNumber != null)
                {
                    await connection.SmsOtpCodeViaGateway(result.Practice, result.User, result.OtpCode, result.MobileNumber);
                }
            }
            else
            {
                await _processor.ProcessNormalMessage(message, baseUrl, response);
            }

            // A failure to send the reply is logged and not rethrown, so it does not propagate out
            // of the message handler.
            try
            {
                await connection.SendResponseToGateway(response);
            }
            catch (Exception ex)
            {
                log.LogError(ex, "Exception communicating back to Gateway");
            }

        }
    }

    /// <summary>
    /// Carries the authentication outcome. Practice and User identify the audit entries, and
    /// OtpCode and MobileNumber are used only when an SMS code is due.
    /// </summary>
    public class AuthResult
    {
        public AuthStatus Status { get; set; }
        public string OtpCode { get; set; }
        public string MobileNumber { get; set; }
        public string User { get; set; }
        public int Practice { get; set; }
    }
}
