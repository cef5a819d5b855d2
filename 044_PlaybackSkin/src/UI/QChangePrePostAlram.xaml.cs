/*
 * Lets the user adjust an alarm time and the window around it: two sliders give the offsets in
 * seconds before and after, and two buttons shift the time by one second. Each change rewrites the
 * bound ChangePrePostAlramUI, which notifies its bindings. The slider handlers do nothing until a
 * ChangePrePostAlramUI becomes the DataContext.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace PlaybackSkin.UI
{
    /// <summary>
    /// QChangePrePostAlram.xaml 的交互逻辑
    /// </summary>
    public partial class QChangePrePostAlram : UserControl
    {
        /// <summary>
        /// Stays null until DataContextChanged supplies a ChangePrePostAlramUI.
        /// </summary>
        ChangePrePostAlramUI m_ChangePrePostAlramUI = null;

        public QChangePrePostAlram()
        {
            InitializeComponent();
        }

        private void slider_pre_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (m_ChangePrePostAlramUI != null)
            {
                m_ChangePrePostAlramUI.PreTime = m_ChangePrePostAlramUI.Time.AddSeconds(-slider_pre.Value);
                m_ChangePrePostAlramUI.PostTime = m_ChangePrePostAlramUI.Time.AddSeconds(slider_post.Value);

                TimeSpan ss = m_ChangePrePostAlramUI.PostTime - m_ChangePrePostAlramUI.PreTime;

                // Caps the window at 60 seconds by trimming the other slider. For example, pre 40
                // and post 30 give 70 seconds, so post becomes 30 - 10 = 20. Setting that value
                // raises the post slider's handler, which recomputes both times.
                if (ss.TotalMinutes > 1)
                {
                    slider_post.Value = slider_post.Value - (ss.TotalSeconds - 60);
                }
            }
        }

        private void slider_post_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (m_ChangePrePostAlramUI != null)
            {
                m_ChangePrePostAlramUI.PreTime = m_ChangePrePostAlramUI.Time.AddSeconds(-slider_pre.Value);
                m_ChangePrePostAlramUI.PostTime = m_ChangePrePostAlramUI.Time.AddSeconds(slider_post.Value);

                TimeSpan ss = m_ChangePrePostAlramUI.PostTime - m_ChangePrePostAlramUI.PreTime;

                if (ss.TotalMinutes > 1)
                {
                    // Mirrors the pre handler: here the pre slider absorbs the excess over 60
                    // seconds.
                    slider_pre.Value = slider_pre.Value - (ss.TotalSeconds - 60);
                }
            }
        }

        private void button_dec_Click(object sender, RoutedEventArgs e)
        {
            ChangeTime(-1);
        }

        private void button_inc_Click(object sender, RoutedEventArgs e)
        {
            ChangeTime(1);
        }

        /// <summary>
        /// Moves Time by sec seconds, then re-derives PreTime and PostTime from the current slider
        /// offsets, so the window moves with the time and keeps its width.
        /// </summary>
        private void ChangeTime(int sec)
        {
            m_ChangePrePostAlramUI.Time = m_ChangePrePostAlramUI.Time.AddSeconds(sec);
            m_ChangePrePostAlramUI.PreTime = m_ChangePrePostAlramUI.Time.AddSeconds(-slider_pre.Value);
            m_ChangePrePostAlramUI.PostTime = m_ChangePrePostAlramUI.Time.AddSeconds(slider_post.Value);
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Any other new value, including null, leaves the previous reference in place.
            if (e.NewValue is ChangePrePostAlramUI)
            {
                m_ChangePrePostAlramUI = e.NewValue as ChangePrePostAlramUI;
            }
        }
    }

    public class ChangePrePostAlramUI : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts with 30 seconds on each side, 60 seconds in all, which matches the cap the
        /// control's slider handlers enforce.
        /// </summary>
        public ChangePrePostAlramUI(DateTime time)
        {
            m_Time = time;
            m_PreTime = m_Time.AddSeconds(-30);
            m_PostTime = m_Time.AddSeconds(30);
        }

        DateTime m_Time;
        DateTime m_PreTime;
        DateTime m_PostTime;

        public DateTime Time
        {
            get { return m_Time; }
            set
            {
                m_Time = value;
                Update("Time");
            }
        }
        public DateTime PreTime
        {
            get { return m_PreTime; }
            set
            {
                m_PreTime = value;
                Update("PreTime");
            }
        }
        public DateTime PostTime
        {
            get { return m_PostTime; }
            set
            {
                m_PostTime = value;
                Update("PostTime");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Each setter calls this even when the value is unchanged, so bindings always refresh.
        /// </summary>
        private void Update(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

    }
}
