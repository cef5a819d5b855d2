/*
 * Supplies the user-interface strings for the playback screens. The constructor sets English
 * defaults, and a Language.inc file in the application folder can override them. Create reads the
 * file's entries, rewrites them into an in-memory XML document shaped like this class, and
 * deserializes it with XmlSerializer, so each entry lands on the property of the same name. A
 * missing file or any exception during loading gives a plain default instance instead. The
 * properties are simple get/set strings grouped by screen: device list, play controls, export
 * window and milestone bar.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Diagnostics;

namespace MultiPlayBack
{
	public class Language
	{

        /// <summary>
        /// Builds a Language from Language.inc or falls back to defaults. Exceptions during loading
        /// are caught and traced rather than passed to the caller.
        /// </summary>
        public static Language Create()
        {
            try
            {
                // The file is looked up in the application's base directory, not the current
                // working directory.
                string path = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "Language.inc";
                if (File.Exists(path))
                {
                    // Only the entries of the page under the languageSetting root whose id
                    // attribute is "MultiPlayback" are used. Other pages are ignored, and no match
                    // gives an empty Language element.
                    var pageNodes = XDocument.Load(path).Elements("languageSetting").Elements("page").Where(el => (string)el.Attribute("id") == "MultiPlayback").Elements();
                    using (var ms = new MemoryStream())
                    {
                        var settings = new XmlWriterSettings { Indent = true, OmitXmlDeclaration = false };
                        // Disposing the writer at the end of this block flushes its buffered
                        // output into ms before the stream is read below.
                        using (var writer = XmlWriter.Create(ms))
                        {
                            writer.WriteStartElement("Language");
                            foreach (var node in pageNodes)
                            {
                                // Each entry becomes one child element, named by its id
                                // attribute and holding its value attribute. Only names that equal
                                // a property name are picked up; XmlSerializer skips unknown
                                // elements by default.
                                writer.WriteElementString((string)node.Attribute("id"), (string)node.Attribute("value"));
                            }

                            writer.WriteEndElement();
                        }

                        // Rewinds the stream that was just written. Without this the reader would
                        // start at the end, deserialization would throw, and Create would fall
                        // back to defaults.
                        ms.Position = 0;
                        using (var reader = XmlReader.Create(ms))
                        {
                            // The root element is named Language to match this class, so the
                            // serializer accepts it. Properties with no matching element keep the
                            // values the constructor set.
                            XmlSerializer ser = new XmlSerializer(typeof(Language));


                            Language ret = (Language)ser.Deserialize(reader);

                            return ret;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }
            // Reached when the file is missing or loading failed. This instance carries only the
            // constructor's defaults.
            return new Language();
        }

		/// <summary>
		/// Protected, so code outside the class and its subclasses gets instances through Create.
		/// Each value here is an English fallback, used until Language.inc supplies a replacement
		/// under the same property name.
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

			// The left and right selection labels start with the same text, but they are separate
			// properties, so a language file can word each side differently.
			MilestoneBar_SelectionBeginLeft = "Begin:";
			MilestoneBar_SelectionEndLeft = "End:";
			MilestoneBar_SelectionDurationLeft = "Duration:";
			MilestoneBar_SelectionBeginRight = "Begin:";
			MilestoneBar_SelectionEndRight = "End:";
			MilestoneBar_SelectionDurationRight = "Duration:";
		}
		#region Property		
		#region DeviceList
		/// <summary>
		/// Property names double as entry ids in Language.inc. An id must match a name exactly,
		/// including case, for its text to be used, so renaming a property changes the id the file
		/// must use.
		/// </summary>
		public string DeviceList_RadioButtonButton_Content_Device
		{
			get;
			set;
		}

		public string DeviceList_RadioButtonButton_Content_Export
		{
			get;
			set;
		}

		public string DeviceList_Button_Content_StartPlayback
		{
			get;
			set;
		}


		public string DeviceList_ListView_GridViewColumn_Header_CH
		{
			get;
			set;
		}

		public string DeviceList_ListView_GridViewColumn_Header_DeviceName
		{
			get;
			set;
		}

		public string DeviceList_ListView_GridViewColumn_Header_IP
		{
			get;
			set;
		}

		public string DeviceList_ListView_GridViewColumn_Header_Port
		{
			get;
			set;
		}
		#endregion


		#region PlayContrl
		/// <summary>
		/// Playback button captions; each one is overridden only by an entry whose id is the exact
		/// property name.
		/// </summary>
		public string PlayControl_Button_Content_Rewind
		{
			get;
			set;
		}

		public string PlayControl_Button_Content_Slow
		{
			get;
			set;
		}

		public string PlayControl_Button_Content_Stop
		{
			get;
			set;
		}

		public string PlayControl_Button_Content_Play
		{
			get;
			set;
		}

		public string PlayControl_Button_Content_Pause
		{
			get;
			set;
		}

		public string PlayControl_Button_Content_Fast
		{
			get;
			set;
		}
		#endregion

		#region WindowExport
		/// <summary>
		/// Export window texts, including column headers and two per-device messages, each
		/// overridable by its property name.
		/// </summary>
		public string WindowExport_Button_Content_Cancel
		{
			get;
			set;
		}
		public string WindowExport_Button_Content_StartExport
		{
			get;
			set;
		}

		public string WindowExport_TextBlock_Text_ExportFolderName
		{
			get;
			set;
		}
		public string WindowExport_TextBlock_Text_ExportDirectory
		{
			get;
			set;
		}
		public string WindowExport_TextBlock_Text_ExportFormat
		{
			get;
			set;
		}
		public string WindowExport_TextBlock_Text_ExportResolution
		{
			get;
			set;
		}
		public string WindowExport_TextBlock_Text_ExportDevices
		{
			get;
			set;
		}

		public string WindowExport_Devices_ListView_GridViewColumn_Header_CH
		{
			get;
			set;
		}
		public string WindowExport_Devices_ListView_GridViewColumn_Header_DeviceName
		{
			get;
			set;
		}
		public string WindowExport_Devices_ListView_GridViewColumn_Header_IP
		{
			get;
			set;
		}
		public string WindowExport_Devices_ListView_GridViewColumn_Header_Port
		{
			get;
			set;
		}
		public string WindowExport_Devices_ListView_GridViewColumn_Header_Channel
		{
			get;
			set;
		}
		public string WindowExport_Devices_ListViewItemContainer_NoRecordData
		{
			get;
			set;
		}
		public string WindowExport_Devices_ListViewItemContainer_NoPermission
		{
			get;
			set;
		}
		#endregion


		#region MilestoneBar
		/// <summary>
		/// Milestone bar texts: menu items, the device count label, the scale names and the
		/// selection readouts.
		/// </summary>
		public string MilestoneBar_MenuItem_GotoTime
		{
			get;
			set;
		}
		public string MilestoneBar_MenuItem_PlaySelectRange
		{
			get;
			set;
		}
		public string MilestoneBar_MenuItem_SelectTimeMode
		{
			get;
			set;
		}
		public string MilestoneBar_MenuItem_ExportSelectRange
		{
			get;
			set;
		}

		public string MilestoneBar_Device1
		{
			get;
			set;
		}

		public string MilestoneBar_Scale_5min
		{
			get;
			set;
		}


		public string MilestoneBar_Scale_10min
		{
			get;
			set;
		}

		public string MilestoneBar_Scale_30min
		{
			get;
			set;
		}

		public string MilestoneBar_Scale_1Hour
		{
			get;
			set;
		}

		public string MilestoneBar_Scale_2Hour
		{
			get;
			set;
		}

		public string MilestoneBar_Scale_4Hour
		{
			get;
			set;
		}

		public string MilestoneBar_SelectionBeginLeft
		{
			get;
			set;
		}
		public string MilestoneBar_SelectionEndLeft
		{
			get;
			set;
		}
		public string MilestoneBar_SelectionDurationLeft
		{
			get;
			set;
		}
		/// <summary>
		/// Right-side counterparts of the three Left labels above; each can be overridden on its
		/// own.
		/// </summary>
		public string MilestoneBar_SelectionBeginRight
		{
			get;
			set;
		}
		public string MilestoneBar_SelectionEndRight
		{
			get;
			set;
		}
		public string MilestoneBar_SelectionDurationRight
		{
			get;
			set;
		}
		#endregion
		#endregion
	}
}
