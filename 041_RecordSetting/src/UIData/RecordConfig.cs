/*
 * Bundles recording-storage settings: remote storage address, FOS, edge and CMS NVR flags with a
 * port, and MR port and credentials. Values are set only through the constructor, with no
 * validation or change notification.
 */
using System.Net.Sockets;
using System.Media;
using RecordSetting.Define;


namespace RecordSetting.UIData
{
    public class RecordConfig
    {
        public bool IsRemoteRecord { get; set; }   //远端录像存储
        public string RemoteIp { get; set; }        //远端录像存储IP
        public int RemotePort { get; set; }         //远端录像存储Port

        public bool IsEnabledFOS { get; set; }      //录像分布式存储
        public bool IsEdgeRecord { get; set; }      //边缘录像存储
        public bool IsSetAsCmsNVR { get; set; }     //CMS存储录像
        public int CmsNvrPort { get; set; }         //CMS录像Port

        public bool IsEnabledMR { get; set; }       //MR录像存储
        public int MR_Port { get; set; }            //MR录像存储Port
        public string MR_UserName { get; set; }     //MR 用户名
        public string MR_Password { get; set; }     //MR 密码

        /// <summary>
        /// Arguments map positionally onto the properties. Several neighbouring parameters share a
        /// type (bool, int, string), so swapped arguments still compile and silently land in the
        /// wrong setting.
        /// </summary>
        public RecordConfig(bool isRemoteRec, string remoteIp, int remotePort, 
            bool isEnabledFos, bool isEdgeRecord, bool isSetAsCmsNvr, int cmsNvrPort,
            bool isEnabledMR, int mrPort, string mrUsername, string mrPassword)
        {
            this.IsRemoteRecord = isRemoteRec;                
            this.RemoteIp = remoteIp;                   
            this.RemotePort = remotePort;

            this.IsEnabledFOS = isEnabledFos;
            this.IsEdgeRecord = isEdgeRecord;
            this.IsSetAsCmsNVR = isSetAsCmsNvr;
            this.CmsNvrPort = cmsNvrPort;

            this.IsEnabledMR = isEnabledMR;
            this.MR_Port = mrPort;
            this.MR_UserName = mrUsername;
            this.MR_Password = mrPassword;
        }
    }
}
