/*
 * Holds the texts of the playback windows as string properties, each given an English default by
 * the constructor. FromFile reads a per-language CSV of Name,Value rows and copies each value onto
 * the property whose name matches the first column, leaving the others at their defaults; any
 * problem still yields a usable object. BuildDefault goes the other way and writes one Name,Value
 * line per property. Passing it a fresh instance produces a template in the format FromFile reads.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace QEagleEyesPlayback.Lang
{
    /// <summary>
    /// Property names are the keys of the language file, so renaming a property breaks the match
    /// with existing CSV files. Every public property is a string, which FromFile relies on when it
    /// assigns raw text by reflection.
    /// </summary>
    public class CQLanguage
    {
        /// <summary>
        /// 小時
        /// </summary>
        public string AllinOne_Hour_Radio { get; set; }

        /// <summary>
        /// 分
        /// </summary>
        public string AllinOne_Min_Radio { get; set; }

        /// <summary>
        /// 备份视窗标题
        /// </summary>
        public string AllinOne_Backup_Caption_Childwindow { get; set; }

        /// <summary>
        /// 开始
        /// </summary>
        public string AllinOne_Backup_Start_TextBlock { get; set; }

        /// <summary>
        /// 结束
        /// </summary>
        public string AllinOne_Backup_End_TextBlock { get; set; }

        /// <summary>
        /// 保存位置
        /// </summary>
        public string AllinOne_Backup_Save_TextBlock { get; set; }

        /// <summary>
        /// 备份按钮
        /// </summary>
        public string AllinOne_Backup_Start_Button { get; set; }

        /// <summary>
        /// 结束按钮
        /// </summary>
        public string AllinOne_Backup_Stop_Button { get; set; }

        /// <summary>
        /// 搜尋
        /// </summary>
        public string DeviceList_Search_Button { get; set; }

        /// <summary>
        /// 网址
        /// </summary>
        public string DeviceList_Address_ListView { get; set; }

        /// <summary>
        /// 裝置名稱
        /// </summary>
        public string DeviceList_Name_ListView { get; set; }

        /// <summary>
        /// 月曆
        /// </summary>
        public string DeviceList_Calendar_Button { get; set; }

        /// <summary>
        /// 清單
        /// </summary>
        public string DeviceList_List_Button { get; set; }

        /// <summary>
        /// 綜合回放
        /// </summary>
        public string DeviceList_AllinOnePlayback_Button { get; set; }

        /// <summary>
        /// 備份代辦清單
        /// </summary>
        public string DeviceList_BackupList_Button { get; set; }

        /// <summary>
        /// 頻道(月曆視窗)
        /// </summary>
        public string Calendar_CH_Button { get; set; }

        /// <summary>
        /// 小時
        /// </summary>
        public string Calendar_Hour_Button { get; set; }

        /// <summary>
        /// 分
        /// </summary>
        public string Calendar_Min_Button { get; set; }

        /// <summary>
        /// 備份
        /// </summary>
        public string Calendar_Backup_Button { get; set; }

        /// <summary>
        /// 播放
        /// </summary>
        public string Calendar_Play_Button { get; set; }

        /// <summary>
        /// 取消
        /// </summary>
        public string Calendar_Cancel_Button { get; set; }

        /// <summary>
        /// 備份視窗標題
        /// </summary>
        public string Backup_Caption_ChildWindow { get; set; }

        /// <summary>
        /// 開始日期
        /// </summary>
        public string Backup_Begin_TextBlock { get; set; }

        /// <summary>
        /// 結束日期
        /// </summary>
        public string Backup_End_TextBlock { get; set; }

        /// <summary>
        /// 高解析
        /// </summary>
        public string Backup_HighRes_Radio { get; set; }

        /// <summary>
        /// 低解析
        /// </summary>
        public string Backup_LowRes_Radio { get; set; }

        /// <summary>
        /// 備份
        /// </summary>
        public string Backup_Backup_Button { get; set; }

        /// <summary>
        /// 高解析
        /// </summary>
        public string EventList_HighRes_Radio { get; set; }

        /// <summary>
        /// 低解析
        /// </summary>
        public string EventList_LowRes_Radio { get; set; }

        /// <summary>
        /// 事前時間
        /// </summary>
        public string EventList_PreAlram_TextBlock { get; set; }

        /// <summary>
        /// 事後時間
        /// </summary>
        public string EventList_PostAlram_TextBlock { get; set; }

        /// <summary>
        /// 事件錄影
        /// </summary>
        public string EventList_EventRecord_Radio { get; set; }

        /// <summary>
        /// 手動錄影
        /// </summary>
        public string EventList_ManualRecord_Radio { get; set; }

        /// <summary>
        /// 移動感測
        /// </summary>
        public string EventList_Motion_Radio { get; set; }

        /// <summary>
        /// 起始
        /// </summary>
        public string EventList_Begin_TextBlock { get; set; }

        /// <summary>
        /// 結束
        /// </summary>
        public string EventList_End_TextBlock { get; set; }

        /// <summary>
        /// 搜尋
        /// </summary>
        public string EventList_Search_Button { get; set; }

        /// <summary>
        /// 上一次
        /// </summary>
        public string EventList_Pre_Button { get; set; }

        /// <summary>
        /// 下一次
        /// </summary>
        public string EventList_Next_Button { get; set; }

        /// <summary>
        /// 取消
        /// </summary>
        public string EventList_Cancel_Button { get; set; }

        /// <summary>
        /// 名稱(ListView)
        /// </summary>
        public string EventList_Name_ListView { get; set; }

        /// <summary>
        /// 時刻
        /// </summary>
        public string EventList_Time_ListView { get; set; }

        /// <summary>
        /// 頻道(ListView)
        /// </summary>
        public string EventList_Channel_ListView { get; set; }

        /// <summary>
        /// 播放
        /// </summary>
        public string Playback_Play_Tooltip { get; set; }

        /// <summary>
        /// 暫停
        /// </summary>
        public string Playback_Pause_Tooltip { get; set; }

        /// <summary>
        /// 倒帶
        /// </summary>
        public string Playback_Rewind_Tooltip { get; set; }

        /// <summary>
        /// 快轉
        /// </summary>
        public string Playback_Forward_Tooltip { get; set; }
        
        /// <summary>
        /// 慢動作
        /// </summary>
        public string Playback_Slow_Tooltip { get; set; }

        /// <summary>
        /// 設定
        /// </summary>
        public string Playback_Setting_Tooltip { get; set; }

        /// <summary>
        /// 照片
        /// </summary>
        public string Playback_Snapshot_Tooltip { get; set; }

        /// <summary>
        /// 小時
        /// </summary>
        public string Playback_Hour_Radio { get; set; }

        /// <summary>
        /// 分
        /// </summary>
        public string Playback_Min_Radio { get; set; }
        
        /// <summary>
        /// 秒
        /// </summary>
        public string Playback_Sec_Radio { get; set; }

        /// <summary>
        /// 高
        /// </summary>
        public string Playback_HighRes_Radio { get; set; }

        /// <summary>
        /// 低
        /// </summary>
        public string Playback_LowRes_Radio { get; set; }

        /// <summary>
		/// 事件
		/// </summary>
		public string Playback_EventList_Button{ get; set; }

		/// <summary>
		/// 日曆(按鈕)
		/// </summary>
		public string Playback_Calendar_Button{ get; set; }

		/// <summary>
		/// 關閉
		/// </summary>
		public string Playback_Close_Button{ get; set; }

		/// <summary>
		/// 顯示分割畫面
		/// </summary>
		public string Playback_Setting_ShowPartialZoom_TextBlock{ get; set; }

		/// <summary>
		/// 顯示裝置名稱
		/// </summary>
		public string Playback_Setting_ShowDeviceName_TextBlock{ get; set; }

		/// <summary>
		/// 自訂訊息
		/// </summary>
		public string Playback_Setting_ShowCustom_TextBlock{ get; set; }
        
        /// <summary>
        /// Fills every property with its English text. FromFile starts from these values, so any
        /// name missing from a language file keeps the text set here.
        /// </summary>
        public CQLanguage()
        {

            // Texts of the all-in-one playback window and its backup dialog.
            AllinOne_Hour_Radio = "Hour";
            AllinOne_Min_Radio = "Min";
            AllinOne_Backup_Caption_Childwindow = "Backup";
            AllinOne_Backup_Start_TextBlock = "Begin:";
            AllinOne_Backup_End_TextBlock = "End:";
            AllinOne_Backup_Save_TextBlock = "Save";
            AllinOne_Backup_Start_Button = "Start";
            AllinOne_Backup_Stop_Button = "Stop";

            // Device list window texts.
            DeviceList_AllinOnePlayback_Button = "Allinone";
            DeviceList_Calendar_Button = "Calendar";
            DeviceList_List_Button = "List";
            DeviceList_Address_ListView = "Address";
            DeviceList_Name_ListView = "Name";
            DeviceList_Search_Button = "Search";

            DeviceList_BackupList_Button = "Backup list";

            // Calendar window texts.
            Calendar_CH_Button = "CH.";
            Calendar_Hour_Button = "Hour";
            Calendar_Min_Button = "Min";
            Calendar_Backup_Button = "Backup";
            Calendar_Play_Button = "Play";
            Calendar_Cancel_Button = "Cancel";

            // Backup dialog texts; the space after the colon in the begin and end labels is part
            // of the value.
            Backup_Caption_ChildWindow = "Backup";
            Backup_Begin_TextBlock = "Begin: ";
            Backup_End_TextBlock = "Ebd: ";
            Backup_HighRes_Radio = "High resolution";
            Backup_LowRes_Radio = "Low resolution";
            Backup_Backup_Button = "Backup";

            // Event list texts: resolution choice, pre and post alarm fields, record type, search
            // range, paging buttons and list columns.
            EventList_HighRes_Radio = "High resolution";
            EventList_LowRes_Radio = "Low resolution";
            EventList_PreAlram_TextBlock = "Pre alarm(sec): ";
            EventList_PostAlram_TextBlock = "Post alarm(sec): ";
            EventList_EventRecord_Radio = "Event record";
            EventList_ManualRecord_Radio = "Manual record";
            EventList_Motion_Radio = "Motion";
            EventList_Begin_TextBlock = "Start";
            EventList_End_TextBlock = "End";
            EventList_Search_Button = "Search";
            EventList_Pre_Button = "Pre";
            EventList_Next_Button = "Next";
            EventList_Cancel_Button = "Cancel";
            EventList_Name_ListView = "Name";
            EventList_Time_ListView = "Time";
            EventList_Channel_ListView = "Channel";

            // Tooltips of the playback control buttons.
            Playback_Play_Tooltip = "Play";
            Playback_Pause_Tooltip = "Pause";
            Playback_Rewind_Tooltip = "Rewind";
            Playback_Forward_Tooltip = "Forward";
            Playback_Slow_Tooltip = "Slow";
            Playback_Setting_Tooltip = "Setting";
            Playback_Snapshot_Tooltip = "Snapshot";

            // Playback window radio labels, buttons and the texts of the setting panel.
            Playback_Hour_Radio = "Hour";
            Playback_Min_Radio = "Min";
            Playback_Sec_Radio = "Sec";
            Playback_HighRes_Radio = "High";
            Playback_LowRes_Radio = "Low";
            Playback_EventList_Button = "EventList";
            Playback_Calendar_Button = "Calendar";
            Playback_Close_Button = "Close";
            Playback_Setting_ShowPartialZoom_TextBlock = "Show partial zoom";
            Playback_Setting_ShowDeviceName_TextBlock = "Show device name";
            Playback_Setting_ShowCustom_TextBlock = "Show custom message";


        }

        /// <summary>
        /// Returns a language object for the given name and never null. A missing file, an
        /// unreadable file or an early parse error all fall back to the constructor's English
        /// defaults.
        /// </summary>
        public static CQLanguage FromFile(string language)
        {
            CQLanguage result = null;
            try
            {
                // The name is relative, so the file is looked up in the process's current
                // directory; for language "en" the file is EEPlayback_en.csv.
                string filename = string.Format("EEPlayback_{0}.csv", language);
                if (File.Exists(filename))
                {
                    // ReadAllText detects a byte-order mark and otherwise reads the file as UTF-8.
                    string text = File.ReadAllText(filename);
                    // Windows, old Mac and Unix line breaks are all accepted, and blank lines
                    // disappear because empty entries are removed.
                    string[] rows = text.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                    Dictionary<string, string> items = new Dictionary<string, string>();
                    //讀取
                    foreach (var row in rows)
                    {
                        // Commas split the row and empty pieces are dropped. So "Name,,Text" still
                        // reads as Name and Text, in "Name,Text,More" only Text is used, and a
                        // value cannot itself contain a comma.
                        string[] parts = row.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                        // A row with only one piece, such as "Name," or a bare name, is skipped,
                        // and that property keeps its default.
                        if (parts.Length > 1)
                        {
                            // The key is trimmed but the value is kept as written, leading and
                            // trailing spaces included. A later row with the same name replaces an
                            // earlier one.
                            string name = parts[0].Trim();
                            items[name] = parts[1];
                        }
                    }
                    //轉換
                    result = new CQLanguage();
                    // Only names that match a public property are used, and the match is
                    // case-sensitive; rows with other names are ignored.
                    var propertyInfos = result.GetType().GetProperties();
                    foreach (var propertyInfo in propertyInfos)
                    {
                        if (items.ContainsKey(propertyInfo.Name))
                        {
                            // The raw string is assigned directly, which works because every
                            // property is a string.
                            propertyInfo.SetValue(result, items[propertyInfo.Name], null);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Errors are traced and swallowed. If one happens after the object was created,
                // the partly filled object is returned as it stands.
                System.Diagnostics.Trace.WriteLine(ex.Message);
                System.Diagnostics.Trace.WriteLine(ex.StackTrace);
            }

            // Covers both the missing-file case and a failure before the object was created.
            if (result == null)
            {
                result = new CQLanguage();
            }

            return result;

        }

        /// <summary>
        /// Writes one Name,Value line per public property and traces each line as well.
        /// BuildDefault(new CQLanguage()) yields the English template, and the lines follow the
        /// order in which reflection returns the properties.
        /// </summary>
        public static string BuildDefault(CQLanguage data)
        {
            StringBuilder sb = new StringBuilder();
            var propertyInfos = data.GetType().GetProperties();
            foreach (var propertyInfo in propertyInfos)
            {
                object value = propertyInfo.GetValue(data, null);
                // Null becomes an empty value and nothing is quoted. A value containing a comma
                // does not read back whole through FromFile, and an empty value gives a row that
                // FromFile skips.
                string str = string.Format("{0},{1}",propertyInfo.Name, value == null ? "" : value.ToString());
                sb.AppendLine(str);
                System.Diagnostics.Trace.WriteLine(str);
            }
            return sb.ToString();
        }
    }
}
