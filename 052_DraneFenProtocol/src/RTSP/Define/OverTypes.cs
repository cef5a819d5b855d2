namespace DraneFen.Protocol.RTSP.Define
{
    /// <summary>
    /// The "over" mode of a stream: its callers write the transport (UDP) and the recording's
    /// overwrite (Loop, SpaceFull) into this one value.
    /// </summary>
    public enum OverTypes
    {
        None,
        UDP,
        Loop,
        SpaceFull
    }
}
