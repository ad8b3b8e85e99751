using System.Collections.Generic;

namespace ValvaRo.CentralMetadataStore.Models
{
  // add one or more documents to the central meta data store for searching

  public class DocumentsAddOrUpdateRequest : Request
  {
    public List<IndexDocument> Documents { get; set; }
  }

  /// <summary>
  /// Format is fixed at 1 and the type name is a literal, so renaming the class leaves the wire
  /// type unchanged.
  /// </summary>
  public class DocumentsAddOrUpdateResponse : Response
  {
    public DocumentsAddOrUpdateResponse()
      : base(1, "DocumentsAddOrUpdateResponse")
    {
    }
  }
}
