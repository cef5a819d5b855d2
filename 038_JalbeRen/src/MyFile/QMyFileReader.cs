/*
 * Reads the sample file written by CQMyFileWriter. Open walks the whole file once, parsing each
 * 50-byte header, skipping its payload and keeping a CQHeader with the payload offset, then
 * rewinds. GetNextSample uses m_Index to pick the next stored header, seeks to its payload and
 * copies it into the sample's Frame stream, and IsEnd reports when m_Index has passed the last
 * header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using JalbeRen.Spec;

namespace JalbeRen.MyFile
{
	public class CQMyFileReader : IJalbeRenReader
	{
		public List<CQHeader> m_Headers;

		BinaryReader m_Reader;

		int m_Index;

		public CQMyFileReader()
		{
			m_Headers = new List<CQHeader>();
		}

		public TimeSpan Duration { get; set; }

		/// <summary>
		/// Scans every header up front so samples can later be read by index, then rewinds to the
		/// start. Returns false when the file cannot be opened or a header is cut short.
		/// </summary>
		public bool Open(string name)
		{
			bool rc = true;
			try
			{
				// Opened with read and write access, so a file that cannot be opened for writing
				// fails here and Open returns false.
				m_Reader = new BinaryReader( new System.IO.FileStream(name, System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite));
				while (m_Reader.BaseStream.Position < m_Reader.BaseStream.Length )
				{
					CQHeader header;
					ParseHeader(out header);
					// Reading the payload only moves the stream on to the next header; the bytes
					// themselves are discarded.
					byte[] buff =  m_Reader.ReadBytes(header.DataSize);
					m_Headers.Add(header);
				}
				m_Reader.BaseStream.Position = 0;
			}
			catch (Exception ex)
			{
				rc = false;
				System.Diagnostics.Trace.WriteLine(ex.Message);
				System.Diagnostics.Trace.WriteLine(ex.StackTrace);
			}

			// Runs even after a failure, summing video durations of the headers read so far; 300
			// video headers of 33 ms give 9.9 s.
			var ticks = m_Headers.Where(x=>x.Type== QSampleTypes.Video).Sum(x=>x.Duration.Ticks);

			Duration = TimeSpan.FromTicks( ticks  );
			return rc;
		}

		private bool ParseHeader(out CQHeader header)
		{
			header = new CQHeader();
			bool rc = true;

			byte code = m_Reader.ReadByte();
			// Any type byte other than 1 is treated as audio.
			header.Type = code==1 ? QSampleTypes.Video : QSampleTypes.Audio;
			// Zero padding survives decoding, so a 4-byte name comes back with four trailing '\0'
			// characters.
			header.CodecName = Encoding.UTF8.GetString(m_Reader.ReadBytes(8));
			header.Frame_DateTime = new DateTime(m_Reader.ReadInt64());
			header.Duration = TimeSpan.FromMilliseconds(m_Reader.ReadInt32());
			header.Timestamp = m_Reader.ReadInt32();
			header.DataSize = m_Reader.ReadInt32();
			header.IsKeyFrame = m_Reader.ReadBoolean();

			header.Video_Width = m_Reader.ReadInt32();
			header.Video_Height = m_Reader.ReadInt32();

			header.Audio_Channel = m_Reader.ReadInt32();
			header.samples_per_sec = m_Reader.ReadInt32();
			header.bits_per_sample = m_Reader.ReadInt32();

			// The header ends where the payload starts: a first header at offset 0 gives FilePos
			// 50, and a 1000-byte payload puts the next header at 1050.
			header.FilePos = m_Reader.BaseStream.Position;
			return rc;
		}

		public bool GetNextSample(CQMediaSample sample)
		{
			bool rc = true;

			try
			{
				var header = this.m_Headers[m_Index];
				byte type = m_Reader.ReadByte();
				sample.Index.SampleType = header.Type;
				string codecname = header.CodecName;
				sample.Index.FrameDateTime = header.Frame_DateTime;
				sample.Index.Duration = header.Duration;
				int timestamp = header.Timestamp;
				sample.Index.Size = header.DataSize;
				sample.Index.IsKeyFrame = header.IsKeyFrame;
				int video_width = header.Video_Width;
				int video_height = header.Video_Height;
				int audio_channel = header.Audio_Channel;
				int sampers = header.samples_per_sec;
				int bits = header.bits_per_sample;

				// Positions from the stored offset, so each read does not depend on where the
				// stream was left.
				m_Reader.BaseStream.Position = header.FilePos;

				// Truncates first so a shorter frame keeps no bytes of the previous one, then
				// rewinds for the caller.
				sample.Frame.SetLength(0);
				sample.Frame.Write( m_Reader.ReadBytes(sample.Index.Size) , 0, sample.Index.Size);
				sample.Frame.Position = 0;

				// Advances only after the payload is copied; exceptions are traced and rc stays
				// true, so IsEnd is what ends a read loop.
				m_Index++;
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine(ex.Message);
				System.Diagnostics.Trace.WriteLine(ex.StackTrace);
			}
			return rc;
		}

		public bool Close()
		{
			bool rc = true;
			if (m_Reader != null)
			{
				m_Reader.Close();
				// Clearing the field makes a second Close do nothing.
				m_Reader = null;
			}

			return rc;
		}

		public int WriteNextSample(CQMediaSample data)
		{

			throw new NotImplementedException();
		}

		public int AddVideoStream_H264(uint width, uint height, byte[] sps, byte[] pps)
		{
			throw new NotImplementedException();
		}

		public int AddAudioStream_ULAW(int formattag, int samplespersec, int bitspersample, int channels)
		{
			throw new NotImplementedException();
		}

		int IJalbeRenReader.GetNextSample(CQMediaSample data)
		{
			throw new NotImplementedException();
		}

		public void SetOretetion(Oretetions oretetion)
		{
			throw new NotImplementedException();
		}

		public bool IsEnd()
		{
			if (m_Index == 9024)
			{
				System.Diagnostics.Trace.WriteLine("");
			}
			// True once every header found by Open has been returned, and at once for a file with
			// no headers.
			return m_Index >= m_Headers.Count;
		}

		public bool Seek(TimeSpan data)
		{
			throw new NotImplementedException();
		}

		public CQWAVEFORMATEX AudioFormat
		{
			get { throw new NotImplementedException(); }
		}

		public CQBITMAPINFOHEADER VideoForamt
		{
			get { throw new NotImplementedException(); }
		}

		public bool IsOnlyKey
		{
			get;
			set;
		}

		public bool GetGOP(ref List<CQMediaSample> datas, out int count)
		{
			count = 0;
			return true;
		}

	}

	/// <summary>
	/// One record per sample, filled by ParseHeader; FilePos is the byte offset of that sample's
	/// payload.
	/// </summary>
	public class CQHeader
	{ 
		public QSampleTypes Type{get;set;}
		public string CodecName{get;set;}
		public DateTime Frame_DateTime{get;set;}
		public TimeSpan Duration{get;set;}
		public int Timestamp{get;set;}
		public int DataSize{get;set;}
		public bool IsKeyFrame{get;set;}
		public int Video_Width{get;set;}
		public int Video_Height{get;set;}
		public int Audio_Channel{get;set;}
		public int samples_per_sec{get;set;}
		public int bits_per_sample{get;set;}
		public long FilePos{get;set;}
		
		public override string ToString()
		{

			// Formats the date with the invariant culture so the text does not vary with the
			// current locale.
			return string.Format( "Type:{0} CodecName:{1} Frame_DateTime:{2} Duration:{3} DataSize:{4}",Type,CodecName, Frame_DateTime.ToString("yyyy/MM/dd HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo), Duration, DataSize );
		}

	}

}
