using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using CGICommand;
using Microsoft.Xml.Serialization.GeneratedAssembly;
using QRecordService.Define;

namespace VMS
{
    /// <summary>
    /// The front end's client of the recording server (039's CGIs, served by the recorder that CMS.exe hosts, at the
    /// record_remote address): recording of cameras started and stopped by their device ids, the recorder re-reading
    /// its cameras and drives, the recording state of its cameras and its disks. A failed request returns false or
    /// null.
    /// </summary>
    public class RecorderClient
    {
        private readonly CGI m_CGI = new CGI();
        private readonly string m_Url;

        public RecorderClient(string ip, int port)
        {
            m_Url = string.Format("http://{0}:{1}/", ip, port);
        }

        public bool StartRecord(IEnumerable<int> deviceIds)
        {
            return Get("StartRecord.cgi", Keys(deviceIds)) != null;
        }

        public bool StopRecord(IEnumerable<int> deviceIds)
        {
            return Get("StopRecord.cgi", Keys(deviceIds)) != null;
        }

        public bool Reload()
        {
            return Get("Reload.cgi", "") != null;
        }

        /// <summary>
        /// The cameras of the recorder (ID: the device id) with the state of each of their streams.
        /// </summary>
        public CameraRecordStatuss GetAllRecordStatus()
        {
            return (CameraRecordStatuss)Read(new CameraRecordStatussSerializer(), Get("GetAllRecordStatus.cgi", ""));
        }

        /// <summary>
        /// The disks the recorder records on: name, total and free bytes, state.
        /// </summary>
        public CQHDDStatusChange_Push GetHDDStatus()
        {
            return (CQHDDStatusChange_Push)Read(new CQHDDStatusChange_PushSerializer(), Get("GetHDDStatus.cgi", ""));
        }

        /// <summary>
        /// One camera a group: Key=1&amp;Key=2.
        /// </summary>
        private static string Keys(IEnumerable<int> deviceIds)
        {
            return string.Join("&", deviceIds.Select(x => "Key=" + x));
        }

        private static object Read(XmlSerializer xml, string reply)
        {
            return string.IsNullOrEmpty(reply) ? null : xml.Deserialize(new StringReader(reply));
        }

        private string Get(string cgi, string param)
        {
            string reply = "";
            return m_CGI.HTTP_Get(m_Url + cgi, param, ref reply) ? reply : null;
        }
    }
}
