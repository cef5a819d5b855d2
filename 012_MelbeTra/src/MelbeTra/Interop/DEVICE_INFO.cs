namespace MelbeTra.Interop;

/// <summary>
/// The network settings of one device: what GetDeviceList returns and SetDeviceInfo sends.
/// </summary>
public class DEVICE_INFO
{
    public string chIPAddress;
    public string chMAC;
    public string chNetMask;
    public string chGateWay;
    public string chDNS;
    public string chUserName;
    public string chPassword;
    public int nID;
    public int nPortNumber;
}
