/*
 * Defines types shaped for XmlSerializer. They cover a push message bundling record-status, disk,
 * event and overwrite changes, plus device and stream lists and small response, event-search and
 * record-status containers. The attributes decide, for each property, whether it becomes an XML
 * attribute, a wrapped list, a flat run of repeated elements or a child element. Constructors
 * create empty lists so list properties are not null after construction. CQRecordDevice can also
 * be filled from an IPDevice.
 */
using QRecordUIDB.Define;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace QRecordService.Define
{
    /// <summary>
    /// The serializer ignores Time itself; it travels as the Time attribute through TimeString.
    /// </summary>
    [XmlRoot("PushMessage")]
    public class CQHttpPushMessage
    {
        [XmlIgnore]
        public System.DateTime Time
        {
            get; set;
        }

        /// <summary>
        /// In the pattern, / and : are the current culture's date and time separators. The setter
        /// reads the value back with DateTime.Parse under the current culture, so a round trip
        /// depends on that culture accepting the written form.
        /// </summary>
        [XmlAttribute("Time")]
        public string TimeString
        {
            get { return Time.ToString("yyyy/MM/dd HH:mm:ss.fff"); }
            set { Time = System.DateTime.Parse(value); }
        }

        /// <summary>
        /// Wrapped list: one RecordStatuss element holding a Camera element per entry.
        /// </summary>
        [XmlArray("RecordStatuss")]
        [XmlArrayItem("Camera")]
        public List<CQCameraRecordStatus_Push> RecordStatusChanges
        {
            get;
            set;
        }

        /// <summary>
        /// Same shape as CQHDDStatusChange_Push on its own: an HDDInfos element with HDDInfo
        /// children.
        /// </summary>
        [XmlArray("HDDInfos")]
        [XmlArrayItem("HDDInfo")]
        public List<CQHDDStatusChange_PushData> HDDs
        {
            get;
            set;
        }

        [XmlArray("Events")]
        [XmlArrayItem("Event")]
        public List<CQEventTrigger_PushData> Events
        {
            get;
            set;
        }

        [XmlArray("Overwrites")]
        [XmlArrayItem("Overwrite")]
        public List<CQOverwriteData_PushData> Overwrites
        {
            get;
            set;
        }

        /// <summary>
        /// Time is stamped at creation and all four lists start empty, so an empty message still
        /// writes each wrapper element.
        /// </summary>
        public CQHttpPushMessage()
        {
            Time = System.DateTime.Now;
            RecordStatusChanges = new List<CQCameraRecordStatus_Push>();
            HDDs = new List<CQHDDStatusChange_PushData>();
            Events = new List<CQEventTrigger_PushData>();
            Overwrites = new List<CQOverwriteData_PushData>();
        }
    }

    public class CQRecordDevices
    {
        public CQRecordDevices()
        {
            Devices = new List<CQRecordDevice>();
        }

        public List<CQRecordDevice> Devices
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Device entry whose scalar fields are XML attributes. Streams has no XML attribute, so it is
    /// written as a Streams element with one CQRecordSubDevice element per entry.
    /// </summary>
    public class CQRecordDevice
    {
        /// <summary>
        /// 主键
        /// </summary>
        [XmlAttribute("ID")]
        public int ID { get; set; }
        /// <summary>
        /// 设备名称
        /// </summary>
        [XmlAttribute("Name")]
        public string Name { get; set; }
        [XmlAttribute("Company")]
        public string Company { get; set; }
        [XmlAttribute("IP")]
        public string IP { get; set; }
        /// <summary>
        /// 端口
        /// </summary>
        [XmlAttribute("Port")]
        public int Port { get; set; }
        [XmlAttribute("Account")]
        public string Account { get; set; }
        [XmlAttribute("Password")]
        public string Password { get; set; }

        public List<CQRecordSubDevice> Streams
        {
            get;
            set;
        }

        public CQRecordDevice()
        {
            Streams = new List<CQRecordSubDevice>();
        }

        /// <summary>
        /// Copies the connection fields from an IPDevice, taking ID from its Key; Streams starts
        /// empty through this().
        /// </summary>
        public CQRecordDevice(QRecordUIDB.Define.IPDevice data):this()
        {
            this.Account = data.Account;
            this.Password = data.Password;
            Name = data.Name;
            ID = data.Key;
            this.Company = data.Company;
            this.IP = data.IP;
            this.Port = data.Port;
        }
    }

    /// <summary>
    /// Pairs a stream ID with a record recipe ID, both written as attributes.
    /// </summary>
    public class CQRecordSubDevice
    {
        [XmlAttribute("RecordRecipeID")]
        public int RecordRecipeID
        {
            get;
            set;
        }

        [XmlAttribute("ID")]
        public int ID
        {
            get;
            set;
        }

        public CQRecordSubDevice()
        {
        }
    }

    public class CameraStreamRelate
    {
        public int Key
        {
            get;
            set;
        }

        public int SubKey
        {
            get;
            set;
        }

        public CameraStreamRelate()
        {
        }
    }

    /// <summary>
    /// Has no XML attributes, so ID, SubKey and Status become child elements. The
    /// RecordStatusChange root name applies only when this type is the document root.
    /// </summary>
    [XmlRoot("RecordStatusChange")]
    public class CQRecordStatusChange_Push
    {
        public int ID
        {
            get;
            set;
        }

        public int SubKey
        {
            get;
            set;
        }

        public QRecordUIDB.Define.RecordStatuss Status
        {
            get;
            set;
        }

        public CQRecordStatusChange_Push()
        {
        }
    }

    /// <summary>
    /// One camera in a push message: an ID attribute and a Streams wrapper with a Stream element
    /// per entry.
    /// </summary>
    public class CQCameraRecordStatus_Push
    {
        [XmlAttribute("ID")]
        public int ID
        {
            get;
            set;
        }

        [XmlArray("Streams")]
        [XmlArrayItem("Stream")]
        public List<CQStreamRecordStatus_Push> Streams
        {
            get;
            set;
        }

        public CQCameraRecordStatus_Push()
        {
            Streams = new List<CQStreamRecordStatus_Push>();
        }
    }

    public class CQStreamRecordStatus_Push
    {
        [XmlAttribute("ID")]
        public int ID
        {
            get;
            set;
        }

        /// <summary>
        /// Enums serialize as their member names.
        /// </summary>
        [XmlAttribute("Status")]
        public RecordStatuss Status
        {
            get;
            set;
        }

        public CQStreamRecordStatus_Push()
        {
        }
    }

    [XmlRoot("HDDInfos")]
    public class CQHDDStatusChange_Push
    {
        public CQHDDStatusChange_Push()
        {
            HDDs = new List<CQHDDStatusChange_PushData>();
        }

        /// <summary>
        /// XmlElement flattens the list, so HDDInfo elements sit directly under the HDDInfos root
        /// with no extra wrapper.
        /// </summary>
        [XmlElement("HDDInfo")]
        public List<CQHDDStatusChange_PushData> HDDs
        {
            get;
            set;
        }
    }

    public class CQEventTrigger_PushData
    {
        [XmlAttribute("ID")]
        public int ID
        {
            get;
            set;
        }

        /// <summary>
        /// The property is named EvenKey, but the XML attribute is EventID.
        /// </summary>
        [XmlAttribute("EventID")]
        public int EvenKey
        {
            get;
            set;
        }

        /// <summary>
        /// As an attribute, this DateTime is written in the serializer's standard xs:dateTime form,
        /// unlike the custom pattern used by CQHttpPushMessage.
        /// </summary>
        [XmlAttribute("Time")]
        public System.DateTime Time
        {
            get;
            set;
        }

        [XmlAttribute("Name")]
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// With no attribute, the bytes become an Image child element holding base64 text.
        /// </summary>
        public byte[] Image
        {
            get;
            set;
        }

        public CQEventTrigger_PushData()
        {
        }
    }

    public class CQOverwriteData_PushData
    {
        [XmlAttribute("ID")]
        public int ID
        {
            get;
            set;
        }

        [XmlAttribute("SubKey")]
        public int SubKey
        {
            get;
            set;
        }


        [XmlAttribute("Begin")]
        public System.DateTime Begin
        {
            get;
            set;
        }

        [XmlAttribute("End")]
        public System.DateTime End
        {
            get;
            set;
        }

        [XmlAttribute("File")]
        public string File
        {
            get;
            set;
        }

        public CQOverwriteData_PushData()
        {
        }
    }

    public class CQHDDStatusChange_PushData
    {
        /// <summary>
        /// Written into the State attribute by member name.
        /// </summary>
        public enum HDDStates
        {
            Normal,
            Full,
            Overwrite
        }

        [XmlAttribute("Name")]
        public string Name
        {
            get;
            set;
        }

        [XmlAttribute("Total")]
        public long Total
        {
            get;
            set;
        }

        [XmlAttribute("Free")]
        public long Free
        {
            get;
            set;
        }

        [XmlAttribute("State")]
        public HDDStates HDDState
        {
            get;
            set;
        }

        public CQHDDStatusChange_PushData()
        {
        }
    }


    /// <summary>
    /// Time and Message are child elements; both constructors stamp the current time.
    /// </summary>
    [XmlRoot("Message")]
    public class CQResponseMessage
    {
        public CQResponseMessage()
        {
            this.Time = System.DateTime.Now;
        }

        public CQResponseMessage(string data)
        {
            Time = System.DateTime.Now;
            this.Message = data;
        }

        public System.DateTime Time
        {
            get;
            set;
        }

        public string Message
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Wrapped list: a Datas element with one Data element per group.
    /// </summary>
    [XmlRoot("SearchEventResult")]
    public class CQSearchEventResult
    {
        public CQSearchEventResult()
        {
            Datas = new List<CQSearchEventGroup>();
        }
        [XmlArray("Datas")]
        [XmlArrayItem("Data")]
        public List<CQSearchEventGroup> Datas
        {
            get;
            set;
        }
    }

    public class EventData
    {
        [XmlAttribute("Name")]
        public string Name
        {
            get;
            set;
        }
        [XmlAttribute("Time")]
        public System.DateTime Time
        {
            get;
            set;
        }

        [XmlAttribute("SnapshotID")]
        public int SnapshotID
        {
            get;
            set;
        }

        public EventData()
        {

        }
    }

    /// <summary>
    /// Has no XmlRoot, so serialized alone its root element takes the type name, and RecordStatus
    /// is written as a wrapped list.
    /// </summary>
    public class CameraRecordStatuss
    {
        public CameraRecordStatuss()
        {
            RecordStatus = new List<CameraRecordStatus>();
        }

        public List<CameraRecordStatus> RecordStatus
        {
            get;
            set;
        }
    }

    public class CameraRecordStatus
    {
        public CameraRecordStatus()
        {
            StreamStatus = new List<CameraStreamRecordStatus>();
        }
        [XmlAttribute("ID")]
        public int ID
        {
            get; set;
        }

        /// <summary>
        /// Flattened: one Info element per stream sits directly inside the camera element.
        /// </summary>
        [XmlElement("Info")]
        public List<CameraStreamRecordStatus> StreamStatus
        {
            get;
            set;
        }
    }

    public class CameraStreamRecordStatus
    {
        [XmlAttribute("ID")]
        public int ID
        {
            get;
            set;
        }

        /// <summary>
        /// Uses the same enum as CQStreamRecordStatus_Push.Status, so both write the same member
        /// names.
        /// </summary>
        [XmlAttribute("Status")]
        public QRecordUIDB.Define.RecordStatuss Status
        {
            get;
            set;
        }

        public CameraStreamRecordStatus()
        {
        }
    }
}
