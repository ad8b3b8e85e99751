/*
 * Lists reading pane placements, visible only inside this assembly; Right, valued zero, is the
 * default.
 */
namespace MmSearch
{
    enum ReadingPane
    {
        Right = 0,
        Bottom = 1,
        Off = 2
    }
}
