/*
 * Turns a recorder's network backup stream into video frames. The caller sends the HTTP request
 * from BuildRecoverCommand, then feeds every received chunk to Parse in order. Parse keeps
 * unconsumed bytes in m_ParseBuf and moves through FindMessage, Header and Content states: it
 * skips to the first 00 00 00 01 marker, reads each message header through Parse_Video and gathers
 * the payload in m_FrameBuf. A finished frame goes to OnNewFrame when the next header is reached,
 * and a handler that asks to stop sets IsEnd for the caller's loop.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
//
using DraneFen.Tool;

namespace QRecordComponent.EdgeRecord
{
    /// <summary>
    /// Progress report raised by CQToMKV; ToString formats Time with the invariant culture, so the
    /// text does not depend on the locale.
    /// </summary>
    public class CQEdgeMessage
    {
        public EdgeStates State { get; set; }
        public DateTime Time { get; set; }
        public double Percent { get; set; }
        public object Param { get; set; }
        public override string ToString()
        {
            return string.Format("State:{0} Time:{1} Percent:{2}", State, Time.ToString("yyyy/MM/dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo), Percent);

        }
    }
    public class CQEdgeParam
    {
        public string BeginFileName { get; set; }
        public int Key { get; set; }
        public int StreamKey { get; set; }
        public string IP { get; set; }
        public int Port { get; set; }
        public string Account { get; set; }
        public string Password { get; set; }
        public DateTime Begin { get; set; }
        public DateTime End { get; set; }
        public string SQLiteDB { get; set; }
        public string StreamFolder { get; set; }
        public int MaxSize_PlayFile { get; set; }
        public uint Width { get; set; }
        public uint Height { get; set; }
    }
    /// <summary>
    /// Connect is 0, so a fresh CQEdgeMessage starts in the Connect state, which CQToMKV.OutMessgae
    /// relies on for its first report.
    /// </summary>
    public enum EdgeStates
    {
        Connect=0, Wait, Download,Complete,Fail, Re_Edging, Pause
    }
    public class CQEdge_record
    {
        /// <summary>
        /// Gets one completed frame with its type, header time and type byte; setting isend to true
        /// makes Parse set IsEnd, and the return value is ignored.
        /// </summary>
        public delegate bool NewFrameDelegate(FrameTypes frametype, MemoryStream frame, DateTime time, byte type,out bool isend);
        public event NewFrameDelegate OnNewFrame;
        public enum FrameTypes { None = 0, Video, Audio }
        private enum ParseStates { FindMessage = 0, Header, Content }
        //
        MemoryStream m_ParseBuf = new MemoryStream();
        /// <summary>
        /// Payload of the frame being assembled, delivered only at the next header, so the stream's
        /// last frame stays here until another marker arrives.
        /// </summary>
        MemoryStream m_FrameBuf = new MemoryStream();
        uint m_FrameSize;
        byte m_Type;
        DateTime m_FrameTime;
        FrameTypes m_FrameType;
        ParseStates m_ParseState;
        //
        public string Account { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// Builds a raw HTTP POST to NetworkBk.cgi asking to recover the recording from begin, with
        /// seconds forced to 00. The fixed Content-Length of 70 matches the body because the time
        /// text is always 19 characters: 14 + 14 + 12 + 19 + 6 + 5 = 70. Always returns true.
        /// </summary>
        public bool BuildRecoverCommand(DateTime begin,out string data)
        {
            data = "";
            bool result = true;
            string authname = Convert.ToBase64String(Encoding.UTF8.GetBytes(Account + ":" + Password));
            data = String.Format("POST /cgi-bin/power/NetworkBk.cgi HTTP/1.1\r\n"
            + "Content-Length: 70\r\n"
            + "Content-Type: application/x-www-form-urlencoded\r\n"
            + "Authorization: Basic {0}\r\n"
            + "Connection: Keep-Alive\r\n"
            + "\r\n"
            + "action=recover&argument=size&start_time={1}&num=1&ch=1", authname
            , begin.ToString("yyyy MM dd HH mm 00", DateTimeFormatInfo.InvariantInfo)
            );
            return result;
        }
        public bool IsEnd { get; set; }
        /// <summary>
        /// Appends size bytes and parses while more than 100 bytes are unread; the marker, type
        /// byte and header take 50 of them, and fewer bytes wait for the next call. Returns false
        /// only when a marker scan runs out of bytes.
        /// </summary>
        public bool Parse(byte[] data, int size)
        {
            bool result = true;
            m_ParseBuf.Seek(0, SeekOrigin.End);
            m_ParseBuf.Write(data, 0, size);
            // Rewinding only above 100 buffered bytes starts the loop from the oldest unread byte;
            // otherwise the position stays at the end after the write and nothing is parsed now.
            if (m_ParseBuf.Length > 100)
            {
                m_ParseBuf.Position = 0;
            }
            while (m_ParseBuf.Length - m_ParseBuf.Position > 100)
            {
                #region 找訊號長度
                if (m_ParseState == ParseStates.FindMessage)
                {
                    // The whole buffer is searched from its start; without a marker it keeps
                    // growing and is searched again on every call.
                    byte[] bufvalue = m_ParseBuf.ToArray();
                    int i = 0;
                    for (i = 0; i + 3 < bufvalue.Length; i++)
                    {
                        if (bufvalue[i]==0 && bufvalue[i+1]==0 && bufvalue[i+2]==0 && bufvalue[i+3]==1)
                        {
                            Trace.WriteLine(Encoding.UTF8.GetString(bufvalue, 0, i));
                            byte[] buf = new byte[m_ParseBuf.Length - i];
                            m_ParseBuf.Position = i;
                            m_ParseBuf.Read(buf, 0, buf.Length);
                            m_ParseBuf.SetLength(0);
                            m_ParseBuf.Write(buf, 0, buf.Length);
                            if (m_ParseBuf.Length > 100)
                            {
                                m_ParseBuf.Position = 0;
                            }
                            m_ParseState = ParseStates.Header;
                            break;
                        }
                    }
                    if (m_ParseState == ParseStates.FindMessage)
                    {
                        m_ParseBuf.Position = m_ParseBuf.Length;
                    }
                }
                #endregion
                #region 訊號標頭
                else if (m_ParseState == ParseStates.Header)
                {
                    // Delivers the frame finished by the previous header before a new one is read;
                    // without a handler that frame is dropped.
                    if (OnNewFrame != null)
                        if (m_FrameType != FrameTypes.None)
                        {
                            m_FrameBuf.Position = 0;
                            bool end = false;
                            OnNewFrame(m_FrameType, m_FrameBuf, m_FrameTime, m_Type,out end);
                            if (end)
                            {
                                this.IsEnd = true;
                            }
                        }
                    m_FrameType = FrameTypes.None;
                    BinaryReader reader = new BinaryReader(m_ParseBuf);
                    long pos = reader.BaseStream.Position;
                    //往後一一分析
                    while (true)
                    {
                        long pos2 = reader.BaseStream.Position;
                        // Looks for the next marker one byte at a time: after a 4-byte miss the
                        // position steps back 3. With fewer than 4 bytes left Parse returns false
                        // and keeps the Header state.
                        byte[] readbuf = reader.ReadBytes(4);
                        if (readbuf[0] == 0 && readbuf[1] == 0 && readbuf[2] == 0 && readbuf[3] == 1)
                        {
                            break;
                        }
                        else
                        {
                            try
                            {
                                if (reader.BaseStream.Length - reader.BaseStream.Position >=4)
                                {
                                    reader.BaseStream.Position -= (4 - 1);
                                }
                                else
                                {
                                    return false;
                                }
                            }
                            catch (Exception ex)
                            {
                                Trace.WriteLine(ex.Message);
                                Trace.WriteLine(ex.StackTrace);
                            }
                        }
                    }
                    long msgtypepos = reader.BaseStream.Position;
                    byte msgtype = reader.ReadByte();
                    // Only type 0x1F is read as a video header, setting m_FrameSize, m_Type and
                    // m_FrameTime; any other type leaves m_FrameType at None, so bytes collected
                    // for it are not delivered.
                    if (msgtype == 0x1F)
                    {
                        m_FrameType = FrameTypes.Video;
                        Parse_Video(reader.BaseStream);
                    }
                    else
                    {
                        Trace.WriteLine("");
                    }
                    //
                    m_FrameBuf.SetLength(0);
                    byte[] buffer = reader.ReadBytes(GetReadCount(reader.BaseStream));
                    // buffer[4] & 0x1F is the H.264 NAL unit type after a 4-byte start code; types
                    // 1, 5, 7 and 8 pass silently, others add an empty trace line, and the data is
                    // kept either way.
                    int type = buffer.Length > 4 ? (buffer[4] & 0x1F) : 0;
                    switch (type)
                    {
                        case 5:
                        case 1:
                            break;
                        default:
                            if (type == 7 || type == 8)
                            {
                            }
                            else
                            {
                                Trace.WriteLine("");
                            }
                            break;
                    }
                    m_FrameBuf.Write(buffer, 0, buffer.Length);
                    // m_FrameSize is unsigned, so it reaches exactly 0 once the payload is
                    // complete; e.g. 5000 needed with 350 bytes available leaves 4650 and switches
                    // to Content.
                    m_FrameSize -= (uint)buffer.Length;
                    if (m_FrameSize > 0)
                    {
                        m_ParseState = ParseStates.Content;
                    }
                    // Consumed bytes are dropped by copying the unread tail to the start; the
                    // position returns to 0 only when more than 100 bytes remain, so otherwise the
                    // loop stops.
                    if (m_ParseBuf.Length == m_ParseBuf.Position)
                    {
                        m_ParseBuf.SetLength(0);
                    }
                    else
                    {
                        long size2 = m_ParseBuf.Length - m_ParseBuf.Position;
                        byte[] dtaa1 = reader.ReadBytes((int)size2);
                        m_ParseBuf.SetLength(0);
                        m_ParseBuf.Write(dtaa1, 0, dtaa1.Length);
                        if (dtaa1.Length > 100)
                        {
                            m_ParseBuf.Position = 0;
                        }
                    }
                }
                #endregion
                #region 訊號內容
                else if (m_ParseState == ParseStates.Content)
                {
                    BinaryReader reader = new BinaryReader(m_ParseBuf);
                    byte[] buffer = reader.ReadBytes(GetReadCount(reader.BaseStream));
                    m_FrameBuf.Write(buffer, 0, buffer.Length);
                    m_FrameSize -= (uint)buffer.Length;
                    if (m_FrameSize <= 0)
                    {
                        m_ParseState = ParseStates.Header;
                    }
                    if (m_ParseBuf.Length == m_ParseBuf.Position)
                    {
                        m_ParseBuf.SetLength(0);
                    }
                    else
                    {
                        long size2 = m_ParseBuf.Length - m_ParseBuf.Position;
                        byte[] dtaa1 = reader.ReadBytes((int)size2);
                        m_ParseBuf.SetLength(0);
                        m_ParseBuf.Write(dtaa1, 0, dtaa1.Length);
                        if (dtaa1.Length > 100)
                        {
                            m_ParseBuf.Position = 0;
                        }
                    }
                }
                #endregion
            }
            return result;
        }
        /// <summary>
        /// Bytes to copy now: the smaller of what the frame still needs and what is unread, e.g.
        /// 4650 needed and 1200 unread gives 1200.
        /// </summary>
        private int GetReadCount(Stream stream)
        {
            long remain = stream.Length - stream.Position;
            if (remain < 0)
            {
                remain = 0;
            }
            return (int)Math.Min((long)m_FrameSize, remain);
        }
        /// <summary>
        /// Reads the 45-byte video header after the 0x1F type byte and keeps only the payload size,
        /// type byte and time; the other fields are read just to advance the stream.
        /// </summary>
        private bool Parse_Video(Stream stream)
        {
            CQBinaryReader reader = new CQBinaryReader(stream);
            bool result = true;
            byte[] flag = reader.ReadBytes(2);
            UInt16 blocksize = reader.ReadUInt16();
            byte blocktype = reader.ReadByte();
            byte blockindex = reader.ReadByte();
            UInt16 blockbit = reader.ReadUInt16();
            m_FrameSize = reader.ReadUInt32();
            byte[] reserved = reader.ReadBytes(2);
            UInt16 headersize = reader.ReadUInt16();
            byte v1 = reader.ReadByte();
            byte v2 = reader.ReadByte();
            byte v3 = reader.ReadByte();
            byte v4 = reader.ReadByte();
            m_Type = reader.ReadByte();
            byte v5 = reader.ReadByte();
            byte v6 = reader.ReadByte();
            UInt32 v7 = reader.ReadUInt32();
            UInt32 v8 = reader.ReadUInt32();
            byte[] reserved2 = reader.ReadBytes(2);
            UInt16 headersize2 = reader.ReadUInt16();
            byte v9 = reader.ReadByte();
            byte v10 = reader.ReadByte();
            UInt32 v11 = reader.ReadUInt32();
            UInt32 v12 = reader.ReadUInt32();
            // The time is v7 seconds after the start of 1970 plus v8 microseconds (10 ticks each),
            // e.g. v7 = 60 and v8 = 500000 give 00:01:00.5 of that first day; the DateTime kind is
            // Unspecified.
            m_FrameTime = new DateTime(1970, 1, 1);
            m_FrameTime = m_FrameTime.AddSeconds(v7);
            m_FrameTime = m_FrameTime.AddTicks(v8 * 10);

            return result;
        }
    }
}
