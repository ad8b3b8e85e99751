/*
 * Request that carries only the common Format, Type and ApiKey fields.
 */
namespace ValvaRo.ElectronSearch.Core.Models
{
  class LicensedRequest : Request
  {
  }
}
