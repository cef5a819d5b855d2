/*
 * Streams recorded video for one playback session over an already-accepted socket. Open reads the
 * request arguments, opens the record file for the chosen device and starts a background worker.
 * The worker sends an HTTP header and a session line, then frame after frame, each prefixed by a
 * binary video or audio header from Build_VideoHeader or Build_AudioHeader. Control requests
 * carrying the same session ID arrive through ProcessCache and change shared fields (play mode,
 * pause flag, pacing offset) that the worker's send loop reads on every pass. When the loop stops,
 * the worker closes the socket and sets m_IsEnd, which IsEnd and IsTimeOut report; Parse and its
 * helpers read back the same header layout without keeping what they read.
 */
using System.Net.Sockets;
using System.Net;
using DraneFen.Protocol.Http;
using QReocrdDB;
using System.ComponentModel;
using QRecordUIDB.Define;
using System.Collections.Generic;
using JalbeRen;
using System.IO;
using System;
using System.Text;
using System.Globalization;

namespace QRecordService.HTTP.MELBETRA
{
    /// <summary>
    /// One instance serves both interfaces, so the object that streams the frames also answers the
    /// control requests aimed at its own session ID.
    /// </summary>
    public class CDraneFenBk_DownloadFile : IQHttpSession, IQHttpCache
    {
        /// <summary>
        /// Created and opened in Open before the worker starts; the worker's send loops then pull
        /// every frame from it.
        /// </summary>
        private CQGetRecordFile m_RecordFile;
        /// <summary>
        /// Runs m_Thread_DoWork; Open starts it only when it is not already busy, so one instance
        /// streams at most once at a time.
        /// </summary>
        BackgroundWorker m_Thread = new BackgroundWorker();

        /// <summary>
        /// The single posted receive is used only to notice the peer closing or a socket error;
        /// incoming bytes are not parsed.
        /// </summary>
        SocketAsyncEventArgs m_RecvArgs;
        byte[] m_RecvBuf;

        /// <summary>
        /// Index of the video frame sent while the mode was pause; the pause branch of
        /// DownloadPBCGI rebuilds headers from it, together with the m_Width and m_Height of that
        /// frame.
        /// </summary>
        CQMediaSampleIndex m_LastIndex;
        Int16 m_Width, m_Height;

        /// <summary>
        /// Sized in the constructor to the socket send buffer (81920 bytes); Send copies each frame
        /// stream through it in chunks of that size.
        /// </summary>
        byte[] m_SendBuf;

        /// <summary>
        /// Last type-1 timestamp written by Build_VideoHeader; kept between calls so that a header
        /// built in skip mode repeats the previous frame's time instead of taking a new one.
        /// </summary>
        TimeSpan m_LastTimeStamp;
        private bool m_IsEnd;
        private string m_ID;
        private Socket m_Socket;
        private int m_Channel;
        /// <summary>
        /// Holds START_TIME for the record file Open, then is overwritten by the first frame's
        /// time; type-3 timestamps are milliseconds from it, e.g. a frame 1.5 s after the first
        /// gets 1500.
        /// </summary>
        private DateTime m_SeekTime;
        /// <summary>
        /// Read only by DownloadPB, which stops once frames run more than 2 s past it.
        /// </summary>
        private DateTime m_EndTime;
        private Oretetions m_Oretetion;
        /// <summary>
        /// Set by PAUSE and cleared by PLAY; only DownloadPB checks it, DownloadPBCGI uses
        /// m_PlayMode instead.
        /// </summary>
        private bool m_IsPause;
        /// <summary>
        /// Running sum of SPEEDCTRL ADJUST values; each unit adds 50 ms to the pacing window in
        /// DownloadPBCGI, and negative sums shorten it.
        /// </summary>
        private int m_DelayCtrl;
        /// <summary>
        /// True by default and after START_TIME, false after END_TIME; it picks DownloadPBCGI or
        /// DownloadPB and changes several header bytes.
        /// </summary>
        bool m_CGIPlayback = true;
        /// <summary>
        /// Shared by all instances; each worker takes the current value as its session ID and then
        /// increments it, so the first session is "5", the next "6".
        /// </summary>
        static int m_IDD = 5;
        /// <summary>
        /// Four-byte marker written at the start of every video and audio header.
        /// </summary>
        byte[] m_StartCode = new byte[] { 0x00, 0x00, 0x00, 0x01, };
        /// <summary>
        /// Number of GOP batches DownloadPB sends back to back before it starts sleeping 800 ms
        /// between batches.
        /// </summary>
        int m_InitCount = 5;
        /// <summary>
        /// Written by ProcessCache on the request thread and read by DownloadPBCGI on the worker
        /// thread on each pass.
        /// </summary>
        private PLAY_MODE_TYPE m_PlayMode = PLAY_MODE_TYPE.PLAY_MODE_NORMAL;

        private DateTime m_LastNVRTime = DateTime.Now;
        private TimeSpan m_OneSendDuration_Org = TimeSpan.FromSeconds(1);
        /// <summary>
        /// Amount of frame duration sent before each pacing sleep; its seconds match the speed,
        /// e.g. 8X sets 8 s.
        /// </summary>
        private TimeSpan m_OneSendDuration = TimeSpan.FromSeconds(1);
        private double m_Speed = 1;
        DateTime m_CtrlDate = DateTime.MinValue;

        /// <summary>
        /// Enlarges the send buffer, sets a 5 s send timeout and posts one asynchronous receive
        /// before any data is sent; with a null socket none of the socket state is set up.
        /// </summary>
        public CDraneFenBk_DownloadFile(Socket socket, CQHttpRequest request)
        {
            m_Thread.DoWork += m_Thread_DoWork;
            if (socket != null)
            {
                socket.SendBufferSize = 81920;
                m_SendBuf = new byte[socket.SendBufferSize];
                m_Socket = socket;
                m_Socket.SendTimeout = 5000; //Timeout 5s
                m_RecvArgs = new SocketAsyncEventArgs();
                m_RecvArgs.Completed += m_RecvArgs_Completed;
                m_RecvBuf = new byte[m_Socket.ReceiveBufferSize];
                m_RecvArgs.SetBuffer(m_RecvBuf, 0, m_RecvBuf.Length);
                m_Socket.ReceiveAsync(m_RecvArgs);
            }
            Request = request;
            Response = new CQHttpResponse();
        }

