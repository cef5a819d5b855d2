/*
 * A Slider that, while its thumb is dragged, shows a clock time in the built-in drag tooltip
 * instead of the number. StartTime and EndTime span the track, and each drag start and drag step
 * writes the time at the current Value, as HH:mm:ss, into Slider's own tooltip reached through
 * reflection. AutoToolTipFormat acts only as a switch: while it is null or empty the tooltip keeps
 * whatever the base class put there.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Reflection;

namespace PlaybackSkin
{
    public class FormattedSlider : Slider
    {
        private ToolTip _autoToolTip;
        private string _autoToolTipFormat;
        public FormattedSlider()
        {
            StartTime = EndTime = System.DateTime.Now;
        }

        public string AutoToolTipFormat
        {
            get { return _autoToolTipFormat; }
            set
            {
                _autoToolTipFormat = value;
            }
        }


        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Copies the template track's current value into Value before the base handling of the
            // press runs; a template without PART_Track skips this step.
            Track track = Template.FindName("PART_Track", this) as Track;
            if (track != null)
            {
                this.Value = track.Value;
            }
            base.OnPreviewMouseLeftButtonDown(e);
        }
        protected override void OnThumbDragStarted(DragStartedEventArgs e)
        {
            base.OnThumbDragStarted(e);
            FormatAutoToolTipContent();
        }

        protected override void OnThumbDragDelta(DragDeltaEventArgs e)
        {
            base.OnThumbDragDelta(e);
            FormatAutoToolTipContent();
        }

        private void FormatAutoToolTipContent()
        {
            if (!string.IsNullOrEmpty(AutoToolTipFormat) && AutoToolTip != null)
            {
                double l_DateTicks;
                DateTime l_NewDateTime;

                // Value is read as a percentage of the span: for a one-hour span (36,000,000,000
                // ticks) and Value 50, the offset is 36,000,000,000 / 100 * 50 ticks, which is 30
                // minutes after StartTime. An empty or reversed span clears the tooltip.
                l_DateTicks = (EndTime - StartTime).Ticks;
                if (l_DateTicks > 0)
                {
                    l_DateTicks = (l_DateTicks / 100) * Value;
                    l_NewDateTime = StartTime.AddTicks((long)l_DateTicks);
                    AutoToolTip.Content = l_NewDateTime.ToString("HH:mm:ss");
                }
                else
                {
                    AutoToolTip.Content = "";
                }
            }
        }

        public System.DateTime StartTime { get; set; }
        public System.DateTime EndTime { get; set; }

        private ToolTip AutoToolTip
        {
            get
            {
                // The base class's private field is looked up once and then cached; while the
                // result is still null the lookup repeats on each access.
                if (_autoToolTip == null)
                {
                    // Locate the ToolTip eleement hidden inside the thumb of the Slider control
                    FieldInfo fieldInfo = typeof(Slider).GetField("_autoToolTip", BindingFlags.NonPublic | BindingFlags.Instance);
                    _autoToolTip = fieldInfo.GetValue(this) as ToolTip;
                }

                return _autoToolTip;
            }
        }
    }
}
