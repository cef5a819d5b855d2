/*
 * Loads display strings for joystick function types from Language.inc in the application folder,
 * falling back to built-in English defaults. Create takes the children of the page whose id is
 * Joystick, rewrites each as an element named by its id attribute holding its value attribute, and
 * deserializes that generated XML into a Language object.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace JoystickProcess
{
  public class Language
  {
    public static Language Create()
    {
      try
      {
        string path = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "Language.inc";
        if (File.Exists(path))
        {
          XDocument doc = XDocument.Load(path);
          // A child's id must match a property name for XmlSerializer to set it; elements that
          // match no property are skipped rather than treated as errors.
          var lst = (from el in doc.Elements("languageSetting").Elements("page")
                    where (string)el.Attribute("id") == "Joystick"
                    select el).Elements();

          using (MemoryStream stream = new MemoryStream())
          {
            System.Xml.XmlWriterSettings setting = new System.Xml.XmlWriterSettings();
            setting.Indent = true;
            setting.OmitXmlDeclaration = false;
            using (var writer = System.Xml.XmlWriter.Create(stream))
            {
              writer.WriteStartElement("Language");
              //項目ごとの変換
              foreach (XElement el in lst)
              {
                // For example, an entry with id FunctionType_Group and value G: is written as an
                // element named FunctionType_Group containing G:.
                writer.WriteElementString((string)el.Attribute("id"), (string)el.Attribute("value"));
              }
              writer.WriteEndElement();
            }
            // Rewinds the buffer so the reader starts at the Language root that was just written.
            stream.Position = 0;
            using (var reader = System.Xml.XmlReader.Create(stream))
            {
              XmlSerializer serializer = new XmlSerializer(typeof(Language));
              Language res = (Language)serializer.Deserialize(reader);

              return res;
            }
          }
        }
      }
      catch (Exception ex)
      {
				System.Diagnostics.Trace.WriteLine(ex.Message);
      }
      // Reached when the file is missing or any step above throws, so callers always get an object
      // holding the constructor's defaults.
      return new Language();
    }

    protected Language()
    {
      //デフォルト値
      FunctionType_Channel = "Channel: ";
      FunctionType_Group = "Group: ";
      FunctionType_Cruise = "Cruise: ";
      FunctionType_Screen = "Screen: ";
      FunctionType_Preset = "Preset: ";
      FunctionType_Sequence = "Sequence: ";
      FunctionType_AutoPan = "AutoPan";
    }
    //項目
    public string FunctionType_Channel { get; set; }
    public string FunctionType_Group { get; set; }
    public string FunctionType_Cruise { get; set; }
    public string FunctionType_Screen { get; set; }
    public string FunctionType_Preset { get; set; }
    public string FunctionType_Sequence { get; set; }
    public string FunctionType_AutoPan { get; set; }
  }
}