        /// <summary>
        /// Runs when the posted receive finishes; zero bytes means the peer closed, and any socket
        /// error also counts, so both set m_IsEnd and the send loops stop at their next check.
        /// </summary>
        private void m_RecvArgs_Completed(object sender, SocketAsyncEventArgs e)
        {
            if (e.BytesTransferred==0)
            {
                m_IsEnd = true;
                return;
            }

            if (e.SocketError!=SocketError.Success)
            {
                m_IsEnd = true;
                return;
            }
            System.Diagnostics.Trace.WriteLine("");
        }

        /// <summary>
        /// Sends whole GOP batches: each pass fetches a batch from the record file, writes each
        /// frame with its header into fs, sends it in chunks and empties fs before the next frame.
        /// </summary>
        private void DownloadPB(MemoryStream fs,bool isfirst,byte[] sendbuf)
        {
            int read=0;
            while (m_IsEnd == false)
            {
                if (m_IsPause == false)
                {
                    // Fills m_GOPs1 with m_GOPCount frames; the loop below walks exactly that
                    // many.
                    m_RecordFile.GetMediaData_GOP();
                    for (int i = 0; i < m_RecordFile.m_GOPCount; i++)
                    {
                        // The flag guarantees the start code is added to a frame's data only once,
                        // even if the same frame object comes back in a later batch.
                        if (m_RecordFile.m_GOPs1[i].IsAddStartCode == false)
                        {
                            m_RecordFile.m_GOPs1[i].IsAddStartCode = true;
                            if (m_RecordFile.m_GOPs1[i].Index.SampleType == QSampleTypes.Video)
                                m_RecordFile.m_GOPs1[i].AddStartCode(m_RecordFile.m_GOPs1[i].Frame);
                        }
                        // The first frame sent replaces m_SeekTime, so type-3 timestamps count
                        // from 0 at the start of the stream.
                        if (isfirst)
                        {
                            m_SeekTime = m_RecordFile.m_GOPs1[i].Index.FrameDateTime; isfirst = false;
                        }
                        if (m_RecordFile.m_GOPs1[i].Index.SampleType == QSampleTypes.Video)
                        {
                            Int16 width = (Int16)m_RecordFile.Width;
                            Int16 height = (Int16)m_RecordFile.Height;
                            // A reported width of 1920 forces the height to 1080, whatever height
                            // the record file gives.
                            if (width == 1920) height = 1080;
                            Build_VideoHeader(fs, m_RecordFile.m_GOPs1[i].Index, m_RecordFile.m_GOPs1[i].Index.FrameDateTime,
                              m_Channel, width, height, PLAY_MODE_TYPE.PLAY_MODE_NORMAL, 1);
                        }
                        else if (m_RecordFile.m_GOPs1[i].Index.SampleType == QSampleTypes.Audio)
                        {
                            Build_AudioHeader(fs, m_RecordFile.m_GOPs1[i].Index, m_RecordFile.m_GOPs1[i].Index.FrameDateTime, m_Channel);
                        }
                        // Only the first Index.Size bytes of the frame data go after the header.
                        fs.Write(m_RecordFile.m_GOPs1[i].Frame.ToArray(), 0, m_RecordFile.m_GOPs1[i].Index.Size);
                        fs.Position = 0;
                        // Reads in buffer-sized chunks and stops at the first short read; a
                        // payload that is an exact multiple of the buffer ends with one extra
                        // zero-byte read that sends nothing.
                        do
                        {
                            read = fs.Read(sendbuf, 0, sendbuf.Length);
                            if (read > 0)
                                m_Socket.Send(sendbuf, 0, read, 0);
                        }
                        while (read == sendbuf.Length);
                        // Emptying fs keeps each frame's header and data separate from the next.
                        fs.SetLength(0);
                    }
                    // When m_CGIPlayback is set, the first m_InitCount (5) batches go out without
                    // delay and every later batch is followed by an 800 ms sleep.
                    if (m_CGIPlayback)
                    {
                        if (m_InitCount > 0)
                            m_InitCount--;
                        else
                        {
                            System.Threading.Thread.Sleep(800);
                        }
                    }
                }
                else
                    System.Threading.Thread.Sleep(500);
                // Non-CGI playback stops once the current frame time passes END_TIME by more than
                // 2 s; either mode stops when the record file reports its end.
                if ((m_CGIPlayback == false && m_RecordFile.FrameTime > m_EndTime.AddSeconds(2)) || m_RecordFile.IsEnd)
                    break;
            }
        }

