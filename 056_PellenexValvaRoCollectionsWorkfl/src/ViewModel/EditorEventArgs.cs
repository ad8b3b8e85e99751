/*
 * Wraps an Editor in the generic item event arguments so that editor events carry it.
 */
namespace Pellenex.ValvaRo.Collections.Workflow.ViewModel
{
    using Pellenex.ValvaRo.Collections.Utilities.Model;

    public class EditorEventArgs : ItemEventArgs<Editor>
    {
        public EditorEventArgs(Editor item)
            : base(item)
        {
        }
    }
}
