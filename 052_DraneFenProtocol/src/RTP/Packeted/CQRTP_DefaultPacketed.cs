using System.IO;

namespace DraneFen.Protocol.RTP.Packeted
{
    /// <summary>
    /// Copies an outgoing payload into a private buffer that is reused and cleared on every call.
    /// </summary>
    public class CQRTP_DefaultPacketed
    {
        private MemoryStream m_Buffer = new MemoryStream();
        public virtual bool Packet(byte[] data) {
            bool bRet = true;
            // Truncating first keeps bytes from the previous payload from trailing the new one.
            m_Buffer.SetLength(0);
            m_Buffer.Write(data, 0, data.Length);
            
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
            } while (nRead == byMemory.Length);
            return bRet;
        }
        protected virtual bool Internal_Packet() {
            return true;
        }
        
    }
}
