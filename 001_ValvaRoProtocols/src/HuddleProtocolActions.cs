/*
 * Plugs the Huddle protocol into the shared actions by overriding only OpenItem and
 * GetDownloadItem, both forwarded to HuddleImplementation.
 */
using ValvaRo.Search;

namespace ValvaRo.Protocols
{
  public class HuddleProtocolActions : AbstractProtocolActions
  {
    public override bool OpenItem(PathInformation path)
    {
      return HuddleImplementation.OpenItem(path);
    }

    public override string? GetDownloadItem(PathInformation path)
    {
      return HuddleImplementation.GetDownloadItem(path);
    }
  }
}
