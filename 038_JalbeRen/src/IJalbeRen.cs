using System;
using System.IO;
using JalbeRen.Spec;

namespace JalbeRen
{
    public enum VideoCodecs
    {
        H264,
        Hevc,
    }

    public enum AudioCodecs
    {
        None,
        ULAW,
    }

    public enum QSampleTypes
    {
        None,
        Video,
        Audio,
    }

    /// <summary>
    /// Play direction of a reader; Forward is the default.
    /// </summary>
    public enum Oretetions
    {
        Forward,
        Rewind,
    }

    /// <summary>
    /// A reader that hands out samples one by one (MKV, MP4, AVI, MyFile).
    /// </summary>
    public interface IJalbeRenReader
    {
        TimeSpan Duration { get; }

        int GetNextSample(CQMediaSample data);
    }

    /// <summary>
    /// A reader that hands out video and audio separately (WAV).
    /// </summary>
    public interface IJalbeRen
    {
        bool Open(string filename);
        bool Close();
        int GetNextVideo(MemoryStream data, out bool key);
        int GetNextAudio(MemoryStream data, int len);
        bool HasVideo { get; }
        bool HasAudio { get; }
        bool IsAudioEnd { get; }
        bool IsVideoEnd { get; }
        double FrameRate { get; }
        CQBITMAPINFOHEADER VideoForamt { get; }
        CQWAVEFORMATEX AudioFormat { get; }
        double Duration { get; }
    }

    /// <summary>
    /// A writer that takes H.264 video and mu-law audio sample by sample (AVI).
    /// </summary>
    public interface IJalbeRenWriter1
    {
        bool Open(string name);
        bool Close();
        int WriteNextSample(CQMediaSample data);
        int AddVideoStream_H264(uint width, uint height, byte[] sps, byte[] pps);
        int AddAudioStream_ULAW(int formattag, int samplespersec, int bitspersample, int channels);
    }
}
