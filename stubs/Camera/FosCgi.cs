// Stand-in (stubs/Camera): the NVR's failover CGIs. "GetFOS.cgi?IP=..&Port=.." answers the cameras that the NVR hands
// its failover server (the setting Cameras, a comma list of device ids) as XML, a list of CQFosData_Camera;
// "SetFOS.cgi?IP=..&Port=..&FOS_Source_ID=..&Name=.." makes that server the NVR's failover target (the setting FOS,
// "IP:Port:FOS_Source_ID:Name"); "ClearFOS.cgi?IP=..&Port=.." drops the target when it is that server, else answers
// 404.
using System;
using System.Text;

namespace Camera
{
    public sealed class FosCgi : CameraHandler
    {
        public override bool Accepts(CameraRequest request)
        {
            return request.Path == "/GetFOS.cgi" || request.Path == "/SetFOS.cgi" || request.Path == "/ClearFOS.cgi";
        }

        public override void Answer(CameraRequest request)
        {
            string target = request.Query["IP"] + ":" + request.Query["Port"] + ":";
            string fos;
            switch (request.Path)
            {
                case "/GetFOS.cgi":
                    StringBuilder xml = new StringBuilder("<?xml version=\"1.0\"?>\n<ArrayOfCQFosData_Camera>");
                    foreach (string id in CameraServer.Settings.GetOrAdd("Cameras", "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                        xml.Append("<CQFosData_Camera><DeviceID>").Append(int.Parse(id)).Append("</DeviceID><Streams /></CQFosData_Camera>");
                    request.Reply(200, xml.Append("</ArrayOfCQFosData_Camera>\n").ToString(), "Content-Type: text/xml");
                    break;
                case "/SetFOS.cgi":
                    CameraServer.Settings["FOS"] = target + request.Query["FOS_Source_ID"] + ":" + request.Query["Name"];
                    request.Reply(200, "");
                    break;
                default:
                    bool held = CameraServer.Settings.TryGetValue("FOS", out fos) && fos.StartsWith(target, StringComparison.Ordinal);
                    if (held) CameraServer.Settings.TryRemove("FOS", out fos);
                    request.Reply(held ? 200 : 404, "");
                    break;
            }
        }
    }
}
