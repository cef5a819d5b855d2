namespace LayoutSetupWindow
{
    /// <summary>
    /// A device of the device table: ids, counts and the live permission ("0" = none) as the database gives them.
    /// IsParent marks an NVR or DVR (its whole output, DeviceTotalChannels channels); DeviceParentId groups the table.
    /// </summary>
    public class Device
    {
        public string DeviceId { get; set; }
        public string DeviceName { get; set; }
        public string DeviceIP { get; set; }
        public string DevicePort { get; set; }
        public string DeviceModelName { get; set; }
        public string DeviceTotalChannels { get; set; }
        public string DeviceLivePerm { get; set; }
        public string DeviceParentId { get; set; }
        public bool IsParent { get; set; }
        public bool IsDeviceDropped { get; set; }
    }
}
