/*
 * Declares how SignalR request messages are handled against a url by filling in a supplied
 * response. Auth messages also return an AuthResult.
 */
using GatewayHelper;
using System.Threading.Tasks;

namespace WelleVia.WebSocketsClient
{
    public interface ISignalRMessageProcessor
    {
        Task ProcessNormalMessage(SignalRRequestMessage message, string url, SignalRResponseMessage response);
        Task<AuthResult> ProcessAuthMessage(SignalRRequestMessage message, string url, SignalRResponseMessage response);
    }
}
