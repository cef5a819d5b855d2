/*
 * Wraps an IChangedState; the recorder and streaming-server interfaces both use it.
 */
using System.ComponentModel;

namespace DORSAZA.HostAddInViews
{
    
    public abstract class StreamingStateChangedEventArgs : CancelEventArgs
    {
        public abstract IChangedState ChangedState { get; }
    }
}
