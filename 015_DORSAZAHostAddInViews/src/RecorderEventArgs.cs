/*
 * Cancelable payloads: one carries a recorder exception, the other a recorder state as an integer.
 */
using System.ComponentModel;
namespace DORSAZA.HostAddInViews
{
    public abstract class RecorderExceptionEventArgs : CancelEventArgs
    {
        public abstract System.Exception ExceptionObject { get; }
    }
    public abstract class RecorderStateEventArgs : CancelEventArgs
    {
        public abstract int State { get; }
    }
}
