using System.ComponentModel;

namespace CMSDataModel
{
    /// <summary>
    /// A CMS device as the record settings list it: its name and model, what kind of device it is, the group it is
    /// listed under (ParentID, its device group) and whether it already stands on a recorder channel (IsDropped).
    /// </summary>
    public class Device : INotifyPropertyChanged
    {
        private bool m_IsDropped;

        public int ID { get; set; }
        public string Name { get; set; }
        public string ModelName { get; set; }
        public int ParentID { get; set; }
        public bool IsNVR { get; set; }
        public bool IsDVR { get; set; }
        public bool IsCMS { get; set; }
        public bool IsCMS_NVR { get; set; }

        public bool IsDropped
        {
            get { return m_IsDropped; }
            set { m_IsDropped = value; Update("IsDropped"); }
        }

        public Device(int id, string name, string modelName, int parentId, bool isNVR, bool isDVR, bool isCMS, bool isCMS_NVR)
        {
            ID = id;
            Name = name;
            ModelName = modelName;
            ParentID = parentId;
            IsNVR = isNVR;
            IsDVR = isDVR;
            IsCMS = isCMS;
            IsCMS_NVR = isCMS_NVR;
        }

        public Device(Device device)
            : this(device.ID, device.Name, device.ModelName, device.ParentID, device.IsNVR, device.IsDVR, device.IsCMS, device.IsCMS_NVR)
        {
            IsDropped = device.IsDropped;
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
