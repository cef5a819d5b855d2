/*
 * Opens a RIFF file with a BinaryReader and walks its chunks, recording each one's tag, data
 * position and size so a subclass can seek straight to the chunks it needs. ParseList starts at
 * the reader's current position, so a caller must first move past the outer 12-byte RIFF header,
 * and Close releases the reader.
 */
using System;
using System.IO;
using System.Collections.Generic;
// RIFF文件格式,交互式多媒体文件格式的总称.主要应用于AVI.WAV格式和DirectX系统的音视频格式.
// RIFF文件的格式,类似IFF但不完全相同。包括标准格式的影视,声音和静止图像。为支持今后的扩展,又提出LIST格式
// RIFF-WAVE文件的格式：RIFF,(WAVE)格式块,(ACAC)格式信息块,(data)数据块
// RIFF（Resource Interchange File Format）是多媒体文件的一种文件格式

namespace JalbeRen.Riff
{
    /// <summary>
    /// Pos is the stream position just after a chunk's header, which is where its data or LIST
    /// content starts.
    /// </summary>
    public class CQParseRiffData
    {
        public CQParseRiffData(string tag, long pos, long size)
        {
            this.Tag = tag;
            this.Pos = pos;
            this.Size = size;
        }

        /// <summary>
        /// Gets or sets Pos
        /// </summary>
        public long Pos { get; set; }

        /// <summary>
        /// Gets or sets Size
        /// </summary>
        public long Size { get; set; }

        /// <summary>
        /// Gets or sets Tag
        /// </summary>
        public string Tag { get; set; }

        public override string ToString()
        {
            return string.Format("Tag:{0}, Pos={1}, Size={2}", Tag, Pos, Size);
        }
    }

    public class CQRiffReader
    {
        protected BinaryReader m_Reader;
        /// <summary>
        /// Not created by Open; it is meant to receive the map that ParseList builds.
        /// </summary>
        protected List<CQParseRiffData> m_TotalMap;
       
        /// <summary>
        /// File.OpenRead throws if the file cannot be opened, so a normal return is always true.
        /// </summary>
        public virtual bool Open(string name)
        {
            bool Results = true;
            m_Reader = new BinaryReader(File.OpenRead(name));
            return Results;            
        }

        public virtual bool Close()
        {
            bool Results = true;
            if (m_Reader != null)
            {
                m_Reader.Close();
                m_Reader = null;
            }
            return Results;
        }

        /// <summary>
        /// Records top-level entries only: a LIST is logged under its type and skipped as a whole,
        /// not entered.
        /// </summary>
        protected bool ParseList(long max, out List<CQParseRiffData> map)
        {
            bool Results = true;
            map = new List<CQParseRiffData>();            
            while (m_Reader.BaseStream.Position < max - sizeof(UInt32))
            {
                // Reads 12 bytes to test for a LIST header. A short read near the end makes
                // FromByte return null, and control falls through to the plain-chunk path.
                byte[] reads = m_Reader.ReadBytes(12);
                CQRIFF_Header header = CQRIFF_Header.FromByte(reads);
                if (header != null && header.Name == "LIST")
                {
                    // A LIST size includes its 4-byte type, so a size below 4 cannot be valid and
                    // parsing stops.
                    if (header.Size < 4)
                    {
                        break;
                    }

                    //Skip LIST
                    map.Add(new CQParseRiffData(header.Type, m_Reader.BaseStream.Position, header.Size));
                    // Position is 12 bytes past the LIST start, and size counts the type, so
                    // adding size-4 lands on the next entry. For example, a LIST at 12 with size
                    // 100 ends at 12+8+100=120.
                    m_Reader.BaseStream.Position = m_Reader.BaseStream.Position + header.Size - 4;
                    continue;
                }
                else
                {

                    // Steps back over the 12 bytes just read so the same bytes can be read again
                    // as an 8-byte chunk header.
                    m_Reader.BaseStream.Seek(-reads.Length, SeekOrigin.Current);
                    var chunk = CQRIFF_Chunk.FromByte(m_Reader.ReadBytes(8));
                    if (chunk == null || chunk.Size < 0)
                    {
                        break;
                    }
                    // Chunk data is word-aligned, so an odd size skips one pad byte: a size of 15
                    // advances 16 bytes.
                    map.Add(new CQParseRiffData(chunk.Name, m_Reader.BaseStream.Position, chunk.Size));

                    //Skip Other Tag
                    m_Reader.BaseStream.Position = m_Reader.BaseStream.Position + chunk.Size + (chunk.Size % 2);
                }

             

            }

            return Results;
        }   
    }
}
