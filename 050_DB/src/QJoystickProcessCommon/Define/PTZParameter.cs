/*
 * Carries one device's PTZ capabilities from DataBase's lookups to their callers. The
 * constructor's -1 ids, false flags and empty Type are what a caller sees when no device or group
 * was found.
 */
using CGICommand;
using System;
using System.Linq;
using System.Text;

namespace QJoystickProcessCommon.Define
{
    public class PTZParameter
    {
        public PTZParameter()
        {
            IsPTZ = false;
            IsMelbetraPTZ = false;
            CanZoom = false;
            DeivedID = -1;
            MappingID = -1;
            Type = "";
        }
        /// <summary>
        /// Set neither by the constructor nor by any DataBase lookup.
        /// </summary>
        public JoystickOPPTZSpeedData PTZSpeed { get; set; }
        public int DeivedID { get; set; }
        public bool IsMelbetraPTZ { get; set; }
        public bool IsMelbetraNPTZ { get; set; }
        public bool IsPTZ { get; set; }
        public bool CanZoom { get; set; }
       
        public string Type { get; set; }
        public int MappingID { get; set; }

        /// <summary>
        /// DeviceType and Channel are also left unset by the constructor. They keep the enum's
        /// default and 0 until CheckDeviceIDCanPTZFromSelections assigns them.
        /// </summary>
        public CGICommand.Define.DeviceTypes DeviceType { get; set; }
        public int Channel { get; set; }


        /// <summary>
        /// PTZSpeed and IsMelbetraNPTZ are left out of this text.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("DeivedID=" + DeivedID);
            sb.Append(" MappingID=" + MappingID);
            sb.Append(" Type=" + Type);
            sb.Append(" IsPTZ=" + IsPTZ);
            sb.Append(" IsMelbetraPTZ=" + IsMelbetraPTZ);
            sb.Append(" CanZoom=" + CanZoom);
            sb.Append(" DeviceType=" + DeviceType);
            sb.Append(" Channel=" + Channel);
            return sb.ToString();
        }
    }
}
