namespace QRecordService.HTTP
{
    /// <summary>
    /// A command of a playback client (sent as XML): play, suspend, resume or seek a stream (ID, SubID), with the
    /// direction and whether only key frames are wanted.
    /// </summary>
    public class CQPlayBackCommand
    {
        public enum Orientations
        {
            Forward,
            Rewind
        }

        public enum CommandTypes
        {
            Play,
            Suspend,
            Resume,
            Seek
        }

        public CommandTypes CommandType { get; set; }
        public int ID { get; set; }
        public int SubID { get; set; }
        /// <summary>The time to seek to, as DateTime.TryParse reads it.</summary>
        public string SeekTime { get; set; }
        public bool IsOnlyKeyFrame { get; set; }
        public Orientations Orientation { get; set; }
    }
}
