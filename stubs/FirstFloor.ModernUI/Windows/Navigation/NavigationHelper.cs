// Stand-in for Modern UI's NavigationHelper: finds the ModernFrame a page is shown in.

using System.Windows;
using System.Windows.Media;
using FirstFloor.ModernUI.Windows.Controls;

namespace FirstFloor.ModernUI.Windows.Navigation
{
    public static class NavigationHelper
    {
        /// <summary>
        /// The nearest ModernFrame above context, or with a name, the nearest one of that name; null when none.
        /// </summary>
        public static ModernFrame FindFrame(string name, FrameworkElement context)
        {
            DependencyObject current = context;
            while (current != null)
            {
                var frame = current as ModernFrame;
                if (frame != null && (string.IsNullOrEmpty(name) || frame.Name == name))
                {
                    return frame;
                }
                current = GetParent(current);
            }
            return null;
        }

        internal static DependencyObject GetParent(DependencyObject element)
        {
            DependencyObject parent = null;
            if (element is Visual || element is System.Windows.Media.Media3D.Visual3D)
            {
                parent = VisualTreeHelper.GetParent(element);
            }
            return parent ?? LogicalTreeHelper.GetParent(element);
        }
    }
}
