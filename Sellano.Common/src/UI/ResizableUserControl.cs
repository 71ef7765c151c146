using System.Windows.Forms;

namespace Sellano.Common.UI
{
    /// <summary>
    /// A UserControl whose child controls follow its size. Each child is registered once, after
    /// the children are laid out for the control's initial size, with the way it should follow.
    /// </summary>
    public class ResizableUserControl : UserControl
    {
        /// <summary>
        /// Makes the control follow the size of its container from now on, as the behaviour says.
        /// The control may sit in a nested container (e.g. a GroupBox that is itself registered).
        /// </summary>
        protected void RegisterControlForResize(Control control, ResizeBehaviorType behavior)
        {
            ApplyResizeBehavior(control, behavior);
        }

        /// <summary>
        /// Anchors (or, for Fill, docks) the control so that the layout engine moves and sizes it
        /// when its container is resized; the distances to the anchored edges are those it has now.
        /// </summary>
        internal static void ApplyResizeBehavior(Control control, ResizeBehaviorType behavior)
        {
            switch (behavior)
            {
                case ResizeBehaviorType.Fill:
                    control.Dock = DockStyle.Fill;
                    break;
                case ResizeBehaviorType.FillHorizAndVert:
                    control.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    break;
                case ResizeBehaviorType.AnchorLeftBottom:
                case ResizeBehaviorType.Location:
                    control.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
                    break;
                case ResizeBehaviorType.AnchorRightBottom:
                case ResizeBehaviorType.LocationRight:
                    control.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
                    break;
                case ResizeBehaviorType.Width:
                    control.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
                    break;
                case ResizeBehaviorType.LocationWidth:
                    control.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    break;
            }
        }
    }
}
