using System;
using System.IO;
using JalbeRen.MKV;
using JalbeRen.MP4;
using JalbeRen.MP4.Define;

namespace QRecordService
{
    /// <summary>
    /// A recording (MKV, H.264) as the MP4 reader that CQMP4Reader_Merge takes its sources from: one video track whose
    /// avc1 holds the recording's SPS and PPS, and the recording's own sample index (its audio samples too, which the
    /// merge leaves out), read from the file by position.
    /// </summary>
    public class CQMP4Reader_MKV : CQMP4Reader
    {
        public override bool Open(string name)
        {
            Close();
            CQMKVReader mkv = new CQMKVReader();
            mkv.Open(name);
            mkv.Close();
            FileName = name;
            m_Reader = new BinaryReader(File.Open(name, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            m_VideoFormat = mkv.VideoForamt;
            MediaIndexs = mkv.MediaIndexs;
            VideoIndex = 0;

            var video = mkv.GetStreamVideo(0);
            byte[] sps, pps;
            Codecdata(video.PrivateCodec, out sps, out pps);
            m_avcC = new CQMP4Box_avcC() { ConfigurationVersion = 1, AVCProfileIndication = sps[1], AVCProfileCompatibility = sps[2], AVCLevelIndication = sps[3], LengthSizeMinusOne = 3, NumberOfSequenceParameterSet = 1, NumberOfPictureParameterSets = 1 };
            m_avcC.SPSs.Add(sps);
            m_avcC.PPSs.Add(pps);
            CQMP4Box_trak trak = new CQMP4Box_trak();
            trak.mdia.minf.vmhd = new CQMP4Box_vmhd();
            trak.mdia.minf.stbl.stsd.avc1 = new CQMP4Box_avc1() { Width = (ushort)video.Width, Height = (ushort)video.Height, avcC = m_avcC };
            m_Box_moov = new CQMP4Box_moov();
            m_Box_moov.traks.Add(trak);
            return true;
        }

        /// <summary>
        /// The SPS and PPS of an AVCDecoderConfigurationRecord (the CodecPrivate of an MKV H.264 track).
        /// </summary>
        public static void Codecdata(byte[] record, out byte[] sps, out byte[] pps)
        {
            int pos = 6;
            sps = Take(record, ref pos);
            pos++;
            pps = Take(record, ref pos);
        }

        private static byte[] Take(byte[] data, ref int pos)
        {
            byte[] nal = new byte[(data[pos] << 8) | data[pos + 1]];
            Array.Copy(data, pos + 2, nal, 0, nal.Length);
            pos += 2 + nal.Length;
            return nal;
        }
    }
}
