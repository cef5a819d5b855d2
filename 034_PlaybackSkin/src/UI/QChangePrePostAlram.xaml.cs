/*
 * Code-behind for a control that edits the alarm window of the ChangePrePostAlramUI found in its
 * DataContext. Two sliders give the seconds before and after Time; each handler rebuilds PreTime
 * and PostTime from both sliders, then trims the other slider when the window exceeds 60 seconds.
 * The two buttons move Time by one second and rebuild the window from the current slider values.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace PlaybackSkin.UI
{
    /// <summary>
    /// QChangePrePostAlram.xaml 的交互逻辑
    /// </summary>
    public partial class QChangePrePostAlram : UserControl
    {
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
                TimeSpan s = m_ChangePrePostAlramUI.PostTime - m_ChangePrePostAlramUI.PreTime;
                if (s.TotalMinutes > 1)
                {
                    // E.g. pre 40 and post 30 make a 70-second span, so post drops by 10 to 20;
                    // setting slider_post fires its own handler, which rebuilds the window again.
                    slider_post.Value = slider_post.Value - (s.TotalSeconds - 60);
                }
            }
        }

        private void slider_post_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (m_ChangePrePostAlramUI != null)
            {
                m_ChangePrePostAlramUI.PreTime = m_ChangePrePostAlramUI.Time.AddSeconds(-slider_pre.Value);
                m_ChangePrePostAlramUI.PostTime = m_ChangePrePostAlramUI.Time.AddSeconds(slider_post.Value);
                TimeSpan s = m_ChangePrePostAlramUI.PostTime - m_ChangePrePostAlramUI.PreTime;
                if (s.TotalMinutes > 1)
                {
                    slider_pre.Value = slider_pre.Value - (s.TotalSeconds - 60);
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
        /// Time moves first so that the window is rebuilt around the new time with the current
        /// slider offsets.
        /// </summary>
        private void ChangeTime(int sec)
        {
            m_ChangePrePostAlramUI.Time = m_ChangePrePostAlramUI.Time.AddSeconds(sec);
            m_ChangePrePostAlramUI.PreTime = m_ChangePrePostAlramUI.Time.AddSeconds(-slider_pre.Value);
            m_ChangePrePostAlramUI.PostTime = m_ChangePrePostAlramUI.Time.AddSeconds(slider_post.Value);
        }

        /// <summary>
        /// Only a ChangePrePostAlramUI is kept; any other DataContext leaves the previous model in
        /// place.
        /// </summary>
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is ChangePrePostAlramUI)
            {
                m_ChangePrePostAlramUI = e.NewValue as ChangePrePostAlramUI;
            }
        }
    }
}
