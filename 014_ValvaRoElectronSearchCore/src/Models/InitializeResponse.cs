/*
 * Empty response with format 1 and type name InitializeResponse.
 */
namespace ValvaRo.ElectronSearch.Core.Models
{
  class InitializeResponse : Response
  {
    public InitializeResponse() : base(1, "InitializeResponse")
    {
    }
  }
}