        /// <summary>
        /// Sends one frame per pass, paced by accumulated frame duration, and reacts to play-mode
        /// changes from ProcessCache; all exceptions are traced and end the method, after which the
        /// worker closes the socket.
        /// </summary>
        private void DownloadPBCGI(MemoryStream fs, bool isfirst, byte[] sendbuf)
        {
            try
            {
                // A local copy of the mode; the pause branch compares it with m_PlayMode to notice
                // a PLAY, FORWARD or REWIND request that arrived meanwhile.
                PLAY_MODE_TYPE playmode = m_PlayMode;
                TimeSpan sentDuration = TimeSpan.Zero;
                System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();
                int pausecount = 0;

                m_LastNVRTime = DateTime.Now;
                while (m_IsEnd == false)
                {
                    // The pause branch needs a stored index, so after PAUSE the loop still fetches
                    // and sends normally until a video frame has been recorded in m_LastIndex.
                    if (playmode == PLAY_MODE_TYPE.PLAY_MODE_PAUSE && m_LastIndex != null)
                    {
                        fs.SetLength(0);
                        // Leaving pause sends one normal header for the stored frame, adopts the
                        // new mode and restarts the pacing stopwatch.
                        if (m_PlayMode != PLAY_MODE_TYPE.PLAY_MODE_PAUSE)
                        {
                            Build_VideoHeader(fs, m_LastIndex, m_RecordFile.FrameTime,
                            m_Channel, m_Width, m_Height, PLAY_MODE_TYPE.PLAY_MODE_NORMAL, 2);
                            playmode = m_PlayMode;
                            sw.Stop();
                            sw = System.Diagnostics.Stopwatch.StartNew();
                            pausecount = 0;
                        }
                        else
                        {
                            // A skip header goes out on the first paused pass and then once every
                            // 101 passes; with the 100 ms sleep that is roughly every 10 s.
                            if (pausecount == 0)
                            {
                                pausecount++;
                                Build_VideoHeader(fs, m_LastIndex, m_RecordFile.FrameTime,
                                m_Channel, m_Width, m_Height, PLAY_MODE_TYPE.PLAY_MODE_SKIP, 2);
                            }
                            else if (pausecount >= 100)
                            {
                                pausecount = 0;
                            }
                            else
                            {
                                pausecount++;
                            }
                            System.Threading.Thread.Sleep(100);
                        }
                        // Every paused pass sends a zero-filled payload the size of the stored
                        // frame, after whatever header was built above, or alone if none was.
                        fs.Write(new byte[m_LastIndex.Size], 0, m_LastIndex.Size);
                        fs.Position = 0;
                        Send(fs);
                    }
                    else
                    {
                        if (m_CtrlDate != DateTime.MinValue)
                        {
                            m_CtrlDate = DateTime.MinValue;
                        }
                        playmode = m_PlayMode;

                        bool isGOP = false;
                        // Fast-forward and rewind modes fetch by GOP; normal and pause fetch
                        // single frames.
                        switch (playmode)
                        {
                            case PLAY_MODE_TYPE.PLAY_MODE_FF_4X:
                            case PLAY_MODE_TYPE.PLAY_MODE_FF_8X:
                            case PLAY_MODE_TYPE.PLAY_MODE_FF_16X:
                            case PLAY_MODE_TYPE.PLAY_MODE_FF_32X:
                            case PLAY_MODE_TYPE.PLAY_MODE_REW_4X:
                            case PLAY_MODE_TYPE.PLAY_MODE_REW_8X:
                            case PLAY_MODE_TYPE.PLAY_MODE_REW_16X:
                            case PLAY_MODE_TYPE.PLAY_MODE_REW_32X:
                            case PLAY_MODE_TYPE.PLAY_MODE_FF_2X:
                            case PLAY_MODE_TYPE.PLAY_MODE_REW_2X:
                                isGOP = true;
                                break;
                        }
                        m_RecordFile.GetMediaData(isGOP, true);
                        if (isGOP)
                            m_RecordFile.Frame.Index.Duration = m_RecordFile.Frame.Index.GOP_Duration;
                        if (m_RecordFile.Frame.IsAddStartCode == false)
                        {
                            m_RecordFile.Frame.IsAddStartCode = true;
                            if (m_RecordFile.Frame.Index.SampleType == QSampleTypes.Video)
                                m_RecordFile.Frame.AddStartCode(m_RecordFile.Frame.Frame);
                        }
                        if (isfirst)
                        {
                            // The first frame replaces m_SeekTime so that type-3 timestamps start
                            // near 0.
                            m_SeekTime = m_RecordFile.FrameTime; isfirst = false;
                        }
                        m_LastNVRTime = DateTime.Now;

                        if (m_RecordFile.Frame.Index.SampleType == QSampleTypes.Video)
                        {
                            m_Width = (Int16)m_RecordFile.Width;
                            m_Height = (Int16)m_RecordFile.Height;
                            if (m_Width == 1920) m_Height = 1080;
                            Build_VideoHeader(fs, m_RecordFile.Frame.Index, m_RecordFile.FrameTime,
                              m_Channel, m_Width, m_Height, playmode, 1);
                            // Recording the index only in pause mode is what lets the next pass
                            // enter the pause branch.
                            if (playmode == PLAY_MODE_TYPE.PLAY_MODE_PAUSE)
                                m_LastIndex = new CQMediaSampleIndex(m_RecordFile.Frame.Index);
                        }
                        else if (m_RecordFile.Frame.Index.SampleType == QSampleTypes.Audio)
                        {
                            Build_AudioHeader(fs, m_RecordFile.Frame.Index, m_RecordFile.FrameTime, m_Channel);
                        }

                        fs.Write(m_RecordFile.Frame.Frame.ToArray(), 0, m_RecordFile.Frame.Index.Size);
                        fs.Position = 0;
                        Send(fs);

                        // Pacing: frame durations are summed until they reach m_OneSendDuration
                        // plus m_DelayCtrl × 50 ms; e.g. normal speed with m_DelayCtrl 2 gives 1.1
                        // s.
                        sentDuration += m_RecordFile.Frame.Index.Duration;
                        TimeSpan skip = m_OneSendDuration.Add(TimeSpan.FromMilliseconds(m_DelayCtrl * 50));
                        try
                        {
                            if (sentDuration >= skip)
                            {
                                sw.Stop();
                                // The sleep is 900 ms plus the time spent since the last sleep,
                                // e.g. 30 ms of sending gives 930 ms; then the sum and stopwatch
                                // restart.
                                System.Threading.Thread.Sleep(900 + (int)sw.ElapsedMilliseconds);
                                sentDuration = TimeSpan.Zero;
                                sw = System.Diagnostics.Stopwatch.StartNew();
                            }
                        }
                        catch (Exception ee)
                        {
                            System.Diagnostics.Trace.WriteLine(ee.Message);
                        }
                    }
                    // Both branches leave fs empty so the next pass starts a fresh header.
                    fs.SetLength(0);
                    if (m_RecordFile.IsEnd)
                        break;
                }
            }
            catch (Exception ee)
            {
                System.Diagnostics.Trace.WriteLine(ee.Message);
                System.Diagnostics.Trace.WriteLine(ee.StackTrace);
            }
        }


