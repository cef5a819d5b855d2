using System.Collections.Generic;

namespace CGICommand.Joystick
{
    /// <summary>
    /// A device that a joystick steers: its limits and speed tables, graded moves and stops, zoom, focus, auto pan,
    /// presets, cruises and sequences. Every command returns false when it could not be sent.
    /// </summary>
    public interface IJoystickControl
    {
        int LimitPanLeft { get; set; }
        int LimitPanRight { get; set; }
        int LimitTiltUp { get; set; }
        int LimitTiltDown { get; set; }
        int ZoomMin { get; set; }
        int ZoomMax { get; set; }
        Dictionary<int, int> PanSpeedTable { get; set; }
        Dictionary<int, int> TiltSpeedTable { get; set; }

        bool Joystick_Left(int speed);
        bool Joystick_Right(int speed);
        bool Joystick_Up(int speed);
        bool Joystick_Down(int speed);
        bool Joystick_LeftUp(int pan_speed, int titlt_speed);
        bool Joystick_LeftDwon(int pan_speed, int titlt_speed);
        bool Joystick_RightUp(int pan_speed, int titlt_speed);
        bool Joystick_RightDwon(int pan_speed, int titlt_speed);
        bool Joystick_PanStop();
        bool Joystick_TiltStop();
        bool Joystick_PanTiltStop();
        bool Joystick_PanTiltZoom(int pan_speed, int tilt_speed, int zoom_speed);
        bool Josytick_ZoomIn(int speed);
        bool Josytick_ZoomOut(int speed);
        bool Josytick_ZoomStop();
        bool Josytick_AutoFocus();
        bool Josytick_NearFcous();
        bool Josytick_FarFcous();
        bool Josytick_AutoPan();
        bool Josytick_SetPreset(int index);
        bool Josytick_GotoPreset(int index);
        bool Josytick_Cruise_Start(int index);
        bool Josytick_Cruise_StartRecord(int index);
        bool Josytick_Cruise_StopRecord(int index);
        bool Josytick_Sequence_Start(int index);
        bool Josytick_Sequence_Stop(int index);

        /// <summary>
        /// The speed for pos of range on a scale from min_speed to max_speed.
        /// </summary>
        bool CalacSpeed(double pos, double range, double max_speed, double min_speed, out double speed);
    }
}
