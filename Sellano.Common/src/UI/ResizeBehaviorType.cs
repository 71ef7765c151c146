namespace Sellano.Common.UI
{
    /// <summary>
    /// How a control registered with RegisterControlForResize follows a change of its container's
    /// size. The control is laid out for the container's size at registration; afterwards the
    /// container's growth (or shrinking) is passed on as described for each value.
    /// </summary>
    public enum ResizeBehaviorType
    {
        /// <summary>Fills its parent entirely, whatever the parent's size.</summary>
        Fill,

        /// <summary>Grows in width and height with the container; its position stays.</summary>
        FillHorizAndVert,

        /// <summary>Keeps its size and its distance to the container's left and bottom edges.</summary>
        AnchorLeftBottom,

        /// <summary>Keeps its size and its distance to the container's right and bottom edges.</summary>
        AnchorRightBottom,

        /// <summary>Grows in width with the container; position and height stay.</summary>
        Width,

        /// <summary>Moves down with the container's bottom edge; left position and size stay.</summary>
        Location,

        /// <summary>Moves with the container's bottom and right edges; size stays.</summary>
        LocationRight,

        /// <summary>Moves down with the container's bottom edge and grows in width with the container.</summary>
        LocationWidth
    }
}
