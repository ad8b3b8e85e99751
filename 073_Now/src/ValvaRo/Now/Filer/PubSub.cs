/*
 * Keeps a long-running connection to an Azure Web PubSub service, whose client access URI comes
 * from an HTTP API called with the ID token supplied by GraphEngine. Incoming JSON batches of mail
 * items are parsed and handed to GraphEngine, with desktop toasts shown along the way. StartPubSub
 * wires everything up, connects, then blocks the caller in WaitForExit until a polling check ends
 * the loop, and always disposes afterwards. Lost connections are retried through
 * AttemptReconnection, which can be triggered by disconnects, a 10-second fallback timer, network
 * restore, system resume and session unlock. The _isReconnecting, _needsReconnection and
 * _isDisposed flags, plus a one-slot semaphore, coordinate these triggers with the async and
 * process-exit disposal paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Kiota.Abstractions.Authentication;
using Azure.Messaging.WebPubSub.Clients;
using Microsoft.Win32;


namespace ValvaRo.Now.Filer
{
    /// <summary>
    /// Owns one WebPubSubClient at a time and replaces it on each reconnection. Event handlers run
    /// on library, timer and system threads, so the boolean fields are read and written from
    /// several threads without locking, apart from the work done inside AttemptReconnection.
    /// </summary>
    public class PubSub : IAsyncDisposable
    {
        /// <summary>
        /// Assigned in ConnectPubSub and reassigned by RecreateClient. It stays null when the first
        /// URI fetch fails, until a reconnection succeeds, which is why both disposal paths check
        /// it for null.
        /// </summary>
        private WebPubSubClient _client;
        /// <summary>
        /// Read once in the constructor, so a changed registry setting only takes effect in a new
        /// instance.
        /// </summary>
        private readonly string _apiBaseUrl;
        /// <summary>
        /// A single-slot semaphore that lets only one AttemptReconnection run at a time. Both
        /// disposal paths dispose it, which is why AttemptReconnection guards its Release against
        /// ObjectDisposedException.
        /// </summary>
        private readonly SemaphoreSlim _reconnectionLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// True only while a reconnection attempt holds the lock. The timer and the system event
        /// handlers read it without the lock as a cheap pre-check before queuing an attempt.
        /// </summary>
        private bool _isReconnecting;
        /// <summary>
        /// Set at the start of whichever disposal path runs first, so a second call to either path
        /// returns immediately. Reconnection code checks it before and after each await.
        /// </summary>
        private bool _isDisposed;
        /// <summary>
        /// Set when the first URI fetch fails or when the immediate reconnection in OnDisconnected
        /// fails. Cleared by OnConnected and by a successful AttemptReconnection. The fallback
        /// timer and the network, power and session handlers only act while it is true.
        /// </summary>
        private bool _needsReconnection;

        // True once the "ready" toast has been shown; re-armed on every disconnect.
        private bool _connectedNotified;
        /// <summary>
        /// Counts attempts since the last success and is reset to zero when a reconnection
        /// succeeds. It is only used in the log line, for example "attempt 3" after two failed
        /// retries.
        /// </summary>
        private int _reconnectionAttemptCount;
        /// <summary>
        /// Makes sure NowFilerTelemetry.Identify is called at most once per instance, and only
        /// after a non-empty email has been resolved.
        /// </summary>
        private bool _telemetryIdentified;

        private readonly string _tenant;
        private readonly GraphEngine _graphEngine;

        // Fallback timer for reliability
        private Timer _fallbackTimer;
        /// <summary>
        /// Used both as the due time and as the period, so the first fallback tick comes 10 seconds
        /// after StartFallbackTimer and then every 10 seconds.
        /// </summary>
        private readonly TimeSpan _fallbackInterval = TimeSpan.FromSeconds(10);
        private readonly SuggestionIndexRefresher _suggestionIndexRefresher = new SuggestionIndexRefresher();

        /// <summary>
        /// Reads the API base URL before checking the tenant, then subscribes to process-wide
        /// static events. Those events keep this instance reachable until UnsubscribeFromEvents
        /// runs.
        /// </summary>
        public PubSub(string tenant)
        {
            _apiBaseUrl = global::Common.Registry.UserSettings.NowFilerApiUrl;

            // A null tenant throws before GraphEngine is created and before any event is
            // subscribed, so nothing is left to clean up.
            _tenant = tenant ?? throw new ArgumentNullException(nameof(tenant));
            _graphEngine = new GraphEngine(tenant);

            // These handlers only start reconnections; they do nothing while _needsReconnection is
            // false.
            NetworkChange.NetworkAvailabilityChanged += OnNetworkAvailabilityChanged;
            SystemEvents.PowerModeChanged += OnPowerModeChanged;
            SystemEvents.SessionSwitch += OnSessionSwitch;

            // Registered so cleanup can still run synchronously when the process ends without
            // StartPubSub reaching its finally block.
            AppDomain.CurrentDomain.ProcessExit += OnProcessExit;
        }

        /// <summary>
        /// An async method cannot be awaited from ProcessExit, so the blocking variant is used. Its
        /// 1-second wait on the client keeps shutdown bounded.
        /// </summary>
        private void OnProcessExit(object sender, EventArgs e)
        {
            Util.Log("Process exit detected - performing synchronous cleanup");

            // Synchronous cleanup for process exit
            DisposeSynchronously();
        }

        /// <summary>
        /// Returns only after WaitForExit ends or an exception is thrown. The finally block
        /// disposes in both cases, and any exception is logged and rethrown to the caller after
        /// disposal.
        /// </summary>
        public async Task StartPubSub()
        {
            try
            {
                Util.Log($"Starting PubSub for tenant: {_tenant}");
                // Marks the state as disconnected until OnConnected reports a live connection.
                FilerState.SetNowDisconnected(true);

                NowFilerGraphRegistration.Register(_graphEngine);

                _graphEngine.StartFilerUIThread();

                // Started before the first URI fetch, so if that fetch fails and sets
                // _needsReconnection, retries begin within 10 seconds without any other trigger.
                StartFallbackTimer();

                _suggestionIndexRefresher.Start();

                // The failure kind is not used here, because GetClientAccessUriAsync has already
                // reported it to PersistentFailureNotifier.
                var (clientAccessUri, failure) = await GetClientAccessUriAsync();

                if (string.IsNullOrEmpty(clientAccessUri))
                {
                    Util.Log("CRITICAL ERROR: Could not retrieve client access URI from API - will retry via fallback mechanisms");
                    // Leaves recovery to the fallback timer and the system event handlers. _client
                    // stays null until one of them succeeds.
                    _needsReconnection = true;
                }
                else
                {
                    Util.Log("Successfully obtained client access URI, connecting to PubSub...");
                    // An exception from StartAsync goes to the catch below, so it is logged and
                    // rethrown, and the instance is disposed.
                    await ConnectPubSub(clientAccessUri);
                }

                // Blocks the calling thread synchronously. From here on, all work happens in
                // client event handlers, timer callbacks and system event threads.
                WaitForExit();

            }
            catch (Exception ex)
            {
                Util.LogException("StartPubSub", ex);
                throw;
            }
            finally
            {
                // Runs after normal exit and after a rethrown exception. It is a no-op if
                // process-exit cleanup already ran.
                await DisposeAsync();
            }
        }

        /// <summary>
        /// Handlers are attached before StartAsync so the Connected event of the first connection
        /// reaches OnConnected. AutoReconnect lets the library retry on its own, alongside this
        /// class's retries.
        /// </summary>
        private async Task ConnectPubSub(string clientAccessUri)
        {
            var clientOptions = new WebPubSubClientOptions
            {
                AutoReconnect = true
            };

            _client = new WebPubSubClient(new Uri(clientAccessUri), clientOptions);

            // Subscribe to events
            _client.ServerMessageReceived += OnServerMessageReceived;
            _client.Connected += OnConnected;
            _client.Disconnected += OnDisconnected;

            await _client.StartAsync();


        }

        /// <summary>
        /// Polls every 100 ms with no timeout. It returns when the protection check fails or when
        /// the diagnostics setting differs from the value captured on entry. For example, switching
        /// diagnostics from false to true ends the loop within about 100 ms, and StartPubSub then
        /// disposes.
        /// </summary>
        private void WaitForExit()
        {
            var diagnosticsEnabled = global::Common.Registry.UserSettings.EnableNowFilerDiagnostics;

            while (true)
            {
                // A false result ends the loop, which leads to disposal in StartPubSub.
                if (!Cyredor.ProtectionHelper.isSharedMemoryProtectionValid("BSM-961a29fc-adc0-11e3-a5e2-0800200c9a66-15-4"))
                {
                    Util.Log("Exiting: shared memory protection check failed");
                    break;
                }

                // Re-read on every iteration and compared with the value read once before the
                // loop.
                var currentDiagnostics = global::Common.Registry.UserSettings.EnableNowFilerDiagnostics;
                if (currentDiagnostics != diagnosticsEnabled)
                {
                    Util.Log($"Exiting: diagnostic mode changed from {diagnosticsEnabled} to {currentDiagnostics} — restarting to apply visibility");
                    break;
                }

                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Expects a root object with an "items" array and passes all valid items to GraphEngine in
        /// one call. Items that fail ParseMailItem, or that have an empty ItemId, are dropped. For
        /// example, three elements where one lacks "itemId" give a batch of two. Any exception,
        /// including malformed JSON or a processing failure, is logged and shown as a generic error
        /// toast, and is not rethrown.
        /// </summary>
        private async Task OnServerMessageReceived(WebPubSubServerMessageEventArgs eventArgs)
        {
            try
            {

                Util.Log("Received PubSub message");

                // Parse the message according to the new schema
                var messageData = eventArgs.Message.Data.ToString();

                // The document is disposed when the method ends. ParseMailItem copies what it
                // needs into strings, so nothing keeps a reference to its elements.
                using var document = JsonDocument.Parse(messageData);
                var root = document.RootElement;


                // Check if this is a valid PubSub mail item message
                if (root.TryGetProperty("items", out var itemsProperty) &&
                    itemsProperty.ValueKind == JsonValueKind.Array)
                {


                    var mailItems = new List<PubSubMailItemDetails>();
                    foreach (var itemElement in itemsProperty.EnumerateArray())
                    {

                        var mailItem = ParseMailItem(itemElement);
                        if (mailItem != null && !string.IsNullOrEmpty(mailItem.ItemId))
                        {
                            mailItems.Add(mailItem);
                        }
                    }

                    Util.Log($"Items count: {mailItems.Count}");

                    if (mailItems.Count > 0)
                    {
                        // Only the first item of the batch is written to the log, as a sample.
                        var sampleItem = mailItems[0];
                        Util.Log($"OnSend: {sampleItem.OnSend}");
                        Util.Log($"MmSendingItemGuid: {sampleItem.MmSendingItemGuid}");

                        // The toast is shown before processing starts, so it appears even if
                        // ProcessMailItemsAsync later fails.
                        DesktopNotifier.Show("ValvaRo Now",
                            BuildMessageReceivedNotificationBody(mailItems));

                        await _graphEngine.ProcessMailItemsAsync(mailItems);
                        Util.Log($"Successfully processed batch of {mailItems.Count} mail items");
                    }
                    else
                    {
                        // Reached when the array is empty or when every element was rejected.
                        Util.Log("Error: No valid items found in items array");
                        DesktopNotifier.ShowError("ValvaRo Now", "No valid items found in PubSub message.");


                    }
                }
                else
                {
                    // Also covers the case where "items" exists but is not an array.
                    Util.Log("Error: No items array found in message");
                    DesktopNotifier.ShowError("Bad request error", "No items array found in PubSub message.");

                }

            }
            catch (Exception ex)
            {
                Util.LogException("OnServerMessageReceived", ex);
                DesktopNotifier.ShowGenericError();
            }
        }

        /// <summary>
        /// Chooses singular or plural wording. For example, 1 gives "1 item" and 4 gives "4 items".
        /// The caller only calls it with a count above zero.
        /// </summary>
        private static string BuildMessageReceivedNotificationBody(List<PubSubMailItemDetails> mailItems)
        {
            if (mailItems.Count == 1)
            {
                return "Message received - 1 item. Processing in progress.";
            }
            return $"Message received - {mailItems.Count} items." +
                   " Processing in progress.";
        }

        /// <summary>
        /// Builds one item from a JSON element, or returns null on any failure. "itemId" and
        /// "onSend" are required: a missing property throws, and a non-boolean "onSend" throws, and
        /// the catch turns both into null. A JSON null itemId becomes an empty string, which the
        /// caller drops. The remaining fields are optional, but a present value of the wrong JSON
        /// type, such as a number where a string is expected, also throws and discards the whole
        /// item. The subject, sender, recipients, conversation and preview are read only when
        /// onSend is true.
        /// </summary>
        internal static PubSubMailItemDetails ParseMailItem(JsonElement itemElement)
        {
            try
            {
                // MmSendingItemGuid is read whatever onSend is. An explicit JSON null gives a null
                // string here.
                var mailItem = new PubSubMailItemDetails
                {
                    ItemId = itemElement.GetProperty("itemId").GetString() ?? string.Empty,
                    OnSend = itemElement.GetProperty("onSend").GetBoolean(),
                    MmSendingItemGuid = itemElement.TryGetProperty("mmSendingItemGuid", out var mmGuidProperty)
                        ? mmGuidProperty.GetString()
                        : null
                };

                // Parse conditional properties only if onSend is true
                if (mailItem.OnSend)
                {
                    // Parse subject
                    mailItem.Subject = itemElement.TryGetProperty("subject", out var subjectProperty) &&
                                       subjectProperty.ValueKind != JsonValueKind.Null
                        ? subjectProperty.GetString()
                        : null;

                    // Parse from
                    if (itemElement.TryGetProperty("from", out var fromProperty) &&
                        fromProperty.ValueKind != JsonValueKind.Null)
                    {
                        // Created only when "from" is present and not null. Missing inner fields
                        // become null. A "from" that is not an object makes TryGetProperty throw,
                        // which discards the item.
                        mailItem.From = new PubSubSender
                        {
                            EmailAddress = fromProperty.TryGetProperty("emailAddress", out var fromEmailProperty)
                                ? fromEmailProperty.GetString()
                                : null,
                            DisplayName = fromProperty.TryGetProperty("displayName", out var fromDisplayProperty)
                                ? fromDisplayProperty.GetString()
                                : null
                        };
                    }

                    // Parse toRecipients
                    if (itemElement.TryGetProperty("toRecipients", out var toRecipientsProperty) &&
                        toRecipientsProperty.ValueKind == JsonValueKind.Array)
                    {
                        // Recipients are appended to the ToRecipients collection the item already
                        // holds. A missing or non-array "toRecipients" leaves that collection as
                        // it was created.
                        foreach (var recipientElement in toRecipientsProperty.EnumerateArray())
                        {
                            // A recipient element that is not an object throws here and discards
                            // the whole item, not just that recipient.
                            var recipient = new PubSubRecipient
                            {
                                RecipientType = recipientElement.TryGetProperty("recipientType", out var typeProperty)
                                    ? typeProperty.GetString()
                                    : null,
                                EmailAddress = recipientElement.TryGetProperty("emailAddress", out var emailProperty)
                                    ? emailProperty.GetString()
                                    : null,
                                DisplayName = recipientElement.TryGetProperty("displayName", out var displayProperty)
                                    ? displayProperty.GetString()
                                    : null
                            };
                            mailItem.ToRecipients.Add(recipient);
                        }
                    }

                    // Parse conversationId
                    mailItem.ConversationId =
                        itemElement.TryGetProperty("conversationId", out var conversationProperty) &&
                        conversationProperty.ValueKind != JsonValueKind.Null
                            ? conversationProperty.GetString()
                            : null;

                    // Parse bodyPreview
                    mailItem.BodyPreview = itemElement.TryGetProperty("bodyPreview", out var bodyProperty) &&
                                           bodyProperty.ValueKind != JsonValueKind.Null
                        ? bodyProperty.GetString()
                        : null;

                    // Parse ccRecipients
                    if (itemElement.TryGetProperty("ccRecipients", out var ccRecipientsProperty) &&
                        ccRecipientsProperty.ValueKind == JsonValueKind.Array)
                    {
                        // Follows the same rules as the "to" recipients, appending to
                        // CcRecipients.
                        foreach (var recipientElement in ccRecipientsProperty.EnumerateArray())
                        {
                            var recipient = new PubSubRecipient
                            {
                                RecipientType = recipientElement.TryGetProperty("recipientType", out var typeProperty)
                                    ? typeProperty.GetString()
                                    : null,
                                EmailAddress = recipientElement.TryGetProperty("emailAddress", out var emailProperty)
                                    ? emailProperty.GetString()
                                    : null,
                                DisplayName = recipientElement.TryGetProperty("displayName", out var displayProperty)
                                    ? displayProperty.GetString()
                                    : null
                            };
                            mailItem.CcRecipients.Add(recipient);
                        }
                    }

                    // Parse bccRecipients
                    if (itemElement.TryGetProperty("bccRecipients", out var bccRecipientsProperty) &&
                        bccRecipientsProperty.ValueKind == JsonValueKind.Array)
                    {
                        // Follows the same rules as the "to" recipients, appending to
                        // BccRecipients.
                        foreach (var recipientElement in bccRecipientsProperty.EnumerateArray())
                        {
                            var recipient = new PubSubRecipient
                            {
                                RecipientType = recipientElement.TryGetProperty("recipientType", out var typeProperty)
                                    ? typeProperty.GetString()
                                    : null,
                                EmailAddress = recipientElement.TryGetProperty("emailAddress", out var emailProperty)
                                    ? emailProperty.GetString()
                                    : null,
                                DisplayName = recipientElement.TryGetProperty("displayName", out var displayProperty)
                                    ? displayProperty.GetString()
                                    : null
                            };
                            mailItem.BccRecipients.Add(recipient);
                        }
                    }
                }

                return mailItem;
            }
            catch (Exception ex)
            {
                Util.LogException("ParseMailItem", ex);
                // Null tells OnServerMessageReceived to skip this element and keep the rest of the
                // batch.
                return null;
            }
        }

        /// <summary>
        /// Raised by the first client and by every client RecreateClient builds, since each one
        /// gets the handler. Clearing _needsReconnection stops the timer and system handlers from
        /// starting further attempts. Nothing is awaited, so a completed task is returned.
        /// </summary>
        private Task OnConnected(WebPubSubConnectedEventArgs eventArgs)
        {


            Util.Log("PubSub Connected Successfully - Ready to receive messages");

            _needsReconnection = false;
            FilerState.SetNowDisconnected(false);

            if (!_telemetryIdentified)
            {
                // An empty result leaves _telemetryIdentified false, so resolution is tried again
                // on the next connection.
                var primaryEmail = ResolvePrimaryEmail();
                if (!string.IsNullOrEmpty(primaryEmail))
                {
                    NowFilerTelemetry.Identify(primaryEmail);
                    _telemetryIdentified = true;
                }
            }

            // Called on every successful connection, clearing any failure reported by the URI
            // fetch or by reconnection.
            PersistentFailureNotifier.OnResolved();

            // Show the "ready" toast only once per connection; OnDisconnected re-arms it.
            if (!_connectedNotified)
            {
                _connectedNotified = true;
                DesktopNotifier.Show("ValvaRo Now",
                    "Now Filer is ready and listening for messages.");
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// The primary SMTP address from the registry, falling back to the one GraphEngine
        /// resolves via GetPrimaryStmpEmail (which is then written back to the registry).
        /// </summary>
        private string ResolvePrimaryEmail()
        {
            // A registry value is trimmed and lower-cased before it is returned. The GraphEngine
            // value is returned as it is, but it is stored in the registry, so later calls take
            // the registry path and get the normalized form.
            var regEmail = global::Common.Utilities.Features.GetPrimaryEmailAddress();
            if (!string.IsNullOrEmpty(regEmail))
            {
                Util.Log("SMTP retrieved from pea registry");
                return regEmail.Trim().ToLowerInvariant();
            }

            var stmpEmail = _graphEngine.GetPrimaryStmpEmail();
            if (!string.IsNullOrEmpty(stmpEmail))
            {
                global::Common.Utilities.Features.SetPrimaryEmailAddress(stmpEmail);
            }
            // May be null or empty. OnConnected checks for that before identifying.
            return stmpEmail;
        }

        /// <summary>
        /// Clears the "ready" flag and the connected state, then tries to reconnect at once unless
        /// the instance is disposed or another attempt is running. In that case the running attempt
        /// is relied on. If the attempt fails, _needsReconnection hands recovery to the timer and
        /// the system event handlers.
        /// </summary>
        private async Task OnDisconnected(WebPubSubDisconnectedEventArgs eventArgs)
        {
            Util.Log("PubSub disconnected - attempting reconnection");

            // Re-arm the "ready" toast for the next successful connection.
            _connectedNotified = false;

            // Immediately set the monitor status to indicate Now Filer is disconnected
            FilerState.SetNowDisconnected(true);

            // Attempt immediate reconnection if we're not disposed
            if (!_isDisposed && !_isReconnecting)
            {
                var reconnected = await AttemptReconnection("OnDisconnected");
                if (!reconnected)
                {
                    // If immediate reconnection fails, mark for later retry
                    _needsReconnection = true;
                    Util.Log("Reconnection failed - waiting for user return");
                }

            }
        }

        /// <summary>
        /// Calls API to retrieve client access URI with authentication
        /// </summary>
        /// <returns>Client access URI, or null together with the kind of failure</returns>
        private async Task<(string ClientAccessUri, FailureKind? Failure)> GetClientAccessUriAsync()
        {
            try
            {

                Util.Log("Requesting client access URI from API...");

                // The token is fetched on each call, so every reconnection authenticates with
                // whatever GraphEngine currently holds.
                string idToken = _graphEngine.GetIdToken();

                if (string.IsNullOrEmpty(idToken))
                {
                    Util.Log("ERROR: ID token is not available - cannot authenticate API request");
                    PersistentFailureNotifier.OnDetected(FailureKind.Authentication);
                    return (null, FailureKind.Authentication);
                }

                // A new HttpClient is created for each call and disposed when the method returns.
                using var httpClient = new HttpClient();
                // When the timeout expires, the request is cancelled, and the exception reaches
                // the catch below as ServiceUnavailable.
                httpClient.Timeout = TimeSpan.FromSeconds(30);

                // Set the ID token in the Authorization header
                httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", idToken);

                var apiUrl = $"{_apiBaseUrl}/api/connection";

                Util.Log($"Calling API: {apiUrl}");
                var response = await httpClient.GetAsync(apiUrl);
                // A non-success status throws, so only 2xx bodies are parsed.
                response.EnsureSuccessStatusCode();

                var apiJson = await response.Content.ReadAsStringAsync();

                // Parse the API response
                using var apiDocument = JsonDocument.Parse(apiJson);
                var apiRoot = apiDocument.RootElement;

                // GetProperty throws if "success" is missing, and GetBoolean throws if it is not a
                // boolean. Both cases are handled by the catch.
                if (apiRoot.GetProperty("success").GetBoolean())
                {
                    var data = apiRoot.GetProperty("data");
                    var clientAccessUriFromApi = data.GetProperty("clientAccessUri").GetString();

                    if (string.IsNullOrEmpty(clientAccessUriFromApi))
                    {
                        // API returned success=true but clientAccessUri is missing/empty
                        Util.Log("API reported success but clientAccessUri was missing");
                        PersistentFailureNotifier.OnDetected(FailureKind.ServiceUnavailable);
                        return (null, FailureKind.ServiceUnavailable);
                    }

                    Util.Log("Successfully retrieved client access URI");
                    return (clientAccessUriFromApi, null);
                }

                // The whole response body is logged when the API reports "success": false.
                Util.Log($"API returned unsuccessful response: {apiJson}");
                PersistentFailureNotifier.OnDetected(FailureKind.ServiceUnavailable);
                return (null,FailureKind.ServiceUnavailable);
            }
            catch (Exception ex)
            {
                Util.LogException("GetClientAccessUriAsync", ex);
                PersistentFailureNotifier.OnDetected(FailureKind.ServiceUnavailable);
                return (null, FailureKind.ServiceUnavailable);
            }
        }

        /// <summary>
        /// Start a **fallback timer** for reliability - while a reconnection is needed,
        /// we retry periodically. This is a safety net in case other triggers fail.
        /// </summary>
        private void StartFallbackTimer()
        {
            // Any earlier timer is disposed first, so calling this twice still leaves only one
            // timer. Each tick hands the async work to Task.Run, so the timer callback returns at
            // once. Exceptions are logged inside the task rather than left unobserved.
            _fallbackTimer?.Dispose();
            _fallbackTimer = new Timer(_ =>
            {
                _ = Task.Run(async () =>
                {
                    try
                    {
                        // A cheap check without the lock. AttemptReconnection checks the disposal
                        // and in-progress state again after taking the lock.
                        if (_isDisposed || _isReconnecting || !_needsReconnection)
                            return;

                        Util.Log("Fallback timer: Safety net reconnection attempt");
                        await AttemptReconnection("FallbackTimer");
                    }
                    catch (Exception ex)
                    {
                        Util.LogException("FallbackTimer", ex);
                    }
                });
            }, null, _fallbackInterval, _fallbackInterval);
        }

        #region System Event Handlers

        private void OnNetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            Util.Log($"Network availability changed: {e.IsAvailable}");
            // The result of the attempt is discarded. On failure, _needsReconnection stays true
            // and the fallback timer keeps retrying.
            if (e.IsAvailable && _needsReconnection && !_isReconnecting)
            {
                Util.Log("Network restored - attempting reconnection");
                _ = Task.Run(async () => await AttemptReconnection("NetworkRestored"));
            }
        }

        private void OnPowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            Util.Log($"Power mode changed: {e.Mode}");
            // Only a Resume event triggers a reconnection. Other power modes are only logged.
            if (e.Mode == PowerModes.Resume && _needsReconnection && !_isReconnecting)
            {
                Util.Log("System resumed - User is back! Attempting reconnection");
                _ = Task.Run(async () =>
                {
                    // Waits 2 seconds before calling the API, giving the system time to finish
                    // resuming.
                    await Task.Delay(2000); // Wait for the system to fully resume
                    await AttemptReconnection("SystemResume");
                });
            }
        }

        private void OnSessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            Util.Log($"Session switch: {e.Reason}");

            // Here's the key: when the user unlocks their PC, they're back!
            if (e.Reason == SessionSwitchReason.SessionUnlock && _needsReconnection && !_isReconnecting)
            {
                Util.Log("User unlocked PC - attempting reconnection");
                _ = Task.Run(async () => await AttemptReconnection("SessionUnlock"));
            }
            else if (e.Reason == SessionSwitchReason.SessionLock)
            {
                Util.Log("User locked PC");
            }
        }

        #endregion

        #region Reconnection Logic

        /// <summary>
        /// Returns true only when a fresh URI was obtained, a new client started, and no disposal
        /// happened in between. Callers queue on the semaphore, so attempts never overlap. URI
        /// failures are reported inside GetClientAccessUriAsync, and client failures are reported
        /// here as ServiceUnavailable.
        /// </summary>
        private async Task<bool> AttemptReconnection(string trigger)
        {
            await _reconnectionLock.WaitAsync();
            try
            {
                if (_isReconnecting || _isDisposed)
                {
                    return false;
                }

                _isReconnecting = true;
                // Counts this attempt before any work, so the log shows attempt 1 on the first
                // retry after a success.
                _reconnectionAttemptCount++;


                Util.Log($"Attempting reconnection from {trigger} (attempt {_reconnectionAttemptCount})");

                try
                {
                    // Get a fresh URI
                    var (clientAccessUri, failure) = await GetClientAccessUriAsync().ConfigureAwait(false);
                    if (string.IsNullOrEmpty(clientAccessUri))
                    {
                        Util.Log("Failed to get client access URI");
                        return false;
                    }

                    // Checked again after the HTTP await, because disposal may have started while
                    // the request was in flight.
                    if (_isDisposed)
                    {
                        return false;
                    }

                    // Create new client with fresh URI
                    await RecreateClient(clientAccessUri).ConfigureAwait(false);
                    // Disposal may have run during RecreateClient and stopped a different client
                    // instance, so the client started just now is stopped here.
                    if (_isDisposed)
                    {
                        await _client.StopAsync().ConfigureAwait(false);
                        return false;
                    }
                    Util.Log($"Successfully reconnected via {trigger}!");
                    // Clearing the flag stops the timer and the system handlers from starting more
                    // attempts.
                    _needsReconnection = false;
                    _reconnectionAttemptCount = 0;
                    return true;
                }
                catch (Exception ex)
                {
                    Util.LogException("AttemptReconnection", ex);
                    PersistentFailureNotifier.OnDetected(FailureKind.ServiceUnavailable);
                    return false;
                }
            }
            finally
            {
                // Cleared before Release, so the next caller waiting on the semaphore sees that no
                // attempt is running.
                _isReconnecting = false;
                try
                {
                    _reconnectionLock.Release();
                }
                catch (ObjectDisposedException)
                {
                    // The lock was disposed during the attempt; nothing is left to release.
                }
            }
        }

        /// <summary>
        /// Detaches the handlers from the old client before stopping it, so stopping it does not
        /// raise OnDisconnected on this instance and start another attempt. Errors while stopping
        /// the old client are logged and ignored so the new client is still created. If the new
        /// client's StartAsync throws, _client already refers to the new client and the exception
        /// reaches AttemptReconnection.
        /// </summary>
        private async Task RecreateClient(string clientAccessUri)
        {
            // Clean up old client
            if (_client != null)
            {
                try
                {
                    _client.ServerMessageReceived -= OnServerMessageReceived;
                    _client.Connected -= OnConnected;
                    _client.Disconnected -= OnDisconnected;
                    await _client.StopAsync();
                }
                catch (Exception ex)
                {
                    Util.LogException("RecreateClient - cleanup old client", ex);
                }
            }

            // Create new client
            var clientOptions = new WebPubSubClientOptions
            {
                AutoReconnect = true,
            };

            // Gets the same AutoReconnect option and the same three handlers as the client created
            // in ConnectPubSub.
            _client = new WebPubSubClient(new Uri(clientAccessUri), clientOptions);

            // Re-subscribe to events
            _client.ServerMessageReceived += OnServerMessageReceived;
            _client.Connected += OnConnected;
            _client.Disconnected += OnDisconnected;

            await _client.StartAsync();

        }

        #endregion

        #region Cleanup

        /// <summary>
        /// Sets _isDisposed first, so reconnection code that checks the flag stops starting new
        /// work. It then removes the static subscriptions, stops the timer, the suggestion
        /// refresher and the client, and disposes the semaphore. Errors are logged and not thrown,
        /// so disposal never fails the caller.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            if (_isDisposed) return;
            _isDisposed = true;

            Util.Log("Starting async disposal...");

            // Clears the disconnected state when shutting down, rather than leaving it set.
            FilerState.SetNowDisconnected(false);

            try
            {
                // Unsubscribe from system events
                UnsubscribeFromEvents();

                // Stop timers
                _fallbackTimer?.Dispose();

                _suggestionIndexRefresher.Dispose();

                if (_client != null)
                {
                    try
                    {
                        await _client.StopAsync().ConfigureAwait(false);
                        Util.Log("PubSub client stopped successfully");
                    }
                    catch (Exception ex)
                    {
                        Util.LogException("DisposeAsync - stopping client", ex);
                    }
                }

                // Disposing the semaphore while an attempt holds it is why AttemptReconnection
                // catches ObjectDisposedException on Release.
                _reconnectionLock?.Dispose();
                Util.Log("Async disposal completed successfully");
            }
            catch (Exception ex)
            {
                Util.LogException("DisposeAsync", ex);
            }
        }

        /// <summary>
        /// Synchronous disposal for cases where we can't wait (like process exit)
        /// </summary>
        private void DisposeSynchronously()
        {
            if (_isDisposed) return;
            _isDisposed = true;

            Util.Log("Performing synchronous cleanup...");

            FilerState.SetNowDisconnected(false);

            try
            {
                // Unsubscribe from system events
                UnsubscribeFromEvents();

                // Stop timers
                _fallbackTimer?.Dispose();

                _suggestionIndexRefresher.Dispose();

                // Synchronous disposal of client if possible
                if (_client != null)
                {
                    try
                    {
                        // Wait only briefly for the client to stop
                        var stopTask = _client.StopAsync();
                        // On timeout the client is left stopping in the background and cleanup
                        // continues. A faulted stop task throws from Wait, and the catch below
                        // logs it.
                        if (!stopTask.Wait(TimeSpan.FromSeconds(1)))
                        {
                            Util.Log("Client stop timed out during process exit");

                        }
                    }
                    catch (Exception ex)
                    {
                        Util.LogException("DisposeSynchronously - stopping client", ex);
                    }
                }

                _reconnectionLock?.Dispose();
                Util.Log("Synchronous cleanup completed");
            }
            catch (Exception ex)
            {
                Util.LogException("DisposeSynchronously", ex);
            }
        }

        /// <summary>
        /// Removes the four static subscriptions made in the constructor, so process-wide events
        /// stop referencing this instance. Removing ProcessExit also means process exit does not
        /// call DisposeSynchronously after an async disposal has run.
        /// </summary>
        private void UnsubscribeFromEvents()
        {
            try
            {
                NetworkChange.NetworkAvailabilityChanged -= OnNetworkAvailabilityChanged;
                SystemEvents.PowerModeChanged -= OnPowerModeChanged;
                SystemEvents.SessionSwitch -= OnSessionSwitch;
                AppDomain.CurrentDomain.ProcessExit -= OnProcessExit;
            }
            catch (Exception ex)
            {
                Util.LogException("UnsubscribeFromSystemEvents", ex);
            }
        }

        #endregion
    }

    // standard access to AccessTokenProvider
    // called by Microsoft.Kiota.Abstractions.Authentication.BaseBearerTokenAuthenticationProvider
    public class TokenProvider : IAccessTokenProvider
    {
        /// <summary>
        /// Set once in the constructor and returned unchanged for every request. This class does
        /// not refresh the token or check its expiry.
        /// </summary>
        private string _accesstoken;

        public TokenProvider(string accesstoken)
        {
            _accesstoken = accesstoken;
        }

        /// <summary>
        /// Ignores the URI, the context dictionary and the cancellation token, and returns an
        /// already completed task.
        /// </summary>
        public Task<string> GetAuthorizationTokenAsync(Uri uri,
            Dictionary<string, object> additionalAuthenticationContext = null,
            CancellationToken cancellationToken = default)
        {
            return Task.FromResult(_accesstoken);
        }
        /// <summary>
        /// No value is assigned to it in this class.
        /// </summary>
        public Microsoft.Kiota.Abstractions.Authentication.AllowedHostsValidator AllowedHostsValidator { get; }
    }



}
