/*
 * Streams recorded camera video and audio to one client over a raw socket, as one long HTTP
 * response made of binary-framed samples. Open parses the upper-cased URL query, finds the camera
 * in Devices, opens a CQGetRecordFile at the begin time, starts the background worker and posts
 * the first receive. The worker sends the response header. It then runs Playback when no end time
 * was given, or Download otherwise, and ends with an end record before closing the socket.
 * Commands arriving on the same socket change the pause, key-frame, audio and orientation fields,
 * which the worker's loop reads on every pass. m_IsEnd, set by either side, is what IsEnd reports
 * to the host; Parse and its helpers read a separate binary framing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.IO;
using System.Net;
using QRecordUIDB.Define;
using DraneFen.Protocol.Http;
using System.Threading;
using JalbeRen;
using System.Net.Sockets;
using System.ComponentModel;
using RecordBrowser.Define;

namespace QRecordService.HTTP.Playback2
{
    /// <summary>
    /// The worker thread and the receive callback share state through plain fields. Each field is
    /// written by one side and read by the other.
    /// </summary>
    public class CQHttpSessionRecordPlayback2 : IQHttpSession, IQHttpCache
    {
        /// <summary>
        /// True while only a begin time applies. Open clears it when ENDTIME parses to a real time,
        /// which makes Open force Forward orientation. In Download, a true value keeps the loop
        /// running regardless of the end time.
        /// </summary>
        bool m_CGIPlayback = true;
        /// <summary>
        /// Created in Open only once a camera matches. The worker reads every frame from it, and
        /// its final trace reads FrameTime, so the worker is started only after this is set.
        /// </summary>
        CQGetRecordFile m_RecordFile = null;
        /// <summary>
        /// Runs m_Thread_DoWork. Open starts it only when it is not already busy.
        /// </summary>
        private System.ComponentModel.BackgroundWorker m_Thread = null;
        /// <summary>
        /// Receive state exists only when the constructor got a socket. The buffer is sized to the
        /// socket's ReceiveBufferSize, and each completion is decoded from the buffer start as one
        /// command.
        /// </summary>
        System.Net.Sockets.SocketAsyncEventArgs m_RecvArgs = null;
        byte[] m_RecvBuf = null;
        /// <summary>
        /// Written by the receive callback and polled by Playback. While true, no samples are
        /// fetched or sent.
        /// </summary>
        bool m_IsPause;
        bool m_IsOnlyKeyFrame;
        bool m_NOAudio = false;
        /// <summary>
        /// Starts true, so audio is left out unless NOAUDIO is given as false in the URL or as "0"
        /// on the control channel. It is passed to GetMediaData for every sample.
        /// </summary>
        bool m_NoAudio = true;
        byte[] prefix1 = { 0, 0, 0, 1 };

        DateTime m_ClientSeekTime;
        /// <summary>
        /// Build_VideoHeader adds the previous video sample's duration here before storing the
        /// current one in m_PreDuration, so the sum lags one sample. With durations 40 ms and 40
        /// ms, it reads 40 after the second header.
        /// </summary>
        UInt32 m_Timestamp = 0;
        TimeSpan m_PreDuration;

        /// <summary>
        /// Stays Int32.MaxValue unless RESOLUTION is given. A value that fails to parse sets it to
        /// 0, because TryParse writes 0 on failure.
        /// </summary>
        int m_Resolution = Int32.MaxValue;

        /// <summary>
        /// The control channel matches "Rewind" exactly, while Open matches "REWIND" because the
        /// URL is upper-cased first. Any other value means Forward.
        /// </summary>
        CQPlayBackCommand.Orientations m_Oretetion = CQPlayBackCommand.Orientations.Forward;

        /// <summary>
        /// Set by the receive callback when the peer closes or errors, and by the worker after the
        /// socket is closed. A paused Playback loop only leaves once this is set.
        /// </summary>
        bool m_IsEnd = false;
        /// <summary>
        /// Time-of-day text made by the worker, sent as the X-ID header and compared in
        /// ProcessCache.
        /// </summary>
        string m_ID = "";
        Socket m_Socket = null;

        DateTime m_BeginTime;
        int m_Channel = 0;
        /// <summary>
        /// Frame time of the first sample sent. Both header builders report each sample's offset in
        /// milliseconds from it.
        /// </summary>
        DateTime m_SeekTime;
        /// <summary>
        /// DateTime.MinValue selects Playback in the worker. Any other value selects Download,
        /// which stops about two seconds past this time.
        /// </summary>
        DateTime m_EndTime;


        /// <summary>
        /// With a null socket, no receive state is created. SendTimeout bounds each blocking Send
        /// in the worker to 5000 ms.
        /// </summary>
        public CQHttpSessionRecordPlayback2(Socket socket, CQHttpRequest request)
        {
            m_Thread = new BackgroundWorker();
            m_Thread.DoWork += m_Thread_DoWork;
            if (socket != null)
            {
                m_Socket = socket;
                m_Socket.SendTimeout = 5000;
                m_RecvArgs = new System.Net.Sockets.SocketAsyncEventArgs();
                m_RecvArgs.Completed += m_RecvArgs_Completed;
                m_RecvBuf = new byte[m_Socket.ReceiveBufferSize];
                m_RecvArgs.SetBuffer(m_RecvBuf, 0, m_RecvBuf.Length);
            }
            Request = request;
            Response = new CQHttpResponse();
        }

        void m_RecvArgs_Completed(object sender, SocketAsyncEventArgs e)
        {
            // Zero bytes means the peer closed its side, so the session ends and no further
            // receive is posted.
            if (e.BytesTransferred == 0)
            {
                m_IsEnd = true;
                return;
            }

            if (e.SocketError != SocketError.Success)
            {
                m_IsEnd = true;
                return;
            }

            List<Dictionary<string, string>> dicArgs;
            // Only the first parsed dictionary is used. Keys missing from it leave the matching
            // field unchanged.
            CQRecordService.Parseargs(Encoding.UTF8.GetString(m_RecvBuf, 0, e.BytesTransferred), out dicArgs);
            if (dicArgs.Count > 0)
            {
                Dictionary<string, string> args = dicArgs[0];
                if (args.ContainsKey("TYPE"))
                {
                    // Any TYPE other than "Pause", such as "Play", clears the pause.
                    m_IsPause = (args["TYPE"] == "Pause");
                }

                if (args.ContainsKey("ONLYEKYFRAME"))
                {
                    // The key is matched with the spelling shown here.
                    m_IsOnlyKeyFrame = args["ONLYEKYFRAME"] == "1";
                }
                if (args.ContainsKey("NOAUDIO"))
                {
                    m_NoAudio = args["NOAUDIO"] == "1";
                }
                if (args.ContainsKey("ORIENTATION"))
                {
                    m_Oretetion = (args["ORIENTATION"] == "Rewind") ? CQPlayBackCommand.Orientations.Rewind : CQPlayBackCommand.Orientations.Forward;
                }
            }
            // The buffer is zeroed before it is posted again for the next command.
            Array.Clear(m_RecvBuf, 0, m_RecvBuf.Length);
            // A receive that completes at once is handled on the pool, so a stream of commands
            // does not grow the stack; one that meets the socket closed by the worker ends here.
            try
            {
                if (!m_Socket.ReceiveAsync(m_RecvArgs))
                {
                    System.Diagnostics.Trace.WriteLine("");
                    ThreadPool.QueueUserWorkItem(s => m_RecvArgs_Completed(this, (SocketAsyncEventArgs)s), m_RecvArgs);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message);
            }
        }

        void m_Thread_DoWork(object sender, DoWorkEventArgs e)
        {
            // The header goes out before any sample, and samples follow on the same socket without
            // further HTTP framing.
            Response.Set_200();

            // Format HHmmssfff: 14:03:07.125 gives "140307125". Two sessions started in the same
            // millisecond get the same ID.
            m_ID = DateTime.Now.ToString("HHmmssfff", System.Globalization.DateTimeFormatInfo.InvariantInfo);
            Response.Headers.Add("X-ID", m_ID);
            // A fixed length is declared because the stream's size is not worked out in advance.
            Response.ConentLength = 1879048214;
            Response.ContentType.Type = "application/binary";

            string data;
            Response.BuildHeader(out data, false);
            byte[] datas = System.Text.Encoding.ASCII.GetBytes(data);
            m_Socket.Send(datas);
            // Each framed sample is sent in chunks no larger than the socket's send buffer.
            byte[] sendbuf = new byte[m_Socket.SendBufferSize];
            try
            {
                // Any exception from sending, such as the 5000 ms timeout or a reset connection,
                // ends the stream here and falls through to closing the socket.
                if (m_EndTime == DateTime.MinValue)
                {
                    Playback(sendbuf);
                }
                else
                {
                    Download(sendbuf);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message);
                System.Diagnostics.Trace.WriteLine(ex.StackTrace);
            }


            try
            {
                // Once the socket is closed and nulled, a receive the callback tries to post next
                // throws and is caught there.
                m_Socket.Shutdown(SocketShutdown.Both);
                m_Socket.Close();
                m_Socket = null;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message);
                System.Diagnostics.Trace.WriteLine(ex.StackTrace);
            }

            // FrameTime is the time of the last sample fetched.
            System.Diagnostics.Trace.WriteLine("Last SendTime:" + m_RecordFile.FrameTime.ToString("yyyy/MM/dd HH:mm:ss.fff", System.Globalization.DateTimeFormatInfo.InvariantInfo));

            // Set only after the socket is closed, so the host sees the end once the connection is
            // down.
            m_IsEnd = true;
        }

        /// <summary>
        /// Loops until the record file reports its end, which sends one end record, or until the
        /// session ends while paused. A failed Send throws out to m_Thread_DoWork. The return value
        /// is always true.
        /// </summary>
        bool Playback(byte[] sendbuf)
        {
            bool ret = true;
            bool first = true;
            CQPlayBackCommand.Orientations orientation = CQPlayBackCommand.Orientations.Forward;
            MemoryStream ms = new MemoryStream();
            int read = 0;

            while (true)
            {
                if (m_RecordFile.IsEnd)
                {
                    ms.SetLength(0);
                    BuildEndHeader(ms);
                    ms.Position = 0;
                    // One read is enough because the 49-byte end record fits any realistic send
                    // buffer.
                    read = ms.Read(sendbuf, 0, sendbuf.Length);
                    if (read <= 0)
                    {
                        break;
                    }

                    m_Socket.Send(sendbuf, read, SocketFlags.None);
                    break;
                }

                if (m_IsPause)
                {
                    if (m_IsEnd)
                    {
                        break;
                    }
                    // Pause is polled every 100 ms instead of blocking, so a resume or disconnect
                    // is noticed within that interval.
                    Thread.Sleep(100);
                    continue;
                }
                // The local copy starts at Forward. An initial Rewind from Open is therefore
                // passed on to the record file on the first pass, and later only real changes are.
                if (m_Oretetion != orientation)
                {
                    orientation = m_Oretetion;
                    m_RecordFile.SetCommand(new CQPlayBackCommand() { Orientation = orientation });
                }
                ms.SetLength(0);

                m_RecordFile.GetMediaData(m_IsOnlyKeyFrame, m_NoAudio);
                // A video frame gets its start code once. The flag keeps it from being prefixed a
                // second time.
                if (m_RecordFile.Frame.Index.SampleType == QSampleTypes.Video &&
                    !m_RecordFile.Frame.IsAddStartCode)
                {
                    m_RecordFile.Frame.IsAddStartCode = true;
                    m_RecordFile.Frame.AddStartCode(m_RecordFile.Frame.Frame);
                }
                // In key-frame-only mode, each sample's duration becomes its GOP duration, so the
                // duration field spans the whole group.
                if (m_IsOnlyKeyFrame)
                {
                    m_RecordFile.Frame.Index.Duration = m_RecordFile.Frame.Index.GOP_Duration;
                }

                // Offsets count from the first sample. If that sample is at 10:00:00.000, a later
                // one at 10:00:02.500 is written with offset 2500.
                if (first)
                {
                    m_SeekTime = m_RecordFile.FrameTime;
                    first = false;
                }

                if (m_RecordFile.Frame.Index.SampleType == QSampleTypes.Video)
                {
                    // The size is cast to short and widened back to int for the header. A width of
                    // 1920 always reports height 1080, whatever the stored height is.
                    short width = (short)m_RecordFile.Width;
                    short height = (short)m_RecordFile.Height;
                    if (width == 1920)
                    {
                        height = 1080;
                    }

                    Build_VideoHeader(ms, m_RecordFile.Frame.Index, m_RecordFile.FrameTime, m_Channel, width, height);

                }
                else if (m_RecordFile.Frame.Index.SampleType == QSampleTypes.Audio)
                {

                    Build_AudioHeader(ms, m_RecordFile.Frame.Index, m_RecordFile.FrameTime, m_Channel);
                }

                // Only Index.Size bytes of the copied frame follow the header.
                ms.Write(m_RecordFile.Frame.Frame.ToArray(), 0, m_RecordFile.Frame.Index.Size);
                ms.Position = 0;
                // With an 8192-byte buffer and a 20000-byte sample, this sends 8192, 8192 and 3616
                // bytes and stops on the short read. A length that is an exact multiple ends on
                // the following zero-byte read.
                do
                {
                    read = ms.Read(sendbuf, 0, sendbuf.Length);

                    if (read > 0)
                    {
                        m_Socket.Send(sendbuf, read, SocketFlags.None);
                    }

                    if (read == 0)
                    {
                        break;
                    }

                } while (read == sendbuf.Length);
            }

            return ret;
        }

        /// <summary>
        /// Same framing as Playback without pause handling. The loop condition is checked after
        /// each sample is sent, so the first sample past the limit is still delivered.
        /// </summary>
        bool Download(byte[] sendbuf)
        {
            bool rst = true;
            bool first = true;
            CQPlayBackCommand.Orientations orientation = CQPlayBackCommand.Orientations.Forward;

            MemoryStream ms = new MemoryStream();
            do
            {
                int read;

                if (m_RecordFile.IsEnd)
                {
                    ms.SetLength(0);
                    BuildEndHeader(ms);
                    ms.Position = 0;
                    read = ms.Read(sendbuf, 0, sendbuf.Length);

                    if (read <= 0)
                    {
                        break;
                    }

                    m_Socket.Send(sendbuf, read, SocketFlags.None);
                    break;
                }
                if (m_Oretetion != orientation)
                {
                    orientation = m_Oretetion;
                    m_RecordFile.SetCommand(new CQPlayBackCommand() { Orientation = orientation });
                }
                ms.SetLength(0);

                m_RecordFile.GetMediaData(m_IsOnlyKeyFrame, m_NoAudio);
                if (m_RecordFile.Frame.Index.SampleType == QSampleTypes.Video &&
                    !m_RecordFile.Frame.IsAddStartCode)
                {
                    m_RecordFile.Frame.IsAddStartCode = true;
                    m_RecordFile.Frame.AddStartCode(m_RecordFile.Frame.Frame);
                }
                if (m_IsOnlyKeyFrame)
                {
                    m_RecordFile.Frame.Index.Duration = m_RecordFile.Frame.Index.GOP_Duration;
                }

                if (first)
                {
                    m_SeekTime = m_RecordFile.FrameTime;
                    first = false;
                }

                if (m_RecordFile.Frame.Index.SampleType == QSampleTypes.Video)
                {

                    short width = (short)m_RecordFile.Width;
                    short height = (short)m_RecordFile.Height;
                    if (width == 1920)
                    {
                        height = 1080;
                    }

                    Build_VideoHeader(ms, m_RecordFile.Frame.Index, m_RecordFile.FrameTime, m_Channel, width, height);
                }
                else if (m_RecordFile.Frame.Index.SampleType == QSampleTypes.Audio)
                {

                    Build_AudioHeader(ms, m_RecordFile.Frame.Index, m_RecordFile.FrameTime, m_Channel);
                }

                ms.Write(m_RecordFile.Frame.Frame.ToArray(), 0, m_RecordFile.Frame.Index.Size);
                ms.Position = 0;
                do
                {
                    read = ms.Read(sendbuf, 0, sendbuf.Length);

                    if (read > 0)
                    {
                        m_Socket.Send(sendbuf, read, SocketFlags.None);
                    }
                } while (read == sendbuf.Length);
            } while (m_CGIPlayback || m_RecordFile.FrameTime <= m_EndTime.AddSeconds(2));
            return rst;
        }


        /// <summary>
        /// Writes a 49-byte record: type byte 0xFF, an 8-byte codec field, then ten zero 32-bit
        /// words. The writer is left open so the caller's stream stays usable.
        /// </summary>
        public bool BuildEndHeader(Stream data)
        {
            BinaryWriter bw = new BinaryWriter(data);
            bw.Write((byte)0xFF);

            // The name is copied into a zero-padded 8-byte field. "h264" fills 4 bytes and leaves
            // 4 zeros.
            Byte[] ft = new Byte[8];
            String type = "h264";
            Byte[] bt = System.Text.Encoding.ASCII.GetBytes(type);

            for (int i = 0; i < bt.Length; i++)
            {
                ft[i] = bt[i];
            }

            bw.Write(ft);

            bw.Write((UInt32)0);
            bw.Write((UInt32)0);
            bw.Write((UInt32)0);
            bw.Write((UInt32)0);

            bw.Write((UInt32)0);
            bw.Write((UInt32)0);
            bw.Write((UInt32)0);
            bw.Write((UInt32)0);

            bw.Write((UInt32)0);
            bw.Write((UInt32)0);

            return true;
        }



        /// <summary>
        /// Layout: type byte 1, 8-byte codec name, 64-bit ticks, 32-bit duration in ms, 32-bit
        /// offset in ms from m_SeekTime, then index.Size and index.IsKeyFrame, width and height as
        /// 32-bit ints, and three zero words. subchannel is not written.
        /// </summary>
        public bool Build_VideoHeader(Stream data, CQMediaSampleIndex index, DateTime datetime,
            int subchannel = 1, int width = 1920, int height = 1080)
        {
            BinaryWriter bw = new BinaryWriter(data);

            bw.Write((byte)1);

            Byte[] ft = new Byte[8];
            String type = "h264";
            Byte[] bt = System.Text.Encoding.ASCII.GetBytes(type);

            for (int i = 0; i < bt.Length; i++)
            {
                ft[i] = bt[i];
            }

            bw.Write(ft);

            bw.Write((UInt64)datetime.Ticks);
            // The cast truncates fractions, so 33.3 ms is written as 33.
            bw.Write((Int32)(index.Duration.TotalMilliseconds));
            TimeSpan ts = datetime - m_SeekTime;

            // Rewinding visits earlier times, so the offset is negative. Seek 10:00:10 and frame
            // 10:00:07 give −3000, written as 3000.
            if (m_Oretetion == CQPlayBackCommand.Orientations.Rewind)
            {
                bw.Write((Int32)(Math.Abs(ts.TotalMilliseconds)));
            }
            else
            {
                bw.Write((Int32)(ts.TotalMilliseconds));
            }
            m_Timestamp += (UInt32)m_PreDuration.TotalMilliseconds;
            m_PreDuration = index.Duration;

            bw.Write(index.Size);
            bw.Write(index.IsKeyFrame);
            bw.Write(width);
            bw.Write(height);
            bw.Write((UInt32)0);
            bw.Write((UInt32)0);
            bw.Write((UInt32)0);

            return true;
        }

        /// <summary>
        /// Same leading fields as the video header with type byte 2 and codec "ulaw". The offset is
        /// signed even when rewinding. Two zero words and a fixed mono, 8000 Hz, 8-bit format
        /// follow in place of dimensions.
        /// </summary>
        void Build_AudioHeader(Stream data, CQMediaSampleIndex index, DateTime datetime, int subchannel = 1)
        {
            BinaryWriter bw = new BinaryWriter(data);
            bw.Write((byte)2);

            Byte[] ft = new Byte[8];
            String type = "ulaw";
            Byte[] bt = System.Text.Encoding.ASCII.GetBytes(type);

            for (int i = 0; i < bt.Length; i++)
            {
                ft[i] = bt[i];
            }

            bw.Write(ft);

            bw.Write((UInt64)datetime.Ticks);
            bw.Write((Int32)(index.Duration.TotalMilliseconds));
            TimeSpan ts = datetime - m_SeekTime;
            bw.Write((Int32)(ts.TotalMilliseconds));
            bw.Write(index.Size);
            bw.Write(index.IsKeyFrame);
            bw.Write((UInt32)0);
            bw.Write((UInt32)0);

            bw.Write((UInt32)1);// channels
            bw.Write((UInt32)8000);// sample_rate
            bw.Write((UInt32)8);// sample_size
        }

        /// <summary>
        /// Reads one video record after its type byte: skipped bytes, a frame length, GOP and
        /// P-frame counts, a format byte, two second/microsecond time pairs counted from 1970 and
        /// an elapsed time in ms. Then come optional metadata and the frame bytes. Everything read
        /// is traced or discarded.
        /// </summary>
        void Parse_Video(BinaryReader br)
        {
            br.ReadByte();
            br.ReadByte();
            br.ReadByte();
            br.ReadByte();
            br.ReadByte();
            br.ReadByte();
            UInt32 lenght = br.ReadUInt32();
            UInt16 gop = br.ReadUInt16();
            UInt16 pframe = br.ReadUInt16();
            br.ReadByte();
            br.ReadByte();
            br.ReadByte();
            var outformat = br.ReadByte();
            br.ReadByte();// frame_s
            UInt32 nvrtime = br.ReadUInt32();// nvr_date_time
            double us = br.ReadUInt32();
            // Microseconds become milliseconds: 250000 gives 250 ms added to the seconds.
            us /= 1000;

            DateTime dtimeLocal = new DateTime(1970, 1, 1);
            dtimeLocal = dtimeLocal.AddSeconds(nvrtime);
            var mstime = dtimeLocal.AddMilliseconds(us);
            var ts = mstime - new DateTime(1970, 1, 1);
            UInt32 sec = br.ReadUInt32();// sec
            UInt32 usec = br.ReadUInt32();// usec
            dtimeLocal = new DateTime(1970, 1, 1);
            dtimeLocal = dtimeLocal.AddSeconds(sec);
            dtimeLocal = dtimeLocal.AddMilliseconds(usec / 1000);
            TimeSpan timestamp = TimeSpan.FromMilliseconds(br.ReadUInt32()); //elapsed
            // Bit 0x20 of the format byte marks a length-prefixed metadata block before the frame
            // bytes.
            if ((outformat & 0x20) > 0)
            {
                UInt32 metadata_length = br.ReadUInt32();
                var metadata = br.ReadBytes((int)metadata_length);
                string meta = System.Text.Encoding.UTF8.GetString(metadata);
            }
            m_CGIPlayback = false;
            if (m_CGIPlayback)
            {
                br.ReadByte();// pagenum
                br.ReadByte();// channelnum
                UInt32 player_sec = br.ReadUInt32();
                UInt32 player_usec = br.ReadUInt32();
                dtimeLocal = new DateTime(1970, 1, 1);
                dtimeLocal = dtimeLocal.AddSeconds(player_sec);
                dtimeLocal = dtimeLocal.AddMilliseconds(player_usec / 1000);
            }

            var frame = br.ReadBytes((int)lenght);

            System.Diagnostics.Trace.WriteLine(string.Format("nvr_time:{0}", mstime.ToString("yyyy/MM/dd HH:mm:ss.fff", System.Globalization.DateTimeFormatInfo.InvariantInfo)));
            System.Diagnostics.Trace.WriteLine(string.Format("ts:{0}", timestamp.TotalSeconds));
        }


        /// <summary>
        /// Reads one audio record: three skipped bytes, a frame length, the same time fields as
        /// video, then bit count, sample count, frame count and channels before the frame bytes.
        /// Nothing is kept.
        /// </summary>
        void Parse_Audio(BinaryReader br)
        {
            br.ReadByte();
            br.ReadByte();
            br.ReadByte();

            UInt32 lenght = br.ReadUInt32();// length

            UInt32 nvrtime = br.ReadUInt32();// nvr_date_time
            double us = br.ReadUInt32();
            us /= 1000;

            DateTime dtimeLocal = new DateTime(1970, 1, 1);
            dtimeLocal = dtimeLocal.AddSeconds(nvrtime);
            var mstime = dtimeLocal.AddMilliseconds(us);
            var ts = mstime - new DateTime(1970, 1, 1);
            UInt32 sec = br.ReadUInt32();// sec
            UInt32 usec = br.ReadUInt32();// usec
            dtimeLocal = new DateTime(1970, 1, 1);
            dtimeLocal = dtimeLocal.AddSeconds(sec);
            dtimeLocal = dtimeLocal.AddMilliseconds(usec / 1000);
            TimeSpan ud = TimeSpan.FromMilliseconds(br.ReadUInt32()); //elapsed

            var ud_max = TimeSpan.FromMilliseconds(UInt32.MaxValue);
            UInt16 bit_count = br.ReadUInt16();
            UInt16 sp_count = br.ReadUInt16();
            UInt32 sp_frames = br.ReadUInt32();
            UInt16 channels = br.ReadUInt16();

            var frame = br.ReadBytes((int)lenght);
        }

        /// <summary>
        /// Each record is four bytes followed by a type byte: 30 is audio, 31 is video. Other types
        /// are traced and nothing more is consumed. The loop has no exit of its own and ends only
        /// when a read past the end of the stream throws out to the caller.
        /// </summary>
        public bool Parse(Stream src)
        {
            bool bRet = false;

            BinaryReader br = new BinaryReader(src);
            long p;
            p = br.BaseStream.Position;

            while (true)
            {
                var Htransfer_7Bytes = br.ReadBytes(4);

                var mt = br.ReadByte();
                switch (mt)
                {
                    case 30:
                        {
                            Parse_Audio(br);
                        }
                        break;
                    case 31:
                        {
                            Parse_Video(br);
                        }
                        break;
                    default:
                        System.Diagnostics.Trace.WriteLine("");
                        break;
                }
            }

            return bRet;
        }

        #region IQHttpSession

        public CQHttpRequest Request
        {
            get;
            set;
        }
        public CQHttpResponse Response
        {
            get;
            set;
        }
        public bool IsEnd()
        {
            return m_IsEnd;
        }
        /// <summary>
        /// Returns null once the worker or Close has released the socket.
        /// </summary>
        public IPEndPoint RemoteEnd()
        {
            System.Net.IPEndPoint ret = null;
            if (m_Socket != null)
            {
                ret = (IPEndPoint)m_Socket.RemoteEndPoint;
            }
            return ret;
        }
        /// <summary>
        /// KEY takes precedence over CH, and SUBKEY over STREAM. The first match wins when several
        /// entries share a value. Values coming from Open are upper case, and both outputs stay
        /// null when nothing matches.
        /// </summary>
        void GetCamera_Stream(List<CameraData> cameras, Dictionary<string, string> args, out CameraData camera, out CameraStreamData stream)
        {
            camera = null;
            stream = null;

            if (args.ContainsKey("KEY"))
            {
                var query = cameras.Where((x) => { return x.IPData.Key.ToString() == args["KEY"]; });

                if (query.Count() > 0)
                {
                    camera = query.First();
                }

            }
            else if (args.ContainsKey("CH"))
            {
                var query = cameras.Where((x) => { return x.Channel.ToString() == args["CH"]; });

                if (query.Count() > 0)
                {
                    camera = query.First();
                }
            }

            if (camera != null)
            {
                if (args.ContainsKey("SUBKEY"))
                {
                    var query = camera.Streams.Where((x) => { return x.Key.ToString() == args["SUBKEY"]; });

                    if (query.Count() > 0)
                    {
                        stream = query.First();
                    }
                }
                else if (args.ContainsKey("STREAM"))
                {
                    var query = camera.Streams.Where((x) => { return x.Channel.ToString() == args["STREAM"]; });

                    if (query.Count() > 0)
                    {
                        stream = query.First();
                    }
                }
            }
        }


        public bool Open()
        {
            bool bRet = true;
            // The whole URL is upper-cased, so keys and values in the query are compared in upper
            // case from here on.
            String[] urlArgs = Request.RawUrl.ToUpperInvariant().Split(new string[] { "?" }, StringSplitOptions.None);

            try
            {
                List<Dictionary<string, string>> dicArgs = null;
                {
                    if (urlArgs.Length > 1)
                    {
                        CQRecordService.Parseargs(urlArgs[1], out dicArgs);
                    }
                }

                // "/playback1.cgi?ch=2" becomes "/PLAYBACK1.CGI", which splits to ["PLAYBACK1"].
                // Any other first segment leaves Open returning true without starting anything.
                String[] args = urlArgs[0].Split(new String[] { "/", ".CGI" }, StringSplitOptions.RemoveEmptyEntries);
                CameraStreamData stream = null;
                CameraData camera = null;

                if (args.Length == 0)
                {

                }
                else
                {
                    switch (args[0])
                    {
                        case "PLAYBACK1":
                            {
                                // With no query string, dicArgs stays null. The foreach then
                                // throws, and the catch makes Open return false.
                                foreach (var map in dicArgs)
                                {
                                    GetCamera_Stream(Devices, map, out camera, out stream);
                                    // Each parameter set starts again with no begin or end time. A
                                    // BEGINTIME that fails to parse leaves MinValue but still sets
                                    // m_CGIPlayback.
                                    m_BeginTime = DateTime.MinValue;
                                    m_EndTime = DateTime.MinValue;
                                    if (map.ContainsKey("BEGINTIME"))
                                    {
                                        DateTime.TryParse(map["BEGINTIME"], out m_BeginTime);
                                        m_CGIPlayback = true;
                                    }
                                    if (map.ContainsKey("ENDTIME"))
                                    {
                                        DateTime.TryParse(map["ENDTIME"], out m_EndTime);
                                        if (m_EndTime != DateTime.MinValue)
                                        {
                                            m_CGIPlayback = false;
                                        }
                                    }
                                    if (map.ContainsKey("RESOLUTION"))
                                    {
                                        Int32.TryParse(map["RESOLUTION"], out m_Resolution);
                                    }
                                    if (map.ContainsKey("ORIENTATION"))
                                    {

                                        m_Oretetion = (map["ORIENTATION"] == "REWIND") ? CQPlayBackCommand.Orientations.Rewind : CQPlayBackCommand.Orientations.Forward;
                                    }
                                    if (map.ContainsKey("ISONLYKEYFRAME"))
                                    {
                                        // Boolean.Parse ignores case, so "TRUE" works. "1" throws,
                                        // which makes Open return false.
                                        m_IsOnlyKeyFrame = Boolean.Parse(map["ISONLYKEYFRAME"]);
                                    }

                                    if (map.ContainsKey("NOAUDIO"))
                                    {
                                        m_NoAudio = Boolean.Parse(map["NOAUDIO"]);
                                    }
                                    if (camera != null)
                                    {
                                        m_RecordFile = new CQGetRecordFile();
                                        // When an end time applies, the record file is always
                                        // opened Forward.
                                        if (!m_CGIPlayback)
                                        {
                                            m_Oretetion = CQPlayBackCommand.Orientations.Forward;
                                        }
                                        m_RecordFile.Open(camera, m_BeginTime, m_Resolution, m_Oretetion, m_IsOnlyKeyFrame);

                                        if (!m_Thread.IsBusy)
                                        {
                                            m_Thread.RunWorkerAsync();
                                        }

                                        // When the receive completes at once, no Completed event
                                        // fires, so the handler is called directly.
                                        if (!m_Socket.ReceiveAsync(m_RecvArgs))
                                        {
                                            m_RecvArgs_Completed(m_Socket, m_RecvArgs);
                                        }
                                    }

                                }
                            }
                            break;
                        default:

                            break;
                    }
                }




            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message);
                System.Diagnostics.Trace.WriteLine(ex.StackTrace);
                bRet = false;
            }
            return bRet;
        }

        /// <summary>
        /// The null checks make a second call do nothing.
        /// </summary>
        public bool Close()
        {
            if (m_Socket != null)
            {
                m_Socket.Close();
                m_Socket = null;
            }
            if (m_RecvArgs != null)
            {
                m_RecvArgs.Dispose();
                m_RecvArgs = null;
            }
            return true;
        }
        /// <summary>
        /// Returns true and does nothing. All work happens in Open and the worker.
        /// </summary>
        public bool Process(CQHttpRequest request, CQHttpResponse response, object obj)
        {
            return true;
        }

        /// <summary>
        /// Must be set before Open, since camera lookup searches this list.
        /// </summary>
        public List<CameraData> Devices
        {
            set;
            get;
        }

        public CQFOS_TargetData FOS_Target { get; set; }
        public List<CQFos_Source> FOSs { get; set; }

        #endregion

        #region IQHttpCache

        /// <summary>
        /// Parameters come from the POST body as ASCII or from the GET query. Other methods give an
        /// empty string. A SESSION value equal to m_ID only writes a trace, and the result is
        /// always Continue.
        /// </summary>
        public QHttpCacheResults ProcessCache(CQHttpRequest request, CQHttpResponse response, object obj)
        {
            QHttpCacheResults rst = QHttpCacheResults.Continue;

            string args;

            if (request.Method == "POST")
            {
                byte[] bytes = new byte[request.Content.Length];

                request.Content.Position = 0;

                // Only the bytes actually read are decoded, so a short read yields a shorter
                // argument string.
                int read = request.Content.Read(bytes, 0, bytes.Length);

                args = Encoding.ASCII.GetString(bytes, 0, read);

            }
            else if (request.Method == "GET")
            {
                String[] arrParams = request.RawUrl.Split(new string[] { "?" }, StringSplitOptions.RemoveEmptyEntries);
                if (arrParams.Length > 1)
                {
                    args = arrParams[1];
                }
                else
                {
                    args = "";
                }
            }
            else
            {
                args = "";
            }

            Dictionary<string, string> dicArgs;
            CQRecordService.Parseargs_MELBETRA(args, out dicArgs);

            if (dicArgs.ContainsKey("SESSION"))
            {
                if (m_ID == dicArgs["SESSION"])
                {
                    System.Diagnostics.Trace.WriteLine("this.m_ID");
                }
            }

            return rst;
        }
        /// <summary>
        /// Always false, so ending the session depends on IsEnd alone.
        /// </summary>
        public bool IsTimeOut()
        {
            return false;
        }

        #endregion
    }
}
