/*
 * Empty acknowledgement for a preference write, format 1.
 */
namespace ValvaRo.ElectronSearch.Core.Models
{
  class PreferencesWriteResponse : Response
  {
    public PreferencesWriteResponse() : base(1, "PreferencesWriteResponse")
    {
    }
  }
}
