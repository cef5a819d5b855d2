/*
 * Plays back recorded camera video. It loads one day's merged recording ranges from the play-file
 * database, picks the range that holds a requested time, opens that range's MKV file with a
 * reader, and hands data out in one of three ways: single frames (GetMediaData), whole GOP batches
 * (GetMediaData_GOP), or a re-muxed MKV chunk of up to ten GOPs (GetSplit). Open must run first.
 * SetCommand only changes shared state (suspend, pending seek, key-only, direction), and the next
 * fetch call acts on it. Each fetch call refreshes the range list after ten seconds, reopens a
 * still-recording file whose reader ran dry, and moves to the next or previous range or day when
 * the current one ends. A frame's wall-clock time is its range's Begin plus the sample's offset in
 * the file.
 */
using Newtonsoft.Json;
using JalbeRen;
using JalbeRen.MKV;
using QRecordComponent;
using QRecordComponent.DB;
using QRecordComponent.DB.Define;
using QRecordService.Define;
using QRecordUIDB.Define;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace QRecordService.HTTP
{
    /// <summary>
    /// 取得錄影檔影像
    /// </summary>
    public class CQGetRecordFile
    {
        /// <summary>
        /// 取得錄影檔
        /// </summary>
        private CQMKVReader m_MKVReader = new CQMKVReader();
        /// <summary>
        /// Computed by GetSplit from the summed Index.Duration of every video frame written into
        /// the chunk, so it spans every group in the chunk.
        /// </summary>
        public TimeSpan MKV_SplitDuration { get; set; }
        /// <summary>
        /// Wall-clock time of the first sample written into the latest chunk: the current range's
        /// Begin plus that sample's offset.
        /// </summary>
        public DateTime MKV_SplitTime { get; set; }
        /// <summary>
        /// Reused for every chunk. GetSplit truncates it before writing and rewinds it to position
        /// 0 after the writer closes, so a consumer reads a complete MKV from the start.
        /// </summary>
        public MemoryStream MKV_Split { get; set; }

        /// <summary>
        /// Creates the reusable chunk buffer and an empty range list. Camera and play-file manager
        /// are only set by Open, so Open must run before any fetch call.
        /// </summary>
        public CQGetRecordFile()
        {
            MKV_Split = new MemoryStream();
            this.m_PlayBackRanges = new List<CQMergePlayFileData>();

            // Same default as the resolution parameter of Open; it is passed on to the day search.
            this.m_Resolution = int.MaxValue;
        }
        /// <summary>
        /// Merged ranges of one day, sorted by Begin_Merge; CheckPlaybackRange relies on that order
        /// when it takes First or Last. It is refilled in place with Clear and AddRange, never
        /// reassigned.
        /// </summary>
        public List<CQMergePlayFileData> m_PlayBackRanges;
        /// <summary>
        /// A pending seek, with DateTime.MinValue meaning none. Open and a Seek command set it; the
        /// next fetch call opens the matching range and resets it.
        /// </summary>
        DateTime m_SeekTime;
        /// <summary>
        /// The range whose file the reader is playing. It is null when the last search found
        /// nothing, and a Seek command clears it.
        /// </summary>
        CQMergePlayFileData m_CurrentPlaybackRange;
        /// <summary>
        /// 是否暫停
        /// </summary>
        bool m_IsSuspend = false;
        /// <summary>
        /// Serialized as an XML attribute. GetMediaData clears it when it hands out a frame and
        /// sets it when suspended with nothing left or when no record data remains; GetSplit sets
        /// it while suspended.
        /// </summary>
        [XmlAttribute("IsSuspend")]
        public bool IsSuspend { get; set; }
        /// <summary>
        /// Stores the camera, opens its play-file database, makes seektime the pending seek and
        /// loads that day's ranges. No file is opened here; the first fetch call does that through
        /// OpenMP4. Since the list starts empty, any non-empty day result is taken by
        /// UpdatePlaybackRange.
        /// </summary>
        public virtual void Open(CameraData camera, DateTime seektime, int resolution = int.MaxValue, CQPlayBackCommand.Orientations orientation = CQPlayBackCommand.Orientations.Forward, bool isonlykey = false)
        {
            this.m_Camera = camera;
            this.m_PlayFileManager = new CQPlayFileManager();
            this.m_PlayFileManager.Open(this.m_Camera.DB_PlayFileManager);
            this.m_SeekTime = seektime;
            this.m_Resolution = resolution;

            this.m_LastOrientation = orientation;
            this.m_LastIsOnlyKeyFrame = isonlykey;
            // The time of day is stripped so that later refreshes reload the whole seek day.
            this.m_PlaybackRangeDate = this.m_SeekTime.Date;
            this.UpdatePlaybackRange();
        }
        QRecordUIDB.Define.CameraData m_Camera;
        int m_Resolution = int.MaxValue;
        DateTime m_LastUpdatePlayBackRangeTime;
        bool m_LastIsOnlyKeyFrame;
        CQPlayBackCommand.Orientations m_LastOrientation;
        DateTime m_PlaybackRangeDate;
        /// <summary>
        /// Queries all playback channels of the camera for the given day's ranges and sorts them by
        /// merged begin. It also records the date and the query time, which restarts the ten-second
        /// refresh window of every fetch call. The caller decides whether the result replaces
        /// m_PlayBackRanges.
        /// </summary>
        private List<CQMergePlayFileData> ChangePlaybackRange(DateTime date)
        {
            this.m_PlaybackRangeDate = date;

            this.m_LastUpdatePlayBackRangeTime = DateTime.Now;
            var streams = CQRecordService.GetPlaybackChannels(this.m_Camera, true);
            var rangelist = CQRecordService.SearchRecordByDay_MutliStream(this.m_PlayFileManager
                , date, streams, this.m_Resolution).OrderBy(x => x.Begin_Merge).ToList();
            return rangelist;
        }
        /// <summary>
        /// 設定播放命令
        /// </summary>
        /// <param name="cmd"></param>
        public void SetCommand(CQPlayBackCommand cmd)
        {
            try
            {
                switch (cmd.CommandType)
                {
                    case CQPlayBackCommand.CommandTypes.Suspend:
                        this.m_IsSuspend = true;
                        break;
                    case CQPlayBackCommand.CommandTypes.Resume:
                        this.m_IsSuspend = false;
                        break;
                    case CQPlayBackCommand.CommandTypes.Seek:
                        DateTime seektime;
                        // A parsable time reloads the ranges at once, using the seek time as the
                        // day, while the file is opened on the next fetch. An unparsable time
                        // clears any pending seek. Either way playback resumes and the current
                        // range is dropped, so OpenMP4 must choose one again.
                        if (DateTime.TryParse(cmd.SeekTime, out seektime))
                        {
                            this.m_PlayBackRanges.Clear();
                            this.m_SeekTime = seektime;
                            this.m_PlayBackRanges.AddRange(this.ChangePlaybackRange(this.m_SeekTime));
                            Trace.WriteLine("Seek this.m_IsSuspend = false;");
                        }
                        else
                        {
                            this.m_SeekTime = DateTime.MinValue;
                        }
                        this.m_IsSuspend = false;
                        this.m_CurrentPlaybackRange = null;
                        break;
                    default:
                        Trace.WriteLine("");
                        break;
                }
                // Key-only mode and direction come from every command, Suspend and Resume
                // included. The reader gets key-only at once; the direction reaches the reader
                // only when OpenMP4 or a reopen runs.
                this.m_MKVReader.IsOnlyKey = cmd.IsOnlyKeyFrame;
                if (cmd.IsOnlyKeyFrame)
                {
                    Trace.WriteLine("");
                }
                this.m_LastIsOnlyKeyFrame = cmd.IsOnlyKeyFrame;
                this.m_LastOrientation = cmd.Orientation;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }
        }
        /// <summary>
        /// 下一個日期
        /// </summary>
        /// <param name="time"></param>
        private void NextDatePlayRangeData(DateTime time)
        {
            DateTime next_date;
            this.m_PlayFileManager.NextDate(time, out next_date);
            if (next_date != DateTime.MinValue)
            {
                this.m_PlayBackRanges.Clear();
                this.m_PlayBackRanges.AddRange(this.ChangePlaybackRange(next_date));
            }
        }
        /// <summary>
        /// 上一個日期
        /// </summary>
        /// <param name="time"></param>
        private void PreviousDatePlayRangeData(DateTime time)
        {
            DateTime previous_date;
            this.m_PlayFileManager.PreviousDate(time, out previous_date);
            if (previous_date != DateTime.MinValue)
            {
                this.m_PlayBackRanges.Clear();
                this.m_PlayBackRanges.AddRange(this.ChangePlaybackRange(previous_date));
            }
        }
        /// <summary>
        /// Works in two passes: first it may load an adjacent day when time lies past the loaded
        /// ranges in the play direction, then it picks from the resulting list. Example: ranges
        /// 08:00-09:00 and 10:00-11:00 and time 09:30. Forward gives the first range ending after
        /// 09:30, 10:00-11:00; rewind gives the last one beginning at or before 09:30, 08:00-09:00.
        /// norecorddata reports that nothing fit.
        /// </summary>
        void CheckPlaybackRange(DateTime time, out bool norecorddata,
            CQPlayBackCommand.Orientations ortetion = CQPlayBackCommand.Orientations.Forward, 
            QRecordComponent.DB.CQPlayFileManager.SearchPlaybackTypes searchtype = QRecordComponent.DB.CQPlayFileManager.SearchPlaybackTypes.FrameTimeIn)
        {
            norecorddata = false;
            Trace.WriteLine("CheckPlaybackRange time:" + time.ToString("yyyy/MM/dd HH:mm:ss.fff"));
            switch (searchtype)
            {
                case QRecordComponent.DB.CQPlayFileManager.SearchPlaybackTypes.FrameTimeIn:
                    if (m_PlayBackRanges.Count > 0)
                    {
                        if (ortetion == CQPlayBackCommand.Orientations.Forward)
                        {
                            // Forward beyond the end of the day's last range means time belongs to
                            // a later day. With an empty list no day change is tried.
                            if (m_PlayBackRanges.Last().End_Merge < time)
                            {
                                NextDatePlayRangeData(time);
                            }
                        }
                        else if (ortetion == CQPlayBackCommand.Orientations.Rewind)
                        {
                            // Rewinding before the begin of the day's first range means time
                            // belongs to an earlier day.
                            if (m_PlayBackRanges.First().Begin_Merge > time)
                            {
                                PreviousDatePlayRangeData(time);
                            }
                        }
                    }
                    break;
                case QRecordComponent.DB.CQPlayFileManager.SearchPlaybackTypes.NextDay:
                    // Steps to the next day only when the current range ends the loaded day, with
                    // its end as the reference day. Throws when there is no current range.
                    if (m_PlayBackRanges.Count > 0 && m_PlayBackRanges.Last().End_Merge <= m_CurrentPlaybackRange.End_Merge)
                        NextDatePlayRangeData(m_CurrentPlaybackRange.End_Merge);

                    break;
                case QRecordComponent.DB.CQPlayFileManager.SearchPlaybackTypes.PreviousDay:
                    // Compares references: only when the current range is the first of the loaded
                    // day does it step back to the day before its begin.
                    if (m_CurrentPlaybackRange == m_PlayBackRanges.First())
                        PreviousDatePlayRangeData(m_CurrentPlaybackRange.Begin_Merge);
                    break;
            }

            // Cleared first so that a failed search leaves no range from before.
            m_CurrentPlaybackRange = null;
            switch (searchtype)
            {
                case QRecordComponent.DB.CQPlayFileManager.SearchPlaybackTypes.FrameTimeIn:
                    switch (ortetion)
                    {
                        case CQPlayBackCommand.Orientations.Forward:
                            // The first range still ending after time; a time inside a gap between
                            // ranges lands on the following range.
                            var data1 = m_PlayBackRanges.Where(x => x.End_Merge > time);
                            if (data1.Count() > 0)
                            {
                                this.m_CurrentPlaybackRange = data1.First();
                                 
                            }
                            else
                            {
                                Trace.WriteLine("");
                            }
                            break;
                        case CQPlayBackCommand.Orientations.Rewind:
                            // The last range beginning at or before time; a time inside a gap
                            // lands on the range before it.
                            var data2 = m_PlayBackRanges.Where(x => x.Begin_Merge <= time);
                            if (data2.Count() > 0)
                            {
                                this.m_CurrentPlaybackRange = data2.Last();

                            }
                            else
                            {
                                Trace.WriteLine("");
                            }
                            break;
                    }

                    break;
                case QRecordComponent.DB.CQPlayFileManager.SearchPlaybackTypes.PreviousDay:
                    {
                        // The last range starting strictly before time. Given the begin of the
                        // range just played, the strict test skips that range.
                        var data = m_PlayBackRanges.Where(x => x.Begin_Merge < time);
                        if (data.Count() > 0)
                            this.m_CurrentPlaybackRange = data.Last();
                        else
                        {
                            Trace.WriteLine("");
                        }

                    }
                    break;
                case QRecordComponent.DB.CQPlayFileManager.SearchPlaybackTypes.NextDay:
                    {
                        // The first range ending strictly after time. Given the end of the range
                        // just played, that range itself is excluded.
                        var data = m_PlayBackRanges.Where(x => x.End_Merge.Ticks > time.Ticks);
                        if (data.Count() > 0)
                            this.m_CurrentPlaybackRange = data.First();
                        else
                        {
                            Trace.WriteLine("");
                        }
                    }
                    break;
            }

            // True stops OpenMP4 from opening anything and stops reading in the fetch calls.
            norecorddata = this.m_CurrentPlaybackRange == null;
            if (norecorddata)
            {
                Trace.WriteLine("");
            }
        }
        /// <summary>
        /// Frame size from the video format of the last file opened; zero until the first open.
        /// </summary>
        uint m_Width;
        uint m_Height;
        public uint Width
        {
            get
            {
                return this.m_Width;
            }
        }
        public uint Height
        {
            get
            {
                return this.m_Height;
            }
        }
        /// <summary>
        /// 開啟播放區塊並跳至指定時間
        /// </summary>
        /// <param name="seektime"></param>
        /// <param name="searchtype"></param>
        private void OpenMP4(DateTime seektime, CQPlayFileManager.SearchPlaybackTypes searchtype)
        {
            DateTime seektime2 = seektime;
            // The result goes straight into m_IsNoRecordData, which IsEnd and the fetch calls
            // read.
            CheckPlaybackRange(seektime2, out this.m_IsNoRecordData ,m_LastOrientation, searchtype);
            if (!this.m_IsNoRecordData)
            {
                //回放
                if (m_LastOrientation == CQPlayBackCommand.Orientations.Forward)
                {
                    if (seektime2 < m_CurrentPlaybackRange.Begin_Merge)
                        seektime2 = m_CurrentPlaybackRange.Begin_Merge;
                }
                else if (seektime2 > m_CurrentPlaybackRange.End_Merge)
                    seektime2 = m_CurrentPlaybackRange.End_Merge;

                if (m_MKVReader.FileName != m_CurrentPlaybackRange.File)
                {
                    // The database lookup overwrites m_IsNoRecordData, but the file is opened
                    // either way.
                    this.m_PlayFileManager.GetRecordDataFromFileName(m_CurrentPlaybackRange.File
                        , m_CurrentPlaybackRange, out m_IsNoRecordData);
                    if (m_IsNoRecordData) Trace.WriteLine("");
                    OpenFile(m_CurrentPlaybackRange.File, seektime2 - m_CurrentPlaybackRange.Begin);
                }


                // The offset is counted from Begin, not Begin_Merge, matching how frame times are
                // built as Begin plus the sample offset. Example: Begin 10:00:00 and seek 10:02:30
                // give 2.5 minutes.
                TimeSpan seek_ts = seektime2 - m_CurrentPlaybackRange.Begin; 
                // A seek before Begin is clamped to the start of the file.
                if (seek_ts.TotalMilliseconds < 0)
                {
                    seek_ts = new TimeSpan();
                    Trace.WriteLine(string.Format("seek_ts.TotalMilliseconds < 0 seek_ts:{0} {1}:{2}:{3}.{4}" 
                        ,seek_ts.Days
                        , seek_ts.Hours
                        , seek_ts.Minutes
                        , seek_ts.Seconds
                        , seek_ts.Milliseconds));
                }
                m_MKVReader.Seek(seek_ts); 
                // Direction is set again here because a reused reader from the same file did not
                // pass through OpenFile.
                switch (m_LastOrientation)
                {
                    case CQPlayBackCommand.Orientations.Forward:
                        m_MKVReader.SetOretetion(Oretetions.Forward);
                        break;
                    case CQPlayBackCommand.Orientations.Rewind:
                        m_MKVReader.SetOretetion(Oretetions.Rewind);
                        break;
                }
                
                // Zeroed so that the check 0 <= 0 in GetMediaData treats the buffer as used up and
                // reads a fresh GOP.
                m_GOPCount = m_GOPIndex = 0;
            }
        }
        /// <summary>
        /// 更新播放區塊
        /// </summary>
        private void UpdatePlaybackRange()
        {
            var playbackRanges = ChangePlaybackRange(this.m_PlaybackRangeDate);
            if (playbackRanges.Except(this.m_PlayBackRanges, new CQMergePlayFileDataComparer()).Count() > 0)
            {
                this.m_PlayBackRanges.Clear();
                this.m_PlayBackRanges.AddRange(playbackRanges);
                if (this.m_CurrentPlaybackRange!=null)
                {
                    var currentpb = this.m_PlayBackRanges.Where(x => x.File == this.m_CurrentPlaybackRange.File);
                    if (currentpb.Count() > 0)
                        this.m_CurrentPlaybackRange = currentpb.First();
                }
            }
        }
        /// <summary>
        /// 取得GOP
        /// </summary>
        /// <returns></returns>
        public bool GetMediaData_GOP()
        {
            bool ret = true;
            try
            {
                // Zeroed first so that a call returning before the read reports an empty batch.
                this.m_GOPCount = 0;

                // The range list is refreshed at most once per ten seconds after the last query,
                // which lets data added to a growing recording be found.
                if ((DateTime.Now - this.m_LastUpdatePlayBackRangeTime).TotalSeconds > 10)
                {
                    UpdatePlaybackRange();                
                }
                if (!this.m_IsSuspend)
                {
                    if (this.m_SeekTime != DateTime.MinValue)
                    {
                        m_IsSeek = true;
                        OpenMP4(m_SeekTime, CQPlayFileManager.SearchPlaybackTypes.FrameTimeIn);
                        this.m_SeekTime = DateTime.MinValue;
                    }
                    if (this.m_MKVReader.m_Oretetion == Oretetions.Rewind && !m_MKVReader.IsOnlyKey)
                    {
                        Trace.WriteLine("");
                    }
                    bool renew = false;
                    // When the reader has reached the end of a range that is still recording, the
                    // file is reopened so that data written since can be read.
                    if (this.m_MKVReader.IsEnd() && m_CurrentPlaybackRange != null && m_CurrentPlaybackRange.IsRecording)
                    {
                        Trace.WriteLine("Update reader");
                        UpdatePlaybackRange();
                        // Checked after the refresh, which may have re-pointed the current range
                        // to another entry.
                        bool isSameFile = (this.m_MKVReader.FileName == m_CurrentPlaybackRange.File);
                        // The read position is saved before Close so the reopened reader continues
                        // at the same media index and not at the start.
                        int index = this.m_MKVReader.MediaIndex;
                        // The old reader is closed and replaced here, as in OpenFile.
                        this.m_MKVReader.Close();
                        this.m_MKVReader = new CQMKVReader();
                        this.m_MKVReader.Open(this.m_CurrentPlaybackRange.File);
                        this.m_Width = this.m_MKVReader.VideoForamt.biWidth;
                        this.m_Height = this.m_MKVReader.VideoForamt.biHeight;
                        this.m_MKVReader.IsOnlyKey = this.m_LastIsOnlyKeyFrame;

                        // Rewinding starts at the end of the file, as in OpenFile; for the same
                        // file the saved index then takes over.
                        if (m_LastOrientation == CQPlayBackCommand.Orientations.Rewind)
                        {
                            this.m_MKVReader.SetOretetion(Oretetions.Rewind);
                            this.m_MKVReader.Seek(this.m_MKVReader.Duration);
                        }
                        if (isSameFile)
                        {
                            Trace.WriteLine("Update reader 1");
                            this.m_MKVReader.MediaIndex = index;//reopen
                            Trace.WriteLine("Update reader 2");
                        }
                        Trace.WriteLine("Update reader 3");
                    }

                    // Still at the end after any reopen means no new data, so playback moves on to
                    // the adjacent range.
                    if (this.m_MKVReader.IsEnd())
                    {
                        renew = true;
                    }
                    if (renew)
                    {
        
                        DateTime timeseek = this.m_CurrentPlaybackRange.Begin;
                        CQPlayFileManager.SearchPlaybackTypes searchtype = CQPlayFileManager.SearchPlaybackTypes.NextDay;
                        // The direction is read from the reader, which changes only when OpenMP4
                        // or a reopen applies m_LastOrientation.
                        if (m_MKVReader.m_Oretetion == Oretetions.Rewind)
                        {
                            searchtype = CQPlayFileManager.SearchPlaybackTypes.PreviousDay;
                            timeseek = m_CurrentPlaybackRange.Begin;
                        }
                        // Forward the search starts from the merged end, so that it finds the next range
                        // and not the one that has just ended; rewinding, from the merged begin.
                        if (m_CurrentPlaybackRange != null)
                            timeseek = searchtype == CQPlayFileManager.SearchPlaybackTypes.NextDay ? m_CurrentPlaybackRange.End_Merge : m_CurrentPlaybackRange.Begin_Merge;
                        
                        OpenMP4(timeseek, searchtype);
                    }
                }
                if (!m_IsNoRecordData)
                {
                    // GetGOP fills the reused list and returns the count; only the first
                    // m_GOPCount entries are stamped.
                    m_MKVReader.GetGOP(ref this.m_GOPs1, out this.m_GOPCount);
                    for (int x = 0; x < this.m_GOPCount; x++)
                    {
                        // Example: range Begin 10:00:00 and sample offset 00:05:12.400 give
                        // 10:05:12.400.
                        m_GOPs1[x].Index.FrameDateTime = this.FrameTime = this.m_CurrentPlaybackRange.Begin + m_GOPs1[x].Index.Time;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
                ret = false;
            }
            return ret;
        }

       /// <summary>
       /// Sample buffer reused across reads and passed by ref to GetGOP. m_GOPCount bounds the
       /// entries of the latest read, and m_GOPIndex is the next one GetMediaData hands out.
       /// </summary>
       public List<CQMediaSample> m_GOPs1 = new List<CQMediaSample>();
        bool m_IsSeek = false;
        /// <summary>
        /// Set by each range search; IsEnd reports it and every fetch call stops reading while it
        /// is true.
        /// </summary>
        bool m_IsNoRecordData = false;
        /// <summary>
        /// 開啟錄影檔
        /// </summary>
        /// <param name="name"></param>
        /// <param name="seek"></param>
        /// <returns></returns>
        public bool OpenFile(string name, TimeSpan seek)
        {
            bool ret = true;
            if (m_MKVReader != null)
            {
                m_MKVReader.Close();
                this.m_MKVReader = null;
            }
            this.m_MKVReader = new CQMKVReader();
            this.m_MKVReader.Open(name);
            this.m_MKVReader.IsOnlyKey = this.m_LastIsOnlyKeyFrame;
            this.m_Width = this.m_MKVReader.VideoForamt.biWidth;
            this.m_Height = this.m_MKVReader.VideoForamt.biHeight;
            if (m_LastOrientation == CQPlayBackCommand.Orientations.Rewind)
            {
                this.m_MKVReader.SetOretetion(Oretetions.Rewind);
                this.m_MKVReader.Seek(this.m_MKVReader.Duration);
            }
            return ret;
        }


        /// <summary>
        /// The last sample handed out by GetMediaData.
        /// </summary>
        CQMediaSample m_Frame = new CQMediaSample();

        public CQMediaSample Frame
        {
            get { return m_Frame; }
            set { this.m_Frame = value; }
        }
        /// <summary>
        /// Wall-clock time of the latest stamped sample. GetMediaData compares it with the current
        /// range's merged end to detect leaving the range.
        /// </summary>
        public DateTime FrameTime { get; set; }
        int m_GOPIndex = 0;
        public int m_GOPCount = 0;
        /// <summary>
        /// Hands out one sample per call in Frame and reads a new GOP when the buffer is used up.
        /// noaudio is passed to the reader before each GOP read. With no record data it suspends
        /// and traces the loaded ranges. Exceptions are only traced.
        /// </summary>
        public void GetMediaData(bool onlykey = false, bool noaudio = true)
        {
            try
            {
                if ((DateTime.Now - this.m_LastUpdatePlayBackRangeTime).TotalSeconds > 10)
                {

                    UpdatePlaybackRange();
                }
                if (!this.m_IsSuspend)
                {
                    if (this.m_SeekTime != DateTime.MinValue)
                    {
                        m_IsSeek = true;
                        OpenMP4(m_SeekTime, CQPlayFileManager.SearchPlaybackTypes.FrameTimeIn);
                        this.m_SeekTime = DateTime.MinValue;
                    }
                    bool renew = false;
                    bool isupdate = false;
                    // A frame time past the current range's merged end means playback overran it.
                    // The search resumes from that time, toward the next range forward or by the
                    // previous-day rule when rewinding.
                    if (m_CurrentPlaybackRange != null && FrameTime > m_CurrentPlaybackRange.End_Merge)
                    {
                        OpenMP4(FrameTime, m_LastOrientation == CQPlayBackCommand.Orientations.Forward ? CQPlayFileManager.SearchPlaybackTypes.NextDay : CQPlayFileManager.SearchPlaybackTypes.PreviousDay);
                    }
                    // A still-recording range at the reader's end is not reopened in place as in
                    // the other fetch calls. OpenMP4 with NextDay from the frame time picks the
                    // first range ending after it and reopens only if the file changed.
                    if (this.m_MKVReader.IsEnd() && m_CurrentPlaybackRange != null && m_CurrentPlaybackRange.IsRecording)
                    {
                            isupdate = true;
                    }
                    if (isupdate)
                    {
                        OpenMP4(FrameTime, CQPlayFileManager.SearchPlaybackTypes.NextDay);
                    }

                    // The reader is at its end once its last GOP is read: the next range is opened when that GOP
                    // is played too.
                    if (this.m_MKVReader.IsEnd() && this.m_GOPCount <= this.m_GOPIndex)
                    {
                        renew = true;
                    }
                    if (renew)
                    {
                        // Forward continues from the merged end, so the finished range is
                        // excluded. Rewinding searches before the range's Begin.
                        DateTime timeseek = this.m_CurrentPlaybackRange.Begin;
                        CQPlayFileManager.SearchPlaybackTypes searchtype = CQPlayFileManager.SearchPlaybackTypes.NextDay;
                        if (m_MKVReader.m_Oretetion == Oretetions.Rewind)
                        {
                            searchtype = CQPlayFileManager.SearchPlaybackTypes.PreviousDay;
                            timeseek = m_CurrentPlaybackRange.Begin;
                        }
                        else
                        {
                            timeseek = m_CurrentPlaybackRange.End_Merge;
                        }
                        OpenMP4(timeseek, searchtype);
                    }
                }
                if (!m_IsNoRecordData)
                {

                    // A new GOP is read only when not suspended and the buffer is empty or fully
                    // handed out. Example: GetGOP returns 12 samples; calls 1 to 12 hand out
                    // indexes 0 to 11, and call 13 sees 12 <= 12 and reads again.
                    if (!m_IsSuspend && (this.m_GOPs1.Count == 0 | this.m_GOPCount <= m_GOPIndex))
                    {

                        m_GOPIndex = 0;
                        m_MKVReader.NoAudio = noaudio;
                        m_MKVReader.GetGOP(ref this.m_GOPs1, out this.m_GOPCount);
                    }
                    // Key-only uses just the GOP's first sample and sets the cursor to 1 of 1, so
                    // the next call reads the next GOP and the rest of this one is skipped.
                    if (onlykey)
                    {
                        m_GOPIndex = 0;
                        this.m_GOPCount = 1;
                        this.m_Frame = m_GOPs1.ElementAt(m_GOPIndex);
                        var index = m_GOPs1.ElementAt(m_GOPIndex).Index;
                        var time = m_CurrentPlaybackRange.Begin + index.Time;
                        index.FrameDateTime = this.FrameTime = time;
                        this.m_GOPIndex++;

                    }
                    else
                    {
                        // Hands out the sample at the cursor, stamps its time, and clears the
                        // reported suspension.
                        if (m_GOPIndex < this.m_GOPCount)
                        {
                            this.m_Frame = m_GOPs1.ElementAt(m_GOPIndex);
                            var index = m_GOPs1.ElementAt(m_GOPIndex).Index;
                            var time = m_CurrentPlaybackRange.Begin + index.Time;
                            index.FrameDateTime = this.FrameTime = time;
                            m_IsSeek = false;
                            IsSuspend = false;
                            m_GOPIndex++;
                        }
                        else if (m_IsSuspend)
                        {
                            IsSuspend = true;
                        }
                        else
                        {
                            Trace.WriteLine("");
                        }
                    }
                }
                else if (m_IsNoRecordData)
                {
                    // No range matched: both flags stop reading. A later Resume or Seek command
                    // clears m_IsSuspend.
                    this.m_IsSuspend = this.IsSuspend = true;

                    Trace.WriteLine("this.m_PlayData.VideoData.IsVideoEnd");

                    foreach (var r in this.m_PlayBackRanges)
                    {
                        Trace.WriteLine(r.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
                 
            }
        }

        /// <summary>
        /// True when the last range search found nothing.
        /// </summary>
        public bool IsEnd { get { return this.m_IsNoRecordData; }}
        /// <summary>
        /// Prepares the reader as GetMediaData_GOP does, then re-muxes up to ten GOPs into a fresh
        /// MKV in MKV_Split, using the reader's first video and audio streams. It stops early once
        /// the reader reaches its end and then sets MKV_SplitTime and MKV_SplitDuration. Exceptions
        /// are only traced.
        /// </summary>
        public void GetSplit()
        {
            try
            {
                if ((DateTime.Now - this.m_LastUpdatePlayBackRangeTime).TotalSeconds > 10)
                {
                    UpdatePlaybackRange();
                }
                if (!this.m_IsSuspend)
                {
                    if (this.m_SeekTime != DateTime.MinValue)
                    {
                        m_IsSeek = true;
                        OpenMP4(m_SeekTime, CQPlayFileManager.SearchPlaybackTypes.FrameTimeIn);
                        this.m_SeekTime = DateTime.MinValue;
                    }
                    if (this.m_MKVReader.m_Oretetion == Oretetions.Rewind && !m_MKVReader.IsOnlyKey)
                    {
                        Trace.WriteLine("");
                    }
                    bool renew = false;
                    if (this.m_MKVReader.IsEnd() && m_CurrentPlaybackRange != null && m_CurrentPlaybackRange.IsRecording)
                    {
                        Trace.WriteLine("Update reader");
                        UpdatePlaybackRange();
                        bool isSameFile = (this.m_MKVReader.FileName == m_CurrentPlaybackRange.File);
                        int index = this.m_MKVReader.MediaIndex;
                        this.m_MKVReader.Close();
                        this.m_MKVReader = new CQMKVReader();
                        this.m_MKVReader.Open(this.m_CurrentPlaybackRange.File);
                        this.m_Width = this.m_MKVReader.VideoForamt.biWidth;
                        this.m_Height = this.m_MKVReader.VideoForamt.biHeight;
                        this.m_MKVReader.IsOnlyKey = this.m_LastIsOnlyKeyFrame;

                        if (m_LastOrientation == CQPlayBackCommand.Orientations.Rewind)
                        {
                            this.m_MKVReader.SetOretetion(Oretetions.Rewind);
                            this.m_MKVReader.Seek(this.m_MKVReader.Duration);
                        }
                        if (isSameFile)
                        {
                            Trace.WriteLine("Update reader 1");
                            this.m_MKVReader.MediaIndex = index;//reopen
                            Trace.WriteLine("Update reader 2");
                        }
                        Trace.WriteLine("Update reader 3");
                    }

                    if (this.m_MKVReader.IsEnd())
                    {
                        renew = true;
                    }
                    if (renew)
                    {
                        DateTime timeseek = this.m_CurrentPlaybackRange.Begin;
                        CQPlayFileManager.SearchPlaybackTypes searchtype = CQPlayFileManager.SearchPlaybackTypes.NextDay;
                        if (m_MKVReader.m_Oretetion == Oretetions.Rewind)
                        {
                            searchtype = CQPlayFileManager.SearchPlaybackTypes.PreviousDay;
                            timeseek = m_CurrentPlaybackRange.Begin;
                        }
                        if (m_CurrentPlaybackRange != null)
                            timeseek = searchtype == CQPlayFileManager.SearchPlaybackTypes.NextDay ? m_CurrentPlaybackRange.End_Merge : m_CurrentPlaybackRange.Begin_Merge;
                        OpenMP4(timeseek, searchtype);
                    }
                }
                if (!m_IsNoRecordData)
                {

                    if (!m_IsSuspend)
                    {

                        // The cursor is reset because these GOPs go into the chunk, not out
                        // through GetMediaData.
                        m_GOPIndex = 0;
                        CQMKVWriter muxer = new CQMKVWriter();
                        muxer.AddVideo(m_MKVReader.GetStreamVideo(0));
                        muxer.AddAudio(m_MKVReader.GetStreamAudio(0));
                        // Emptied before writing so that a shorter chunk keeps no bytes of the
                        // previous one.
                        MKV_Split.SetLength(0);
                        muxer.Open(MKV_Split);

                        DateTime splittime = DateTime.MinValue;
                        TimeSpan splitduration = new TimeSpan();
                        // Key-only: each sample's duration becomes its GOP duration, so a key
                        // frame lasts as long as the GOP it stands for. Every written sample's
                        // duration is added, whatever its type; ten GOPs of 2 s give 20 s.
                        if (m_MKVReader.IsOnlyKey)
                        {
                            TimeSpan ts;
                            ts = new TimeSpan();
                            for (int y = 0; y < 10; y++)
                            {
                                m_MKVReader.GetGOP(ref this.m_GOPs1, out this.m_GOPCount);
                                for (int x = 0; x < this.m_GOPCount; x++)
                                {
                                    m_GOPs1[x].Index.Duration = m_GOPs1[x].Index.GOP_Duration;
                                    ts += m_GOPs1[x].Index.GOP_Duration; ;
                                    muxer.WriteNextSample(m_GOPs1[x]);
                                    if (splittime == DateTime.MinValue)
                                        splittime = this.m_CurrentPlaybackRange.Begin + m_GOPs1[x].Index.Time;
                                    splitduration += m_GOPs1[x].Index.Duration;
                                }
                                if (m_MKVReader.IsEnd())
                                    break;
                            }
                            Trace.WriteLine("duration:" + ts.TotalMilliseconds);
                        }
                        else
                        {
                            // Samples keep their own durations and only video samples are summed,
                            // so audio samples add no length.
                            for (int y = 0; y < 10; y++)
                            {
                                m_MKVReader.GetGOP(ref this.m_GOPs1, out this.m_GOPCount);
                                for (int x = 0; x < this.m_GOPCount; x++)
                                {
                                    if (m_MKVReader.IsOnlyKey)
                                        m_GOPs1[x].Index.Duration = m_GOPs1[x].Index.GOP_Duration;
                                    muxer.WriteNextSample(m_GOPs1[x]);
                                    if (splittime == DateTime.MinValue)
                                        splittime = this.m_CurrentPlaybackRange.Begin + m_GOPs1[x].Index.Time;
                                    if (m_GOPs1[x].Index.SampleType == QSampleTypes.Video)
                                        splitduration += m_GOPs1[x].Index.Duration;
                                }
                                if (m_MKVReader.IsEnd())
                                    break;
                            }
                        }
                        // The writer is closed before the rewind so that the chunk is complete
                        // when read from position 0.
                        muxer.Close();

                        MKV_Split.Position = 0;

                        // Taken from the first frame written into the chunk; with none written,
                        // from the first entry of m_GOPs1, which throws when the list is empty.
                        MKV_SplitTime = splittime != DateTime.MinValue ? splittime : this.m_CurrentPlaybackRange.Begin + m_GOPs1[0].Index.Time;
                        MKV_SplitDuration = splitduration;
                    }
                    // While suspended, MKV_Split and its time and duration keep the values of the
                    // last chunk written.
                    if (m_IsSuspend)
                    {
                        this.IsSuspend = true;
                    }
                }
            }

            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);

            }
        }

        /// <summary>
        /// Serialized as an UpdateNewRecords element holding one Record element per entry.
        /// </summary>
        [XmlArray("UpdateNewRecords")]
        [XmlArrayItem("Record")]
        public List<RecordData> UpdateNewRecords { get; set; }

        /// <summary>
        /// Serialized as an UpdateRemoveRecords element holding one Record element per entry.
        /// </summary>
        [XmlArray("UpdateRemoveRecords")]
        [XmlArrayItem("Record")]
        public List<RecordData> UpdateRemoveRecords { get; set; }
        /// <summary>
        /// 取得錄影檔
        /// </summary>
        CQPlayFileManager m_PlayFileManager;
    }
}
