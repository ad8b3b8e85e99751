// Stands in for Outlook's Application object (Microsoft.Office.Interop.Outlook.Application): the
// running Outlook with its session, its explorer and inspector windows and the active window.
// Outlook is one server per desktop, so every Application created in a process is the same Outlook.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    public interface _Application
    {
        string Name { get; }

        string Version { get; }

        NameSpace Session { get; }

        Explorers Explorers { get; }

        Inspectors Inspectors { get; }

        NameSpace GetNamespace(string Type);

        Explorer ActiveExplorer();

        Inspector ActiveInspector();

        object ActiveWindow();

        object CreateItem(OlItemType ItemType);
    }

    public delegate void ApplicationEvents_11_FolderContextMenuDisplayEventHandler(Microsoft.Office.Core.CommandBar CommandBar, MAPIFolder Folder);

    public interface ApplicationEvents_11_Event
    {
        event ApplicationEvents_11_FolderContextMenuDisplayEventHandler FolderContextMenuDisplay;
    }

    [ComImport, Guid("00063001-0000-0000-C000-000000000046"), CoClass(typeof(ApplicationClass))]
    public interface Application : _Application, ApplicationEvents_11_Event
    {
    }

    public class ApplicationClass : Application
    {
        private static Running running;

        private readonly Running outlook;

        public ApplicationClass()
        {
            outlook = running ?? (running = new Running(this));
        }

        /// <summary>Raised as the context menu of a folder opens, for add-ins to add their entries.</summary>
        public event ApplicationEvents_11_FolderContextMenuDisplayEventHandler FolderContextMenuDisplay
        {
            add { outlook.FolderContextMenuDisplay += value; }
            remove { outlook.FolderContextMenuDisplay -= value; }
        }

        /// <summary>The user right-clicks the folder: its context menu, with what the add-ins put on it.</summary>
        public Microsoft.Office.Core.CommandBar DisplayFolderContextMenu(MAPIFolder folder)
        {
            var menu = new Microsoft.Office.Core.CommandBarsClass().Add("Folder Context Menu", Microsoft.Office.Core.MsoBarPosition.msoBarPopup, Type.Missing, true);
            outlook.FolderContextMenuDisplay?.Invoke(menu, folder);
            return menu;
        }

        public string Name => "Outlook";

        /// <summary>The version of Outlook this stands in for (Outlook 2016 and later report 16).</summary>
        public string Version => "16.0.0.0";

        public NameSpace Session => outlook.Session;

        public Explorers Explorers => outlook.Explorers;

        public Inspectors Inspectors => outlook.Inspectors;

        /// <summary>"MAPI" is the only namespace Outlook has.</summary>
        public NameSpace GetNamespace(string Type)
        {
            if (!string.Equals(Type, "MAPI", StringComparison.OrdinalIgnoreCase))
            {
                throw new COMException("Unknown namespace: " + Type);
            }
            return outlook.Session;
        }

        public Explorer ActiveExplorer() => outlook.Explorers.Active;

        public Inspector ActiveInspector() => outlook.Inspectors.Active;

        /// <summary>The window activated last that is still open.</summary>
        public object ActiveWindow() => outlook.ActiveWindow;

        /// <summary>A new unsaved item; Save puts it in the Drafts folder of the default store.</summary>
        public object CreateItem(OlItemType ItemType) => OutlookItem.Create(ItemType, null, outlook);

        /// <summary>Closes every window and ends this Outlook, so the next Application is a new one.</summary>
        public void Quit()
        {
            foreach (var inspector in outlook.Inspectors.Snapshot())
            {
                inspector.Close(OlInspectorClose.olDiscard);
            }
            foreach (var explorer in outlook.Explorers.Snapshot())
            {
                explorer.Close();
            }
            if (running == outlook)
            {
                running = null;
            }
        }
    }

    /// <summary>The state one running Outlook shares between all its objects.</summary>
    internal class Running
    {
        internal Running(ApplicationClass application)
        {
            Application = application;
            Session = new NameSpaceClass(this);
            Explorers = new ExplorersClass(this);
            Inspectors = new InspectorsClass(this);
        }

        internal ApplicationClass Application { get; }

        internal NameSpaceClass Session { get; }

        internal ExplorersClass Explorers { get; }

        internal InspectorsClass Inspectors { get; }

        internal object ActiveWindow { get; set; }

        internal ApplicationEvents_11_FolderContextMenuDisplayEventHandler FolderContextMenuDisplay;

        /// <summary>After a window closes, the most recent other window is active.</summary>
        internal void WindowClosed(object window)
        {
            if (ActiveWindow == window)
            {
                ActiveWindow = (object)Inspectors.Active ?? Explorers.Active;
            }
        }
    }
}
