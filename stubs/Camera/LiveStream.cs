// Stand-in (stubs/Camera): the live stream that the decoder controls ask for on their connection, an RTSP DESCRIBE of
// the stream's path with the user's credentials (the camera has refused wrong ones before a handler is asked). It
// answers 200 and keeps the connection until the decoder closes it; no media is sent.
namespace Camera
{
    public sealed class LiveStream : CameraHandler
    {
        public override bool Accepts(CameraRequest request)
        {
            return request.Method == "DESCRIBE";
        }

        public override void Answer(CameraRequest request)
        {
            string sequence;
            request.Reply(200, "", "CSeq: " + (request.Headers.TryGetValue("CSeq", out sequence) ? sequence : "1"));
            while (request.Reader.ReadLine() != null) { }
        }
    }
}
