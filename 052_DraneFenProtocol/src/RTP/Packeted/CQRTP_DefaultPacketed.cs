using System.Collections.Generic;
using System.IO;

namespace DraneFen.Protocol.RTP.Packeted
{
    /// <summary>
    /// Copies an outgoing frame into a buffer that is reused and cleared on every call, and cuts it into the RTP
    /// payloads of Payloads: here the whole frame is one payload.
    /// </summary>
    public class CQRTP_DefaultPacketed
    {
        protected MemoryStream m_Buffer = new MemoryStream();
        /// <summary>
        /// The payloads of the last frame, in sending order; the last one ends the frame (the RTP marker).
        /// </summary>
        public List<byte[]> Payloads { get; } = new List<byte[]>();
        public virtual bool Packet(byte[] data) {
            bool bRet = true;
            // Truncating first keeps bytes from the previous payload from trailing the new one.
            m_Buffer.SetLength(0);
            m_Buffer.Write(data, 0, data.Length);
            bRet = Internal_Packet();
            return bRet;
        }
        public virtual bool Packet(System.IO.Stream data) {
            bool bRet = true;
            m_Buffer.SetLength(0);
            byte[] byMemory = new byte[1024 * 8];
            int nRead = 0;
            do
            {
                nRead = data.Read(byMemory, 0, byMemory.Length);
                if (nRead > 0) {
                    m_Buffer.Write(byMemory, 0, nRead);
                }
            } while (nRead > 0);
            bRet = Internal_Packet();
            return bRet;
        }
        protected virtual bool Internal_Packet() {
            Payloads.Clear();
            Payloads.Add(m_Buffer.ToArray());
            return true;
        }
        
    }
}
