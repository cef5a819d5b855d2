/*
 * Holds one raw reply buffer and its received length, with the ID and name that Search decodes
 * from it.
 */
namespace QMelbetraDeviceSearch.Define
{
    public class CQTempRecvData
    { 
        public CQTempRecvData(byte[] data, int size)
        {
            this.Data = data;
            this.Size = size;
        }

        public byte[] Data { get; set; }
        public int Size { get; set; }
        public int DeviceID { get; set; }
        public string SearchDevice { get; set; }
        
    }
}
