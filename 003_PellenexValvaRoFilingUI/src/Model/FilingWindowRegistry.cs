namespace Pellenex.ValvaRo.FilingUI.Model
{
  using System;
  using System.Globalization;
  using System.Windows;
  using Microsoft.Win32;
  using Pellenex.ValvaRo.FilingUI.WPFNativeMethods;

  /// <summary>
  /// Reads and writes the dialog's remembered layout (window and attachments window sizes,
  /// options groups expanded) under HKCU\Software\brineLix\ValvaRo\Filing Dialog.
  /// </summary>
  public class FilingWindowRegistry : IDisposable
  {
    private const string KeyPath = @"Software\brineLix\ValvaRo\Filing Dialog";

    private readonly Communicator communicator;
    private RegistryKey key;

    public FilingWindowRegistry(Communicator communicator)
    {
      this.communicator = communicator;
      this.key = Registry.CurrentUser.CreateSubKey(KeyPath);
      var messenger = this.communicator.Messenger;
      messenger.Register(MediatorMessages.GetSettingsFromRegistry, this.GetSettingsFromRegistry);
      messenger.Register(MediatorMessages.GetAttachmentWindowSizeFromRegistry, this.GetAttachmentWindowSizeFromRegistry);
      messenger.Register(MediatorMessages.SetAttachmentWindowSizeInRegistry, value => this.Write("AttachmentWindowSize", ((Size)value).ToString(CultureInfo.InvariantCulture)));
      messenger.Register(MediatorMessages.SetWindowWidthInRegistry, value => this.Write("WindowWidth", value));
      messenger.Register(MediatorMessages.SetWindowHeightInRegistry, value => this.Write("WindowHeight", value));
      messenger.Register(MediatorMessages.SetOptionsAttachmentsExpandedInRegistry, value => this.Write("OptionsAttachmentsExpanded", value));
      messenger.Register(MediatorMessages.SetOptionsMessageExpandedInRegistry, value => this.Write("OptionsMessageExpanded", value));
    }

    public void Dispose()
    {
      this.key?.Dispose();
      this.key = null;
    }

    private void GetSettingsFromRegistry(object value)
    {
      this.Notify("WindowWidth", MediatorMessages.SetWindowWidthFromRegistry, s => double.Parse(s, CultureInfo.InvariantCulture));
      this.Notify("WindowHeight", MediatorMessages.SetWindowHeightFromRegistry, s => double.Parse(s, CultureInfo.InvariantCulture));
      this.Notify("OptionsAttachmentsExpanded", MediatorMessages.SetOptionsAttachmentsExpandedFromRegistry, s => bool.Parse(s));
      this.Notify("OptionsMessageExpanded", MediatorMessages.SetOptionsMessageExpandedFromRegistry, s => bool.Parse(s));
    }

    private void GetAttachmentWindowSizeFromRegistry(object value)
    {
      this.Notify("AttachmentWindowSize", MediatorMessages.SetAttachmentWindowSizeFromRegistry, s => Size.Parse(s));
    }

    private void Notify(string name, MediatorMessages message, Func<string, object> parse)
    {
      var text = this.key?.GetValue(name) as string;
      if (!string.IsNullOrEmpty(text))
      {
        this.communicator.Messenger.NotifyColleagues(message, parse(text));
      }
    }

    private void Write(string name, object value)
    {
      this.key?.SetValue(name, Convert.ToString(value, CultureInfo.InvariantCulture));
    }
  }
}
