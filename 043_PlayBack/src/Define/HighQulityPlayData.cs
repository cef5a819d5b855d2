/*
 * Holds the state and progress of one high-quality playback job for data binding. Each setter
 * stores the value and raises PropertyChanged with the property's name, even when the value is
 * unchanged. SetOCXFile derives the three related file names from one base name.
 */
using System.ComponentModel;

namespace PlayBack.Define
{
    public class HighQulityPlayData : INotifyPropertyChanged
    {
        /// <summary>
        /// None is the initial state, set by the constructor.
        /// </summary>
        public enum States { None, OCX_Download, Transform, LocalPlay }
        private States m_State;
        private int m_OCXPlayProgress;
        private int m_OCXDownloadPrgress;
        private double m_TransformProgress;

        public string OCXFile_avc { get; set; }
        public string OCXFile_grp { get; set; }
        public string OCXFile_idx { get; set; }

        public HighQulityPlayData()
        {
            m_State = States.None;
        }

        /// <summary>
        /// Appends .avc, .grp and .idx to name; for example, "clip" gives clip.avc, clip.grp and
        /// clip.idx.
        /// </summary>
        public void SetOCXFile(string name)
        {
            OCXFile_avc = name + ".avc";
            OCXFile_grp = name + ".grp";
            OCXFile_idx = name + ".idx";
        }

        public States State
        {
            get { return m_State; }
            set { m_State = value; Update("State"); }
        }

        public int OCXPlayProgress
        {
            get { return m_OCXPlayProgress; }
            set { m_OCXPlayProgress = value; Update("OCXPlayProgress"); }
        }

        public int OCXDownloadPrgress
        {
            get { return m_OCXDownloadPrgress; }
            set { m_OCXDownloadPrgress = value; Update("OCXDownloadPrgress"); }
        }
        public double TransformProgress
        {
            get { return m_TransformProgress; }
            set { m_TransformProgress = value; Update("TransformProgress"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Does nothing when no handler is attached.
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
