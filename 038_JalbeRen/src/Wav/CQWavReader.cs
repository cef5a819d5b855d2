/*
 * Reads a WAV file as audio-only input: Open maps the RIFF chunks, loads the format from the "fmt
 * " chunk and computes the duration from the "data" chunk size. It also leaves the stream
 * positioned at the data start when that chunk is the last of the two in the map. GetNextAudio
 * then copies raw bytes forward from that position. The video members return fixed empty values.
 */
using JalbeRen.Riff;
using JalbeRen.Spec;
using System;
using System.IO;

namespace JalbeRen.Wav
{
    public class CQWavReader : CQRiffReader, IJalbeRen
    {
        bool m_IsEnd;        

        double m_Duration;  // Seconds

        CQWAVEFORMATEX m_AudioFormat;
        
        public override bool Open(string filename)
        {
            bool Results = true;
            m_IsEnd = false;
            
            m_Reader = new BinaryReader(File.OpenRead(filename));           

            // decwap riff头
            byte[] Buffer = new byte[12];
            // Reading the 12-byte RIFF header moves the position to the first sub-chunk, which is
            // where ParseList has to begin.
            m_Reader.Read(Buffer, 0, Buffer.Length);
            CQRIFF_Header header =  CQRIFF_Header.FromByte(Buffer);

            // 解析已有的数据
            ParseList(m_Reader.BaseStream.Length, out m_TotalMap);
        
            // 读取
            foreach (var data in m_TotalMap)
            {
                switch (data.Tag)
                {
                    case "fmt ":
                        m_Reader.BaseStream.Position = data.Pos;
                        byte[] Buffer2 = new byte[18];
                        m_Reader.Read(Buffer2, 0, Buffer2.Length);
                        // Reads 18 bytes so cbSize is included, though a plain 16-byte format
                        // chunk makes the last two bytes come from whatever follows it.
                        m_AudioFormat = CQWAVEFORMATEX.FromByte(Buffer2);
                        break;
                    case "data":
                        m_Reader.BaseStream.Position = data.Pos;
                        // This uses m_AudioFormat, so the "fmt " entry must come before "data" in
                        // the map. For example, 176400 bytes at 44100 Hz, 2 channels and 16 bits
                        // gives 8*176400/1411200 = 1.0 s.
                        m_Duration = (8.0 * data.Size) / (m_AudioFormat.nSamplesPerSec * m_AudioFormat.nChannels * m_AudioFormat.wBitsPerSample);
                        break;
                }
            }

            
            int smallnum = 11200 / (this.AudioFormat.nChannels * this.AudioFormat.wBitsPerSample);
            int bignum = (int)(0.02 * this.AudioFormat.nSamplesPerSec);
            int totalsize = (bignum < smallnum ? bignum : smallnum) * this.AudioFormat.nChannels * this.AudioFormat.wBitsPerSample / 8;

            return Results;
        }

        public override bool Close()
        {
            bool Results = true;
                        
            if (m_Reader != null)
            {
                m_Reader.Close();
                // The null-conditional guards against a missing BaseStream after the reader has
                // been closed.
                m_Reader.BaseStream?.Dispose();
                m_Reader = null;
            }
            return Results;
        }

        /// <summary>
        /// There is no video, so this returns -1 with key false.
        /// </summary>
        public int GetNextVideo(MemoryStream data, out bool key)
        {
            key = false;
            return -1;
        }

        public int GetNextAudio(MemoryStream data, int len)
        {
            // Reads up to len bytes from the current position; near the end of the file fewer are
            // returned.
            var src = m_Reader.ReadBytes(len);
            data.Write(src, 0, src.Length);
            // The returned count is the number of bytes actually appended, which may be smaller
            // than the requested len.
            len = src.Length;

            return len;
        }

        public bool HasVideo
        {
            get
            {
                return false;
            }
        }

        public bool HasAudio
        {
            get
            {
                return true;
            }
        }

        public bool IsAudioEnd
        {
            get {
                // This reports true after Close. Otherwise it compares against the whole file
                // length, not the data chunk's size.
                m_IsEnd = m_Reader == null;
                if (!m_IsEnd)
                {
                    m_IsEnd = m_Reader.BaseStream.Position >= m_Reader.BaseStream.Length;
                }
                return m_IsEnd;
            }
        }

        public bool IsVideoEnd
        {
            get
            {
                return true;
            }
        }

        public double FrameRate
        {
            get
            {
                return 0;
            }
        }

        public CQBITMAPINFOHEADER VideoForamt
        {
            get { return null; }
        }

        public CQWAVEFORMATEX AudioFormat
        {
            get {
                return m_AudioFormat;
            }
        }

        public double Duration
        {
            get
            {
                return m_Duration;
            }
        }
    }
}