        /// <summary>
        /// Copies the stream from its current position to the socket in m_SendBuf-sized chunks
        /// until a read comes back short; e.g. 200000 bytes with an 81920-byte buffer goes out as
        /// 81920, 81920 and 36160.
        /// </summary>
        private void Send(Stream data)
        {
            if (m_Socket == null) return;
            int read;

            do
            {
                read = data.Read(m_SendBuf, 0, m_SendBuf.Length);
                if (read > 0)
                {
                    // A send that reports fewer bytes than asked is only traced; the loop goes on
                    // with the next chunk.
                    if(m_Socket.Send(m_SendBuf, 0, read, 0)!=read)
                        System.Diagnostics.Trace.WriteLine("");
                }
            }
            while (read == m_SendBuf.Length);

        }

        /// <summary>
        /// Worker body: sends the response header and the session line, runs one of the two send
        /// loops, then releases the socket and stream whatever happened inside the loop.
        /// </summary>
        private void m_Thread_DoWork(object sender, DoWorkEventArgs e)
        {
            Response.Set_200();
            // The ID sent here is the one ProcessCache later compares with the SESSION argument,
            // so control requests only match after this line has run.
            m_ID = (m_IDD++).ToString();
            string buf = string.Format("0\nOK\nSESSION-ID:{0}", m_ID);
            byte[] build = Encoding.ASCII.GetBytes(buf);
            Response.Headers.Add("Date", " Tue, 07 Nov 2017 06:50:30 GMT");
            Response.Headers.Add("nServer", "Linux/2.x UPnP/1.0 Melbetra/1.0");
            Response.Headers.Add("Expires", "0");
            Response.Headers.Add("Pragma", "no-cache");
            Response.Headers.Add("Cache-Control", "no-cache");
            Response.ContentType.Type = "application/binary";
            string body = "";
            Response.ConentLength = 1879048214;
            Response.Protocol = "HTTP/1.0";
            Response.BuildHeader(out body);
            System.Diagnostics.Trace.WriteLine(body);
            var sendbody = Encoding.ASCII.GetBytes(body);
            // The header goes first, then the plain-text session line, then the binary frame
            // stream.
            m_Socket.Send(sendbody);
            m_Socket.Send(build);
            var fs = new MemoryStream();
            bool isfirst = true;
            byte[] sendbuf = new byte[m_Socket.SendBufferSize];
            try
            {
                // m_CGIPlayback was settled by Open from START_TIME or END_TIME.
                if (m_CGIPlayback)
                    DownloadPBCGI(fs, isfirst, sendbuf);
                else
                    DownloadPB(fs, isfirst, sendbuf);
            }
            catch (Exception ee)
            {
                System.Diagnostics.Trace.WriteLine(ee.Message);
                System.Diagnostics.Trace.WriteLine(ee.StackTrace);
            }
            try
            {
                // Shutdown and close run only if Close has not already nulled the socket.
                if (m_Socket != null)
                {
                    m_Socket.Shutdown(SocketShutdown.Both);
                    m_Socket.Close();
                    m_Socket = null;
                }
                if (fs != null)
                {
                    fs.Close();
                    fs.Dispose();
                    fs = null;
                }
                sendbuf = null;
            }
            catch (Exception ee)
            {
                System.Diagnostics.Trace.WriteLine(ee.Message);
                System.Diagnostics.Trace.WriteLine(ee.StackTrace);
            }

            System.Diagnostics.Trace.WriteLine("Last SendTime:" + m_RecordFile.FrameTime.ToString("yyyy/MM/dd HH:mm:ss.fff",
                DateTimeFormatInfo.InvariantInfo));
            // Set last, so IsEnd and IsTimeOut report true only after the socket has been
            // released.
            m_IsEnd = true;
        }

