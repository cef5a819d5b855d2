using System;
using System.IO;

namespace DraneFen.Protocol.RTP
{
    /// <summary>
    /// The header extension that a vendor's RTP packets carry: Parse reads it, Build writes it.
    /// </summary>
    public interface IQRTPExstension
    {
        bool Parse(DateTime time, Stream data, MemoryStream keyframe);

        bool Build(Stream data);
    }
}
