// Stand-in (stubs/Camera): the camera's image settings, as the settings tool (062's CQCGI) gets and sets them.
// DVR.cgi (POST form or query): action=avk&command=get&channel=N answers "DVR.Device.CHN.ItemList=a;b;...;" and one
// line "DVR.Device.CHN.a=value" per item; action=avk&command=set&channel=N&name=a&value=v sets one;
// action=ezum&command=set&channel=N&code=C&value=v sets the Ezum item of command C. Capability.cgi
// action=ezum&channel=N answers the Ezum groups and items: "Ezum.CHN.items=G;0,...", "Ezum.CHN.G.items=I;0,..." and
// per item "Ezum.CHN.G.I.C.Type.value=choices" (List "Name;0,...") or "=min:max" (Bar). Values are the settings
// "DVR.Device.CHN.a" and "Ezum.CHN.C" (0 until set); the item list is the setting "DVR.Device.CHN.ItemList", by default
// the 25 settings of the fullest camera (so a Name=Value on the command line makes a camera of 1, 10, 14 or 24).
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Text;

namespace Camera
{
    public sealed class ImageSettingCgi : CameraHandler
    {
        private const string Items = "IRTurnOnLevel;IRControl;IRExtendTime;IRIntensity;Denoise;Denoise2D;FixShutter;SlowShutter;ExposureValue;XarinaFocusMode;XarinaBrightness;Contrast;XarinaColorSaturation;Hue;XarinaShapness;XarinaWhiteBalance;WDR;Defog;DisplayOSD;VideoSystem;Flip;Mirror;AngleOfView;Reboot;ResetDefault;";

        // Group.Item.Command.Type=choices of the Ezum items.
        private static readonly string[] Ezum =
        {
            "Day&Night.Mode.DNMode.List=Auto;0,Color;1,B/W;2", "Day&Night.Day To Night.DayToNight.Bar=0:100",
            "Day&Night.Night To Day.NightToDay.Bar=0:100", "Day&Night.Day Night Delay Time.DNDelay.Bar=0:60",
            "Optical.Fix Shutter.FixShutter.List=Auto;0,1/60;1,1/120;2,1/250;3", "Color.AWB.AWB.List=Auto;0,Indoor;1,Outdoor;2",
            "Image Enhance.Back Light.BackLight.List=Off;0,BLC;1,HLC;2", "Image Enhance.BLC.BLC.List=Off;0,On;1",
            "Image Enhance.HLC.HLC.List=Off;0,On;1",
        };

        public override bool Accepts(CameraRequest request)
        {
            return request.Path == "/cgi-bin/supervisor/DVR.cgi" || request.Path == "/cgi-bin/nobody/Capability.cgi";
        }

        public override void Answer(CameraRequest request)
        {
            NameValueCollection query = request.Query;
            string device = "DVR.Device.CH" + query["channel"] + ".", ezum = "Ezum.CH" + query["channel"] + ".";
            StringBuilder reply = new StringBuilder();
            switch (request.Path.Substring(request.Path.LastIndexOf('/') + 1) + " " + query["action"] + " " + query["command"])
            {
                case "DVR.cgi avk get":
                    string items = Setting(device + "ItemList", Items);
                    reply.Append(device).Append("ItemList=").Append(items).Append('\n');
                    foreach (string item in items.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                        reply.Append(device).Append(item).Append('=').Append(Setting(device + item, "0")).Append('\n');
                    break;
                case "DVR.cgi avk set":
                case "DVR.cgi ezum set":
                    string name = query["action"] == "avk" ? device + query["name"] : ezum + query["code"];
                    int value;
                    if (name.EndsWith(".") || !int.TryParse(query["value"], out value))
                    {
                        request.Reply(400, "");
                        return;
                    }
                    CameraServer.Settings[name] = value.ToString();
                    reply.Append(name).Append('=').Append(value).Append('\n');
                    break;
                case "Capability.cgi ezum ":
                    var groups = Ezum.GroupBy(e => e.Substring(0, e.IndexOf('.')));
                    reply.Append(ezum).Append("items=").Append(string.Join(",", groups.Select((g, i) => g.Key + ";" + i))).Append('\n');
                    foreach (var group in groups)
                    {
                        string[][] parts = group.Select(e => e.Split('.', '=')).ToArray();
                        reply.Append(ezum).Append(group.Key).Append(".items=").Append(string.Join(",", parts.Select((p, i) => p[1] + ";" + i))).Append('\n');
                        foreach (string[] p in parts)
                            reply.Append(ezum).Append(string.Join(".", p.Take(4))).Append('.').Append(Setting(ezum + p[2], "0")).Append('=').Append(p[4]).Append('\n');
                    }
                    break;
                default:
                    request.Reply(400, "");
                    return;
            }
            request.Reply(200, reply.ToString());
        }

        private static string Setting(string name, string value)
        {
            return CameraServer.Settings.GetOrAdd(name, value);
        }
    }
}
