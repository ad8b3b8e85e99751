/*
 * Grades a change as none, usage-only or structural, in rising order.
 */
namespace ValvaRo.Mmo365
{
    public enum SurfaceChangeKind
    {
        None = 0,
        UsageOnly = 1,
        Structural = 2
    }
}