        /// <summary>
        /// build header
        /// </summary>
        /// <param name="data"></param>
        public bool Build_VideoHeader(Stream data, CQMediaSampleIndex index, DateTime datetime,
            int subchannel = 1, Int16 width = 1920, Int16 height = 1080,
            PLAY_MODE_TYPE playmode = PLAY_MODE_TYPE.PLAY_MODE_NORMAL, byte fr = 1)
        {
            // Writes a fixed-layout binary header in little-endian order (what BinaryWriter does):
            // start code, type bytes, channel, key and live flags, frame rate, payload length,
            // width, height, index bytes, three timestamps, key-frame text and, in CGI playback, a
            // trailer. Always returns true.
            bool ret = true;

            int nTotalLen = 44;   //fixed header length

            string ipstring = "";
            int iplen = 0;
            if (index.IsKeyFrame)
            {
                ipstring = "IP=10.1.1.14&PORT=88&TITLE=CH2" + '\0';
                iplen = Encoding.ASCII.GetByteCount(ipstring);
                nTotalLen += iplen + 4; // iplenlen
            }
            nTotalLen += 5 * 2;   //5 types timestamps
            nTotalLen += index.Size;

            // The value written as the length field is the frame payload size alone.
            nTotalLen = index.Size;
            BinaryWriter bw = new BinaryWriter(data);

            bw.Write(m_StartCode);

            bw.Write((byte)0X1F);
            bw.Write((byte)0X0F);
            bw.Write((byte)0X07); //Header 訊息型態(7=AV_PACK_H264_VIDEO)
            bw.Write((byte)(subchannel - 1)); //AV_channel
            // 0x80 marks a key frame, 0x40 any other frame.
            byte Header_Key = (byte)(index.IsKeyFrame ? 0x80 : 0x40);
            bw.Write(Header_Key);
            byte Header_Live = 0x00;
            if (m_CGIPlayback == false)
            {
                Header_Live = 0x80; //playback=0x00 , live=0x80 
            }
            bw.Write(Header_Live);
            bw.Write(fr);  //frame rate
            bw.Write(nTotalLen);  // avpacket length Little-Endian Byte
            bw.Write(width); // AV_video_width
            bw.Write(height);  // AV_video_height
            bw.Write((byte)subchannel);  // index_count 影片是第幾個影像警防訊息
            bw.Write((byte)0x00);  //有外部警防連接則第1個BIT 為1
            bw.Write((byte)0x80);  //fix value;
            // 0x30 has bit 0x20 set and 0x10 does not; Parse_Video uses that bit to decide whether
            // the length-prefixed text follows.
            bw.Write((byte)(index.IsKeyFrame ? 0x30 : 0x10));    //Index stream length
            bw.Write((byte)0x00);  //video_enable_flags

            //Time stamp type 01
            if (playmode != PLAY_MODE_TYPE.PLAY_MODE_SKIP)
            {
                // Seconds since 1970-01-01, taken from the DateTime without any time-zone
                // conversion.
                m_LastTimeStamp = datetime - new DateTime(1970, 1, 1);
            }
            // Written as whole seconds then microseconds of the millisecond part; e.g. 1.250 s
            // past a second boundary writes that second and 250000.
            bw.Write((int)(m_LastTimeStamp.TotalSeconds));
            bw.Write(m_LastTimeStamp.Milliseconds * 1000);

            //Time stamp type 02
            var frameTime = m_LastTimeStamp;
            // Type 2 repeats type 1; type 3 is milliseconds since m_SeekTime, truncated to int.
            bw.Write((int)(frameTime.TotalSeconds));
            bw.Write(frameTime.Milliseconds * 1000);

            //Time stamp type 03
            bw.Write((int)((datetime - m_SeekTime).TotalMilliseconds));

            //IP CMD
            if (index.IsKeyFrame)
            {
                // Only key frames carry this byte count followed by the NUL-terminated ASCII text.
                bw.Write(iplen);
                bw.Write(Encoding.ASCII.GetBytes(ipstring));
            }

            DateTime now = DateTime.Now;
            if (m_CGIPlayback)
            {
                // CGI playback appends the play mode, channel, the current wall-clock time as
                // seconds and microseconds, and a zero int.
                bw.Write((byte)playmode);
                bw.Write((byte)subchannel);
                now = new DateTime(now.Year, now.Month, now.Day,
                    now.Hour, now.Minute, now.Second, now.Millisecond);
                var stamp = DateTime.Now - new DateTime(1970, 1, 1);
                bw.Write((int)(stamp.TotalSeconds));
                bw.Write(stamp.Milliseconds * 1000);
                bw.Write(0);
            }

            System.Diagnostics.Trace.WriteLine(string.Format(
                "ts:{0} time:{1} Key:{2} PlayMode:{3} fr:{4} w:{5} h:{6} len:{7} mode:{8} subchannel:{9} tp:{10} date_live:{11} datetime:{12}",
                (int)(datetime - m_SeekTime).TotalMilliseconds,
                index.FrameDateTime.ToString("yyyy/MM/dd HH:mm:ss.fff"),
                index.IsKeyFrame, playmode, fr, width, height, nTotalLen, Header_Live, subchannel, Header_Key,
                now.ToString("yyyy/MM/dd HH:mm:ss.fff",
                DateTimeFormatInfo.InvariantInfo),
                datetime.ToString("yyyy/MM/dd HH:mm:ss.fff",
                DateTimeFormatInfo.InvariantInfo)));
            return ret;
        }

        /// <summary>
        /// Audio counterpart of Build_VideoHeader: start code, type bytes, channel, payload length,
        /// the same time block twice, milliseconds since m_SeekTime and a fixed sub header.
        /// </summary>
        private void Build_AudioHeader(Stream data, CQMediaSampleIndex index,
            DateTime datetime, int subchannel = 1)
        {
            BinaryWriter bw = new BinaryWriter(data);

            bw.Write(m_StartCode);
            bw.Write((byte)0X1E); bw.Write((byte)0x0F); bw.Write((byte)0X0C);
            //non time info
            bw.Write((byte)subchannel); bw.Write((int)index.Size);

            //Header time info type1:
            TimeSpan type1 = datetime - new DateTime(1970, 1, 1);   //time from 1970.1.1
            System.Diagnostics.Trace.WriteLine(string.Format("TotalSeconds:{0}, Milliseconds:{1}",
                (int)type1.TotalSeconds, type1.Milliseconds));
            bw.Write((int)(type1.TotalSeconds));
            bw.Write(type1.Milliseconds * 1000);

            // The second time block carries exactly the same values as the first.
            bw.Write((int)(type1.TotalSeconds));
            bw.Write(type1.Milliseconds * 1000);

            //Header time info type3
            bw.Write((int)((datetime - m_SeekTime).TotalMilliseconds));

            //Sub header
            bw.Write((UInt16)0x03); //audio type
            bw.Write((UInt16)0x01);
            bw.Write((UInt32)8000);
            bw.Write((UInt16)0x08);     //8bit length
        }


