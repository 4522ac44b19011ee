/*
 * A Border that clips its child to a rounded rectangle following the inner edge of its top-left
 * corner, so the content does not spill past rounded corners. The clip is recomputed on every
 * render. When the child is replaced, the outgoing child gets back the local Clip value it had
 * before it was assigned.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MCLiveCapture.Controls
{
    /// <summary>
    /// 在超出内容范围时剪裁的边框，通常用于圆角。
    /// </summary>
    public class ClippingBorder : Border
    {
        private RectangleGeometry _clipRect = new RectangleGeometry();
        /// <summary>
        /// Local Clip value read from the current child when it was assigned, kept so it can be put
        /// back when that child is swapped out.
        /// </summary>
        private object _oldClip;

        protected override void OnRender(DrawingContext dc)
        {
            OnApplyChildClip();
            base.OnRender(dc);
        }

        public override UIElement Child
        {
            get
            {
                return base.Child;
            }
            set
            {
                if (Child != value)
                {
                    if (Child != null)
                        Child.SetValue(UIElement.ClipProperty, _oldClip);

                    if (value != null)
                        _oldClip = value.ReadLocalValue(UIElement.ClipProperty);
                    else
                        _oldClip = null;

                    base.Child = value;
                }
            }
        }

        protected virtual void OnApplyChildClip()
        {
            UIElement child = Child;
            if (child != null)
            {
                // Only the top-left radius is used, shrunk by half the left border thickness so
                // the clip follows the inside of the stroke. For example, radius 8 with thickness
                // 2 gives 8 - 1 = 7. A thickness of more than twice the radius clamps to 0.
                _clipRect.RadiusY = _clipRect.RadiusX = System.Math.Max(0.0, CornerRadius.TopLeft - BorderThickness.Left * 0.5);
                // The clip spans the child's rendered size from the child's own origin.
                _clipRect.Rect = new Rect(Child.RenderSize);
                child.Clip = _clipRect;
            }
        }
    }
}
