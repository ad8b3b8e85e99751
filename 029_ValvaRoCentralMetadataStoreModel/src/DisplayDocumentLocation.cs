/*
 * Pairs a protocol with a path; the only constructor takes both, and the setters allow either to
 * change later.
 */
using System;

namespace ValvaRo.CentralMetadataStore.Models
{
  [Serializable]
  public class DisplayDocumentLocation
  {
    public DisplayDocumentLocation(string protocol, string path)
    {
      Protocol = protocol;
      Path = path;
    }

    public string Protocol { get; set; }
    public string Path { get; set; }
  }
}
