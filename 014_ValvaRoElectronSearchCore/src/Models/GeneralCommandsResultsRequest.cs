namespace ValvaRo.ElectronSearch.Core.Models
{
    /// <summary>
    /// This class represents the general commands result request.
    /// </summary>
    internal class GeneralCommandsResultsRequest : Request
    {
    }
}
