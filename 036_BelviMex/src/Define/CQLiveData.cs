/*
 * Holds the stream address that UserControl1 opens when assigned as LiveData.
 */
using System;

namespace BelviMex.Define
{
    public class CQLiveData
    {
        public String RTSP { get; set; }
        public CQLiveData() { }
    }
}
