/*
 * Loads the user-interface strings for the playback window from a Language.inc XML file in the
 * application folder, falling back to built-in English text. Create takes the entries of the page
 * whose id is MultiPlayback and rewrites each one as an element named after its id and holding its
 * value. XmlSerializer then maps those elements onto the matching string properties. Because the
 * serializer starts from the constructor's defaults, any property with no entry in the file keeps
 * its English text, and a missing file or any failure yields a plain default instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.Diagnostics;

namespace MultiPlayBack
{
    public class Language
    {
        /// <summary>
        /// Returns a filled instance and never throws, since every exception is caught, written to
        /// Trace and answered with defaults.
        /// </summary>
        public static Language Create()
        {
            try
            {
                string filename = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "Language.inc";

                if (File.Exists(filename))
                {
                    XDocument xelem = XDocument.Load(filename);
                    // Expects a root languageSetting element holding page elements, and takes the
                    // direct children of the matching page as the entries. If no page matches, the
                    // sequence is empty and every property keeps its default.
                    var xaiTag = xelem.Elements("languageSetting").Elements("page").Where(el => (string)el.Attribute("id") == "MultiPlayback").Elements();

                    // The rebuilt XML lives only in memory; nothing is written back to disk.
                    using (var memStream = new MemoryStream())
                    {

                        var settings = new XmlWriterSettings();
                        settings.Indent = true;
                        settings.OmitXmlDeclaration = false;

                        // For example, an entry with id PlayControl_Button_Content_Play and value
                        // Play is written as an element of that name with the text Play, under a
                        // root element named Language, which is the root name XmlSerializer
                        // expects for this class by default.
                        using (var writer = XmlWriter.Create(memStream))
                        {
                            writer.WriteStartElement("Language");

                            foreach (XElement xdata in xaiTag)
                            {
                                // An entry with no id attribute gives a null element name, which
                                // makes the writer throw and sends Create to the default instance;
                                // ids must also be valid XML names.
                                writer.WriteElementString((string)xdata.Attribute("id"), (string)xdata.Attribute("value"));
                            }

                            writer.WriteEndElement();
                        }

                        // The writer's using block has already closed and flushed it, but the
                        // stream position still sits at the end after writing, so without
                        // rewinding the reader would find no document.
                        memStream.Position = 0;
                        using (XmlReader reader = XmlReader.Create(memStream))
                        {
                            XmlSerializer st = new XmlSerializer(typeof(Language));
                            // Elements whose names match no property are skipped by the
                            // deserializer, so unknown ids in the file are ignored.
                            Language DeSer = (Language)st.Deserialize(reader);

                            return DeSer;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
            }

            // Reached when the file is missing or any step above threw.
            return new Language();
        }

        /// <summary>
        /// Sets the English defaults that stay in place for every string the language file does not
        /// supply.
        /// </summary>
        protected Language()
        {
            DeviceList_RadioButtonButton_Content_Device = "Device";
            DeviceList_RadioButtonButton_Content_Export = "Export";
            DeviceList_Button_Content_StartPlayback = "Start Playback";
            DeviceList_ListView_GridViewColumn_Header_CH = "CH";
            DeviceList_ListView_GridViewColumn_Header_DeviceName = "DeviceName";
            DeviceList_ListView_GridViewColumn_Header_IP = "IP";
            DeviceList_ListView_GridViewColumn_Header_Port = "Port";

            PlayControl_Button_Content_Rewind = "Rewind";
            PlayControl_Button_Content_Fast = "Fast";
            PlayControl_Button_Content_Stop = "Stop";
            PlayControl_Button_Content_Play = "Play";
            PlayControl_Button_Content_Pause = "Pause";
            PlayControl_Button_Content_Fast = "Fast";
            PlayControl_Button_Content_Slow = "Slow";

            WindowExport_Button_Content_Cancel = "Cancel";
            WindowExport_Button_Content_StartExport = "Start Export";

            WindowExport_TextBlock_Text_ExportFolderName = "Output Folder Name:";
            WindowExport_TextBlock_Text_ExportDirectory = "Output Directory:";
            WindowExport_TextBlock_Text_ExportFormat = "Output Format:";
            WindowExport_TextBlock_Text_ExportResolution = "Output Resolution:";
            WindowExport_TextBlock_Text_ExportDevices = "Device List";
            WindowExport_Devices_ListView_GridViewColumn_Header_CH = "CH";
            WindowExport_Devices_ListView_GridViewColumn_Header_DeviceName = "DeviceName";
            WindowExport_Devices_ListView_GridViewColumn_Header_IP = "IP";
            WindowExport_Devices_ListView_GridViewColumn_Header_Port = "Port";
            WindowExport_Devices_ListView_GridViewColumn_Header_Channel = "Channel";
            WindowExport_Devices_ListViewItemContainer_NoRecordData = "No record data at select range";
            WindowExport_Devices_ListViewItemContainer_NoPermission = "No premission can backup";

            MilestoneBar_MenuItem_GotoTime = "Go to time";
            MilestoneBar_MenuItem_PlaySelectRange = "Play Select";
            MilestoneBar_MenuItem_SelectTimeMode = "Show Select";
            MilestoneBar_MenuItem_ExportSelectRange = "Export Select";

            MilestoneBar_Device1 = "Totoal Device";

            MilestoneBar_Scale_5min = "5 min";
            MilestoneBar_Scale_10min = "10 min";
            MilestoneBar_Scale_30min = "30 min";
            MilestoneBar_Scale_1Hour = "1 Hour";
            MilestoneBar_Scale_2Hour = "2 Hour";
            MilestoneBar_Scale_4Hour = "4 Hour";

            // The Left and Right selection labels are separate properties, so a language file can
            // word the two readouts differently.
            MilestoneBar_SelectionBeginLeft = "Begin:";
            MilestoneBar_SelectionEndLeft = "End:";
            MilestoneBar_SelectionDurationLeft = "Duration:";

            MilestoneBar_SelectionBeginRight = "Begin:";
            MilestoneBar_SelectionEndRight = "End:";
            MilestoneBar_SelectionDurationRight = "Duration:";
        }

        /// <summary>
        /// Each property name is also the id that a Language.inc entry must use to override it.
        /// </summary>
        public string DeviceList_RadioButtonButton_Content_Device { get; set; } 
        public string DeviceList_RadioButtonButton_Content_Export { get; set; } 
        public string DeviceList_Button_Content_StartPlayback { get; set; } 
        public string DeviceList_ListView_GridViewColumn_Header_CH { get; set; } 
        public string DeviceList_ListView_GridViewColumn_Header_DeviceName { get; set; } 
        public string DeviceList_ListView_GridViewColumn_Header_IP { get; set; } 
        public string DeviceList_ListView_GridViewColumn_Header_Port { get; set; } 
       
        public string PlayControl_Button_Content_Rewind { get; set; } 
        public string PlayControl_Button_Content_Slow { get; set; } 
        public string PlayControl_Button_Content_Stop { get; set; } 
        public string PlayControl_Button_Content_Play { get; set; } 
        public string PlayControl_Button_Content_Pause { get; set; } 
        public string PlayControl_Button_Content_Fast { get; set; } 
       
        public string WindowExport_Button_Content_Cancel { get; set; } 
        public string WindowExport_Button_Content_StartExport { get; set; } 
       
        public string WindowExport_TextBlock_Text_ExportFolderName { get; set; } 
        public string WindowExport_TextBlock_Text_ExportDirectory { get; set; } 
        public string WindowExport_TextBlock_Text_ExportFormat { get; set; } 
        public string WindowExport_TextBlock_Text_ExportResolution { get; set; } 
        public string WindowExport_TextBlock_Text_ExportDevices { get; set; } 
        public string WindowExport_Devices_ListView_GridViewColumn_Header_CH { get; set; } 
        public string WindowExport_Devices_ListView_GridViewColumn_Header_DeviceName { get; set; } 
        public string WindowExport_Devices_ListView_GridViewColumn_Header_IP { get; set; } 
        public string WindowExport_Devices_ListView_GridViewColumn_Header_Port { get; set; } 
        public string WindowExport_Devices_ListView_GridViewColumn_Header_Channel { get; set; } 
        public string WindowExport_Devices_ListViewItemContainer_NoRecordData { get; set; } 
        public string WindowExport_Devices_ListViewItemContainer_NoPermission { get; set; } 
       
        public string MilestoneBar_MenuItem_GotoTime { get; set; } 
        public string MilestoneBar_MenuItem_PlaySelectRange { get; set; } 
        public string MilestoneBar_MenuItem_SelectTimeMode { get; set; } 
        public string MilestoneBar_MenuItem_ExportSelectRange { get; set; } 
        public string MilestoneBar_Device1 { get; set; } 
       
        public string MilestoneBar_Scale_5min { get; set; } 
        public string MilestoneBar_Scale_10min { get; set; } 
        public string MilestoneBar_Scale_30min { get; set; } 
        public string MilestoneBar_Scale_1Hour { get; set; } 
        public string MilestoneBar_Scale_2Hour { get; set; } 
        public string MilestoneBar_Scale_4Hour { get; set; } 
       
        public string MilestoneBar_SelectionBeginLeft { get; set; } 
        public string MilestoneBar_SelectionEndLeft { get; set; } 
        public string MilestoneBar_SelectionDurationLeft { get; set; }
       
        public string MilestoneBar_SelectionBeginRight { get; set; } 
        public string MilestoneBar_SelectionEndRight { get; set; } 
        public string MilestoneBar_SelectionDurationRight { get; set; }
    }
}
