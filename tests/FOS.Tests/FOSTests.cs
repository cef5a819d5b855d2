using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Xml.Serialization;
using Camera;
using DraneFen.Protocol.Http;
using FOSLibrary;
using QRecordService.HTTP;
using QRecordUIDB.FOS;
using Xunit;

namespace FOS.Tests
{
    /// <summary>
    /// FOSFunction as a failover server runs it. The CMS database is a copy of the shipped one (SQLite, chosen by the
    /// file dbclass two folders above the program's) and on SQLite it is the NVR's database too (the remote queries
    /// read the local file): the NVR's channels 1 and 2 are cameras 1 and 2, and camera 1 has a proxy. The NVR is the
    /// camera stand-in with its failover CGIs on loopback; the recording server is 039's CQRecordService behind 045's
    /// listener, which notes each URL it gets.
    /// </summary>
    public class FOSTests : IDisposable
    {
        private const string Ip = "127.0.0.1";
        private static readonly CameraServer Nvr = StartNvr();
        private readonly CQHttpListen m_Recorder = new CQHttpListen();
        private readonly CQRecordService m_Service = new CQRecordService();
        private readonly ConcurrentQueue<string> m_RecorderUrls = new ConcurrentQueue<string>();
        private readonly int m_RecorderPort = FreePort();
        private readonly FOSFunction m_FOS;

        private static CameraServer StartNvr()
        {
            CameraServer server = new CameraServer(0);
            server.Start();
            return server;
        }

