using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DataAccessLibrary;
using RallaFen;
using TestSupport;
using VMS;
using VMS.DB;
using Xunit;

namespace CMS.Tests
{
    /// <summary>
    /// The live wall's rows, written by the front end's database class on a copy of the sample database, as 024 reads
    /// them: a page's start (the user's layout, liveType 0) and its OpenChannelByDeviceId, driven as 024's tests do.
    /// </summary>
    public class LiveWallTests
    {
        /// <summary>
        /// A 024 page of user 1 on the database (layout, cells a page, page), after the message if one is given: its
        /// grid's size, then each pane's device by cell.
        /// </summary>
        private static string Wall(string db3, int layout, int perPage, int page, string message = null)
        {
            using (VDPlayer wall = new VDPlayer(new[] { "0", "1", "0", layout.ToString(), perPage.ToString(), page.ToString(), "M", "0" }))
            {
                typeof(VDPlayer).GetField("DA", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(wall, new DataAccess("SQLite", db3));
                typeof(VDPlayer).GetMethod("DoPlayPreSettingDevice", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(wall, null);
                if (message != null)
                    typeof(VDPlayer).GetMethod("MessageCallback_OnMessageReceived", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(wall, new object[] { message });
                TableLayoutPanel live = (TableLayoutPanel)typeof(VDPlayer).GetField("tlpLive", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(wall);
                TableLayoutPanel grid = (TableLayoutPanel)live.Controls[0];
                string text = grid.ColumnCount + "x" + grid.RowCount + ":" + string.Concat(grid.Controls.Cast<Control>()
                    .Select(pane => " " + grid.GetColumn(pane) + "," + grid.GetRow(pane) + "=" + pane.Controls[0].Name));
                wall.CloseVDPlayer();
                return text;
            }
        }

        [Fact]
        public void LayoutChangesAndDropsLeaveTheSlotsThatTheWallShows()
        {
            ProgramFolder.Use();
            string db3 = LoginTests.CopyOfSampleDatabase();
            DataBase db = new DataBase("SQLite", db3);
            int x, y, oldSlot;

            // Layout 36 (from the sample's 4, cameras 1 and 2) takes the cameras along; camera 11 dropped on column 3,
            // row 2 opens there.
            Assert.True(db.SetLayout(1, 36));
            Assert.Equal("6x6: 0,0=1 1,0=2", Wall(db3, 36, 36, 1));
            Assert.Equal(0, db.PutLive(1, 36, LiveLayout.SlotAt(36, 1, 3, 2, out x, out y), 11, out oldSlot));
            Assert.Equal("6x6: 0,0=1 1,0=2 3,2=11", Wall(db3, 36, 36, 1, "OpenChannelByDeviceId=11," + x + "," + y));

            // 48 shows its slots in 024's order (the fifth cell of the top row is slot 8); dropped again, camera 11
            // leaves its slot.
            Assert.True(db.SetLayout(1, 48));
            Assert.Equal(0, db.PutLive(1, 48, LiveLayout.SlotAt(48, 1, 4, 0, out x, out y), 12, out oldSlot));
            Assert.Equal(0, db.PutLive(1, 48, LiveLayout.SlotAt(48, 1, 1, 1, out x, out y), 11, out oldSlot));
            Assert.Equal(2, oldSlot);
            Assert.Equal("8x6: 0,0=1 1,0=2 4,0=12 1,1=11", Wall(db3, 48, 48, 1));

            // 40 is ten pages of four: a device dropped on page 2 replaces the one there, and that page shows it.
            Assert.True(db.SetLayout(1, 40));
            Assert.Equal("1,2,12,11", string.Join(",", db.LiveSlots(1, 40).Take(4)));
            Assert.Equal(0, db.PutLive(1, 40, LiveLayout.SlotAt(40, 2, 1, 1, out x, out y), 13, out oldSlot));
            Assert.Equal(13, db.PutLive(1, 40, LiveLayout.SlotAt(40, 2, 1, 1, out x, out y), 14, out oldSlot));
            Assert.Equal("2x2: 1,1=14", Wall(db3, 40, 4, 2));
        }
    }
}
