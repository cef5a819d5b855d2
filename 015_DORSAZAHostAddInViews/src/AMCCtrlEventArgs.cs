/*
 * Abstract, cancelable event payloads: information text with or without a Uid, and mouse input as
 * integer button plus X and Y.
 */
using System.ComponentModel;

namespace DORSAZA.HostAddInViews
{
    public abstract class InfoByUserEventArgs : CancelEventArgs
    {
        public abstract int Uid { get; }
        public abstract string Info { get; }
    }
    public abstract class InfoEventArgs : CancelEventArgs
    {
        public abstract string Info { get; }
    }
    public abstract class MouseEventArgs : CancelEventArgs
    {
        public abstract int Button { get; }
        public abstract int X { get; }
        public abstract int Y { get; }
    }
}
