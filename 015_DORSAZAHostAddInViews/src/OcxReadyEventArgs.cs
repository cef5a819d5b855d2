/*
 * Cancelable payload for OnOcxReady, exposing an integer Status.
 */
using System.ComponentModel;

namespace DORSAZA.HostAddInViews
{
    public abstract class OcxReadyEventArgs : CancelEventArgs
    {
        public abstract int Status { get; }
    }
}
