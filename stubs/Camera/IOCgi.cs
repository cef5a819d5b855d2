// Stand-in (stubs/Camera): the IO CGI, "IO.cgi?action=set&command=output&number=1&value=1" sets alarm output 1; any
// action answers the output's state as "output1=1".
namespace Camera
{
    public sealed class IOCgi : CameraHandler
    {
        public override bool Accepts(CameraRequest request)
        {
            return request.Path == "/cgi-bin/user/IO.cgi";
        }

        public override void Answer(CameraRequest request)
        {
            string name = request.Query["command"] + request.Query["number"];
            if (request.Query["action"] == "set") CameraServer.Settings[name] = request.Query["value"];
            request.Reply(200, name + "=" + CameraServer.Settings.GetOrAdd(name, "0") + "\n");
        }
    }
}
