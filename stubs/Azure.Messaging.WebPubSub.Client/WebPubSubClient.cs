// Stands in for the Azure Web PubSub client (Azure.Messaging.WebPubSub.Client): one connection to a hub, given
// by its client access URI. The stand-in service keeps the connection over plain HTTP: POST to the URI opens it
// (answers {"connectionId"}), GET with the connection id waits for the messages sent to the hub (a JSON array of
// their data, empty after a while with none), DELETE closes it. A failed wait drops the connection; with
// AutoReconnect the client opens a new one on the same URI once a second until it is back or stopped.
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Azure.Messaging.WebPubSub.Clients
{
    public class WebPubSubClientOptions
    {
        public bool AutoReconnect { get; set; } = true;
    }

    public class WebPubSubConnectedEventArgs : EventArgs
    {
        internal WebPubSubConnectedEventArgs(string connectionId)
        {
            ConnectionId = connectionId;
        }

        public string ConnectionId { get; }
    }

    public class WebPubSubDisconnectedEventArgs : EventArgs
    {
        internal WebPubSubDisconnectedEventArgs(string connectionId)
        {
            ConnectionId = connectionId;
        }

        public string ConnectionId { get; }
    }

    public class ServerDataMessage
    {
        internal ServerDataMessage(BinaryData data)
        {
            Data = data;
        }

        public BinaryData Data { get; }
    }

    public class WebPubSubServerMessageEventArgs : EventArgs
    {
        internal WebPubSubServerMessageEventArgs(ServerDataMessage message)
        {
            Message = message;
        }

        public ServerDataMessage Message { get; }
    }

    public class WebPubSubClient
    {
        private readonly Uri clientAccessUri;
        private readonly WebPubSubClientOptions options;
        private readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
        private CancellationTokenSource stopping;
        private string connectionId;

        public WebPubSubClient(Uri clientAccessUri, WebPubSubClientOptions options = null)
        {
            this.clientAccessUri = clientAccessUri;
            this.options = options ?? new WebPubSubClientOptions();
        }

        public event Func<WebPubSubConnectedEventArgs, Task> Connected;

        public event Func<WebPubSubDisconnectedEventArgs, Task> Disconnected;

        public event Func<WebPubSubServerMessageEventArgs, Task> ServerMessageReceived;

        public async Task StartAsync(CancellationToken cancellationToken = default)
        {
            stopping = new CancellationTokenSource();
            await Open(cancellationToken).ConfigureAwait(false);
            CancellationToken stop = stopping.Token;
            _ = Task.Run(() => Receive(stop));
        }

        public async Task StopAsync()
        {
            stopping?.Cancel();
            string id = connectionId;
            connectionId = null;
            if (id != null)
            {
                try
                {
                    await http.DeleteAsync(Address(id)).ConfigureAwait(false);
                }
                catch (HttpRequestException)
                {
                }
            }
        }

        private async Task Open(CancellationToken cancellationToken)
        {
            HttpResponseMessage response = await http.PostAsync(clientAccessUri, new StringContent(string.Empty), cancellationToken).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            connectionId = System.Text.Json.JsonDocument.Parse(body).RootElement.GetProperty("connectionId").GetString();
            await Raise(Connected, new WebPubSubConnectedEventArgs(connectionId)).ConfigureAwait(false);
        }

        private async Task Receive(CancellationToken stop)
        {
            while (!stop.IsCancellationRequested)
            {
                string id = connectionId;
                try
                {
                    string body = await (await http.GetAsync(Address(id), stop).ConfigureAwait(false)).EnsureSuccessStatusCode().Content.ReadAsStringAsync().ConfigureAwait(false);
                    foreach (System.Text.Json.JsonElement data in System.Text.Json.JsonDocument.Parse(body).RootElement.EnumerateArray())
                    {
                        await Raise(ServerMessageReceived, new WebPubSubServerMessageEventArgs(new ServerDataMessage(BinaryData.FromString(data.GetString())))).ConfigureAwait(false);
                    }
                }
                catch (Exception) when (!stop.IsCancellationRequested)
                {
                    await Raise(Disconnected, new WebPubSubDisconnectedEventArgs(id)).ConfigureAwait(false);
                    while (!stop.IsCancellationRequested)
                    {
                        if (!options.AutoReconnect)
                        {
                            return;
                        }

                        try
                        {
                            await Task.Delay(1000, stop).ConfigureAwait(false);
                            await Open(stop).ConfigureAwait(false);
                            break;
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                catch (Exception)
                {
                    return;
                }
            }
        }

        private string Address(string id)
        {
            return clientAccessUri + (clientAccessUri.Query.Length > 0 ? "&" : "?") + "connectionId=" + Uri.EscapeDataString(id);
        }

        private static async Task Raise<T>(Func<T, Task> handlers, T args)
        {
            if (handlers == null)
            {
                return;
            }

            foreach (Func<T, Task> handler in handlers.GetInvocationList())
            {
                await handler(args).ConfigureAwait(false);
            }
        }
    }
}
