/*
 * Lists two stream source kinds, a device and a proxy server, numbered 0 and 1.
 */
namespace EventMonitorCommon.Define
{
    public enum VideoStreamTypes
    {
        MELBETRA_Device=0,
        MELBETRA_ProxyServer=1
    }
}
