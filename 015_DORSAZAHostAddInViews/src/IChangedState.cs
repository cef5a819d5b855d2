/*
 * Streaming states, plus a read-only record of one change: the item, its locator and its new
 * state.
 */
using System;

namespace DORSAZA.HostAddInViews
{
    [Flags]
    public enum StreamingServerStates
    {
        /// <summary>
        /// Implicitly zero, so an unset state field reads as this.
        /// </summary>
        NothingSpecial,
        Opening,
        Buffering,
        Playing,
        Paused,
        Stopped,
        Forward,
        Backward,
        Ended,
        Error
    }
    public interface IChangedState
    {
        string ItemId { get; }
        string Mrl { get; }
        StreamingServerStates State { get; }

    };

}
