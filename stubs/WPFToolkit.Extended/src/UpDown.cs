// Part of the Extended WPF Toolkit stand-in (see ChildWindow.cs): the spinners IntegerUpDown and DateTimeUpDown.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Xceed.Wpf.Toolkit
{
    public enum DateTimeFormat { Custom }

    /// <summary>
    /// A text box for the value with up and down buttons: the text shows the value; typed text is taken on Enter or
    /// when the box loses focus, and text that does not parse is put back; the buttons and the arrow keys step it.
    /// </summary>
    [TemplatePart(Name = "PART_TextBox", Type = typeof(TextBox))]
    [TemplatePart(Name = "PART_IncreaseButton", Type = typeof(ButtonBase))]
    [TemplatePart(Name = "PART_DecreaseButton", Type = typeof(ButtonBase))]
    public abstract class UpDownBase : Control
    {
        protected TextBox TextBox { get; private set; }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            TextBox = GetTemplateChild("PART_TextBox") as TextBox;
            if (TextBox != null)
            {
                TextBox.LostFocus += delegate { Commit(); };
                TextBox.PreviewKeyDown += TextBox_PreviewKeyDown;
            }
            ButtonBase up = GetTemplateChild("PART_IncreaseButton") as ButtonBase;
            if (up != null)
                up.Click += delegate { Commit(); Step(1); };
            ButtonBase down = GetTemplateChild("PART_DecreaseButton") as ButtonBase;
            if (down != null)
                down.Click += delegate { Commit(); Step(-1); };
            ShowValue();
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                Commit();
            else if (e.Key == Key.Up || e.Key == Key.Down)
                Step(e.Key == Key.Up ? 1 : -1);
            else
                return;
            e.Handled = true;
        }

        private void Commit()
        {
            if (TextBox != null && !TryTakeText(TextBox.Text))
                ShowValue();
        }

        protected static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((UpDownBase)d).ShowValue();
        }

        protected void ShowValue()
        {
            if (TextBox != null)
            {
                int caret = TextBox.CaretIndex;
                TextBox.Text = FormatValue();
                TextBox.CaretIndex = Math.Min(caret, TextBox.Text.Length);
            }
        }

        protected abstract string FormatValue();

        /// <summary>Sets the value from the text (empty text clears it); false when the text does not parse.</summary>
        protected abstract bool TryTakeText(string text);

        protected abstract void Step(int sign);
    }

    public class IntegerUpDown : UpDownBase
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(int?), typeof(IntegerUpDown),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue));
        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(int?), typeof(IntegerUpDown),
                new PropertyMetadata(null, (d, e) => d.CoerceValue(ValueProperty)));

        static IntegerUpDown()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IntegerUpDown), new FrameworkPropertyMetadata(typeof(IntegerUpDown)));
        }

        public int? Value
        {
            get { return (int?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public int? Minimum
        {
            get { return (int?)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        private static object CoerceValue(DependencyObject d, object value)
        {
            int? minimum = ((IntegerUpDown)d).Minimum;
            int? v = (int?)value;
            return (v.HasValue && minimum.HasValue && v < minimum) ? minimum : v;
        }

        protected override string FormatValue()
        {
            return Value.HasValue ? Value.Value.ToString(CultureInfo.CurrentCulture) : "";
        }

        protected override bool TryTakeText(string text)
        {
            int v;
            if (text.Trim().Length == 0)
                Value = null;
            else if (int.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out v))
                Value = v;
            else
                return false;
            ShowValue();
            return true;
        }

        protected override void Step(int sign)
        {
            Value = (Value ?? Minimum ?? 0) + sign;
        }
    }

    /// <summary>
    /// The value is shown with FormatString; a step changes the part of the date under the caret (year, month, day,
    /// hour, minute or second; a minute elsewhere).
    /// </summary>
    public class DateTimeUpDown : UpDownBase
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(DateTime?), typeof(DateTimeUpDown),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));
        public static readonly DependencyProperty FormatProperty =
            DependencyProperty.Register("Format", typeof(DateTimeFormat), typeof(DateTimeUpDown), new PropertyMetadata(DateTimeFormat.Custom));
        /// <summary>
        /// FormatString defaults here to yyyy/MM/dd HH:mm:ss and is used whatever Format holds. In
        /// the toolkit, Format defaults to FullDateTime, and FormatString counts only when Format
        /// is Custom.
        /// </summary>
        public static readonly DependencyProperty FormatStringProperty =
            DependencyProperty.Register("FormatString", typeof(string), typeof(DateTimeUpDown), new PropertyMetadata("yyyy/MM/dd HH:mm:ss", OnValueChanged));

        static DateTimeUpDown()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DateTimeUpDown), new FrameworkPropertyMetadata(typeof(DateTimeUpDown)));
        }

        public DateTime? Value
        {
            get { return (DateTime?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public DateTimeFormat Format
        {
            get { return (DateTimeFormat)GetValue(FormatProperty); }
            set { SetValue(FormatProperty, value); }
        }

        public string FormatString
        {
            get { return (string)GetValue(FormatStringProperty); }
            set { SetValue(FormatStringProperty, value); }
        }

        protected override string FormatValue()
        {
            // This stub formats and parses dates with the invariant culture. The toolkit's
            // DateTimeUpDown uses its CultureInfo property, which is the current culture unless it
            // is set.
            return Value.HasValue ? Value.Value.ToString(FormatString, CultureInfo.InvariantCulture) : "";
        }

        protected override bool TryTakeText(string text)
        {
            DateTime v;
            if (text.Trim().Length == 0)
                Value = null;
            else if (DateTime.TryParseExact(text, FormatString, CultureInfo.InvariantCulture, DateTimeStyles.None, out v))
                Value = v;
            else
                return false;
            ShowValue();
            return true;
        }

        protected override void Step(int sign)
        {
            DateTime v = Value ?? DateTime.Now;
            int caret = TextBox != null ? TextBox.CaretIndex : 0;
            // The value's text lines up with FormatString where its fields have fixed widths, as in yyyy/MM/dd HH:mm:ss;
            // the field is the format letter at the caret, or just before it.
            string format = FormatString;
            char field = caret < format.Length ? format[caret] : ' ';
            if (!char.IsLetter(field) && caret > 0 && caret - 1 < format.Length)
                field = format[caret - 1];
            switch (field)
            {
                case 'y': Value = v.AddYears(sign); break;
                case 'M': Value = v.AddMonths(sign); break;
                case 'd': Value = v.AddDays(sign); break;
                case 'H':
                case 'h': Value = v.AddHours(sign); break;
                case 's': Value = v.AddSeconds(sign); break;
                default: Value = v.AddMinutes(sign); break;
            }
        }
    }
}
