namespace Pellenex.SnapnSend.Infrastructure.Models
{
    /// <summary>
    /// The head drawn at an end of a line; saved markups hold these names.
    /// </summary>
    public enum LineEnding
    {
        LINE_ENDING_NONE,
        LINE_ENDING_FILLEDARROW,
        LINE_ENDING_FILLEDCIRCLE,
        LINE_ENDING_FILLEDSQUARE,
        LINE_ENDING_FILLEDDIAMOND
    }
}
