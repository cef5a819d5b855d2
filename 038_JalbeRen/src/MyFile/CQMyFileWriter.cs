/*
 * Writes samples into a binary file where each sample is a fixed 50-byte header followed by its
 * raw payload. Open wraps the target stream, AddVideo and AddAudio record the codec name and
 * format that every header repeats, and WriteNextSample then appends one header and payload per
 * call. AddVideo or AddAudio must run before samples of that type, because Encoding.ASCII.GetBytes
 * throws ArgumentNullException on a codec name still null. The layout matches what CQMyFileReader
 * parses.
 */
using JalbeRen.Spec;
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace JalbeRen.MyFile
{
	public class CQMyFileWriter
	{
		BinaryWriter m_Writer;
		public bool Open( System.IO.Stream stream )
		{
			bool rc = true;
			m_Writer = new BinaryWriter(stream);
			return rc;
		}

		public bool Close()
		{
			bool rc = true;
			// Closing the BinaryWriter also closes the stream passed to Open.
			m_Writer.Close();
			return rc;
		}

		string m_AudioCodec;
		uint m_Channel;
		uint m_BitDepth;

		double m_SamplingFrequency;

		public bool AddAudio( CQStreamData_Audio data)
		{
			bool rc = true;

			switch (data.Codec)
			{
				case AudioCodecs.ULAW:
					{
						m_AudioCodec = "ULAW";
						m_Channel = data.Channels;
						m_BitDepth = data.BitDepth;
						m_SamplingFrequency = data.SamplingFrequency;
					}
					break;
				case AudioCodecs.None:
					break;
				// Other codecs leave the stored audio format unchanged and only write an empty
				// trace line; the method still returns true.
				default:
					{
						System.Diagnostics.Trace.WriteLine("");
					}
					break;
			}

			return rc;
		}


		string m_VideoCodec;
		uint m_Width;
		uint m_Height;
		public bool AddVideo( CQStreamData_Video data)
		{
			bool rc = true;
			
			switch (data.Codec)
			{
				case VideoCodecs.H264:
					{
						m_Width = data.Width;
						m_Height = data.Height;
						m_VideoCodec="H264";
					}
					break;

				default:
					{
						System.Diagnostics.Trace.WriteLine("");
					}
					break;
			}

			return rc;
		}

		public DateTime StartDateTime { get; set; }

		byte[] m_Buffer;

		int m_TimeStamp_Video;
		int m_TimeStamp_Audio;
		public bool WriteNextSample( CQMediaSample data)
		{
			bool rc = true;

			switch (data.Index.SampleType)
			{
				case QSampleTypes.Video:
					{
						Build_VideoHeader(m_Writer.BaseStream, data.Index, StartDateTime.Add( data.Index.Time), 1, 1920, 1080);
						// The buffer only grows: after a 5000-byte frame, a 3000-byte frame reuses
						// it and only its first 3000 bytes are written.
						if (m_Buffer == null || m_Buffer.Length < data.Index.Size)
						{
							m_Buffer = new byte[ data.Index.Size];
						}

						// Rewinds the frame so the copy starts at its first byte whatever earlier
						// reads did.
						data.Frame.Position =0;
						data.Frame.Read(m_Buffer, 0, data.Index.Size);
						m_Writer.Write(m_Buffer, 0, data.Index.Size);
					}
					break;
				case QSampleTypes.Audio:
					{
						Build_AudioHeader(m_Writer.BaseStream, data.Index, StartDateTime.Add(data.Index.Time), 1);

						if (m_Buffer == null || m_Buffer.Length < data.Index.Size)
						{
							m_Buffer = new byte[data.Index.Size];
						}

						data.Frame.Position =0;
						data.Frame.Read(m_Buffer, 0, data.Index.Size);
						m_Writer.Write(m_Buffer, 0, data.Index.Size);

					}
					break;
			}

			return rc;
		}


		public bool Build_VideoHeader(System.IO.Stream data, CQMediaSampleIndex index, DateTime datetime, int subchannel = 1, int width = 1920, int height = 1080)
		{
			BinaryWriter writer = new BinaryWriter(data);
			// Video
			writer.Write((byte)1);

			// The codec name is zero-padded into a fixed 8-byte field; the names set by AddVideo
			// and AddAudio are 4 bytes.
			byte[] codename = new byte[8];
			string coname = m_VideoCodec;
			byte[] conames = Encoding.ASCII.GetBytes(coname);
			for (int i = 0; i < conames.Length; ++i)
			{
				codename[i] = conames[i];
			}
			writer.Write(codename); //Codec

			writer.Write(datetime.Ticks);
			writer.Write((Int32)index.Duration.TotalMilliseconds);
			// Since datetime is StartDateTime plus the sample time, this is that time in
			// milliseconds, e.g. 2.5 s gives 2500.
			TimeSpan ts = datetime - StartDateTime;
			writer.Write((Int32)ts.TotalMilliseconds);

			// So far: type byte, 8 name bytes, 8 tick bytes and two Int32s; then size, a key-frame
			// byte and five 4-byte values, 50 bytes in all.
			writer.Write(index.Size);
			writer.Write(index.IsKeyFrame);
			writer.Write(m_Width);
			writer.Write(m_Height);

			writer.Write((Int32)0); //Audio_Channel
			writer.Write((Int32)0); //samples_per_sec
			writer.Write((Int32)0); //bits_per_sample

			return true;
		}



		private void Build_AudioHeader(System.IO.Stream data, CQMediaSampleIndex index, DateTime datetime, int subchannel = 1)
		{
			BinaryWriter writer = new BinaryWriter(data);
			// Audio
			writer.Write((byte)2);
			byte[] codename = new byte[8];
			string coname = m_AudioCodec;
			byte[] conames = Encoding.ASCII.GetBytes(coname);
			for (int i = 0; i < conames.Length; ++i)
			{
				codename[i] = conames[i];
			}

			writer.Write(codename); //Codec

			writer.Write(datetime.Ticks);
			writer.Write((Int32)index.Duration.TotalMilliseconds);
			TimeSpan ts =  datetime - StartDateTime;
			writer.Write((Int32)ts.TotalMilliseconds);

			writer.Write(index.Size);
			writer.Write(index.IsKeyFrame);
			// Video fields are zero for audio so both header kinds keep the same size.
			writer.Write((Int32)0); //Video_Width
			writer.Write((Int32)0); //Video_Height
			writer.Write(m_Channel);
			writer.Write((int)m_SamplingFrequency);
			writer.Write(m_BitDepth);
		}

	}
}
