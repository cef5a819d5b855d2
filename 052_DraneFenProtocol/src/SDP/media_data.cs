namespace DraneFen.Protocol.SDP
{
    /// <summary>
    /// An SDP media description ("m=" line); its types are the media names.
    /// </summary>
    public class media_data
    {
        public enum types
        {
            video,
            audio,
            application
        }
    }
}
