/*
 * Acknowledgement for a document sort that carries only the handle, format and type name.
 */
namespace ValvaRo.ElectronSearch.Core.Models
{
  class DocumentsSortResponse : HandleResponse
  {
    public DocumentsSortResponse(string handle) : base(1, "DocumentsSortResponse", handle)
    {
    }
  }
}
