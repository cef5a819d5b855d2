/*
 * Writes an AVI file with one video stream and optionally one audio stream, starting a new RIFF
 * list of type "AVIX" each time the current one would grow past RiffMaxSize. There are two modes
 * that share the same header fields, size counters and pending-index lists. In streaming mode,
 * Open(string) creates the file and each WriteNextSample call goes to WriteVideo or WriteAudio.
 * Those methods append the chunk and rewrite the whole header block at offset 0 through
 * UpdateMovi, and CreateNewRIFF writes the ix00/ix01/idx1 indexes whenever a RIFF is closed. In
 * precalculated mode, Open(Stream, ...) first walks the sample list without writing any sample
 * data, which yields the file size, the super-index entries and the number of samples in each
 * RIFF; WriteSample then writes the data and emits index chunks at those same boundaries. Streams
 * must be added with AddVideoStream_H264 or AddAudioStream_ULAW before either Open, and Close must
 * be called last to write the final indexes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.IO;

namespace JalbeRen.AVI
{
    /// <summary>
    /// m_IsAlreadyCalc selects between the two modes. m_IsAVIX is false while the first RIFF is
    /// being filled and true after it has been closed; that flag decides whether idx1 is written
    /// and whether the header totals still change.
    /// </summary>
    public class CQAVIWriter1 : IJalbeRenWriter1
    {
        /// <summary>
        /// 写入器对象
        /// </summary>
        private BinaryWriter m_Writer;
        /// <summary>
        /// RIFF列表块
        /// </summary>
        private List<Define._rifflist> m_Riffs;
        /// <summary>
        /// Parallel to m_Riffs: entry i is the movi list inside RIFF i. Each entry's cb is the
        /// running byte count used when the list header is rewritten.
        /// </summary>
        private List<Define._rifflist> m_Movis;

        #region AVI文件相关

        /// <summary>
        /// 主要信息块
        /// </summary>
        private Define._rifflist m_hdrl;
        /// <summary>
        /// AVI主信息块
        /// </summary>
        private Define._avimainheader m_avih;
        /// <summary>
        /// 视频流列表
        /// </summary>
        private Define._rifflist m_strl_video;
        /// <summary>
        /// 视频流信息
        /// </summary>
        private Define._avistreamheader m_strh_video;
        /// <summary>
        /// 视频类型信息
        /// </summary>
        private Define._avistreamfomat_video m_strf_video;

        /// <summary>
        /// 音频信息
        /// </summary>
        private Define._rifflist m_strl_audio;
        /// <summary>
        /// 音频流信息
        /// </summary>
        private Define._avistreamheader m_strh_audio;
        /// <summary>
        /// 音频类型信息
        /// </summary>
        private Define._avistreamfomat_audio m_strf_audio;
        /// <summary>
        /// 音频信息占位
        /// </summary>
        private Define._riffchunk m_junk_audio;
        /// <summary>
        /// 内建索引（视频）
        /// </summary>
        private Define._avisuperindex m_superindex_video;
        /// <summary>
        /// 内建索引（音频）
        /// </summary>
        private Define._avisuperindex m_superindex_audio;

        /// <summary>
        /// Its cb stays zero until the first RIFF has been closed. After that, UpdateMovi1 adds cb
        /// + 8 to the size of the first RIFF.
        /// </summary>
        private Define._riffchunk m_idx1;//仅用于AVI文件
        #endregion

        #region AVIX文件相关
        /// <summary>
        /// odml list holding the dmlh header. Its size is fixed in the constructor and counted in
        /// hdrl.
        /// </summary>
        private Define._rifflist m_odml;
        /// <summary>
        /// dwGrandFrames holds the total sample count across all RIFF lists.
        /// </summary>
        private Define._aviextheader m_dmlh;
        #endregion
        /// <summary>
        /// Zero bytes written as the body of the JUNK chunk when there is no audio. They are
        /// allocated once with the size of an audio strl, so the header block is the same length
        /// either way.
        /// </summary>
        private byte[] m_junk_audio_pdata;
        /// <summary>
        /// Set only by Open(Stream, ...). When true, WriteNextSample uses WriteSample and Close
        /// uses CreateNewRIFF_1.
        /// </summary>
        private bool m_IsAlreadyCalc;
        private long m_RIFFPos;/*RIFF列表起点，用于文件AVIX转换时会返回这个节点更新*/
        /// <summary>
        /// Stays false while the first "AVI " RIFF is being filled. It is set to true when a RIFF
        /// is closed; after that, idx1 is no longer built and dwTotalFrames no longer changes.
        /// </summary>
        private bool m_IsAVIX;
        /// <summary>
        /// Filled by Open(Stream, ...): for each RIFF, the number of samples indexed in it.
        /// WriteSample compares its running count against these to know when to close a RIFF. Open
        /// does not reset this list.
        /// </summary>
        private List<int> m_VirtualFrameCounts = new List<int>();
        /// <summary>
        /// Stream position just after the current movi list header. It is the base offset for the
        /// ix00/ix01 entries written in streaming mode.
        /// </summary>
        private long m_Pos_movi;
        private Define._vprp m_vprp_video;
        /// <summary>
        /// 构造创建流函数
        /// </summary>
        public CQAVIWriter1()
        {

            // Only skeletons are built here. The size of each list (cb) counts the bytes after its
            // fcc and cb fields, so the fixed sub-structure sizes are summed and the 8 bytes of
            // those two fields are taken off.
            m_Movis = new List<Define._rifflist>();
            m_Riffs = new List<Define._rifflist>();
            m_avih = new Define._avimainheader();
            /*Video*/
            m_hdrl = new Define._rifflist();
            m_hdrl.fcc = "LIST";
            m_hdrl.fccListType = "hdrl";

            m_strh_video = new Define._avistreamheader();
            m_strh_video.fccType = "vids";
            m_strf_video = new Define._avistreamfomat_video();

            m_superindex_video = new Define._avisuperindex();

            m_strl_video = new Define._rifflist();
            m_strl_video.fcc = "LIST";
            m_strl_video.fccListType = "strl";

            m_vprp_video = new Define._vprp();
            // The video strl holds strh, strf, indx and vprp. Adding the list's own Sizeof and
            // subtracting 8 leaves the 4-byte list type plus its children.
            m_strl_video.cb = m_strh_video.Sizeof() + m_strf_video.Sizeof() + m_strl_video.Sizeof() + m_superindex_video.Sizeof() + m_vprp_video.Sizeof() - 8;
            /*Audio*/
            m_strh_audio = new Define._avistreamheader();
            m_strh_audio.fccType = "auds";
            m_strf_audio = new Define._avistreamfomat_audio();
            m_superindex_audio = new Define._avisuperindex();

            m_strl_audio = new Define._rifflist("LIST", "strl");

            // The audio strl has no vprp, so it is shorter than the video strl.
            m_strl_audio.cb = m_strh_audio.Sizeof() + m_strf_audio.Sizeof() + m_strl_audio.Sizeof() + m_superindex_audio.Sizeof() - 8;

            m_junk_audio = new Define._riffchunk();
            m_junk_audio.fcc = "JUNK";
            // The JUNK chunk is given the size of the audio strl. A file without audio therefore
            // keeps the same header length, and the fixed offset of the first sample still holds.
            m_junk_audio.cb = m_strl_audio.cb;
            /*ODML*/
            m_odml = new Define._rifflist();
            m_odml.fcc = "LIST";
            m_odml.fccListType = "odml";
            m_dmlh = new Define._aviextheader();
            m_dmlh.fcc = "dmlh";
            m_odml.cb = m_odml.Sizeof() + m_dmlh.Sizeof() - 8;
            /*IDX1*/
            m_idx1 = new Define._riffchunk("idx1");
        }



        /// <summary>
        /// One pending index record per written sample, kept until its RIFF is closed and the
        /// ix00/ix01/idx1 chunks are produced from it.
        /// </summary>
        private class writeindex
        {
            /// <summary>
            /// Decides which stream list the record joins and which chunk id idx1 uses for it.
            /// </summary>
            public QSampleTypes mediatype;
            /// <summary>
            /// 关键帧
            /// </summary>
            public bool key;
            /// <summary>
            /// 数据长度
            /// </summary>
            public int size;
            /// <summary>
            /// 文件位置
            /// </summary>
            public long pos;

            public override string ToString()
            {
                // Debug text only; not used by the file format.
                return string.Format("Key:{0} Pos:{1} Size:{2} Type:{3}", key, pos, size, mediatype);
            }
        }

        /// <summary>
        /// All samples of the current RIFF in write order. This list feeds idx1 and the
        /// dwGrandFrames total; the two lists below feed the per-stream ix00 and ix01. All three
        /// are cleared together whenever a RIFF is closed.
        /// </summary>
        private List<writeindex> m_WriteIndexs = new List<writeindex>();
        private List<writeindex> m_WriteIndexs_Video = new List<writeindex>();
        private List<writeindex> m_WriteIndexs_Audio = new List<writeindex>();

        /// <summary>
        /// Adds the sizes of the index chunks that close a RIFF to riff.cb. The first RIFF gets
        /// idx1 (frame_count old entries + 8) and 32 extra bytes; later ones get 16. Every RIFF
        /// gets an ix chunk of 24 header bytes plus frame_count standard entries, plus 8.
        /// </summary>
        public void Calc_riff(Define._rifflist riff, int frame_count, bool isavi)
        {
            if (isavi)
            {
                riff.cb += (uint)(frame_count * Define._avioldindex_entry.Sizeof()) + 8;
            }
            Define._avitimedindex1 ix01 = new Define._avitimedindex1();
            ix01.cb = 24;//ix0x的头部数据
            ix01.cb += (uint)(frame_count * Define._avistdindex_entry.Sizeof());
            riff.cb += ix01.cb + 8;
            if (isavi)
            {
                riff.cb += 32;
            }
            else
            {
                riff.cb += 16;
            }

        }


        /// <summary>
        /// Estimates the total file size from sample sizes alone, without touching the writer's
        /// state. It splits RIFF lists on the same RiffMaxSize rule as Open and adds the index
        /// sizes through Calc_riff.
        /// </summary>
        public long Calc(List<CQMediaSampleIndex> datas)
        {
            long extraRiffs = datas.Sum(x => x.Size) / RiffMaxSize;

            List<Define._rifflist> movis = new List<Define._rifflist>();
            Define._rifflist riff_movi = new Define._rifflist();

            Define._riffchunk chunk = new Define._riffchunk();


            movis.Add(new Define._rifflist());
            Define._avisuperindex super = new Define._avisuperindex();

            int count = 0;

            for (int i = 0; i < datas.Count; i++)
            {

                if (datas[i].SampleType == QSampleTypes.Video)
                {
                    //这里是判断视频目前的大小是否超出RIFF最大值
                    if (movis.Last().cb+datas[i].Size >= RiffMaxSize)
                    {
                        Calc_riff(movis.Last(), count, movis.Count == 1);
                        movis.Add(new Define._rifflist());
                        riff_movi = new Define._rifflist();

                        // count is the number of samples in the RIFF being filled. Calc_riff uses
                        // it to size that RIFF's indexes.
                        count = 0;
                    }
                }

                //视频数据索引
                count++;
                // Odd sizes get one pad byte so each chunk starts on an even offset. For example,
                // a 101-byte sample occupies 101 + chunk header + 1.
                int padding = datas[i].Size & 1;

                riff_movi.cb += (uint)datas[i].Size + chunk.Sizeof()  + (uint)padding;

                // In the first RIFF, First and Last are the same list, so cb is rebuilt on every
                // pass from the running riff_movi total: 4 for the list type, 33404 + 8 for the
                // header area, and the movi bytes + 8.
                if (movis.Count == 1)
                {
                    movis.First().cb = 4;//movi
                    movis.First().cb += 33404 + 8;

                    movis.Last().cb = movis.Last().cb + riff_movi.cb + 8;
                }
                else
                {
                    movis.Last().cb = 4;

                    movis.Last().cb = movis.Last().cb + riff_movi.cb + 8;
                }
           

            }

            // The last RIFF has not been closed by a split, so its indexes are added here.
            Calc_riff(movis.Last(), count, movis.Count == 1);

            long filesize = movis.Sum(x => x.cb) + 8;

            extraRiffs = movis.Count - 1;

            // Besides the 8 bytes added once for the first RIFF, each extra RIFF adds 24 bytes for
            // its RIFF and movi list headers.
            return (long)(filesize + extraRiffs * 24);
        }

        /// <summary>
        /// 计算文件大小，通过文件中包含帧的索引等参数
        /// </summary>
        /// <param name="stream">输出流</param>
        /// <param name="duration">时长</param>
        /// <param name="indexs">帧索引</param>
        /// <param name="filesize">文件大小</param>
        /// <returns>是否成功</returns>
        public bool Open(Stream stream,TimeSpan duration, List<CQMediaSampleIndex> indexs, ref long filesize)
        {
            // From here on, WriteNextSample and Close use the precalculated path.
            m_IsAlreadyCalc = true;
            filesize = 0;
            bool ret = true;
            m_Riffs = new List<Define._rifflist>();
            m_Movis = new List<Define._rifflist>();
            // The duration is kept in milliseconds, and Calc() scales dwRate to match.
            m_strh_video.dwScale = (uint)duration.TotalMilliseconds;
            // Creates the counters for the first RIFF and movi list without writing anything; the
            // header is written below once all sizes are known.
            CreateNewRIFF2();
            
            // Counts every index passed in, including samples of a stream that is absent and later
            // skipped.
            m_dmlh.dwGrandFrames = (uint)indexs.Count;
            m_hdrl.cb = 0;
            if (m_HasVideo)
            {
                m_hdrl.cb += m_strl_video.cb + 8;
            }
            if (m_HasAudio)
            {
                m_hdrl.cb += m_strl_audio.cb + 8;
            }
            else
            {
                m_hdrl.cb += m_junk_audio.cb + 8;
            }
            // The rest of hdrl: avih + 8, the 4-byte "hdrl" type, and odml + 8. Audio strl and
            // JUNK have equal sizes, so hdrl.cb does not depend on whether audio is present.
            m_hdrl.cb += m_avih.cb + 8 + 4 + m_odml.cb + 8;

            // pos is the simulated file offset of the next sample chunk, and pos_movi is the
            // offset used as the base of the ix entries. Both start at the fixed offset where the
            // first sample chunk is placed.
            long pos = 33436;

            long pos_movi = 33436;
            for (int i = 0; i < indexs.Count; i++)
            {
                switch (indexs[i].SampleType)
                {


                    case QSampleTypes.Video:
                        {
                            if (!m_HasVideo)
                            {
                                continue;
                            }

                            // Can turn off the audio stream. If that happens, later audio indexes
                            // are skipped and the header uses JUNK instead.
                            CheckHasAudio();

                            //这里是判断视频目前的大小是否超出RIFF最大值
                            int padding;
                            writeindex ix;
                            Define._riffchunk chunk;
                            // The same split rule WriteVideo uses. The sample count must be
                            // recorded and the per-stream counts copied before CreateNewRIFF_,
                            // because that call clears the lists.
                            if (m_Riffs.Last().cb + indexs[i].Size >= RiffMaxSize)
                            {
                                m_VirtualFrameCounts.Add(m_WriteIndexs.Count);
                                long ix00, ix01;
                                int count_video = m_WriteIndexs_Video.Count;
                                int count_audio = m_WriteIndexs_Audio.Count;
                                // Advances pos past ix00, ix01 and, for the first RIFF only, idx1,
                                // and returns the offsets of ix00 and ix01 for the super-index.
                                CreateNewRIFF_(ref pos, pos_movi, out ix00, out ix01);
                                Update_superindex_video(count_video, ix00);
                                Update_superindex_audio(count_audio, ix01);

                                // The next RIFF starts with a 12-byte RIFF header and a 12-byte
                                // movi header, so its data and its ix base begin 24 bytes later.
                                pos_movi = pos + 12 + 12;

                                pos += 24;
                                // Passes m_IsAVIX, which CreateNewRIFF_ has just set to true, so
                                // this and every later RIFF is typed "AVIX".
                                CreateNewRIFF2(m_IsAVIX); 
                            }

                            //写入视频索引
                            m_strh_video.dwLength++;
                            Create_writeindex(pos, indexs[i], out ix, out padding);
                            m_WriteIndexs.Add(ix);
                            m_WriteIndexs_Video.Add(ix);
                            chunk = new Define._riffchunk();
                          
                            

                            // avih counts only the frames in the first RIFF; frames in later RIFFs
                            // are counted by dwLength and dwGrandFrames.
                            if (!m_IsAVIX)
                            {
                                m_avih.dwTotalFrames = m_strh_video.dwLength;
                            }

                            pos += indexs[i].Size + chunk.Sizeof() + padding;

                            m_Movis.Last().cb += (uint)indexs[i].Size + chunk.Sizeof() + (uint)padding;

                            // Keeps the first RIFF's size and the current AVIX size in step with
                            // the movi counter, so the next split test sees the current total.
                            UpdateMovi1();


                        }
                        break;
                    case QSampleTypes.Audio:
                        {
                            if (!m_HasAudio)
                            {
                                continue;
                            }
                            ////写入音频索引
                            m_strh_audio.dwLength += (uint)indexs[i].Size;
                            int padding;
                            writeindex ix;
                            Create_writeindex(pos, indexs[i], out ix, out padding);
                            m_WriteIndexs.Add(ix);
                            m_WriteIndexs_Audio.Add(ix);

                            Define._riffchunk chunk = new Define._riffchunk();

                            pos += indexs[i].Size + chunk.Sizeof() +padding; //8
                            m_Movis.Last().cb += (uint)indexs[i].Size + chunk.Sizeof()  + (uint)padding;

                            UpdateMovi1();
                        }
                        break;
                    default:
                        continue;

                }
            }
            // Closes the last RIFF the same way as a split, so WriteSample and Close see one more
            // boundary in m_VirtualFrameCounts.
            if (m_WriteIndexs.Count > 0)
            {
                m_VirtualFrameCounts.Add(m_WriteIndexs.Count);
                long ix00, ix01;
                int count_video = m_WriteIndexs_Video.Count;
                int count_audio = m_WriteIndexs_Audio.Count;
                CreateNewRIFF_(ref pos, pos_movi, out ix00, out ix01);
                Update_superindex_video(count_video, ix00);
                Update_superindex_audio(count_audio, ix01);
            }

            // Fills dwRate and dwMicroSecPerFrame from the final frame count and the dwScale set
            // above.
            Calc();
            // Resets the flag so UpdateMovi takes its first-RIFF branch and m_Pos_movi ends up
            // just after the first movi header.
            m_IsAVIX = false;

            filesize = m_Riffs.Sum(x => x.cb);
            // Each RIFF cb excludes its own 8-byte fcc/cb header, so 8 is added per RIFF.
            filesize += m_Riffs.Count * 8;

            // With a null stream, only the size is computed. Otherwise the header block is written
            // at offset 0 and the writer is left at the end for the sample data.
            if (stream != null)
            {
                m_Writer = new BinaryWriter(stream);
                UpdateMovi();
                m_Writer.Seek(0, SeekOrigin.End);
            }

          


            // The super-index entries are already in the written header. Zeroing the counts makes
            // any later Update_superindex call start again from slot 0.
            m_superindex_audio.nEntriesInUse = 0;
            m_superindex_video.nEntriesInUse = 0;
           Trace.WriteLine( String.Format("{0}   {1}",m_Riffs.Last().cb,RiffMaxSize));
            return ret;

        }

        /// <summary>
        /// Streaming mode: the file is created or truncated. FileShare.ReadWrite lets other handles
        /// read it while it is being written.
        /// </summary>
        public bool Open(string name)
        {
            m_Writer = new BinaryWriter(new FileStream(name, FileMode.Create, FileAccess.Write, FileShare.ReadWrite));
            // Writes a first RIFF and movi header at offset 0. UpdateMovi overwrites these same
            // bytes below with the complete header block.
            CreateNewRIFF1(false);
            m_RIFFPos = m_Writer.BaseStream.Position;

            m_hdrl.cb = 0;
            if (m_HasVideo)
            {
                m_hdrl.cb += m_strl_video.cb + 8;
            }
            if (m_HasAudio)
            {
                m_hdrl.cb += m_strl_audio.cb + 8;
            }
            else
            {
                m_hdrl.cb += m_junk_audio.cb + 8;
            }
            m_hdrl.cb += m_avih.cb + 8 + 4 + m_odml.cb + 8;

            // Grows the first RIFF size by the movi and hdrl lists, each with its 8-byte header.
            m_Riffs.Last().cb += m_Movis.First().cb + 8;
            m_Riffs.Last().cb += m_hdrl.cb + 8;


            // The Duration property must be set before this call, since dwScale is taken from it
            // in milliseconds.
            m_strh_video.dwScale = (uint)Duration.TotalMilliseconds;

            // Writes the full header from offset 0 and leaves the position after the first movi
            // header. WriteVideo and WriteAudio seek to the end themselves before appending.
            UpdateMovi();
            return true;
        }

        /// <summary>
        /// 5字节转4字节
        /// </summary>
        /// <param name="data"></param>
        byte[] FCC(string data)
        {
            byte[] fcc = null;
            if (string.IsNullOrEmpty(data) || data.Length > 4)
            {
                fcc = new byte[4];
            }
            return fcc;
        }


        /// <summary>
        /// Adds counters for a new RIFF and its movi list without writing anything. The RIFF size
        /// starts from the movi list's size plus its 8-byte header.
        /// </summary>
        void CreateNewRIFF2(bool avix = false)
        {
            Define._rifflist riff_movi = new Define._rifflist();
            riff_movi.fcc = "LIST";
            riff_movi.fccListType = "movi";
            m_Movis.Add(riff_movi);      

            Define._rifflist riff = new Define._rifflist();
            riff.fcc = "RIFF";
            riff.fccListType = avix ? "AVIX" : "AVI ";
            m_Riffs.Add(riff);

            m_Riffs.Last().cb =  m_Riffs.Last().cb + m_Movis.Last().cb  + 8 ;
        }


        /// <summary>
        /// Also appends the two list headers at the end of the stream. It records where the RIFF
        /// header starts so UpdateMovi can later return there and rewrite its size.
        /// </summary>
        void CreateNewRIFF1(bool avix = false)
        {
            CreateNewRIFF2(avix);
            m_Writer.Seek(0, SeekOrigin.End);
            m_RIFFPos = m_Writer.BaseStream.Position;
            Write_rifflist(m_Riffs.Last());
            Write_rifflist(m_Movis.Last());
        }

        /// <summary>
        /// Recomputes sizes in memory only. The first RIFF is 4 for "AVI ", movi + 8, hdrl + 8, and
        /// idx1 + 8 once idx1 exists. A current AVIX RIFF is 4 for its type plus movi + 8.
        /// </summary>
        void UpdateMovi1()
        {
            m_Riffs.First().cb = 4;

            m_Riffs.First().cb += m_Movis.First().cb + 8;

            m_Riffs.First().cb += m_hdrl.cb + 8;
            if (m_idx1.cb > 0)
            {
                m_Riffs.First().cb += m_idx1.cb + 8;
            }
            // dwStreams is recounted from the two flags each time, so an audio stream dropped by
            // CheckHasAudio is no longer counted.
            m_avih.dwStreams = 0;
            if (m_HasVideo)
            {
                m_avih.dwStreams++;
            }
            if (m_HasAudio)
            {
                m_avih.dwStreams++;
            }
            if (m_IsAVIX)
            {


                m_Riffs.Last().cb = 4;//AVIX
                m_Riffs.Last().cb += m_Movis.Last().cb + 8;
            }
        }
        /// <summary>
        /// Rewrites the complete header block at offset 0 after each change. The block has the same
        /// length every time (JUNK replaces a missing audio strl, and the super-indexes always
        /// write all their slots), so it never overwrites sample data.
        /// </summary>
        void UpdateMovi()
        {
            UpdateMovi1();

            m_Writer.BaseStream.Position = 0;

            Write_rifflist(m_Riffs.First());
            Write_rifflist(m_hdrl);
            Write_avimainheader(m_avih);
            if (m_HasVideo)
            {
                Write_rifflist(m_strl_video);
                Write_avistreamheader(m_strh_video);
                Write_avistreamfomat_video(m_strf_video);
                Write_avisuperindex(m_superindex_video);
                Write_vprp(m_vprp_video);
            }
            if (m_HasAudio)
            {
                Write_rifflist(m_strl_audio);
                Write_avistreamheader(m_strh_audio);
                Write_avistreamfomat_audio(m_strf_audio);
                Write_avisuperindex(m_superindex_audio);
            }
            else
            {
                // The JUNK body is allocated once and reused on every rewrite.
                if (m_junk_audio_pdata == null)
                {
                    m_junk_audio_pdata = new byte[m_junk_audio.cb];
                }

                Write_riffchunk(m_junk_audio);

                m_Writer.Write(m_junk_audio_pdata);
            }

           Write_rifflist(m_odml);
            Write_aviextheader(m_dmlh);
            // While in the first RIFF, the movi header follows hdrl directly. For an AVIX RIFF,
            // the current RIFF and movi headers sit at m_RIFFPos and are rewritten there with
            // their new sizes.
            if (!m_IsAVIX)
            {
                Write_rifflist(m_Movis.First());
                m_Pos_movi = m_Writer.BaseStream.Position;
            }
            else
            {
                m_Writer.BaseStream.Position = m_RIFFPos;

                Write_rifflist(m_Riffs.Last());
                Write_rifflist(m_Movis.Last());
                m_Pos_movi = m_Writer.BaseStream.Position;

            }
        }


        /// <summary>
        /// 写入流头信息
        /// </summary>
        /// <param name="data"></param>
        void Write_avistreamheader(Define._avistreamheader data)
        {
            // Field order follows the AVISTREAMHEADER layout, written little-endian by
            // BinaryWriter. Each fcc string is expected to be 4 single-byte characters.
            Write_riffchunk(data);

            byte[] bytes = Encoding.UTF8.GetBytes(data.fccType);
            m_Writer.Write(bytes);
            // A handler shorter than 4 characters is replaced by 4 zero bytes, which keeps the
            // structure length fixed.
            if (!string.IsNullOrEmpty(data.fccHandler) && data.fccHandler.Length >= 4)
            {
                bytes = Encoding.UTF8.GetBytes(data.fccHandler);
            }
            else
            {
                bytes = new byte[4];
            }
            m_Writer.Write(bytes);
            m_Writer.Write(data.dwFlags);
            m_Writer.Write(data.wPriority);
            m_Writer.Write(data.wLanguage);
            m_Writer.Write(data.dwInitialFrames);
            m_Writer.Write(data.dwScale);
            m_Writer.Write(data.dwRate);
            m_Writer.Write(data.dwStart);
            m_Writer.Write(data.dwLength);
            m_Writer.Write(data.dwSuggestedBufferSize);
            m_Writer.Write(data.dwQuality);
            m_Writer.Write(data.dwSampleSize);
            m_Writer.Write(data.left);
            m_Writer.Write(data.top);
            m_Writer.Write(data.right);
            m_Writer.Write(data.bottom);
        }
        /// <summary>
        /// 写入视频数据格式
        /// </summary>
        /// <param name="data"></param>
        void Write_avistreamfomat_video(Define._avistreamfomat_video data)
        {
            Write_riffchunk(data);

            m_Writer.Write(data.biSize);
            m_Writer.Write(data.biWidth);
            m_Writer.Write(data.biHeight);
            m_Writer.Write(data.biPlanes);
            m_Writer.Write(data.biBitCount);
            m_Writer.Write(data.biCompression);
            m_Writer.Write(data.biSizeImage);
            m_Writer.Write(data.biXPelsPerMeter);
            m_Writer.Write(data.biYPelsPerMeter);
            m_Writer.Write(data.biClrUsed);
            m_Writer.Write(data.biClrImportant);
        }
        /// <summary>
        /// 写入音频数据格式
        /// </summary>
        /// <param name="data"></param>
        void Write_avistreamfomat_audio(Define._avistreamfomat_audio data)
        {
            Write_riffchunk(data);

            m_Writer.Write(data.wFormatTag);
            m_Writer.Write(data.nChannels);
            m_Writer.Write(data.nSamplesPerSec);
            m_Writer.Write(data.nAvgBytesPerSec);
            m_Writer.Write(data.nBlockAlign);
            m_Writer.Write(data.wBitsPerSample);
        }
        void Write_avisuperindex(Define._avisuperindex data)
        {
            // Writes every slot of indexs, not only nEntriesInUse of them. The header size
            // therefore does not change as RIFF lists are added.
            Write_riffchunk(data);

            m_Writer.Write(data.wLongsPerEntry);
            m_Writer.Write(data.bIndexSubType);
            m_Writer.Write(data.bIndexType);

            m_Writer.Write(data.nEntriesInUse);


            byte[] bytes = Encoding.UTF8.GetBytes(data.dwChunkId);
            m_Writer.Write(bytes);
            for (int i = 0; i < data.dwReserved.Length; i++)
            {
                m_Writer.Write(data.dwReserved[i]);
            }
            for (int i = 0; i < data.indexs.Count; i++)
            {
                // Each entry is 16 bytes (8-byte offset, 4-byte size, 4-byte duration), which
                // matches wLongsPerEntry = 4.
                m_Writer.Write(data.indexs[i].qwOffset);
                m_Writer.Write(data.indexs[i].dwSize);
                m_Writer.Write(data.indexs[i].dwDuration);
            }
        }

        void Write_vprp(Define._vprp data)
        {
            Write_riffchunk(data);

            m_Writer.Write(data.VideoFormatToken);
            m_Writer.Write(data.VideoStandard);
            m_Writer.Write(data.dwVerticalRefreshRate);
            m_Writer.Write(data.dwHTotalInT);
            m_Writer.Write(data.dwVTotalInLines);
            m_Writer.Write(data.dwFrameAspectRatio);
            m_Writer.Write(data.dwFrameWidthInPixels);
            m_Writer.Write(data.dwFrameHeightInLines);
            m_Writer.Write(data.nbFieldPerFrame);

            // One block of fields per entry in FieldInfo. AddVideoStream_H264 fills only the first
            // entry.
            for (int i = 0; i < data.FieldInfo.Count; i++)
            {
                m_Writer.Write(data.FieldInfo[i].CompressedBMHeight);
                m_Writer.Write(data.FieldInfo[i].CompressedBMWidth);
                m_Writer.Write(data.FieldInfo[i].ValidBMHeight);
                m_Writer.Write(data.FieldInfo[i].ValidBMWidth);
                m_Writer.Write(data.FieldInfo[i].ValidBMXOffset);
                m_Writer.Write(data.FieldInfo[i].ValidBMYOffset);
                m_Writer.Write(data.FieldInfo[i].VideoXOffsetInT);
                m_Writer.Write(data.FieldInfo[i].VideoYValidStartLine);
            }
        }

        void Write_avimainheader(Define._avimainheader data)
        {
            Write_riffchunk(data);
            m_Writer.Write(data.dwMicroSecPerFrame);
            m_Writer.Write(data.dwMaxBytesPerSec);
            m_Writer.Write(data.dwPaddingGranularity);
            m_Writer.Write(data.dwFlags);

            m_Writer.Write(data.dwTotalFrames);
            m_Writer.Write(data.dwInitialFrames);
            m_Writer.Write(data.dwStreams);
            m_Writer.Write(data.dwSuggestedBufferSize);
            m_Writer.Write(data.dwWidth);
            m_Writer.Write(data.dwHeight);

            // The reserved words are written as they are, so avih keeps its full length.
            for (int i = 0; i < data.dwReserved.Length; i++)
            {
                m_Writer.Write(data.dwReserved[i]);
            }
        }
        /// <summary>
        /// Writes the 8-byte chunk header. The fcc must encode to exactly 4 bytes or every
        /// following offset shifts.
        /// </summary>
        void Write_riffchunk(Define._riffchunk data)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(data.fcc);
            m_Writer.Write(bytes);
            m_Writer.Write(data.cb);
        }


        void Write_avistdindex_entry(Define._avistdindex_entry data)
        {
            m_Writer.Write(data.dwOffset);
            m_Writer.Write(data.dwSize);
        }
        void Write_aviextheader(Define._aviextheader data)
        {
            Write_riffchunk(data);
            m_Writer.Write(data.dwGrandFrames);
            for (uint i = 0; i < data.dwFuture.Length; i++)
            {
                m_Writer.Write(data.dwFuture[i]);
            }
        }

        /// <summary>
        /// A list header is the chunk header plus the 4-byte list type: 12 bytes in all.
        /// </summary>
        void Write_rifflist(Define._rifflist data)
        {
            Write_riffchunk(data);

            byte[] bytes = Encoding.UTF8.GetBytes(data.fccListType);
            m_Writer.Write(bytes);
        }

        /// <summary>
        /// 关闭文件，写入剩余的索引数据
        /// </summary>
        /// <returns></returns>
        public bool Close()
        {
            // In precalculated mode, only the index chunks of the last RIFF are appended; the
            // caller's stream is not closed. In streaming mode, the last RIFF is closed with its
            // indexes, the header is rewritten and the file is closed.
            if (m_IsAlreadyCalc)
            {
                CreateNewRIFF_1(ref m_VirtualPos, ref m_VirtualPos_Movi);
            }
            else
            {
             
                if (m_Writer != null)
                {
                    CreateNewRIFF();
                    m_Writer.Close();
                    m_Writer = null;
                }
            }

            return true;
        }

        /// <summary>
        /// Starts at the same first-sample offset that Open(Stream, ...) uses, so the entries built
        /// while writing match the offsets predicted there.
        /// </summary>
        long m_VirtualPos = 33436;
        long m_VirtualPos_Movi = 33436;

        /// <summary>
        /// m_VirtualIndex is the RIFF now being written. m_VirtualFrameCount is the number of
        /// samples already written into it, compared against m_VirtualFrameCounts.
        /// </summary>
        int m_VirtualIndex = 0;
        int m_VirtualFrameCount = 0;
        /// <summary>
        /// Records the sample at the simulated position and advances that position by the 8-byte
        /// chunk header, the data and the pad byte. For example, a 101-byte sample moves it by 8 +
        /// 101 + 1 = 110.
        /// </summary>
        private int WriteSampleIndex(CQMediaSampleIndex data)
        {
            int padding;
            writeindex ix;
            Create_writeindex(m_VirtualPos, data, out ix, out padding);

            m_WriteIndexs.Add(ix);

            if (data.SampleType == QSampleTypes.Video)
            {
                m_WriteIndexs_Video.Add(ix);
            }
            else
            {
                m_WriteIndexs_Audio.Add(ix);
            }

            m_VirtualPos += 8;
            m_VirtualPos += data.Size;


            if (padding == 1) m_VirtualPos ++;

            return padding;
        }
        private void WriteSample(CQMediaSample data)
        {
            try
            {


                // Once this RIFF holds as many samples as Open counted for it, its index chunks
                // are written. CreateNewRIFF_1 adds the 24 bytes of the next two list headers to
                // the position before they are written below.
                if (m_VirtualFrameCount >= m_VirtualFrameCounts[m_VirtualIndex])
                {
                    m_VirtualFrameCount = 0;
                    CreateNewRIFF_1(ref m_VirtualPos, ref m_VirtualPos_Movi);
                    m_VirtualIndex++;

                    // The next RIFF and movi headers were sized by Open and are written at the
                    // current end of the data.
                    Write_rifflist(m_Riffs[m_VirtualIndex]);
                    Write_rifflist(m_Movis[m_VirtualIndex]);
                }
                m_VirtualFrameCount++;

                int padding = WriteSampleIndex(data.Index);

                Define._riffchunk ck = new Define._riffchunk();

                ck.cb = (uint)data.Index.Size;
                if (data.Index.SampleType == QSampleTypes.Video)
                {
                    // Key frames use the "00db" id, other frames "00dc"; audio uses "01wb". The
                    // idx1 entries use the same ids.
                    ck.fcc = data.Index.IsKeyFrame ? "00db" : "00dc";
                }
                else
                {
                    ck.fcc = "01wb";
                }

                Write_riffchunk(ck);
                // Reads Index.Size bytes from the start of the sample's Frame stream into a buffer
                // of that size.
                byte[] sampleBytes = new byte[data.Index.Size];
                data.Frame.Position = 0;
                data.Frame.Read(sampleBytes, 0, sampleBytes.Length);
                m_Writer.Write(sampleBytes, 0, sampleBytes.Length);
                // The pad byte keeps the next chunk on an even offset and matches the size stored
                // in the index record.
                if (padding == 1)
                {
                    byte pad = 0;
                    m_Writer.Write(pad);
                }
            }
            catch (Exception ex)
            { 

                // Any exception is only traced, so a failing sample does not stop the caller. The
                // position and index state may then no longer match the data written.
                Trace.WriteLine(ex.Message);
                Trace.WriteLine( ex.StackTrace);
            }
        }
        /// <summary>
        /// 单一文件中附加数据的时候，文件会自动创建新RIFF
        /// </summary>
        /// <param name="data">要写入的数据</param>
        public int WriteNextSample(CQMediaSample data)
        {
            // Samples of any other type are ignored. The return value is 0 in every case.
            switch (data.Index.SampleType)
            {
                case QSampleTypes.Video:
                    {
                        if (m_IsAlreadyCalc)
                        {
                            WriteSample(data);
                        }
                        else
                        {
                            WriteVideo(data);
                        }
                    }
                    break;
                case QSampleTypes.Audio:
                    {
                        if (m_IsAlreadyCalc)
                        {
                            WriteSample(data);
                        }
                        else
                        {
                            WriteAudio(data);
                        }
                    }
                    break;
                default:
                    break;
            }
            return 0;
        }


        void Create_writeindex(long pos, CQMediaSampleIndex sampleindex, out writeindex data, out int padding)
        {
            // padding is 1 for odd sizes. The stored size includes the pad byte, so the index
            // sizes are even.
            padding = sampleindex.Size & 1;
            data = new writeindex();
            data.size = sampleindex.Size + padding;
            data.key = sampleindex.IsKeyFrame;
            data.mediatype = sampleindex.SampleType;
            data.pos = pos;

        }

        /// <summary>
        /// Streaming-mode audio. It does nothing unless an audio stream was added and has not been
        /// dropped by CheckHasAudio.
        /// </summary>
        void WriteAudio(CQMediaSample data)
        {
            if (m_HasAudio)
            {
                m_Writer.Seek(0, SeekOrigin.End);
                writeindex ix;
                int padding;
                // The record's position is the end of the file, where the chunk header is about to
                // be written.
                Create_writeindex(m_Writer.BaseStream.Position, data.Index, out ix, out padding);
                m_WriteIndexs.Add(ix);
                m_WriteIndexs_Audio.Add(ix);

                Define._riffchunk chunk = new Define._riffchunk();


                m_Writer.Seek(0, SeekOrigin.End);
                chunk.cb = (uint)data.Index.Size;

                chunk.fcc = "01wb";


                Write_riffchunk(chunk);
                byte[] sampleBytes = new byte[data.Index.Size];
                data.Frame.Position = 0;
                data.Frame.Read(sampleBytes, 0, sampleBytes.Length);
                m_Writer.Write(sampleBytes, 0, sampleBytes.Length);
                if (padding == 1)
                {
                    byte pad = 0;
                    m_Writer.Write(pad);
                }

                m_Movis.Last().cb += (uint)data.Index.Size + chunk.Sizeof() + (uint)padding;
                m_strh_audio.dwLength += (uint)data.Index.Size;
                // Rewrites the whole header after every audio chunk, so sizes and lengths on disk
                // stay current.
                UpdateMovi();
            }



        }

        /// <summary>
        /// Called for each video frame. While audio is declared but has no bytes yet, video frames
        /// are counted; on the 11th frame (more than MaxIgnoreAudio = 10), the audio stream is
        /// dropped and the header falls back to JUNK.
        /// </summary>
        private void CheckHasAudio()
        {
            if (m_HasAudio && m_strh_audio.dwLength <= 0)
            {
                m_IgnoreVideoCount++;
                if (m_IgnoreVideoCount > MaxIgnoreAudio)
                {
                    m_HasAudio = false;
                }
            }
        }

        void WriteVideo(CQMediaSample data)
        {
            if (m_HasVideo)
            {
                CheckHasAudio();
                //判断当前RIFF块大小是否超出最大值，超出则创建新的RIFF块
                m_Writer.Seek(0, SeekOrigin.End);
                // If the sample would bring the RIFF to RiffMaxSize or beyond, CreateNewRIFF
                // closes the current RIFF with its indexes and CreateNewRIFF1 appends a new AVIX
                // RIFF and movi header.
                if (m_Riffs.Last().cb + data.Index.Size >= RiffMaxSize)
                {
                    CreateNewRIFF();
                    CreateNewRIFF1(true);

                }

                //写入视频索引
                writeindex ix;
                int padding;
                // After the seek to the end, the position is where this frame's chunk header
                // starts.
                Create_writeindex(m_Writer.BaseStream.Position, data.Index, out ix, out padding);
                m_WriteIndexs.Add(ix);
                m_WriteIndexs_Video.Add(ix);

                m_strh_video.dwLength += 1;
                Define._riffchunk chunk = new Define._riffchunk();

                if (!m_IsAVIX)
                {
                    m_avih.dwTotalFrames = m_strh_video.dwLength;
                }

                // The movi counter is updated before the data is written; UpdateMovi below writes
                // the new size into the header.
                m_Movis.Last().cb += (uint)data.Index.Size + chunk.Sizeof() + (uint)padding;

                m_Writer.Seek(0, SeekOrigin.End);
                chunk.cb = (uint)data.Index.Size;
                chunk.fcc = data.Index.IsKeyFrame ? "00db" : "00dc";

                Write_riffchunk(chunk);

                byte[] sampleBytes = new byte[data.Index.Size];
                data.Frame.Position = 0;
                data.Frame.Read(sampleBytes, 0, sampleBytes.Length);
                m_Writer.Write(sampleBytes, 0, sampleBytes.Length);

                if (padding == 1)
                {
                    byte pad = 0;
                    m_Writer.Write(pad);
                }
                UpdateMovi();
            }
        }
        /// <summary>
        /// Fills the next free super-index slot for the ix00 chunk just produced: dwDuration is the
        /// frame count, qwOffset is the file offset of the ix00 chunk, and dwSize is count entries
        /// plus 32. For example, 250 frames give 250 × the entry size + 32.
        /// </summary>
        void Update_superindex_video(int count, long pos)
        {

            m_superindex_video.dwChunkId = "00dc";
            m_superindex_video.indexs[(int)m_superindex_video.nEntriesInUse].dwDuration = (uint)(count);
            m_superindex_video.indexs[(int)m_superindex_video.nEntriesInUse].dwSize = (uint)(count * Define._avistdindex_entry.Sizeof() + 8 + 8 + 8 + 8);
            m_superindex_video.indexs[(int)m_superindex_video.nEntriesInUse].qwOffset = (ulong)(pos);
            m_superindex_video.wLongsPerEntry = 4;
            m_superindex_video.bIndexType = 0;
            m_superindex_video.bIndexSubType = 0;
            m_superindex_video.nEntriesInUse++;
        }

        /// <summary>
        /// Builds the ix00 standard index for the video records of one RIFF. cb is the 24-byte
        /// header after fcc/cb plus one entry per frame, and the 64-bit base offset is stored as
        /// low and high 32-bit halves.
        /// </summary>
        void Create_video(List<writeindex> data, long pos, long movi_pos, out Define._avitimedindex1 indx1, out List<Define._avistdindex_entry> stdinxs)
        {

            stdinxs = new List<Define._avistdindex_entry>();

            indx1 = new Define._avitimedindex1();

            indx1.fcc = "ix00";
            indx1.wLongsPerEntry = 2;
            indx1.cb = 24;
            indx1.cb += (uint)(data.Count * Define._avistdindex_entry.Sizeof());
            indx1.nEntriesInUse = (uint)data.Count;
            indx1.bIndexType = 1;
            indx1.qwBaseOffset[0] = (uint)movi_pos;
            indx1.qwBaseOffset[1] = (uint)(movi_pos >> 32);
            indx1.dwChunkId = "00dc";

            Define._avistdindex_entry entry;
            int index = 0;
            for (int i = 0; i < data.Count; i++)
            {
                entry = new Define._avistdindex_entry();
                // Offsets are relative to the base and point past the 8-byte chunk header to the
                // data. For example, base 1000 and a chunk at 1500 give 508.
                entry.dwOffset = (uint)(data[i].pos - movi_pos + 8);


                // Bit 31 of dwSize is set for frames that are not key frames. A 300-byte delta
                // frame is therefore stored as 0x8000012C.
                uint key = data[i].key ? (uint)0 : 1;
                key <<= 31;
                entry.dwSize = (uint)data[i].size | key;

                stdinxs.Add(entry);

                index++;
            }
        }

        /// <summary>
        /// Same slot logic as the video super-index, for ix01; dwDuration is the audio record count
        /// times 800.
        /// </summary>
        void Update_superindex_audio(int count, long pos)
        {

            m_superindex_audio.dwChunkId = "01wb";
            m_superindex_audio.indexs[(int)m_superindex_audio.nEntriesInUse].dwDuration = (uint)(count * 800);
            m_superindex_audio.indexs[(int)m_superindex_audio.nEntriesInUse].dwSize = (uint)(count * Define._avistdindex_entry.Sizeof() + 8 + 8 + 8 + 8);
            m_superindex_audio.indexs[(int)m_superindex_audio.nEntriesInUse].qwOffset = (ulong)(pos);
            m_superindex_audio.wLongsPerEntry = 4;
            m_superindex_audio.bIndexType = 0;
            m_superindex_audio.bIndexSubType = 0;
            m_superindex_audio.nEntriesInUse++;
        }

        /// <summary>
        /// Builds the ix01 index for the audio records in the same layout as Create_video, using
        /// chunk id "01wb".
        /// </summary>
        void Create_audio(List<writeindex> data, long pos, long pos_movi, out Define._avitimedindex1 indx1, out List<Define._avistdindex_entry> stdinxs)
        {
            stdinxs = new List<Define._avistdindex_entry>();

            indx1 = new Define._avitimedindex1();

            indx1.fcc = "ix01";
            indx1.wLongsPerEntry = 2;
            indx1.cb = 24;
            indx1.cb += (uint)(data.Count * Define._avistdindex_entry.Sizeof());
            indx1.nEntriesInUse = (uint)data.Count;
            indx1.bIndexType = 1;
            indx1.qwBaseOffset[0] = (uint)pos_movi;
            indx1.qwBaseOffset[1] = (uint)(pos_movi >> 32);
            indx1.dwChunkId = "01wb";

            for (int i = 0; i < data.Count; i++)
            {
                Define._avistdindex_entry entry = new Define._avistdindex_entry();
                entry.dwOffset = (uint)(data[i].pos - pos_movi + 8);


                uint key = data[i].key ? (uint)1 : (uint)0;
                key <<= 31;
                entry.dwSize = (uint)data[i].size | key;

                stdinxs.Add(entry);
            }
        }
        /// <summary>
        /// 仅用于AVI类型文件
        /// </summary>
        /// <param name="data"></param>
        /// <param name="idx1"></param>
        /// <param name="idxs"></param>
        void Create_avioldindexs(List<writeindex> data, out Define._riffchunk idx1, out List<Define._avioldindex_entry> idxs)
        {
            idxs = new List<Define._avioldindex_entry>();
            idx1 = new Define._riffchunk("idx1");

            idx1.cb = (uint)(data.Count * Define._avioldindex_entry.Sizeof());
            Define._avioldindex_entry entry;
            Define._avioldindex_entry last = null;
            foreach (writeindex item in data)
            {
                entry = new Define._avioldindex_entry();
                if (last == null)
                {
                    entry.dwOffset = 4;
                }
                else
                {
                    // Each offset is the previous offset plus the previous padded size plus its
                    // 8-byte header. For example, sizes 100 then 50 give offsets 4, 112, 170.
                    entry.dwOffset = last.dwSize + last.dwOffset + 8;
                }
                entry.dwSize = (uint)item.size;
                last = entry;
                if (item.mediatype == QSampleTypes.Video)
                {
                    entry.dwChunkId = item.key ? "00db" : "00dc";
                    if (m_strh_video.dwSuggestedBufferSize < item.size)
                    {
                        m_strh_video.dwSuggestedBufferSize = (uint)item.size;
                    }
                }
                else
                {
                    entry.dwChunkId = "01wb";
                    if (m_strh_audio.dwSuggestedBufferSize < item.size)
                    {
                        m_strh_audio.dwSuggestedBufferSize = (uint)item.size;
                    }
                }

                // 0x10 is the idx1 key-frame flag; other samples get no flags.
                entry.dwFlags = item.key ? (uint)0x10 : 0;
                idxs.Add(entry);
            }
        }

        /// <summary>
        /// Closes a RIFF without writing anything. It adds the ix00 and ix01 chunk sizes to the
        /// movi counter and advances pos_current past them and past idx1, returning where ix00 and
        /// ix01 will start. CreateNewRIFF_1 must later write the same chunks in the same order for
        /// these offsets to hold.
        /// </summary>
        private void CreateNewRIFF_(ref long pos_current,long pos_movi, out long ix00_pos,out long ix01_pos)
        {

            ix00_pos = ix01_pos = 0;
            ix00_pos = pos_current;
            if (m_WriteIndexs_Video.Count > 0)
            {
                Define._avitimedindex1 indexChunk;
                List<Define._avistdindex_entry> indexEntries;
                

                Create_video(m_WriteIndexs_Video, pos_current,pos_movi, out indexChunk, out indexEntries);

                m_Movis.Last().cb += indexChunk.cb + 8;
                pos_current += indexChunk.cb + 8;
            }

            ix01_pos = pos_current;

            // An ix01 chunk is counted whenever audio is enabled, even if it has no entries. In
            // that case it is 24 + 8 header bytes only.
            if (m_HasAudio)
            {
                Define._avitimedindex1 indexChunk;
                List<Define._avistdindex_entry> indexEntries;
                Create_audio(m_WriteIndexs_Audio, pos_current,pos_movi, out indexChunk, out indexEntries);

                m_Movis.Last().cb += indexChunk.cb + 8;//ix01打上的头部数据
                pos_current += indexChunk.cb + 8;
            }

            if (!m_IsAVIX && m_WriteIndexs.Count > 0)
            {
                List<Define._avioldindex_entry> oldIndexEntries;
                // Also stores the result in m_idx1, so UpdateMovi1 includes idx1 in the first
                // RIFF's size.
                Create_avioldindexs(m_WriteIndexs, out m_idx1, out oldIndexEntries);

                pos_current += m_idx1.cb + 8;
            }
            Calc();
            UpdateMovi1();
            m_IsAVIX = true;

            m_WriteIndexs_Audio.Clear();
            m_WriteIndexs_Video.Clear();
            m_WriteIndexs.Clear();
        }

        /// <summary>
        /// Writes the ix00, ix01 and (first RIFF only) idx1 chunks that CreateNewRIFF_ predicted in
        /// Open. It then moves pos_current past the next RIFF and movi headers and makes that the
        /// new movi base for the next RIFF's entries.
        /// </summary>
        void CreateNewRIFF_1(ref long pos_current, ref long pos_movi)
        {
            long ix00_pos = pos_current;

            if (m_WriteIndexs_Video.Count > 0)
            {
                Define._avitimedindex1 indexChunk;
                List<Define._avistdindex_entry> indexEntries;
                Create_video(m_WriteIndexs_Video, ix00_pos, pos_movi, out indexChunk, out indexEntries);

                Write_avitimedindex1(indexChunk);

                for (int i = 0; i < indexEntries.Count; i++)
                {
                    Write_avistdindex_entry(indexEntries[i]);
                }
       
                pos_current += indexChunk.cb + 8;
            }

            if (m_HasAudio)
            {
                Define._avitimedindex1 indexChunk;
                List<Define._avistdindex_entry> indexEntries;
                Create_audio(m_WriteIndexs_Audio, ix00_pos, pos_movi, out indexChunk, out indexEntries);

                Write_avitimedindex1(indexChunk);

                for (int i = 0; i < indexEntries.Count; i++)
                {
                    Write_avistdindex_entry(indexEntries[i]);
                }
                pos_current += indexChunk.cb + 8;
            }

            if (!m_IsAVIX && m_WriteIndexs.Count > 0)
            {
                List<Define._avioldindex_entry> oldIndexEntries;
                Create_avioldindexs(m_WriteIndexs, out m_idx1, out oldIndexEntries);


                Write_riffchunk(m_idx1);

                for (int i = 0; i < oldIndexEntries.Count; i++)
                {
                    Write_avioldindex_entry(oldIndexEntries[i]);
                }

                pos_current += m_idx1.cb + 8;
            }
            // The 24 bytes are the next RIFF header and movi header, which WriteSample writes
            // next.
            pos_current += 24;
            pos_movi = pos_current;
  
            m_IsAVIX = true;

            m_WriteIndexs_Audio.Clear();
            m_WriteIndexs_Video.Clear();
            m_WriteIndexs.Clear();
        }

        /// <summary>
        /// AVI创建RIFF块入口，有IDX1
        /// </summary>
        /// <returns></returns>
        int CreateNewRIFF()
        {
            // Streaming close of a RIFF. The index chunks go at the current end of the file, and
            // each super-index entry records the offset where its chunk starts, taken before that
            // chunk is written.
            m_Writer.Seek(0, SeekOrigin.End);
            // Adds the number of samples in the RIFF just closed to the grand total.
            m_dmlh.dwGrandFrames += (uint)m_WriteIndexs.Count;
            if (m_WriteIndexs_Video.Count > 0)
            {
                Update_superindex_video(m_WriteIndexs_Video.Count, m_Writer.BaseStream.Position);
                Define._avitimedindex1 indexChunk;
                    List<Define._avistdindex_entry> indexEntries;
                    Create_video(m_WriteIndexs_Video, m_Writer.BaseStream.Position, m_Pos_movi, out indexChunk, out indexEntries);

                Write_avitimedindex1(indexChunk);

                for (int i = 0; i < indexEntries.Count; i++)
                {
                    Write_avistdindex_entry(indexEntries[i]);
                }
                m_Movis.Last().cb += indexChunk.cb + 8;
            }

            m_Writer.Seek(0, SeekOrigin.End);
            if (m_HasAudio )
            {
                    Update_superindex_audio(m_WriteIndexs_Audio.Count, m_Writer.BaseStream.Position);

                Define._avitimedindex1 indexChunk;
                List<Define._avistdindex_entry> indexEntries;
                Create_audio(m_WriteIndexs_Audio, m_Writer.BaseStream.Position,m_Pos_movi, out indexChunk, out indexEntries);

                Write_avitimedindex1(indexChunk);

                for (int i = 0; i < indexEntries.Count; i++)
                {
                    Write_avistdindex_entry(indexEntries[i]);
                }

                m_Movis.Last().cb += indexChunk.cb + 8;//ix01打上的头部数据
            }

            // idx1 is written only when the first RIFF closes. Calc and UpdateMovi then put the
            // new idx1 size and frame timing into the header.
            if (!m_IsAVIX && m_WriteIndexs.Count > 0)
            {
                List<Define._avioldindex_entry> oldIndexEntries;
                Create_avioldindexs(m_WriteIndexs, out m_idx1, out oldIndexEntries);


                Write_riffchunk(m_idx1);

                for (int i = 0; i < oldIndexEntries.Count; i++)
                {
                    Write_avioldindex_entry(oldIndexEntries[i]);
                }

            }
            Calc();

            UpdateMovi();
            // Every RIFF after this point is treated as AVIX, so avih.dwTotalFrames stops
            // changing.
            m_IsAVIX = true;

            m_WriteIndexs_Audio.Clear();
            m_WriteIndexs_Video.Clear();
            m_WriteIndexs.Clear();
            return 0;
        }


        /// <summary>
        /// Recomputes derived header fields; called after each RIFF is closed so the timing tracks
        /// the frames counted so far. dwRate is set to the video frame count times 1000 and dwScale
        /// holds the duration in milliseconds, so rate/scale is frames per second. For example, 750
        /// frames over 30 seconds gives 25 fps and 40000 microseconds per frame.
        /// </summary>
        void Calc()
        {
            m_strh_video.dwRate = m_strh_video.dwLength * 1000;
            // The file's suggested buffer is the larger of the two streams' largest samples, as
            // gathered by Create_avioldindexs.
            m_avih.dwSuggestedBufferSize = Math.Max(m_strh_audio.dwSuggestedBufferSize, m_strh_video.dwSuggestedBufferSize);
            double rate = m_strh_video.dwRate;
            double scale = m_strh_video.dwScale;
            double framesPerSecond = rate / scale;

            // When dwScale is zero (as AddVideoStream_H264 leaves it until Open sets it),
            // framesPerSecond is infinite and secondsPerFrame becomes zero; when dwRate is zero,
            // framesPerSecond is zero and secondsPerFrame is infinite, so the cast to uint gives an
            // unspecified value.
            double secondsPerFrame = 1d / framesPerSecond;


            m_avih.dwMicroSecPerFrame = (uint)(secondsPerFrame * 1000000);
            m_avih.dwMaxBytesPerSec = 295479;
   
        }

        /// <summary>
        /// Each idx1 entry is 16 bytes: chunk id, flags, offset, size.
        /// </summary>
        void Write_avioldindex_entry(Define._avioldindex_entry data)
        {

            byte[] fcc = Encoding.UTF8.GetBytes(data.dwChunkId);
            m_Writer.Write(fcc);
            m_Writer.Write(data.dwFlags);
            m_Writer.Write(data.dwOffset);
            m_Writer.Write(data.dwSize);
        }

        /// <summary>
        /// The fields after the chunk header add up to 24 bytes, which matches the base cb of 24
        /// set in Create_video and Create_audio.
        /// </summary>
        void Write_avitimedindex1(Define._avitimedindex1 data)
        {
            Write_riffchunk(data);

            m_Writer.Write(data.wLongsPerEntry);            //  USHORT  wLongsPerEntry  size of each entry in aIndex array (which is in each ix## chunk)
            m_Writer.Write(data.bIndexSubType);             //  BYTE    bIndexSubType   future use.  Must be 0
            m_Writer.Write(data.bIndexType);                //  BYTE    bIndexType      one of AVI_INDEX_OF_CHUNKS*
            m_Writer.Write(data.nEntriesInUse);               //  ULONG   nEntriesInUse   index of first unused member in aIndex array

            var chunkId = Encoding.UTF8.GetBytes(data.dwChunkId);
            m_Writer.Write(chunkId);                  //  DWORD   dwChunkId       fcc of what is indexed
            // The two 32-bit halves are written low first, which forms the 64-bit little-endian
            // base offset.
            for (int i = 0; i < data.qwBaseOffset.Length; i++)
            {
                m_Writer.Write(data.qwBaseOffset[i]);
            }
            m_Writer.Write(data.dwReserved_3);
        }

        /// <summary>
        /// Must be called before Open, because Open sizes hdrl and UpdateMovi writes strl only when
        /// m_HasVideo is set. Width and height go into strf, avih and vprp alike.
        /// </summary>
        public int AddVideoStream_H264(uint width, uint height, byte[] sps, byte[] pps)
        {
            m_strf_video.biSize = 40;//正常的 RGB 时40
            m_strf_video.biWidth = width;
            m_strf_video.biHeight = height;
            m_strf_video.biPlanes = 1;
            m_strf_video.biCompression = 0x34363248;
            m_strf_video.biSizeImage = 1;
            m_strf_video.biBitCount = 24;


            m_avih.dwWidth = width;
            m_avih.dwHeight = height;


            m_strh_video.fccHandler = "H264";
            // dwScale is left at 0 here; both Open overloads replace it with the duration in
            // milliseconds.
            m_strh_video.dwScale = 0;
            m_strh_video.left = m_strh_video.top = 0;
            m_strh_video.right = m_strh_video.bottom = 0;

            m_vprp_video.VideoFormatToken = 0;
            m_vprp_video.VideoStandard = 0;
            m_vprp_video.dwVerticalRefreshRate = 24;
            m_vprp_video.dwHTotalInT = width;
            m_vprp_video.dwVTotalInLines = height;
            m_vprp_video.dwFrameWidthInPixels = width;
            m_vprp_video.dwFrameHeightInLines = height;
            // Only the first FieldInfo entry is filled, matching nbFieldPerFrame = 1.
            m_vprp_video.dwFrameAspectRatio = 0x280011;
            m_vprp_video.nbFieldPerFrame = 1;
            m_vprp_video.FieldInfo[0].CompressedBMHeight = height;
            m_vprp_video.FieldInfo[0].CompressedBMWidth = width;
            m_vprp_video.FieldInfo[0].ValidBMHeight = height;
            m_vprp_video.FieldInfo[0].ValidBMWidth = width;


            m_HasVideo = true;
            return 0;
        }

        /// <summary>
        /// The format is fixed at 8000 Hz, mono, 8 bits, 1 byte per block. With dwSampleSize 1,
        /// dwLength in bytes equals the sample count. The arguments are not read.
        /// </summary>
        public int AddAudioStream_ULAW(int formattag, int samplespersec, int bitspersample, int channels)
        {
            m_HasAudio = true;
            m_strh_audio.dwScale = 1;
            m_strh_audio.dwRate = 8000;
            m_strh_audio.dwQuality = 0;
            m_strh_audio.dwSampleSize = 1;

            m_strf_audio.cb = 16;
            m_strf_audio.wFormatTag = 7;
            m_strf_audio.nChannels = 1;
            m_strf_audio.nSamplesPerSec = 8000;
            m_strf_audio.nAvgBytesPerSec = 8000;
            m_strf_audio.nBlockAlign = 1;
            m_strf_audio.wBitsPerSample = 8;

            m_HasAudio = true;
            return 0;
        }

        #region 成员变量

        //在没有音频数据时，最多忽略的视频帧数量
        private int MaxIgnoreAudio = 10;

        /// <summary>
        /// Number of video frames seen while audio is declared but still empty; compared against
        /// MaxIgnoreAudio.
        /// </summary>
        int m_IgnoreVideoCount;

        /// <summary>
        /// Limit in bytes on a RIFF's cb. A split happens when cb plus the next video frame reaches
        /// this value.
        /// </summary>
        int RiffMaxSize = 57374182;

        /// <summary>
        /// Set by the Add*Stream methods. m_HasAudio can be cleared again by CheckHasAudio.
        /// </summary>
        private bool m_HasVideo;
        private bool m_HasAudio;
        #endregion

        #region 公共方法



        /// <summary>
        /// Read only by Open(string), which turns it into dwScale in milliseconds. Open(Stream,
        /// ...) takes its duration as an argument instead.
        /// </summary>
        public TimeSpan Duration { get => m_Duration; set => m_Duration = value; }

        #endregion

        private TimeSpan m_Duration;
    }


}
