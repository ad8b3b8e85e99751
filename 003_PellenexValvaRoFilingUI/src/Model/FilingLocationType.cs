/*
 * Lists filing location kinds; a default-initialized value equals All (zero).
 */
namespace Pellenex.ValvaRo.FilingUI.Model
{
    public enum FilingLocationType
    {
        All = 0,
        SenderChosen = 1,
        Suggested = 2,
        SuggestedBasedonContent = 3
    }
}
