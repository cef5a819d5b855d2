// Stand-in for the timeline control library WpfTimelineLibrary (namespace TimelineLibrary), which no package registry
// serves; 043's playback screen uses it. It holds what 043 uses, written from its calls: a tray of bands (hours, days,
// months) around one current time, the marks added to it, zoom and drag-to-scroll.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace TimelineLibrary
{
    /// <summary>
    /// Holds its TimelineBands one above the other, the first (hours) the tallest, the next in days, the rest in months.
    /// Every band is centred on CurrentDateTime and shows the same marks; dragging a band moves CurrentDateTime, kept
    /// within MinDateTime and MaxDateTime.
    /// </summary>
    public class TimelineTray : Grid
    {
        public static readonly DependencyProperty CurrentDateTimeProperty =
            DependencyProperty.Register("CurrentDateTime", typeof(DateTime), typeof(TimelineTray),
                new FrameworkPropertyMetadata(DateTime.Today, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnRangeChanged, CoerceCurrentDateTime));
        public static readonly DependencyProperty MinDateTimeProperty =
            DependencyProperty.Register("MinDateTime", typeof(DateTime), typeof(TimelineTray), new PropertyMetadata(DateTime.MinValue, OnLimitChanged));
        public static readonly DependencyProperty MaxDateTimeProperty =
            DependencyProperty.Register("MaxDateTime", typeof(DateTime), typeof(TimelineTray), new PropertyMetadata(DateTime.MaxValue, OnLimitChanged));

        internal readonly List<TimelineEvent> Events = new List<TimelineEvent>();

        public DateTime CurrentDateTime
        {
            get { return (DateTime)GetValue(CurrentDateTimeProperty); }
            set { SetValue(CurrentDateTimeProperty, value); }
        }

        public DateTime MinDateTime
        {
            get { return (DateTime)GetValue(MinDateTimeProperty); }
            set { SetValue(MinDateTimeProperty, value); }
        }

        public DateTime MaxDateTime
        {
            get { return (DateTime)GetValue(MaxDateTimeProperty); }
            set { SetValue(MaxDateTimeProperty, value); }
        }

        public void AddEvents(List<TimelineEvent> events)
        {
            Events.AddRange(events);
            Refresh();
        }

        public void ClearEvents()
        {
            Events.Clear();
            Refresh();
        }

        /// <summary>Removes the marks that start at that time.</summary>
        public void RemoveEvent(DateTime start)
        {
            Events.RemoveAll(e => e.StartDate == start);
            Refresh();
        }

        /// <summary>Redraws a band after its TimelineWindowSize changed.</summary>
        public void ZoomSingle(TimelineBand band)
        {
            band.InvalidateVisual();
        }

        internal IList<TimelineBand> Bands
        {
            get { return Children.OfType<TimelineBand>().ToList(); }
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            IList<TimelineBand> bands = Bands;
            RowDefinitions.Clear();
            for (int i = 0; i < bands.Count; i++)
            {
                RowDefinitions.Add(new RowDefinition { Height = new GridLength(i == 0 ? 3 : 1, GridUnitType.Star) });
                SetRow(bands[i], i);
            }
        }

        private void Refresh()
        {
            foreach (TimelineBand band in Bands)
                band.InvalidateVisual();
        }

        private static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TimelineTray)d).Refresh();
        }

        private static void OnLimitChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(CurrentDateTimeProperty);
        }

        private static object CoerceCurrentDateTime(DependencyObject d, object value)
        {
            TimelineTray tray = (TimelineTray)d;
            DateTime time = (DateTime)value;
            if (time < tray.MinDateTime)
                return tray.MinDateTime;
            if (time > tray.MaxDateTime)
                return tray.MaxDateTime;
            return time;
        }
    }
}
