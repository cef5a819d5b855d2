using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;

namespace LayoutSetupWindow
{
    public static class UIHelpers
    {
        /// <summary>
        /// The element hit at the point (relative to reference), or its nearest ancestor of type T; null when nothing
        /// of that type is hit.
        /// </summary>
        public static T TryFindFromPoint<T>(this UIElement reference, Point point)
            where T : DependencyObject
        {
            DependencyObject element = reference.InputHitTest(point) as DependencyObject;
            while (element != null && !(element is T))
            {
                // Content elements such as a Run have no visual parent.
                element = (element is Visual) ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            }
            return (T)element;
        }

        /// <summary>
        /// Every visual descendant of type T, in tree order.
        /// </summary>
        public static Collection<T> GetVisualChildren<T>(this DependencyObject parent)
            where T : DependencyObject
        {
            Collection<T> children = new Collection<T>();
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is T)
                    children.Add((T)child);
                foreach (T descendant in child.GetVisualChildren<T>())
                    children.Add(descendant);
            }
            return children;
        }
    }
}