        public FOSTests()
        {
            string dir = Directory.GetParent(Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory).ToString()).ToString();
            SQLiteConnection.ClearAllPools();
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "avm600system.db3"), Path.Combine(dir, "avm600system.db3"), true);
            File.WriteAllText(Path.Combine(dir, "dbclass"), "SQLite");
            m_Recorder.Address = new IPEndPoint(IPAddress.Loopback, m_RecorderPort);
            m_Recorder.OnNewSession += data => new CQHttpSession(data.ClientSocket, data.Request) { HttpProcess = new Noting(m_Service, m_RecorderUrls) }.Open();
            Assert.True(m_Recorder.Open());
            CameraServer.Settings["Cameras"] = "1,2";
            CameraServer.Settings.TryRemove("FOS", out _);

            m_FOS = new FOSFunction();
            Assert.True(m_FOS.DA.UpdateBatchInfoData(new List<string>
            {
                "UPDATE system_config SET maxDevicesInRecord = 3",
                "UPDATE cn_setting SET cgi_port = " + Nvr.Port,
                "UPDATE record_remote SET ip = '127.0.0.1', port = " + m_RecorderPort,
                "INSERT INTO proxy_server (DeviceID, Proxy_IP, Proxy_Port, DeviceCache, AdapterStartMode) VALUES (1, '127.0.0.1', 554, 'cache1', 'Auto')",
                "INSERT INTO proxy_stream (ServerKey, DeviceID, Resolution_level, Proxy_Suffix) VALUES (1, 1, 0, '/live/video/record/ch1')",
            }));
        }

        public void Dispose()
        {
            m_Recorder.Close();
        }

        /// <summary>
        /// The recorder's process, noting each URL it is asked.
        /// </summary>
        private class Noting : IQHttpProcess
        {
            private readonly IQHttpProcess m_Process;
            private readonly ConcurrentQueue<string> m_Urls;

            public Noting(IQHttpProcess process, ConcurrentQueue<string> urls)
            {
                m_Process = process;
                m_Urls = urls;
            }

            public bool Process(CQHttpRequest request, CQHttpResponse response, object obj)
            {
                m_Urls.Enqueue(request.RawUrl);
                return m_Process.Process(request, response, obj);
            }
        }

        private static int FreePort()
        {
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            return port;
        }

        private int Add(out string msg)
        {
            return m_FOS.AddDeviceToFOS("NVR A", Ip, Nvr.Port, Ip, m_RecorderPort, out msg);
        }

        private string FosTarget
        {
            get { string fos; return CameraServer.Settings.TryGetValue("FOS", out fos) ? fos : null; }
        }

        /// <summary>
        /// The rows of a query, each as its values joined by '|'.
        /// </summary>
        private string[] Rows(string sql)
        {
            return m_FOS.DA.GetInfoData(sql).Tables[0].Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)).ToArray();
        }

        [Fact]
        public void AddDeviceToFOS_RegistersTheNvrOnceWhenItAnswersAndASlotIsFree()
        {
            string msg;
            Assert.True(m_FOS.DA.UpdateInfoData("UPDATE record_function SET max_fos = 0"));
            Assert.Equal(-1, Add(out msg));
            Assert.Empty(Rows("SELECT * FROM fos_source"));
            Assert.Null(FosTarget);

            Assert.True(m_FOS.DA.UpdateInfoData("UPDATE record_function SET max_fos = 4"));
            Assert.Equal(1, Add(out msg));
            Assert.Equal("", msg);
            Assert.Equal(new[] { "1|NVR A|127.0.0.1|" + Nvr.Port + "|" + Nvr.Port + "|FOS_Record|0|0" },
                Rows("SELECT rowid, Name, Source_DB_Address, Source_DB_Port, Source_cgi_Port, SaveDir, is_start_fos, backup_index FROM fos_source"));
            string raw = Rows("SELECT Fos_RAW FROM fos_source")[0];
            List<CQFosData_Camera> cameras = (List<CQFosData_Camera>)new XmlSerializer(typeof(List<CQFosData_Camera>)).Deserialize(new StringReader(raw));
            Assert.Equal(new[] { 1, 2 }, cameras.Select(x => x.DeviceID));
            // The NVR now has this server as its failover target, and the recorder was told of the source and synced.
            Assert.Equal("127.0.0.1:" + m_RecorderPort + ":1:NVR A", FosTarget);
            Assert.Contains("/UpdateFOS_Source.cgi?is_auto=false&opType=add,ip=127.0.0.1,port=" + Nvr.Port + ",id=1,name=NVR A", m_RecorderUrls);
            Assert.Contains("/SYNCRECORD_FOS.CGI?SYNC=TRUE", m_RecorderUrls);

            Assert.Equal(-2, Add(out msg));
            Assert.Equal("ExistID=1", msg);
            Assert.Equal(0, m_FOS.AddDeviceToFOS("NVR B", Ip, FreePort(), Ip, m_RecorderPort, out msg));
            Assert.Equal("(-1) Unable to connect to the remote NVR. (127.0.0.1)", msg);
            Assert.Single(Rows("SELECT * FROM fos_source"));
        }

        [Fact]
        public void CheckDeviceList_MirrorsTheNvrChannelsAsDevicesWithTheirProxies()
        {
            string msg;
            Assert.Equal(1, Add(out msg));
            const string devices = "SELECT device_name, device_channels, cms_device_id, SourceIp, SourcePort, SourceCh, Proxy_IP, Proxy_Port, DeviceCache, Proxy_Suffix FROM privilege_device AS PD LEFT JOIN avmediaserver AS AVM ON PD.device_id = AVM.DeviceId LEFT JOIN proxy_server AS PXY ON PD.device_id = PXY.DeviceID LEFT JOIN proxy_stream AS STM ON PXY.`Key` = STM.ServerKey WHERE cms_id = 1 ORDER BY PD.device_id";
            // The NVR as a whole, then its channels 1 to 3 (the NVR has no channel 3: it keeps the defaults).
            Assert.Equal(new[]
            {
                "NVR A|3|0|127.0.0.1|" + Nvr.Port + "|/ch0||||",
                "Camera 1|1|1|127.0.0.1|8081|/ch1|127.0.0.1|13335|cache1|/live/video/record/ch1",
                "Camera 2|1|2|127.0.0.1|8081|/ch2||||",
                "NVR A_3|1|0|127.0.0.1|" + Nvr.Port + "|/ch3||||",
            }, Rows(devices));
            Assert.Equal(new[] { "4" }, Rows("SELECT COUNT(*) FROM privilege_user_device_permission AS P JOIN privilege_device AS PD ON P.deviceId = PD.device_id WHERE cms_id = 1 AND P.UserId = 1"));

            // The NVR renames camera 1 and moves its proxy to camera 2.
            Assert.True(m_FOS.DA.UpdateBatchInfoData(new List<string>
            {
                "UPDATE privilege_device SET device_name = 'Door' WHERE device_id = 1",
                "UPDATE proxy_server SET DeviceID = 2 WHERE DeviceID = 1",
                "UPDATE proxy_stream SET DeviceID = 2, Proxy_Suffix = '/live/video/record/ch2' WHERE DeviceID = 1",
            }));
            m_FOS.CheckDeviceList();
            Assert.Equal(new[]
            {
                "NVR A|3|0|127.0.0.1|" + Nvr.Port + "|/ch0||||",
                "Door|1|1|127.0.0.1|8081|/ch1||||",
                "Camera 2|1|2|127.0.0.1|8081|/ch2|127.0.0.1|13336|cache1|/live/video/record/ch2",
                "NVR A_3|1|0|127.0.0.1|" + Nvr.Port + "|/ch3||||",
            }, Rows(devices));
        }

        [Fact]
        public void ClearDeviceInFOS_RemovesTheNvrWhenNotTakenOverAndTheNvrLetsGo()
        {
            string msg;
            Assert.Equal(1, Add(out msg));
            Assert.True(m_FOS.DA.UpdateBatchInfoData(new List<string>
            {
                "INSERT INTO fos_device_mapping (fos_source_id, fos_device_id) VALUES (1, 50)",
                "INSERT INTO record_info_fos (device_id, stream_id, scaled_stream_id) VALUES (50, 7, 8)",
                "INSERT INTO record_stream_fos (stream_id) VALUES (7), (8)",
                "UPDATE fos_source SET is_start_fos = 1",
            }));
            Assert.False(m_FOS.ClearDeviceInFOS(Ip, Nvr.Port, Ip, m_RecorderPort, out msg));
            Assert.Equal("FOS is taking over the NVR (127.0.0.1).", msg);

            // The NVR answers that another server backs it up: it refuses, and everything stays.
            Assert.True(m_FOS.DA.UpdateInfoData("UPDATE fos_source SET is_start_fos = 0"));
            string mine = FosTarget;
            CameraServer.Settings["FOS"] = "127.0.0.1:1:9:Other";
            Assert.False(m_FOS.ClearDeviceInFOS(Ip, Nvr.Port, Ip, m_RecorderPort, out msg));
            Assert.Equal("Unable to remove the FOS from the remote NVR. (127.0.0.1)", msg);
            Assert.Single(Rows("SELECT * FROM fos_source"));

            CameraServer.Settings["FOS"] = mine;
            Assert.True(m_FOS.ClearDeviceInFOS(Ip, Nvr.Port, Ip, m_RecorderPort, out msg));
            Assert.Null(FosTarget);
            Assert.Contains("/UpdateFOS_Source.cgi?is_auto=false&opType=remove,ip=127.0.0.1,port=" + Nvr.Port + ",id=1,name=NVR A", m_RecorderUrls);
            Assert.Equal(new[] { "0|0|0|0|0|0|1|1" }, Rows("SELECT (SELECT COUNT(*) FROM fos_source), (SELECT COUNT(*) FROM fos_device_mapping), " +
                "(SELECT COUNT(*) FROM record_info_fos), (SELECT COUNT(*) FROM record_stream_fos), (SELECT COUNT(*) FROM privilege_device WHERE cms_id = 1), " +
                "(SELECT COUNT(*) FROM avmediaserver WHERE SourceCh = '/ch0'), (SELECT COUNT(*) FROM proxy_server), (SELECT COUNT(*) FROM proxy_stream)"));
            Assert.Equal(new[] { "2|3" }, Rows("SELECT COUNT(*), SUM(deviceId) FROM privilege_user_device_permission"));
        }

        [Fact]
        public void ClearAllDeviceInFOS_SparesTakenOverNvrsUnlessForced()
        {
            string msg;
            Assert.Equal(1, Add(out msg));
            Assert.True(m_FOS.DA.UpdateInfoData("UPDATE fos_source SET is_start_fos = 1"));
            Assert.False(m_FOS.ClearAllDeviceInFOS(Ip, m_RecorderPort, false));
            Assert.Single(Rows("SELECT * FROM fos_source"));
            Assert.NotNull(FosTarget);

            Assert.True(m_FOS.ClearAllDeviceInFOS(Ip, m_RecorderPort, true));
            Assert.Empty(Rows("SELECT * FROM fos_source"));
            Assert.Empty(Rows("SELECT * FROM privilege_device WHERE cms_id = 1"));
            Assert.Null(FosTarget);
        }

        [Fact]
        public void FosSettings_SourcesDirectoryAndMaximum()
        {
            Assert.Equal(4, m_FOS.GetMaxBackupNVRs());
            Assert.Equal("FOS_Record", m_FOS.GetFosDirectory());
            Assert.Empty(m_FOS.GetFosSourceList());
            string msg;
            Assert.Equal(1, Add(out msg));
            FosSource source = Assert.Single(m_FOS.GetFosSourceList());
            Assert.Equal(new object[] { 1, "NVR A", Ip, Nvr.Port, "FOS_Record", false }, new object[] { source.ID, source.Name, source.IP, source.Port, source.StorageDir, source.IsStartFOS });

            // The folder is the sources' folder too.
            Assert.True(m_FOS.SetFosDirectory("/srv/fos"));
            Assert.Equal("/srv/fos", m_FOS.GetFosDirectory());
            Assert.Equal("/srv/fos", Assert.Single(m_FOS.GetFosSourceList()).StorageDir);

            // Without settings no NVR can be backed up, and the folder is FOS_Record beside the program.
            Assert.True(m_FOS.DA.UpdateInfoData("DELETE FROM record_function"));
            Assert.Equal(0, m_FOS.GetMaxBackupNVRs());
            Assert.Equal(AppDomain.CurrentDomain.BaseDirectory + "\\FOS_Record\\", m_FOS.GetFosDirectory());
        }
    }
}
