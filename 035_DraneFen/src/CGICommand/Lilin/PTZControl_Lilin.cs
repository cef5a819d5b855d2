using CGICommand.Define;

namespace CGICommand.Lilin
{
    /// <summary>
    /// 利凌 可見光 金採mini-球 6IPSX06
    /// </summary>
    public class PTZControl_Lilin:CGI,Joystick.IJoystickControl 
    {
        /// <summary>
        /// Auto-property with no validation; any DeviceTypes value, including an undefined one, is
        /// stored as given.
        /// </summary>
        public DeviceTypes DeviceType
        { get; set; }

        public bool IsEnableNVRReirect { get; set; }
    }
}
