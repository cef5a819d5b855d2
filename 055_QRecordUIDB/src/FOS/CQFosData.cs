using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace QRecordUIDB.FOS
{
    /// <summary>
    /// A camera that a recorder hands to its failover server: its device and the ids of its recorded streams
    /// (sent as XML, also as the list that GetFOS.cgi answers).
    /// </summary>
    public class CQFosData_Camera
    {
        public int DeviceID { get; set; }
        public List<int> Streams { get; set; }

        public CQFosData_Camera()
        {
            this.Streams = new List<int>();
        }
    }

    /// <summary>
    /// What a recorder sends its failover server each second. Start carries its cameras (after connecting
    /// or when they changed); None is only a sign of life.
    /// </summary>
    public class CQFOS_HealthyData
    {
        public enum Commands { None = 0, Start }

        public string Host { get; set; }
        public Commands Command { get; set; }
        public List<CQFosData_Camera> FOS_Cameras { get; set; }

        public CQFOS_HealthyData()
        {
            this.FOS_Cameras = new List<CQFosData_Camera>();
        }

        /// <summary>
        /// Writes this as XML into stream, replacing what it held.
        /// </summary>
        public void GetData(Stream stream)
        {
            stream.SetLength(0);
            new XmlSerializer(typeof(CQFOS_HealthyData)).Serialize(stream, this);
        }
    }

    /// <summary>
    /// The failover server's answer to each CQFOS_HealthyData: its clock.
    /// </summary>
    public class CQFOS_ServerData
    {
        public DateTime ServerTime { get; set; }
    }
}
