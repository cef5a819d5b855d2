using System;

namespace JalbeRen.AVI
{
    public partial class CQAVIReader
    {
        /// <summary>
        /// The file duration, which the AVI headers give in whole seconds.
        /// </summary>
        TimeSpan IJalbeRenReader.Duration
        {
            get { return TimeSpan.FromSeconds(m_Duration); }
        }
    }
}
