// Stand-in for the Extended WPF Toolkit (assembly WPFToolkit.Extended, namespace Xceed.Wpf.Toolkit, also xmlns
// http://schemas.xceed.com/wpf/xaml/toolkit), which no package registry serves here. It holds the controls and members
// that 003, 043, 047, 048 and 053 use: ChildWindow, BusyIndicator, IntegerUpDown and DateTimeUpDown, written from their
// callers; their looks are in Themes/Generic.xaml.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace Xceed.Wpf.Toolkit
{
    public enum WindowState { Closed, Open }

    public enum WindowStartupLocation { Manual, Center }

    /// <summary>
    /// A window drawn inside its parent panel: hidden while Closed, shown over the parent's other content while Open,
    /// with a caption bar and a close button; a modal one greys out and blocks the parent behind it.
    /// </summary>
    [TemplatePart(Name = "PART_CloseButton", Type = typeof(Button))]
    public class ChildWindow : ContentControl
    {
        public static readonly DependencyProperty CaptionProperty =
            DependencyProperty.Register("Caption", typeof(object), typeof(ChildWindow));
        public static readonly DependencyProperty CloseButtonVisibilityProperty =
            DependencyProperty.Register("CloseButtonVisibility", typeof(Visibility), typeof(ChildWindow), new PropertyMetadata(Visibility.Visible));
        public static readonly DependencyProperty IsModalProperty =
            DependencyProperty.Register("IsModal", typeof(bool), typeof(ChildWindow));
        public static readonly DependencyProperty WindowStartupLocationProperty =
            DependencyProperty.Register("WindowStartupLocation", typeof(WindowStartupLocation), typeof(ChildWindow));
        public static readonly DependencyProperty WindowStateProperty =
            DependencyProperty.Register("WindowState", typeof(WindowState), typeof(ChildWindow),
                new FrameworkPropertyMetadata(WindowState.Closed, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnWindowStateChanged));

        public event EventHandler Closed;

        static ChildWindow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ChildWindow), new FrameworkPropertyMetadata(typeof(ChildWindow)));
            VisibilityProperty.OverrideMetadata(typeof(ChildWindow), new PropertyMetadata(Visibility.Collapsed));
        }

        public object Caption
        {
            get { return GetValue(CaptionProperty); }
            set { SetValue(CaptionProperty, value); }
        }

        public Visibility CloseButtonVisibility
        {
            get { return (Visibility)GetValue(CloseButtonVisibilityProperty); }
            set { SetValue(CloseButtonVisibilityProperty, value); }
        }

        public bool IsModal
        {
            get { return (bool)GetValue(IsModalProperty); }
            set { SetValue(IsModalProperty, value); }
        }

        public WindowStartupLocation WindowStartupLocation
        {
            get { return (WindowStartupLocation)GetValue(WindowStartupLocationProperty); }
            set { SetValue(WindowStartupLocationProperty, value); }
        }

        public WindowState WindowState
        {
            get { return (WindowState)GetValue(WindowStateProperty); }
            set { SetValue(WindowStateProperty, value); }
        }

        public void Show()
        {
            WindowState = WindowState.Open;
        }

        public void Close()
        {
            WindowState = WindowState.Closed;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            Button close = GetTemplateChild("PART_CloseButton") as Button;
            if (close != null)
                close.Click += delegate { Close(); };
        }

        private static void OnWindowStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ChildWindow window = (ChildWindow)d;
            bool open = (WindowState)e.NewValue == WindowState.Open;
            window.Visibility = open ? Visibility.Visible : Visibility.Collapsed;
            if (open)
            {
                // Drawn above the other children of the same panel.
                Panel.SetZIndex(window, int.MaxValue);
                window.Focus();
            }
            else if (window.Closed != null)
            {
                window.Closed(window, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// Shows its content, greyed out and blocked behind a "Please wait..." panel while IsBusy.
    /// </summary>
    public class BusyIndicator : ContentControl
    {
        public static readonly DependencyProperty IsBusyProperty =
            DependencyProperty.Register("IsBusy", typeof(bool), typeof(BusyIndicator));

        static BusyIndicator()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BusyIndicator), new FrameworkPropertyMetadata(typeof(BusyIndicator)));
        }

        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }
    }
}
