// Stand-in (stubs/Camera): the login CGI, which the live screens probe for the covert (cover) setting; they read the
// line "Supervisor-Covert-Unlock=ON" or "=OFF".
namespace Camera
{
    public sealed class LoginCgi : CameraHandler
    {
        public override bool Accepts(CameraRequest request)
        {
            return request.Path == "/cgi-bin/guest/Login.cgi";
        }

        public override void Answer(CameraRequest request)
        {
            request.Reply(200, "Supervisor-Covert-Unlock=" + CameraServer.Settings.GetOrAdd("Supervisor-Covert-Unlock", "OFF") + "\n");
        }
    }
}
