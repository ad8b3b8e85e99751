using System;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;
using Pellenex.ValvaRo.FilingUI.Model;
using Pellenex.ValvaRo.FilingUI.OutlookMethods;

namespace Pellenex.ValvaRo.Managed
{
  /// <summary>
  /// Wraps one Outlook inspector window, tracks whether it is active, and owns its COM references
  /// until disposed.
  /// </summary>
  internal class InspectorEx : IDisposable
  {
    /// <summary>
    /// Defines a close event handler for inspector
    /// </summary>
    public delegate void CloseInspectorEx(Inspector inspector);

    /// <summary>
    /// This event is raised when the Outlook inspector is closed.
    /// </summary>
    public event CloseInspectorEx CloseInspectorExEvent;

    /// <summary>
    /// This implicitly stores a reference to an Outlook Inspector object.
    /// </summary>
    private Inspector inspector;
    private object inspectorCurrentItem;
    private bool isActive;
    private bool disposed = false;

    /// <summary>
    /// Follows the inspector of a sent item: its activation, replies to its item and its closing.
    /// </summary>
    public InspectorEx( Inspector inspector )
    {
      this.inspector = inspector;
      this.inspectorCurrentItem = inspector.CurrentItem;
      ( (InspectorEvents_10_Event)inspector ).Activate += Inspector_Activate;
      inspector.Deactivate += Inspector_Deactivate;
      ( (InspectorEvents_10_Event)inspector ).Close += Inspector_Close;
      var itemEvents = inspectorCurrentItem as ItemEvents_10_Event;
      if ( itemEvents != null )
      {
        itemEvents.Reply += Inspector_Reply;
      }
    }

    public Inspector InspectorItem
    {
      get
      {
        return this.inspector;
      }
    }

    // Public implementation of Dispose pattern callable by consumers.
    public void Dispose()
    {
      Dispose( true );
      GC.SuppressFinalize( this );
    }

    // Protected implementation of Dispose pattern.
    protected virtual void Dispose( bool disposing )
    {
      // Guards against releasing the COM objects twice when Dispose is called more than once.
      if ( disposed )
        return;

      // COM objects are released only on an explicit Dispose; the finalizer path leaves them alone
      // because the runtime wrappers may already be gone.
      if ( disposing )
      {
        // Free other state (managed objects).
        if ( inspectorCurrentItem != null )
        {
          var itemEvents = inspectorCurrentItem as ItemEvents_10_Event;
          if ( itemEvents != null )
            itemEvents.Reply -= Inspector_Reply;
          if ( Marshal.IsComObject( inspectorCurrentItem ) )
            Marshal.ReleaseComObject( inspectorCurrentItem );
        }

        if ( inspector != null )
        {
          ( (InspectorEvents_10_Event)inspector ).Activate -= Inspector_Activate;
          inspector.Deactivate -= Inspector_Deactivate;
          ( (InspectorEvents_10_Event)inspector ).Close -= Inspector_Close;
          // Decrement the reference counter.
          if ( Marshal.IsComObject( inspector ) )
            Marshal.ReleaseComObject( inspector );
        }
      }

      disposed = true;
    }

    private void Inspector_Deactivate()
    {
      isActive = false;
    }

    private void Inspector_Activate()
    {
      isActive = true;
    }

    /// <summary>
    /// Offers the sent item for filing as its window closes, unless the settings exclude it, then
    /// tells the manager the window is gone.
    /// </summary>
    private void Inspector_Close()
    {
      try
      {
        if ( Connect.IsEnabled && IsFilingPromptOnCloseInspector()
          && FilingUI.Utilities.CheckIfSuitableToFile( inspectorCurrentItem )
          && !UIActions.IsFilingDialogPromptExclude( inspectorCurrentItem ) )
        {
          FilingUI.Utilities.ShowExplorerFilingDialog( new ObservableCollection<object>() { inspectorCurrentItem }, Connect.Application.ActiveWindow() );
        }
      }
      catch ( System.Exception ex )
      {
        ManagedAddInLogger.Instance.Log( "Unexpected error in inspector close event", ex );
      }
      finally
      {
        CloseInspectorExEvent?.Invoke( inspector );
      }
    }

    private void Inspector_Reply( object Response, ref bool Cancel )
    {
      // While the add-in is disabled, replies are left untagged.
      if ( !Connect.IsEnabled )
      {
        ManagedAddInLogger.Instance.Log( "Addin is disabled. Ignoring the inspector reply event", string.Empty );
        return;
      }

      ManagedAddInLogger.Instance.Log( "Inspector reply event raised - started", string.Empty );

      try
      {
        MailItem inspectorMailItem = inspectorCurrentItem as MailItem;
        // Only mail items get tagged; for meetings, tasks and other item types the reply passes
        // through unchanged.
        if ( inspectorMailItem == null )
        {
          return;
        }

        MailItem responseMailItem = Response as MailItem;
        if ( responseMailItem != null )
        {
          string mmRepliedToItemValue = Message.GetCustomHeader(
              responseMailItem.PropertyAccessor,
              "mmRepliedToItem", false );

          // Add only if the existing value is empty because we want to keep the very first replied-to items.
          if ( string.IsNullOrEmpty( mmRepliedToItemValue ) )
          {
            string currentItemStoreId = Message.GetStoreEntryId( inspectorMailItem.PropertyAccessor );
            string currentItemEntryID = inspectorMailItem.EntryID;
            // The tag is "EntryID|StoreID"; both are needed to find the original item again, since
            // an entry ID alone does not say which store it lives in.
            string newValue = currentItemEntryID + "|" + currentItemStoreId;

            // Add the "mmRepliedToItem" custom header which would be carried to the email message
            // when it is sent.
            bool addedProp = Message.SetCustomHeader( responseMailItem.PropertyAccessor, "mmRepliedToItem", newValue );
            ManagedAddInLogger.Instance.Log( "Adding mmRepliedToItem custom header" + ( addedProp ? "succeeded" : "failed" ), newValue );
          }
        }
      }
      catch ( System.Exception ex )
      {
        ManagedAddInLogger.Instance.Log( "Unexpected error in inspector reply event", ex );
      }
      finally
      {
        ManagedAddInLogger.Instance.Log( "Inspector reply event raised - finished", string.Empty );
      }
    }

    private bool IsFilingPromptOnCloseInspector()
    {
      return Common.Registry.UserSettings.FilingPromptOnCloseInspector;
    }

  }
}
