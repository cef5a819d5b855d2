/*
 * Holds one entry's name, server IP, server port and save directory, and raises PropertyChanged
 * from each of those setters so bound views refresh. Rowid and Raw_Str are plain auto-properties
 * that never notify. IsTakenOver is a per-instance flag that starts false in both constructors.
 */
using System;
using System.ComponentModel;

namespace RecordSetting.Define
{
    public class CQFosData : INotifyPropertyChanged
    {
        private string m_Name;
        private string m_Server_IP;
        private int m_Server_Port;
        private string m_SaveDir;

        private bool m_isTakenOver;

        public CQFosData()
        {
            IsTakenOver = false;
        }

        /// <summary>
        /// Copies the backing fields directly, so no PropertyChanged fires for them while copying.
        /// IsTakenOver is reset to false rather than copied, so a copy always starts out not taken
        /// over.
        /// </summary>
        public CQFosData(CQFosData data)
        {
            Rowid = data.Rowid;
            m_Name = data.m_Name;
            m_SaveDir = data.m_SaveDir;
            m_Server_IP = data.m_Server_IP;
            m_Server_Port = data.m_Server_Port;
            Raw_Str = data.Raw_Str;
            IsTakenOver = false;
        }

        public int Rowid
        {
            get;
            set;
        }

        public string Name
        {
            get { return m_Name;}
            set 
            { 
                m_Name = value;
                Update("Name");
            }
        }

        public string Server_IP
        {
            get { return m_Server_IP; }
            set 
            { 
                m_Server_IP = value;
                Update("Server_IP");
            }
        }

        public int Server_Port
        {
            get { return m_Server_Port; }
            set 
            { 
                m_Server_Port = value;
                Update("Server_Port");
            }
        }

        /// <summary>
        /// Raw_Str, like Rowid, raises no PropertyChanged, so a bound view won't update when either
        /// changes after binding.
        /// </summary>
        public string Raw_Str
        {
            get;
            set;
        }
       
        public string SaveDir
        {
            get { return m_SaveDir; }
            set
            {
                m_SaveDir = value;
                Update("SaveDir");
            }
        }

        public bool IsTakenOver
        {
            get { return m_isTakenOver; }
            set
            {
                m_isTakenOver = value;
                Update("IsTakenOver");
            }
        }

        /// <summary>
        /// The attribute keeps the event's backing field out of binary serialization, so
        /// subscribers are not serialized with the data.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing when there are no subscribers. The name passed must match the property name
        /// exactly, or bindings on that property won't refresh.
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
