/*
 * Sends location operations to per-protocol handlers. A static dictionary, filled once in the
 * static constructor, maps protocol names to IProtocolActions objects. Each static method looks up
 * path.Protocol in that table and delegates to the handler it finds.
 */
using System.Collections.Generic;
using Microsoft.Office.Interop.Outlook;
using ValvaRo.Search;

namespace ValvaRo.Protocols
{
    public class ProtocolHandlers
    {
        /// <summary>
        /// Uses the default case-sensitive comparer, so a Protocol of "pw" or "SharePoint" matches
        /// no key here, while "Pw" and "Sharepoint" do.
        /// </summary>
        public static readonly Dictionary<string, IProtocolActions> ProtocolActions = new Dictionary<string, IProtocolActions>();

        static ProtocolHandlers()
        {

            // Each handler is created once and reused for every later call.
            ProtocolActions["File"] = new FileProtocolActions();
            ProtocolActions["Outlook"] = new OutlookProtocolActions();
            ProtocolActions["Sharepoint"] = new SharePointProtocolActions();
            ProtocolActions["Viewpoint"] = new ViewPointProtocolActions();
            ProtocolActions["Pw"] = new ProjectWiseProtocolActions();
            ProtocolActions["Synergy"] = new SynergyProtocolActions();
            ProtocolActions["Json"] = new JsonProtocolActions();
            ProtocolActions["Procore"] = new ProcoreProtocolActions();
            ProtocolActions["Quatator"] = new QuatatorProtocolActions();
            ProtocolActions["Huddle"] = new HuddleProtocolActions();
        }

        protected ProtocolHandlers()
        {
        }

        public static MailItem GetItem(Location path)
        {
            // Every method indexes the dictionary directly, so a protocol with no registered
            // handler throws KeyNotFoundException and a null path throws NullReferenceException.
            var protocolHandlers = ProtocolActions[path.Protocol];
            return protocolHandlers.GetItem(path);
        }

        public static bool OpenItem(Location path)
        {
            var protocolHandlers = ProtocolActions[path.Protocol];
            return protocolHandlers.OpenItem(path);
        }

        public static void ExploreFolder(Location path)
        {
            var protocolHandlers = ProtocolActions[path.Protocol];
            protocolHandlers.ExploreFolder(path);
        }

        public static bool FolderExists(Location path)
        {
            var protocolHandlers = ProtocolActions[path.Protocol];
            return protocolHandlers.FolderExists(path);
        }

        public static bool ItemExists(Location path)
        {
            var protocolHandlers = ProtocolActions[path.Protocol];
            return protocolHandlers.ItemExists(path);
        }
    }
}
