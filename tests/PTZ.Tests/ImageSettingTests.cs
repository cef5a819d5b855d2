using System;
using System.Collections.Generic;
using System.IO;
using Camera;
using DB;
using RenbeVik;
using WPF_QDCCST.Define;
using Xunit;

namespace PTZ.Tests
{
    /// <summary>
    /// 062's camera settings tool: the camera it is started for, read from the CMS database, and its camera client
    /// CQCGI against the camera stand-in (started in this process on a free port).
    /// </summary>
    public class ImageSettingTests
    {
        [Fact]
        public void GetDevice_ReadsTheCamerasSource()
        {
            CQDataBase db = new CQDataBase();
            Assert.True(db.InitSQLite(Path.Combine(Path.GetDirectoryName(typeof(ImageSettingTests).Assembly.Location), "avm600system.db3")));
            CQDevice device;
            Assert.True(db.GetDevice(2, out device));
            Assert.Equal("IP:127.0.0.1 Port:8081 Account:admin Password:**** Channel:2", device.ToString());
            Assert.Equal("admin", device.Password);
            Assert.False(db.GetDevice(999, out device));
            Assert.NotNull(device);
        }

        [Fact]
        public void CQCGI_GetsTheSettingsItSet()
        {
            CameraServer.Settings.Clear();
            CameraServer server = new CameraServer(0);
            server.Start();
            CQCGI cgi = new CQCGI { Device = new CQDevice { IP = "127.0.0.1", Port = server.Port, Account = "admin", Password = "admin", Channel = 3 } };

            // The settings (DVR.cgi avk), more than two requests in a row to the one camera.
            Assert.True(cgi.SetBrightness(128));
            Assert.True(cgi.SetFlip(true));
            Assert.True(cgi.SetIREnhance(true));
            Assert.True(cgi.Reboot());
            Dictionary<string, string> list;
            Assert.True(cgi.GetDCCSList(out list));
            Assert.Equal(25, list.Count);
            Assert.Equal(new[] { "128", "1", "10", "55", "0" }, new[] { list["XarinaBrightness"], list["Flip"], list["IRIntensity"], list["Reboot"], list["Denoise2D"] });

            // The Ezum items (Capability.cgi), set by their command.
            Dictionary<string, CQEzumItem> ezum;
            Assert.True(cgi.GetEzum(out ezum));
            CQEzumItem mode = ezum["Day&Night"].Items["Mode"];
            Assert.Equal(new[] { "Auto", "Color", "B/W" }, mode.ListItem);
            Assert.Equal(60, ezum["Day&Night"].Items["Day Night Delay Time"].BarMax);
            Assert.True(cgi.SetEzum(mode.Command, 2));
            Assert.True(cgi.GetEzum(out ezum));
            Assert.Equal(2, ezum["Day&Night"].Items["Mode"].Value);
        }
    }
}
