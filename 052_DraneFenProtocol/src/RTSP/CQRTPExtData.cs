/*
 * Groups a key-frame stream and an extension stream with a timestamp; the constructor creates both
 * streams empty, and Dispose releases them and leaves both properties null.
 */
using System;
using System.IO;


namespace DraneFen.Protocol.RTSP
{
  public   class CQRTPExtData:IDisposable
    {
      public CQRTPExtData()
      {
          KeyFrame = new MemoryStream();
          Ext = new MemoryStream();
      }
      public MemoryStream KeyFrame
      {
          get;
          set;
      }
      public System.DateTime Time 
      {
          get;
          set;
      }
      public MemoryStream Ext
      {
          get;
          set;
      }

      /// <summary>
      /// Each stream is released and then set to null, so a second Dispose call skips both blocks
      /// instead of touching released streams.
      /// </summary>
      public void Dispose()
      {
          if (Ext != null)
          {
              Ext.Close();
              Ext.Dispose();
              Ext = null;
          }
          if (KeyFrame != null)
          {
              KeyFrame.Close();
              KeyFrame.Dispose();
              KeyFrame = null;

          }
      }
    }
}
