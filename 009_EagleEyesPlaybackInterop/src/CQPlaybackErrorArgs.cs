/*
 * Defines routed event data that carries an SDK error code together with an untyped extra value.
 */
using System;
using System.Windows;

namespace EagleEyesPlayback_Interop
{
    public class CQPlaybackErrorArgs : RoutedEventArgs
    {
        public CQPlaybackErrorArgs(RoutedEvent routedEvent) : base(routedEvent)
        {
        }

        public SDK.ErrorCodes ErrorCode { get; set; }

        public Object Param { get; set; }
    }
}
