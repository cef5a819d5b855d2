namespace EventMonitorCommon
{
    /// <summary>
    /// A device that events can be mapped to.
    /// </summary>
    public class EventMappingDeviceData
    {
        public int DeviceID { get; set; }
    }
}
