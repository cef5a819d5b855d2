namespace DraneFen.Protocol.RTP.Parse
{
    public enum StreamTypes
    {
        Video,
        Audio
    }
}
