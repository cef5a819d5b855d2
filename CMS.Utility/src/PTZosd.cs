namespace CMS.Utility
{
    /// <summary>
    /// The OSD of a PTZ camera in the live decoder: the colour kinds of get_SetRGBColor (Frame to BottomGradient) and
    /// the commands of get_SetLiveConfig (ShowText, ChangePosition, MarkResolution), the same numbers the live screens
    /// pass for an ordinary camera's OSD.
    /// </summary>
    public enum PTZosd
    {
        Frame = 0,
        Markstring = 1,
        TopGradient = 2,
        BottomGradient = 3,
        ShowText = 1,
        ChangePosition = 6,
        MarkResolution = 7
    }
}
