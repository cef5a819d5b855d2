namespace EagleEyesPlayback_Interop
{
    /// <summary>
    /// The player under the name that 033's playback tiles use.
    /// </summary>
    public class UserControl2 : UserControl1
    {
    }
}
