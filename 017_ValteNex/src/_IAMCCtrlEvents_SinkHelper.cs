/*
 * Receives calls on the _IAMCCtrlEvents interface and forwards each one, with its arguments
 * unchanged, to the delegate field of the same event name. Every field starts null in the
 * constructor. Because the fields are public and the constructor is internal, code in the same
 * assembly creates the sink and assigns handlers to it. A call that arrives while its field is
 * null has no effect.
 */
using System.Runtime.InteropServices;

namespace ValteNex
{
#pragma warning disable 1591

    /// <summary>
    /// ClassInterfaceType.None stops the runtime from generating a class interface, so COM clients
    /// reach this object only through the interfaces it implements, here _IAMCCtrlEvents; FHidden
    /// marks the type as hidden in an exported type library.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    public sealed class _IAMCCtrlEvents_SinkHelper : _IAMCCtrlEvents
    {
        /// <summary>
        /// Each field holds a single handler or a multicast delegate. Assigning a new delegate
        /// replaces earlier handlers, while combining with += keeps them and invokes them in order.
        /// </summary>
        public _IAMCCtrlEvents_OnLiveInfoEventHandler
            m_OnLiveInfoDelegate;

        public _IAMCCtrlEvents_OnDownloadInfoEventHandler
            m_OnDownloadInfoDelegate;

        public _IAMCCtrlEvents_OnPlaybackInfoEventHandler
            m_OnPlaybackInfoDelegate;

        public _IAMCCtrlEvents_OnMouseMoveEventHandler
            m_OnMouseMoveDelegate;

        public _IAMCCtrlEvents_OnLButtonDownEventHandler
            m_OnLButtonDownDelegate;

        public _IAMCCtrlEvents_OnLButtonDblClkEventHandler
            m_OnLButtonDblClkDelegate;

        public _IAMCCtrlEvents_OnLButtonUpEventHandler
            m_OnLButtonUpDelegate;

        public _IAMCCtrlEvents_OnOcxReadyEventHandler
            m_OnOcxReadyDelegate;

        public _IAMCCtrlEvents_OnEventInfoEventHandler
            m_OnEventInfoDelegate;

        public _IAMCCtrlEvents_OnDevEventInfoEventHandler
            m_OnDevEventInfoDelegate;

        public _IAMCCtrlEvents_OnRButtonDownEventHandler
            m_OnRButtonDownDelegate;

        public _IAMCCtrlEvents_OnRButtonDblClkEventHandler
            m_OnRButtonDblClkDelegate;

        public _IAMCCtrlEvents_OnRButtonUpEventHandler
            m_OnRButtonUpDelegate;

        public _IAMCCtrlEvents_OnMouseHoverEventHandler
            m_OnMouseHoverDelegate;

        public _IAMCCtrlEvents_OnNattInfoEventHandler
            m_OnNattInfoDelegate;

        public _IAMCCtrlEvents_OnRealTimeInfoEventHandler
            m_OnRealTimeInfoDelegate;

        /// <summary>
        /// Holds an int that the constructor sets to zero; no method here reads or changes it.
        /// </summary>
        public int m_dwCookie;

        /// <summary>
        /// Only code inside the assembly can construct a sink. All handlers start empty, so nothing
        /// is forwarded until a field is assigned.
        /// </summary>
        internal _IAMCCtrlEvents_SinkHelper()
        {
            m_dwCookie = 0;
            m_OnLiveInfoDelegate = null;
            m_OnDownloadInfoDelegate = null;
            m_OnPlaybackInfoDelegate = null;
            m_OnMouseMoveDelegate = null;
            m_OnLButtonDownDelegate = null;
            m_OnLButtonDblClkDelegate = null;
            m_OnLButtonUpDelegate = null;
            m_OnOcxReadyDelegate = null;
            m_OnEventInfoDelegate = null;
            m_OnDevEventInfoDelegate = null;
            m_OnRButtonDownDelegate = null;
            m_OnRButtonDblClkDelegate = null;
            m_OnRButtonUpDelegate = null;
            m_OnMouseHoverDelegate = null;
            m_OnNattInfoDelegate = null;
            m_OnRealTimeInfoDelegate = null;
        }

        public void OnLiveInfo(int nCh, string nInfo)
        {
            // With this check, an event that arrives before a handler is assigned, or after the
            // field is set back to null, is ignored instead of throwing NullReferenceException.
            if (m_OnLiveInfoDelegate != null)
                m_OnLiveInfoDelegate(nCh, nInfo);
        }

        public void OnDownloadInfo(string lpszInfo)
        {
            if (m_OnDownloadInfoDelegate != null)
                m_OnDownloadInfoDelegate(lpszInfo);
        }

        public void OnPlaybackInfo(int nCh, string lpszInfo)
        {
            if (m_OnPlaybackInfoDelegate != null)
                m_OnPlaybackInfoDelegate(nCh, lpszInfo);
        }

        /// <summary>
        /// Channel and coordinates pass straight to the handler; no clipping or conversion happens
        /// here.
        /// </summary>
        public void OnMouseMove(int nCh, int nX, int nY)
        {
            if (m_OnMouseMoveDelegate != null)
                m_OnMouseMoveDelegate(nCh, nX, nY);
        }

        public void OnLButtonDown(int nCh, int nX, int nY)
        {
            if (m_OnLButtonDownDelegate != null)
                m_OnLButtonDownDelegate(nCh, nX, nY);
        }

        public void OnLButtonDblClk(int nCh, int nX, int nY)
        {
            if (m_OnLButtonDblClkDelegate != null)
                m_OnLButtonDblClkDelegate(nCh, nX, nY);
        }

        public void OnLButtonUp(int nCh, int nX, int nY)
        {
            if (m_OnLButtonUpDelegate != null)
                m_OnLButtonUpDelegate(nCh, nX, nY);
        }

        /// <summary>
        /// This event carries only the channel number.
        /// </summary>
        public void OnOcxReady(int nCh)
        {
            if (m_OnOcxReadyDelegate != null)
                m_OnOcxReadyDelegate(nCh);
        }

        public void OnEventInfo(int nCh, string nInfo)
        {
            if (m_OnEventInfoDelegate != null)
                m_OnEventInfoDelegate(nCh, nInfo);
        }

        public void OnDevEventInfo(int nCh, string nInfo)
        {
            if (m_OnDevEventInfoDelegate != null)
                m_OnDevEventInfoDelegate(nCh, nInfo);
        }

        public void OnRButtonDown(int nCh, int nX, int nY)
        {
            if (m_OnRButtonDownDelegate != null)
                m_OnRButtonDownDelegate(nCh, nX, nY);
        }

        public void OnRButtonDblClk(int nCh, int nX, int nY)
        {
            if (m_OnRButtonDblClkDelegate != null)
                m_OnRButtonDblClkDelegate(nCh, nX, nY);
        }

        public void OnRButtonUp(int nCh, int nX, int nY)
        {
            if (m_OnRButtonUpDelegate != null)
                m_OnRButtonUpDelegate(nCh, nX, nY);
        }

        /// <summary>
        /// Hover is the one mouse event with a fourth argument, nFlags, which is forwarded as
        /// received.
        /// </summary>
        public void OnMouseHover(int nCh, int nX, int nY, int nFlags)
        {
            if (m_OnMouseHoverDelegate != null)
                m_OnMouseHoverDelegate(nCh, nX, nY, nFlags);
        }

        /// <summary>
        /// The first argument here is nConnected rather than a channel number; it is still passed
        /// through untouched.
        /// </summary>
        public void OnNattInfo(int nConnected, string nInfo)
        {
            if (m_OnNattInfoDelegate != null)
                m_OnNattInfoDelegate(nConnected, nInfo);
        }

        /// <summary>
        /// Follows the same forward-if-assigned pattern as the other string events, so a null nInfo
        /// reaches the handler as null.
        /// </summary>
        public void OnRealTimeInfo(int nCh, string nInfo)
        {
            if (m_OnRealTimeInfoDelegate != null)
                m_OnRealTimeInfoDelegate(nCh, nInfo);
        }
    }
}
