/*
 * Pairs one NVR source record with a next-open time, which a new instance sets to
 * DateTime.MaxValue, later than any other time.
 */
using System;
using QRTSPProxyComponent.Command;

namespace QRTSPProxyComponent
{
    public class CQParam_NVR
    {
        public CQRTSPPorxyParam_NVRData Data
        {
            get;
            set;
        }
        public CQParam_NVR(CQRTSPPorxyParam_NVRData data)
        {
            Data = data;
            NextOpenTime = DateTime.MaxValue;
        }
        public DateTime NextOpenTime
        {
            get;
            set;
        }
    }

}
