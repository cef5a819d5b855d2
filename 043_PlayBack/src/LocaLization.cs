/*
 * Supplies the display strings for the playback screens. The constructor fills every text with an
 * English default, and Create replaces any that a Language.inc file in the application directory
 * defines. Create reads that file's Playback page and rewrites its entries as a small XML document
 * whose element names are the entry ids. XmlSerializer then maps that document back onto a new
 * instance. If loading fails anywhere, the failure is traced and the English defaults are returned
 * instead.
 */
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace PlayBack
{
    /// <summary>
    /// Property names double as the keys of the language file. Renaming a property silently
    /// disconnects its translation and leaves the English default showing.
    /// </summary>
    public class LocaLization
    {
        public static LocaLization Create()
        {
            // The default instance is built first, so a missing file or any exception still yields
            // a usable object with all English texts.
            LocaLization ll = new LocaLization();
            try
            {
                // The file is looked up in the application's base directory, not in the current
                // working directory.
                string path = System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "Language.inc";

                // Without the file, the defaults are returned untouched.
                if (File.Exists(path))
                {
                    XmlReaderSettings readerSettings = new XmlReaderSettings();
                    // DTD processing is prohibited and no resolver is set, so reading the file
                    // cannot pull in external entities or other documents.
                    readerSettings.DtdProcessing = DtdProcessing.Prohibit;
                    readerSettings.XmlResolver = null;

                    XDocument doc;
                    // XDocument.Load reads the whole file into memory, so the file handle is
                    // released when this using block ends, before any further work.
                    using (XmlReader fileReader = XmlReader.Create(path, readerSettings))
                    {
                        doc = XDocument.Load(fileReader);
                    }
                    // Selects page elements whose id attribute is "Playback" under a root named
                    // languageSetting. Pages with other ids, or with no id at all, are ignored.
                    var selectedPage = from el in doc.Elements("languageSetting").Elements("page") where (string)el.Attribute("id") == "Playback" select el;

                    // The entries are staged as XML in memory because XmlSerializer reads only
                    // XML. The staging turns attribute-style entries (id, value) into the
                    // one-element-per-property shape the serializer binds to.
                    using (MemoryStream stream = new MemoryStream())
                    {

                        XmlWriterSettings xmlSettings = new XmlWriterSettings();
                        xmlSettings.Indent = true;
                        xmlSettings.OmitXmlDeclaration = false;

                        using (XmlWriter writer = XmlWriter.Create(stream))
                        {
                            // The root must be named LocaLization, the root name XmlSerializer
                            // expects for this type by default. Any other name makes Deserialize
                            // throw, and the defaults are kept.
                            writer.WriteStartElement("LocaLization");
                            foreach (var x in selectedPage.Elements())
                            {
                                // Each child entry becomes an element named by its id and holding
                                // its value. The id must be a valid XML name and matches a
                                // property only by exact, case-sensitive name. XmlSerializer skips
                                // elements that match no property.
                                writer.WriteElementString((string)x.Attribute("id"), (string)x.Attribute("value"));
                            }

                            writer.WriteEndElement();
                        }

                        // Disposing the writer at the end of its using block flushes everything
                        // into the stream. Rewinding then lets the reader start at the root
                        // element just written.
                        stream.Position = 0;

                        using (XmlReader reader = XmlReader.Create(stream))
                        {
                            // XmlSerializer creates the result through the parameterless
                            // constructor and sets only the properties that have elements. Every
                            // text the file does not mention therefore keeps its English default.
                            XmlSerializer serializer = new XmlSerializer(typeof(LocaLization));
                            ll = (LocaLization)serializer.Deserialize(reader);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any exception from reading, writing or deserializing lands here. Only its
                // message is traced, and ll still holds the default instance, so the caller never
                // sees the failure.
                System.Diagnostics.Trace.WriteLine(ex.Message);
            }

            return ll;
        }

        /// <summary>
        /// Fills each text with its English default. This is also the starting state XmlSerializer
        /// uses in Create before it overwrites the values the file provides.
        /// </summary>
        public LocaLization()
        {
            Timeline_Button_Backup_Tooltip = "Backup";
            Timeline_Button_Backup1_Tooltip = "Advanced Backup";
            Timeline_Button_Close_Tooltip = "Close";
            Timeline_Button_NextEvent_Tooltip = "Next Event";
            Timeline_Button_PreviousEvent_Tooltip = "Previous Event";
            Timeline_Button_PlayBack_Tooltip = "Play";
            Timeline_CheckBox_ShowAlarmEvent_Tooltip = "Alarm";
            Timeline_CheckBox_ShowMotionEvent_Tooltip = "Motion";
            Timeline_CheckBox_ShowManualEvent_Tooltip = "Manual";
            Timeline_Button_Close_Tooltip = "Close";
            Timeline_TextBlock_PostAlarm = "Post-Alarm(s): ";
            Timeline_TextBlock_PreAlarm = "Pre-Alarm(s): ";
            Timeline_SelectDevice_ListView_GridViewColumn_Channel = "CH";
            Timeline_SelectDevice_ListView_GridViewColumn_DeviceName = "Device Name";
            Timeline_SelectDevice_ListView_GridViewColumn_IPAddress = "IP Address";
            Timeline_Button_Fastfoward_Tooltip = "Fastfoward";
            Timeline_Button_Rewind_Tooltip = "Rewind";
            Timeline_ToogleButton_Play_Tooltip = "Play or Pause";
            Timeline_Button_HighQulityPlayback = "High Quality Playback";
            Timeline_Button_HighQulityPlayback1 = "High Quality Playback";
            Timeline_Text_Bookmark_Title = "Bookmark";
            Timeline_Bookmark_ListView_GridViewColumn_Name = "Name";
            Timeline_Bookmark_Image_DeleteBookbark_Tooltip = "Delete";
            Timeline_Bookmark_Button_AddBookmark_Tooltip = "Add Bookmark";
            Timeline_Bookmark_ListView_GridViewColumn_DeviceName = "Device Name";
            Timeline_Bookmark_ListView_GridViewColumn_Time = "Time";
            Timeline_TimelineControl_TimelineEvent_RecordTitle_Tooltip = "Record";
            Timeline_TimelineControl_TimelineEvent_AlarmTitle_Tooltip = "Alarm";
            Timeline_TimelineControl_TimelineEvent_MotionTitle_Tooltip = "Motion";
            Timeline_TimelineControl_TimelineEvent_ManualTitle_Tooltip = "IVS";
            Timeline_TimelineControl_TimelineEvent_RecordBeginTitle_Tooltip = "Begin :";
            Timeline_TimelineControl_TimelineEvent_RecordEndTitle_Tooltip = "End :";
            Timeline_SearchNextEventResultCaption = "Search Event Result";
            Timeline_SearchNextEventResultContent = "Could not find event";
            Timeline_SearchPreviousEventResultCaption = "Search Event Result";
            Timeline_SearchPreviousEventResultContent = "Could not find event";


            // Several screens have their own copy of the same words (Play, Rewind, Close). A
            // translation must give each id separately, because no text is derived from another.
            PlayBack_Button_Rewind_Tooltip = "Rewind";
            PlayBack_Button_Play_Tooltip = "Play";
            PlayBack_Button_FastFoward_Tooltip = "Fastfoward";
            PlayBack_Button_Snapshot_Tooltip = "Snapshot";
            PlayBack_Button_Close_Tooltip = "Close";
            PlayBack_Button_Zoom_Tooltip = "Partial zoom";
            PlayBack_Button_Pause_Tooltip = "Pause";
            PlayBack_Button_Play_Tooltip = "Play";

            Backup_Button_ClientPlay_Tooltip = "Play";
            Backup_Button_Dwonload_Tooltip = "Backup";
            Backup_Button_Close_Tooltip = "Close";
            Backup_TextBlcok_StartTime = "Start : ";
            Backup_TextBlcok_EndTime = "End : ";

            ClientPlayBack_Button_Play_Tooltip = "Play";
            ClientPlayBack_ToggleButton_clientplay_PlayPause_Tooltip = "Play or Pause";
            ClientPlayBack_Button_Rewind_Tooltip = "Rewind";
            ClientPlayBack_Button_Pause_Tooltip = "Pause";
            ClientPlayBack_Button_FastFoward_Tooltip = "Fastfoward";
            ClientPlayBack_Button_Snapshot_Tooltip = "Snapshot";
            ClientPlayBack_Button_Close_Tooltip = "Close";

            BackupingPlayBack_Button_Rewind_Tooltip = "Rewind";
            BackupingPlayBack_ToggleButton_Backuping_PlayPause_Tooltip = "Play or Pause";
            BackupingPlayBack_Button_Play_Tooltip = "Play";
            BackupingPlayBack_Button_Pause_Tooltip = "Pause";
            BackupingPlayBack_Button_FastFoward_Tooltip = "Fastfoward";
            BackupingPlayBack_Button_Snapshot_Tooltip = "Snapshot";
            BackupingPlayBack_Button_Close_Tooltip = "Close";
            BackupingPlayBack_Button_Zoom_Tooltip = "Partial zoom";
            BackupingPlayBack_Button_Cancel_Tooltip = "Cancel";
            backupingPlayBack_TextBlock_ETA_Tooltip = "Download Time Remaining";

            AdvanceBackup_Manual_GroupBox_Header_Name = "Manual Backup";
            AdvanceBackup__Manual_TextBlock_Start = "Start";
            AdvanceBackup_Manual_TextBlock_Stop = "Stop";
            AdvanceBackup_Manual_Button_Addtolist = "Add to list";

            AdvanceBackup_Event_GroupBox_Header_Name = "Event Backup";
            AdvanceBackup_Event_TextBlock_Filter = "Filter";
            AdvanceBackup_Event_TextBlock_PreAlarm = "Pre alarm(sec)";
            AdvanceBackup_Event_TextBlock_PostAlarm = "Post alarm(sec)";
            AdvanceBackup_Event_ListView_GridViewColumn_Time = "Time";
            AdvanceBackup_Event_ListView_GridViewColumn_Name = "Name";
            AdvanceBackup_Event_Button_BackupSelect = "Backup select";

            AdvanceBackup_BackupList_GroupBox_Header_Name = "Backup list";
            AdvanceBackup_BackupList_ListView_GridViewColumn_Begin = "Begin";
            AdvanceBackup_BackupList_ListView_GridViewColumn_End = "End";

        }

        /// <summary>
        /// All texts are plain auto properties that raise no change notification. Changing a text
        /// on an instance that is already bound does not refresh the screen; only binding to
        /// another instance shows new values.
        /// </summary>
        public string Timeline_Button_PlayBack_Tooltip { get; set; }
        public string Timeline_Button_PreviousEvent_Tooltip { get; set; }
        public string Timeline_Button_NextEvent_Tooltip { get; set; }

        public string Timeline_CheckBox_ShowMotionEvent_Tooltip { get; set; }
        public string Timeline_CheckBox_ShowAlarmEvent_Tooltip { get; set; }
        public string Timeline_CheckBox_ShowManualEvent_Tooltip { get; set; }

        public string Timeline_Button_Backup_Tooltip { get; set; }

        public string Timeline_Button_Backup1_Tooltip { get; set; }

        public string Timeline_Button_Close_Tooltip { get; set; }

        /// <summary>
        /// The English defaults for the pre- and post-alarm captions end with a colon and a space.
        /// A translation that omits them changes how the label reads next to what follows it.
        /// </summary>
        public string Timeline_TextBlock_PreAlarm { get; set; }
        public string Timeline_TextBlock_PostAlarm { get; set; }

        public string Timeline_Button_Fastfoward_Tooltip { get; set; }
        public string Timeline_Button_Rewind_Tooltip { get; set; }
        public string Timeline_ToogleButton_Play_Tooltip { get; set; }

        public string Timeline_SelectDevice_ListView_GridViewColumn_Channel { get; set; }
        public string Timeline_SelectDevice_ListView_GridViewColumn_DeviceName { get; set; }
        public string Timeline_SelectDevice_ListView_GridViewColumn_IPAddress { get; set; }

        public string Timeline_Button_HighQulityPlayback { get; set; }
        public string Timeline_Button_HighQulityPlayback1 { get; set; }

        public string Timeline_Text_Bookmark_Title { get; set; }

        public string Timeline_Bookmark_ListView_GridViewColumn_Name { get; set; }

        public string Timeline_Bookmark_Image_DeleteBookbark_Tooltip { get; set; }

        public string Timeline_Bookmark_Button_AddBookmark_Tooltip { get; set; }

        public string Timeline_Bookmark_ListView_GridViewColumn_DeviceName { get; set; }
        public string Timeline_Bookmark_ListView_GridViewColumn_Time { get; set; }


        public string Timeline_TimelineControl_TimelineEvent_RecordTitle_Tooltip { get; set; }
        public string Timeline_TimelineControl_TimelineEvent_AlarmTitle_Tooltip { get; set; }
        public string Timeline_TimelineControl_TimelineEvent_MotionTitle_Tooltip { get; set; }
        public string Timeline_TimelineControl_TimelineEvent_ManualTitle_Tooltip { get; set; }
        public string Timeline_TimelineControl_TimelineEvent_RecordBeginTitle_Tooltip { get; set; }
        public string Timeline_TimelineControl_TimelineEvent_RecordEndTitle_Tooltip { get; set; }

        public string Timeline_SearchNextEventResultCaption { get; set; }
        public string Timeline_SearchNextEventResultContent { get; set; }
        public string Timeline_SearchPreviousEventResultCaption { get; set; }
        public string Timeline_SearchPreviousEventResultContent { get; set; }
        

        public string PlayBack_Button_Rewind_Tooltip { get; set; }
        public string PlayBack_Button_Play_Tooltip { get; set; }
        public string PlayBack_Button_Pause_Tooltip { get; set; }
        public string PlayBack_Button_FastFoward_Tooltip { get; set; }
        public string PlayBack_Button_Snapshot_Tooltip { get; set; }
        public string PlayBack_Button_Close_Tooltip { get; set; }
        public string PlayBack_Button_Zoom_Tooltip { get; set; }


        /// <summary>
        /// ClientPlayBack and BackupingPlayBack texts are separate from the PlayBack ones, even
        /// where the English words match.
        /// </summary>
        public string ClientPlayBack_Button_Rewind_Tooltip { get; set; }
        public string ClientPlayBack_ToggleButton_clientplay_PlayPause_Tooltip { get; set; }
        public string ClientPlayBack_Button_Play_Tooltip { get; set; }
        public string ClientPlayBack_Button_Pause_Tooltip { get; set; }
        public string ClientPlayBack_Button_FastFoward_Tooltip { get; set; }
        public string ClientPlayBack_Button_Snapshot_Tooltip { get; set; }
        public string ClientPlayBack_Button_Close_Tooltip { get; set; }




        /// <summary>
        /// The Backup_ group has only five texts. Their default start and end captions also end
        /// with a colon and a space.
        /// </summary>
        public string Backup_Button_ClientPlay_Tooltip { get; set; }
        public string Backup_Button_Dwonload_Tooltip { get; set; }
        public string Backup_Button_Close_Tooltip { get; set; }
        public string Backup_TextBlcok_StartTime { get; set; }
        public string Backup_TextBlcok_EndTime { get; set; }

        public string BackupingPlayBack_Button_Rewind_Tooltip { get; set; }
        public string BackupingPlayBack_ToggleButton_Backuping_PlayPause_Tooltip { get; set; }
        public string BackupingPlayBack_Button_Play_Tooltip { get; set; }
        public string BackupingPlayBack_Button_Pause_Tooltip { get; set; }
        public string BackupingPlayBack_Button_FastFoward_Tooltip { get; set; }
        public string BackupingPlayBack_Button_Snapshot_Tooltip { get; set; }
        public string BackupingPlayBack_Button_Close_Tooltip { get; set; }
        public string BackupingPlayBack_Button_Zoom_Tooltip { get; set; }
        public string BackupingPlayBack_Button_Cancel_Tooltip { get; set; }
        public string backupingPlayBack_TextBlock_ETA_Tooltip { get; set; }




        /// <summary>
        /// These five texts get no default in the constructor. They stay null unless the Playback
        /// page defines ids with exactly these names.
        /// </summary>
        public string Timeline_MelvarelDownloadbackup_ListView_GridViewColumn_Time { get; set; }
        public string Timeline_MelvarelDownloadbackup_ListView_GridViewColumn_Name { get; set; }
        public string Timeline_MelvarelDownloadbackup_ListView_GridViewColumn_Size { get; set; }
        public string Timeline_MelvarelDownloadbackup_QImageToogleButton_PlayPause_Tooltip { get; set; }
        public string Timeline_MelvarelDownloadbackup_QImageButton_Close_Tooltip { get; set; }

        /// <summary>
        /// The AdvanceBackup texts use ids with a doubled underscore in one case
        /// (AdvanceBackup__Manual_TextBlock_Start). The language file must spell it the same way to
        /// replace the default.
        /// </summary>
        public string AdvanceBackup_Manual_GroupBox_Header_Name { get; set; }
        public string AdvanceBackup__Manual_TextBlock_Start { get; set; }
        public string AdvanceBackup_Manual_TextBlock_Stop { get; set; }
        public string AdvanceBackup_Manual_Button_Addtolist { get; set; }
        public string AdvanceBackup_Event_GroupBox_Header_Name { get; set; }
        public string AdvanceBackup_Event_TextBlock_Filter { get; set; }
        public string AdvanceBackup_Event_TextBlock_PreAlarm { get; set; }
        public string AdvanceBackup_Event_TextBlock_PostAlarm { get; set; }
        public string AdvanceBackup_Event_ListView_GridViewColumn_Time { get; set; }
        public string AdvanceBackup_Event_ListView_GridViewColumn_Name { get; set; }
        public string AdvanceBackup_Event_Button_BackupSelect { get; set; }
        public string AdvanceBackup_BackupList_GroupBox_Header_Name { get; set; }
        public string AdvanceBackup_BackupList_ListView_GridViewColumn_Begin { get; set; }
        public string AdvanceBackup_BackupList_ListView_GridViewColumn_End { get; set; }

    }
}
