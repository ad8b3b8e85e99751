/*
 * Enumerations for filing location modes and scope, what part of a message gets filed, and the
 * supported protocols.
 */
namespace Pellenex.ValvaRo.Workflow
{
  public enum LocationsMode
  {
    BatchFiling,
    FiledFolder,
    MoveTo
  }

  public enum LocationsType
  {
    Suggested,
    All
  }

  public enum FilingType
  {
    Message,
    AttachmentsOnly
  }

  public enum ProtocolTypes
  {
    Sharepoint,
    Outlook,
    Pw,
    Viewpoint,
    Synergy,
    Quatator,
    Procore,
    Json,
    Huddle,
    File
  }
}
