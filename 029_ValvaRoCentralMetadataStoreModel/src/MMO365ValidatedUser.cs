/*
 * Receives a validation result as a bool and plain settable strings; the two lic values stay
 * strings, so any date parsing falls to the caller.
 */
namespace ValvaRo.CentralMetadataStore.Models
{
  public class MMO365ValidatedUser
  {
    public bool authorised { get; set; }
    public string apibase { get; set; }
    public string tmapi { get; set; }
    public string searchapibase { get; set; }
    public string licissued { get; set; }
    public string licexpiry { get; set; }
    public string cmsapibase { get; set; }
    public string ciapibase { get; set; }
  }
}
