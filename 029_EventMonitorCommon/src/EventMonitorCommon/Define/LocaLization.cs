/*
 * Holds the event monitor's interface strings and loads translations for them. Create reads
 * Language.inc from the application base directory, writes the entries of its EventMonitor page to
 * EventMonitor.xml as one element per string, then deserializes that file back into a
 * LocaLization. The constructor sets English defaults, which remain for any string the file does
 * not supply and for the whole object when loading fails.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;

namespace EventMonitorCommon.Define
{
    public class LocaLization
    {
        public static LocaLization Create()
        {
            LocaLization instance = new LocaLization();
            try
            {
                string langFile = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "Language.inc";
                if (File.Exists(langFile))
                {
                    var loadDoc = XDocument.Load(langFile);
                    // Selects page elements with id EventMonitor directly under the
                    // languageSetting root; query1.Elements() then yields their children, each
                    // expected to carry id and value attributes.
                    var query1 = from el in loadDoc.Elements("languageSetting").Elements("page")
                                 where ((string)el.Attribute("id") == "EventMonitor")
                                 select el;
                    XmlWriterSettings settings = new XmlWriterSettings();
                    settings.Indent = true;
                    settings.OmitXmlDeclaration = false;
                    // EventMonitor.xml is a relative path, so it is written and read in the
                    // current working directory, which may differ from the application base used
                    // for Language.inc.
                    using (XmlWriter writer = XmlWriter.Create("EventMonitor.xml", settings))
                    {
                        writer.WriteStartElement("LocaLization");
                        foreach (XElement xe in query1.Elements())
                        {
                            // The id attribute becomes the element name and must match a property
                            // name exactly to be applied; an entry with id
                            // EventMonitor_Playback_TextBlock_Speed_Text and value X sets that
                            // property to X. Elements with other names set no property.
                            writer.WriteElementString((string)xe.Attribute("id"), (string)xe.Attribute("value"));
                        }
                        writer.WriteEndElement();
                    }

                    // The root element name LocaLization matches the class name, which
                    // XmlSerializer expects by default; the serializer builds the object through
                    // the parameterless constructor, so defaults stay for elements that are
                    // absent.
                    XmlSerializer xs = new XmlSerializer(typeof(LocaLization));
                    using (StreamReader sr = new StreamReader("EventMonitor.xml"))
                    {
                        instance = (LocaLization)xs.Deserialize(sr);
                    }

                }
            }
            catch (Exception ex)
            {
                // Failures are only traced; instance is replaced only after a successful
                // deserialize, so on any error the caller gets the defaults.
                Trace.WriteLine(ex.Message);
            }

            return instance;
        }

        public LocaLization()
        {
            EventMonitor_EventCell_TextBock_BuildName_Text = "Build";
            EventMonitor_EventCell_TextBock_FloorName_Text = "Floor";
            EventMonitor_EventCell_TextBock_AreaName_Text = "Area";
            EventMonitor_EventCell_TextBock_EventName_Text = "Name";
            EventMonitor_EventCell_TextBock_DeviceName_Text = "Camera";
            EventMonitor_EventCell_TextBock_Time_Text = "Time";
            EventMonitor_EventCell_TextBock_NoSnapshot_Text = "No snapshot";
            EventMonitor_Playback_TextBlock_Speed_Text = "Speed";
            EventMonitor_Playback_QImageButton_Rewind_Tooltip = "Rewind";
            EventMonitor_Playback_QImageButton_PlayPause_Tooltip = "Play or Pause";
            EventMonitor_Playback_QImageButton_Forward_Tooltip = "Forward";
            EventMonitor_Playback_QImageButton_Close_Tooltip = "Close";
        }

        public string EventMonitor_EventCell_TextBock_BuildName_Text { set; get; }
        public string EventMonitor_EventCell_TextBock_FloorName_Text { set; get; }
        public string EventMonitor_EventCell_TextBock_AreaName_Text { set; get; }
        public string EventMonitor_EventCell_TextBock_EventName_Text { set; get; }
        public string EventMonitor_EventCell_TextBock_DeviceName_Text { set; get; }
        public string EventMonitor_EventCell_TextBock_Time_Text { set; get; }
        public string EventMonitor_EventCell_TextBock_NoSnapshot_Text { set; get; }
        public string EventMonitor_Playback_QImageButton_Rewind_Tooltip { set; get; }
        public string EventMonitor_Playback_QImageButton_PlayPause_Tooltip { set; get; }
        public string EventMonitor_Playback_QImageButton_Forward_Tooltip { set; get; }
        public string EventMonitor_Playback_TextBlock_Speed_Text { set; get; }
        public string EventMonitor_Playback_QImageButton_Close_Tooltip { set; get; }
    }
}
