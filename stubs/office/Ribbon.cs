// Stands in for office.dll's ribbon interfaces (Microsoft.Office.Core): the host asks an add-in that
// implements IRibbonExtensibility for its ribbon XML and passes an IRibbonControl to each callback.
namespace Microsoft.Office.Core
{
    public interface IRibbonExtensibility
    {
        string GetCustomUI(string RibbonID);
    }

    public interface IRibbonControl
    {
        string Id { get; }

        object Context { get; }

        string Tag { get; }
    }
}
