/*
 * Carries what the filing dialog hands back to its caller: a nullable dialog result, left null
 * until set, and an integer after-filing option.
 */
namespace Pellenex.ValvaRo.FilingUI.Model
{
    public class FilingDialogReturnValues
    {
        #region FilingDialogReturnValues
        private bool? dialogResult;
        public bool? FilingDialogResult { get { return this.dialogResult; } set { this.dialogResult = value; } }

        private int afterFilingOptionSelected;
        public int AfterFilingOptionSelected { get { return this.afterFilingOptionSelected; } set { this.afterFilingOptionSelected = value; } }

        #endregion
    }
}
