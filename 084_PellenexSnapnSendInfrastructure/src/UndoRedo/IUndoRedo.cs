namespace Pellenex.SnapnSend.Infrastructure.UndoRedo
{
    /// <summary>
    /// One change that can be taken back and made again.
    /// </summary>
    public interface IUndoRedo
    {
        bool CanUndo { get; }

        bool CanRedo { get; }

        void Undo();

        void Redo();
    }
}
