using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Common.Registry;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using ValvaRo.Authentication;
using ValvaRo.Now.Filer;
using Xunit;

namespace ValvaRo.Tests
{
    /// <summary>
    /// The Now filer against the stand-in server: the Now API and its Web PubSub hub at /now, Graph at /graph, the
    /// tokens already in the token store. Its wait loop and filing window are behind the protection check, so the
    /// tests take the connection and the message path the program runs before and beside them.
    /// </summary>
    public class NowFilerTests : IClassFixture<SharePointServer>, IClassFixture<AuthStoreFolder>, IDisposable
    {
        private readonly StringWriter log = new StringWriter();
        private readonly TextWriter console = Console.Out;
        private const string Token = "now-graph-token";
        private const string StoresKey = @"Software\ValvaRo\IPC$\Mapi Stores";
        private readonly SharePointServer server;
        private readonly string graph;

        public NowFilerTests(SharePointServer server, AuthStoreFolder authStore)
        {
            this.server = server;
            graph = server.Root.Replace("/sharepoint", "/graph/v1.0");
            // The filer logs to the console; a failed test shows what it logged.
            Console.SetOut(log);
            using (var mirror = Registry.CurrentUser.CreateSubKey(MirroredSettings.MirrorPath))
            {
                mirror.SetValue("NowFilerApiUrl", server.Root.Replace("/sharepoint", "/now"));
                mirror.SetValue("GraphBaseUrl", graph);
            }

            AuthStoreFolder.SignIn("contoso.sharepoint.com", "graph", Token, AuthStoreFolder.MsalCache(Token, DateTime.UtcNow.AddHours(1)), DateTime.UtcNow.AddHours(1));
        }

        public void Dispose()
        {
            Console.SetOut(console);
            using (var mirror = Registry.CurrentUser.OpenSubKey(MirroredSettings.MirrorPath, true))
            {
                mirror?.DeleteValue("NowFilerApiUrl", false);
                mirror?.DeleteValue("GraphBaseUrl", false);
                mirror?.DeleteValue("FilingPrompt", false);
            }

            Registry.CurrentUser.DeleteSubKeyTree(StoresKey, false);
        }


        private string Call(string method, string url, string body)
        {
            using (var client = new WebClient())
            {
                client.Headers["Authorization"] = "Bearer " + Token;
                client.Headers["Content-Type"] = "application/json";
                return client.UploadString(url, method, body);
            }
        }

        private static object Private(object target, string method, params object[] args)
        {
            return target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
        }

