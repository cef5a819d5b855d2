using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DataAccessLibrary;
using MultiPlayBack;
using MultiPlayBack.DB;
using MultiPlayBack.Define;
using MultiPlayBack.UIData;
using MultiPlayBackCommon.Define;
using Xunit;

namespace Playback.Tests
{
    /// <summary>
    /// The plain parts of the multi-channel playback (MultiPlayBack): its CMS database, its texts and where its
    /// search puts each timeline.
    /// </summary>
    public class MultiPlaybackTests
    {
        [Fact]
        public void DataBase_ReadsThePlaybackCountTheDevicesAndTheUsersPermissions()
        {
            string db3 = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db3");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "avm600system.db3"), db3);
            try
            {
                var seed = new SQLite_DataAccess(db3);
                Assert.True(seed.UpdateInfoData("UPDATE privilege_device_group SET is_NVR = ?, is_DVR = ? WHERE device_group_id = ?", 1, 1, 10));
                Assert.True(seed.UpdateInfoData("INSERT INTO privilege_device (device_id, device_name, device_group_id) VALUES (?, ?, ?)", 30, "NVR 30", 10));
                Assert.True(seed.UpdateInfoData("INSERT INTO avmediaserver (DeviceId, SourceIp, SourcePort, SourceCh, SourceUserId, SourceUserPw) VALUES (?, ?, ?, ?, ?, ?)", 30, "127.0.0.1", 8090, "/ch0", "admin", "1234"));
                Assert.True(seed.UpdateInfoData("UPDATE privilege_user_device_permission SET backup = ? WHERE UserId = ? AND deviceId = ?", 0, 1, 2));

                DataBase db = new DataBase();
                Assert.True(db.Init("127.0.0.1", db3));
                int count;
                Assert.True(db.GetMaxPlaybackCount(out count));
                Assert.Equal(4, count);

                List<IPDevice> devices;
                Assert.True(db.GetAllDevice(out devices));
                IPDevice camera = devices.Single(x => x.DeviceID == 2);
                Assert.Equal("Camera 2", camera.DeviceName);
                Assert.Equal("127.0.0.1", camera.IP);
                Assert.Equal(8081, camera.Port);
                Assert.Equal("admin", camera.Account);
                // "/ch2" is channel 2; a group without NVR, DVR or camera-storage flag is Other.
                Assert.Equal(2, camera.Channel);
                Assert.Equal(IPDevice.DeviceTypes.Other, camera.DeviceType);
                Assert.Equal("IP Camera", camera.ModelName);
                IPDevice nvr = devices.Single(x => x.DeviceID == 30);
                // The NVR flag wins over the DVR flag.
                Assert.Equal(IPDevice.DeviceTypes.NVR, nvr.DeviceType);
                Assert.Equal(8090, nvr.Port);
                Assert.Equal("1234", nvr.Password);

                Assert.True(db.GetPermission(camera, 1));
                Assert.True(camera.CanPlayback);
                Assert.False(camera.CanBackup);
            }
            finally
            {
                File.Delete(db3);
            }
        }

        [Fact]
        public void Language_TakesTheEntriesOfTheMultiPlaybackPage()
        {
            string file = AppDomain.CurrentDomain.BaseDirectory + "Language.inc";
            File.WriteAllText(file, "<languageSetting><page id=\"MultiPlayback\"><x id=\"MilestoneBar_Scale_5min\" value=\"FIVE\" />" +
                "<x id=\"Unknown\" value=\"x\" /></page><page id=\"Other\"><x id=\"PlayControl_Button_Content_Play\" value=\"no\" /></page></languageSetting>");
            try
            {
                Language lang = Language.Create();
                Assert.Equal("FIVE", lang.MilestoneBar_Scale_5min);
                Assert.Equal("Play", lang.PlayControl_Button_Content_Play);
                Assert.Equal("10 min", lang.MilestoneBar_Scale_10min);
            }
            finally
            {
                File.Delete(file);
            }
            Assert.Equal("5 min", Language.Create().MilestoneBar_Scale_5min);
        }

        private static PlaybackData Timeline(MultiPlayBackUIData.SelectModes mode, DateTime current, params BufferShowData[][] channels)
        {
            PlaybackData data = new PlaybackData(new IPDeviceItem());
            data.PlaybackMode = mode;
            data.Timeline = new TimelineControl() { Index = 0, CurrentDateTime = current };
            for (int i = 0; i < channels.Length; i++)
            {
                data.Timeline.TotalDeviceData.Add(i);
                data.Timeline.TotalDeviceData[i].AddRange(channels[i]);
            }
            return data;
        }

        [Fact]
        public void PlaybackTime_MovesATimelineToTheEndOfItsRecording()
        {
            DateTime d = new DateTime(2017, 4, 19);
            BufferShowData[] ch0 = { new BufferShowData(d.AddHours(8), d.AddHours(9)), new BufferShowData(d.AddHours(10), d.AddHours(10.5)) };
            BufferShowData[] ch1 = { new BufferShowData(d.AddHours(11), d.AddHours(12)) };
            var channel = MultiPlayBackUIData.SelectModes.Channel;

            // Inside a recording: to its end. After the last one: back to its end. Between two: where it is.
            Assert.Equal(d.AddHours(10.5), PlaybackTime.FindLastPlayTime(Timeline(channel, d.AddHours(10.2), ch0)));
            Assert.Equal(d.AddHours(10.5), PlaybackTime.FindLastPlayTime(Timeline(channel, d.AddHours(13), ch0)));
            Assert.Equal(d.AddHours(9.5), PlaybackTime.FindLastPlayTime(Timeline(channel, d.AddHours(9.5), ch0)));
            // NVR mode: outside every channel's recordings, to the latest end of all.
            Assert.Equal(d.AddHours(12), PlaybackTime.FindLastPlayTime(Timeline(MultiPlayBackUIData.SelectModes.NVR, d.AddHours(9.5), ch0, ch1)));

            // A range that only touches a recording finds none.
            PlaybackData data = Timeline(channel, d, ch0, ch1);
            Assert.Empty(PlaybackTime.HasData(data, d.AddHours(9), d.AddHours(10)));
            Assert.Equal(2, PlaybackTime.HasData(data, d.AddHours(8.5), d.AddHours(10.1)).Count);
            Assert.Single(PlaybackTime.HasData(data, d.AddHours(11.5), d.AddHours(13), 1));
        }
    }
}