        /// <summary>
        /// Reads one video header after Parse has consumed the start code and the 0x1F byte,
        /// mirroring Build_VideoHeader field by field, then reads the payload; values are only
        /// traced.
        /// </summary>
        private void Parse_Video(BinaryReader br)
        {
            br.ReadByte();
            br.ReadByte();
            br.ReadByte();
            br.ReadByte();
            br.ReadByte();
            // This position holds the frame-rate byte in Build_VideoHeader.
            byte len = br.ReadByte();
            UInt32 dlen = br.ReadUInt32();
            UInt16 w = br.ReadUInt16();
            UInt16 h = br.ReadUInt16();
            br.ReadByte();  //subchannel
            br.ReadByte();
            br.ReadByte();   //Index key
            // The index-stream-length byte; 0x30 from a key-frame header has bit 0x20 set.
            byte flag = br.ReadByte();   //Index key
            br.ReadByte(); //flags
            ///////////////////////
            UInt32 ts1s = br.ReadUInt32();
            // Dividing by 1000 turns the stored microseconds back into milliseconds.
            double ts1ms = br.ReadUInt32() / 1000.0;
            var date1 = new DateTime(1970, 1, 1);
            date1 = date1.AddSeconds(ts1s);
            date1 = date1.AddMilliseconds(ts1ms);
            TimeSpan tss1 = date1 - new DateTime(1970, 1, 1);

            UInt32 ts2s = br.ReadUInt32();
            UInt32 ts2ms = br.ReadUInt32();
            var date2 = new DateTime(1970, 1, 1);
            date2 = date2.AddSeconds(ts2s);
            date2 = date2.AddMilliseconds(ts2ms / 1000);

            TimeSpan NVRDatetime = TimeSpan.FromMilliseconds(br.ReadUInt32());
            if ((flag & 0x20) > 0)
            {
                UInt32 iplen = br.ReadUInt32();
                var ip = br.ReadBytes((int)iplen);
                string ipstring = Encoding.UTF8.GetString(ip);
            }
            m_CGIPlayback = false;
            if (m_CGIPlayback)
            {
                br.ReadByte();
                br.ReadByte();
                UInt32 ts4s = br.ReadUInt32();
                UInt32 ts4ms = br.ReadUInt32();
                var date3 = new DateTime(1970, 1, 1);
                date3 = date3.AddSeconds(ts4s);
                date3 = date3.AddMilliseconds(ts4ms / 1000);
            }
            // The payload length comes from the header's length field.
            var h264Frame = br.ReadBytes((int)dlen);

            System.Diagnostics.Trace.WriteLine(
                string.Format("nvr_time:{0}",
                date1.ToString("yyyy/MM/dd HH:mm:ss.fff", DateTimeFormatInfo.InvariantInfo))
                );
            System.Diagnostics.Trace.WriteLine(string.Format("ts:{0}", NVRDatetime.TotalSeconds));
        }

        /// <summary>
        /// Reads one audio header after Parse has consumed the start code and the 0x1E byte,
        /// mirroring Build_AudioHeader, then reads the payload; nothing is kept.
        /// </summary>
        private void Parse_Audio(BinaryReader br)
        {
            // These three bytes are 0x0F, 0x0C and the channel as Build_AudioHeader writes them.
            br.ReadByte();
            br.ReadByte();
            br.ReadByte();
            UInt32 dlen = br.ReadUInt32();
            //TimeStamp 1
            UInt32 ts1s = br.ReadUInt32();
            double ts1ms = br.ReadUInt32() / 1000.0;

            var date1 = new DateTime(1970, 1, 1);
            date1 = date1.AddSeconds(ts1s);
            date1 = date1.AddMilliseconds(ts1ms);
            TimeSpan tss1 = date1 - new DateTime(1970, 1, 1);

            //TimeStamp 2
            UInt32 ts2s = br.ReadUInt32();
            UInt32 ts2ms = br.ReadUInt32();
            var date2 = new DateTime(1970, 1, 1);
            date2 = date2.AddSeconds(ts2s);
            date2 = date2.AddMilliseconds(ts2ms / 1000);

            UInt32 diffms = br.ReadUInt32();
            var nvrstart = TimeSpan.FromMilliseconds(UInt32.MaxValue);

            //sub header
            br.ReadUInt16(); //audiotype
            br.ReadUInt16(); //skip
            UInt32 sample = br.ReadUInt32(); //8000
            UInt16 samplebit = br.ReadUInt16(); //8

            var h264Audio = br.ReadBytes((int)dlen);
        }

        public bool Parse(Stream src)
        {
            bool ret = true;
            // Each pass reads a 4-byte start code and a type byte, then hands the reader to the
            // matching parser; 0x1E and 0x1F are the type bytes the two builders write.
            BinaryReader br = new BinaryReader(src);

            for (int i = 0; ; i++)
            {
                long pos = br.BaseStream.Position;
                var sync = br.ReadBytes(4);
                byte mediatype = br.ReadByte();
                switch (mediatype)
                {
                    case 0x1E:
                        //parse audio
                        Parse_Audio(br);
                        break;
                    case 0x1F:
                        //parse video
                        Parse_Video(br);
                        break;
                    default:
                        System.Diagnostics.Trace.WriteLine("");
                        break;
                }
            }
            return ret;
        }

        #region IQHttpSession 成员

        public CQHttpRequest Request
        {
            get;set;
        }

        public CQHttpResponse Response
        {
            get;set;
        }

        public bool IsEnd()
        {
            return m_IsEnd;
        }

        /// <summary>
        /// Returns null once the socket has been closed, by Close or by the worker.
        /// </summary>
        public IPEndPoint RemoteEnd()
        {
            IPEndPoint ip = null;
            if (m_Socket != null)
                ip = m_Socket.RemoteEndPoint as IPEndPoint;
            return ip;
        }

        public List<CameraData> Devices { get; set; }

