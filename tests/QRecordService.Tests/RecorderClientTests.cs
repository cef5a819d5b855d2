using System.Collections.Generic;
using System.IO;
using System.Linq;
using IQRecordService;
using QRecordService.Define;
using QRecordUIDB.Define;
using VMS;
using Xunit;

namespace QRecordService.Tests
{
    /// <summary>
    /// The front end's recorder client (025) against the recorder as the CMS hosts it.
    /// </summary>
    [Collection("Recorder")]
    public class RecorderClientTests
    {
        private readonly Recorder r;

        public RecorderClientTests(Recorder recorder)
        {
            r = recorder;
        }

        /// <summary>
        /// The recording host's side of the CGIs (040's UserControl1 in the CMS): what it was asked to do.
        /// </summary>
        private class RecordControl : IQRecordControl
        {
            public readonly List<string> Calls = new List<string>();
            public bool RecordControl_Start(CameraData data) { Calls.Add("start " + data.IPData.Key); return true; }
            public bool RecordControl_Stop(CameraData data) { Calls.Add("stop " + data.IPData.Key); return true; }
            public bool Reload() { Calls.Add("reload"); return true; }
            public bool RecordControl_StartAll() { return true; }
            public bool RecordControl_StopAll() { return true; }
            public bool EnableSaveEvent(bool data) { return true; }
        }

        [Fact]
        public void CamerasStartAndStopByDeviceIdAndTheRecordingStateAndDisksAreRead()
        {
            RecordControl control = new RecordControl();
            // Set on the shared service and reset to null in finally, so that other tests see no
            // control.
            r.Http.RecordService.RecordControl = control;
            try
            {
                RecorderClient client = new RecorderClient("127.0.0.1", r.Port);
                // Device 12 is no camera of the recorder.
                Assert.True(client.StartRecord(new[] { 11, 12 }));
                Assert.True(client.StopRecord(new[] { 11 }));
                Assert.True(client.Reload());
                // Device 12 is never passed on, yet StartRecord still answers true.
                Assert.Equal(new[] { "start 11", "stop 11", "reload" }, control.Calls);

                CameraRecordStatus camera = client.GetAllRecordStatus().RecordStatus.Single();
                Assert.Equal(11, camera.ID);
                Assert.Equal(new[] { RecordStatuss.Record, RecordStatuss.Stop }, camera.StreamStatus.Select(x => x.Status).ToArray());
                CQHDDStatusChange_PushData disk = client.GetHDDStatus().HDDs.Single();
                // The one disk reported is the root of the recordings folder.
                Assert.Equal(Directory.GetDirectoryRoot(r.Dir), disk.Name);

                // With nothing listening, the client returns null instead of throwing.
                Assert.Null(new RecorderClient("127.0.0.1", Recorder.FreePort()).GetAllRecordStatus());
            }
            finally
            {
                r.Http.RecordService.RecordControl = null;
            }
        }
    }
}
