/*
 * Turns mail-item notifications into filing batches using Microsoft Graph, and writes a filed-by
 * marker back onto sent messages. ProcessMailItemsAsync builds or reuses a GraphServiceClient from
 * a per-tenant access token, reads the signed-in user's profile and looks up a store value in the
 * current user's registry. It then builds one Item per notification, either fetching the message
 * from Graph or, for on-send items, building it from the notification itself, and enqueues them
 * together on a static synchronized queue. StartFilerUIThread hands that same queue to the filing
 * UI on an STA thread, so every instance shares it. The client and the token it was built from are
 * guarded by one lock and the cached profile by an async semaphore; SetMmFiledByAsync and
 * GetPrimaryStmpEmail reuse the same client.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Common.Registry;
using Common.Utilities;
using ValvaRo.Authentication;
using ValvaRo.Authentication.Credential;
using Pellenex.ValvaRo.FilingUI;
using ValvaRo.Now.Filer;
using ValvaRo.Suggestions;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.IdentityModel.Tokens;
using Microsoft.Kiota.Abstractions;
using Microsoft.Kiota.Abstractions.Authentication;
using Microsoft.Win32;

/// <summary>
/// Holds one tenant's Graph client, cached profile and ID token provider; instances share nothing
/// except the static filing queue.
/// </summary>
internal class GraphEngine
{
    /// <summary>
    /// Uses one GraphCredentialManager instance as both the credential reader and the credential
    /// seeder of the ID token provider, with no diagnostics callback.
    /// </summary>
    public GraphEngine(string tenant)
    {
        if (tenant == null)
            throw new ArgumentNullException("tenant");
        this._tenant = tenant;
        GraphCredentialManager credentialManager = new GraphCredentialManager();
        this._idTokenProvider = new NowFilerIdTokenProvider(tenant, credentialManager, credentialManager, null);
    }
    
    /// <summary>
    /// Lets the reader and seeder be supplied separately, with an optional diagnostics callback
    /// passed straight to the ID token provider; otherwise it behaves like the public constructor.
    /// </summary>
    internal GraphEngine(string tenant, INowModeGraphCredentialReader reader, INowModeGraphCredentialSeeder seeder, Action<string> diagnostics = null)
    {
        if (tenant == null)
            throw new ArgumentNullException("tenant");
        this._tenant = tenant;
        this._idTokenProvider = new NowFilerIdTokenProvider(tenant, reader, seeder, diagnostics);
    }
    
    /// <summary>
    /// Starts a new STA thread that runs UiEngine over the static queue, which
    /// ProcessMailItemsAsync fills; each call starts another thread on that same queue.
    /// </summary>
    public void StartFilerUIThread()
    {
        Thread thread = new Thread(delegate()
        {
            ValvaRo.Now.OnSend.FilerUI.UiEngine(GraphEngine._filingqueue);
        });
        // The apartment state has to be set before Start, because setting it on a running thread
        // throws.
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
    }

    /// <summary>
    /// Static and synchronized, so all GraphEngine instances and the UI thread share one queue and
    /// concurrent Enqueue calls are safe; each entry is an ItemBatch.
    /// </summary>
    private static readonly Queue _filingqueue = Queue.Synchronized(new Queue());
    
    private readonly string _tenant;
    
    /// <summary>
    /// Null until a token has been obtained; EnsureGraphClientInitialized builds it and replaces it
    /// under _userClientLock whenever the access token changes.
    /// </summary>
    private GraphServiceClient _userClient;
    
    private readonly object _userClientLock = new object();
    
    /// <summary>
    /// The access token the current client was built with; a different token from the credential
    /// source triggers a new client, and GetUserProfileAsync reads it to find the cache expiry.
    /// </summary>
    private string _lastGraphToken;

    private readonly NowFilerIdTokenProvider _idTokenProvider;
    
    /// <summary>
    /// Profile cached by GetUserProfileAsync; it is reused only while the two fields below still
    /// match.
    /// </summary>
    private User _cachedUserProfile;
    
    /// <summary>
    /// The client instance that fetched the cached profile; because a new token means a new client,
    /// a client mismatch invalidates the cache.
    /// </summary>
    private GraphServiceClient _cachedUserProfileClient;
    
    /// <summary>
    /// Expiry of the token the cached profile was fetched with; the starting MinValue makes the
    /// first lookup always fetch.
    /// </summary>
    private DateTime _cachedTokenExpiryUtc = DateTime.MinValue;
    
    /// <summary>
    /// Admits one profile lookup at a time, so concurrent callers do not fetch and overwrite the
    /// cache together; unlike lock, it can be awaited.
    /// </summary>
    private readonly SemaphoreSlim _userProfileLock = new SemaphoreSlim(1, 1);
    
    /// <summary>
    /// Named extended property carrying the sending item guid, which
    /// FindMessageBySendingItemGuidAsync searches for.
    /// </summary>
    private const string SendingItemGuidPropertyId = "String {00020386-0000-0000-C000-000000000046} Name mmsendingitemguid";
    
    /// <summary>
    /// Named extended property that receives the filed-by name; ReadMmFiledByAsync finds it by the
    /// mmfiledby part of the id.
    /// </summary>
    private const string FiledByPropertyId = "String {00020386-0000-0000-C000-000000000046} Name mmfiledby";
    
    /// <summary>
    /// Sent as a Prefer header on the search, patch and read calls, so Graph returns and accepts
    /// immutable ids and the id found by the search stays usable by the later calls.
    /// </summary>
    private const string ImmutableIdPreferHeader = "IdType=\"ImmutableId\"";
    /// <summary>
    /// Fields requested for each message fetched for the filing dialog, limiting each response to
    /// these properties.
    /// </summary>
    private static readonly string[] MessageSelectForFilingDialog = new string[]
        {
            "id",
            "subject",
            "from",
            "toRecipients",
            "ccRecipients",
            "bccRecipients",
            "conversationId",
            "body",
            "bodyPreview"
        };

    /// <summary>
    /// Number of messages, newest by sent time, searched for a sending guid; a message older than
    /// these is never found.
    /// </summary>
    private const int RecentMessageScanSize = 100;
    
    /// <summary>
    /// Wait after each write-and-confirm round in SetMmFiledByAsync: five rounds with doubling
    /// delays, 31 seconds of waiting in total before giving up.
    /// </summary>
    private static readonly int[] MmFiledByRoundDelaysMs = new int[]
        {
            1000,
            2000,
            4000,
            8000,
            16000
        };
    
    /// <summary>
    /// Decodes the base64 id and keeps only its last 16 bytes as 32 uppercase hex digits; for
    /// example, a 22-byte decoded id yields the hex of bytes 6 through 21. Empty input, fewer than
    /// 16 bytes or invalid base64 all give an empty string instead of an exception.
    /// </summary>
    internal static string NormalizeConversationId(string base64ConversationId)
    {
        if (string.IsNullOrEmpty(base64ConversationId))
        {
            return string.Empty;
        }
        try
        {
            byte[] array = Convert.FromBase64String(base64ConversationId);
            if (array.Length < 16)
            {
                return string.Empty;
            }
            // BitConverter.ToString joins bytes as "AB-CD-…", so removing the dashes leaves
            // exactly two hex digits per byte.
            return BitConverter.ToString(array.Skip(array.Length - 16).ToArray()).Replace("-", "").ToUpperInvariant();
        }
        catch (FormatException)
        {
            return string.Empty;
        }
    }
    
    /// <summary>
    /// Builds a Graph Message from the notification payload alone, with no Graph call, and
    /// normalizes its conversation id the same way fetched messages are, so both paths produce the
    /// same form.
    /// </summary>
    internal static Message BuildMessageFromPayload(PubSubMailItemDetails item)
    {
        Message message = new Message
        {
            Subject = item.Subject,
            ConversationId = GraphEngine.NormalizeConversationId(item.ConversationId),
            BodyPreview = item.BodyPreview
        };
        PubSubSender pubSubEmailAddress = item.From;
        // A missing sender leaves From null rather than an empty Recipient.
        message.From = ((pubSubEmailAddress == null) ?
                null :
                new Recipient
                {
                    EmailAddress = new EmailAddress
                    {
                        Address = pubSubEmailAddress.EmailAddress,
                        Name = pubSubEmailAddress.DisplayName
                    }
                });
        // A null recipient list becomes an empty list here and for Cc and Bcc below, so none of
        // the three recipient lists on the result is null.
        message.ToRecipients = (from r in item.ToRecipients ?? new List<PubSubRecipient>()
                                select new Recipient
                                {
                                    EmailAddress = new EmailAddress
                                    {
                                        Address = r.EmailAddress,
                                        Name = r.DisplayName
                                    }
                                }).ToList<Recipient>();
        message.CcRecipients = (from r in item.CcRecipients ?? new List<PubSubRecipient>()
                                select new Recipient
                                {
                                    EmailAddress = new EmailAddress
                                    {
                                        Address = r.EmailAddress,
                                        Name = r.DisplayName
                                    }
                                }).ToList<Recipient>();
        message.BccRecipients = (from r in item.BccRecipients ?? new List<PubSubRecipient>()
                                 select new Recipient
                                 {
                                     EmailAddress = new EmailAddress
                                     {
                                         Address = r.EmailAddress,
                                         Name = r.DisplayName
                                     }
                                 }).ToList<Recipient>();
        return message;
    }
    
    /// <summary>
    /// Wraps the payload as an Item with empty entry id and store value and the on-send flag set,
    /// returning an already completed task; a null payload gives null. filedByNameProvider is
    /// called once per item.
    /// </summary>
    internal static Task<Item> ResolveOnSendItemAsync(PubSubMailItemDetails item, string batchGuid, Func<string> filedByNameProvider)
    {
        Item result;
        if (item == null)
        {
            result = null;
        }
        else
        {
            // The item's own sending guid wins over the batch guid: a null payload guid with batch
            // guid "g1" gives "g1", and with both null the Item has no guid, which
            // ProcessMailItemsAsync logs.
            string text = item.MmSendingItemGuid ?? batchGuid;
            result = new Item(GraphEngine.BuildMessageFromPayload(item), string.Empty, string.Empty, true, text, filedByNameProvider());
        }
        return Task.FromResult<Item>(result);
    }
    
    /// <summary>
    /// Writes the filed-by name onto one message and confirms it by reading it back, for up to five
    /// rounds. The message is identified by its Graph id when one is given, otherwise found by its
    /// sending guid, and the search is repeated each round until it matches. It needs a client
    /// already built by EnsureGraphClientInitialized and only logs when there is none; Graph errors
    /// are caught and logged, not thrown.
    /// </summary>
    public async Task SetMmFiledByAsync(string graphMessageId, string sendingItemGuid, string filedByName)
    {
        // Nothing can be done without a name, without at least one of the two identifiers, or
        // without a client.
        if (string.IsNullOrEmpty(filedByName) || (string.IsNullOrEmpty(graphMessageId) && string.IsNullOrEmpty(sendingItemGuid)) || this._userClient == null)
        {
            Util.Log("mmfiledby: not attempted - filedByName='" + filedByName + "', graphMessageId='" + graphMessageId + "', mmsendingitemguid='" + sendingItemGuid + "', graphClient=" + ((this._userClient == null) ? "unavailable" : "ready"), null);
        }
        else
        {
            string messageId = graphMessageId;
            Exception lastError = null;
            // Each round resolves the id if needed, patches, waits, then reads back; the wait sits
            // between write and read so the write has time to show up before it is checked.
            foreach (int delayMs in GraphEngine.MmFiledByRoundDelaysMs)
            {
                try
                {
                    if (string.IsNullOrEmpty(messageId))
                    {
                        Message message = await this.FindMessageBySendingItemGuidAsync(sendingItemGuid);
                        messageId = ((message != null) ? message.Id : null);
                    }
                    if (!string.IsNullOrEmpty(messageId))
                    {
                        await this.PatchMmFiledByAsync(messageId, filedByName);
                    }
                }
                catch (Exception ex)
                {
                    // The error is kept rather than thrown, so the round still waits and the next
                    // round tries again; only the last error is reported.
                    lastError = ex;
                }
                // The wait runs even after a failed patch, so failing rounds are still spaced by
                // the delay schedule.
                await Task.Delay(delayMs);
                // With no id yet there is nothing to read back, and the next round searches again.
                if (string.IsNullOrEmpty(messageId))
                {
                    continue;
                }
                // A non-empty read-back ends the method; an empty or failed read falls through to
                // the next round, which patches again.
                if (!string.IsNullOrEmpty(await this.ReadMmFiledByAsync(messageId)))
                {
                    return;
                }
            }
            // The log names the guid when one was given, otherwise the Graph id.
            string targetDescription = string.IsNullOrEmpty(sendingItemGuid) ? ("message " + graphMessageId) : ("mmsendingitemguid " + sendingItemGuid);
            // A recorded error takes priority; otherwise a null id means the search never matched,
            // and an id means the patches went through but the read-backs stayed empty.
            string outcome = (lastError == null) ? ((messageId == null) ? "the message was never found in the mailbox" : "every write was accepted but the property never persisted") : ("last error: " + lastError.Message);
            Util.Log(string.Format("mmfiledby: FAILED - could not set '{0}' on {1} after {2} write-and-confirm rounds ({3}). Search will show FiledBy blank for it.", new object[]
            {
                filedByName,
                targetDescription,
                GraphEngine.MmFiledByRoundDelaysMs.Length,
                outcome
            }), null);
        }
    }

    /// <summary>
    /// Lists the newest RecentMessageScanSize messages by sent time with only the sending-guid
    /// property expanded, and returns the first whose value equals the guid ignoring case, or null
    /// when none matches.
    /// </summary>
    private async Task<Message> FindMessageBySendingItemGuidAsync(string sendingItemGuid)
    {
        MessageCollectionResponse response = await this._userClient.Me.Messages.GetAsync(delegate (RequestConfiguration<Microsoft.Graph.Me.Messages.MessagesRequestBuilder.MessagesRequestBuilderGetQueryParameters> requestConfiguration)
        {
            requestConfiguration.Headers.Add("Prefer", new string[]
            {
                GraphEngine.ImmutableIdPreferHeader
            });
            requestConfiguration.QueryParameters.Select = new string[]
            {
                "id",
                "sentDateTime"
            };
            // The $filter inside $expand makes Graph return just that one extended property per
            // message, so the matching below sees only sending-guid values.
            requestConfiguration.QueryParameters.Expand = new string[]
            {
                "singleValueExtendedProperties($filter=id eq 'String {00020386-0000-0000-C000-000000000046} Name mmsendingitemguid')"
            };
            requestConfiguration.QueryParameters.Orderby = new string[]
            {
                "sentDateTime desc"
            };
            requestConfiguration.QueryParameters.Top = new int?(GraphEngine.RecentMessageScanSize);
        }, default(CancellationToken));
        // A null response or value list means no match rather than an error.
        List<Message> candidates = (response != null) ? response.Value : null;
        if (candidates == null)
        {
            return null;
        }
        return candidates.FirstOrDefault(delegate (Message candidate)
        {
            List<SingleValueLegacyExtendedProperty> properties = candidate.SingleValueExtendedProperties;
            return properties != null && properties.Any(delegate (SingleValueLegacyExtendedProperty property)
            {
                // Empty property values never count as a match.
                return !string.IsNullOrEmpty(property.Value) && string.Equals(property.Value, sendingItemGuid, StringComparison.OrdinalIgnoreCase);
            });
        });
    }
    
    /// <summary>
    /// Sends a PATCH carrying only the filed-by extended property, so no other message fields
    /// change; exceptions from the call are left to SetMmFiledByAsync, which catches them.
    /// </summary>
    private Task PatchMmFiledByAsync(string graphMessageId, string filedByName)
    {
        Message item = new Message
        {
            SingleValueExtendedProperties = new List<SingleValueLegacyExtendedProperty>
            {
                new SingleValueLegacyExtendedProperty
                {
                    Id = GraphEngine.FiledByPropertyId,
                    Value = filedByName
                }
            }
        };
        return this._userClient.Me.Messages[graphMessageId].PatchAsync(item, delegate(RequestConfiguration<DefaultQueryParameters> requestConfiguration)
        {
            requestConfiguration.Headers.Add("Prefer", new string[]
            {
                GraphEngine.ImmutableIdPreferHeader
            });
        }, default(CancellationToken));
    }
    
    /// <summary>
    /// Returns the message's filed-by value, or null when the message, its property list or the
    /// property is missing, or when any call throws; the retry loop treats null as not yet
    /// persisted.
    /// </summary>
    private async Task<string> ReadMmFiledByAsync(string graphMessageId)
    {
        try
        {
            Message message = await this._userClient.Me.Messages[graphMessageId].GetAsync(delegate (RequestConfiguration<Microsoft.Graph.Me.Messages.Item.MessageItemRequestBuilder.MessageItemRequestBuilderGetQueryParameters> requestConfiguration)
            {
                requestConfiguration.Headers.Add("Prefer", new string[]
                {
                    GraphEngine.ImmutableIdPreferHeader
                });
                requestConfiguration.QueryParameters.Select = new string[]
                {
                    "id"
                };
                requestConfiguration.QueryParameters.Expand = new string[]
                {
                    "singleValueExtendedProperties($filter=id eq 'String {00020386-0000-0000-C000-000000000046} Name mmfiledby')"
                };
            }, default(CancellationToken));
            List<SingleValueLegacyExtendedProperty> properties = (message != null) ? message.SingleValueExtendedProperties : null;
            if (properties == null)
            {
                return null;
            }
            SingleValueLegacyExtendedProperty filedByProperty = properties.FirstOrDefault(delegate (SingleValueLegacyExtendedProperty property)
            {
                // The id is matched by a case-insensitive search for mmfiledby within it rather
                // than by exact equality with FiledByPropertyId.
                return property.Id != null && property.Id.IndexOf("mmfiledby", StringComparison.OrdinalIgnoreCase) >= 0;
            });
            return (filedByProperty != null) ? filedByProperty.Value : null;
        }
        catch
        {
            return null;
        }
    }
    
    /// <summary>
    /// Asks the shared authentication provider for the "graph" token of the credential source; any
    /// status other than Ready gives an empty string, which EnsureGraphClientInitialized treats as
    /// no token.
    /// </summary>
    private static string GetGraphToken(string credentialSourceName)
    {
        IAuthenticationInfo graphAuthenticationInfo = AuthenticationInfoProvider.Instance.GetAuthenticationInfo(credentialSourceName, "graph");
        string result;
        if (graphAuthenticationInfo.Status != AuthenticationInfoStatus.Ready)
        {
            result = string.Empty;
        }
        else
        {
            result = graphAuthenticationInfo.AuthenticationTokenAsString;
        }
        return result;
    }
    
    /// <summary>
    /// Delegates to the ID token provider built in the constructor; it uses neither the Graph
    /// client nor the access token held here.
    /// </summary>
    public string GetIdToken()
    {
        return this._idTokenProvider.GetIdToken();
    }
    
    /// <summary>
    /// Returns the JWT's ValidTo in UTC without validating the token. Empty input, a string that is
    /// not a readable JWT, or a parse error give DateTime.MinValue, which makes GetUserProfileAsync
    /// treat its cache as expired and fetch again on every call.
    /// </summary>
    internal static DateTime GetAccessTokenExpiryUtc(string accessToken)
    {
        DateTime result;
        if (string.IsNullOrEmpty(accessToken))
        {
            result = DateTime.MinValue;
        }
        else
        {
            try
            {
                JwtSecurityTokenHandler jwtSecurityTokenHandler = new JwtSecurityTokenHandler();
                if (!jwtSecurityTokenHandler.CanReadToken(accessToken))
                {
                    result = DateTime.MinValue;
                }
                else
                {
                    result = jwtSecurityTokenHandler.ReadJwtToken(accessToken).ValidTo;
                }
            }
            catch (Exception ex)
            {
                Util.LogException("Unable to read access token expiry", ex);
                result = DateTime.MinValue;
            }
        }
        return result;
    }
    
    /// <summary>
    /// Returns the signed-in user's profile, calling /me only when the cache is empty, came from
    /// another client or its token has expired; null when there is no client. Graph errors
    /// propagate to the caller, and the semaphore is released in finally either way.
    /// </summary>
    private async Task<User> GetUserProfileAsync()
    {
        await this._userProfileLock.WaitAsync();
        User result;
        try
        {
            GraphServiceClient graphClient;
            string clientToken;
            // Client and token are read together under the client lock so the pair matches even if
            // EnsureGraphClientInitialized swaps them meanwhile.
            lock (this._userClientLock)
            {
                graphClient = this._userClient;
                clientToken = this._lastGraphToken;
            }
            if (graphClient == null)
                result = null;
            else
            {
                // Comparing client instances ties the cache to one token: a new token brings a new
                // client, so a profile fetched with an older token is never reused, and once the
                // token's ValidTo has passed the next call fetches again.
                if (this._cachedUserProfile != null && this._cachedUserProfileClient == graphClient && this._cachedTokenExpiryUtc > DateTime.UtcNow)
                    result = this._cachedUserProfile;
                else
                {
                    User user = await graphClient.Me.GetAsync(delegate (RequestConfiguration<Microsoft.Graph.Me.MeRequestBuilder.MeRequestBuilderGetQueryParameters> request)
                    {
                        // Only the fields read by GetPrimaryStmpEmail and by the filed-by name
                        // fallback are selected.
                        request.QueryParameters.Select = new string[]
                        {
                            "displayName",
                            "mail",
                            "userPrincipalName",
                            "proxyAddresses"
                        };
                    }, default(CancellationToken));
                    this._cachedUserProfile = user;
                    this._cachedUserProfileClient = graphClient;
                    // The expiry comes from the token captured in the snapshot above, the one this
                    // client was built with.
                    this._cachedTokenExpiryUtc = GraphEngine.GetAccessTokenExpiryUtc(clientToken);
                    result = user;
                }
            }
        }
        finally
        {
            this._userProfileLock.Release();

        }
        return result;
    }
    
    /// <summary>
    /// Returns the user's primary SMTP address trimmed and lowercased, or null when no token,
    /// client or address is available or anything throws; it blocks the calling thread until the
    /// profile lookup finishes.
    /// </summary>
    public string GetPrimaryStmpEmail()
    {
        string result;
        try
        {
            // The credential source is the tenant's SharePoint host name, the same form
            // ProcessMailItemsAsync uses.
            string graphCredentialSourceName = this._tenant + ".sharepoint.com";
            this.EnsureGraphClientInitialized(graphCredentialSourceName);
            if (this._userClient == null)
            {
                Util.Log("Graph client unavailable for tenant " + this._tenant, null);
                result = null;
            }
            else
            {
                // Task.Run starts the async lookup on a pool thread and the caller waits
                // synchronously, so the lookup's continuations do not have to resume on the
                // calling thread's synchronization context.
                User user = Task.Run<User>(() => GetUserProfileAsync()).GetAwaiter().GetResult();
                string text = GraphEngine.ResolvePrimarySmtp((user != null) ? user.Mail : null, (user != null) ? user.ProxyAddresses : null);
                if (string.IsNullOrEmpty(text))
                {
                    Util.Log("No reliable primary SMTP on the Graph profile", null);
                    result = null;
                }
                else
                {
                    Util.Log("Resolved SMTP from Graph /me", null);
                    string text2 = text;
                    result = ((text2 != null) ? text2.Trim().ToLowerInvariant() : null);
                }
            }
        }
        catch (Exception ex)
        {
            Util.LogException("GetPrimaryStmpEmail - " + this._tenant, ex);
            result = null;
        }
        return result;
    }
    
    /// <summary>
    /// Prefers mail; otherwise it returns the first proxy address with the uppercase "SMTP:"
    /// prefix, with the prefix removed. The ordinal check skips lowercase "smtp:" entries, so
    /// {"smtp:alias@x", "SMTP:Main@x"} gives "Main@x"; null when neither source has one.
    /// </summary>
    private static string ResolvePrimarySmtp(string mail, IEnumerable<string> proxyAddresses)
    {
        if (!string.IsNullOrEmpty(mail))
        {
            return mail;
        }
        if (proxyAddresses != null)
        {
            foreach (string text in proxyAddresses)
            {
                if (!string.IsNullOrEmpty(text) && text.StartsWith("SMTP:", StringComparison.Ordinal))
                {
                    return text.Substring("SMTP:".Length);
                }
            }
        }
        return null;
    }
    
    /// <summary>
    /// Builds a new GraphServiceClient only when none exists or the token differs from the last
    /// one; otherwise the current client is kept. With no token the current client, possibly null,
    /// is left untouched, and exceptions are logged and swallowed, so callers check _userClient
    /// afterwards.
    /// </summary>
    private void EnsureGraphClientInitialized(string graphCredentialSourceName)
    {
        try
        {
            string graphToken = GraphEngine.GetGraphToken(graphCredentialSourceName);
            if (string.IsNullOrEmpty(graphToken))
            {
                Util.Log("No access token available for tenant " + this._tenant + " - GraphServiceClient not initialized", null);
            }
            else
            {
                lock (this._userClientLock)
                {
                    // Check and swap happen under one lock, so two callers with the same new token
                    // do not both build clients, and the client and _lastGraphToken always change
                    // together.
                    if (this._userClient == null || this._lastGraphToken != graphToken)
                    {
                        // The bearer token is fixed into this client; a refreshed token only takes
                        // effect through a new client built on a later call.
                        BaseBearerTokenAuthenticationProvider authProvider = new BaseBearerTokenAuthenticationProvider(new TokenProvider(graphToken));
                        // The base URL comes from user settings, and a fresh HttpClientHandler is
                        // the final handler beneath the library's default middleware.
                        this._userClient = new GraphServiceClient(GraphClientFactory.Create(finalHandler: new HttpClientHandler()), authProvider, global::Common.Registry.UserSettings.GraphBaseUrl);
                        this._lastGraphToken = graphToken;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Util.LogException("EnsureGraphClientInitialized - " + this._tenant, ex);
        }
    }

    /// <summary>
    /// Turns one batch of notifications into Items and enqueues them as a single ItemBatch for the
    /// filing UI. The first item decides for the whole batch whether it is on-send and which
    /// sending guid is the fallback. Other items are fetched from Graph by id and need the registry
    /// store value; on-send items are built from the payload. Up to three items run at once, and a
    /// failure on one item is logged without stopping the rest.
    /// </summary>
    public async Task ProcessMailItemsAsync(List<PubSubMailItemDetails> mailItems)
    {
        if (mailItems == null || mailItems.Count == 0)
        {
            Util.Log("No mail items provided for batch processing", null);
        }
        else
        {
            PubSubMailItemDetails pubSubMailItemDetails = mailItems[0];
            bool onSend = pubSubMailItemDetails.OnSend;
            string mmSendingItemGuid = pubSubMailItemDetails.MmSendingItemGuid;
            // On-send batches are dropped entirely when the filing prompt setting is off; other
            // batches continue regardless of it.
            if (onSend && !global::Common.Registry.UserSettings.FilingPrompt)
            {
                Util.Log("Prompt to file disabled", null);
            }
            else
            {
                Util.Log(string.Format("Processing batch of {0} items", mailItems.Count), null);
                string graphCredentialSourceName = this._tenant + ".sharepoint.com";
                this.EnsureGraphClientInitialized(graphCredentialSourceName);
                // No client means no token was available; the failure is reported through
                // PersistentFailureNotifier and the batch is dropped.
                if (this._userClient == null)
                {
                    Util.Log("Graph client unavailable for tenant " + this._tenant + " (missing token) - reporting failed filing attempt", null);
                    PersistentFailureNotifier.OnFailedFilingAttempt();
                }
                else
                {
                    List<Item> batchItems = new List<Item>();
                    User user2;
                    try
                    {
                        // A Graph error here ends the whole batch before any item is read.
                        User user = await this.GetUserProfileAsync();
                        user2 = user;
                    }
                    catch (Exception ex)
                    {
                        Util.LogException("Error: unable to obtain user profile from Graph API", ex);
                        return;
                    }
                    if (user2 == null)
                    {
                        Util.Log("Error: unable to obtain user profile from Graph API", null);
                    }
                    else
                    {
                        // The filed-by name falls back from display name to mail to user principal
                        // name; one value is shared by every item of the batch and may be empty.
                        string text = user2.DisplayName ?? user2.Mail ?? user2.UserPrincipalName ?? string.Empty;
                        if (string.IsNullOrEmpty(text))
                        {
                            Util.Log("mmfiledby: filedByName resolved blank from the Graph /me profile (no displayName, mail or userPrincipalName); FiledBy will be skipped for every item in this batch.", null);
                        }
                        string keyName = "Software\\ValvaRo\\IPC$\\Mapi Stores";
                        // The key is opened read-only under the current user's hive, and a missing
                        // key stops the batch for on-send items too.
                        RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(keyName);
                        if (registryKey == null)
                        {
                            Util.Log("Error: unable to obtain mapi store registry", null);
                        }
                        else
                        {
                            // The store is looked up in the registry under the profile's mail
                            // value. A missing value stops the batch, except on-send items, which
                            // do not use it.
                            string mapiStoreValue = (string)registryKey.GetValue(user2.Mail);
                            // mail holds the store value, not an address, and goes into every
                            // fetched Item; on-send Items get an empty string instead.
                            string mail = mapiStoreValue;
                            if (mail == null && !onSend)
                            {
                                Util.Log("Error: unable to obtain mapi store for " + user2.Mail, null);
                            }
                            else
                            {
                                // Caps concurrent item processing at three; every item task starts
                                // at once and waits here for a free slot.
                                SemaphoreSlim semaphore = new SemaphoreSlim(3);
                                // batchItems is a plain List appended to from concurrent tasks, so
                                // every Add takes this lock.
                                object lockObject = new object();
                                await Task.WhenAll(mailItems.Select(async delegate (PubSubMailItemDetails mailItem)
                                                   {
                                                       await semaphore.WaitAsync();
                                                       try
                                                       {
                                                           // Items with no id are skipped on the on-send path
                                                           // too, even though that path never uses the id.
                                                           if (string.IsNullOrEmpty(mailItem.ItemId))
                                                           {
                                                               Util.Log("Skipping empty item ID", null);
                                                           }
                                                           else
                                                           {
                                                               if (!onSend)
                                                               {
                                                                   // Fetches the message by id with the dialog fields
                                                                   // plus the two binary extended properties expanded.
                                                                   Message message = await this._userClient.Me.Messages[mailItem.ItemId].GetAsync(delegate (RequestConfiguration<Microsoft.Graph.Me.Messages.Item.MessageItemRequestBuilder.MessageItemRequestBuilderGetQueryParameters> requestConfiguration)
                                                                   {
                                                                       requestConfiguration.QueryParameters.Select = GraphEngine.MessageSelectForFilingDialog;
                                                                       requestConfiguration.QueryParameters.Expand = new string[]
                                                                       {
                                                                           "singleValueExtendedProperties($filter=(id eq 'Binary 0x0FFF') or (id eq 'Binary 0x0FFB'))"
                                                                       };
                                                                   }, default(CancellationToken));
                                                                   if (message == null)
                                                                   {
                                                                       Util.Log("Failed to fetch message: " + mailItem.ItemId, null);
                                                                   }
                                                                   else
                                                                   {
                                                                       // Normalized so fetched messages carry the same
                                                                       // 32-hex-digit conversation id form as payload-built
                                                                       // ones.
                                                                       message.ConversationId = GraphEngine.NormalizeConversationId(message.ConversationId);
                                                                       List<SingleValueLegacyExtendedProperty> singleValueExtendedProperties = message.SingleValueExtendedProperties;
                                                                       string value;
                                                                       if (singleValueExtendedProperties == null)
                                                                       {
                                                                           value = null;
                                                                       }
                                                                       else
                                                                       {
                                                                           SingleValueLegacyExtendedProperty singleValueLegacyExtendedProperty = singleValueExtendedProperties.FirstOrDefault(delegate (SingleValueLegacyExtendedProperty prop)
                                                                           {
                                                                               return prop.Id.Equals("Binary 0xFFF", StringComparison.OrdinalIgnoreCase);
                                                                           });
                                                                           value = ((singleValueLegacyExtendedProperty != null) ? singleValueLegacyExtendedProperty.Value : null);
                                                                       }
                                                                       string text2 = value;
                                                                       // Without the entry id property the item is logged
                                                                       // and left out of the batch.
                                                                       if (text2 == null)
                                                                       {
                                                                           Util.Log("Failed to get MAPI entry ID for message: " + mailItem.ItemId, null);
                                                                       }
                                                                       else
                                                                       {
                                                                           // Extended property values arrive as base64 text;
                                                                           // the bytes become uppercase hex without dashes, so
                                                                           // bytes 0x00 0xAB become "00AB".
                                                                           string entryId = BitConverter.ToString(Convert.FromBase64String(text2)).Replace("-", "").ToUpper();
                                                                           bool flag = false;
                                                                           try
                                                                           {
                                                                               // Monitor.Exit runs only when the flag shows the
                                                                               // lock was actually taken.
                                                                               Monitor.Enter(lockObject, ref flag);
                                                                               batchItems.Add(new Item(message, entryId, mail, onSend, mmSendingItemGuid, text));
                                                                           }
                                                                           finally
                                                                           {
                                                                               if (flag)
                                                                               {
                                                                                   Monitor.Exit(lockObject);
                                                                               }
                                                                           }
                                                                       }
                                                                   }
                                                               }
                                                               else
                                                               {
                                                                   // Builds the item from the payload; the lambda
                                                                   // supplies the batch's filed-by name, and the first
                                                                   // item's guid is the fallback guid.
                                                                   Item item = await GraphEngine.ResolveOnSendItemAsync(mailItem, mmSendingItemGuid, () => text);
                                                                   Item onSendItem = item;
                                                                   if (onSendItem != null)
                                                                   {
                                                                       // Items with no guid are still added to the batch;
                                                                       // only this log records the gap.
                                                                       if (string.IsNullOrEmpty(onSendItem.sendingItemGuid))
                                                                       {
                                                                           Util.Log("mmfiledby: on-send item '" + ((onSendItem.message != null) ? onSendItem.message.Subject : null) + "' has NO mmsendingitemguid (payload guid='" + mailItem.MmSendingItemGuid + "', batch guid='" + mmSendingItemGuid + "'); FiledBy cannot be set for it.", null);
                                                                       }
                                                                       bool flag = false;
                                                                       try
                                                                       {
                                                                           Monitor.Enter(lockObject, ref flag);
                                                                           batchItems.Add(onSendItem);
                                                                       }
                                                                       finally
                                                                       {
                                                                           if (flag)
                                                                           {
                                                                               Monitor.Exit(lockObject);
                                                                           }
                                                                       }
                                                                   }
                                                               }
                                                           }
                                                       }
                                                       catch (Exception ex)
                                                       {
                                                           // One item's failure is logged, and the other items
                                                           // carry on.
                                                           Util.LogException("ProcessMailItemsAsync - item " + mailItem.ItemId, ex);
                                                       }
                                                       finally
                                                       {
                                                           // Released in finally, so a failed item still frees
                                                           // its slot for the next waiting item.
                                                           semaphore.Release();
                                                       }
                                                   }));
                                // Every item task has finished by now, so batchItems is read
                                // without the lock; items finish in any order, so the batch order
                                // need not match mailItems.
                                if (batchItems.Count > 0)
                                {
                                    Util.Log(string.Format("Enqueueing batch of {0} items", batchItems.Count), null);
                                    // The whole batch goes on as one queue entry for the UI thread
                                    // started by StartFilerUIThread.
                                    GraphEngine._filingqueue.Enqueue(new ItemBatch(batchItems));
                                }
                                else
                                {
                                    Util.Log("No valid items to enqueue", null);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
