using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace MCLiveCapture.Controls
{
    /// <summary>
    /// Helpers that walk the element tree.
    /// </summary>
    public static class VisualTree
    {
        /// <summary>
        /// Tries d itself first, then its parents; null when none meets the criteria.
        /// </summary>
        public static DependencyObject FindParentElementByCriteria(DependencyObject d, Func<DependencyObject, bool> criteria)
        {
            while (d != null)
            {
                if (criteria(d))
                {
                    return d;
                }
                // Content elements (such as a Run) have no visual parent, only a logical one.
                d = (d is Visual || d is Visual3D) ? VisualTreeHelper.GetParent(d) : LogicalTreeHelper.GetParent(d);
            }
            return null;
        }
    }
}
