/*
 * Places a camera by integer X and Y with a double Angle; a new instance has all three at zero.
 */
using System;

namespace EventMonitorCommon.Define
{
    public class CameraData
    {
        public int X
        {
            get;
            set;
        }

        public int Y
        {
            get;
            set;
        }

        public Double Angle
        {
            get;
            set;
        }

        public CameraData() { }
    }
         
}
