/*
 * A tooltip whose caption and content are bound one-way to CustomToolTipService attached
 * properties of its owning element. It is created either from XAML through CustomToolTipExtension
 * or from code through AttachToolTip. Both routes build it in ProvideValueInternal, which also
 * sets the target's tooltip timings.
 */
namespace MCLiveCapture.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.Windows.Data;
    using System.ComponentModel;

    /// <summary>
    /// Adds a Caption next to the inherited Content, and an InitialShowDelay dependency property
    /// that defaults to 1000.
    /// </summary>
    public class CustomToolTip : ToolTip
    {
        [Bindable(true)]
        public object Caption
        {
            get { return GetValue(CaptionProperty); }
            set
            {
                SetValue(CaptionProperty, value);
            }
        }

        [Bindable(true)]
        public int InitialShowDelay
        {
            get { return (int)GetValue(InitialShowDelayProperty); }
            set
            {
                SetValue(InitialShowDelayProperty, value);
            }
        }

        public static readonly DependencyProperty CaptionProperty =
            DependencyProperty.Register("Caption", typeof(object), typeof(CustomToolTip),
            new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty InitialShowDelayProperty =
            DependencyProperty.Register("InitialShowDelay", typeof(int), typeof(CustomToolTip),
                new FrameworkPropertyMetadata(1000));

        /// <summary>
        /// Internal, so instances are built by ProvideValueInternal.
        /// </summary>
        internal CustomToolTip()
        {
        }
    }

    [MarkupExtensionReturnType(typeof(ToolTip))]
    public class CustomToolTipExtension : MarkupExtension
    {
        internal const int ToolTipDuration = 20000;
        internal const int OpenToolTipDelay = 500;

        /// <summary>
        /// The code-behind route, which replaces any tooltip already set on the element.
        /// </summary>
        public static void AttachToolTip(FrameworkElement targetObject)
        {
            targetObject.ToolTip = ProvideValueInternal(targetObject);
        }
        
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            IProvideValueTarget targetProvider = (IProvideValueTarget)serviceProvider.GetService(typeof(IProvideValueTarget));
            // Inside templates and styles the target is a shared placeholder; returning the
            // extension itself lets WPF evaluate it again for each element that is created.
            if (targetProvider.TargetObject.GetType().FullName == "System.Windows.SharedDp")
            {
                return this;
            }

            // A target that is not a UIElement gets no tooltip.
            UIElement targetObject = targetProvider.TargetObject as UIElement;
            if (targetObject == null)
                return null;

            return ProvideValueInternal(targetObject);
        }

        private static object ProvideValueInternal(UIElement targetObject)
        {
            CustomToolTip toolTip = new CustomToolTip();
            // The bindings read the target's attached values one-way; a null value and one that
            // cannot be resolved both show as an empty string.
            toolTip.SetBinding(CustomToolTip.CaptionProperty, new Binding()
            {
                Path = new PropertyPath(CustomToolTipService.CaptionProperty),
                Source = targetObject,
                Mode = BindingMode.OneWay,
                FallbackValue = string.Empty,
                TargetNullValue = string.Empty
            });
            toolTip.SetBinding(ContentControl.ContentProperty, new Binding()
            {
                Path = new PropertyPath(CustomToolTipService.ContentProperty),
                Source = targetObject,
                Mode = BindingMode.OneWay,
                FallbackValue = string.Empty,
                TargetNullValue = string.Empty
            });

            // The timings go on the target element: the tooltip appears without delay, stays for
            // 20000 ms, and reopens at once when moving between elements.
            ToolTipService.SetInitialShowDelay(targetObject, 0);
            ToolTipService.SetShowDuration(targetObject, ToolTipDuration);
            ToolTipService.SetBetweenShowDelay(targetObject, 0);
            
            return toolTip;
        }
    }
}
