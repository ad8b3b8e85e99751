/*
 * Response returning a preference value as JSON text; ValueJson has no Required setting, so it may
 * be null.
 */
namespace ValvaRo.ElectronSearch.Core.Models
{
  class PreferencesReadResponse : Response
  {
    public PreferencesReadResponse(string valueJson) : base(1, "PreferencesReadResponse")
    {
      this.ValueJson = valueJson;
    }

    public string ValueJson { get; set; }
  }
}