        /// <summary>
        /// Reads arguments from the POST body or the URL query, sets seek time, end time, channel
        /// and mode, opens the record file and starts the worker. Returns false without starting
        /// anything when no device matches the channel.
        /// </summary>
        public bool Open()
        {
            bool ret = true;

            string args = "";
            if (Request.Method == "POST")
            {
                // The body length is taken from the request's declared content length.
                byte[] content = new byte[(int)Request.ConentLength];
                Request.Content.Seek(0, SeekOrigin.Begin);
                Request.Content.Read(content, 0, content.Length);
                args = Encoding.UTF8.GetString(content);
            }
            else
            {
                // Everything after the first "?" is the argument string; a URL without one leaves
                // args empty.
                var urlParts = Request.RawUrl.Split(new string[] { "?" }, StringSplitOptions.RemoveEmptyEntries);
                if (urlParts.Length > 1)
                    args = urlParts[1];
            }
            System.Diagnostics.Trace.WriteLine(string.Format("{0} {1}",
                Request.RawUrl, args));
            Dictionary<string, string> values;
            CQRecordService.Parseargs_MELBETRA(args, out values);
            if (values.ContainsKey("START_TIME"))
            {
                // Expects six space-separated fields, joined as a/b/c d:e:f before parsing; fewer
                // than six throws.
                var parts = values["START_TIME"].Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                string dateText = string.Format("{0}/{1}/{2} {3}:{4}:{5}",
                    parts[0], parts[1], parts[2], parts[3], parts[4], parts[5]);
                // A failed parse leaves DateTime.MinValue, which is then used as the seek time.
                DateTime.TryParse(dateText, out m_SeekTime);
                m_CGIPlayback = true;
            }
            // Because END_TIME is checked after START_TIME, a request carrying both runs in
            // non-CGI mode.
            if (values.ContainsKey("END_TIME"))
            {
                var parts = values["END_TIME"].Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                string dateText = string.Format("{0}/{1}/{2} {3}:{4}:{5}",
                    parts[0], parts[1], parts[2], parts[3], parts[4], parts[5]);
                DateTime.TryParse(dateText, out m_EndTime);
                m_CGIPlayback = false;
            }
            if (values.ContainsKey("CH"))
            {
                int.TryParse(values["CH"], out m_Channel);
            }
            int maxResolutionX = 800;
            if (values.ContainsKey("MAXRESOLUTION-X"))
            {
                int.TryParse(values["MAXRESOLUTION-X"], out maxResolutionX);
            }

            m_RecordFile = new CQGetRecordFile();
            {
                // Widths above 800 pass int.MinValue and all others int.MaxValue; the default 800
                // gives int.MaxValue.
                int resolution = (maxResolutionX > 800) ? int.MinValue : int.MaxValue;
                // Channels count from 1; CH 1 and a missing or zero CH both select device 0.
                int deviceIndex = m_Channel - 1;
                if (deviceIndex < 0) deviceIndex = 0;
                if (Devices == null || deviceIndex >= Devices.Count)
                    return false;
                m_RecordFile.Open(Devices[deviceIndex], m_SeekTime, resolution,
                    CQPlayBackCommand.Orientations.Forward, false);
                // The worker starts only after the record file is open, because its loops read
                // from it immediately.
                if (m_Thread.IsBusy == false)
                    m_Thread.RunWorkerAsync();
            }

            return ret;
        }

        /// <summary>
        /// Closes the socket without shutdown; a send in progress on the worker then fails, the
        /// failure is caught and the worker finishes its cleanup.
        /// </summary>
        public bool Close()
        {
            if (m_Socket!=null)
            {
                m_Socket.Close();
                m_Socket = null;
            }
            return true;
        }

        public bool Process(CQHttpRequest request, CQHttpResponse response, object obj)
        {
            return true;
        }

        #endregion


        #region IQHttpCache 成员

