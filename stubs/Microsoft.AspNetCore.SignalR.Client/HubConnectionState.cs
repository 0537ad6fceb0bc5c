// Stand-in for what SignalR.Client 1.2.14 lacks and later clients have (those later clients
// do not load beside Kestrel 2.3): HubConnectionState and HubConnection.State. The state is read
// from the live connection, whose private _connectionState is set only while it is connected.
using System.Reflection;

namespace Microsoft.AspNetCore.SignalR.Client
{
    public enum HubConnectionState
    {
        Disconnected,
        Connected
    }

    public static class HubConnectionStateExtensions
    {
        private static readonly FieldInfo ConnectionStateField =
            typeof(HubConnection).GetField("_connectionState", BindingFlags.Instance | BindingFlags.NonPublic);

        extension(HubConnection connection)
        {
            public HubConnectionState State =>
                ConnectionStateField.GetValue(connection) == null ? HubConnectionState.Disconnected : HubConnectionState.Connected;
        }
    }
}
