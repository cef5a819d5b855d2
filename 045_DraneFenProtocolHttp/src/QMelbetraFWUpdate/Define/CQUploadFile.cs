/*
 * Pairs the header text gathered for an uploaded file with its FileStream.
 */
using System.Text;
using System.IO;

namespace QMelbetraFWUpdate.Define
{
	public class CQUploadFile
	{
		public CQUploadFile()
		{
			Header = new StringBuilder();
		}

		public StringBuilder Header { get; set; }
		public FileStream File { get; set; }
	}
}
