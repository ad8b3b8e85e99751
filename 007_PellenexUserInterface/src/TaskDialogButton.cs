/*
 * Button sets a task dialog can show; None shows no buttons.
 */
namespace Pellenex.UserInterface
{
    public enum TaskDialogButton
    {
        YesNo,
        YesNoCancel,
        OkCancel,
        Ok,
        Close,
        Cancel,
        None
    }
}
