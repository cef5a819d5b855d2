// Stand-in (stubs/Camera): the stream switch that the decoder sends for the live screens,
// "/OPTION:SET_PARAMETER&resolution=VGA" (or profile=2, or "video_source:PC&CH=3", or lines "name: value"): each
// name takes its value among the camera's settings.
using System;

namespace Camera
{
    public sealed class SetParameter : CameraHandler
    {
        public override bool Accepts(CameraRequest request)
        {
            return request.Path.StartsWith("/OPTION:SET_PARAMETER", StringComparison.Ordinal);
        }

        public override void Answer(CameraRequest request)
        {
            int ampersand = request.Target.IndexOf('&');
            if (ampersand < 0)
            {
                request.Reply(400, "");
                return;
            }
            foreach (string item in Uri.UnescapeDataString(request.Target.Substring(ampersand + 1)).Split('&', '\r', '\n'))
            {
                int separator = item.IndexOfAny(new[] { '=', ':' });
                if (separator > 0) CameraServer.Settings[item.Substring(0, separator).Trim()] = item.Substring(separator + 1).Trim();
            }
            request.Reply(200, "OK\n");
        }
    }
}
