namespace Pellenex.ValvaRo.Collections.Workflow.ViewModel
{
    /// <summary>
    /// Casts a grid's item to the type its rows hold.
    /// </summary>
    internal static class ObjectExtensions
    {
        public static T ConvertTo<T>(this object item)
        {
            return (T)item;
        }
    }
}
