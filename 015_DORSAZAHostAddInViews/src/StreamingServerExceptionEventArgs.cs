/*
 * Cancelable payload carrying the exception for StreamingServerException handlers.
 */
using System.ComponentModel;

namespace DORSAZA.HostAddInViews
{
    public abstract class StreamingServerExceptionEventArgs : CancelEventArgs
    {
        public abstract System.Exception ExceptionObject { get; }
    }
}
