/*
 * Holds the settings for one recording playback request: the server address, the recording key and
 * its sub-stream key, the requested resolution, a UTC time range, a temp folder and the play
 * direction. An instance starts either empty with defaults or as a copy of another instance, and
 * the copy gets its own Keys list.
 */
using System;
using RenreLixElement_Interop;
using System.Collections.Generic;

namespace RenreLixElement_Interop
{
    public class CQPlaybackSource
    {
        /// <summary>
        /// 构造第一步：构造一个空对象
        /// </summary>
        public CQPlaybackSource()
        {
            // Both ends of the time range start at DateTime.MinValue until a caller sets them.
            BeginTime = EndTime = DateTime.MinValue;
            Orientation = Orientations.Forward;
            Resolution = int.MaxValue;
            Keys = new List<int>();
        }
        /// <summary>
        /// 构造第二步：复制一个副本对象
        /// </summary>
        public CQPlaybackSource(CQPlaybackSource data)
        {
            // The source must not be null, or this first read throws NullReferenceException.
            FosID = data.FosID;
            IP = data.IP;
            Port = data.Port;
            Resolution = data.Resolution;
            Key = data.Key;
            // A new list is filled from the source's keys, so later changes to either object's
            // Keys leave the other unaffected; a null Keys on the source makes AddRange throw
            // ArgumentNullException.
            Keys = new List<int>();
            Keys.AddRange(data.Keys);
            SubKey = data.SubKey;
            BeginTime = data.BeginTime;
            EndTime = data.EndTime;
            TempFileFloder = data.TempFileFloder;
            Orientation = data.Orientation;
        }
        public int FosID { get; set; }
        public string IP { get; set; }
        public int Port { get; set; }
        /// <summary>
        /// 录像的Key
        /// </summary>
        public int Key { get; set; }
        /// <summary>
        /// 可播放的录像Key的集合，可以有连续多个
        /// </summary>
        public List<int> Keys { get; set; }
        /// <summary>
        /// 子码流Key
        /// </summary>
        public int SubKey { get; set; }
        /// <summary>
        /// 请求的分辨率
        /// </summary>
        public int Resolution { get; set; }
        /// <summary>
        /// 临时文件夹
        /// </summary>
        public string TempFileFloder { get; set; }
        /// <summary>
        /// 起始时间使用UTC的标准时间（0时区）
        /// </summary>
        public DateTime BeginTime { get; set; }
        /// <summary>
        /// 结束时间使用UTC的标准时间（0时区）
        /// </summary>
        public DateTime EndTime { get; set; }
        public Orientations Orientation { get; set; }
        public string DownloadFile { get; set; }
    }

}
