using System;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using DataAccessLibrary;
using LorvoLio;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SmallLibs.Tests
{
    /// <summary>
    /// 023's ALPR listener over loopback, on a copy of the shipped CMS database in the working folder where its
    /// DataControl looks (so not beside QBold's tests, which set the working folder too).
    /// </summary>
    [Collection("Working directory")]
    public class LorvoLioTests
    {
        private static string Send(int port, string request)
        {
            // The listener starts on another thread and may not be listening yet, so a refused
            // connection is retried. Up to 50 retries 100 ms apart give about 5 s, and the next
            // failure is rethrown.
            for (int tries = 0; ; tries++)
            {
                try
                {
                    using (TcpClient client = new TcpClient("127.0.0.1", port) { ReceiveTimeout = 10000 })
                    {
                        // The listener takes "<EOF>" as the end of a request.
                        byte[] data = Encoding.UTF8.GetBytes(request + "<EOF>");
                        client.GetStream().Write(data, 0, data.Length);
                        // ReadToEnd returns only once the listener closes the connection, so the
                        // whole reply is read.
                        return new StreamReader(client.GetStream(), Encoding.ASCII).ReadToEnd();
                    }
                }
                catch (SocketException) when (tries < 50)
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// Runs test with the listener on a free loopback port, in a new working folder that holds a copy of the
        /// database.
        /// </summary>
        private static void Listening(Action<string, int> test)
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            // Each test gets a fresh copy of the database beside the test assembly, so events
            // stored by one test never reach another.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "avm600system.db3"), Path.Combine(dir, "avm600system.db3"));
            string cwd = Directory.GetCurrentDirectory();
            // DataControl finds the database through the working folder, so this must come before
            // the listener starts.
            Directory.SetCurrentDirectory(dir);
            try
            {
                // Binding port 0 finds a free port, which is released at once so the listener can
                // bind it.
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                AsynchronousSocketListener listener = new AsynchronousSocketListener();
                // The listener runs on a background thread so it cannot keep the test process
                // alive.
                new Thread(() => listener.StartListening("127.0.0.1", port)) { IsBackground = true }.Start();
                test(dir, port);
            }
            finally
            {
                // The working folder is restored even when the test fails, because other tests in
                // the collection depend on it.
                Directory.SetCurrentDirectory(cwd);
            }
        }

        [Fact]
        public void AlprStateThenPlateEvent_StoresTheEventOnTheCamerasDevice()
        {
            Listening((dir, port) =>
            {
                // The ALPR server's camera 1 is the stand-in's /ch2, CMS device 2.
                Assert.Equal("200 OK", Send(port, "{\"Mode\":\"SendAlprState\",\"DeviceIP\":\"127.0.0.1\",\"DevicePort\":\"80\",\"DeviceChannel\":\"0\",\"State\":\"ALPR_System\",\"Time\":\"2024-05-01 12:00:00\"," +
                    "\"Memo\":\"[CAMNUM:1][Gate:North:rtsp://127.0.0.1:8081/ch2][ALPR_UVR][PICTURES_FOLDER:D:/ALPR/Pictures]\"}"));
                // This event is sent after the state message that reported camera 1, so its
                // channel maps to a device.
                Assert.Equal("200 OK", Send(port, "{\"Mode\":\"SendEvent\",\"DeviceIP\":\"127.0.0.1\",\"DevicePort\":\"80\",\"DeviceChannel\":\"1\",\"EventType\":\"ALPR\",\"EventTime\":\"2024-05-01 12:34:56\"," +
                    "\"PlaybackFile\":\"videos/clip.mp4\",\"Snapshot\":\"pictures/plate.jpg\",\"Memo\":{\"Detection\":\"ABC1234\"}}"));
                // A camera the server did not report has no device: nothing is stored.
                Assert.Equal("200 OK\nPush Failed.", Send(port, "{\"Mode\":\"SendEvent\",\"DeviceIP\":\"127.0.0.1\",\"DevicePort\":\"80\",\"DeviceChannel\":\"2\",\"EventType\":\"ALPR\",\"EventTime\":\"2024-05-01 12:35:00\"," +
                    "\"PlaybackFile\":\"\",\"Snapshot\":\"\",\"Memo\":{\"Detection\":\"XYZ\"}}"));
                // Text that is not JSON gets a 400 reply without stopping the listener.
                Assert.StartsWith("400 Bad Request", Send(port, "not json"));

                DataTable events = new SQLite_DataAccess(Path.Combine(dir, "avm600system.db3")).GetInfoData(
                    "SELECT device_id, device_name, trigger_name, media_path, memo, status_time FROM av_status_log JOIN trigger_type ON event_type_id = trigger_type.rowid").Tables[0];
                // Only the first event is stored. The failed push and the bad request add no row.
                DataRow row = (DataRow)Assert.Single(events.Rows);
                Assert.Equal("2", row["device_id"].ToString());
                Assert.Equal("Camera 2", row["device_name"]);
                Assert.Equal("LPR", row["trigger_name"]);
                Assert.Equal("pictures/plate.jpg", row["media_path"]);
                Assert.Equal(new DateTime(2024, 5, 1, 12, 34, 56), Convert.ToDateTime(row["status_time"]));
                JObject memo = JObject.Parse(row["memo"].ToString());
                Assert.Equal("ABC1234", (string)memo["Detection"]);
                Assert.Equal("127.0.0.1", (string)memo["AlprIP"]);
                Assert.Equal(80, (int)memo["AlprPort"]);
                // The forward slash of the request's PlaybackFile is stored as a backslash.
                Assert.Equal("videos\\clip.mp4", (string)memo["PlaybackFile"]);

                ALPR_Config config = new DataControl().GetSingleConfig("127.0.0.1");
                Assert.Equal("D:/ALPR/Pictures", config.SnapshotFolder);
                LPR_Camera camera = Assert.Single(config.ListCamera);
                // RTSP keeps only the host, while FullRTSP keeps the whole URL from the Memo.
                Assert.Equal("127.0.0.1", camera.RTSP);
                Assert.Equal("rtsp://127.0.0.1:8081/ch2", camera.FullRTSP);
            });
        }

        [Fact]
        public void ARequestEndingInABlankLine_IsClosedAndTheNextOneAnswered()
        {
            Listening((dir, port) =>
            {
                Assert.StartsWith("400 Bad Request", Send(port, "not json"));

                // No reply to it, but the connection is closed.
                using (TcpClient client = new TcpClient("127.0.0.1", port) { ReceiveTimeout = 10000 })
                {
                    byte[] data = Encoding.UTF8.GetBytes("GET / HTTP/1.0\r\n\r\n");
                    client.GetStream().Write(data, 0, data.Length);
                    Assert.Equal("", new StreamReader(client.GetStream(), Encoding.ASCII).ReadToEnd());
                }
                // The listener still answers after a request it closed without a reply.
                Assert.StartsWith("400 Bad Request", Send(port, "not json"));
            });
        }
    }
}
