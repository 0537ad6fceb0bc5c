/*
 * Exposes a SignalR client connection's state, its Closed event, handler registration, and start
 * and stop. It also exposes gateway calls that send responses, SMS one-time codes and
 * authentication audit entries.
 */
using GatewayHelper;
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;

namespace WelleVia.WebSocketsClient
{
    /// <summary>
    /// Acts as a wrapper, so we can just mock the object.
    /// </summary>
    public interface IHubConnectionWrapper
    {
        HubConnectionState State { get; }

        event Func<Exception, Task> Closed;

        IDisposable On<T1>(string methodName, Action<T1> handler);
        Task StopAsync();
        Task StartAsync();
        Task SendResponseToGateway(SignalRResponseMessage response);
        Task SmsOtpCodeViaGateway(int site, string user, string otpCode, string phoneNumber);

        Task AuditLogAuthSuccess(int site, string user, string message);
        Task AuditLogAuthFailure(int site, string user, string message);
    }
}
