using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace VMS
{
    /// <summary>
    /// The window's busy cover: a dimmed panel with a running bar, a message and a second line, shown while IsLoading
    /// (a search, a device probe, a recorder call).
    /// </summary>
    public class LoadingPanel : UserControl
    {
        private readonly TextBlock m_Message = new TextBlock { Text = "Loading...", Foreground = Brushes.White, HorizontalAlignment = HorizontalAlignment.Center };
        private readonly TextBlock m_SubMessage = new TextBlock { Foreground = Brushes.White, HorizontalAlignment = HorizontalAlignment.Center };

        public LoadingPanel()
        {
            StackPanel panel = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            panel.Children.Add(new ProgressBar { IsIndeterminate = true, Width = 200, Height = 12 });
            panel.Children.Add(m_Message);
            panel.Children.Add(m_SubMessage);
            Content = new Grid { Background = new SolidColorBrush(Color.FromArgb(0x80, 0, 0, 0)), Children = { panel } };
            Visibility = Visibility.Collapsed;
        }

        public bool IsLoading
        {
            get { return Visibility == Visibility.Visible; }
            set { Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public string Message
        {
            get { return m_Message.Text; }
            set { m_Message.Text = value; }
        }

        public string SubMessage
        {
            get { return m_SubMessage.Text; }
            set { m_SubMessage.Text = value; }
        }
    }
}
