namespace Pellenex.ValvaRo.FilingUI.Model
{
    /// <summary>
    /// This enum to show if ribbon menu is selected
    /// </summary>
    public enum RibbonMode
    {
        /// <summary>
        /// Explorer is zero, so an unset value defaults to the explorer context.
        /// </summary>
        Explorer = 0,
        Inspector = 1,
        Compose = 2,
        InlineResponse = 3
    }
}
