// Stand-in (stubs/Camera): the PTZ CGI "PTZ.cgi". action=query&info=ptz_limit answers the limits "PanLLimit=...",
// PanRLimit, TiltULimit, TiltDLimit, ZoomWLimit, ZoomTLimit (settings of those names); info=location the position
// "LocationP=...", LocationT, LocationZ; action=set&Mode=4|5|6&info=location&LocationP|T|Z=n moves one axis there;
// action=goto&preset_name=X moves to the position stored with preset X (see Preset.cgi); action=joystick&move=p,t,z
// keeps the joystick's speeds as the setting "move". Each line is "name=value".
using System.Collections.Specialized;
using System.Text;

namespace Camera
{
    public sealed class PTZCgi : PtzHandler
    {
        private static readonly string[] Limits = { "PanLLimit", "PanRLimit", "TiltULimit", "TiltDLimit", "ZoomWLimit", "ZoomTLimit" };
        private static readonly string[] Location = { "LocationP", "LocationT", "LocationZ" };

        public PTZCgi() : base("/cgi-bin/user/PTZ.cgi") { }

        protected override int Answer(NameValueCollection query, StringBuilder reply)
        {
            switch (query["action"] + " " + query["info"])
            {
                case "query ptz_limit":
                    foreach (string name in Limits) reply.Append(name).Append('=').Append(Setting(name, "0")).Append('\n');
                    return 200;
                case "query location":
                    foreach (string name in Location) reply.Append(name).Append('=').Append(Setting(name, "0")).Append('\n');
                    return 200;
                case "set location":
                    int mode, pos;
                    if (!int.TryParse(query["Mode"], out mode) || mode < 4 || mode > 6 || !int.TryParse(query[Location[mode - 4]], out pos)) return 400;
                    CameraServer.Settings[Location[mode - 4]] = pos.ToString();
                    break;
                case "goto ":
                    string preset = PresetCgi.Find(query["preset_name"]);
                    if (preset == null) return 404;
                    string[] values = Setting(preset + ".Location", "0,0,0").Split(',');
                    for (int i = 0; i < Location.Length; i++) CameraServer.Settings[Location[i]] = values[i];
                    break;
                case "joystick ":
                    if (query["move"] == null || query["move"].Split(',').Length != 3) return 400;
                    CameraServer.Settings["move"] = query["move"];
                    break;
                default:
                    return 400;
            }
            reply.Append("OK\n");
            return 200;
        }
    }
}
