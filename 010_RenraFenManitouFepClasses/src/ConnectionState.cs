/*
 * Named states, with Idle as zero and each later name one higher.
 */
namespace RenraFen.Manitou.FepClasses
{
    public enum ConnectionState
    {
        Idle = 0,
        Failed,
        Up,
        Down,
        Error,
        Established,
        Listening
    }
}
