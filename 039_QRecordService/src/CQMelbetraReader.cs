/*
 * Parses a byte stream of framed messages that arrive in arbitrary chunks, and writes what it
 * decodes to Trace. Parse keeps unread bytes in m_ParseBuf and moves through three states. First
 * it scans for the 00 00 00 01 start code. Then it reads a frame header whose type byte selects
 * Parse_Audio or Parse_Video. Finally it collects the frame payload into m_FrameBuf until
 * m_FrameSize bytes have been taken. The header parsers set m_FrameSize, which the payload steps
 * count down across calls. Parse_Video also logs, about once per second, how many bytes Parse has
 * received since the last log.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace QRecordService
{
    public class CQMelbetraReader
    {
        /// <summary>
        /// m_ParseState starts at FindMessage, the enum's zero value, because nothing sets it
        /// before the first Parse.
        /// </summary>
        enum ParseStates
        {
            FindMessage = 0,
            Header,
            Content
        }

        private ParseStates m_ParseState;
        /// <summary>
        /// Holds only bytes not yet consumed. After a header or payload step the remainder is
        /// copied to the front, so Position 0 marks the start of unread data.
        /// </summary>
        private MemoryStream m_ParseBuf = new MemoryStream();

        /// <summary>
        /// Payload bytes still owed for the current frame. A header parser sets it, and it shrinks
        /// as bytes move into m_FrameBuf.
        /// </summary>
        private uint m_FrameSize = 0;
        /// <summary>
        /// Receives the payload of the frame being read; it is cleared at each new header.
        /// </summary>
        private MemoryStream m_FrameBuf = new MemoryStream();
        /// <summary>
        /// Bytes passed to Parse since the last once-per-second log in Parse_Video, which resets it
        /// to zero.
        /// </summary>
        private int m_RecvCount = 0;
        /// <summary>
        /// MinValue marks that no video header has been seen yet.
        /// </summary>
        private DateTime m_LastVideoRecvTime = DateTime.MinValue;

        /// <summary>
        /// Decides whether each video header carries 10 extra bytes after its optional sub-header:
        /// a state byte, a key-frame byte and two 32-bit time fields.
        /// </summary>
        private bool m_CGIPlayback = true;

        public CQMelbetraReader(bool cgiplayback)
        {
            m_CGIPlayback = cgiplayback;
        }

        /// <summary>
        /// Appends size bytes of data and parses as far as it can. Parsing only runs while more
        /// than 100 unread bytes are buffered, so a short tail waits for the next call. A partial
        /// header stays buffered until the rest of it arrives.
        /// </summary>
        public bool Parse(byte[] data,int size)
        {
            // Counted before parsing, so every received byte is included even if it waits in the
            // buffer.
            m_RecvCount += size;

            bool result = true;

            // New data always goes at the end, whatever Position the previous call left behind.
            m_ParseBuf.Seek(0, SeekOrigin.End);
            m_ParseBuf.Write(data, 0, size);
            // The rewind happens only above 100 bytes. After a failed scan, Position sits near the
            // end, so this rewind also restarts the scan from the front.
            if (m_ParseBuf.Length > 100)
                m_ParseBuf.Position = 0;
            while (m_ParseBuf.Length - m_ParseBuf.Position > 100)
            {
                if (m_ParseState == ParseStates.FindMessage)
                {
                    // The loop stops three bytes short of the end because each test reads four
                    // bytes.
                    byte[] buf = m_ParseBuf.ToArray();
                    int find = 0;
                    for(find = 0; find + 3 < m_ParseBuf.Length; find++)
                    {
                        if(buf[find] == 0 &&
                            buf[find+1] == 0 &&
                            buf[find+2] == 0 &&
                            buf[find+3] == 1)
                        {
                            // Any bytes before the start code are traced as UTF-8 text and then
                            // dropped from the buffer.
                            Trace.WriteLine(Encoding.UTF8.GetString(buf, 0, find));
                            byte[] revData = new byte[m_ParseBuf.Length - find];
                            m_ParseBuf.Position = find;
                            m_ParseBuf.Read(revData, 0, revData.Length);
                            m_ParseBuf.SetLength(0);
                            m_ParseBuf.Write(revData, 0, revData.Length);
                            // With 100 bytes or fewer left, Position stays at the end after Write.
                            // That ends the loop until more data arrives.
                            if (m_ParseBuf.Length > 100)
                                m_ParseBuf.Position = 0;
                            m_ParseState = ParseStates.Header;
                            break;
                        }                            
                    }
                    // No start code was found, so Position is left at the last tested offset with
                    // 3 unread bytes, which stops the loop. Example: 150 buffered bytes with no
                    // code leave Position at 147.
                    if (m_ParseState == ParseStates.FindMessage)
                        m_ParseBuf.Position = find;
                }
                else if (m_ParseState == ParseStates.Header)
                {
                    // The start code is read again here, sliding forward one byte at a time until
                    // 00 00 00 01 turns up.
                    BinaryReader br = new BinaryReader(m_ParseBuf);
                    long beginpos = br.BaseStream.Position;
                    while(true)
                    {
                        beginpos = br.BaseStream.Position;
                        byte[] header = br.ReadBytes(4);
                        if (header[0] == 0 && header[1] == 0 && header[2] == 0 && header[3] == 1)
                            break;
                        else
                        {
                            try
                            {
                                // After reading four bytes, stepping back three moves the window
                                // forward by one. With fewer than four bytes left, the method
                                // returns false and waits for more data.
                                if (br.BaseStream.Length - br.BaseStream.Position >= 4)
                                    br.BaseStream.Position -= 3;
                                else
                                    return false;
                            }
                            catch(Exception ex)
                            {
                                Trace.WriteLine(ex.Message);
                                Trace.WriteLine(ex.StackTrace);
                            }
                        }                        
                    }
                    beginpos = br.BaseStream.Position;
                    try
                    {
                        // Type 30 goes to Parse_Audio and type 31 to Parse_Video; any other type
                        // is only traced as an empty line.
                        byte framtype = br.ReadByte();
                        switch(framtype)
                        {
                            case 30:
                                Parse_Audio(br);
                                break;
                            case 31:
                                Parse_Video(br);
                                break;
                            default:
                                Trace.WriteLine("");
                                break;
                        }
                    }
                    catch (EndOfStreamException)
                    {
                        // A header cut off by the end of the buffer throws EndOfStreamException.
                        // Rewinding to four bytes before the type byte puts the start code back in
                        // front, so the whole header is read again on the next call.
                        br.BaseStream.Position = beginpos - 4;
                        return false;
                    }

                    m_FrameBuf.SetLength(0);
                    // Takes as much of the payload as is buffered now. Example: an m_FrameSize of
                    // 5000 with 300 bytes after the header moves 300 bytes and leaves 4700 for the
                    // Content state.
                    byte[] framedata = br.ReadBytes(AvailableCount(br, m_FrameSize));
                    m_FrameBuf.Write(framedata, 0, framedata.Length);
                    m_FrameSize -= (uint)framedata.Length;

                    // When the whole payload is already present, the state stays at Header for the
                    // next frame.
                    if(m_FrameSize > 0)
                        m_ParseState = ParseStates.Content;
                    if (m_ParseBuf.Length == m_ParseBuf.Position)
                        m_ParseBuf.SetLength(0);
                    else
                    {
                        // Leftover bytes move to the front so the next step starts at Position 0.
                        // With 100 bytes or fewer left, Position stays at the end and the loop
                        // stops.
                        long left = m_ParseBuf.Length - m_ParseBuf.Position;
                        byte[] curbuf = br.ReadBytes((int)left);
                        m_ParseBuf.SetLength(0);
                        m_ParseBuf.Write(curbuf, 0, curbuf.Length);
                        if (curbuf.Length > 100)
                            m_ParseBuf.Position = 0;
                    }
                }
                else if (m_ParseState == ParseStates.Content)
                {
                    BinaryReader br = new BinaryReader(m_ParseBuf);
                    byte[] framedata = br.ReadBytes(AvailableCount(br, m_FrameSize));
                    m_FrameBuf.Write(framedata, 0, framedata.Length);
                    m_FrameSize -= (uint)framedata.Length;

                    // m_FrameSize is unsigned, so this test is true only at zero, when the frame
                    // is complete.
                    if(m_FrameSize <= 0)
                        m_ParseState = ParseStates.Header;
                    if (m_ParseBuf.Length == m_ParseBuf.Position)
                        m_ParseBuf.SetLength(0);
                    else
                    {
                        long left = m_ParseBuf.Length - m_ParseBuf.Position;
                        byte[] curbuf = br.ReadBytes((int)left);
                        m_ParseBuf.SetLength(0);
                        m_ParseBuf.Write(curbuf, 0, curbuf.Length);
                        if (curbuf.Length > 100)
                            m_ParseBuf.Position = 0;                        
                    }
                }
            }

            return result;
        }        

        /// <summary>
        /// Returns the smaller of size and the bytes left after Position, clamped at zero, so the
        /// count never exceeds what is buffered.
        /// </summary>
        private static int AvailableCount(BinaryReader br, uint size)
        {
            long remaining = br.BaseStream.Length - br.BaseStream.Position;
            if (remaining < 0)
                remaining = 0;
            return (int)Math.Min((long)size, remaining);
        }

        /// <summary>
        /// Reads a little-endian video header. It has 6 single bytes, a 32-bit payload size, width
        /// and height, 5 more bytes and five 32-bit time fields, which is 39 bytes. An optional
        /// length-prefixed sub-header and, in CGI playback, 10 more bytes follow. Only m_FrameSize
        /// is kept; every other field is traced.
        /// </summary>
        private void Parse_Video(BinaryReader br)
        {
            byte channel = br.ReadByte();
            byte ch = br.ReadByte();
            byte uid1 = br.ReadByte();
            byte uid2 = br.ReadByte();
            byte tp = br.ReadByte();
            byte mode = br.ReadByte();

            uint framesize = br.ReadUInt32();
            this.m_FrameSize = framesize;

            ushort width = br.ReadUInt16();
            ushort height = br.ReadUInt16();

            byte fr = br.ReadByte();
            byte subchannel = br.ReadByte();
            byte reserv2 = br.ReadByte();
            byte fmt = br.ReadByte();
            byte isize = br.ReadByte();

            // secs counts seconds from 1970-01-01. The next field is divided by 1000 before being
            // added as milliseconds. Example: secs 10 and 500000 give 00:00:10.5 on that date.
            uint secs = br.ReadUInt32();
            double usecs = br.ReadUInt32();
            usecs/= 1000;
            DateTime nvr_time = new DateTime(1970, 1, 1);
            nvr_time = nvr_time.AddSeconds(secs);
            nvr_time = nvr_time.AddMilliseconds(usecs);
            TimeSpan nvr_timeTimeSpan = nvr_time - new DateTime(1970, 1, 1);
            uint calibrate_sec = br.ReadUInt32();
            uint calibrate_msec = br.ReadUInt32();
            DateTime current_time = new DateTime(1970, 1, 1);
            current_time = current_time.AddSeconds(calibrate_sec);
            // calibrate_msec / 1000 is unsigned integer division, so the remainder is dropped:
            // 123456 adds 123 ms.
            DateTime current_timeTimeSpan = current_time.AddMilliseconds(calibrate_msec / 1000);

            uint usec = br.ReadUInt32();
            TimeSpan autvTimeTimeSpan = TimeSpan.FromMilliseconds(usec);

            // When bit 0x20 of fmt is set, a 32-bit length and that many bytes follow. They are
            // read so the reader moves past them before the CGI fields.
            if((fmt & 0x20) > 0)
            {
                uint subheadersize = br.ReadUInt32();
                byte[] subhead = br.ReadBytes(AvailableCount(br, subheadersize));
                string subheadstring = Encoding.UTF8.GetString(subhead);
            }

            byte mode_state = 0;
            DateTime ipcTime = DateTime.MinValue;
            byte keyframe = 0;
            // The time pair here is converted like the calibration time above, with the same
            // integer division of the second field.
            if (m_CGIPlayback)
            {
                mode_state = br.ReadByte();
                if (mode_state == 19)
                    Trace.WriteLine("");
                else if (mode_state == 2)
                    Trace.WriteLine("");
                keyframe = br.ReadByte();
                uint calibrate_sec_ipc = br.ReadUInt32();
                uint calibrate_msec_ipc = br.ReadUInt32();
                current_time = new DateTime(1970, 1, 1);
                current_time = current_time.AddSeconds(calibrate_sec_ipc);
                ipcTime = current_time.AddMilliseconds(calibrate_msec_ipc / 1000);
            }

            // The first video header only records the time. Later headers arriving at least one
            // second on log the time together with m_RecvCount and reset it, giving the bytes
            // received per interval.
            if (m_LastVideoRecvTime == DateTime.MinValue)
            {
                m_LastVideoRecvTime = DateTime.Now;
                Trace.WriteLine(m_LastVideoRecvTime.ToString("HH:mm:ss.fff", DateTimeFormatInfo.InvariantInfo));
            }
            else if((DateTime.Now-m_LastVideoRecvTime).TotalSeconds>=1)
            {
                m_LastVideoRecvTime = DateTime.Now;
                Trace.WriteLine(string.Format("{0} RecvCount:{1}", m_LastVideoRecvTime.ToString("HH:mm:ss.fff", DateTimeFormatInfo.InvariantInfo), m_RecvCount));
                m_RecvCount = 0;
            }

            // mode_state stays 0 outside CGI playback, so this extra trace can only happen in that
            // mode.
            if(mode_state >=6)
                Trace.WriteLine(m_LastVideoRecvTime.ToString("HH:mm:ss.fff", DateTimeFormatInfo.InvariantInfo));
            Trace.WriteLine(string.Format("Video Key:{0} Ts:{1} Len:{2} nvr_time:{3} live_time:{4} ip_time:{5} play_mode:{6} tp:{7} mode:{8} reserv2:{9} fmt:{10} isize:{11} compose:{12} fr:{13} subchannel:{14} width:{15} height:{16} channel:{17} ch:{18} uid1:{19} uid2:{20}",
                uid2 == 0x80, usec, framesize,nvr_time.ToString("yyyy/MM/dd HH:mm:ss.ffff",DateTimeFormatInfo.InvariantInfo),
                ipcTime.ToString("yyyy/MM/dd HH:mm:ss.ffff", DateTimeFormatInfo.InvariantInfo),current_timeTimeSpan.ToString("yyyy/MM/dd HH:mm:ss.ffff", DateTimeFormatInfo.InvariantInfo),
                mode_state, uid2, tp, fmt, isize, reserv2, subchannel, mode, fr, width, height, keyframe,
                uid1, channel, ch
                ));
        }

        /// <summary>
        /// Reads a little-endian audio header of 37 bytes: 3 single bytes, a 32-bit payload size,
        /// five 32-bit time fields and 10 reserved bytes. Only the payload size is kept, in
        /// m_FrameSize, for Parse to count down.
        /// </summary>
        private void Parse_Audio(BinaryReader br)
        {
            byte channel = br.ReadByte();
            byte ch = br.ReadByte();
            byte tvCh = br.ReadByte();

            uint framesize = br.ReadUInt32();

            this.m_FrameSize = framesize;

            uint secs = br.ReadUInt32();
            double usecs = br.ReadUInt32();
            usecs /= 1000;
            DateTime nvr_time = new DateTime(1970, 1, 1);
            nvr_time = nvr_time.AddSeconds(secs);
            nvr_time = nvr_time.AddMilliseconds(usecs);
            TimeSpan nvr_timeTimeSpan = nvr_time - new DateTime(1970, 1, 1);
            uint calibrate_sec = br.ReadUInt32();
            uint calibrate_msec = br.ReadUInt32();
            DateTime current_time = new DateTime(1970, 1, 1);
            current_time = current_time.AddSeconds(calibrate_sec);
            DateTime current_timeTimeSpan = current_time.AddMilliseconds(calibrate_msec / 1000);


            uint usec = br.ReadUInt32();
            TimeSpan autvTimeTimeSpan = TimeSpan.FromMilliseconds(usec);

            ushort reserved1 = br.ReadUInt16();
            ushort reserved2 = br.ReadUInt16();
            uint reserved3 = br.ReadUInt32();
            ushort reserved4_2 = br.ReadUInt16();
        }
    }
}
