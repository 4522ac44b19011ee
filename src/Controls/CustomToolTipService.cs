/*
 * Adds attached Caption and Content values that any element can carry for its tooltip, plus a
 * switch that turns tooltips off for elements under the element where it is set. A class handler,
 * registered once for every UIElement, catches each ToolTipOpening event. It searches the sender's
 * parent chain through VisualTree.FindParentElementByCriteria and marks the event handled, which
 * cancels the tooltip, when the search finds an element whose IsToolTipEnabledRecursive is false.
 */
using System.Windows;
using System.Windows.Controls;

namespace MCLiveCapture.Controls
{
    /// <summary>
    /// Basic attached properties to create and set a tooltip
    /// All other tooltip attached properties should be declared here
    /// </summary>
    [Localizability(LocalizationCategory.ToolTip, Readability = Readability.Readable, Modifiability = Modifiability.Modifiable)]
    public class CustomToolTipService
    {
        /// <summary>
        /// A static constructor runs before any member of this type is first used, so the class
        /// handler is only in place once something touches CustomToolTipService, for example XAML
        /// that sets one of its attached properties.
        /// </summary>
        static CustomToolTipService()
        {
            EventManager.RegisterClassHandler(typeof(UIElement), ToolTipService.ToolTipOpeningEvent, new ToolTipEventHandler(OnGlobalToolTipOpening));
        }

        [Localizability(LocalizationCategory.ToolTip, Readability = Readability.Readable, Modifiability = Modifiability.Modifiable)]
        public static readonly DependencyProperty CaptionProperty =
            DependencyProperty.RegisterAttached("Caption", typeof(object), typeof(CustomToolTipService));

        [Localizability(LocalizationCategory.ToolTip, Readability = Readability.Readable, Modifiability = Modifiability.Modifiable)]
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.RegisterAttached("Content", typeof(object), typeof(CustomToolTipService));

        /// <summary>
        /// Defaults to true. Setting it false on an element removes tooltips from every element
        /// whose parent search in IsToolTipEnabled reaches it.
        /// </summary>
        public static readonly DependencyProperty IsToolTipEnabledRecursiveProperty =
            DependencyProperty.RegisterAttached("IsToolTipEnabledRecursive", typeof(bool), typeof(CustomToolTipService), new PropertyMetadata(true));

        public static void SetCaption(UIElement element, object value)
        {
            element.SetValue(CaptionProperty, value);
        }

        public static object GetCaption(UIElement element)
        {
            return element.GetValue(CaptionProperty);
        }

        public static void SetContent(UIElement element, object value)
        {
            element.SetValue(ContentProperty, value);
        }

        public static object GetContent(UIElement element)
        {
            return element.GetValue(ContentProperty);
        }

        public static bool GetIsToolTipEnabledRecursive(DependencyObject d)
        {
            return (bool)d.GetValue(IsToolTipEnabledRecursiveProperty);
        }

        public static void SetIsToolTipEnabledRecursive(DependencyObject d, bool value)
        {
            d.SetValue(IsToolTipEnabledRecursiveProperty, value);
        }

        private static void OnGlobalToolTipOpening(object sender, ToolTipEventArgs e)
        {
            // Senders that are not DependencyObjects are left alone, so their tooltips open as
            // usual.
            if (!(sender is DependencyObject d))
                return;

            if (!IsToolTipEnabled(d))
            {
                // Marking the opening event handled stops the tooltip from being shown for this
                // element.
                e.Handled = true;
            }
        }

        public static bool IsToolTipEnabled(DependencyObject d)
        {
            // Elements that never set IsToolTipEnabledRecursive read the default true, so only an
            // explicit false makes the search return an element and the method return false.
            var disabledElement = VisualTree.FindParentElementByCriteria(d, obj => !GetIsToolTipEnabledRecursive(obj));
            if (disabledElement != null)
            {
                return false;
            }

            return true;
        }
    }
}
