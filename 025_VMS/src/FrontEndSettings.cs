using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using DataAccessLibrary;

namespace VMS
{
    /// <summary>
    /// What the front end keeps between runs, as XML beside CMS.exe (CMS_Setting.xml): the last user and the
    /// auto-login with the password (encrypted with the CMS's DataAccessLibrary.Security), the language, whether the
    /// tutorial was seen, the cameras on the new PTZ version, the devices whose login prompt was declined for good, and
    /// the system and Plus settings (SysConfigNew, PlusConfiguration).
    /// </summary>
    public class FrontEndSettings
    {
        public const string FileName = "CMS_Setting.xml";

        public string LastUser { get; set; }
        public bool AutoLogin { get; set; }
        public string Password { get; set; }
        public string Language { get; set; }
        public bool TutorialSeen { get; set; }
        public List<int> NewPtzVersion { get; set; }
        public List<int> NeverPrompt { get; set; }
        public SysConfigNew SysConfig { get; set; }
        public PlusConfiguration PlusConfig { get; set; }

        public FrontEndSettings()
        {
            LastUser = "";
            Password = "";
            Language = "English";
            NewPtzVersion = new List<int>();
            NeverPrompt = new List<int>();
            SysConfig = new SysConfigNew();
            PlusConfig = new PlusConfiguration();
        }

        [XmlIgnore]
        public string PlainPassword
        {
            get { return new Security().Decrypt(Password); }
            set { Password = new Security().Encrypt(value); }
        }

        /// <summary>
        /// The settings of the file; the defaults when it is missing or unreadable.
        /// </summary>
        public static FrontEndSettings Load(string path)
        {
            try
            {
                using (FileStream stream = File.OpenRead(path))
                    return (FrontEndSettings)new XmlSerializer(typeof(FrontEndSettings)).Deserialize(stream);
            }
            catch (Exception)
            {
                return new FrontEndSettings();
            }
        }

        public void Save(string path)
        {
            using (FileStream stream = File.Create(path))
                new XmlSerializer(typeof(FrontEndSettings)).Serialize(stream, this);
        }
    }
}
