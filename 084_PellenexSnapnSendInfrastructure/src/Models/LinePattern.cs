namespace Pellenex.SnapnSend.Infrastructure.Models
{
    /// <summary>
    /// How a line is stroked; saved markups hold these names.
    /// </summary>
    public enum LinePattern
    {
        LINE_PATTERN_SOLID,
        LINE_PATTERN_DASHED,
        LINE_PATTERN_DOTTED
    }
}
