/*
 * Holds the state of one client-side playback: file name, speed, direction, seek flag, snapshot
 * path and an ID. Only IsOpen raises PropertyChanged, so bound UI reacts only to opening and
 * closing.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using PlayBack.DB;

namespace PlayBack.Define
{
    // Client playback
    public class ClientPlayback : INotifyPropertyChanged
    {
        public string SnapPath { get; set; }
        
        private bool m_IsOpen;

        public bool IsSeek { get; set; }

        #region "	Event(name & function)"

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the given name, which must match the property name exactly
        /// for WPF bindings to refresh. With no subscribers it does nothing.
        /// </summary>
        private void Update(string name)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion

        public int ClientPlayBackID { get; set; }

        /// <summary>
        /// Starts closed and not seeking, with zero speed and direction and an empty file name.
        /// SnapPath stays null and ClientPlayBackID stays 0.
        /// </summary>
        public ClientPlayback()
        {
            Speed = 0;
            Direction = 0;
            FileName = "";
            m_IsOpen = false;
            IsSeek = false;
        }

        /// <summary>
        /// Speed, Direction and FileName are plain auto properties, so changing them notifies no
        /// binding.
        /// </summary>
        public int Speed { get; set; }

        public int Direction { get; set; }

        public string FileName { get; set; }


        public bool IsOpen
        {
            get
            {
                return m_IsOpen;
            }
            set
            {
                m_IsOpen = value;
                Update("IsOpen");
            }
        }

    }

}
