/*
 * Receives callbacks from the video decoder's COM event interface and relays each one to the
 * owning AxVideoDecoderObj. Every handler packs its arguments into a matching event-argument
 * object and passes it to the parent's corresponding RaiseOn method, with the parent as sender, so
 * subscribers see the control rather than this relay as the source. The only state is the parent
 * reference fixed at construction, so each instance serves exactly one parent.
 */
namespace AxVideoDecoderLib 
{
	using System.Runtime.InteropServices;

	//==============================================
	// Event multicast class for VideoDecoderObj
	[ClassInterface(ClassInterfaceType.None)]
	public class AxVideoDecoderObjEventMulticaster : VideoDecoderLib._IVideoDecoderObjEvents
	{
		/// <summary>
		/// Set once by the constructor and read by every handler; if it is null, the first callback
		/// throws NullReferenceException.
		/// </summary>
		private AxVideoDecoderObj	parent;

		public AxVideoDecoderObjEventMulticaster(AxVideoDecoderObj parent) 
		{
			this.parent	= parent;
		}

		//-----------------------------------------
		// Event delegation functions
		
		public virtual void		OnLiveInfo(int theUid, string theInfo) 
		{
			// The uid and text pass through unchanged; the NAT and real-time info handlers below
			// follow the same pattern.
			_IVideoDecoderObjEvents_OnLiveInfoEvent e = 
				new _IVideoDecoderObjEvents_OnLiveInfoEvent(theUid, theInfo);
			parent.RaiseOnOnLiveInfo(parent, e);
		}

		/// <summary>
		/// The button code and coordinates are forwarded as received, with no conversion or
		/// filtering; the other mouse handlers do the same.
		/// </summary>
		public virtual void		OnLButtonDown(int theButton, int theXPos, int theYPos) 
		{
			_IVideoDecoderObjEvents_OnLButtonDownEvent e = 
				new _IVideoDecoderObjEvents_OnLButtonDownEvent(theButton, theXPos, theYPos);
			parent.RaiseOnOnLButtonDown(parent, e);
		}

		public virtual void		OnLButtonDblClk(int theButton, int theXPos, int theYPos) 
		{
			_IVideoDecoderObjEvents_OnLButtonDblClkEvent e = 
				new _IVideoDecoderObjEvents_OnLButtonDblClkEvent(theButton, theXPos, theYPos);
			parent.RaiseOnOnLButtonDblClk(parent, e);
		}

		public virtual void		OnLButtonUp(int theButton, int theXPos, int theYPos) 
		{
			_IVideoDecoderObjEvents_OnLButtonUpEvent e = 
				new _IVideoDecoderObjEvents_OnLButtonUpEvent(theButton, theXPos, theYPos);
			parent.RaiseOnOnLButtonUp(parent, e);
		}

		public virtual void		OnMouseMove(int theButton, int theXPos, int theYPos) 
		{
			_IVideoDecoderObjEvents_OnMouseMoveEvent e = 
				new _IVideoDecoderObjEvents_OnMouseMoveEvent(theButton, theXPos, theYPos);
			parent.RaiseOnOnMouseMove(parent, e);
		}

		public virtual void		OnRButtonDown(int theButton, int theXPos, int theYPos) 
		{
			_IVideoDecoderObjEvents_OnRButtonDownEvent e = 
				new _IVideoDecoderObjEvents_OnRButtonDownEvent(theButton, theXPos, theYPos);
			parent.RaiseOnOnRButtonDown(parent, e);
		}

		public virtual void		OnRButtonDblClk(int theButton, int theXPos, int theYPos) 
		{
			_IVideoDecoderObjEvents_OnRButtonDblClkEvent e = 
				new _IVideoDecoderObjEvents_OnRButtonDblClkEvent(theButton, theXPos, theYPos);
			parent.RaiseOnOnRButtonDblClk(parent, e);
		}

		public virtual void		OnRButtonUp(int theButton, int theXPos, int theYPos) 
		{
			_IVideoDecoderObjEvents_OnRButtonUpEvent e = 
				new _IVideoDecoderObjEvents_OnRButtonUpEvent(theButton, theXPos, theYPos);
			parent.RaiseOnOnRButtonUp(parent, e);
		}

		public virtual void		OnNattInfo(int theUid, string theInfo) 
		{
			_IVideoDecoderObjEvents_OnNattInfoEvent e = 
				new _IVideoDecoderObjEvents_OnNattInfoEvent(theUid, theInfo);
			parent.RaiseOnOnNattInfo(parent, e);
		}

		/// <summary>
		/// As a class implementing the interface, it must provide a handler for every interface
		/// member.
		/// </summary>
		public virtual void		OnRealTimeInfo(int theUid, string theInfo) 
		{
			_IVideoDecoderObjEvents_OnRealTimeInfoEvent e = 
				new _IVideoDecoderObjEvents_OnRealTimeInfoEvent(theUid, theInfo);
			parent.RaiseOnOnRealTimeInfo(parent, e);
		}
	}
}
