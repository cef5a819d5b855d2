/*
 * Holds one RTP packet: the fixed-header fields as properties, plus two memory streams the
 * constructor creates, Content for the payload and ExtContent for the header-extension data. The
 * parsers in this namespace build frames from Content, and the finalizer closes both streams.
 */
using System;
using System.IO;

namespace DraneFen.Protocol.RTP
{
    public class CQRTPPacket
    {
        public CQRTPPacket() {
            Content = new MemoryStream();
            ExtContent = new MemoryStream();
        }
        ~CQRTPPacket()
        {
            Content.Close();
            ExtContent.Close();
        }
        public char CSCRCount { get; set; }
        public char Extension { get; set; }
        public char Padding { get; set; }
        public char Version { get; set; }
        public char Payload { get; set; }
        public bool Marker { get; set; }
        public UInt16 Sequencenumber { get; set; }
        public Int32 Timestamp { get; set; }
        public Int32 SSRC { get; set; }
        public Int32 ExtensionID { get; set; }
        public Int32 ExtensionLength { get; set; }
        public MemoryStream Content { get; set; }
        public MemoryStream ExtContent { get; set; }
    }
}
