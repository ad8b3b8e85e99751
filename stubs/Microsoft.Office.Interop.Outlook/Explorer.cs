// Stands in for Outlook's explorer windows (Microsoft.Office.Interop.Outlook.Explorers, Explorer,
// Selection): the folder windows that are open, which one is active, the items selected in each and
// its panes and command bars. Selecting items raises SelectionChange as a user's click would.
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Outlook
{
    public delegate void ExplorersEvents_NewExplorerEventHandler(Explorer Explorer);

    public interface ExplorersEvents_Event
    {
        event ExplorersEvents_NewExplorerEventHandler NewExplorer;
    }

    public interface _Explorers : IEnumerable
    {
        int Count { get; }

        Explorer this[object Index] { get; }

        Explorer Add(object Folder, object DisplayMode);
    }

    public interface Explorers : _Explorers, ExplorersEvents_Event
    {
    }

    public delegate void ExplorerEvents_10_ActivateEventHandler();

    public delegate void ExplorerEvents_10_SelectionChangeEventHandler();

    public delegate void ExplorerEvents_10_CloseEventHandler();

    public delegate void ExplorerEvents_10_InlineResponseEventHandler(object Item);

    public interface ExplorerEvents_10_Event
    {
        event ExplorerEvents_10_ActivateEventHandler Activate;

        event ExplorerEvents_10_SelectionChangeEventHandler SelectionChange;

        event ExplorerEvents_10_CloseEventHandler Close;

        event ExplorerEvents_10_InlineResponseEventHandler InlineResponse;
    }

    public interface _Explorer
    {
        MAPIFolder CurrentFolder { get; }

        NameSpace Session { get; }

        Selection Selection { get; }

        object ActiveInlineResponse { get; }

        CommandBars CommandBars { get; }

        bool IsPaneVisible(OlPane Pane);

        void ShowPane(OlPane Pane, bool Visible);

        void AddToSelection(object Item);

        void ClearSelection();

        void Activate();

        void Close();
    }

    public interface Explorer : _Explorer, ExplorerEvents_10_Event
    {
    }

    public interface Selection : IEnumerable
    {
        int Count { get; }

        object this[object Index] { get; }
    }

    public class ExplorersClass : Explorers
    {
        private readonly Running outlook;

        private readonly List<ExplorerClass> explorers = new List<ExplorerClass>();

        internal ExplorersClass(Running outlook)
        {
            this.outlook = outlook;
        }

        public event ExplorersEvents_NewExplorerEventHandler NewExplorer;

        public int Count => explorers.Count;

        public Explorer this[object Index] => explorers[Convert.ToInt32(Index) - 1];

        /// <summary>The explorer activated last that is still open.</summary>
        internal ExplorerClass Active { get; private set; }

        /// <summary>Opens a window on the folder: NewExplorer is raised, then the window is activated.</summary>
        public Explorer Add(object Folder, object DisplayMode)
        {
            var explorer = new ExplorerClass(outlook, (FolderClass)Folder);
            explorers.Add(explorer);
            NewExplorer?.Invoke(explorer);
            explorer.Activate();
            return explorer;
        }

        internal void Activated(ExplorerClass explorer)
        {
            if (outlook.ActiveWindow is InspectorClass inspector)
            {
                inspector.RaiseDeactivate();
            }
            Active = explorer;
            outlook.ActiveWindow = explorer;
        }

        internal void Closed(ExplorerClass explorer)
        {
            explorers.Remove(explorer);
            if (Active == explorer)
            {
                Active = explorers.Count > 0 ? explorers[explorers.Count - 1] : null;
            }
            outlook.WindowClosed(explorer);
        }

        internal ExplorerClass[] Snapshot() => explorers.ToArray();

        public IEnumerator GetEnumerator() => explorers.ToArray().GetEnumerator();
    }

    public class ExplorerClass : Explorer
    {
        private readonly Running outlook;

        private readonly List<object> selected = new List<object>();

        private readonly HashSet<OlPane> hiddenPanes = new HashSet<OlPane>();

        internal ExplorerClass(Running outlook, FolderClass folder)
        {
            this.outlook = outlook;
            CurrentFolder = folder;
        }

        public NameSpace Session => outlook.Session;

        private ExplorerEvents_10_ActivateEventHandler activate;

        private ExplorerEvents_10_CloseEventHandler close;

        event ExplorerEvents_10_ActivateEventHandler ExplorerEvents_10_Event.Activate
        {
            add { activate += value; }
            remove { activate -= value; }
        }

        event ExplorerEvents_10_CloseEventHandler ExplorerEvents_10_Event.Close
        {
            add { close += value; }
            remove { close -= value; }
        }

        public event ExplorerEvents_10_SelectionChangeEventHandler SelectionChange;

        public event ExplorerEvents_10_InlineResponseEventHandler InlineResponse;

        public MAPIFolder CurrentFolder { get; }

        /// <summary>The items selected now; later selection changes do not alter it.</summary>
        public Selection Selection => new SelectionClass(selected.ToArray());

        /// <summary>The reply being written in the reading pane, if any.</summary>
        public object ActiveInlineResponse { get; private set; }

        public CommandBars CommandBars { get; } = new CommandBarsClass();

        /// <summary>Every pane shows until hidden.</summary>
        public bool IsPaneVisible(OlPane Pane) => !hiddenPanes.Contains(Pane);

        public void ShowPane(OlPane Pane, bool Visible)
        {
            if (Visible)
            {
                hiddenPanes.Remove(Pane);
            }
            else
            {
                hiddenPanes.Add(Pane);
            }
        }

        public void AddToSelection(object Item)
        {
            if (!selected.Contains(Item))
            {
                selected.Add(Item);
                ActiveInlineResponse = null;
                SelectionChange?.Invoke();
            }
        }

        public void ClearSelection()
        {
            if (selected.Count > 0)
            {
                selected.Clear();
                ActiveInlineResponse = null;
                SelectionChange?.Invoke();
            }
        }

        /// <summary>The user starts a reply in the reading pane to the single selected mail.</summary>
        public MailItem ReplyInline()
        {
            var original = selected.Count == 1 ? selected[0] as MailItemClass : null;
            var response = original?.Reply();
            if (response != null)
            {
                ActiveInlineResponse = response;
                InlineResponse?.Invoke(response);
            }
            return response;
        }

        /// <summary>Brings the window to the front and raises Activate.</summary>
        public void Activate()
        {
            outlook.Explorers.Activated(this);
            activate?.Invoke();
        }

        /// <summary>Closes the window and raises Close.</summary>
        public void Close()
        {
            close?.Invoke();
            outlook.Explorers.Closed(this);
        }
    }

    public class SelectionClass : Selection
    {
        private readonly object[] items;

        internal SelectionClass(object[] items)
        {
            this.items = items;
        }

        public int Count => items.Length;

        /// <summary>By 1-based position.</summary>
        public object this[object Index] => items[Convert.ToInt32(Index) - 1];

        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }
}