        /// <summary>
        /// Handles control requests: the argument string comes from obj if it is a string, else
        /// from the POST body or the GET query. Only a SESSION equal to this instance's ID is
        /// answered with OK and applied; any other request returns Continue untouched.
        /// </summary>
        public QHttpCacheResults ProcessCache(CQHttpRequest request, CQHttpResponse response, object obj)
        {
            QHttpCacheResults ret = QHttpCacheResults.Continue;

            string body = obj as string;
            if(body==null)
            {
                if (request.Method == "POST")
                {
                    byte[] buffer = new byte[request.Content.Length];
                    request.Content.Position = 0;
                    int n = request.Content.Read(buffer, 0, buffer.Length);
                    body = Encoding.ASCII.GetString(buffer, 0, n);
                }
                else if (request.Method == "GET")
                {
                    var urlParts = request.RawUrl.Split(new string[] { "?" }, StringSplitOptions.RemoveEmptyEntries);
                    if (urlParts.Length > 1)
                        body = urlParts[1];
                }
            }
             Dictionary<string,string> values;
            CQRecordService.Parseargs_MELBETRA(body,out values);

            if (values.ContainsKey("SESSION"))
            {
                if (m_ID == values["SESSION"])
                {
                    ret = QHttpCacheResults.OK;
                    var buf = Encoding.ASCII.GetBytes("0\nOK\n");
                    response.Content.Write(buf, 0, buf.Length);
                    response.Content.Position = 0;
                    response.ConentLength = response.Content.Length;
                    response.ContentType.Type = "text/pain";
                    response.Headers.Add("nServer", " Linux/2.x UPnP/1.0 Melbetra/1.0");
                    response.Set_200();
                    if (values.ContainsKey("ACTION"))
                    {
                        switch (values["ACTION"].ToUpperInvariant())
                        {
                            case "PLAY":
                                m_IsPause = false;
                                m_PlayMode = PLAY_MODE_TYPE.PLAY_MODE_NORMAL;
                                m_Speed = 1; m_OneSendDuration_Org = m_OneSendDuration = TimeSpan.FromSeconds(1);
                                m_DelayCtrl = 0;
                                break;
                            case "PAUSE":
                                m_PlayMode = PLAY_MODE_TYPE.PLAY_MODE_PAUSE;
                                m_IsPause = true;
                                break;
                            case "SPEEDCTRL":
                                // int.Parse throws on a missing or non-numeric ADJUST; the value
                                // accumulates, so ADJUST 4 adds 200 ms to every pacing window.
                                int adjust = int.Parse(values["ADJUST"]);
                                m_DelayCtrl += adjust;
                                break;
                            // Steps through normal or 2X to 4X, 8X, 16X, 32X and back to 4X; from
                            // pause or any rewind mode it only traces and leaves the mode
                            // unchanged.
                            case "FORWARD":
                                m_Oretetion = Oretetions.Forward;
                                switch (m_PlayMode)
                                {
                                    case PLAY_MODE_TYPE.PLAY_MODE_NORMAL:
                                        m_PlayMode = PLAY_MODE_TYPE.PLAY_MODE_FF_4X;
                                        m_OneSendDuration_Org = m_OneSendDuration = TimeSpan.FromSeconds(4);
                                        m_Speed = 4;
                                        break;
                                    case PLAY_MODE_TYPE.PLAY_MODE_FF_2X:
                                        m_PlayMode = PLAY_MODE_TYPE.PLAY_MODE_FF_4X;
                                        m_OneSendDuration_Org = m_OneSendDuration = TimeSpan.FromSeconds(4);
                                        m_Speed = 4;
                                        break;
                                    case PLAY_MODE_TYPE.PLAY_MODE_FF_4X:
                                        m_PlayMode = PLAY_MODE_TYPE.PLAY_MODE_FF_8X;
                                        m_OneSendDuration_Org = m_OneSendDuration = TimeSpan.FromSeconds(8);
                                        m_Speed = 8;
                                        break;
                                    case PLAY_MODE_TYPE.PLAY_MODE_FF_8X:
                                        m_PlayMode = PLAY_MODE_TYPE.PLAY_MODE_FF_16X;
                                        m_OneSendDuration_Org = m_OneSendDuration = TimeSpan.FromSeconds(16);
                                        m_Speed = 16;
                                        break;
                                    case PLAY_MODE_TYPE.PLAY_MODE_FF_16X:
                                        m_PlayMode = PLAY_MODE_TYPE.PLAY_MODE_FF_32X;
                                        m_OneSendDuration_Org = m_OneSendDuration = TimeSpan.FromSeconds(32);
                                        m_Speed = 32;
                                        break;
                                    case PLAY_MODE_TYPE.PLAY_MODE_FF_32X:
                                        m_PlayMode = PLAY_MODE_TYPE.PLAY_MODE_FF_4X;
                                        m_OneSendDuration_Org = m_OneSendDuration = TimeSpan.FromSeconds(4);
                                        m_Speed = 4;
                                        break;
                                    default:
                                        System.Diagnostics.Trace.WriteLine("FF Type Error");
                                        break;
                                }
                                break;
                            // Same cycle as FORWARD for the rewind modes; from pause or any
                            // fast-forward mode nothing changes.
                            case "REWIND":
                                m_Oretetion = Oretetions.Rewind;
                                switch (m_PlayMode)
                                {
                                    case PLAY_MODE_TYPE.PLAY_MODE_NORMAL:
                                        m_PlayMode = PLAY_MODE_TYPE.PLAY_MODE_REW_4X;
                                        m_OneSendDuration_Org = m_OneSendDuration = TimeSpan.FromSeconds(4);
                                        m_Speed = 4;
                                        break;
                                    case PLAY_MODE_TYPE.PLAY_MODE_REW_2X:
                                        m_PlayMode = PLAY_MODE_TYPE.PLAY_MODE_REW_4X;
                                        m_OneSendDuration_Org = m_OneSendDuration = TimeSpan.FromSeconds(4);
                                        m_Speed = 4;
                                        break;
                                    case PLAY_MODE_TYPE.PLAY_MODE_REW_4X:
                                        m_PlayMode = PLAY_MODE_TYPE.PLAY_MODE_REW_8X;
                                        m_OneSendDuration_Org = m_OneSendDuration = TimeSpan.FromSeconds(8);
                                        m_Speed = 8;
                                        break;
                                    case PLAY_MODE_TYPE.PLAY_MODE_REW_8X:
                                        m_PlayMode = PLAY_MODE_TYPE.PLAY_MODE_REW_16X;
                                        m_OneSendDuration_Org = m_OneSendDuration = TimeSpan.FromSeconds(16);
                                        m_Speed = 16;
                                        break;
                                    case PLAY_MODE_TYPE.PLAY_MODE_REW_16X:
                                        m_PlayMode = PLAY_MODE_TYPE.PLAY_MODE_REW_32X;
                                        m_OneSendDuration_Org = m_OneSendDuration = TimeSpan.FromSeconds(32);
                                        m_Speed = 32;
                                        break;
                                    case PLAY_MODE_TYPE.PLAY_MODE_REW_32X:
                                        m_PlayMode = PLAY_MODE_TYPE.PLAY_MODE_REW_4X;
                                        m_OneSendDuration_Org = m_OneSendDuration = TimeSpan.FromSeconds(4);
                                        m_Speed = 4;
                                        break;
                                    default:
                                        System.Diagnostics.Trace.WriteLine("FF Type Error");
                                        break;
                                }
                                break;
                            default:
                                System.Diagnostics.Trace.WriteLine("");
                                break;
                        }
                    }
                    // Stored in m_CtrlDate, which the next non-paused pass of DownloadPBCGI resets
                    // to MinValue; fewer than six fields throws.
                    if(values.ContainsKey("DATE"))
                    {
                        var parts = values["DATE"].Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                        string dateText = string.Format("{0}/{1}/{2} {3}:{4}:{5}",
                            parts[0], parts[1], parts[2], parts[3], parts[4], parts[5]);
                        DateTime.TryParse(dateText,out m_CtrlDate);
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Reports the same flag as IsEnd: a session counts as timed out once its stream has ended.
        /// </summary>
        public bool IsTimeOut()
        {
            return m_IsEnd;
        }

        #endregion
    }
}
