// Stand-in (stubs/Camera): the NVR's login CGI, "/Login.cgi", which a failover server probes before it backs the NVR
// up: the first line "0" says that the login (the credentials, when the NVR is started with User and Password) is
// accepted.
namespace Camera
{
    public sealed class NvrLoginCgi : CameraHandler
    {
        public override bool Accepts(CameraRequest request)
        {
            return request.Path == "/Login.cgi";
        }

        public override void Answer(CameraRequest request)
        {
            request.Reply(200, "0\n");
        }
    }
}
