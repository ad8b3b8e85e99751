// Stands in for Outlook as the host of the ValvaRo add-in: starts the stand-in Outlook with a store and
// an Inbox holding two mails, creates the add-in by its ProgID, connects it, asks it for the explorer
// and mail inspector ribbons, fires the ribbon controls named on the command line on the selected mails
// (a control of the inspector ribbon on the first of them, opened in its window) as a user's clicks
// would (checking getEnabled first and calling the onAction, getContent callbacks by name, as Office
// does), and shuts the add-in down. Each step is printed.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using Extensibility;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;

namespace OutlookHost
{
    public static class Program
    {
        public const string AddInProgId = "ValvaRo.Managed";

        public const string ExplorerRibbonId = "Microsoft.Outlook.Explorer";

        public const string InspectorRibbonId = "Microsoft.Outlook.Mail.Read";

        public static int Main(string[] args)
        {
            return Run(args, Console.Out);
        }

        /// <summary>Runs Outlook's part for the add-in; 0 when the add-in served its ribbon and shut down.</summary>
        public static int Run(string[] controlIds, TextWriter output)
        {
            var outlook = new ApplicationClass();
            try
            {
                var session = (NameSpaceClass)outlook.Session;
                session.Logon("Outlook", Type.Missing, false, true);
                session.SetCurrentUser("Dana Reyes", "dana.reyes@example.com");
                var inbox = session.GetDefaultFolder(OlDefaultFolders.olFolderInbox);
                Deliver(inbox, "Site visit minutes", "Minutes of Tuesday's site visit.", "Ann Lee", "ann.lee@example.com", DateTime.Now.AddHours(-3));
                Deliver(inbox, "RE: Drawing revision C", "Revision C is attached to the portal.", "Bob Kerr", "bob.kerr@example.com", DateTime.Now.AddHours(-1));
                inbox.Display();
                output.WriteLine("Outlook started: store \"{0}\", {1} with {2} mails", session.Stores[1].DisplayName, inbox.FolderPath, inbox.Items.Count);

                object addIn = CreateAddIn(AddInProgId);
                var connection = (IDTExtensibility2)addIn;
                Array custom = new object[0];
                connection.OnConnection(outlook, ext_ConnectMode.ext_cm_Startup, null, ref custom);
                output.WriteLine("OnConnection: {0} connected", AddInProgId);
                connection.OnAddInsUpdate(ref custom);
                output.WriteLine("OnAddInsUpdate");
                connection.OnStartupComplete(ref custom);
                output.WriteLine("OnStartupComplete");

                XDocument ribbon = GetRibbon(addIn, ExplorerRibbonId, output);
                XDocument inspectorRibbon = GetRibbon(addIn, InspectorRibbonId, output);

                var explorer = outlook.ActiveExplorer();
                foreach (object mail in inbox.Items)
                {
                    explorer.AddToSelection(mail);
                }
                output.WriteLine("Selected {0} mails", explorer.Selection.Count);

                foreach (string controlId in controlIds)
                {
                    Fire(addIn, ribbon, inspectorRibbon, controlId, outlook, output);
                }

                connection.OnBeginShutdown(ref custom);
                output.WriteLine("OnBeginShutdown");
                connection.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
                output.WriteLine("OnDisconnection: {0} shut down", AddInProgId);
                return ribbon == null ? 1 : 0;
            }
            finally
            {
                outlook.Quit();
                output.WriteLine("Outlook closed");
            }
        }

        /// <summary>The ribbon XML the add-in serves for the window type, printed with its number of controls.</summary>
        private static XDocument GetRibbon(object addIn, string ribbonId, TextWriter output)
        {
            string ribbonXml = ((IRibbonExtensibility)addIn).GetCustomUI(ribbonId);
            XDocument ribbon = string.IsNullOrEmpty(ribbonXml) ? null : XDocument.Parse(ribbonXml);
            if (ribbon == null)
            {
                output.WriteLine("GetCustomUI({0}): no ribbon served", ribbonId);
            }
            else
            {
                output.WriteLine("GetCustomUI({0}): ribbon XML served, {1} controls", ribbonId, ribbon.Descendants().Count(e => e.Attribute("id") != null));
            }
            return ribbon;
        }

        /// <summary>A mail that arrived in the folder.</summary>
        private static void Deliver(MAPIFolder folder, string subject, string body, string senderName, string senderAddress, DateTime received)
        {
            var mail = (MailItemClass)folder.Items.Add(OlItemType.olMailItem);
            mail.Subject = subject;
            mail.Body = body;
            mail.SenderName = senderName;
            mail.SenderEmailAddress = senderAddress;
            mail.To = "dana.reyes@example.com";
            mail.Sent = true;
            mail.SentOn = received.AddMinutes(-1);
            mail.ReceivedTime = received;
            mail.Save();
        }

