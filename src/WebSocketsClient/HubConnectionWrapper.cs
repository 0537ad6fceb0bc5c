/*
 * Wraps a SignalR HubConnection behind IHubConnectionWrapper. Each method forwards to the
 * connection, calling a fixed hub method name on the gateway.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;

namespace WelleVia.WebSocketsClient
{
    public class HubConnectionWrapper : IHubConnectionWrapper
    {
        public HubConnectionState State => _connection.State;
        private readonly HubConnection _connection;
        

        public HubConnectionWrapper(HubConnection connection)
        {
            // A null connection is rejected at construction, so the members below never need to
            // check for one.
            _connection = connection ?? throw new ArgumentNullException(nameof(connection));
        }

        /// <summary>
        /// Handlers are attached to the connection's own Closed event, so they run when the real
        /// connection closes.
        /// </summary>
        public event Func<Exception, Task> Closed
        {
            add => _connection.Closed += value;
            remove => _connection.Closed -= value;
        }

       
        /// <summary>
        /// SendAsync completes once the message is sent; it does not wait for any result from the
        /// gateway.
        /// </summary>
        public async Task AuditLogAuthFailure(int site, string user, string message)
        {
            await _connection.SendAsync("AuditLogAuthFailure",site,user,message);
        }

        public async Task AuditLogAuthSuccess(int site, string user, string message)
        {
            await _connection.SendAsync("AuditLogAuthSuccess",site,user,message);
        }

        public IDisposable On<T1>(string methodName, Action<T1> handler)
        {
            return _connection.On<T1>(methodName, handler);
        }

        /// <summary>
        /// Replies to gateway requests are sent through the hub method named ReceiveMessage.
        /// </summary>
        public async Task SendResponseToGateway(GatewayHelper.SignalRResponseMessage response)
        {
            await _connection.SendAsync("ReceiveMessage", response);
        }

        public async Task SmsOtpCodeViaGateway(int site, string user, string otpCode, string phoneNumber)
        {
            await _connection.SendAsync("SmsOtpCode", site, user, otpCode, phoneNumber);
        }

        public async Task StartAsync()
        {
            await _connection.StartAsync();
        }

        public async Task StopAsync()
        {
            await _connection.StopAsync();
        }
    }
}
