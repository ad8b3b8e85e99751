// Stands in for the Lync SDK's client (Microsoft.Lync.Model.LyncClient): GetClient attaches to the Lync client
// running on the machine, and no Lync client runs here, so it throws ClientNotFoundException as the SDK does then.
using System;

namespace Microsoft.Lync.Model
{
    public enum ClientState
    {
        Invalid = -1,
        SignedOut = 0,
        SigningIn = 1,
        SignedIn = 2,
        SigningOut = 3,
    }

    public sealed class LyncClient
    {
        private LyncClient()
        {
        }

        public event EventHandler<ClientStateChangedEventArgs> StateChanged;

        public ClientState State { get; private set; }

        public ContactManager ContactManager { get; } = new ContactManager();

        public static LyncClient GetClient()
        {
            throw new ClientNotFoundException("The host process was not found. Lync is not running.");
        }
    }

    public class ClientStateChangedEventArgs : EventArgs
    {
        public ClientStateChangedEventArgs(ClientState oldState, ClientState newState)
        {
            OldState = oldState;
            NewState = newState;
        }

        public ClientState OldState { get; }

        public ClientState NewState { get; }
    }
}
