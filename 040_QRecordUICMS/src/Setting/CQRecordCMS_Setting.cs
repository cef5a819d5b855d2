namespace QRecordUI_CMS.Setting
{
    /// <summary>
    /// The recording screen's own settings, kept as XML in RecordCMS_Setting.txt in the working folder (written with
    /// these defaults when missing).
    /// </summary>
    public class CQRecordCMS_Setting
    {
        /// <summary>Start recording every camera when the screen first loads its cameras.</summary>
        public bool IsFirstOpen_AutoRecord { get; set; }
    }
}
