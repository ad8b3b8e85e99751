/*
 * System icons a task dialog can show beside its instruction.
 */
namespace Pellenex.UserInterface
{
    public enum TaskDialogIcon
    {
        Information,
        Question,
        Warning,
        Error
    }
}