        /// <summary>The COM class registered under the ProgID, from the add-in assemblies beside the host.</summary>
        private static object CreateAddIn(string progId)
        {
            string folder = Path.GetDirectoryName(typeof(Program).Assembly.Location);
            foreach (string file in Directory.GetFiles(folder, "ValvaRo.*.dll"))
            {
                foreach (Type type in PublicTypes(Assembly.LoadFrom(file)))
                {
                    var attribute = (ProgIdAttribute)Attribute.GetCustomAttribute(type, typeof(ProgIdAttribute));
                    if (attribute != null && attribute.Value == progId)
                    {
                        return Activator.CreateInstance(type);
                    }
                }
            }
            throw new COMException("Class not registered: " + progId, unchecked((int)0x80040154));
        }

        /// <summary>The public types of the assembly that load here (types built on WPF do not).</summary>
        private static Type[] PublicTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetExportedTypes();
            }
            catch (ReflectionTypeLoadException partly)
            {
                return partly.Types.Where(t => t != null && t.IsPublic).ToArray();
            }
        }

        /// <summary>Clicks the control: Office calls getEnabled first and fires nothing on a disabled control.</summary>
        private static void Fire(object addIn, XDocument ribbon, XDocument inspectorRibbon, string controlId, Application outlook, TextWriter output)
        {
            Explorer explorer = outlook.ActiveExplorer();
            XElement element = ribbon?.Descendants().FirstOrDefault(e => (string)e.Attribute("id") == controlId);
            object context = element == null ? null : ContextOf(element, explorer);
            if (element == null && (element = inspectorRibbon?.Descendants().FirstOrDefault(e => (string)e.Attribute("id") == controlId)) != null)
            {
                int open = outlook.Inspectors.Count;
                ((MailItem)explorer.Selection[1]).Display(Type.Missing);
                context = outlook.ActiveInspector();
                if (outlook.Inspectors.Count > open)
                {
                    output.WriteLine("Opened \"{0}\" in an inspector", ((MailItem)outlook.ActiveInspector().CurrentItem).Subject);
                }
            }
            if (element == null)
            {
                output.WriteLine("{0}: no such control in the ribbon", controlId);
                return;
            }
            var control = new RibbonControl(controlId, (string)element.Attribute("tag") ?? string.Empty, context);
            try
            {
                string getEnabled = (string)element.Attribute("getEnabled");
                if (getEnabled != null && !(bool)Callback(addIn, getEnabled, control))
                {
                    output.WriteLine("{0}: disabled ({1})", controlId, getEnabled);
                    return;
                }
                string onAction = (string)element.Attribute("onAction");
                string getContent = (string)element.Attribute("getContent");
                if (onAction != null)
                {
                    Callback(addIn, onAction, control);
                    output.WriteLine("{0}: {1} done", controlId, onAction);
                }
                else if (getContent != null)
                {
                    string content = (string)Callback(addIn, getContent, control);
                    output.WriteLine("{0}: {1} gave {2}", controlId, getContent, content);
                }
                else
                {
                    output.WriteLine("{0}: the control has no action", controlId);
                }
            }
            catch (MissingMethodException missing)
            {
                output.WriteLine("{0}: {1}", controlId, missing.Message);
            }
            catch (TargetInvocationException failed)
            {
                output.WriteLine("{0}: failed: {1}", controlId, failed.InnerException);
            }
        }

        /// <summary>What Office passes as the control's context: the folder or store for their menus, the selection for item menus, else the window.</summary>
        private static object ContextOf(XElement element, Explorer explorer)
        {
            string menu = (string)element.Ancestors().FirstOrDefault(e => e.Name.LocalName == "contextMenu")?.Attribute("idMso");
            switch (menu)
            {
                case null:
                    return explorer;
                case "ContextMenuFolder":
                    return explorer.CurrentFolder;
                case "ContextMenuStore":
                    return explorer.CurrentFolder.Store.GetRootFolder();
                default:
                    return explorer.Selection;
            }
        }

        /// <summary>Calls a ribbon callback by its name, as Office does through IDispatch.</summary>
        private static object Callback(object addIn, string name, IRibbonControl control)
        {
            MethodInfo method = addIn.GetType().GetMethod(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase, null, new[] { typeof(IRibbonControl) }, null);
            if (method == null)
            {
                throw new MissingMethodException("the add-in has no callback " + name);
            }
            return method.Invoke(addIn, new object[] { control });
        }

        private sealed class RibbonControl : IRibbonControl
        {
            internal RibbonControl(string id, string tag, object context)
            {
                Id = id;
                Tag = tag;
                Context = context;
            }

            public string Id { get; }

            public object Context { get; }

            public string Tag { get; }
        }
    }
}
