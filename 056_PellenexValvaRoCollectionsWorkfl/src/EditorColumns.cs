/*
 * Names the editor column choices: description, path, or both.
 */
namespace Pellenex.ValvaRo.Collections.Workflow
{
    public enum EditorColumns
    {
        Description,

        Path,

        Both
    }
}
