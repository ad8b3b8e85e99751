namespace Pellenex.ValvaRo.FilingUI.Model
{
    /// <summary>
    /// Whether the filing dialog's items are deleted or moved after filing (FilingDialogReturnValues.AfterFilingOptionSelected).
    /// </summary>
    public static class AfterFilingOption
    {
        public const int DeleteOrMoveNotSelected = 0;

        public const int DeleteOrMoveSelected = 1;
    }
}
