using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace AdornedControl
{
    /// <summary>
    /// A content control that shows a second element, AdornerContent, over its content (in the adorner layer) while
    /// IsAdornerVisible is set: the window's busy cover, the live list's drop hint, the scan's progress.
    /// </summary>
    public class AdornedControl : ContentControl
    {
        /// <summary>
        /// A change to either property rebuilds the adorner, so new content replaces the old at
        /// once.
        /// </summary>
        public static readonly DependencyProperty AdornerContentProperty = DependencyProperty.Register("AdornerContent",
            typeof(FrameworkElement), typeof(AdornedControl), new PropertyMetadata(null, (d, e) => ((AdornedControl)d).UpdateAdorner()));
        public static readonly DependencyProperty IsAdornerVisibleProperty = DependencyProperty.Register("IsAdornerVisible",
            typeof(bool), typeof(AdornedControl), new PropertyMetadata(false, (d, e) => ((AdornedControl)d).UpdateAdorner()));

        private ElementAdorner m_Adorner;

        public FrameworkElement AdornerContent
        {
            get { return (FrameworkElement)GetValue(AdornerContentProperty); }
            set { SetValue(AdornerContentProperty, value); }
        }

        public bool IsAdornerVisible
        {
            get { return (bool)GetValue(IsAdornerVisibleProperty); }
            set { SetValue(IsAdornerVisibleProperty, value); }
        }

        public AdornedControl()
        {
            // The adorner layer exists only once the control is in the visual tree, so a value set
            // earlier takes effect on Loaded.
            Loaded += (s, e) => UpdateAdorner();
            // Removing the adorner on Unloaded stops the layer from holding on to the content and
            // the control.
            Unloaded += (s, e) => RemoveAdorner();
        }

        public void ShowAdorner()
        {
            IsAdornerVisible = true;
        }

        public void HideAdorner()
        {
            IsAdornerVisible = false;
        }

        private void UpdateAdorner()
        {
            // Always removes first. An element can have only one visual parent, so the old adorner
            // must let go of the content before a new one takes it.
            RemoveAdorner();
            if (!IsAdornerVisible || AdornerContent == null || !IsLoaded) return;
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(this);
            // With no adorner layer above, nothing is shown until the next property change or
            // Loaded.
            if (layer == null) return;
            m_Adorner = new ElementAdorner(this, AdornerContent);
            layer.Add(m_Adorner);
        }

        private void RemoveAdorner()
        {
            if (m_Adorner == null) return;
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(this);
            if (layer != null) layer.Remove(m_Adorner);
            // Releases the child even when the layer is gone, so the same content can be adorned
            // again later.
            m_Adorner.Release();
            m_Adorner = null;
        }

        /// <summary>
        /// Holds the adorner element over the whole adorned control.
        /// </summary>
        private class ElementAdorner : Adorner
        {
            private readonly FrameworkElement m_Child;

            public ElementAdorner(UIElement adorned, FrameworkElement child) : base(adorned)
            {
                m_Child = child;
                AddVisualChild(child);
            }

            public void Release()
            {
                RemoveVisualChild(m_Child);
            }

            protected override int VisualChildrenCount
            {
                get { return 1; }
            }

            /// <summary>
            /// The index is ignored because there is exactly one child.
            /// </summary>
            protected override Visual GetVisualChild(int index)
            {
                return m_Child;
            }

            protected override Size MeasureOverride(Size constraint)
            {
                // Sized to the adorned control rather than the constraint, so the cover matches
                // its content exactly.
                m_Child.Measure(AdornedElement.RenderSize);
                return AdornedElement.RenderSize;
            }

            protected override Size ArrangeOverride(Size finalSize)
            {
                m_Child.Arrange(new Rect(finalSize));
                return finalSize;
            }
        }
    }
}
