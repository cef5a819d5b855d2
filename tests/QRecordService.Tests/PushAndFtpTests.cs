using System.Collections.Generic;
using System.IO;
using System.Linq;
using DraneFen.Protocol.FTP;
using IQRecordService;
using Microsoft.Xml.Serialization.GeneratedAssembly;
using QRecordComponent.DB.Define;
using QRecordService.Define;
using QRecordService.FTP;
using QRecordService.HTTP;
using QRecordUIDB.Define;
using Xunit;

namespace QRecordService.Tests
{
    [Collection("Recorder")]
    public class PushAndFtpTests
    {
        private readonly Recorder r;

        public PushAndFtpTests(Recorder recorder)
        {
            r = recorder;
        }

        [Fact]
        public void PushBufferHandsOnWhatWasPushedOnceWithTheLatestDisks()
        {
            CQRecordPushService push = new CQRecordPushService();
            CameraStreamData stream = r.Camera.Streams[0];
            IQRecordManager_HDD hdd = push;
            hdd.Push(new List<HDDStatus>() { new HDDStatus("C:", 1, 2) });
            hdd.Push(new List<HDDStatus>() { new HDDStatus("D:", 3, 4) });
            List<HDDStatus> disks;
            push.Pop(out disks);
            Assert.Equal("D:", Assert.Single(disks).HDDName);
            push.Pop(out disks);
            Assert.Empty(disks);

            IQRecordManager_RecordState state = push;
            state.Push(stream);
            state.Push(stream);
            List<CameraStreamData> streams;
            push.Pop(out streams);
            Assert.Same(stream, Assert.Single(streams));

            IQRecordManager_Trigger trigger = push;
            trigger.Push(r.Camera, r.Events.Take(1).ToList());
            trigger.Push(r.Camera, r.Events.Skip(1).ToList());
            Dictionary<CameraData, List<CQEventManagerData>> events;
            push.Pop(out events);
            Assert.Equal(r.Events, events[r.Camera]);

            Dictionary<CameraStreamData, List<CQPlayFileMangerData>> overwrites;
            push.Pop(out overwrites);
            Assert.Null(overwrites);
            CQPlayFileMangerData file = new CQPlayFileMangerData();
            ((IQRecordManager_Overwrite)push).Push(stream, file);
            push.Pop(out overwrites);
            Assert.Same(file, Assert.Single(overwrites[stream]));
        }

        [Fact]
        public void PushCgiSendsTheDisksAndStreamStatesThatReachTheService()
        {
            // As the supervisor tells its listeners; the first session of /PUSH.CGI gets them in one message.
            r.Http.RecordPushService.Push(new List<HDDStatus>() { new HDDStatus("C:", 10 << 20, 20 << 20) });
            r.Http.RecordPushService.Push(r.Camera.Streams[0]);
            using (Client client = r.Connect())
            {
                client.Send("GET", "/PUSH.CGI");
                Assert.Equal(200, client.ReadHeader().Code);
                string text = "";
                while (!text.EndsWith("</PushMessage>"))
                {
                    text += (char)client.Read(1)[0];
                }
                CQHttpPushMessage message = (CQHttpPushMessage)new CQHttpPushMessageSerializer().Deserialize(new StringReader(text.Substring(text.IndexOf("<?xml"))));
                Assert.Equal(new object[] { "C:", 10L << 20 }, new object[] { message.HDDs.Single().Name, message.HDDs.Single().Free });
                CQCameraRecordStatus_Push camera = message.RecordStatusChanges.Single();
                Assert.Equal(new object[] { 11, 101, RecordStatuss.Record }, new object[] { camera.ID, camera.Streams.Single().ID, camera.Streams.Single().Status });
            }
        }

        [Fact]
        public void PushCgiSendsAnEventThatReachesTheServiceAlone()
        {
            using (Client client = r.Connect())
            {
                client.Send("GET", "/PUSH.CGI");
                Assert.Equal(200, client.ReadHeader().Code);
                System.Func<CQHttpPushMessage> next = () =>
                {
                    string text = "";
                    while (!text.EndsWith("</PushMessage>"))
                    {
                        text += (char)client.Read(1)[0];
                    }
                    return (CQHttpPushMessage)new CQHttpPushMessageSerializer().Deserialize(new StringReader(text.Substring(text.IndexOf("<?xml"))));
                };
                next();
                // Pushed just after a message, so well before the next 5-second one.
                ((IQRecordManager_Trigger)r.Http.RecordPushService).Push(r.Camera, r.Events.Take(1).ToList());
                Assert.Equal("Motion", next().Events.Single().Name);
            }
        }

        [Fact]
        public void FtpViewListsOneAviForTheDaysRecordingsAndServesItsBytes()
        {
            CQFTPService service = new CQFTPService();
            service.DeviceChange_Add(r.Camera);
            CQFTPSubService sub = new CQFTPSubService();
            service.AddSubSession(sub);
            List<CQFtpProcess_ListData> folders, files;
            sub.GetList(out folders, out files);
            Assert.Equal("CH1", Assert.Single(folders).Name);

            // The six files follow one another within the hour: one span.
            sub.SetCurrentFolder("/CH1/Stream1/2017/04/19");
            sub.GetList(out folders, out files);
            CQFtpProcess_ListData avi = Assert.Single(files);
            Assert.Equal("20170419_100000-20170419_100100.avi", avi.Name);
            long size;
            Assert.True(sub.GetSize(avi.Name, out size));
            Assert.Equal(avi.Size, size);

            sub.SetCurrentFile(avi.Name);
            Stream data;
            Assert.True(sub.GetCurrentFile(avi.Name, out data));
            using (data)
            {
                byte[] buffer = new byte[81920];
                long read = 0;
                for (int n; (n = data.Read(buffer, 0, buffer.Length)) > 0; )
                {
                    read += n;
                }
                Assert.Equal(size, read);
            }
        }
    }
}
