/*
 * Serves one recorded-video playback or download over an HTTP socket. Open parses the uppercased
 * request URL and opens the record for the chosen camera. It then starts either the streaming
 * worker or the no-record worker. The streaming worker sends a response header, then one binary
 * header plus payload per frame until the record ends. Meanwhile a receive loop on the same socket
 * reads CRLF-separated client commands that change the pause, key-frame-only, audio and direction
 * flags, and the worker picks these up on its next frame; the worker finally closes the socket and
 * sets m_IsEnd, which IsEnd reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using DraneFen.Protocol.Http;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using System.Diagnostics;
using System.Xml.Serialization;
using System.IO;
using System.Security.Cryptography;
using System.Globalization;
using QRecordService.Define;

using QRecordUIDB.Define;

namespace QRecordService.HTTP.Playback3
{
    public class CQHttpSessionRecordPlayback3 : IQHttpSession, IQHttpCache
    {
        /// <summary>
        /// Record reader created in Open; the worker pulls frames from it and reads its Frame,
        /// FrameTime, Width, Height and IsEnd.
        /// </summary>
        CQGetRecordFile m_RecordFile = null;

        /// <summary>
        /// Streams frames; m_Thread_Fail instead sends the single no-record block when no camera
        /// matched or the record has no data at the begin time.
        /// </summary>
        BackgroundWorker m_Thread = null;
        BackgroundWorker m_Thread_Fail = null;

        /// <summary>
        /// Receive state for client commands, created only when the constructor gets a socket; the
        /// buffer is sized to the socket's receive buffer.
        /// </summary>
        SocketAsyncEventArgs m_RecvArgs = null;
        byte[] m_RecvBuf = null;

        /// <summary>
        /// Written by the receive handler and polled by Playback on the worker thread.
        /// </summary>
        bool m_IsPause = false;

        /// <summary>
        /// When set, GetMediaData is asked for key frames only and each frame's duration becomes
        /// its GOP duration.
        /// </summary>
        bool m_IsOnlyKeyFrame = false;
        Boolean m_NOAudio = false;

        /// <summary>
        /// Build_VideoHeader adds the previous frame's duration in ms on each call, so this lags
        /// one frame behind.
        /// </summary>
        UInt32 m_Timestamp = 0;
        TimeSpan m_PreDuration = new TimeSpan();

        /// <summary>
        /// Direction asked for by the URL or by client commands; Build_VideoHeader reads it to
        /// decide the sign of the offset.
        /// </summary>
        CQPlayBackCommand.Orientations m_Oretetion = CQPlayBackCommand.Orientations.Forward;
        /// <summary>
        /// A null socket leaves the receive state unset, so Open's ReceiveAsync needs a real
        /// socket. The 5 s send timeout makes Send to a stalled client throw, which the worker's
        /// catch turns into the close path.
        /// </summary>
        public CQHttpSessionRecordPlayback3(Socket socket, CQHttpRequest request)
        {
            this.m_Thread = new BackgroundWorker();
            this.m_Thread.DoWork += m_Thread_DoWork;
            this.m_Thread_Fail = new BackgroundWorker();
            this.m_Thread_Fail.DoWork += M_Thread_Fail_DoWork;
            if (socket != null)
            {
                this.m_Socket = socket;
                this.m_Socket.SendTimeout = 5000;
                this.m_RecvArgs = new SocketAsyncEventArgs();
                this.m_RecvArgs.Completed += m_RecvArgs_Completed;
                this.m_RecvBuf = new byte[this.m_Socket.ReceiveBufferSize];
                this.m_RecvArgs.SetBuffer(this.m_RecvBuf, 0, this.m_RecvBuf.Length);
            }
            this.Request = request;
            this.Response = new CQHttpResponse();
        }

        /// <summary>
        /// Answers with a complete response whose Content-Length equals the no-record block: 57
        /// bytes, made of a marker, an eight-byte name and twelve Int32 values.
        /// </summary>
        private void M_Thread_Fail_DoWork(object sender, DoWorkEventArgs e)
        {
            Trace.WriteLine("No Record Data");
            var ms = new System.IO.MemoryStream();
            this.BuildNoRecordHeader(ms);
            this.Response.Set_200();
            // The session ID is the local time of day to the millisecond, e.g. 14:03:07.250 gives
            // "140307250"; ProcessCache compares a SESSION argument against it.
            this.m_ID = DateTime.Now.ToString("HHmmssfff", DateTimeFormatInfo.InvariantInfo);
            this.Response.Headers.Add("X-ID", this.m_ID);
            this.Response.ConentLength = ms.Length;
            this.Response.ContentType.Type = "application/binary";
            string response = "";
            this.Response.BuildHeader(out response, false);
            byte[] body = System.Text.Encoding.ASCII.GetBytes(response);
            // Header and block go out in two sends, and the socket is left open; only m_IsEnd
            // tells the caller the session is over.
            this.m_Socket.Send(body);
            this.m_Socket.Send(ms.ToArray());
            ms.Close();
            ms.Dispose();
            this.m_IsEnd = true;
        }

        /// <summary>
        /// Zero bytes means the peer closed and a socket error ends receiving too; both set
        /// m_IsEnd, which also lets a paused Playback return.
        /// </summary>
        private void m_RecvArgs_Completed(object sender, SocketAsyncEventArgs e)
        {
            if (e.BytesTransferred == 0)
            {
                this.m_IsEnd = true;
                return;
            }
            if (e.SocketError != SocketError.Success)
            {
                this.m_IsEnd = true;
                return;
            }
            try
            {
                // Each CRLF-terminated line is one command. Parsing stops at the first line that
                // is empty or lacks CRLF, and text after the last CRLF is not kept for the next
                // receive. Example: a line with TYPE Pause followed by a line with any other TYPE
                // leaves playback running.
                string str = System.Text.Encoding.UTF8.GetString(this.m_RecvBuf, 0, e.BytesTransferred);

                while (true)
                {
                    int end = str.IndexOf("\r\n");
                    if (end <= 0)
                        break;
                    string line = str.Substring(0, end);
                    str = str.Remove(0, end + 2);

                    List<Dictionary<string, string>> args;
                    CQRecordService.Parseargs(line, out args);
                    // A line that yields no argument set is skipped; only the first set of a line
                    // is used.
                    if (args.Count > 0)
                    {
                        Dictionary<string, string> arg = args[0];
                        if (arg.ContainsKey("TYPE"))
                        {
                            // Any TYPE other than Pause, compared case-sensitively, resumes.
                            this.m_IsPause = arg["TYPE"] == "Pause" ? true : false;
                        }
                        if (arg.ContainsKey("ONLYEKYFRAME"))
                        {
                            // Only the exact value "1" turns this flag on; any other value turns
                            // it off, and the same holds for NOAUDIO.
                            this.m_IsOnlyKeyFrame = arg["ONLYEKYFRAME"] == "1" ? true : false;
                        }
                        if (arg.ContainsKey("NOAUDIO"))
                        {
                            this.m_NoAudio = arg["NOAUDIO"] == "1" ? true : false;
                        }
                        if (arg.ContainsKey("ORIENTATION"))
                        {
                            // Open sees uppercased text, but here the comparison is against
                            // "Rewind" exactly as sent.
                            this.m_Oretetion = arg["ORIENTATION"] == "Rewind" ? CQPlayBackCommand.Orientations.Rewind : CQPlayBackCommand.Orientations.Forward;
                        }
                    }

                }
            }
            catch (Exception ec)
            {
                Trace.WriteLine("m_RecvArgs_Completed");
                Trace.WriteLine(ec.Message);
                Trace.WriteLine(ec.StackTrace);
            }
            Array.Clear(this.m_RecvBuf, 0, this.m_RecvBuf.Length);
            // ReceiveAsync returns false when it completed synchronously; Completed is then not
            // raised, so the handler is queued on the pool to keep receiving without growing the
            // stack. The worker may have closed the socket and set it to null meanwhile, which ends
            // the receiving.
            try
            {
                if (this.m_Socket.ReceiveAsync(this.m_RecvArgs) == false)
                {
                    Trace.WriteLine("if (this.m_Socket.ReceiveAsync(this.m_RecvArgs) == false)");
                    ThreadPool.QueueUserWorkItem(s => m_RecvArgs_Completed(this, (SocketAsyncEventArgs)s), this.m_RecvArgs);
                }
            }
            catch (Exception ec)
            {
                Trace.WriteLine(ec.Message);
            }

        }
        /// <summary>
        /// True while the record is played without an end time; Download keeps reading while it
        /// stays true, and Open and Parse_Video clear it.
        /// </summary>
        bool m_CGIPlayback = true;
        /// <summary>
        /// Sends the HTTP header with a fixed Content-Length that is not tied to the data sent,
        /// then streams frames on this worker thread. Any exception from Playback or Download, such
        /// as a send timeout, ends streaming and falls through to the close.
        /// </summary>
        private void m_Thread_DoWork(object sender, DoWorkEventArgs e)
        {
            this.Response.Set_200();
            this.m_ID = DateTime.Now.ToString("HHmmssfff", DateTimeFormatInfo.InvariantInfo);
            this.Response.Headers.Add("X-ID", this.m_ID);
            this.Response.ConentLength = 1879048214;
            this.Response.ContentType.Type = "application/binary";
            string response = "";
            this.Response.BuildHeader(out response, false);
            byte[] body = System.Text.Encoding.ASCII.GetBytes(response);
            m_Socket.Send(body);
            var sendbuf = new byte[this.m_Socket.SendBufferSize];

            FileStream fs1 =null;
            
            try
            {
                // With no end time, Playback runs with pause and direction control; with an end
                // time, Download runs and stops shortly after that time.
                if (this.m_EndTime == DateTime.MinValue)
                {
                    this.Playback(sendbuf, fs1);
                }
                else
                {
                    this.Download(sendbuf);
                }
                
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }

            try
            {
                // Closing and nulling the socket also stops the receive loop, whose next
                // ReceiveAsync then throws and is caught there.
                this.m_Socket.Shutdown(SocketShutdown.Both);
                this.m_Socket.Close();
                this.m_Socket = null;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }
            // m_RecordFile is set whenever this worker runs, since Open starts the worker only
            // after creating it.
            Trace.WriteLine("Last SendTime:" + m_RecordFile.FrameTime.ToString("yyyy/MM/dd HH:mm:ss.fff", DateTimeFormatInfo.InvariantInfo));
            this.m_IsEnd = true;
        }

        /// <summary>
        /// Takes one frame at a time from the record, puts a video or audio header before it and
        /// sends both. When fs1 is not null it gets a copy of every byte sent. Returns only after
        /// the end block is sent, or when the session has ended during a pause.
        /// </summary>
        private bool Playback(byte[] sendbuf, Stream fs1)
        {
            bool ret = true;
            bool frist = true;
            // The local direction starts Forward, so a Rewind asked for in Open reaches the record
            // through SetCommand on the first pass; each later change from a client command is
            // sent once.
            CQPlayBackCommand.Orientations m_Oretetion = CQPlayBackCommand.Orientations.Forward;
            var ms = new System.IO.MemoryStream();
            int readSize;


            while (true)
            {


                // At the end of the record the 53-byte end block is sent; it fits in a single
                // sendbuf read.
                if (this.m_RecordFile.IsEnd == true)
                {
                    //SEND end Response


                    ms.SetLength(0);
                    this.BuildEndHeader(ms);
                    ms.Position = 0;
                    readSize = ms.Read(sendbuf, 0, sendbuf.Length);
                    if (readSize > 0)
                    {
                        this.m_Socket.Send(sendbuf, readSize, SocketFlags.None);
                        if (fs1 != null)
                        {
                            fs1.Write(sendbuf, 0, readSize);
                        }

                    }
                    break;
                }

                // While paused no frames are read, so the record position holds; the loop polls
                // every 100 ms until the client leaves.
                if (this.m_IsPause)
                {
                    if (this.m_IsEnd)
                        break;
                    System.Threading.Thread.Sleep(100);
                    continue;
                }
                if (m_Oretetion != this.m_Oretetion)
                {
                    m_Oretetion = this.m_Oretetion;
                    this.m_RecordFile.SetCommand(new CQPlayBackCommand { Orientation = m_Oretetion });
                }
                ms.SetLength(0);
                this.m_RecordFile.GetMediaData(m_IsOnlyKeyFrame , m_NoAudio);

                // IsAddStartCode marks the frame, so the start code is added to a video frame only
                // once even if the same frame is seen again.
                if (this.m_RecordFile.Frame.Index.SampleType == JalbeRen.QSampleTypes.Video
                   && m_RecordFile.Frame.IsAddStartCode == false)
                {
                    m_RecordFile.Frame.IsAddStartCode = true;
                    this.m_RecordFile.Frame.AddStartCode(this.m_RecordFile.Frame.Frame);
                }

              
                
                if (this.m_IsOnlyKeyFrame)
                {
                    // In key-frame-only mode each key frame is given its group's duration, and
                    // that duration is what the header carries.
                    this.m_RecordFile.Frame.Index.Duration = this.m_RecordFile.Frame.Index.GOP_Duration;
                }
                // The first frame's time becomes m_SeekTime, the zero point for the offset both
                // header builders write, so the first frame's offset is 0.
                if (frist)
                {
                    this.m_SeekTime = this.m_RecordFile.FrameTime;
                    frist = false;
                }

                if (this.m_RecordFile.Frame.Index.SampleType == JalbeRen.QSampleTypes.Video)
                {
                    short width = (short)this.m_RecordFile.Width;
                    short height = (short)this.m_RecordFile.Height;
                    // A 1920-wide record is always reported as 1080 high, whatever Height holds;
                    // other sizes are cast to short and passed through.
                    if (width == 1920) height = 1080;
                    this.Build_VideoHeader(ms, this.m_RecordFile.Frame.Index, this.m_RecordFile.FrameTime, this.m_Channel, width, height);
                }
                else if (this.m_RecordFile.Frame.Index.SampleType == JalbeRen.QSampleTypes.Audio)
                {
                    
                    this.Build_AudioHeader(ms, this.m_RecordFile.Frame.Index, this.m_RecordFile.FrameTime, this.m_Channel);
                    
                    
                }
                // Index.Size bytes of the frame follow the header; Frame.Frame is copied out with
                // ToArray first.
                ms.Write(this.m_RecordFile.Frame.Frame.ToArray(), 0, this.m_RecordFile.Frame.Index.Size);

                ms.Position = 0;
                // Sends in sendbuf-sized pieces: a full read means more may follow, and a short
                // read is the last. Example: 10,000 bytes with an 8,192-byte sendbuf go out as
                // 8,192 then 1,808; at an exact multiple the extra read returns 0 and breaks.
                do
                {
                    readSize = ms.Read(sendbuf, 0, sendbuf.Length);
                    if (readSize > 0)
                    {
                        m_Socket.Send(sendbuf, readSize, SocketFlags.None);
                        if (fs1 != null)
                        {
                            fs1.Write(sendbuf, 0, readSize);
                        }
                    }
                    if (readSize == 0)
                    {
                        break;
                    }
                } while (readSize == sendbuf.Length);
            }
            return ret;
        }

        /// <summary>
        /// Runs the same frame loop as Playback, without pause handling or the copy stream. It
        /// continues while m_CGIPlayback is true or the last frame's time is at most two seconds
        /// past m_EndTime. Example: with ENDTIME 12:00:00 it ends after sending the first frame
        /// stamped later than 12:00:02, or earlier at end of record.
        /// </summary>
        private bool Download(byte[] sendbuf)
        {
            bool ret = true;
            bool frist = true;
            CQPlayBackCommand.Orientations m_Oretetion = CQPlayBackCommand.Orientations.Forward;
            var ms = new System.IO.MemoryStream();
            int readSize;

            do
            {
                if (this.m_RecordFile.IsEnd == true)
                {
                    //SEND end Response
                    ms.SetLength(0);
                    this.BuildEndHeader(ms);
                    ms.Position = 0;
                    readSize = ms.Read(sendbuf, 0, sendbuf.Length);
                    if (readSize > 0)
                    {
                        this.m_Socket.Send(sendbuf, readSize, SocketFlags.None);

                    }
                    break;
                }

                if (m_Oretetion != this.m_Oretetion)
                {
                    m_Oretetion = this.m_Oretetion;
                    this.m_RecordFile.SetCommand(new CQPlayBackCommand { Orientation = m_Oretetion });
                }

                ms.SetLength(0);
                this.m_RecordFile.GetMediaData(m_IsOnlyKeyFrame , m_NoAudio );

                if (this.m_RecordFile.Frame.Index.SampleType == JalbeRen.QSampleTypes.Video
                   && m_RecordFile.Frame.IsAddStartCode == false)
                {
                    m_RecordFile.Frame.IsAddStartCode = true;
                    this.m_RecordFile.Frame.AddStartCode(this.m_RecordFile.Frame.Frame);
                }


                if (this.m_IsOnlyKeyFrame)
                {
                    this.m_RecordFile.Frame.Index.Duration = this.m_RecordFile.Frame.Index.GOP_Duration;
                }

                if (frist)
                {
                    this.m_SeekTime = this.m_RecordFile.FrameTime;
                    frist = false;
                }
                if (this.m_RecordFile.Frame.Index.SampleType == JalbeRen.QSampleTypes.Video)
                {
                    short width = (short)this.m_RecordFile.Width;
                    short height = (short)this.m_RecordFile.Height;
                    if (width == 1920) height = 1080;
                    this.Build_VideoHeader(ms, this.m_RecordFile.Frame.Index, this.m_RecordFile.FrameTime, this.m_Channel, width , height );
                }
                else if (this.m_RecordFile.Frame.Index.SampleType == JalbeRen.QSampleTypes.Audio)
                {
                    this.Build_AudioHeader(ms, this.m_RecordFile.Frame.Index, this.m_RecordFile.FrameTime, this.m_Channel);

                }
                ms.Write(this.m_RecordFile.Frame.Frame.ToArray(), 0, this.m_RecordFile.Frame.Index.Size);

                ms.Position = 0;
                do
                {
                    readSize = ms.Read(sendbuf, 0, sendbuf.Length);
                    if (readSize > 0)
                    {
                        // Unlike Playback, nothing is copied to a side stream here.
                        this.m_Socket.Send(sendbuf, readSize, SocketFlags.None);
                    }

                } while (readSize == sendbuf.Length);


            } while (m_CGIPlayback || this.m_RecordFile.FrameTime <= this.m_EndTime.AddSeconds(2));
            return ret;
        }
        /// <summary>
        /// Writes the end-of-record block into data: a marker byte, the codec name zero-padded to
        /// eight bytes, ten zero Int32 values and a final 1, 53 bytes in all. The BinaryWriter is
        /// not disposed, so data stays open for the caller to rewind and read.
        /// </summary>
        public bool BuildEndHeader(System.IO.Stream data)
        {
            System.IO.BinaryWriter bw = new System.IO.BinaryWriter(data);
            bw.Write((byte)0xff);

            byte[] tempbyte = new byte[8];
            string str = "h264";
            byte[] temp = System.Text.Encoding.ASCII.GetBytes(str);

            for (int i = 0; i < temp.Length; i++)
            {
                tempbyte[i] = temp[i];
            }

            bw.Write(tempbyte);
            bw.Write((Int32)0);
            bw.Write((Int32)0);
            bw.Write((Int32)0);
            bw.Write((Int32)0);
            bw.Write((Int32)0);
            bw.Write((Int32)0);
            bw.Write((Int32)0);
            bw.Write((Int32)0);
            bw.Write((Int32)0);
            bw.Write((Int32)0);
            bw.Write((Int32)1);

            return true;
        }
        /// <summary>
        /// Uses the same layout as the end block, with the no-record marker and name plus one more
        /// zero Int32, 57 bytes in all; "norecord" fills all eight name bytes.
        /// </summary>
        public bool BuildNoRecordHeader(System.IO.Stream data)
        {
            System.IO.BinaryWriter bw = new System.IO.BinaryWriter(data);
            bw.Write((byte)0x81);

            byte[] tempbyte = new byte[8];
            string str = "norecord";
            byte[] temp = System.Text.Encoding.ASCII.GetBytes(str);

            for (int i = 0; i < temp.Length; i++)
            {
                tempbyte[i] = temp[i];
            }

            bw.Write(tempbyte);
            bw.Write((Int32)0);
            bw.Write((Int32)0);
            bw.Write((Int32)0);
            bw.Write((Int32)0);
            bw.Write((Int32)0);
            bw.Write((Int32)0);
            bw.Write((Int32)0);
            bw.Write((Int32)0);
            bw.Write((Int32)0);
            bw.Write((Int32)0);
            bw.Write((Int32)1);
            bw.Write((Int32)0);
            return true;
        }

        /// <summary>
        /// Writes one video header. It holds the type byte and the codec name padded to eight bytes
        /// ("hevc" for HEVC, else "h264"). Then come DateTime ticks as Int64, the duration in ms
        /// and the offset from m_SeekTime in ms. Last are the index size, the key-frame flag, width
        /// and height as Int32, three zeros and 1.
        /// </summary>
        public bool Build_VideoHeader(System.IO.Stream data, JalbeRen.CQMediaSampleIndex index, System.DateTime datetime, int subchannel = 1, int width = 1920, int height = 1080)
        {
            System.IO.BinaryWriter bw = new System.IO.BinaryWriter(data);
            bw.Write((byte)0x01);

            byte[] bytKind = new byte[8];
            string str = "h264";

            if (index.VideoCodec == JalbeRen.VideoCodecs.Hevc)
            {
                str = "hevc";
            }

            byte[] temp = System.Text.Encoding.ASCII.GetBytes(str);

            for (int i = 0; i < temp.Length; i++)
            {
                bytKind[i] = temp[i];

            }
            bw.Write(bytKind);

            bw.Write(datetime.Ticks);
            bw.Write((Int32)(index.Duration.TotalMilliseconds));
            TimeSpan ts = datetime - this.m_SeekTime;

            // When rewinding, frames run earlier than m_SeekTime and the offset comes out
            // negative, so its absolute value is written instead; e.g. seek 10:00:05 and frame
            // 10:00:02 give 3000 rather than -3000.
            if (m_Oretetion == CQPlayBackCommand.Orientations.Rewind)
            {
                bw.Write((Int32)Math.Abs(ts.TotalMilliseconds));

            }
            else
            {
                bw.Write((Int32)ts.TotalMilliseconds);
            }
            // Example: after frames of 40 ms and 33 ms, m_Timestamp holds 40 when the second
            // header is built.
            this.m_Timestamp = (UInt32)(this.m_Timestamp + this.m_PreDuration.TotalMilliseconds);
            this.m_PreDuration = index.Duration;
            bw.Write(index.Size);
            bw.Write(index.IsKeyFrame);

            bw.Write(width);//width
            bw.Write(height);//height
            bw.Write((Int32)0);
            bw.Write((Int32)0);
            bw.Write((Int32)0);
            bw.Write((Int32)1); //Channel
            return true;
        }
        /// <summary>
        /// Audio counterpart with the codec name "ulaw" and the same time, size and key-frame
        /// fields, followed by the Int32 values 0, 0, 1, 8000, 8 and 1; here the direction does not
        /// change the offset sign.
        /// </summary>
        void Build_AudioHeader(System.IO.Stream data, JalbeRen.CQMediaSampleIndex index, System.DateTime datetime, int subchannel = 1)
        {
            System.IO.BinaryWriter bw = new System.IO.BinaryWriter(data);
            bw.Write((byte)0x02);

            byte[] bytKind = new byte[8];
            string str = "ulaw";
            byte[] temp = System.Text.Encoding.ASCII.GetBytes(str);

            for (int i = 0; i < temp.Length; i++)
            {
                bytKind[i] = temp[i];

            }
            bw.Write(bytKind);
            bw.Write(datetime.Ticks);
            bw.Write((Int32)(index.Duration.TotalMilliseconds));
            TimeSpan ts = datetime - this.m_SeekTime;
            bw.Write((Int32)ts.TotalMilliseconds);
            bw.Write(index.Size);
            bw.Write(index.IsKeyFrame);
            bw.Write((Int32)0);
            bw.Write((Int32)0);
            bw.Write((Int32)1); //Channel
            bw.Write((Int32)8000);
            bw.Write((Int32)8);
            bw.Write((Int32)1);
        }

        /// <summary>
        /// Reads one video record after its kind byte and skips its payload. The record gives a
        /// frame size, two times as seconds plus microseconds since 1970 and a duration in ms, plus
        /// an event text when bit 5 of the info byte is set. Reading one also clears m_CGIPlayback.
        /// </summary>
        void Parse_Video(System.IO.BinaryReader br)
        {
            br.ReadByte();

            br.ReadByte();
            br.ReadByte();
            br.ReadByte();
            br.ReadByte();
            br.ReadByte();



            UInt32 framesize = br.ReadUInt32();


            br.ReadUInt16(); // Subtype


            br.ReadUInt16(); //Streaming
            br.ReadByte();
            br.ReadByte();
            br.ReadByte();
            byte info = br.ReadByte();
            br.ReadByte();



            UInt32 nvrtime_sec = br.ReadUInt32();
            double nvrtime_usec = br.ReadUInt32();
            // Microseconds are turned into milliseconds before adding, e.g. 250000 adds 250 ms.
            nvrtime_usec /= 1000.0;
            DateTime dt_Sec = new DateTime(1970, 1, 1).AddSeconds(nvrtime_sec);
            DateTime dt = dt_Sec.AddMilliseconds((double)nvrtime_usec);

            TimeSpan dt2 = dt - new DateTime(1970, 1, 1);

            UInt32 systime_sec = br.ReadUInt32();
            UInt32 systime_usec = br.ReadUInt32();

            dt_Sec = new DateTime(1970, 1, 1).AddSeconds(systime_sec);
            DateTime dt3 = dt_Sec.AddMilliseconds(systime_usec / 1000);

            TimeSpan ts = TimeSpan.FromMilliseconds(br.ReadUInt32());

            // Bit 5 (0x20) of info means a length-prefixed UTF-8 event text comes before the frame
            // bytes.
            if ((info & (1 << 5)) > 0)
            {
                UInt32 m_Packet_s = br.ReadUInt32();
                byte[] m_Packet_Data = br.ReadBytes((int)m_Packet_s);
                string event_str = Encoding.UTF8.GetString(m_Packet_Data);
            }

            this.m_CGIPlayback = false;
            br.ReadBytes((int)framesize);
            Trace.WriteLine(string.Format("nvr_time:{0}", dt.ToString("yyyy/MM/dd HH:mm:ss.fff", System.Globalization.DateTimeFormatInfo.InvariantInfo)));
            Trace.WriteLine(string.Format("ts:{0}", ts.TotalSeconds));
        }

        /// <summary>
        /// Reads one audio record after its kind byte: frame size, time fields, duration, bit
        /// count, reserved and subtype fields, then skips framesize payload bytes.
        /// </summary>
        void Parse_Audio(System.IO.BinaryReader br)
        {

            br.ReadByte();
            br.ReadByte();
            br.ReadByte();



            UInt32 framesize = br.ReadUInt32();


            UInt32 systime_sec = br.ReadUInt32();
            double systime_usec = br.ReadUInt32();
            systime_usec /= 1000;

            DateTime dt_Sec = new DateTime(1970, 1, 1).AddSeconds(systime_sec);
            DateTime dt = dt_Sec.AddMilliseconds(systime_usec);

            TimeSpan dt2 = dt - new DateTime(1970, 1, 1);


            UInt32 oncvrtime_sec = br.ReadUInt32();
            br.ReadUInt32();

            dt_Sec = new DateTime(1970, 1, 1).AddSeconds(oncvrtime_sec);
            DateTime dt3 = dt_Sec.AddMilliseconds((double)(oncvrtime_sec / 1000.0));

            TimeSpan ts2 = dt3 - new DateTime(1970, 1, 1);

            UInt32 dura = br.ReadUInt32();

            TimeSpan ts3 = TimeSpan.FromMilliseconds(4294967295.0);

            UInt16 bits = br.ReadUInt16();
            UInt16 reserved1 = br.ReadUInt16();
            UInt32 reserved2 = br.ReadUInt32();
            UInt16 subtype = br.ReadUInt16();
            br.ReadBytes((int)framesize);
        }

        /// <summary>
        /// Reads records one after another: four skipped bytes, a kind byte, then the audio (0x1E)
        /// or video (0x1F) reader. Other kinds only log, and the next pass reads on from just after
        /// the kind byte. The loop has no exit of its own; BinaryReader throws EndOfStreamException
        /// at the end of src.
        /// </summary>
        public bool Parse(System.IO.Stream src)
        {
            bool parse = true;
            var binaryReader = new System.IO.BinaryReader(src);
            while (true)
            {
                long position = binaryReader.BaseStream.Position;
                byte[] tt = binaryReader.ReadBytes(4);


                byte kind = binaryReader.ReadByte();

                switch (kind)
                {
                    case 0x1E:
                        this.Parse_Audio(binaryReader);
                        break;
                    case 0x1F:
                        this.Parse_Video(binaryReader);
                        break;
                    default:
                        Trace.WriteLine("");
                        break;
                }
            }
        }
        #region Web Session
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

        /// <summary>
        /// True once a worker has finished or the receive loop saw a close or an error.
        /// </summary>
        public bool IsEnd()
        {
            return this.m_IsEnd;
        }

        /// <summary>
        /// Null after Close or after the worker has closed the socket.
        /// </summary>
        public IPEndPoint RemoteEnd()
        {
            IPEndPoint ret = null;
            if (this.m_Socket != null)
            {
                ret = (IPEndPoint)this.m_Socket.RemoteEndPoint;
            }
            return ret;
        }

        /// <summary>
        /// Picks the camera by KEY, or by CH when KEY is absent, comparing each camera's key or
        /// channel as text with the argument; the first match wins, and camera stays null if none
        /// matches. Values come from the uppercased URL, so key text containing lowercase letters
        /// cannot match.
        /// </summary>
        void GetCamera_Stream(List<CameraData> cameras, Dictionary<string, string> args
            , out CameraData camera, out CameraStreamData stream)
        {
            camera = null;
            stream = null;

            if (args.ContainsKey("KEY"))
            {
                var cam =
                    from x in cameras
                    where x.IPData.Key.ToString() == args["KEY"]
                    select x;
                if (cam.Count() > 0)
                    camera = cam.First();
            }
            else if (args.ContainsKey("CH"))
            {
                var cam =
                    from x in cameras
                    where x.Channel.ToString() == args["CH"]
                    select x;
                if (cam.Count() > 0)
                    camera = cam.First();
            }
            if (camera != null)
            {
                if (args.ContainsKey("SUBKEY"))
                {
                    camera.Streams.FirstOrDefault(x => x.Key.ToString() == args["SUBKEY"]);
                }
                else if (args.ContainsKey("STREAM"))
                {
                    camera.Streams.FirstOrDefault(x => x.Channel.ToString() == args["STREAM"]);
                }
            }

        }
        /// <summary>
        /// Cameras to choose from; Open reads them, so they must be set first.
        /// </summary>
        public List<CameraData> Devices
        {
            get;
            set;
        }

        private bool m_IsEnd = false;
        string m_ID = null;
        Socket m_Socket = null;
        DateTime m_BeginTime;
        int m_Channel = 0;
        DateTime m_SeekTime;
        DateTime m_EndTime;
        byte[] prefix1 = new byte[] { 0x00, 0x00, 0x00, 0x01 };
        /// <summary>
        /// Stays int.MaxValue unless RESOLUTION parses; it is passed unchanged to the record's
        /// Open.
        /// </summary>
        int m_Resolution = int.MaxValue;
        /// <summary>
        /// Default true: frames are asked for without audio unless NOAUDIO is FALSE or a client
        /// command sends a value other than "1".
        /// </summary>
        bool m_NoAudio = true;

        /// <summary>
        /// Parses the request and starts the session. Returns false only when an exception is
        /// caught, for example when Boolean.Parse meets an ISONLYKEYFRAME or NOAUDIO value other
        /// than TRUE or FALSE.
        /// </summary>
        public bool Open()
        {
            bool ret = true;
            // The whole URL is uppercased, so path, keys and values are all compared in uppercase
            // below.
            string[] parts = Request.RawUrl.ToUpperInvariant().Split(new string[] { "?" }
   , StringSplitOptions.None);
            try
            {
                List<Dictionary<string, string>> args = null;
                if (parts.Length > 1)
                {
                    CQRecordService.Parseargs(parts[1], out args);
                }
                // Splitting on "/" and ".CGI" leaves the script name first, e.g. "/PLAYBACK2.CGI"
                // gives "PLAYBACK2"; any other name falls through, and Open returns true without
                // starting anything.
                string[] cgi = parts[0].Split(new string[] { @"/", @".CGI" }, StringSplitOptions.RemoveEmptyEntries);
                if (cgi.Length > 0)
                {
                    switch (cgi[0])
                    {
                        case "PLAYBACK1":
                        case "PLAYBACK2":
                            {
                                CameraStreamData stream = null;
                                CameraData camera = null;
                                // Each argument set from Parseargs runs the whole setup; the two
                                // times are reset first so values from an earlier set do not carry
                                // over.
                                foreach (var arg in args)
                                {
                                    this.GetCamera_Stream(this.Devices, arg, out camera, out stream);
                                    this.m_BeginTime = DateTime.MinValue;
                                    this.m_EndTime = DateTime.MinValue;

                                    
                                    if (arg.ContainsKey("BEGINTIME"))
                                    {
                                        // A failed TryParse leaves DateTime.MinValue, so a missing
                                        // or unparsable ENDTIME keeps the session in Playback
                                        // mode.
                                        DateTime.TryParse(arg["BEGINTIME"], out this.m_BeginTime);
                                        this.m_CGIPlayback = true;
                                    }
                                    if (arg.ContainsKey("ENDTIME"))
                                    {
                                        DateTime.TryParse(arg["ENDTIME"], out this.m_EndTime);
                                        if (this.m_EndTime != DateTime.MinValue)
                                        {
                                            this.m_CGIPlayback = false;
                                        }
                                    }

                                    if (arg.ContainsKey("RESOLUTION"))
                                    {
                                        int.TryParse(arg["RESOLUTION"], out this.m_Resolution);
                                    }


                                    if (arg.ContainsKey("ORIENTATION"))
                                    {
                                        this.m_Oretetion = arg["ORIENTATION"] == "REWIND" ? CQPlayBackCommand.Orientations.Rewind : CQPlayBackCommand.Orientations.Forward;
                                    }

                                    if (arg.ContainsKey("ISONLYKEYFRAME"))
                                    {
                                        this.m_IsOnlyKeyFrame = System.Boolean.Parse(arg["ISONLYKEYFRAME"]);
                                    }

                                    if (arg.ContainsKey("NOAUDIO"))
                                    {
                                        this.m_NoAudio = System.Boolean.Parse(arg["NOAUDIO"]);
                                    }

                                    if (camera != null)
                                    {
                                        this.m_RecordFile = new CQGetRecordFile();
                                        // Download mode always reads forward, whatever ORIENTATION
                                        // asked for.
                                        if (m_CGIPlayback == false)
                                        {
                                            this.m_Oretetion = CQPlayBackCommand.Orientations.Forward;
                                        }
                                        this.m_RecordFile.Open(camera, this.m_BeginTime, this.m_Resolution, this.m_Oretetion, m_IsOnlyKeyFrame);
                                        // No data at the requested begin time gets the no-record
                                        // answer instead of a stream.
                                        if (this.m_RecordFile.IsEnd)
                                        {
                                            if(this.m_Thread_Fail.IsBusy == false)
                                            {
                                                this.m_Thread_Fail.RunWorkerAsync();
                                            }
                                        }
                                        else
                                        {
                                            // IsBusy keeps a worker from being started twice when
                                            // several argument sets match.
                                            if (this.m_Thread.IsBusy == false)
                                            {
                                                this.m_Thread.RunWorkerAsync();
                                            }
                                            // A synchronous completion raises no Completed event,
                                            // so the handler is called directly.
                                            if (this.m_Socket.ReceiveAsync(this.m_RecvArgs) == false)
                                            {
                                                m_RecvArgs_Completed(this.m_Socket, this.m_RecvArgs);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // No matching camera also gets the no-record answer.
                                        if (this.m_Thread_Fail.IsBusy == false)
                                        {
                                            this.m_Thread_Fail.RunWorkerAsync();
                                        }
                                    }

                                }
                            }
                            break;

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
        /// Fields are nulled after closing, so a second call does nothing.
        /// </summary>
        public bool Close()
        {
            if (this.m_Socket != null)
            {
                this.m_Socket.Close();
                this.m_Socket = null;
            }
            if (this.m_RecvArgs != null)
            {
                this.m_RecvArgs.Dispose();
                this.m_RecvArgs = null;
            }
            return true;
        }

        /// <summary>
        /// Does nothing here; the session's work happens in Open and its workers.
        /// </summary>
        public bool Process(CQHttpRequest request, CQHttpResponse response, object obj)
        {
            return true;
        }
        #endregion

        #region HTTP Cache
        /// <summary>
        /// Takes arguments from a POST body read as ASCII or from the GET query string, and only
        /// logs when SESSION equals this session's X-ID; it always returns Continue.
        /// </summary>
        public QHttpCacheResults ProcessCache(CQHttpRequest request, CQHttpResponse response, object obj)
        {
            QHttpCacheResults result = QHttpCacheResults.Continue;
            string content = "";
            Dictionary<string, string> argset;

            if (request.Method == "POST")
            {
                byte[] data = new byte[request.Content.Length];
                request.Content.Position = 0;

                int read_byte_length = request.Content.Read(data, 0, data.Length);

                content = System.Text.Encoding.ASCII.GetString(data, 0, read_byte_length);
            }
            else if (request.Method == "GET")
            {
                string[] url_split = request.RawUrl.Split(new string[] { "?" }
                    , StringSplitOptions.RemoveEmptyEntries);
                if (url_split.Length > 1)
                {
                    content = url_split[1];
                }
            }

            CQRecordService.Parseargs_MELBETRA(content, out argset, true);

            if (argset.ContainsKey("SESSION"))
            {
                if (this.m_ID == argset["SESSION"])
                {
                    Trace.WriteLine("this.m_ID");
                }
            }
            return result;
        }

        /// <summary>
        /// Always false, so IsEnd is the only end signal this class gives.
        /// </summary>
        public bool IsTimeOut()
        {
            return false;
        }
        #endregion
    }
}
