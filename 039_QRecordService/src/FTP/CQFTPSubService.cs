/*
 * Presents recorded video as a read-only FTP tree of camera, stream, year, month and day folders,
 * with one virtual AVI file per continuous recording run. Cameras are found through the two events
 * that the owning service wires; years, months, days and recording records come from the camera's
 * playback database. GetList lists whatever level m_CurrentFolder points to, judged by its number
 * of path segments. GetSize and GetCurrentFile resolve m_CurrentFile to a six-part path, rebuild
 * that day's virtual files and match the requested name. A CQAVIMerge over the file's time span
 * then supplies the size or the content stream.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DraneFen.Protocol.FTP;
using QRecordUIDB.Define;
using System.Diagnostics;
using QRecordComponent.DB;
using QRecordComponent.DB.Define;
using System.Globalization;
using System.IO;
using QRecordService.Merge;

namespace QRecordService.FTP
{
    public class CQFTPSubService : IQFtpProcess
    {
        /// <summary>
        /// Slash-separated path whose count of non-empty segments picks the level GetList lists: 0
        /// cameras, 1 streams, 2 years, 3 months, 4 days, 5 files.
        /// </summary>
        string m_CurrentFolder = "";

        /// <summary>
        /// May hold a bare file name or a full path; GetSize and GetCurrentFile replace it with the
        /// folder-prefixed path when it does not split into six segments.
        /// </summary>
        public string m_CurrentFile = "";

        /// <summary>
        /// A time span of one camera stream shown as a file; it exists only in memory, is built by
        /// GetVirtualFile, and is found again by comparing File with the last path segment.
        /// </summary>
        public class CQVirtualFile
        {
            public DateTime Begin { get; set; }

            public DateTime End { get; set; }

            public QRecordUIDB.Define.CameraData Camera { get; set; }

            public CameraStreamData Stream { get; set; }

            public String File
            {
                get
                {
                    // Both ends are formatted as yyyyMMdd_HHmmss with the invariant culture and
                    // joined by a hyphen, so names do not depend on machine culture and match what
                    // GetList published earlier.
                    return String.Format("{0}-{1}.avi", Begin.ToString("yyyyMMdd_HHmmss", System.Globalization.DateTimeFormatInfo.InvariantInfo),
                        End.ToString("yyyyMMdd_HHmmss", System.Globalization.DateTimeFormatInfo.InvariantInfo));
                }
            }
        }

        public delegate void GetAllCameraDelegate(out List<CameraData> data);

        public event GetAllCameraDelegate OnGetAllCamera;

        /// <summary>
        /// Callers pass -1 for whichever of key and channel they do not use.
        /// </summary>
        public delegate void GetCameraDelegate(int key, int channel, out CameraData data);

        public event GetCameraDelegate OnGetCamera;
        #region IQFTPProcess 成員

        /// <summary>
        /// The path is stored unchecked and only parsed when listing or fetching.
        /// </summary>
        public bool SetCurrentFolder(string data)
        {
            m_CurrentFolder = data;
            return true;
        }

        public string GetCurrentFolder()
        {
            return m_CurrentFolder;
        }

        /// <summary>
        /// With folder CH3/Stream1/yyyy/MM/dd and file "x.avi", the bare name splits into one part,
        /// so it is prefixed with the folder and split again into six. Returns false when there are
        /// still not six parts or the camera or stream cannot be resolved. It returns true with
        /// size 0 when no virtual file of that day has the requested name.
        /// </summary>
        public bool GetSize(string file, out long size)
        {
            bool tResult = true;
            size = 0;
            // 抓取檔案資訊
            m_CurrentFile = file;
            var Fold = m_CurrentFile.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
            if (Fold.Length != 6)
            {
                m_CurrentFile = m_CurrentFolder + "/" + m_CurrentFile;
                Fold = m_CurrentFile.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
            }
            if (Fold.Length == 6)
            {
                //  CHXXX/StreamX/year/month/day/file.avi
                var Camera = GetCamera(Fold[0]);
                var Stream = Camera != null ? GetStream(Fold[1], Camera) : null;
                if (Camera == null || Stream == null)
                {
                    return false;
                }
                var Time = GetDateTime(Fold[2], Fold[3], Fold[4]);
                List<CQVirtualFile> r;
                GetVirtualFile(Time, Camera, Stream, out r);
                var LinQ = from x in r where x.File == Fold[5] select x;
                if (LinQ.Count() > 0)
                {
                    // The merge is built only to read its Length, then closed and disposed before
                    // returning.
                    var Merge = new CQAVIMerge();
                    var Times = new List<CQBackupTimeRange>();
                    Times.Add(new CQBackupTimeRange(LinQ.First().Begin, LinQ.First().End));
                    DateTime avi_begin, avi_end;
                    Merge.Set(Camera.DB_PlayFileManager, Stream.Key, Times, out avi_begin, out avi_end);
                    size = Merge.Length;
                    Merge.Close();
                    Merge.Dispose();
                    Merge = null;
                }
            }
            else
            {
                tResult = false;
            }
            return tResult;
        }

        public bool SetCurrentFile(string data)
        {
            m_CurrentFile = data;
            return true;
        }

        /// <summary>
        /// Resolves the path from m_CurrentFile the same way as GetSize, including rewriting it
        /// with the folder prefix.
        /// </summary>
        public bool GetCurrentFile(string file, out Stream data)
        {
            data = null;
            bool tResult = true;
            var Fold = m_CurrentFile.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
            if (Fold.Length != 6)
            {
                m_CurrentFile = m_CurrentFolder + "/" + m_CurrentFile;
                Fold = m_CurrentFile.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
            }
            if (Fold.Length == 6)
            {
                //  CHXXX/StreamX/year/month/day/file.avi
                var Camera = GetCamera(Fold[0]);
                var Stream = Camera != null ? GetStream(Fold[1], Camera) : null;
                if (Camera == null || Stream == null)
                {
                    return false;
                }
                var Time = GetDateTime(Fold[2], Fold[3], Fold[4]);
                List<CQVirtualFile> r;
                GetVirtualFile(Time, Camera, Stream, out r);
                var LinQ = from x in r where x.File == Fold[5] select x;
                if (LinQ.Count() > 0)
                {
                    var Merge = new CQAVIMerge();
                    var Times = new List<CQBackupTimeRange>();
                    Times.Add(new CQBackupTimeRange(LinQ.First().Begin , LinQ.First().End));
                    DateTime avi_begin, avi_end;
                    Merge.Set(Camera.DB_PlayFileManager, Stream.Key, Times, out avi_begin, out avi_end);
                    // The merge itself is returned as the stream and is not closed here, so the
                    // caller reads from it and ends its use. When no name matches, data stays null
                    // while the method still returns true.
                    data = Merge;
                }
            }
            else
            {
                tResult = false;
            }
            return tResult;
        }

        /// <summary>
        /// Returns true with empty lists for an unknown camera or stream, and for paths deeper than
        /// five segments. Folder entries carry the current local time, while file entries carry
        /// their start time.
        /// </summary>
        public bool GetList(out List<DraneFen.Protocol.FTP.CQFtpProcess_ListData> folders, out List<DraneFen.Protocol.FTP.CQFtpProcess_ListData> files)
        {
            folders = new List<DraneFen.Protocol.FTP.CQFtpProcess_ListData>();
            files = new List<DraneFen.Protocol.FTP.CQFtpProcess_ListData>();
            // 取得目前FTP的路徑
            var Fold = m_CurrentFolder.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
            // 尋找所有的攝影機
            if (Fold.Length == 0)
            {
                List<CameraData> data = null;
                if (OnGetAllCamera != null)
                {
                    OnGetAllCamera(out data);
                }
                foreach (var cld in data)
                {
                    var d = new DraneFen.Protocol.FTP.CQFtpProcess_ListData();
                    // Cameras with a positive channel are shown as CH<channel>, others by their
                    // key; GetCamera accepts both forms back.
                    if (cld.Channel > 0)
                    {
                        d.Name = String.Format("CH{0}", cld.Channel);
                    }
                    else
                    {
                        d.Name = cld.IPData.Key.ToString();
                    }
                    d.UTC = DateTime.Now;
                    folders.Add(d);
                }
            }
            // 尋找所有的stream
            else if (Fold.Length == 1)
            {
                var camera = GetCamera(Fold[0]);
                if (camera != null)
                {
                    foreach (var s in camera.Streams)
                    {
                        var d = new DraneFen.Protocol.FTP.CQFtpProcess_ListData();
                        // Same naming rule as for cameras: Stream<channel> when the channel is
                        // positive, otherwise the stream key, both parsed back by GetStream.
                        if (s.Channel > 0)
                        {
                            d.Name = String.Format("Stream{0}", s.Channel);
                        }
                        else
                        {
                            d.Name = s.Key.ToString();
                        }
                        d.UTC = DateTime.Now;
                        folders.Add(d);
                    }
                }
            }
            // 尋找所有的年份
            else if (Fold.Length == 2)
            {
                var camera = GetCamera(Fold[0]);
                if (camera != null)
                {
                    var stream = GetStream(Fold[1], camera);
                    if (stream == null)
                    {
                        return true;
                    }
                    using (var dbPlayFileManager = new CQPlayFileManager())
                    {
                        dbPlayFileManager.Open(camera.DB_PlayFileManager);
                        List<DateTime> dts = new List<DateTime>();
                        dbPlayFileManager.SearchYear(ref dts, stream.Key);
                        foreach (var dt in dts)
                        {
                            var d = new DraneFen.Protocol.FTP.CQFtpProcess_ListData();
                            // Only the year part of each date returned by SearchYear is shown.
                            d.Name = dt.ToString("yyyy", DateTimeFormatInfo.InvariantInfo);
                            d.UTC = DateTime.Now;
                            folders.Add(d);
                        }
                    }
                }
            }
            // 尋找所有的月份
            else if (Fold.Length == 3)
            {
                var camera = GetCamera(Fold[0]);
                if (camera != null)
                {
                    var stream = GetStream(Fold[1], camera);
                    if (stream == null)
                    {
                        return true;
                    }
                    using (var dbPlayFileManager = new CQPlayFileManager())
                    {
                        dbPlayFileManager.Open(camera.DB_PlayFileManager);
                        List<DateTime> dts = new List<DateTime>();
                        // Empty month and day default to 1, so this passes January 1st of the
                        // folder's year to SearchMonth.
                        var date = GetDateTime(Fold[2], "", "");
                        dbPlayFileManager.SearchMonth(date, ref dts, stream.Key);
                        foreach (var dt in dts)
                        {
                            var d = new DraneFen.Protocol.FTP.CQFtpProcess_ListData();
                            d.Name = dt.ToString("MM", DateTimeFormatInfo.InvariantInfo);
                            d.UTC = DateTime.Now;
                            folders.Add(d);
                        }
                    }
                }
            }
            // 尋找所有的日期
            else if (Fold.Length == 4)
            {
                var camera = GetCamera(Fold[0]);
                if (camera != null)
                {
                    var stream = GetStream(Fold[1], camera);
                    if (stream == null)
                    {
                        return true;
                    }
                    using (var dbPlayFileManager = new CQPlayFileManager())
                    {
                        dbPlayFileManager.Open(camera.DB_PlayFileManager);
                        List<DateTime> dts = new List<DateTime>();
                        // The day defaults to 1, giving the first of the folder's month for
                        // SearchDay.
                        var date = GetDateTime(Fold[2], Fold[3], "");
                        dbPlayFileManager.SearchDay(date, ref dts, stream.Key);
                        foreach (var dt in dts)
                        {
                            var d = new DraneFen.Protocol.FTP.CQFtpProcess_ListData();
                            d.Name = dt.ToString("dd", DateTimeFormatInfo.InvariantInfo);
                            d.UTC = DateTime.Now;
                            folders.Add(d);
                        }
                    }
                }
            }
                // 尋找所有的檔案
            else if (Fold.Length == 5)
            {

                var camera = GetCamera(Fold[0]);
                if (camera != null)
                {
                    var stream = GetStream(Fold[1], camera);
                    if (stream == null)
                    {
                        return true;
                    }
                    // The day folder becomes a date at midnight, and the day's records are grouped
                    // into virtual files.
                    var date = GetDateTime(Fold[2], Fold[3], Fold[4]);
                    List<CQVirtualFile> r;
                    GetVirtualFile(date , camera, stream, out r);
                    foreach (var x in r)
                    {
                        var d = new DraneFen.Protocol.FTP.CQFtpProcess_ListData();
                        // A merge is built per file only to report its size; the using block
                        // disposes it each time round.
                        using (var Merge = new CQAVIMerge())
                        {
                            var Times = new List<CQBackupTimeRange>();
                            Times.Add(new CQBackupTimeRange(x.Begin, x.End));
                            DateTime avi_begin, avi_end;
                            Merge.Set(camera.DB_PlayFileManager, stream.Key, Times, out avi_begin, out avi_end);
                            d.Size = Merge.Length;
                        }
                        d.Name = x.File;
                        d.UTC = x.Begin;
                        files.Add(d);
                    }
                }
            }
            return true;
        }
        #endregion

        /// <summary>
        /// Empty month or day keep their default of 1. A segment that does not parse becomes 0,
        /// because TryParse writes 0 on failure, and an impossible date such as month 13 makes the
        /// constructor throw. In both cases DateTime.MinValue is returned.
        /// </summary>
        private DateTime GetDateTime(string year, string month, string day)
        {
            // 取得時間
            Int32 iYear = 2000;
            Int32 iMonth = 1;
            Int32 iDay = 1;
            // 如果連年份都變成0
            Int32.TryParse(year, out iYear);
            if (!String.IsNullOrEmpty(month))
            {
                Int32.TryParse(month, out iMonth);
            }
            if (!String.IsNullOrEmpty(day))
            {
                Int32.TryParse(day, out iDay);
            }
            DateTime tResult = DateTime.MinValue;
            try
            {
                tResult = new DateTime(iYear, iMonth, iDay);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }
            return tResult;
        }

        /// <summary>
        /// An id containing "CH" has its first two characters dropped and the rest parsed as a
        /// channel, so "CH12" asks for channel 12. Any other id is parsed as a key, so "705" asks
        /// for key 705. Returns null when parsing fails, no handler is attached or nothing matches.
        /// </summary>
        private CameraData GetCamera(string id)
        {
            CameraData data = null;
            Int32 iKey;
            Int32 iChannel;
            if (id.Contains("CH"))
            {
                if (Int32.TryParse(id.Remove(0, 2), out iChannel) && OnGetCamera != null)
                {
                    OnGetCamera(-1, iChannel, out data);
                }
            }
            else
            {
                if (Int32.TryParse(id, out iKey) && OnGetCamera != null)
                {
                    OnGetCamera(iKey, -1, out data);
                }
            }
            if (data == null)
            {
                Trace.WriteLine(String.Format(""));
            }
            return data;
        }

        /// <summary>
        /// "Stream3" loses its first six characters and 3 is matched against each stream's Channel;
        /// other ids are parsed and matched against Key. The first match wins, and null is returned
        /// otherwise.
        /// </summary>
        private CameraStreamData GetStream(string id, CameraData camera)
        {
            Int32 stream_id;
            CameraStreamData stream = null;
            if (id.Contains("Stream"))
            {
                var strStream = id.Remove(0, 6);
                if (Int32.TryParse(strStream, out stream_id))
                {
                    var LinQ = from x in camera.Streams where x.Channel == stream_id select x;
                    if (LinQ.Count() > 0)
                    {
                        stream = LinQ.First();
                    }
                }
            }
            else
            {
                if (Int32.TryParse(id, out stream_id))
                {
                    var LinQ = from x in camera.Streams where x.Key == stream_id select x;
                    if (LinQ.Count() > 0)
                    {
                        stream = LinQ.First();
                    }
                }
            }
            if (stream == null)
            {
                Trace.WriteLine(String.Format(""));
            }
            return stream;
        }

        /// <summary>
        /// Joins the day's records into runs where each record begins exactly at the previous end.
        /// A run is cut at an hour boundary when an appended record ends in another hour than the
        /// run began. Records 09:10–09:30, 09:30–10:05 and 10:20–10:40 give three files:
        /// 09:10–09:59:59, 10:00:00–10:05 from the split, and 10:20–10:40 after the gap. It always
        /// returns true, and a day with no records gives an empty list.
        /// </summary>
        public bool GetVirtualFile(DateTime date , CameraData camera, CameraStreamData stream, out List<CQVirtualFile> dst)
        {
            dst = new List<CQVirtualFile>();

            var result = true;
            using (var dbPlayFileManager = new CQPlayFileManager())
            {
                dbPlayFileManager.Open(camera.DB_PlayFileManager);
                var data = new List<CQPlayFileMangerData>();
                dbPlayFileManager.SearchRecordByDay(date, ref data, stream.Key);


                // These starting values are replaced by the first record and are never emitted
                // when the day has no records.
                DateTime _begin = DateTime.Now; //first backup file begin time
                DateTime _end =DateTime.Now;   //first backup file end time
                for (var i = 0; i < data.Count; i++)
                {
                    Trace.WriteLine(data[i].ToString());
                    // 如果為首筆資料
                    if (i == 0)
                    {
                        _begin = data[i].Begin;
                        _end = data[i].End;
                    }
                    else if (_end == data[i].Begin)
                    {
                        // change hour , generate a file
                        if (data[i].End.Hour == _begin.Hour)
                        {
                            _end = data[i].End;
                        }
                        else
                        {
                            // Closes the run at the last second of the hour it began in, then
                            // starts the next run at the top of the record's end hour.
                            _end = new DateTime(data[i].End.Year, data[i].End.Month, data[i].End.Day, _begin.Hour, 59, 59);

                            var virutal_file = new CQVirtualFile();
                            virutal_file.Begin = _begin;
                            virutal_file.End = _end;
                            virutal_file.Camera = camera;
                            virutal_file.Stream = stream;
                            dst.Add(virutal_file);

                            _begin = new DateTime(data[i].End.Year, data[i].End.Month, data[i].End.Day, data[i].End.Hour, 0, 0);
                            _end = data[i].End;
                        }
                    }
                    else
                    {
                        // A gap, or any start not equal to the previous end, closes the current
                        // run as it stands.
                        var virutal_file = new CQVirtualFile();
                        virutal_file.Begin = _begin;
                        virutal_file.End = _end;
                        virutal_file.Camera = camera;
                        virutal_file.Stream = stream;
                        dst.Add(virutal_file);


                        _begin = data[i].Begin;
                        _end = data[i].End;
                    }
                }
                // The span that the last record ends is listed too.
                if (data.Count > 0)
                {
                    dst.Add(new CQVirtualFile() { Begin = _begin, End = _end, Camera = camera, Stream = stream });
                }
            }
            return result;
        }


        /// <summary>
        /// Returns the stored path, which may already carry the folder prefix added by GetSize or
        /// GetCurrentFile.
        /// </summary>
        public bool GetCurrentFile(out string data)
        {
            data = m_CurrentFile;
            return true;
        }
	}
}
