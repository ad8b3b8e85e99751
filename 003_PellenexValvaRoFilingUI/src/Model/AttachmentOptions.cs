namespace Pellenex.ValvaRo.FilingUI.Model
{
  using System.Collections.Generic;
  using System.Linq;
  using Common.Registry;
  using Pellenex.ValvaRo.CacheFiler;

  /// <summary>
  /// The attachment filing choices the preferences allow, and the one they make the default
  /// (DefaultAttachmentFilingOption holds its label).
  /// </summary>
  public class AttachmentOptions
  {
    private static readonly Dictionary<FileAttachmentOptions, string> Labels = new Dictionary<FileAttachmentOptions, string>
    {
      { FileAttachmentOptions.None, "Message with document(s)" },
      { FileAttachmentOptions.AttachmentsAndMailItem, "Message and copy of document(s)" },
      { FileAttachmentOptions.MailItemAndAttachments, "Message with document(s) only" },
      { FileAttachmentOptions.DoNotFile, "Message only" },
      { FileAttachmentOptions.AttachmentsOnly, "Only attachments" },
    };

    public List<FileAttachmentOptions> GenerateAttachmentOptions()
    {
      var allowed = new Dictionary<FileAttachmentOptions, bool>
      {
        { FileAttachmentOptions.None, UserSettings.FileMessageWithAttachments },
        { FileAttachmentOptions.AttachmentsAndMailItem, UserSettings.FileMessageAndCopyAttachments },
        { FileAttachmentOptions.MailItemAndAttachments, UserSettings.FileMessageAndMoveAttachments },
        { FileAttachmentOptions.DoNotFile, UserSettings.FileMessageWithOutAttachments },
        { FileAttachmentOptions.AttachmentsOnly, UserSettings.FileAttachmentsOnly },
      };
      return allowed.Where(option => option.Value).Select(option => option.Key).ToList();
    }

    /// <summary>
    /// The option whose label the preferences hold; filing the message with its attachments
    /// otherwise.
    /// </summary>
    public FileAttachmentOptions DefaultFileAttachmentOption
    {
      get
      {
        string label = UserSettings.DefaultAttachmentFilingOption;
        var match = Labels.FirstOrDefault(option => string.Equals(option.Value, label, System.StringComparison.OrdinalIgnoreCase));
        return match.Value == null ? FileAttachmentOptions.None : match.Key;
      }
    }

    public static string StringifyAttachmentOption(FileAttachmentOptions option)
    {
      string label;
      return Labels.TryGetValue(option, out label) ? label : option.ToString();
    }
  }
}
