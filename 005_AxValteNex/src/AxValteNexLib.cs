namespace AxValteNex
{
    /// <summary>
    /// A plain data holder. The constructor copies both arguments into public fields without
    /// checks, so a null info stays null and any int, including a negative one, is kept as given.
    /// </summary>
    public class _IAMCCtrlEvents_OnLiveInfoEvent
    {
        public int uid;
        public string info;

        public _IAMCCtrlEvents_OnLiveInfoEvent(int uid, string info)
        {
            this.uid = uid;
            this.info = info;
        }
    }

    /// <summary>
    /// Carries only an info string and has no uid field, so handlers for this event can't tell
    /// entries apart by uid the way live-info and playback-info handlers can.
    /// </summary>
    public class _IAMCCtrlEvents_OnDownloadInfoEvent
    {
        public string info;

        public _IAMCCtrlEvents_OnDownloadInfoEvent(string info)
        {
            this.info = info;
        }
    }

    /// <summary>
    /// Same layout as the live-info holder, but the two are separate types, so a handler written
    /// for one can't be attached to the other's delegate.
    /// </summary>
    public class _IAMCCtrlEvents_OnPlaybackInfoEvent
    {
        public int uid;
        public string info;

        public _IAMCCtrlEvents_OnPlaybackInfoEvent(int uid, string info)
        {
            this.uid = uid;
            this.info = info;
        }
    }

    /// <summary>
    /// Holds three ints taken straight from the constructor. The left-button and right-button
    /// holders below share this exact layout and argument order.
    /// </summary>
    public class _IAMCCtrlEvents_OnMouseMoveEvent
    {
        public int nButton;
        public int fx;
        public int fy;

        /// <summary>
        /// All three parameters are int, so passing them in the wrong order still compiles and
        /// silently stores swapped values.
        /// </summary>
        public _IAMCCtrlEvents_OnMouseMoveEvent(int nButton, int fx, int fy)
        {
            this.nButton = nButton;
            this.fx = fx;
            this.fy = fy;
        }
    }

    /// <summary>
    /// Same nButton, fx, fy layout as the move holder, with each value stored unchanged.
    /// </summary>
    public class _IAMCCtrlEvents_OnLButtonDownEvent
    {
        public int nButton;
        public int fx;
        public int fy;

        public _IAMCCtrlEvents_OnLButtonDownEvent(int nButton, int fx, int fy)
        {
            this.nButton = nButton;
            this.fx = fx;
            this.fy = fy;
        }
    }

    public class _IAMCCtrlEvents_OnLButtonDblClkEvent
    {
        public int nButton;
        public int fx;
        public int fy;

        public _IAMCCtrlEvents_OnLButtonDblClkEvent(int nButton, int fx, int fy)
        {
            this.nButton = nButton;
            this.fx = fx;
            this.fy = fy;
        }
    }

    /// <summary>
    /// Same three int fields, set in the order nButton, fx, fy.
    /// </summary>
    public class _IAMCCtrlEvents_OnLButtonUpEvent
    {
        public int nButton;
        public int fx;
        public int fy;

        public _IAMCCtrlEvents_OnLButtonUpEvent(int nButton, int fx, int fy)
        {
            this.nButton = nButton;
            this.fx = fx;
            this.fy = fy;
        }
    }

    /// <summary>
    /// Holds a single status int, stored as given. Nothing here limits its range.
    /// </summary>
    public class _IAMCCtrlEvents_OnOcxReadyEvent
    {
        public int status;

        public _IAMCCtrlEvents_OnOcxReadyEvent(int status)
        {
            this.status = status;
        }
    }

    /// <summary>
    /// The fields are public and writable, so if one instance is handed to several handlers, later
    /// handlers read whatever an earlier handler changed.
    /// </summary>
    public class _IAMCCtrlEvents_OnEventInfoEvent
    {
        public int uid;
        public string info;

        public _IAMCCtrlEvents_OnEventInfoEvent(int uid, string info)
        {
            this.uid = uid;
            this.info = info;
        }
    }

    /// <summary>
    /// Same uid-and-info layout as the event-info holder. The types stay distinct, so their
    /// delegates can't share handlers.
    /// </summary>
    public class _IAMCCtrlEvents_OnDevEventInfoEvent
    {
        public int uid;
        public string info;

        public _IAMCCtrlEvents_OnDevEventInfoEvent(int uid, string info)
        {
            this.uid = uid;
            this.info = info;
        }
    }

    /// <summary>
    /// The right-button holders mirror the left-button ones field for field.
    /// </summary>
    public class _IAMCCtrlEvents_OnRButtonDownEvent
    {
        public int nButton;
        public int fx;
        public int fy;

        public _IAMCCtrlEvents_OnRButtonDownEvent(int nButton, int fx, int fy)
        {
            this.nButton = nButton;
            this.fx = fx;
            this.fy = fy;
        }
    }

    public class _IAMCCtrlEvents_OnRButtonDblClkEvent
    {
        public int nButton;
        public int fx;
        public int fy;

        public _IAMCCtrlEvents_OnRButtonDblClkEvent(int nButton, int fx, int fy)
        {
            this.nButton = nButton;
            this.fx = fx;
            this.fy = fy;
        }
    }

    public class _IAMCCtrlEvents_OnRButtonUpEvent
    {
        public int nButton;
        public int fx;
        public int fy;

        public _IAMCCtrlEvents_OnRButtonUpEvent(int nButton, int fx, int fy)
        {
            this.nButton = nButton;
            this.fx = fx;
            this.fy = fy;
        }
    }

    /// <summary>
    /// Has the same three fields as the move holder plus nHoverCH, which the constructor takes as
    /// its fourth argument.
    /// </summary>
    public class _IAMCCtrlEvents_OnMouseHoverEvent
    {
        public int nButton;
        public int fx;
        public int fy;
        public int nHoverCH;

        public _IAMCCtrlEvents_OnMouseHoverEvent(int nButton, int fx, int fy, int nHoverCH)
        {
            this.nButton = nButton;
            this.fx = fx;
            this.fy = fy;
            this.nHoverCH = nHoverCH;
        }
    }

    /// <summary>
    /// Unlike the other holders, the fields here are named theUid and theInfo. Code that reads them
    /// by name must use these names for this type and for the real-time holder.
    /// </summary>
    public class _IAMCCtrlEvents_OnNattInfoEvent
    {
        public int theUid;
        public string theInfo;

        public _IAMCCtrlEvents_OnNattInfoEvent(int theUid, string theInfo)
        {
            this.theUid = theUid;
            this.theInfo = theInfo;
        }
    }

    /// <summary>
    /// Uses the same theUid and theInfo names as the holder above, and the constructor stores both
    /// without change.
    /// </summary>
    public class _IAMCCtrlEvents_OnRealTimeInfoEvent
    {
        public int theUid;
        public string theInfo;

        public _IAMCCtrlEvents_OnRealTimeInfoEvent(int theUid, string theInfo)
        {
            this.theUid = theUid;
            this.theInfo = theInfo;
        }
    }

    /// <summary>
    /// Each delegate takes a sender object plus one holder instance. None of the holder classes
    /// derives from EventArgs, so handlers receive the specific holder type directly rather than
    /// through a shared base.
    /// </summary>
    public delegate void _IAMCCtrlEvents_OnDevEventInfoEventHandler(object sender, _IAMCCtrlEvents_OnDevEventInfoEvent e);
    public delegate void _IAMCCtrlEvents_OnDownloadInfoEventHandler(object sender, _IAMCCtrlEvents_OnDownloadInfoEvent e);
    public delegate void _IAMCCtrlEvents_OnEventInfoEventHandler(object sender, _IAMCCtrlEvents_OnEventInfoEvent e);
    public delegate void _IAMCCtrlEvents_OnLButtonDblClkEventHandler(object sender, _IAMCCtrlEvents_OnLButtonDblClkEvent e);
    public delegate void _IAMCCtrlEvents_OnLButtonDownEventHandler(object sender, _IAMCCtrlEvents_OnLButtonDownEvent e);
    public delegate void _IAMCCtrlEvents_OnLButtonUpEventHandler(object sender, _IAMCCtrlEvents_OnLButtonUpEvent e);
    public delegate void _IAMCCtrlEvents_OnLiveInfoEventHandler(object sender, _IAMCCtrlEvents_OnLiveInfoEvent e);
    public delegate void _IAMCCtrlEvents_OnMouseHoverEventHandler(object sender, _IAMCCtrlEvents_OnMouseHoverEvent e);
    public delegate void _IAMCCtrlEvents_OnMouseMoveEventHandler(object sender, _IAMCCtrlEvents_OnMouseMoveEvent e);
    public delegate void _IAMCCtrlEvents_OnNattInfoEventHandler(object sender, _IAMCCtrlEvents_OnNattInfoEvent e);
    public delegate void _IAMCCtrlEvents_OnOcxReadyEventHandler(object sender, _IAMCCtrlEvents_OnOcxReadyEvent e);
    public delegate void _IAMCCtrlEvents_OnPlaybackInfoEventHandler(object sender, _IAMCCtrlEvents_OnPlaybackInfoEvent e);
    public delegate void _IAMCCtrlEvents_OnRButtonDblClkEventHandler(object sender, _IAMCCtrlEvents_OnRButtonDblClkEvent e);
    public delegate void _IAMCCtrlEvents_OnRButtonDownEventHandler(object sender, _IAMCCtrlEvents_OnRButtonDownEvent e);
    public delegate void _IAMCCtrlEvents_OnRButtonUpEventHandler(object sender, _IAMCCtrlEvents_OnRButtonUpEvent e);
    /// <summary>
    /// The real-time delegate pairs with the theUid/theInfo holder, so its handlers read those
    /// field names.
    /// </summary>
    public delegate void _IAMCCtrlEvents_OnRealTimeInfoEventHandler(object sender, _IAMCCtrlEvents_OnRealTimeInfoEvent e);
}
