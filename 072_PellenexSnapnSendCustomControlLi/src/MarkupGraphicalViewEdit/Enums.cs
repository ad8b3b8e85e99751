namespace Pellenex.SnapnSendCustomControlLib.MarkupGraphicalViewEdit
{
    /// <summary>What a mouse press on the markup canvas does: select, draw an item from one to many points, or nothing while saving.</summary>
    public enum EditingMode
    {
        Selection,
        Saving,
        Drawing_OnePoint,
        Drawing_TwoPoint,
        Drawing_ThreePoint,
        Drawing_MultiPoint
    }

    /// <summary>The head drawn at an end of a headed line; one for each line ending a markup saves.</summary>
    public enum LineHeadType
    {
        None,
        FilledArrow,
        FilledCircle,
        FilledSquare,
        FilledDiamond
    }

    /// <summary>How an item on the canvas is shaped, which decides the thumbs it gets.</summary>
    public enum MGVItemType
    {
        Rectangular,
        Linear,
        Irregular
    }

    /// <summary>What dragging a thumb does to its item.</summary>
    public enum MGVThumbAction
    {
        Reposition,
        Resize,
        Crop
    }

    /// <summary>Where a thumb sits on its item.</summary>
    public enum MGVThumbPosition
    {
        Top,
        Bot,
        Left,
        Right,
        TopLeft,
        TopRight,
        BotLeft,
        BotRight,
        Unknown
    }
}
