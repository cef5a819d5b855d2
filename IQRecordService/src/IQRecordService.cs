using System.Collections.Generic;
using QRecordComponent.DB.Define;
using QRecordUIDB.Define;

namespace IQRecordService
{
    /// <summary>
    /// Told when cameras are added to or removed from the recorder, and asked for them by channel or key.
    /// </summary>
    public interface IQDeviceChange
    {
        bool DeviceChange_Add(CameraData data);
        bool DeviceChange_Remove(CameraData data);
        bool DeviceChange_Clear();
        bool DeviceChange_GetCameraDataFromChannel(List<int> channels, out List<CameraData> cameras);
        bool DeviceChange_GetCameraDataFromKey(List<int> keys, out List<CameraData> cameras);
    }

    /// <summary>
    /// Recording commands that the HTTP API hands to the recorder's host.
    /// </summary>
    public interface IQRecordControl
    {
        bool RecordControl_StartAll();
        bool RecordControl_StopAll();
        bool RecordControl_Start(CameraData data);
        bool RecordControl_Stop(CameraData data);
        bool Reload();
        bool EnableSaveEvent(bool data);
    }

    public interface IQServerControl
    {
        bool ServerControl_HttpUpdateAddress(string ip, int port);
    }

    /// <summary>
    /// The listeners of the recording supervisor: a stream changed state, the disks changed, a file was
    /// overwritten, a camera sent events.
    /// </summary>
    public interface IQRecordManager_RecordState
    {
        bool Push(CameraStreamData data);
    }

    public interface IQRecordManager_HDD
    {
        bool Push(List<HDDStatus> data);
    }

    public interface IQRecordManager_Overwrite
    {
        bool Push(CameraStreamData data, CQPlayFileMangerData ow);
    }

    public interface IQRecordManager_Trigger
    {
        bool Push(CameraData stream, List<CQEventManagerData> datas);
    }
}
