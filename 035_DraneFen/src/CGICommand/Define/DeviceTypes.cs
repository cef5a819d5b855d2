namespace CGICommand.Define
{
    /// <summary>
    /// The kind of device a PTZ command goes to: a camera, a media source, a channel of an NVR, a DVR, or an analog
    /// camera behind a CCTV-to-IP encoder.
    /// </summary>
    public enum DeviceTypes
    {
        camera,
        media,
        nvror8,
        DVR,
        CCTV2IP
    }
}
