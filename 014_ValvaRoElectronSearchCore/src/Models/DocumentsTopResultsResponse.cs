/*
 * Pairs each top document with its position in the full document list, so the caller can find it
 * there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using MmSearch;

namespace ValvaRo.ElectronSearch.Core.Models
{
  class DocumentsTopResultsResponse : HandleResponse
  {
    [JsonProperty(Required = Required.Always)]
    public List<DocumentsTopResultsDisplayDocument> Results { get; }

    public DocumentsTopResultsResponse(string handle, List<DisplayDocument> topDocuments, List<DisplayDocument> allDocuments) : base(1, "DocumentsTopResultsResponse", handle)
    {
      // IndexOf uses default equality and scans the list once per document; a document missing
      // from allDocuments gets -1, and a repeated one gets its first position.
      this.Results = topDocuments
                     .Select(d => new DocumentsTopResultsDisplayDocument(d, allDocuments.IndexOf(d)))
                     .ToList();
    }
  }

  class DocumentsTopResultsDisplayDocument
  {
    public DisplayDocument Document { get; }
    public int  Index { get; }

    public DocumentsTopResultsDisplayDocument(DisplayDocument document, int index)
    {
      this.Document = document;
      this.Index    = index;
    }
  }
}
