namespace CGICommand
{
    /// <summary>
    /// The PTZ speeds of a joystick operation, carried by QJoystickProcessCommon's PTZParameter.
    /// </summary>
    public class JoystickOPPTZSpeedData
    {
    }
}
