using System;
using System.Collections.Generic;
using QRecordUIDB.Define;

namespace QRecordService.HTTP.Playback1
{
    /// <summary>
    /// One played stream of a playback session: the recordings of camera ID, stream SubID, from the TIME argument on.
    /// </summary>
    public class CQPlaybackMediaData1 : CQGetRecordFile
    {
        public int ID { get; set; }
        public int SubID { get; set; }

        public void Open(CameraData camera, int streamkey, Dictionary<string, string> args)
        {
            ID = camera.IPData.Key;
            SubID = streamkey;
            DateTime time = DateTime.MinValue;
            if (args.ContainsKey("TIME"))
            {
                DateTime.TryParse(args["TIME"], out time);
            }
            Open(camera, time);
        }
    }
}
