// Stands in for Outlook's inspector windows (Microsoft.Office.Interop.Outlook.Inspectors, Inspector):
// the windows in which single items are open. Opening an item raises NewInspector and Activate,
// switching windows raises Deactivate, and closing raises Close.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Outlook
{
    public delegate void InspectorsEvents_NewInspectorEventHandler(Inspector Inspector);

    public interface InspectorsEvents_Event
    {
        event InspectorsEvents_NewInspectorEventHandler NewInspector;
    }

    public interface _Inspectors : IEnumerable
    {
        int Count { get; }

        Inspector this[object Index] { get; }
    }

    public interface Inspectors : _Inspectors, InspectorsEvents_Event
    {
    }

    public delegate void InspectorEvents_10_ActivateEventHandler();

    public delegate void InspectorEvents_10_DeactivateEventHandler();

    public delegate void InspectorEvents_10_CloseEventHandler();

    public interface InspectorEvents_10_Event
    {
        event InspectorEvents_10_ActivateEventHandler Activate;

        event InspectorEvents_10_DeactivateEventHandler Deactivate;

        event InspectorEvents_10_CloseEventHandler Close;
    }

    public interface _Inspector
    {
        object CurrentItem { get; }

        void Activate();

        void Close(OlInspectorClose SaveMode);
    }

    public interface Inspector : _Inspector, InspectorEvents_10_Event
    {
    }

    public class InspectorsClass : Inspectors
    {
        private readonly Running outlook;

        private readonly List<InspectorClass> inspectors = new List<InspectorClass>();

        internal InspectorsClass(Running outlook)
        {
            this.outlook = outlook;
        }

        public event InspectorsEvents_NewInspectorEventHandler NewInspector;

        public int Count => inspectors.Count;

        public Inspector this[object Index] => inspectors[Convert.ToInt32(Index) - 1];

        /// <summary>The inspector activated last that is still open.</summary>
        internal InspectorClass Active { get; private set; }

        /// <summary>The item's open window, or a new one (NewInspector, then activated).</summary>
        internal Inspector Open(OutlookItem item)
        {
            var inspector = inspectors.Find(i => i.CurrentItem == item);
            if (inspector == null)
            {
                inspector = new InspectorClass(outlook, item);
                inspectors.Add(inspector);
                NewInspector?.Invoke(inspector);
            }
            inspector.Activate();
            return inspector;
        }

        internal void Activated(InspectorClass inspector)
        {
            if (Active != null && Active != inspector)
            {
                Active.RaiseDeactivate();
            }
            Active = inspector;
            outlook.ActiveWindow = inspector;
        }

        internal void Closed(InspectorClass inspector)
        {
            inspectors.Remove(inspector);
            if (Active == inspector)
            {
                Active = inspectors.Count > 0 ? inspectors[inspectors.Count - 1] : null;
            }
            outlook.WindowClosed(inspector);
        }

        internal InspectorClass[] Snapshot() => inspectors.ToArray();

        public IEnumerator GetEnumerator() => inspectors.ToArray().GetEnumerator();
    }

    public class InspectorClass : Inspector
    {
        private readonly Running outlook;

        private InspectorEvents_10_ActivateEventHandler activate;

        private InspectorEvents_10_CloseEventHandler close;

        internal InspectorClass(Running outlook, OutlookItem item)
        {
            this.outlook = outlook;
            CurrentItem = item;
        }

        event InspectorEvents_10_ActivateEventHandler InspectorEvents_10_Event.Activate
        {
            add { activate += value; }
            remove { activate -= value; }
        }

        public event InspectorEvents_10_DeactivateEventHandler Deactivate;

        event InspectorEvents_10_CloseEventHandler InspectorEvents_10_Event.Close
        {
            add { close += value; }
            remove { close -= value; }
        }

        public object CurrentItem { get; }

        public void Activate()
        {
            outlook.Inspectors.Activated(this);
            activate?.Invoke();
        }

        /// <summary>olSave and olPromptForSave save the item first; olDiscard closes it unsaved.</summary>
        public void Close(OlInspectorClose SaveMode)
        {
            if (SaveMode != OlInspectorClose.olDiscard)
            {
                ((OutlookItem)CurrentItem).Save();
            }
            close?.Invoke();
            outlook.Inspectors.Closed(this);
        }

        internal void RaiseDeactivate() => Deactivate?.Invoke();
    }
}
