/*
 * Lists the modes the editor can be in: line and shape tools, text shapes, image, highlight,
 * selection and saving.
 */
namespace Pellenex.SnapnSend.Modules.Editor.ViewModels
{
    public enum DrawingMode
    {
        Line,
        BlockLine,
        PolyLine,
        BlockPolyLine,
        Rectangle,
        Ellipse,
        Cloud,
        RectangularText,
        EllepticalText,
        RectangularCalloutText,
        Image,
        Highlight,
        Selection,
        Saving,
    }
}
