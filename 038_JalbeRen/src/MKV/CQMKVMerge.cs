/*
 * Presents a forward-only, read-only Stream that holds a public list of CQMKVReader objects and
 * first and last index values; Length and Position report the m_Length and m_Position fields.
 */
using System;
using System.Collections.Generic;
 
namespace JalbeRen.MKV
{
	public class CQMKVMerge :System.IO.Stream
	{
		public int FirtIndex { get; set; }
		public int LastIndex { get; set; }
		public List<CQMKVReader> m_Files;

		long m_Length;
		long m_Position;

		public override bool CanRead
		{
			get { return true; }
		}

		public override bool CanSeek
		{
			// Reported as false, so stream consumers that check CanSeek should read forward only.
			get { return false; }
		}

		public override bool CanWrite
		{
			get { return false; }
		}

		public override void Flush()
		{
			throw new NotImplementedException();
		}

		public override long Length
		{
			get { return m_Length; }
		}

		public override long Position
		{
			get
			{
				return m_Position;
			}
			set
			{
			}
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			throw new NotImplementedException();
		}

		public override long Seek(long offset, System.IO.SeekOrigin origin)
		{
			throw new NotImplementedException();
		}

		public override void SetLength(long value)
		{
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
		}

	}


}
