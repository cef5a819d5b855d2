/*
 * Holds one event mapping, made of an area key, a device id and the ids of related devices, and
 * declares a PropertyChanged event.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace EventMonitorCommon
{
    public class EventMappingData : INotifyPropertyChanged
    {
        public EventMappingData()
        {
            DeviceList = new List<int>();
        }

        public EventMappingData(int areaid, int deviceid, List<int> devicelist)
        {
            // The numeric area id gets a text prefix, so 3 becomes "AreaID3".
            this.AreaID = "AreaID" + areaid;
            this.DeviceID = deviceid;

            // Copies into a new list so later changes to the caller's list are not seen here; a
            // null devicelist makes AddRange throw.
            this.DeviceList = new List<int>();
            this.DeviceList.AddRange(devicelist);
        }
        //樓層區域參考id
        public string AreaID { get; set; }

        //Device id
        public int DeviceID { get; set; }

        //事件關聯設備列表
        public List<int> DeviceList { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        private void Update(string name)
        {
            // Reading the event into a local first keeps the null check and the call on the same
            // handler, even if subscribers change in between.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
