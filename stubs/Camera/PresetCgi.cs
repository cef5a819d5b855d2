// Stand-in (stubs/Camera): the named presets, "Preset.cgi". action=join&name=X stores the current position
// (LocationP, LocationT, LocationZ) as preset X under the next free number; action=del&no=N removes preset N;
// action=list answers one line "PresetN=X" per preset. The presets are the settings "PresetN" (the name) and
// "PresetN.Location" ("p,t,z").
using System.Collections.Specialized;
using System.Linq;
using System.Text;

namespace Camera
{
    public sealed class PresetCgi : PtzHandler
    {
        public PresetCgi() : base("/cgi-bin/supervisor/Preset.cgi") { }

        protected override int Answer(NameValueCollection query, StringBuilder reply)
        {
            switch (query["action"])
            {
                case "list":
                    foreach (int no in Numbers()) reply.Append("Preset").Append(no).Append('=').Append(CameraServer.Settings["Preset" + no]).Append('\n');
                    return 200;
                case "join":
                    if (string.IsNullOrEmpty(query["name"])) return 400;
                    int next = Numbers().DefaultIfEmpty(0).Max() + 1;
                    CameraServer.Settings["Preset" + next + ".Location"] = Setting("LocationP", "0") + "," + Setting("LocationT", "0") + "," + Setting("LocationZ", "0");
                    CameraServer.Settings["Preset" + next] = query["name"];
                    break;
                case "del":
                    string name;
                    if (!CameraServer.Settings.TryRemove("Preset" + query["no"], out name)) return 404;
                    CameraServer.Settings.TryRemove("Preset" + query["no"] + ".Location", out name);
                    break;
                default:
                    return 400;
            }
            reply.Append("OK\n");
            return 200;
        }

        /// <summary>
        /// The setting of the preset named name ("PresetN"), or null.
        /// </summary>
        public static string Find(string name)
        {
            return Numbers().Select(no => "Preset" + no).FirstOrDefault(key => CameraServer.Settings[key] == name);
        }

        private static int[] Numbers()
        {
            int no = 0;
            return CameraServer.Settings.Keys.Where(key => key.StartsWith("Preset") && int.TryParse(key.Substring(6), out no)).Select(key => int.Parse(key.Substring(6))).OrderBy(n => n).ToArray();
        }
    }
}
