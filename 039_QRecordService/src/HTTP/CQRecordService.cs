/*
 * Serves the recording service's HTTP interface. Process takes the shared read lock and hands GET
 * requests to Get and POST requests to Post. Those upper-case the raw URL, split the path from its
 * query (for POST, the body replaces the query) and switch on the path to a handler. Handlers
 * parse arguments with Parseargs (&-separated groups of comma-separated KEY=value pairs) or
 * Parseargs_MELBETRA (flat &-separated pairs), resolve cameras in m_Devices through
 * GetCamera_Stream and query each camera's play-file database through CQPlayFileManager.
 * MergeRecord and its helpers combine the record lists of several streams into one timeline, and
 * results go back as XML, JSON, plain text, JPEG or media data.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using IQRecordService;
using Microsoft.Xml.Serialization.GeneratedAssembly;
using Newtonsoft.Json;
using JalbeRen;
using JalbeRen.MKV;
using DraneFen.Protocol.Http;
using DraneFen.Protocol.Http.Define;
using QRecordComponent.DB;
using QRecordComponent.DB.Define;
using QRecordService.Define;
using QRecordService.HTTP.MELBETRA;
using QRecordService.Merge;
using QRecordUIDB.Define;



namespace QRecordService.HTTP
{
    /// <summary>
    /// Every call made through Process shares the fields of one instance: the camera list, the
    /// serializers, the lock and the cached login reply.
    /// </summary>
    public class CQRecordService : IQHttpProcess
    {

        /// <summary>
        /// Cameras the handlers work on. The list starts empty and is public, so it is filled from
        /// outside. Handlers look cameras up by the text of IPData.Key or Channel through
        /// GetCamera_Stream. The plain-text queries index it by position, so channel N means
        /// element N-1.
        /// </summary>
        public  List<CameraData> m_Devices;

        /// <summary>
        /// Process enters only the read lock for each request, so requests run side by side here;
        /// nothing in this class takes the write lock.
        /// </summary>
        private ReaderWriterLockSlim m_Lock;

        /// <summary>
        /// One XML serializer per response type. Each is built once in the constructor from the
        /// pre-generated serializer classes and reused by BuildPacket_FromXml. Each must be used
        /// with the object type it was generated for.
        /// </summary>
        private XmlSerializer m_Xml_CQResponseMessage_GetAllRecordStatus;
        private XmlSerializer m_Xml_CQResponseMessage;
        private XmlSerializer m_Xml_SearchEventdByDay;
        private XmlSerializer m_Xml_SearchRecordByDay;
        private XmlSerializer m_Xml_SearchOldDate;
        private XmlSerializer m_Xml_GetDeviceList;
        private XmlSerializer m_Xml_GetHDDStatus;

        static Dictionary<string, CQSearchEventSession> m_SearchEventSession = new Dictionary<string, CQSearchEventSession>();
        
        //
        // AVN.cgi
        //
        private byte[] m_Loginbuffer;
        public bool IsUsing { get; set; }
        public DateTime LastUseTime { get; set; }
        /// <summary>
        /// When RecordControl is null, the start and stop commands write no response at all, while
        /// Reload and EnableSaveEvent still answer.
        /// </summary>
        public IQRecordControl RecordControl { get; set; }
        public IQServerControl ServerControl { get; set; }

        /// <summary>
        /// Shared cache of search sessions. The SEARCH_LIST query adds a new session for
        /// COMMAND=LATEST and hands every other command to the cache, and DownloadCtrl forwards its
        /// whole request here.
        /// </summary>
        public IQHttpCacheManager Caches
        {
            get;
            set;
        }

        public CQFOS_TargetData FOS_Target { get; set; }
        public List<CQFos_Source> FOSs { get; set; }
        public string EagleEyeMAC { get; set; }

        /// <summary>
        /// Stamps LastUseTime and builds every serializer up front, so handlers reuse the same
        /// instances on each request.
        /// </summary>
        public CQRecordService()
        {
            this.LastUseTime = DateTime.Now;
            this.m_Devices = new List<CameraData>();
            this.m_Lock = new ReaderWriterLockSlim();
            m_Xml_CQResponseMessage = new CQResponseMessageSerializer();
            m_Xml_CQResponseMessage_GetAllRecordStatus = new CameraRecordStatussSerializer();
            m_Xml_SearchEventdByDay = new CQSearchEventResultSerializer();
            m_Xml_SearchRecordByDay = new CQSearchRecordResultSerializer();
            m_Xml_SearchOldDate = new CQSearchOldDateResultSerializer();
            m_Xml_GetDeviceList = new CQRecordDevicesSerializer();
            m_Xml_GetHDDStatus = new CQHDDStatusChange_PushSerializer();
        }

        /// <summary>
        /// Splits a flat query such as action=query&amp;type=x into a dictionary. Pairs are
        /// separated by &amp;, each pair is split on =, names are upper-cased and values keep their
        /// case. A piece without = is dropped, and in a=b=c the value is b. A repeated name makes
        /// Dictionary.Add throw, which is not caught here; whenever the method returns, it returns
        /// true.
        /// </summary>
        public static bool Parseargs_MELBETRA(string src, out Dictionary<string, string> dst)
        {
            dst = new Dictionary<string, string>();
            bool result = true;
            string[] sets = src.Split(new string[] { "&" }, StringSplitOptions.None);

            foreach (string set in sets)
            {
                string[] kv = set.Split(new string[] { "=" }, StringSplitOptions.None);
                if (kv.Length > 1)
                {
                    dst.Add(kv[0].ToUpperInvariant(), kv[1]);
                }
            }

            return result;
        }

        /// <summary>
        /// As above; with toupper the values are upper-cased too, as the names are.
        /// </summary>
        public static bool Parseargs_MELBETRA(string src, out Dictionary<string, string> dst, bool toupper)
        {
            bool result = Parseargs_MELBETRA(src, out dst);
            if (toupper)
            {
                // ToDictionary builds a new dictionary, so dst is replaced rather than changed;
                // its keys are already upper-case from the first overload.
                dst = dst.ToDictionary(x => x.Key, x => x.Value.ToUpperInvariant());
            }
            return result;
        }

        /// <summary>
        /// Parses the grouped query form: DATE=D1,CH=0&amp;DATE=D2,CH=1 gives two dictionaries,
        /// each holding DATE and CH. Groups split on &amp;, pairs on commas and key from value on
        /// =. Keys are upper-cased. Every group adds a dictionary, even an empty one, so an empty
        /// string still yields one empty group. Any exception, such as a duplicate key within one
        /// group, is traced and returns false, with dst holding the groups parsed so far.
        /// </summary>
        public static bool Parseargs(string src, out List<Dictionary<string, string>> dst)
        {
            bool result = true;
            dst = new List<Dictionary<string, string>>();
            try
            {
                // At each position String.Split tries the separators in the listed order, so the
                // spaced forms come first and swallow the spaces around a separator. A space not
                // next to a separator, such as the one between date and time in a TIME value,
                // stays in the value.
                string[] args = src.Split(new string[] { " & ", "& ", " &", "&" }, StringSplitOptions.None);
                foreach (string arg in args)
                {
                    Dictionary<string, string> d = new Dictionary<string, string>();
                    string[] datas = arg.Split(new string[] { " , ", " ,", ", ", "," }, StringSplitOptions.None);
                    foreach (string data in datas)
                    {
                        string[] dt = data.Split(new string[] { " = ", "= ", " =", "=" }, StringSplitOptions.None);
                        if (dt.Length > 1)
                        {
                            d.Add(dt[0].ToUpperInvariant(), dt[1]);
                        }
                    }
                    dst.Add(d);
                }
            }
            catch (Exception ex)
            {
                result = false;
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }

            return result;
        }

        /// <summary>
        /// Asks RecordControl to stop every recording, waits two seconds, then replies with a fixed
        /// XML message. The wait happens inside Process's read lock and holds this request's
        /// thread. Without a RecordControl nothing is written to the response.
        /// </summary>
        private void StopAllRecord(CQHttpResponse response)
        {
            if (RecordControl != null)
            {
                RecordControl.RecordControl_StopAll();
                Thread.Sleep(2000);
                CQResponseMessage message = new CQResponseMessage("Process....");
                BuildPacket_FromXml(m_Xml_CQResponseMessage, response, message);
                message = null;
            }
        }

        /// <summary>
        /// Mirror of StopAllRecord: starts every recording, waits two seconds and replies with the
        /// same fixed message. Nothing is written when RecordControl is null.
        /// </summary>
        private void StartAllRecord(CQHttpResponse response)
        {
            if (RecordControl != null)
            {
                RecordControl.RecordControl_StartAll();
                Thread.Sleep(2000);
                CQResponseMessage message = new CQResponseMessage("Process....");
                BuildPacket_FromXml(m_Xml_CQResponseMessage, response, message);
                message = null;
            }
        }

        /// <summary>
        /// Starts recording for each argument group that names a camera by KEY or CH. A stream
        /// selector in the group is resolved but not used, and groups that match no camera are
        /// skipped. The reply follows the two-second wait even when no group matched.
        /// </summary>
        private void StartRecord(CQHttpResponse response, string args, List<CameraData> cameras)
        {
            if (RecordControl != null)
            {
                CameraData camera = null;
                CameraStreamData stream;

                List<Dictionary<string, string>> p;
                Parseargs(args, out p);
                foreach (var d in p)
                {
                    GetCamera_Stream(cameras, d, out camera, out stream);
                    if (camera != null)
                    {
                        RecordControl.RecordControl_Start(camera);
                    }
                }
                Thread.Sleep(2000);
                CQResponseMessage message = new CQResponseMessage("Process....");
                BuildPacket_FromXml(m_Xml_CQResponseMessage, response, message);
                message = null;
            }
        }

        /// <summary>
        /// Same flow as StartRecord, calling RecordControl_Stop for each matched camera.
        /// </summary>
        private void StopRecord(CQHttpResponse response, string args, List<CameraData> cameras)
        {
            if (RecordControl != null)
            {
                CameraData camera = null;
                CameraStreamData stream;
                List<Dictionary<string, string>> p;
                Parseargs(args, out p);
                foreach (var d in p)
                {
                    GetCamera_Stream(cameras, d, out camera, out stream);
                    if (camera != null)
                    {
                        RecordControl.RecordControl_Stop(camera);
                    }
                }
                Thread.Sleep(2000);

                CQResponseMessage message = new CQResponseMessage("Process....");
                BuildPacket_FromXml(m_Xml_CQResponseMessage, response, message);
                message = null;
            }
        }

        /// <summary>
        /// Reloads through RecordControl when one is set. Unlike the start and stop commands, it
        /// replies with the fixed message even when RecordControl is null.
        /// </summary>
        private void Reload(CQHttpResponse response)
        {
            if (this.RecordControl != null)
            {
                this.RecordControl.Reload();
            }

            CQResponseMessage message = new CQResponseMessage("Process....");
            BuildPacket_FromXml(m_Xml_CQResponseMessage, response, message);
            message = null;
        }

        /// <summary>
        /// For each group that resolves to a camera, returns up to COUNT events going back from
        /// TIME, filtered by the space-separated EVENTTYPE names. Get passes the query cut from the
        /// raw URL, so values keep their case while Parseargs still upper-cases the keys. Without
        /// TIME the search starts from DateTime.MaxValue, and without COUNT it takes 120. A TIME or
        /// COUNT that fails to parse leaves DateTime.MinValue or 0, because TryParse writes the
        /// default on failure.
        /// </summary>
        private void SearchEvent(CQHttpResponse response, string args, List<CameraData> cameras)
        {
            // /SEARCHEVENT.CGI?TIME=2017/04/21 00:00:00,COUNT=120,EVENTTYPE=cv.h264.encoding
            List<Dictionary<string, string>> p;
            Parseargs(args, out p);

            CQSearchEventResult result = new CQSearchEventResult();
            foreach (var d in p)
            {
                CameraStreamData stream = null;
                CameraData camera = null;
                GetCamera_Stream(cameras, d, out camera, out stream);
                if (camera != null)
                {
                    CQSearchEventGroup s = new CQSearchEventGroup();
                    
                    DateTime date = DateTime.MaxValue;
                    int count_back = 120;

                    if(d.ContainsKey( "TIME"))
                    {
                        DateTime.TryParse(d["TIME"], out date);
                    }

                    List<string> eventtype = new List<string>();
                    if(d.ContainsKey("EVENTTYPE"))
                    {
                        string[] types = d["EVENTTYPE"].Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                        eventtype.AddRange(types);
                    }

                    if(d.ContainsKey("COUNT"))
                    {
                        Int32.TryParse(d["COUNT"], out count_back);
                    }
                    // The play-file database is opened for each camera and disposed at the end of
                    // this block, before the next group is handled.
                    using (CQPlayFileManager pm = new CQPlayFileManager())
                    {
                        pm.Open(camera.DB_PlayFileManager);
                        List<CQEventManagerData> events;
                        pm.GetEvents_Back(date, count_back , eventtype, out events);
                        foreach (var e in events)
                        {
                            EventData es = new EventData() { Name = e.Name , Time = e.Time, SnapshotID = e.Key  };
                            s.Events.Add(es);
                        }
                    }

                    // The group is labelled with the date part of the search start, so a search
                    // without TIME reports the date part of DateTime.MaxValue.
                    s.Date = date.Date;
                    s.ID = camera.IPData.Key;
                    result.Datas.Add(s);
                }
            }

            BuildPacket_FromXml(m_Xml_SearchEventdByDay, response, result);
        }

        private void SearchEventdByDay(CQHttpResponse response, string args, List<CameraData> cameras)
        {
            // /SEARCHEVENTBYDAY.CGI?DATE=2016/11/30,CH=0
            // /SEARCHEVENTBYDAY.CGI?DATE=2016/11/30,CH=0&DATE=2016/11/29,CH=1
            // Each &-separated group names its own date and camera; one without a date is skipped.
            List<Dictionary<string, string>> p;
            Parseargs(args, out p);

            CQSearchEventResult result = new CQSearchEventResult();
            foreach (var d in p)
            {
                DateTime date;
                if (d.ContainsKey("DATE") && DateTime.TryParse(d["DATE"], out date))
                {
                    CameraStreamData stream = null;
                    CameraData camera = null;
                    GetCamera_Stream(cameras, d, out camera, out stream);
                    if (camera != null)
                    {
                        CQSearchEventGroup s = new CQSearchEventGroup();
                        DateTime last;
                        using (var pm = new CQPlayFileManager())
                        {
                            pm.Open(camera.DB_PlayFileManager);
                            // The latest recorded time comes from the stream with the highest Key
                            // and is passed to GetEvents together with the day. For a camera with
                            // no streams, Last() throws, and Get catches the exception.
                            last = pm.GetLastTime(camera.Streams.OrderBy(x => x.Key).Last().Key);
                            List<CQEventManagerData> events;
                            pm.GetEvents(date , out events, last);
                            foreach (var e in events)
                            {
                                EventData es = new EventData() { Name = e.Name, Time = e.Time, SnapshotID = e.Key };
                                s.Events.Add(es);
                            }
                        }

                        s.Date = date;
                        s.ID = camera.IPData.Key;
                        result.Datas.Add(s);
                    }
                }
            }

            BuildPacket_FromXml(m_Xml_SearchEventdByDay, response, result);
        }

        /// <summary>
        /// Resolves one argument group to a camera and, optionally, one of its streams. KEY wins
        /// over CH, and SUBKEY wins over STREAM. Values are compared with the numbers' ToString
        /// text, so CH=01 does not match channel 1, and the first match in list order is taken.
        /// Both outputs start null, so a missing or unmatched selector leaves null, and stream
        /// stays null whenever camera does. Callers treat a null stream as leaving the choice of
        /// streams to them.
        /// </summary>
        public static void GetCamera_Stream(List<CameraData> cameras , Dictionary<string, string> args , out CameraData camera , out CameraStreamData stream)
        {
            camera = null;
            stream = null;

            if(args.ContainsKey("KEY"))
            {
                var tcamera = cameras.Where(x => x.IPData.Key.ToString() == args["KEY"]);
                if( tcamera.Count() > 0 )
                {
                    camera = tcamera.First();
                }
            }
            else if(args.ContainsKey("CH"))
            {
                var tcamera = cameras.Where(x => x.Channel.ToString() == args["CH"]);
                if (tcamera.Count() > 0)
                {
                    camera = tcamera.First();
                }
            }

            if(camera != null)
            {
                if(args.ContainsKey("SUBKEY"))
                {
                    var tstream = camera.Streams.Where(x => x.Key.ToString() == args["SUBKEY"]);
                    if(tstream.Count() > 0)
                    {
                        stream = tstream.First();
                        return;
                    }
                }
                else if(args.ContainsKey("STREAM"))
                {
                    var tstream = camera.Streams.Where(x => x.Channel.ToString() == args["STREAM"]);
                    if (tstream.Count() > 0)
                    {
                        stream = tstream.First();
                    }
                }
            }
        }

        /// <summary>
        /// Reads the day's record list for each stream, in the given order, into one list per
        /// stream and lets MergeRecord combine them; pm must already be open. With the default
        /// Int32.MaxValue the last list is primary. For GetPlaybackChannels(camera, true) that is
        /// the stream with the highest Key.
        /// </summary>
        public static List<CQMergePlayFileData> SearchRecordByDay_MutliStream(CQPlayFileManager pm, DateTime date, List<CameraStreamData> streams, int mergeresoultion = Int32.MaxValue)
        {
            List<List<CQPlayFileMangerData>> originresult = new List<List<CQPlayFileMangerData>>();
            foreach (var stream in streams)
            {
                List<CQPlayFileMangerData> temp = new List<CQPlayFileMangerData>();
                pm.SearchRecordByDay(date, ref temp, stream.Key);
                originresult.Add(temp);
            }

            return MergeRecord(originresult, mergeresoultion);
        }

        private void SearchRecordByDay(CQHttpResponse response, string args, List<CameraData> cameras)
        {
            // /SEARCHRECORDBYDAY.CGI?DATE=2016/11/30,CH=0
            // /SEARCHRECORDBYDAY.CGI?DATE=2016/11/30,CH=0,STREAM=0
            // Each &-separated group names its own date and camera; one without a date is skipped.
            List<Dictionary<string, string>> p;
            // A parse failure answers 400. Otherwise each group with a parseable DATE and a
            // matching camera adds one record group to a shared result, and the result is
            // serialized after each such group.
            if (Parseargs(args, out p))
            {
                CQSearchRecordResult result = new CQSearchRecordResult();
                foreach (var d in p)
                {
                    bool onlydatetimerange = false;
                    if (d.ContainsKey("ISONLYDATETIMERANGE"))
                    {
                        // Boolean.TryParse ignores case, so the TRUE that Get's upper-casing
                        // produces still switches on range mode; an unparseable value leaves
                        // false.
                        Boolean.TryParse(d["ISONLYDATETIMERANGE"], out onlydatetimerange);
                    }
                    DateTime date;
                    if (d.ContainsKey("DATE") && DateTime.TryParse(d["DATE"], out date))
                    {
                        CameraStreamData stream = null;
                        CameraData camera = null;
                        GetCamera_Stream(cameras, d, out camera, out stream);
                        if (camera != null)
                        {
                            List<CQMergePlayFileData> r = null;
                            // With a stream selected, that stream's files are returned one for
                            // one, without merging.
                            if (stream != null)
                            {
                                using (CQPlayFileManager pm = new CQPlayFileManager())
                                {
                                    pm.Open(camera.DB_PlayFileManager);
                                    List<CQPlayFileMangerData> o = new List<CQPlayFileMangerData>();
                                    pm.SearchRecordByDay(date, ref o, stream.Key);
                                    r = new List<CQMergePlayFileData>();
                                    for (int i = 0; i < o.Count; i++)
                                    {
                                        r.Add(new CQMergePlayFileData(o[i]));
                                    }
                                }
                            }
                            else
                            {
                                
                                // Without a stream, the first and last streams by Key are merged,
                                // and the last one is primary.
                                List<CameraStreamData> streams = GetPlaybackChannels(camera , true);

                                CQPlayFileManager pm = new CQPlayFileManager();
                                pm.Open(camera.DB_PlayFileManager);
                                r = SearchRecordByDay_MutliStream(pm, date, streams);
                                pm.Close();
                                pm.Dispose();
                            }
                            
                            CQSearchRecordGroup s = new CQSearchRecordGroup();
                            s.ID = camera.IPData.Key;
                            // Range mode joins items whose end equals the next item's merged begin
                            // and drops the file names. For example, 10:00-10:05, 10:05-10:10 and
                            // 10:20-10:30 become 10:00-10:10 and 10:20-10:30.
                            if (onlydatetimerange)
                            {
                                RecordData rd = null;
                                foreach (var item in r)
                                {
                                    if (rd == null)
                                    {
                                        rd = new RecordData(item.Begin_Merge, item.End_Merge, null);
                                        s.Records.Add(rd);
                                    }
                                    else
                                    {
                                        if (rd.End == item.Begin_Merge)
                                        {
                                            rd.End = item.End_Merge;
                                        }
                                        else
                                        {
                                            rd = new RecordData(item.Begin_Merge, item.End_Merge, null);
                                            s.Records.Add(rd);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // File mode lists each item's file with its Begin and End, rather
                                // than the Begin_Merge and End_Merge used in range mode.
                                foreach (var id in r)
                                {
                                    s.Records.Add(new RecordData(id.Begin, id.End, id.File));
                                }
                            }
                            result.Datas.Add(s);
                        }               


                        BuildPacket_FromXml(m_Xml_SearchRecordByDay, response, result);
                    }
                }
            }
            else
            {
                response.Set_400();
            }
        }


        /// <summary>
        /// Picks the files of src that overlap the open window (begin, end) and wraps each with its
        /// own span as merged bounds. It then clips the first piece's merged begin and the last
        /// piece's merged end to the window, which assumes src is in time order. A file that only
        /// touches the window is left out. Example: window 10:03-10:07 over files 10:00-10:05 and
        /// 10:05-10:10 gives merged pieces 10:03-10:05 and 10:05-10:07; no overlap gives an empty
        /// list.
        /// </summary>
        private static void FindRange(DateTime begin, DateTime end, List<CQPlayFileMangerData> src , out List<CQMergePlayFileData> dst)
        {
            dst = new List<CQMergePlayFileData>();
            var temps = src.Where(x => x.Begin < end && x.End > begin);
            foreach (var t in temps)
            {
                dst.Add(new CQMergePlayFileData(t, t.Begin, t.End));
            }

            if (dst.Count > 0)
            {
                if (dst.First().Begin_Merge < begin)
                {
                    dst.First().Begin_Merge = begin;
                }
                if (dst.Last().End_Merge > end)
                {
                    dst.Last().End_Merge = end;
                }
            }
        }

        /// <summary>
        /// Combines one time-ordered record list per stream into a single timeline. The list picked
        /// by mergeresoultion is primary, and all its files appear. Gaps before its first file,
        /// between files that do not meet end to begin, and after its last file are filled through
        /// FindRange with clipped pieces of the list one index lower, or of list 0 itself when the
        /// primary is 0. Empty input gives an empty result; any exception is traced and returns
        /// what was built so far.
        /// </summary>
        public static List<CQMergePlayFileData> MergeRecord(List<List<CQPlayFileMangerData>> playfilemanagerdatas, int mergeresoultion)
        {
            List<CQMergePlayFileData> r = new List<CQMergePlayFileData>();

            try
            {
                if (playfilemanagerdatas.Sum(x => x.Count) > 0)
                {
                    // With one list, or with only one list holding records, that list is copied
                    // unchanged and mergeresoultion plays no part.
                    if (playfilemanagerdatas.Count == 1 | playfilemanagerdatas.Count(x => x.Count > 0) == 1)
                    {
                        int id = playfilemanagerdatas.FindIndex(x => x.Count > 0);
                        if (id >= 0)
                        {
                            for (int i = 0; i < playfilemanagerdatas[id].Count; i++)
                            {
                                r.Add(new CQMergePlayFileData(playfilemanagerdatas[id][i]));
                            }
                        }
                    }
                    else if (playfilemanagerdatas.Count > 1)
                    {
                        // Primary index: Int32.MinValue or any value at or below 0 picks 0,
                        // Int32.MaxValue or any value at or above the count picks the last list,
                        // and anything in between is used as is. With three lists, 1 picks list 1
                        // and 7 picks list 2.
                        int idx = playfilemanagerdatas.Count - 1;

                        if (mergeresoultion == Int32.MinValue)
                        {
                            idx = 0;
                        }
                        else if (mergeresoultion == Int32.MaxValue)
                        {
                            idx = playfilemanagerdatas.Count - 1;
                        }
                        else if (mergeresoultion <= 0)
                        {
                            idx = 0;
                        }
                        else if (mergeresoultion >= playfilemanagerdatas.Count)
                        {
                            idx = playfilemanagerdatas.Count - 1;
                        }
                        else
                        {
                            idx = mergeresoultion;
                        }


                        // src is a compacted copy in which records that meet end to begin are
                        // joined into one entry that keeps the first one's file; 10:00-10:05 and
                        // 10:05-10:10 become 10:00-10:10. It is used only to find the overall
                        // bounds below.
                        List<List<CQPlayFileMangerData>> src = new List<List<CQPlayFileMangerData>>();


                        foreach (var l in playfilemanagerdatas)
                        {
                            src.Add(new List<CQPlayFileMangerData>());
                            foreach (var p in l)
                            {
                                if (src.Last().Count == 0)
                                {
                                    src.Last().Add(new CQPlayFileMangerData(0, p.Begin, p.End, p.File, false));
                                }
                                else
                                {
                                    if (src.Last().Last().End == p.Begin)
                                    {
                                        src.Last().Last().End = p.End;
                                    }
                                    else
                                    {
                                        src.Last().Add(new CQPlayFileMangerData(0, p.Begin, p.End, p.File, false));
                                    }
                                }
                            }
                        }



                        // begin_merge and end_merge become the earliest begin and the latest end
                        // over all lists, and they bound the leading and trailing fill.
                        DateTime begin_merge = DateTime.MaxValue;
                        DateTime end_merge = DateTime.MinValue;



                        for (int i = 0; i < src.Count; i++)
                        {
                            if (src[i].Count > 0)
                            {
                                DateTime temp = src[i].Min(x => x.Begin);
                                if (temp < begin_merge)
                                {
                                    begin_merge = temp;
                                }
                            }
                        }

                        for (int i = 0; i < src.Count; i++)
                        {
                            if (src[i].Count > 0)
                            {
                                DateTime temp = src[i].Max(x => x.End);
                                if (end_merge < temp)
                                {
                                    end_merge = temp;
                                }
                            }
                        }


                        // If another list starts earlier than the primary, the span from
                        // begin_merge to the primary's first begin is filled from the fallback
                        // list, and the loop then adds the primary's first file because j stays 0.
                        // Example: primary from 10:00 and fallback from 09:50 give a filler piece
                        // 09:50-10:00. Otherwise the first file is added here and the loop starts
                        // at 1.
                        int j = 0;
                        if (playfilemanagerdatas[idx][0].Begin != begin_merge)
                        {
                            List<CQMergePlayFileData> temps;
                            // _idx is the fallback list: one below the primary, clamped at 0.
                            int _idx = idx - 1;
                            if (_idx < 0)
                            {
                                _idx = 0;
                            }
                            FindRange(begin_merge, playfilemanagerdatas[idx][0].Begin, playfilemanagerdatas[_idx], out temps);
                            r.AddRange(temps);
                        }
                        else if (playfilemanagerdatas[idx][0].Begin == begin_merge)
                        {
                            j = 1;
                            r.Add(new CQMergePlayFileData(playfilemanagerdatas[idx][0]));
                        }


                        // Each primary file that starts exactly where the previous one ended is
                        // added directly. A gap is filled from the fallback list first. Primary
                        // 10:00-10:10 and 10:20-10:30 with fallback 10:05-10:25 give 10:00-10:10,
                        // a filler 10:10-10:20, then 10:20-10:30. A failure while filling one gap
                        // is traced and skips both that filler and that file.
                        for (int i = j; i < playfilemanagerdatas[idx].Count; i++)
                        {
                            if (i == 0)
                            {
                                r.Add(new CQMergePlayFileData(playfilemanagerdatas[idx][i]));
                            }
                            else
                            {
                                if (playfilemanagerdatas[idx][i - 1].End == playfilemanagerdatas[idx][i].Begin)
                                {
                                    r.Add(new CQMergePlayFileData(playfilemanagerdatas[idx][i]));
                                }
                                else
                                {
                                    try
                                    {
                                        if (idx == 0)
                                        {
                                            Trace.WriteLine("");
                                        }
                                        List<CQMergePlayFileData> temps;
                                        int _idx = idx - 1;
                                        if (_idx < 0)
                                        {
                                            _idx = 0;
                                        }

                                        FindRange(playfilemanagerdatas[idx][i - 1].End, playfilemanagerdatas[idx][i].Begin, playfilemanagerdatas[_idx], out temps);
                                        r.AddRange(temps);
                                        r.Add(new CQMergePlayFileData(playfilemanagerdatas[idx][i]));
                                    }
                                    catch (Exception ex)
                                    {
                                        Trace.WriteLine(ex.Message);
                                    }
                                    
                                }
                            }
                        }


                        // Trailing fill: when the last emitted item ends before end_merge, the
                        // fallback list is clipped from the primary's last end to end_merge and
                        // appended. A primary ending at 11:00 and a fallback ending at 11:30 add a
                        // piece up to 11:30.
                        if (r.Last().End < end_merge)
                        {
                            List<CQMergePlayFileData> temps;
                            int _idx = idx - 1;
                            if (_idx < 0)
                            {
                                _idx = 0;
                            }
                            FindRange(playfilemanagerdatas[idx].Last().End, end_merge, playfilemanagerdatas[_idx], out temps);
                            if (temps.Count > 0)
                            {
                                r.AddRange(temps);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }

            return r;
        }

        /// <summary>
        /// Keeps the dates of the first list that appear in every other list, in the first list's
        /// order. A single list is copied whole, and an empty outer list adds nothing. dst is
        /// appended to, not cleared.
        /// </summary>
        private void BuildOldDateGroup(List<List<DateTime>> src , ref List<DateTime> dst)
        {
            if (src.Count > 1)
            {
                for (int i = 0; i < src[0].Count; i++)
                {
                    bool all = true;
                    for (int j = 1; j < src.Count; j++)
                    {
                        if (src[j].Contains(src[0][i]) == false)
                        {
                            all = false;
                            break;
                        }
                    }
                    if (all)
                    {
                        dst.Add(src[0][i]);
                    }
                }
            }
            else if(src.Count == 1)
            {
                dst.AddRange(src.First());
            }
        }

        /// <summary>
        /// Combines per-stream date lists into one sorted list. The loop reassigns temp on each
        /// pass, so the result is the union of the last two lists; SearchOldDate passes at most
        /// two, from GetPlaybackChannels. Union drops duplicates, so [d1, d2] and [d2, d3] give d1,
        /// d2, d3. A single list is copied and sorted with its duplicates kept, and no lists give
        /// an empty result.
        /// </summary>
        public static List<DateTime> MergeOldDate(List<List<DateTime>> data)
        {
            List<DateTime> result = new List<DateTime>();

            if (data.Count > 1)
            {
                IEnumerable<DateTime> temp = null;
                for (int i = 0; i < data.Count - 1; i++)
                {
                    temp = data[i].Union(data[i + 1]);
                }
                result.AddRange(temp);
            }
            else if(data.Count == 1)
            {
                result.AddRange(data.First());
            }

            if (result.Count > 0)
            {
                result = result.OrderBy(x => x).ToList();
            }

            return result;
        }

        /// <summary>
        /// Lists, for each camera, the dates that hold recordings across its first and last streams
        /// by Key. Only groups that name a camera without a stream selector are answered; a matched
        /// stream makes the group add nothing. A camera with no dates still adds an empty group.
        /// </summary>
        private void SearchOldDate(CQHttpResponse response, string args, List<CameraData> cameras)
        {
            CQSearchOldDateResult result = new CQSearchOldDateResult();
            List<Dictionary<string, string>> p;
            Parseargs(args, out p);

            foreach (var d in p)
            {
                List<DateTime> temp_start;
                CameraData camera = null;
                CameraStreamData stream = null;
                GetCamera_Stream(cameras, d, out camera, out stream);
                if (camera != null)
                {
                    if (stream == null)
                    {
                        List<CameraStreamData> streams = GetPlaybackChannels(camera, true);
                        List<List<DateTime>> rs = new List<List<DateTime>>();
                        using (CQPlayFileManager pm = new CQPlayFileManager())
                        {
                            pm.Open(camera.DB_PlayFileManager);
                            foreach (var s in streams)
                            {
                                var stemp = new List<DateTime>();
                                pm.SearchOldDate(out stemp, s.Key);
                                rs.Add(stemp);
                            }
                        }

                        temp_start = MergeOldDate(rs);

                        var new_group = new CQSearchOldDateGroup() { ID = camera.IPData.Key };

                        if(temp_start.Count > 0)
                        {
                            new_group.RecordDates.AddRange(temp_start);
                        }
                        result.Datas.Add(new_group);
                    }
                }
            }

            BuildPacket_FromXml(m_Xml_SearchOldDate, response, result);
        }

        /// <summary>
        /// Returns the first and last streams of a camera, ordered by Key when bykey is true and by
        /// Channel otherwise. When both ends are the same object it returns just that stream, and a
        /// camera with no streams gives an empty list. Keys 3, 1, 2 give the streams with keys 1
        /// and 3; streams in between are not returned.
        /// </summary>
        public static List<CameraStreamData> GetPlaybackChannels(CameraData data , bool bykey)
        {
            List<CameraStreamData> streams = new List<CameraStreamData>();

            if (data.Streams.Count > 0)
            {


                IOrderedEnumerable<CameraStreamData> temp;
                if (!bykey)
                {
                    temp = data.Streams.OrderBy(x => x.Channel);
                }
                else
                {
                    temp = data.Streams.OrderBy(x => x.Key);
                }



                CameraStreamData first = temp.First();
                CameraStreamData last = temp.Last();
                
                if(last == first)
                {
                    streams.Add(last);
                }
                else
                {
                    streams.Add(first);
                    streams.Add(last);
                }               
            }

            return streams;
        }

        

        /// <summary>
        /// Sets 200, serializes obj into the response content at its current position, rewinds to 0
        /// and takes the stream length as the content length, with an XML UTF-8 content type. The
        /// serializer must match obj's type. A serialization exception reaches the caller after the
        /// status has already been set.
        /// </summary>
        private void BuildPacket_FromXml(XmlSerializer xml, CQHttpResponse response, object obj)
        {
            response.Set_200();

            xml.Serialize(response.Content, obj);

            response.Content.Position = 0;
            response.ConentLength = response.Content.Length;
            response.ContentType.Type = "text/xml";
            response.ContentType.Charset = "utf-8";
        }

        /// <summary>
        /// Lists every camera with its streams. IDTYPES=KEY in the first group reports stream IDs
        /// by Key, and the camera ID keeps what CQRecordDevice set from IPData. Any other or
        /// missing value uses channels: a camera's or stream's ID is set to its Channel only when
        /// that channel is above 0. Values arrive upper-cased from Get, so idtypes=key also works.
        /// The reply goes through BuildResp, so it may be JSON.
        /// </summary>
        private void GetDeviceList(CQHttpRequest request , CQHttpResponse response , string args , List<CameraData> cameras)
        {
            bool bykey = false;
            if (!string.IsNullOrEmpty(args))
            {
                List<Dictionary<string, string>> p;
                Parseargs(args, out p);
                if (p.Count > 0 && p.First().ContainsKey("IDTYPES"))
                {
                    // value = CH | KEY
                    bykey = p.First()["IDTYPES"] == "KEY" ? true : false;
                }
                
            }

            CQRecordDevices s = new CQRecordDevices();
            foreach (var camera in cameras)
            {
                CQRecordDevice d = new CQRecordDevice(camera.IPData);
                if (!bykey)
                {
                    if (camera.Channel > 0)
                    {
                        d.ID = camera.Channel;
                    }
                }

                foreach (var c in camera.Streams)
                {
                    CQRecordSubDevice sd = new CQRecordSubDevice();
                    sd.RecordRecipeID = c.RecordRecipe.Key;
                    if (bykey)
                    {
                        sd.ID = c.Key;
                    }
                    else
                    {
                        if(c.Channel > 0)
                        {
                            sd.ID = c.Channel; 
                        }
                        
                    }
                    d.Streams.Add(sd);
                }


                s.Devices.Add(d);
            }


            BuildResp(request, response, m_Xml_GetDeviceList,  s);
        }

        /// <summary>
        /// Adds an Access-Control-Allow-Origin header of * to the response. Then it writes JSON
        /// when the request's ACCEPT header contains the text json, and XML through the given
        /// serializer otherwise. The header is looked up under the upper-case name ACCEPT, and its
        /// value is matched case-sensitively.
        /// </summary>
        private void BuildResp(CQHttpRequest req , CQHttpResponse resp , XmlSerializer xml , object data)
        {
            resp.Headers.Add("Access-Control-Allow-Origin", "*");

            bool isjson = false;
            if (req.Headers.ContainsKey("ACCEPT") && req.Headers["ACCEPT"].Contains("json"))
            {
                isjson = true;
            }



            if (isjson)
            {
                BuildPacket_FromJson(resp, data);
            }
            else
            {
                BuildPacket_FromXml(xml, resp, data);
            }
        }

        /// <summary>
        /// Serializes data with Newtonsoft's default settings, writes the UTF-8 bytes from position
        /// 0 and rewinds. The content length is set to the byte count, not the stream length.
        /// </summary>
        private void BuildPacket_FromJson( CQHttpResponse response, object data)
        {
            string jsondata = JsonConvert.SerializeObject(data);
            byte[] rawdata = Encoding.UTF8.GetBytes(jsondata);
            response.Set_200();
            response.Content.Position = 0;
            response.Content.Write(rawdata , 0 , rawdata.Length);
            response.Content.Position = 0;

            response.ConentLength = rawdata.Length;
            response.ContentType.Type = "application/json";
            response.ContentType.Charset = "utf-8";
        }

        /// <summary>
        /// Returns the JPEG snapshot stored for an event. Only the first group is used; it must
        /// name a camera and carry EVENTKEY, or the loop stops with no path. The path from GetImage
        /// is served only if the file exists; otherwise nothing is written and no status is set
        /// here. EVENTKEY's value arrives upper-cased from Get.
        /// </summary>
        private void GetEventImage(CQHttpResponse response, string args , List<CameraData>cameras)
        {
            List<Dictionary<string, string>> p;
            Parseargs(args, out p);

            string file_snapshot = "";
            foreach (var d in p)
            {
                CameraData camera = null;
                CameraStreamData stream = null;
                GetCamera_Stream(cameras, d, out camera, out stream);
                if (camera == null || d.ContainsKey("EVENTKEY") == false)
                {
                    break;
                }
                using (CQPlayFileManager pm = new CQPlayFileManager())
                {
                    pm.Open(camera.DB_PlayFileManager);
                    pm.GetImage(0, out file_snapshot, d["EVENTKEY"]);
                }

                break;
            }

            if (File.Exists(file_snapshot))
            {
                response.Set_200();
                CQContentType ct = new CQContentType();
                ct.Type = "image/jpeg";
                response.SetContent(File.ReadAllBytes(file_snapshot), ct);
            }
            else
            {
                Trace.WriteLine( "GetEventImage 4");
            }
        }

        /// <summary>
        /// Builds an in-memory Matroska clip of GOPCOUNT groups of pictures starting at TIME. The
        /// camera comes from the first group that resolves one, while TIME and GOPCOUNT may sit in
        /// any group. The last parseable TIME wins, and an unparseable GOPCOUNT resets the count to
        /// 0. All three are required. Without them, or when GetPlayFile sets haverecord to true,
        /// nothing is written and no status is set.
        /// </summary>
        private void GetPlaybackData(CQHttpRequest request , CQHttpResponse response , string args , List<CameraData> cameras)
        {
            // GetPlaybackData.cgi?CH=111141987393,TIME=2017/4/19 2:51:25,GOPCOUNT=1


            List<Dictionary<string, string>> p;
            Parseargs(args, out p);


            CameraData camera = null;
            CameraStreamData stream = null;
            DateTime playtime = DateTime.MinValue;
            Int32 gopcount = 0;

            for (int i = 0; i < p.Count; i++)
            {
                var d = p.ElementAt(i);
                if (camera == null)
                {
                    GetCamera_Stream(cameras, d, out camera, out stream);
                }

                if(d.ContainsKey("TIME"))
                {
                    DateTime time;
                    if (DateTime.TryParse(d["TIME"] , out time))
                    {
                        playtime = time;
                    }
                }

                if(d.ContainsKey("GOPCOUNT"))
                {
                    Int32.TryParse(d["GOPCOUNT"], out gopcount);
                }
            }


            if(playtime != DateTime.MinValue && camera != null && gopcount > 0)
            {
                CQPlayFileMangerData data = new CQPlayFileMangerData();
                bool haverecord;
                using (CQPlayFileManager pm = new CQPlayFileManager())
                {
                    pm.Open(camera.DB_PlayFileManager);
                    // GetPlayFile fills data with a file and its begin time for playtime. The seek
                    // offset is playtime minus that begin, so 10:02:30 in a file that begins at
                    // 10:00:00 seeks 2 min 30 s.
                    pm.GetPlayFile(playtime, data, out haverecord);
                }
                if (haverecord == false)
                {
                    CQMKVReader reader = new CQMKVReader();
                    reader.Open(data.File);
                    reader.Seek(playtime - data.Begin);

                    // The writer copies video stream 0 and audio stream 0 of the source and then
                    // receives every sample of each GOP read. count tells how many entries of the
                    // reused gop list are valid.
                    CQMKVWriter writer = new CQMKVWriter();
                    writer.AddVideo(reader.GetStreamVideo(0));
                    writer.AddAudio(reader.GetStreamAudio(0));


                    MemoryStream m = new MemoryStream();
                    writer.Open(m);

                    List<CQMediaSample> gop = new List<CQMediaSample>();
                    int count;

                    for (int i = 0; i < gopcount; i++)
                    {
                        reader.GetGOP(ref gop, out count);

                        for (int j = 0; j < count; j++)
                        {
                            writer.WriteNextSample(gop[j]);
                        }
                    }
                    writer.Close();
                    reader.Close();

                    response.Set_200();
                    CQContentType c = new CQContentType();
                    c.Type = "video/x-matroska";
                    // The memory stream is rewound so that the response reads the clip from its
                    // start.
                    m.Position = 0;
                    response.SetContent(m, c);
                }
            }

            
        }

        private void GetBackup(CQHttpRequest request , CQHttpResponse response , string args , List<CameraData> cameras)
        {
            // /BACKUP.CGI?BEGIN=2017/2/23 00:00:03&END=2017/2/23 00:00:48&DATE=2017/2/23&CH=0

            List<Dictionary<string, string>> p;
            Parseargs(args, out p);

            // Every group with parseable BEGIN and END adds a range, and the camera comes from the
            // first group that resolves one; DATE is not read. No range or no camera answers 400.
            List<CQBackupTimeRange> ranges = new List<CQBackupTimeRange>();
            CameraData camera = null;
            CameraStreamData stream = null;
            for (int i = 0; i < p.Count; i++)
            {
                var d = p.ElementAt(i);
                if(camera == null)
                {
                    GetCamera_Stream(cameras, d, out camera, out stream);
                }

                if(d.ContainsKey("BEGIN") && d.ContainsKey("END"))
                {
                    DateTime begin, end;
                    if(DateTime.TryParse(d["BEGIN"] , out begin) && DateTime.TryParse(d["END"], out end))
                    {
                        ranges.Add(new CQBackupTimeRange(begin, end));
                    }
                }
            }

            if(ranges.Count > 0 && camera != null)
            {
                // CQMerge
                CQMerge merge = null;
                string stype = "avi";

                // The container is MP4 when the request's Content-Type contains mp4, and AVI
                // otherwise; the download name's extension follows the container.
                if (request.Headers.ContainsKey("CONTENT-TYPE") && request.Headers["CONTENT-TYPE"].Contains("mp4"))
                {
                    merge = new CQMP4Merge();
                    stype = "mp4";
                }

                if (merge == null)
                {
                    merge = new CQAVIMerge();
                }

                DateTime actual_d = DateTime.MinValue;
                DateTime actual_t = DateTime.MaxValue;
                // A selected stream is exported; otherwise the stream with the lowest Key is used.
                int streamid = stream == null ?  camera.Streams.Min(x => x.Key) : stream.Key;
                // Set reads the ranges from the camera's database and reports the actual first and
                // last times. A failed Set, or one with no data, answers 404; only the no-data
                // case disposes merge here.
                if (merge.Set(camera.DB_PlayFileManager, streamid , ranges, out actual_d, out actual_t))
                {
                    if (merge.IsNoRecordData)
                    {
                        response.Set_404();
                        merge.Dispose();
                    }
                    else
                    {
                        // The merge object itself becomes the response content stream, rewound to
                        // 0. The file name joins the actual begin and end in invariant yyyy-MM-dd
                        // HH_mm_ss form, followed by the extension.
                        merge.Position = 0;
                        response.Set_200();
                        response.SetContent(merge, null);
                        response.ContentType.Type = "application/force-download";
                        response.Headers.Add("Content-Transfer-Encoding", "Binary");
                        string filename = string.Format("{0}-{1}.{2}", actual_d.ToString("yyyy-MM-dd HH_mm_ss", System.Globalization.DateTimeFormatInfo.InvariantInfo), actual_t.ToString("yyyy-MM-dd HH_mm_ss", System.Globalization.DateTimeFormatInfo.InvariantInfo), stype);

                        response.Headers.Add("Content-Disposition", "attachment;filename=" + filename);
                    }
                }
                else
                {
                    response.Set_404();
                }
            }
            else
            {
                response.Set_400();
            }
        }

        /// <summary>
        /// Reports each camera's key as XML, together with the Key and RecordStatus of each of its
        /// streams. Exceptions are traced, and the method returns true in every case.
        /// </summary>
        private bool GetAllRecordStatus(CQHttpResponse response, List<CameraData> cameras)
        {
            bool result = true;
            try
            {
                CameraRecordStatuss css = new CameraRecordStatuss();
                foreach (CameraData camera in cameras)
                {
                    CameraRecordStatus temp = new CameraRecordStatus();
                    temp.ID = camera.IPData.Key;
                    foreach (var item in camera.Streams)
                    {
                        temp.StreamStatus.Add( new CameraStreamRecordStatus { ID = item.Key, Status = item.RecordStatus });
                    }
                    css.RecordStatus.Add(temp);
                }

                BuildPacket_FromXml(m_Xml_CQResponseMessage_GetAllRecordStatus, response, css);

                css.RecordStatus.Clear();
                css = null;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }

            return result;

        }

        /// <summary>
        /// Reports free and total bytes of each drive that holds a camera's RecordFolder. Cameras
        /// are grouped by the folder's root, so D:\Rec\Cam1 gives D:\. Roots with no matching drive
        /// are left out, and with no cameras an empty list is sent.
        /// </summary>
        private bool GetHDDStatus(CQHttpResponse response, List<CameraData> cameras)
        {
            bool result = true;

            try
            {
                var temp = cameras.GroupBy(x => Directory.GetDirectoryRoot(x.RecordFolder));

                CQHDDStatusChange_Push r = new CQHDDStatusChange_Push();

                if (temp.Count() > 0)
                {
                    // DriveInfo.Name carries the same form as the root that GetDirectoryRoot
                    // returns, such as D:\, which lets the group keys match the dictionary keys.
                    DriveInfo[] drives = DriveInfo.GetDrives();
                    Dictionary<string, DriveInfo> real = new Dictionary<string, DriveInfo>();
                    foreach (DriveInfo drive in drives)
                    {
                        real.Add(drive.Name, drive);
                    }

                    foreach (var group in temp)
                    {
                        if (real.ContainsKey(group.Key))
                        {
                            CQHDDStatusChange_PushData hdd = new CQHDDStatusChange_PushData();
                            hdd.Free = real[group.Key].TotalFreeSpace;
                            hdd.Name = group.Key;
                            hdd.Total = real[group.Key].TotalSize;
                            r.HDDs.Add(hdd);
                        }
                    }
                }
                BuildPacket_FromXml(m_Xml_GetHDDStatus, response, r);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }
            return result;
        }

        /// <summary>
        /// Passes IP and PORT from a single argument group to ServerControl and answers 200; any
        /// other number of groups answers 400. An empty query still forms one empty group, so it
        /// passes an empty IP and port -1. A PORT that fails to parse becomes 0.
        /// </summary>
        private bool GetUpdateHttpServerAddress(CQHttpResponse response, string args)
        {
            bool result = true;
            try
            {
                List<Dictionary<string, string>> p;
                Parseargs(args, out p);
                string ip = "";
                int port = -1;
                if (p.Count == 1)
                {
                    if (p[0].ContainsKey("IP"))
                    {
                        ip = p[0]["IP"];
                    }
                    if (p[0].ContainsKey("PORT"))
                    {
                        Int32.TryParse(p[0]["PORT"], out port);
                    }

                    ServerControl.ServerControl_HttpUpdateAddress(ip, port);
                    response.Set_200();
                }
                else
                {
                    response.Set_400();
                }      
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }

            return result;
        }

        /// <summary>
        /// Extracts one JPEG frame at TIME from the recording. Only the first group counts; it
        /// needs a camera and a parseable TIME, or the loop stops and no image is served. The play
        /// file and its start come from the selected stream or the one with the lowest Key. FFmpeg
        /// grabs the frame at TIME minus that start into a temporary file named after the current
        /// ticks. The file is served and then deleted, and a failed delete is only traced.
        /// </summary>
        private bool GetSnapshot(CQHttpResponse response, string args, List<CameraData> cameras)
        {
            bool result = true;

            try
            {
                List<Dictionary<string, string>> p;
                Parseargs(args, out p);
                string snapdate = string.Format("{0}.jpg", DateTime.Now.Ticks);

                foreach (var d in p)
                {
                    CameraData camera = null;
                    CameraStreamData stream = null;
                    GetCamera_Stream(cameras, d, out camera, out stream);
                    if (camera == null || d.ContainsKey("TIME") == false)
                    {
                        break;
                    }
                    DateTime dt;
                    string f_video="";
                    if (DateTime.TryParse(d["TIME"], out dt) == false)
                    {
                        break;
                    }
                    DateTime playfile_time;
                    using (var pm = new CQPlayFileManager())
                    {
                        pm.Open(camera.DB_PlayFileManager);
                        pm.GetSnapshotPlayFile(dt, stream == null ? camera.Streams.Min(x => x.Key) : stream.Key , out f_video , out playfile_time);
                    }

                    if (string.IsNullOrEmpty(f_video))
                    {
                        break;
                    }


                    using (var ff = new QFFmpeg.FFmpeg())
                    {
                        ff.Snapshot(f_video, dt - playfile_time, snapdate);
                        // The path actually written is taken from ff.OutputFile before the using
                        // block disposes the object and the break leaves the loop.
                        snapdate = ff.OutputFile;
                        break;
                    }
                }

                if (File.Exists(snapdate))
                {
                    response.Set_200();
                    CQContentType ct = new CQContentType();
                    ct.Type = "image/jpeg";
                    response.SetContent(File.ReadAllBytes(snapdate), ct);
                    try
                    {
                        File.Delete(snapdate);
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(ex.Message);
                        Trace.WriteLine(ex.StackTrace);
                    }
                }
                else
                {
                    Trace.WriteLine("GetSnapshot 4");
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }

            return result;
        }

        /// <summary>
        /// Routes POST requests by their upper-cased path. When the request has a body, the body
        /// text replaces the query string and keeps its own case. Read may return fewer bytes than
        /// ConentLength, so only the bytes read are decoded. Only the LOGIN, power NetworkBK and
        /// DownloadCtrl paths are handled; any other path is traced and left without a status.
        /// Exceptions are traced, and the result stays true.
        /// </summary>
        private bool Post(CQHttpRequest request , CQHttpResponse response, object obj)
        {
            bool result = true;

            var url = request.RawUrl.ToUpperInvariant();
            string[] entry = url.Split(new string[] { "?" }, StringSplitOptions.None);
            
            try
            {
                if (entry[0].Length > 0)
                {
                    string args = entry.Length > 1 ? entry[1] : "";
                    if (request.ConentLength > 0)
                    {
                        request.Content.Position = 0;
                        byte[] content = new byte[request.ConentLength];
                        int length = request.Content.Read(content, 0, (int)request.ConentLength);
                        args = Encoding.UTF8.GetString(content, 0, length);
                    }

                    Trace.WriteLine(string.Format("{0} {1}", url, args));

                    switch (entry[0])
                    {
                        case "/LOGIN.CGI":
                            {
                                Login(response , args);
                            }
                            break;
                        case "/CGI-BIN/POWER/NETWORKBK.CGI":
                            {
                                NetworkBK(request , response , args , m_Devices);
                            }
                            break;
                        case "/CGI-BIN/POWER/DOWNLOADCTRL.CGI":
                            {
                                DownloadCtrl(request, response, args, m_Devices);
                            }
                            break;                            
                        default:
                            {
                                Trace.WriteLine("Post 200");
                            }
                            break;
                    }
                }
                else
                {
                    Trace.WriteLine("");
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.StackTrace);
                Trace.WriteLine(ex.Message);
                
            }

            return result;
        }

        /// <summary>
        /// Routes GET requests by their upper-cased path. The query is upper-cased along with the
        /// path, so most handlers see upper-case values; SEARCHEVENT and NetworkBK take the query
        /// cut from the raw URL instead. An unknown path answers 200 with an empty body. Any
        /// exception is traced and makes the method return false.
        /// </summary>
        public bool Get(CQHttpRequest request, CQHttpResponse response, object obj)
        {
            bool result = true;
            

            var url = request.RawUrl.ToUpperInvariant();
            
            Trace.WriteLine(url);
            // RemoveEmptyEntries keeps a URL that ends in ? from producing an empty query part,
            // and anything after a second ? is ignored.
            string[] pages = url.Split(new string[] { "?" }, StringSplitOptions.RemoveEmptyEntries);
            try
            {
                if (pages[0].Length > 0)
                {

                    string args = pages.Length > 1 ? pages[1] : "";

                    switch (pages[0])
                    {
                        case "/GETDEVICELIST.CGI":
                            {
                                GetDeviceList(request , response , args, m_Devices);
                            }
                            break;
                        case "/RELOAD.CGI":
                            {
                                Reload(response);
                            }
                            break;
                        case "/STARTALLRECORD.CGI":
                            {
                                StartAllRecord(response);
                            }
                            break;
                        case "/STARTRECORD.CGI":
                            {
                                StartRecord(response, args, m_Devices);
                            }
                            break;
                        case "/STOPALLRECORD.CGI":
                            {
                                StopAllRecord(response);
                            }
                            break;
                        case "/STOPRECORD.CGI":
                            {
                                StopRecord(response, args, m_Devices);
                            }
                            break;
                        case "/SEARCHOLDDATE.CGI":
                            {
                                SearchOldDate(response, args, m_Devices);
                            }
                            break;
                        case "/SEARCHRECORDBYDAY.CGI":
                            {
                                SearchRecordByDay(response, args, m_Devices);
                            }
                            break;
                        case "/SEARCHEVENTBYDAY.CGI":
                            {
                                SearchEventdByDay(response , args , m_Devices);
                            }
                            break;
                        case "/SEARCHEVENT.CGI":
                            {
                                // The event types are matched as the recorder stored the names, so they keep their case.
                                SearchEvent(response, request.RawUrl.Substring(pages[0].Length).TrimStart('?'), m_Devices);
                            }
                            break;
                        case "/GETEVENTIMAGE.CGI":
                            {
                                GetEventImage(response , args , m_Devices);
                            }
                            break;
                        case "/BACKUP.CGI":
                            {
                                GetBackup(request , response , args , m_Devices);
                            }
                            break;                       
                        case "/GETALLRECORDSTATUS.CGI":
                            {
                                GetAllRecordStatus(response, m_Devices);
                            }
                            break;
                        case "/GETHDDSTATUS.CGI":
                            {
                                GetHDDStatus(response, m_Devices);
                            }
                            break;
                        case "/GETSNAPSHOT.CGI":
                            {
                                GetSnapshot(response , args , m_Devices);
                            }
                            break;
                        case "/UPDATEHTTPSERVERADDRESS.CGI":
                            {
                                GetUpdateHttpServerAddress(response, args);
                            }
                            break;
                        case "/GETPLAYBACKDATA.CGI":
                            {
                                GetPlaybackData(request, response, args, m_Devices);
                            }
                            break;
                        case "/ENABLESAVEEVENT.CGI":
                            {
                                EnableSaveEvent(response, args);
                            }
                            break;
                        // Melbetra
                        
                        case "/LOGIN.CGI":
                            {
                                Login(response , args);
                            }
                            break;                        
                        case "/CGI-BIN/NOBODY/MACHINE.CGI":
                            {
                                Machine(response, args);
                            }
                            break;
                        case "/CGI-BIN/NOBODY/CAPABILITY.CGI":
                            {
                                Capability(response , args);
                            }
                            break;
                        case "/CGI-BIN/POWER/NETWORKBK.CGI":
                        case "/CGI-BIN/SUPERVISOR/NETWORKBK.CGI":
                            {
                                // An event list's types are matched as the recorder stored the names, so they keep their case.
                                NetworkBK(request, response, request.RawUrl.Substring(pages[0].Length).TrimStart('?'), m_Devices);
                            }
                            break;
                        case "/CGI-BIN/GUEST/VIDEO.CGI":
                            {
                                Video(response, args, this.m_Devices);
                            }
                            break;
                            // The favicon request gets an empty 200 reply.
                            case "/FAVICON.ICO":
                            {
                                response.Set_200();
                            }
                            break;
                        case "/CGI-BIN/USER/CONFIG.CGI":
                            {
                                Config(response, args);
                            }
                            break; 
                            
                        default:
                        {

                            response.Set_200();
                            Trace.WriteLine("Get 200");
                        }
                            break;
                    }
                }
                else
                {
                    response.Set_400();
                }
            }
            catch (Exception ex)
            {
                result = false;
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }

            return result;

        }

        /// <summary>
        /// Serves a fixed text file from a relative folder, with line endings changed to LF and the
        /// text encoded as ASCII, together with fixed server and no-cache headers. The file is read
        /// on every call, and the content length is taken from the stream after writing.
        /// </summary>
        private bool Config(CQHttpResponse response, string args)
        {
            var result = true;
            string page = File.ReadAllText("EagleEyes_Sumlate/Config.txt");
            page = page.Replace("\r\n", "\n");
            byte[] config = Encoding.ASCII.GetBytes(page);
            response.Content.Write(config, 0, config.Length);
            response.Content.Position = 0;

            response.Headers.Add("nServer", "Linux/2.x UPnP/1.0 Melbetra/1.0");
            response.Headers.Add("Pragma", "no-cache");
            response.Headers.Add("Cache-Control", "no-cache");
            response.Headers.Add("Date", "Tue, 27 Jun 2017 09:00:18 GMT");
            response.ConentLength = response.Content.Length;
            response.ContentType.Type = "text/pain";
            response.Set_200();

            return result;
        }

        /// <summary>
        /// Serves the stored snapshot of the camera chosen by the 1-based NVR_CHANNEL, so 2 gives
        /// the second camera. The bound is checked against m_Devices while cameras is indexed; Get
        /// passes m_Devices itself, so the two agree. Every request answers 200, and a missing,
        /// unparseable or out-of-range channel gets an empty body.
        /// </summary>
        private bool Video(CQHttpResponse response , string args , List<CameraData> cameras)
        {
            bool result = true;
            
            Dictionary<string, string> p;

            Parseargs_MELBETRA(args, out p);
            Int32 ch;
            if (p.ContainsKey("NVR_CHANNEL") && Int32.TryParse(p["NVR_CHANNEL"] , out ch))
            {
                if (ch > 0 && ch - 1 < m_Devices.Count)
                {
                    byte[] data =  cameras[ch - 1].SnapshotRaw.ToArray();
                    response.Content.Write(data, 0, data.Length);
                    response.Content.Position = 0;

                    response.ConentLength = response.Content.Length;
                    response.ContentType.Type = "image/jpeg";
                }

                response.Set_200();
            }

            response.Set_200();

            return result;
        }
        
        /// <summary>
        /// Hands the request and its raw argument text to the shared cache, which writes the
        /// response; the cache's result is not used.
        /// </summary>
        private bool DownloadCtrl(CQHttpRequest request , CQHttpResponse response , string args , List<CameraData> cameras)
        {
            Caches.Process(request, response, args);
            return true;
        }

        private bool NetworkBK(CQHttpRequest request , CQHttpResponse response, string args , List<CameraData> cameras)
        {
            /*
             * NetworkBK.cgi?
             *      ACTION                      Action of Strings
             *                                      QUERY       sommand for desc for query the status of reord type 
             *                                                      TYPE
             *                                                          Sammand for desc for request of query action
             *                                                              LIST_TYPE_SET 
             *                                                              RECORD_MONTH
             *                                                              RECORD_DAY    NOBODY group account
             *                                                              RECORD_MIN    NOBODY group account
             *                                                      CHANNEL
             *                                                          Sammand for desc the the channel list 
             *                                                      START_TIME
             *                                                          Sammand for desc the the start time
             *                                                              Example         START_TIME=2017 4 16
             * 
             * return
             *      list_type_set
             *      day
             *      min
             */

            Dictionary<string, string> d;
            // Parseargs_MELBETRA upper-cases only names. ACTION and TYPE values are upper-cased
            // below, while other values such as START_TIME and CHANNEL keep their text. From GET
            // the text is the raw query; from POST it is the body when there is one.
            Parseargs_MELBETRA(args, out d);

            string action = "";
            if (d.ContainsKey("ACTION"))
            {
                action = d["ACTION"].ToUpperInvariant();
            }


            // Only ACTION=QUERY with a TYPE is handled. Any other request returns true with
            // nothing written and no status set here.
            if (d.ContainsKey("TYPE") && action == "QUERY")
            {
                string type = d["TYPE"].ToUpperInvariant();
                switch (type)
                {
                    case "LIST_TYPE_SET":
                        {
                            StringBuilder result = new StringBuilder();
                            result.Append("0\n");
                            result.Append("OK\n");
                            result.Append("list_type_set=Manual,System,Alarm,Timer,Motion,Inflow,Outflow,Virtual Fence,Oneway,Scene Change,PIR\n");

                            byte[] data = Encoding.ASCII.GetBytes(result.ToString());
                            response.Content.Write(data, 0, data.Length);
                            response.Content.Position = 0;
                            response.ConentLength = response.Content.Length;
                            response.ContentType.Type = "text/pain";
                            response.Set_200();
                        }
                        break;
                    case "RECORD_MONTH":
                        {
                            // The months of START_TIME's year that hold recordings, per channel:
                            // month=M1;M2;...;&channel=x, or month=-1;&channel=x for none.
                            StringBuilder result = new StringBuilder("0\nOK\n");
                            // START_TIME is split on spaces, and only its first token, the year,
                            // is used; without a year or CHANNEL the reply is just the two header
                            // lines. Each space-separated channel token gets its own line. A
                            // number from 1 to the camera count selects camera N-1, and
                            // SearchMonth fills one list from all its streams; any other token
                            // answers -1.
                            string[] p = d.ContainsKey("START_TIME") ? d["START_TIME"].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries) : new string[0];
                            int year;
                            if (p.Length > 0 && int.TryParse(p[0], out year) && d.ContainsKey("CHANNEL"))
                            {
                                foreach (string c in d["CHANNEL"].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                                {
                                    int i;
                                    List<DateTime> months = new List<DateTime>();
                                    if (int.TryParse(c, out i) && i >= 1 && i <= cameras.Count)
                                    {
                                        using (CQPlayFileManager pm = new CQPlayFileManager())
                                        {
                                            pm.Open(cameras[i - 1].DB_PlayFileManager);
                                            foreach (CameraStreamData stream in cameras[i - 1].Streams)
                                                pm.SearchMonth(new DateTime(year, 1, 1), ref months, stream.Key);
                                        }
                                    }
                                    // Months from all streams are made distinct and sorted, so 5,
                                    // 3, 5 give 3;5;.
                                    string list = string.Join("", months.Select(x => x.Month).Distinct().OrderBy(x => x).Select(x => x + ";"));
                                    result.Append(string.Format("month={0}&channel={1}\n", list.Length > 0 ? list : "-1;", c));
                                }
                            }
                            byte[] data = Encoding.ASCII.GetBytes(result.ToString());
                            response.Content.Write(data, 0, data.Length);
                            response.Content.Position = 0;
                            response.ConentLength = response.Content.Length;
                            response.ContentType.Type = "text/pain";
                            response.Set_200();
                        }
                        break;
                    case "RECORD_DAY":
                        {
                            // Query record file status of every day.
                            // Day=D1;D2;D...;Dn&channel=x, x stands for channle no. range is 0 ~31. 
                            // value of Dx means X's day -- display ‘X’, no video data on that day--display ‘-1’, 
                            // otherwise display ‘0’
                            List<Int32> channels = new List<Int32>();
                            DateTime first = DateTime.MinValue;
                            if (d.ContainsKey("CHANNEL"))
                            {
                                string[] p = d["CHANNEL"].Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                                for(int i = 0 ; i < p.Length ; ++i)
                                {
                                    Int32 ch;
                                    if(Int32.TryParse(p[i] , out ch))
                                    {
                                        channels.Add(ch);
                                    }
                                }
                            }

                            // START_TIME gives year and month as its first two tokens and becomes
                            // the first day of that month at midnight, parsed with the current
                            // culture. A value with fewer than two tokens throws here, and Get
                            // catches the exception.
                            if(d.ContainsKey("START_TIME"))
                            {
                                string[] p = d["START_TIME"].Split(new string[] { " ", }, StringSplitOptions.RemoveEmptyEntries);

                                DateTime.TryParse(string.Format("{0}/{1}/1 00:00:00", p[0], p[1]), out first);
                            }
                            
                            StringBuilder result = new StringBuilder();
                            result.Append("0\n");
                            result.Append("OK\n");

                            
                            
                            // Without a month start or at least one channel number, only the
                            // header lines are sent.
                            if (first != DateTime.MinValue && channels.Count > 0)
                            {
                                for (int i = 0; i < channels.Count; ++i)
                                {
                                    // Channel N is the recorder's camera N, as in the download and the event list.
                                    if (channels[i] >= 1 && channels[i] <= cameras.Count)
                                    {
                                        CameraData d1 = cameras[channels[i] - 1];

                                        List<DateTime> ds;
                                        using (CQPlayFileManager pm = new CQPlayFileManager())
                                        {
                                            pm.Open(d1.DB_PlayFileManager);
                                            // SearchDay returns the days of first's month that
                                            // hold records, and their day numbers are listed: days
                                            // 3 and 17 on channel 1 give day=3;17;&channel=1. A
                                            // channel with no such days, or outside 1 to the
                                            // camera count, gets day=-1;.
                                            pm.SearchDay(first, out ds);
                                        }

                                        if (ds.Count > 0)
                                        {
                                            StringBuilder r = new StringBuilder();
                                            r.Append("day=");
                                            foreach (DateTime day in ds)
                                            {
                                                r.Append(string.Format("{0};", day.Day));
                                            }
                                            r.Append(string.Format("&channel={0}\n", channels[i]));

                                            result.Append(r.ToString());

                                        }
                                        else
                                        {
                                            result.Append(string.Format("day=-1;&channel={0}\n", channels[i]));
                                        }
                                    }
                                    else
                                    {
                                        result.Append(string.Format("day=-1;&channel={0}\n", channels[i]));
                                    }
                                }
                            }

                            byte[] data = Encoding.ASCII.GetBytes(result.ToString());
                            response.Content.Write(data, 0, data.Length);
                            response.Content.Position = 0;
                            response.ConentLength = response.Content.Length;
                            response.ContentType.Type = "text/pain";
                            response.Set_200();
                        }
                        break;
                    case "RECORD_MIN":
                        {
                            List<Int32> channels = new List<Int32>();
                            // Reports which minutes of one day hold recordings, per channel.
                            // START_TIME needs year, month and day as three space-separated
                            // tokens. The channel's first and last streams by Key are merged with
                            // the last one as primary, then joined into continuous ranges as in
                            // SearchRecordByDay's range mode.
                            DateTime first = DateTime.MinValue;
                            if (d.ContainsKey("CHANNEL"))
                            {
                                string[] p = d["CHANNEL"].Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                                for (int i = 0; i < p.Length; ++i)
                                {
                                    Int32 ch;
                                    if (Int32.TryParse(p[i], out ch))
                                    {
                                        channels.Add(ch);
                                    }
                                }
                            }

                            if (d.ContainsKey("START_TIME"))
                            {
                                string[] p = d["START_TIME"].Split(new string[] { " ", }, StringSplitOptions.RemoveEmptyEntries);

                                DateTime.TryParse(string.Format("{0}/{1}/{2} 00:00:00", p[0], p[1], p[2]), out first);
                            }
                            
                            StringBuilder result = new StringBuilder();
                            result.Append("0\n");
                            result.Append("OK\n");
                            
                            
                            if (first != DateTime.MinValue && channels.Count > 0)
                            {
                                for (int i = 0; i < channels.Count; ++i)
                                {
                                    // Channel N is the recorder's camera N, as in the download and the event list.
                                    if (channels[i] >= 1 && channels[i] <= cameras.Count)
                                    {
                                        CameraData d1 = cameras[channels[i] - 1];

                                        List<CameraStreamData> streams = GetPlaybackChannels(d1, true);

                                        List<CQMergePlayFileData> mergedata;

                                        using (CQPlayFileManager pm = new CQPlayFileManager())
                                        {
                                            pm.Open(d1.DB_PlayFileManager);

                                            mergedata = SearchRecordByDay_MutliStream(pm, first, streams, Int32.MaxValue);
                                        }

                                        List<RecordData> rs = new List<RecordData>();

                                        RecordData pre = null;
                                        foreach (var item in mergedata)
                                        {
                                            if (pre == null)
                                            {
                                                pre = new RecordData(item.Begin_Merge, item.End_Merge, null);
                                                rs.Add(pre);
                                            }
                                            else
                                            {
                                                if (pre.End == item.Begin_Merge)
                                                {
                                                    pre.End = item.End_Merge;
                                                }
                                                else
                                                {
                                                    pre = new RecordData(item.Begin_Merge, item.End_Merge, null);
                                                    rs.Add(pre);
                                                }
                                            }
                                        }

                                        StringBuilder r = new StringBuilder();
                                        r.Append("min=");
                                        // Each of the 24 hours is scanned minute by minute, and a
                                        // minute counts when some range contains its start. The 60
                                        // flags are packed four at a time into 15 hex digits, and
                                        // then 0; closes the hour, so each hour takes 16
                                        // characters.
                                        DateTime t = first.Date;
                                        DateTime sentinel = t.AddDays(1);
                                        List<bool> visable = new List<bool>();
                                        for (; t < sentinel; t = t.AddHours(1))
                                        {
                                            DateTime begin_min = t;
                                            DateTime end_min = t.AddHours(1);
                                            
                                            while (begin_min < end_min)
                                            {
                                                bool have = rs.Exists(x => x.Begin <= begin_min && begin_min < x.End);
                                                visable.Add(have);

                                                begin_min = begin_min.AddMinutes(1);
                                                
                                            }


                                            // Within a group of four minutes, the first minute is
                                            // bit 0 and the fourth is bit 3. Only the first two
                                            // recorded gives 3, only the fourth gives 8, all four
                                            // give f and none give 0.
                                            for(int j = 0 ; j < visable.Count ; j += 4)
                                            {
                                                if(visable[j] && visable[j + 1] && visable[j + 2] && visable[j + 3])
                                                {
                                                    r.Append("f");
                                                }
                                                else if(!visable[j] && !visable[j + 1] && !visable[j + 2] && !visable[j + 3])
                                                {
                                                    r.Append("0");
                                                }
                                                else
                                                {
                                                    Byte f = new Byte();
                                                    f <<= 1;
                                                    if(visable[j + 3])
                                                    {
                                                        f += 1;
                                                    }
                                                    f <<= 1;
                                                    if (visable[j + 2])
                                                    {
                                                        f += 1;
                                                    }
                                                    f <<= 1;
                                                    if (visable[j + 1])
                                                    {
                                                        f += 1;
                                                    }
                                                    f <<= 1;
                                                    if (visable[j])
                                                    {
                                                        f += 1;
                                                    }

                                                    r.Append(f.ToString("x"));
                                                }
                                            }

                                            // The flags are cleared for each hour, so each hour's
                                            // packing starts at its own first minute.
                                            visable.Clear();

                                            r.Append("0;");
                                        }

                                        result.Append(string.Format("{0}&channel={1}\n", r.ToString(), channels[i]));

                                    }
                                    else
                                    {
                                        // A channel outside 1 to the camera count gets the same
                                        // shape as a day with no recordings: 24 groups of sixteen
                                        // zeros.
                                        result.Append(string.Format("min=0000000000000000;0000000000000000;0000000000000000;0000000000000000;0000000000000000;0000000000000000;0000000000000000;0000000000000000;0000000000000000;0000000000000000;0000000000000000;0000000000000000;0000000000000000;0000000000000000;0000000000000000;0000000000000000;0000000000000000;0000000000000000;0000000000000000;0000000000000000;0000000000000000;0000000000000000;0000000000000000;0000000000000000;&channel={0}\n", channels[i]));
                                    }
                                }
                            }
                            byte[] data = Encoding.ASCII.GetBytes(result.ToString());
                            response.Content.Write(data, 0, data.Length);
                            response.Content.Position = 0;
                            response.ConentLength = response.Content.Length;
                            response.ContentType.Type = "text/pain";
                            response.Set_200();
                        }
                        break;
                    // COMMAND=LATEST starts a new event search session that shares this service's
                    // cache and camera list, answers the request itself and is then added to the
                    // cache. Any other command goes to the cache with the parsed arguments, and a
                    // result other than OK is only traced.
                    case "SEARCH_LIST":
                        {
                            string command = "";
                            if (d.ContainsKey("COMMAND"))
                            {
                                command = d["COMMAND"].ToUpperInvariant();
                            }

                            if (command == "LATEST")
                            {
                                var se = new CQRecordService_MELBETRA_SearchEvents();
                                se.Caches = this.Caches;
                                se.m_Devices = this.m_Devices;
                                se.Process(request, response, d);
                                Caches.Add(se);
                            }
                            else
                            {
                                if (Caches.Process(request, response, d) != QHttpCacheResults.OK)
                                {
                                    Trace.WriteLine("");
                                }
                            }
                        }
                        break;
                    default:
                        {
                            Trace.WriteLine("");
                        }
                        break;
                }
            }

            return true;
        }

        /// <summary>
        /// Serves a fixed text file from a relative folder, with LF line endings and ASCII
        /// encoding; when the file is missing the body is empty. The server header, content type
        /// and 200 status are set in both cases.
        /// </summary>
        public bool Capability(CQHttpResponse response , string args)
        {
            if (File.Exists("EagleEyes_Sumlate/Capability.txt"))
            {
                string p = File.ReadAllText("EagleEyes_Sumlate/Capability.txt");
                p = p.Replace("\r\n", "\n");
                byte[] login = System.Text.Encoding.ASCII.GetBytes(p);
                response.Content.Write(login, 0, login.Length);
                response.Content.Position = 0;

                response.ConentLength = response.Content.Length;
            }

            response.Headers.Add("nServer", " Linux/2.x UPnP/1.0 Melbetra/1.0");
            response.ContentType.Type = "text/pain";
            response.Set_200();
            return true;

        }

        /// <summary>
        /// Works the same way as Capability, for another fixed file.
        /// </summary>
        public bool Machine(CQHttpResponse response, string args)
        {
            if (File.Exists("EagleEyes_Sumlate/Machine.cgi_action=get_capability.txt"))
            {
                string p = File.ReadAllText("EagleEyes_Sumlate/Machine.cgi_action=get_capability.txt");
                p = p.Replace("\r\n", "\n");
                byte[] login = System.Text.Encoding.ASCII.GetBytes(p);
                response.Content.Write(login, 0, login.Length);
                response.Content.Position = 0;

                response.ConentLength = response.Content.Length;
            }

            response.Headers.Add("nServer", " Linux/2.x UPnP/1.0 Melbetra/1.0");
            response.ContentType.Type = "text/pain";
            response.Set_200();
            return true;

        }

        /// <summary>
        /// Reads the login reply file once and keeps its bytes in m_Loginbuffer, so later calls
        /// write the cached bytes without reading the disk. While the file is missing it is looked
        /// for on each call, and the body stays empty. Fixed server and no-cache headers are added,
        /// and the length is taken from the content stream.
        /// </summary>
        public bool Login(CQHttpResponse response, string args)
        {
            if (m_Loginbuffer == null && File.Exists("EagleEyes_Sumlate/Login.txt"))
            {
                string p = File.ReadAllText("EagleEyes_Sumlate/Login.txt");
                p = p.Replace("\r\n", "\n");
                m_Loginbuffer = System.Text.Encoding.ASCII.GetBytes(p);
            }

            if (m_Loginbuffer != null)
            {
                response.Content.Write(m_Loginbuffer, 0, m_Loginbuffer.Length);
                response.Content.Position = 0;
            }

            response.Headers.Add("nServer", "Linux/2.x UPnP/1.0 Melbetra/1.0");
            response.Headers.Add("Pragma", "no-cache");
            response.Headers.Add("Cache-Control", "no-cache");
            response.Headers.Add("Date", "Tue, 27 Jun 2017 09:00:18 GMT");
            response.ConentLength = response.Content.Length;
            response.ContentType.Type = "text/pain";
            response.Set_200();
            return true;
        }
        /// <summary>
        /// Turns event saving on only when the first group has SAVETODB=TRUE. Get upper-cases the
        /// query, so true also works; any other value, or no arguments, turns saving off. The reply
        /// is 200 even when RecordControl is null.
        /// </summary>
        public bool EnableSaveEvent(CQHttpResponse response, string args)
        {
            if (RecordControl != null)
            {
                List<Dictionary<string, string>> p;
                Parseargs(args, out p);
                bool enable = false;
                if(p.Count > 0)
                {
                    if (p[0].ContainsKey("SAVETODB") && p[0]["SAVETODB"] == "TRUE")
                    {
                        enable = true;
                    }
                }
                RecordControl.EnableSaveEvent(enable);
            }
            response.Set_200();

            return true;
        }

        /// <summary>
        /// Entry point of IQHttpProcess. It holds the read lock for the whole request and sends GET
        /// and POST, compared upper-cased, to Get and Post; any other method answers 501. An
        /// exception is traced and result keeps its last value, and finally releases the lock.
        /// </summary>
        public bool Process(CQHttpRequest request, CQHttpResponse response, object obj)
        {
            bool result = true;

            try
            {
                m_Lock.EnterReadLock();

                switch (request.Method.ToUpperInvariant())
                {
                    case "GET":
                        result = Get(request, response, obj);
                        break;
                    case "POST":
                        result = Post(request, response, obj);
                        break;
                    default:
                        {
                            response.Set_501();
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }
            finally
            {
                m_Lock.ExitReadLock();
            }


            return result;
        }
    }


}
