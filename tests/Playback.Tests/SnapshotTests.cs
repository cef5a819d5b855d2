using System;
using System.IO;
using System.Linq;
using QRecordService.Tests;
using RecordSnapshot_Interop;
using Xunit;

namespace Playback.Tests
{
    /// <summary>
    /// 053's snapshot strip takes each picture with NVRRecordSnapshot from the recorder on 127.0.0.1 (channel 1
    /// recorded from T0 for a minute; stream 102 of channel 2 is not recorded).
    /// </summary>
    [Collection("Recorder")]
    public class SnapshotTests
    {
        private readonly Recorder r;

        public SnapshotTests(Recorder recorder)
        {
            r = recorder;
        }

        [Fact]
        public void SnapshotSavesTheRecordingsPictureAtTheTimeOrTellsWhyNot()
        {
            NVRRecordSnapshot snapshot = new NVRRecordSnapshot() { IP = "127.0.0.1", Port = r.Port, Account = "admin", Password = "pw", Channel = 1 };
            string file = Path.Combine(r.Dir, "20170419_100012.jpeg");
            Assert.True(snapshot.Snapshot(Recorder.T0.AddSeconds(12), file));
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, File.ReadAllBytes(file).Take(2));

            Assert.False(snapshot.Snapshot(Recorder.T0.AddSeconds(-5), Path.Combine(r.Dir, "none.jpeg")));
            Assert.NotNull(snapshot.Error);
            snapshot.Channel = 2;
            Assert.False(snapshot.Snapshot(Recorder.T0.AddSeconds(12), file));
        }
    }
}
