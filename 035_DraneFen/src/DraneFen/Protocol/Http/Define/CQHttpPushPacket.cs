/*
 * One push-stream part: its body bytes and the content type announced in its part header.
 */
using System;

namespace DraneFen.Protocol.Http.Define
{
    public class CQHttpPushPacket
    {
        public CQContentType Type { get; set; }
        public byte[] Content { get; set; }

        public CQHttpPushPacket()
        {
            Type = new CQContentType();
        }
    }
}
