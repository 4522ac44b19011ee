using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace MCLiveCapture.Controls
{
    /// <summary>
    /// Tab control that is also its dialog's caption: its template (ResourceDictionary/Resources.xaml)
    /// adds a drag area, a help button and a close button, each reported by an event.
    /// </summary>
    [TemplatePart(Name = "PART_DragArea", Type = typeof(UIElement))]
    [TemplatePart(Name = "PART_HelpButton", Type = typeof(ButtonBase))]
    [TemplatePart(Name = "PART_CloseButton", Type = typeof(ButtonBase))]
    public class ExtendedTabControl : TabControl
    {
        public event RoutedEventHandler CloseClick;

        /// <summary>
        /// Left button down on the free part of the tab strip, so the dialog can be dragged from there.
        /// </summary>
        public event RoutedEventHandler DialogDragMove;

        public event RoutedEventHandler HelpClick;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            UIElement dragArea = GetTemplateChild("PART_DragArea") as UIElement;
            if (dragArea != null)
            {
                dragArea.MouseLeftButtonDown += DragArea_MouseLeftButtonDown;
            }
            ButtonBase helpButton = GetTemplateChild("PART_HelpButton") as ButtonBase;
            if (helpButton != null)
            {
                helpButton.Click += HelpButton_Click;
            }
            ButtonBase closeButton = GetTemplateChild("PART_CloseButton") as ButtonBase;
            if (closeButton != null)
            {
                closeButton.Click += CloseButton_Click;
            }
        }

        private void DragArea_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (DialogDragMove != null)
            {
                DialogDragMove(this, e);
            }
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            if (HelpClick != null)
            {
                HelpClick(this, e);
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            if (CloseClick != null)
            {
                CloseClick(this, e);
            }
        }
    }
}
