/*
 * Declares the event handler delegates for editor and reader events.
 */
namespace Pellenex.ValvaRo.Collections.Workflow.ViewModel
{
    public delegate void EditorEventHandler(object sender, EditorEventArgs eve);

    public delegate void ReaderEventHandler(object sender, ReaderEventArgs eve);
}
