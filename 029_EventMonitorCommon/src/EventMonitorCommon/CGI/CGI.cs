namespace EventMonitorCommon.CGI
{
    /// <summary>
    /// The camera CGI client base, 035's CGICommand.CGI (IP, Port, credentials, HTTP_Post, GetItemValue, Error), under
    /// the name this folder's PTZControl derives from.
    /// </summary>
    public class CGI : CGICommand.CGI
    {
    }
}
