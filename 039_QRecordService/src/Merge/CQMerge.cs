/*
 * Abstract forward-only Stream base for merged backup output. Subclasses prepare the output in Set
 * and then serve it through Read, using the shared buffers and range list declared here.
 */
using System;
using System.Collections.Generic;
using System.IO;

using JalbeRen;
namespace QRecordService.Merge
{
    public abstract class CQMerge : Stream
    {
        public abstract bool Set(string playfilemanager, int streamkey, List<CQBackupTimeRange> ranges, out DateTime actual_begin, out DateTime actual_end);

        public CQMerge()
        {

            this.m_Ranges = new List<CQBackupData>();
            this.m_VideoBuf = new MemoryStream();
            this.m_Buffer = new MemoryStream();
        }

        protected long m_FileSize;

        public bool IsNoRecordData { get; set; }

        protected DateTime m_BeginDateTime;
        protected DateTime m_EndDateTime;

        protected List<CQBackupData> m_Ranges;

        /// <summary>
        /// Holds one video sample fetched from the merge reader before it is copied into m_Buffer.
        /// </summary>
        protected MemoryStream m_VideoBuf;

        /// <summary>
        /// Bytes produced but not yet returned by Read. They carry over between calls.
        /// </summary>
        protected MemoryStream m_Buffer;


        protected CQBackupData m_CurrentFile;

        protected bool m_IsEnd;

        protected int m_Index;


    }
}
