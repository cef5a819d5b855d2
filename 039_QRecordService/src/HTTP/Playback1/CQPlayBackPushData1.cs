using System.Collections.Generic;

namespace QRecordService.HTTP.Playback1
{
    /// <summary>
    /// What a playback session sends: a message (sent as XML while no stream is open) and the streams it plays.
    /// </summary>
    public class CQPlayBackPushData1
    {
        public class CQMessage
        {
            public int ID { get; set; }
            public string Info { get; set; }
        }

        public CQMessage Message { get; set; }
        public List<CQPlaybackMediaData1> MediaDatas { get; set; }

        public CQPlayBackPushData1()
        {
            Message = new CQMessage();
        }
    }
}
