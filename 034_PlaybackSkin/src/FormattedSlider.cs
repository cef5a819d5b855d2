/*
 * Makes a slider's drag tooltip show a clock time between StartTime and EndTime instead of the raw
 * value. Each drag start and move rebuilds the text after the base handler runs, writing into the
 * tooltip that Slider keeps privately, which is found by reflection.
 */
using System;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Reflection;

namespace PlaybackSkin
{
    public class FormattedSlider : Slider
    {
        ToolTip _autoToolTip;
        string _autoToolTipFormat;

        public FormattedSlider()
        {
            // Equal times give zero duration, so the tooltip stays empty until both are set.
            StartTime = EndTime = DateTime.Now.ToLocalTime();
        }

        public string AutoToolTipFormat
        {
            get { return _autoToolTipFormat; }
            set { _autoToolTipFormat = value; }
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

        void FormatAutoToolTipContent()
        {
            // AutoToolTipFormat only switches this on; its text is never used as the format.
            if (!string.IsNullOrEmpty(AutoToolTipFormat) && AutoToolTip != null)
            {
                double duration = EndTime.Ticks - StartTime.Ticks;
                if( duration > 0 )
                {
                    // Value is read as a percentage of the span, whatever Maximum is: 10:00 to
                    // 12:00 with Value 25 gives 30 minutes, shown as 10:30:00.
                    duration = duration / 100 * this.Value;
                    DateTime runtime = StartTime.AddTicks((long)duration);
                    AutoToolTip.Content = runtime.ToString( "HH:mm:ss" );
                }
                else
                {
                    AutoToolTip.Content = "";
                }
            }
        }

        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }

        ToolTip AutoToolTip
        {
            get
            {
                if (_autoToolTip != null) return _autoToolTip;

                // The field is cached only once it is non-null, so the lookup repeats until Slider
                // has created its tooltip.
                FieldInfo f = typeof(Slider).GetField("_autoToolTip",
                                          BindingFlags.NonPublic | BindingFlags.Instance);
                return _autoToolTip = f.GetValue(this) as ToolTip;
            }
        }
    }
}
