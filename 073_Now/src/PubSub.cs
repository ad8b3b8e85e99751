/*
 * Plain data carriers for a mail item: its id, an optional sending-item GUID and subject, the
 * sender, three recipient lists, and conversation and preview fields. ItemId defaults to an empty
 * string and each recipient list to an empty list, so readers can iterate them without null checks
 * unless a caller assigns null.
 */
using Azure.Messaging.WebPubSub.Clients;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Graph.Models;
using Microsoft.Graph.Me;
using Common;
using Pellenex.ValvaRo.FilingUI;
using Cyredor.DmLib.Clr;
using ValvaRo.Authentication;
using Microsoft.Graph.Me.SendMail;
using Microsoft.Kiota.Abstractions;

public class PubSubSender
{
    public string? EmailAddress { get; set; }
    public string? DisplayName { get; set; }
}

public class PubSubRecipient
{
    /// <summary>
    /// A free-form string; no set of values is enforced here.
    /// </summary>
    public string? RecipientType { get; set; }
    public string? EmailAddress { get; set; }
    public string? DisplayName { get; set; }
}

public class PubSubMailItemDetails
{
    public bool OnSend { get; set; }
    public string ItemId { get; set; } = string.Empty;
    public string? MmSendingItemGuid { get; set; }
    public string? Subject { get; set; }
    public PubSubSender? From { get; set; }
    public List<PubSubRecipient> ToRecipients { get; set; } = new List<PubSubRecipient>();
    public List<PubSubRecipient> CcRecipients { get; set; } = new List<PubSubRecipient>();
    public List<PubSubRecipient> BccRecipients { get; set; } = new List<PubSubRecipient>();
    public string? ConversationId { get; set; }
    public string? BodyPreview { get; set; }
}
