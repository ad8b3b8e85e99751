/*
 * Runs the central index Open command: a JSON request carrying a document location is turned into
 * a path, opened through the ProjectWise protocol actions, and answered with an empty serialized
 * Open response.
 */
using ValvaRo.ElectronSearch.Core.Models;
using ValvaRo.Protocols;
using Newtonsoft.Json;
using MmSearch;
using MPs = ValvaRo.Protocols;
using MSea = ValvaRo.Search;

namespace ValvaRo.ElectronSearch.Core
{
    internal class CentralIndexCommandsManager
    {
        private readonly SearchLocationManager searchLocationManager;
    
        public CentralIndexCommandsManager(SearchLocationManager searchLocationManager)
        {
            this.searchLocationManager = searchLocationManager;
        }
    
        public string Open(string requestString)
        {
            var request = JsonConvert.DeserializeObject<CentralIndexCommandsOpenRequest>(requestString);

            // Invoke the Open command for the given document through the ProjectWise protocol
            ProjectWiseProtocolActions projectWiseActions = new ProjectWiseProtocolActions();
            // The location is passed with a backslash as its separator, so a DocumentLocation
            // written with other separators is not split into path parts here.
            var path = new MSea.PathInformation(request.DocumentLocation, "\\");
            projectWiseActions.OpenItem(path, true);

            return JsonConvert.SerializeObject(new CentralIndexCommandsOpenResponse());
        }
    }
}
