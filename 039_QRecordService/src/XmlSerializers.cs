using System.Xml.Serialization;
using QRecordService.Define;

// The serializers that sgen would generate for this assembly (QRecordService.XmlSerializers), used here and by
// the recorder's clients (037, 040, 044, 047).
namespace Microsoft.Xml.Serialization.GeneratedAssembly
{
    /// <summary>
    /// Each class is the XmlSerializer of one type. Code that names these classes or their
    /// namespace depends on both staying as they are.
    /// </summary>
    public class CQResponseMessageSerializer : XmlSerializer { public CQResponseMessageSerializer() : base(typeof(CQResponseMessage)) { } }
    public class CameraRecordStatussSerializer : XmlSerializer { public CameraRecordStatussSerializer() : base(typeof(CameraRecordStatuss)) { } }
    public class CQSearchEventResultSerializer : XmlSerializer { public CQSearchEventResultSerializer() : base(typeof(CQSearchEventResult)) { } }
    public class CQSearchRecordResultSerializer : XmlSerializer { public CQSearchRecordResultSerializer() : base(typeof(CQSearchRecordResult)) { } }
    public class CQSearchOldDateResultSerializer : XmlSerializer { public CQSearchOldDateResultSerializer() : base(typeof(CQSearchOldDateResult)) { } }
    public class CQRecordDevicesSerializer : XmlSerializer { public CQRecordDevicesSerializer() : base(typeof(CQRecordDevices)) { } }
    public class CQHDDStatusChange_PushSerializer : XmlSerializer { public CQHDDStatusChange_PushSerializer() : base(typeof(CQHDDStatusChange_Push)) { } }
    public class CQHttpPushMessageSerializer : XmlSerializer { public CQHttpPushMessageSerializer() : base(typeof(CQHttpPushMessage)) { } }
    /// <summary>
    /// This type lives in QRecordUIDB.FOS, hence its full name.
    /// </summary>
    public class CQFOS_ServerDataSerializer : XmlSerializer { public CQFOS_ServerDataSerializer() : base(typeof(QRecordUIDB.FOS.CQFOS_ServerData)) { } }
}
