/*
 * Keeps one SignalR client connection open to each configured gateway and passes the requests it
 * receives to the local API. The static StartConnectionsToGateways creates one connector per
 * gateway URL and starts ConnectToServerAsync for each on the thread pool. Each connector's
 * constructor builds the hub connection, with the API key header and MessagePack, along with its
 * processing chain. When a connection closes for any reason other than a requested stop, the
 * Closed handler runs the same retry loop again. The _abort flag is the only way to end the
 * retries and the wait loop.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http.Connections.Client;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using EF6Model.Superplus;
using WelleVia.Authentication;
using WelleVia.Configuration;
using WelleVia.Providers.Database;

namespace WelleVia.WebSocketsClient
{
    /// <summary>
    /// Keeps one SignalR connection to a single gateway alive, retrying with growing delays and
    /// then every ten minutes until a stop is requested.
    /// </summary>
    public class ClientConnector
    {
        private readonly ILogger<ClientConnector> log;
        /// <summary>
        /// The flag is volatile because RequestStop sets it on one thread while the retry and wait
        /// loops read it on others.
        /// </summary>
        private volatile bool _abort;
        private readonly string _url;
        private readonly IHubConnectionWrapper _connection;
        private readonly SignalRClientMethods _signalRClientMethods;
        /// <summary>
        /// Counts attempts within a single call to ConnectToServerAsync, which resets it at the
        /// start.
        /// </summary>
        private int retryCount;
        /// <summary>
        /// Each instance draws its own base delay between 3000 and 4999 ms, so connectors created
        /// together retry at different moments.
        /// </summary>
        private readonly int _reconnectDelay = new Random().Next(3000, 5000);

        public ClientConnector(string url, HttpClient httpClient, string apiKey, IDatabaseConfiguration databaseConfiguration, IHTTPConfig httpConfig, ILogger<ClientConnector> log,
                               ILogger<SignalRMessageProcessor> signalRMessageProcessorLog, ILogger<SignalRClientMethods> signalRClientMethodsLog)
        {
            this.log = log;
            // Each connector opens its own SuperplusDB instead of taking one from a dependency
            // injection scope.
            var apiUserAuthentication = new ApiUserAuthentication(new SuperplusDB(databaseConfiguration.SuperplusConnectionString));
            ISignalRMessageProcessor processor = new SignalRMessageProcessor(httpClient, apiUserAuthentication, signalRMessageProcessorLog);

            _signalRClientMethods = new SignalRClientMethods(processor, httpConfig, signalRClientMethodsLog);

            _url = url;
            _connection = new HubConnectionWrapper(new HubConnectionBuilder().WithUrl(_url, options =>
            {
                options.Headers.Add("ApiKey", apiKey);
            })
            .AddMessagePackProtocol()
            .Build());

            // This hook starts a new reconnect cycle whenever the connection closes.
            _connection.Closed += ConnectionClosedAsync;

            // Each message the gateway sends to this method name is handed to
            // ProcessIncomingMessage, along with the wrapper so the reply goes back over the same
            // connection.
            _connection.On<GatewayHelper.SignalRRequestMessage>("SendMessageToPractice", (async (message) =>
                await _signalRClientMethods.ProcessIncomingMessage(message, _connection)));
        }

        /// <summary>
        /// Connects, then blocks its thread by polling every 100 ms until RequestStop is called,
        /// and then stops the connection.
        /// </summary>
        public async Task StartAsync()
        {
            log.LogDebug("Starting thread for SignalR connection to: {0}", _url);
            await ConnectToServerAsync();
            while (!_abort)
            {
                Thread.Sleep(100);
            }
            await _connection.StopAsync();
        }

        public void RequestStop()
        {
            _abort = true;
        }

        private const int CMaxRetries = 10;
        private const int CLongWait = 600000;


        /// <summary>
        /// Exceptions are logged and swallowed, so callers judge success only from the connection
        /// state afterwards.
        /// </summary>
        public async Task ConnectLogException()
        {
            try
            {
                await _connection.StartAsync();
                log.LogDebug("Connection established with: {0}", _url);  
            }
            catch (Exception e)
            {
                log.LogError(e, "Exception starting connection to WebSocket Gateway: {0}, retrying", _url);
            }
        }

        /// <summary>
        /// Because retryCount is reset here, every reconnect started by a closed connection gets a
        /// fresh set of fast retries.
        /// </summary>
        public async Task ConnectToServerAsync()
        {
            retryCount = 0;
            // Up to 11 attempts (0 to 10 inclusive), sleeping retryCount times the base delay
            // after each; with a 4000 ms base that is 4 s, 8 s, and so on up to 44 s, and a sleep
            // follows even a successful attempt. A requested stop ends the attempts.
            while (!_abort && _connection.State == HubConnectionState.Disconnected && retryCount <= CMaxRetries)
            {
                await ConnectLogException();
                retryCount++;
                Thread.Sleep(retryCount * _reconnectDelay);
            }

            if (!_abort && _connection.State == HubConnectionState.Disconnected)
            {
                log.LogError("Maximum of {0} retries reached, further attempts made at {1} ms intervals", CMaxRetries, CLongWait);
                // After the fast retries run out, attempts continue every 600000 ms (10 minutes)
                // until the connection is no longer disconnected or a stop is requested.
                while (!_abort && _connection.State == HubConnectionState.Disconnected)
                {
                    Thread.Sleep(CLongWait);
                    log.LogInformation("Attempting connection to gateway: {0}, after delay of {1} ms", _url, CLongWait);
                    await ConnectLogException();
                }
            }
        }

        private async Task ConnectionClosedAsync(Exception ex)
        {
            // A connection closed by a requested stop stays closed.
            if (_abort)
            {
                return;
            }
            log.LogError(ex, "Lost connection to {0}, attempting reconnect", _url);
            // Runs the full retry sequence, including the ten-minute phase, from inside the Closed
            // handler.
            await ConnectToServerAsync();
        }

        /// <summary>
        /// Reads the database ID and API key once and shares them across all gateways. Each
        /// connector is started without being awaited, so this method returns while the connections
        /// are still being made.
        /// </summary>
        public static void StartConnectionsToGateways(IAuthQuery authQuery, HttpClient httpClient,  AppConfiguration configuration, ILogger<ClientConnector> log,
                                                      ILogger<SignalRMessageProcessor> signalRMessageProcessorLog, ILogger<SignalRClientMethods> signalRClientMethodsLog)
        {
            
            log.LogInformation("Starting gateway connections, getting Database ID from superplus for authentication");
            var siteId = authQuery.GetDatabaseId().ToString();
            var apiKey = authQuery.GetApiKey();

            foreach (var gateway in configuration.GatewayServers)
            {
                if (gateway.ToUpper().StartsWith("HTTP"))  // checks whether its http or https and ignore if its not
                {
                    // The database ID is appended as the site query parameter. A gateway value G
                    // with ID 42 becomes G?site=42.
                    var url = gateway + "?site=" + siteId;
                    log.LogInformation("Starting WebSocket connection to API Gateway: {0}", url);

                    // The configuration object is passed in both as the database configuration and
                    // as the HTTP configuration.
                    var clientConnector = new ClientConnector(url, httpClient, apiKey, configuration, configuration, log, signalRMessageProcessorLog, signalRClientMethodsLog);
                    Task.Run(clientConnector.ConnectToServerAsync);
                    log.LogInformation("Started WebSocket connection thread for Gateway: {0}", url);
                }
                else
                {
                    log.LogWarning("'{0}' is not a valid URL, skipping connection attempt", gateway);
                }


            }
                            
        }
    }
}
