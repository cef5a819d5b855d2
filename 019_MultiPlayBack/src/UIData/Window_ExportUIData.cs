/*
 * Holds the export window's bindable settings, seeded with the shared Language, a folder name
 * stamped with the creation time, and the user's desktop as the save path. The window writes
 * format, resolution and path into it when the user clicks. Only FolderName and SavePath raise
 * PropertyChanged; the other properties are plain auto-properties.
 */
using System;
using System.Collections.ObjectModel;
using MultiPlayBack.Define;
using MultiPlayBackCommon.Define;
using System.ComponentModel;

namespace MultiPlayBack.UIData
{
    public class Window_ExportUIData: INotifyPropertyChanged
    {
        #region Member
        private string m_FolderName;
        private string m_SavePath;
        
        #endregion


        #region Constructor
        public Window_ExportUIData(Language lang)
        {
            Lang = lang;
            // HH is a 24-hour clock, so the name sorts by time; the stamp is fixed when the object
            // is built, not when the export runs.
            m_FolderName = "Export " + DateTime.Now.ToString("yyyyMMdd_HHmmss");
            // DesktopDirectory is the current user's desktop folder on disk.
            m_SavePath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            DeviceList = new ObservableCollection<IPDeviceItemExport>();
        } 
        #endregion

        #region Property
        public Language Lang { get; set; }
        /// <summary>
        /// Both enums start at their zero value until a radio button click sets them, and neither
        /// raises a change notification.
        /// </summary>
        public ExportData.ExportResolutions ExportResolution { get; set; }
        public ExportData.ExportFormats ExportFormat { get; set; }
        public string FolderName
        {
            get { return m_FolderName; }
            set { m_FolderName = value; Update("FolderName"); }
        }
        public string SavePath
        {
            get { return m_SavePath; }
            set { m_SavePath = value; Update("SavePath"); }
        }
        public ObservableCollection<IPDeviceItemExport> DeviceList { get; set; }
        #endregion
        #region Event Handler
        /// <summary>
        /// Event Handler
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Update property value
        /// </summary>
        /// <param name="name">property name</param>
        private void Update(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
        #endregion
 
    }
}
