namespace Pellenex.ValvaRo.FilingUI.Model
{
  using System.Collections.Generic;
  using Pellenex.ValvaRo.CacheFiler;
  using Pellenex.ValvaRo.FilingUI.WPFNativeMethods;

  /// <summary>
  /// The after-filing choices of the dialog's options pane, starting at the preferences' default
  /// (no after-filing change for a message sent and filed, which stays in Sent Items).
  /// </summary>
  public class AfterFilingOptionsList : NotifyChange
  {
    private readonly MessagesProcessor messageProcessor;

    private AfterFilingOptions afterFilingSelectedValue;

    public AfterFilingOptionsList(Communicator communicator, MessagesProcessor messageProcessor)
    {
      this.messageProcessor = messageProcessor;
      this.AfterFilingDropDownItems = new Dictionary<AfterFilingOptions, string>
      {
        { AfterFilingOptions.MoveItem, "Move to filed messages folder" },
        { AfterFilingOptions.DeleteItem, "Delete" },
        { AfterFilingOptions.SubjectAppend, "Add filed stamp to subject" },
      };
      this.RefreshDefaultSelection();
    }

    public Dictionary<AfterFilingOptions, string> AfterFilingDropDownItems { get; }

    public AfterFilingOptions AfterFilingSelectedValue
    {
      get
      {
        return this.afterFilingSelectedValue;
      }

      set
      {
        if (this.afterFilingSelectedValue != value)
        {
          this.afterFilingSelectedValue = value;
          this.OnPropertyChanged("AfterFilingSelectedValue");
        }
      }
    }

    public void RefreshDefaultSelection()
    {
      this.AfterFilingSelectedValue = this.messageProcessor.IsNowSentItem ? AfterFilingOptions.None : Utilities.GetDefaultAfterFilingOption();
    }
  }
}
