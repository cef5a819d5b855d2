using System.ComponentModel;

namespace CMSDataModel
{
    /// <summary>
    /// One channel of the PC-based recorder and the device on it (ID -1 when the channel is empty), with the
    /// device's source address.
    /// </summary>
    public class PCBDevice : INotifyPropertyChanged
    {
        public int ChannelNum { get; set; }
        public int ID { get; set; }
        public string Name { get; set; }
        public string ModelName { get; set; }
        public string IP { get; set; }
        public string Port { get; set; }
        public string SourceCh { get; set; }

        public PCBDevice(int channelNum, int id, string name, string modelName, string ip, string port, string sourceCh)
        {
            ChannelNum = channelNum;
            Set(id, name, modelName, ip, port, sourceCh);
        }

        /// <summary>
        /// Puts another device on this channel; every bound value of the row is refreshed.
        /// </summary>
        public void Set(int id, string name, string modelName, string ip, string port, string sourceCh)
        {
            ID = id;
            Name = name;
            ModelName = modelName;
            IP = ip;
            Port = port;
            SourceCh = sourceCh;
            Update(string.Empty);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void Update(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