        /// <summary>Signs the user in at Graph and gives the mailbox its MAPI store; returns the engine's filing queue, emptied.</summary>
        private Queue Mailbox()
        {
            Call("PATCH", graph + "/me", "{\"displayName\":\"Ann Archer\",\"mail\":\"ann@contoso.com\"}");
            using (var stores = Registry.CurrentUser.CreateSubKey(StoresKey))
                stores.SetValue("ann@contoso.com", "0000AB12");
            var queue = (Queue)typeof(PubSub).Assembly.GetType("GraphEngine").GetField("_filingqueue", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            queue.Clear();
            return queue;
        }

        [Fact]
        public async Task AMessageFromTheHubIsFetchedFromGraphAndQueuedForFiling()
        {
            Queue queue = Mailbox();
            JObject message = JObject.Parse(Call("POST", graph + "/me/messages", "{\"subject\":\"Crane inspection\",\"from\":{\"emailAddress\":{\"address\":\"bob@contoso.com\",\"name\":\"Bob Baker\"}},\"toRecipients\":[{\"emailAddress\":{\"address\":\"ann@contoso.com\"}}]}"));
            string entryId = (string)message["singleValueExtendedProperties"].Single(p => (string)p["id"] == "Binary 0xfff")["value"];

            var pubSub = new PubSub("contoso");
            try
            {
                var connection = (Task)Private(pubSub, "GetClientAccessUriAsync");
                await connection;
                object answer = connection.GetType().GetProperty("Result").GetValue(connection);
                string uri = (string)answer.GetType().GetField("Item1").GetValue(answer);
                Assert.NotNull(uri);
                await (Task)Private(pubSub, "ConnectPubSub", uri);
                Call("POST", server.Root.Replace("/sharepoint", "/now") + "/api/hubs/now/:send", "{\"items\":[{\"itemId\":\"" + message["id"] + "\",\"onSend\":false}]}");
                for (int i = 0; i < 300 && queue.Count == 0; i++)
                    Thread.Sleep(100);
            }
            finally
            {
                await pubSub.DisposeAsync();
            }

            Assert.True(queue.Count > 0, log.ToString());
            var batch = (ItemBatch)queue.Dequeue();
            Item item = batch.Items.Single();
            Assert.Equal("Crane inspection", item.message.Subject);
            Assert.Equal(BitConverter.ToString(Convert.FromBase64String(entryId)).Replace("-", ""), item.mapiEntryId);
            Assert.Equal("0000AB12", item.mapiStoreId);
            Assert.Equal("Ann Archer", item.filedByName);
        }

        [Fact]
        public async Task AnOnSendItemIsBuiltFromThePayloadAndItsFilerIsWrittenBackToTheSentMessageFoundByItsGuid()
        {
            using (var mirror = Registry.CurrentUser.CreateSubKey(MirroredSettings.MirrorPath))
                mirror.SetValue("FilingPrompt", "1");
            Queue queue = Mailbox();
            // On-send items do not use the mailbox's MAPI store, so a mailbox without one still files them.
            using (var stores = Registry.CurrentUser.OpenSubKey(StoresKey, true))
                stores.DeleteValue("ann@contoso.com");
            string guid = Guid.NewGuid().ToString();
            const string sendingGuid = "String {00020386-0000-0000-C000-000000000046} Name mmsendingitemguid";
            const string filedBy = "String {00020386-0000-0000-C000-000000000046} Name mmfiledby";
            JObject sent = JObject.Parse(Call("POST", graph + "/me/messages", "{\"subject\":\"Site visit\",\"singleValueExtendedProperties\":[{\"id\":\"" + sendingGuid + "\",\"value\":\"" + guid + "\"}]}"));
            byte[] conversation = Enumerable.Range(1, 22).Select(b => (byte)b).ToArray();
            Type engineType = typeof(PubSub).Assembly.GetType("GraphEngine");
            object engine = Activator.CreateInstance(engineType, "contoso");

            var payload = new List<PubSubMailItemDetails> { new PubSubMailItemDetails { ItemId = "draft", OnSend = true, MmSendingItemGuid = guid, Subject = "Site visit", ConversationId = Convert.ToBase64String(conversation) } };
            await (Task)engineType.GetMethod("ProcessMailItemsAsync").Invoke(engine, new object[] { payload });

            Assert.True(queue.Count > 0, log.ToString());
            Item item = ((ItemBatch)queue.Dequeue()).Items.Single();
            Assert.Equal(string.Empty, item.mapiEntryId);
            Assert.Equal(guid, item.sendingItemGuid);
            Assert.Equal("0708090A0B0C0D0E0F10111213141516", item.message.ConversationId);

            typeof(PubSub).Assembly.GetType("NowFilerGraphRegistration").GetMethod("Register").Invoke(null, new[] { engine });
            Pellenex.ValvaRo.FilingUI.Utilities.SetMmFiledByByGuidViaGraph(item.sendingItemGuid, item.filedByName);
            string expand = "?$expand=" + Uri.EscapeDataString("singleValueExtendedProperties($filter=id eq '" + filedBy + "')");
            JToken written = null;
            for (int i = 0; i < 150 && written == null; i++)
            {
                Thread.Sleep(100);
                using (var client = new WebClient())
                {
                    client.Headers["Authorization"] = "Bearer " + Token;
                    written = JObject.Parse(client.DownloadString(graph + "/me/messages/" + sent["id"] + expand))["singleValueExtendedProperties"].FirstOrDefault();
                }
            }

            Assert.Equal("Ann Archer", (string)written?["value"]);
        }

        [Fact]
        public void TheProgramWithoutATenantExitsWithAFailure()
        {
            string exe = Path.Combine(Path.GetDirectoryName(new Uri(typeof(PubSub).Assembly.CodeBase).LocalPath), "ValvaRo.Now.Filer.exe");
            var start = new System.Diagnostics.ProcessStartInfo("mono", "\"" + exe + "\"") { UseShellExecute = false, RedirectStandardOutput = true };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var program = System.Diagnostics.Process.Start(start))
            {
                string output = program.StandardOutput.ReadToEnd();
                Assert.True(program.WaitForExit(60000), output);
                Assert.Contains("syntax:  ValvaRo.Now.Filer <tenant>", output);
                Assert.Equal(1, program.ExitCode);
            }
        }
    }
}
