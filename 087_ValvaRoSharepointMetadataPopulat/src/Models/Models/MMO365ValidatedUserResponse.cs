/*
 * Holds one boolean and six strings with public setters and no logic; licissued and licexpiry stay
 * strings, not parsed dates.
 */
namespace ValvaRo.Sharepoint.MetadataPopulator.Models.Models
{
    public class MMO365ValidatedUserResponse
    {
        public bool authorised { get; set; }
        public string apibase { get; set; }
        public string tmapi { get; set; }
        public string searchapibase { get; set; }
        public string licissued { get; set; }
        public string licexpiry { get; set; }
        public string cmsapibase { get; set; }
    }
}
