namespace Pellenex.ValvaRo.FilingUI.Model
{
    /// <summary>
    /// This enum is used to signify what mode we are filing from
    /// </summary>
    public enum FilingMode
    {
        /// <summary>
        /// Each member keeps an explicit number, so stored or passed integer values stay stable.
        /// </summary>
        ExplorerFiling = 0,
        InspectorFiling = 1,
        ConversationFiling = 2,
        SendAndFile = 3
    }
}
