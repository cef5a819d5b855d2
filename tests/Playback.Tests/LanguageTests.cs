using System;
using System.IO;
using QEagleEyesPlayback.Lang;
using Xunit;

namespace Playback.Tests
{
    /// <summary>
    /// 037's captions: EEPlayback_&lt;language&gt;.csv in the working folder overrides the English defaults by name.
    /// </summary>
    public class LanguageTests
    {
        [Fact]
        public void FromFileReadsTheCaptionsThatBuildDefaultWrites()
        {
            // The folder the recorder tests also work in.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            CQLanguage german = new CQLanguage() { Calendar_Play_Button = "Abspielen", Backup_Begin_TextBlock = "Anfang: " };
            File.WriteAllText("EEPlayback_de.csv", CQLanguage.BuildDefault(german) + "Unknown_Name,x\nCalendar_Cancel_Button,\n");

            CQLanguage read = CQLanguage.FromFile("de");
            Assert.Equal("Abspielen", read.Calendar_Play_Button);
            Assert.Equal("Anfang: ", read.Backup_Begin_TextBlock);
            // A caption left empty keeps the default; a missing file gives all defaults.
            Assert.Equal("Cancel", read.Calendar_Cancel_Button);
            Assert.Equal("Play", CQLanguage.FromFile("none").Calendar_Play_Button);
        }
    }
}
