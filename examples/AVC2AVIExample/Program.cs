// Example of AVC2AVI_Interop: converts raw H.264 (.avc) files into one AVI through AVITest.exe, or through
// AVITest_OSD.exe with an overlay text in the top right corner, printing the progress.
// Usage: AVC2AVIExample OUTPUT.avi INPUT.avc... [-osd TEXT]
using System;
using System.IO;
using System.Linq;
using AVC2AVI_Interop;

class Program
{
    static int Main(string[] args)
    {
        int osd = Array.IndexOf(args, "-osd");
        CQAVITestODS data = new CQAVITestODS { OutputAVI = Path.GetFullPath(args[0]) };
        data.AVCs.AddRange(args.Skip(1).Take((osd < 0 ? args.Length : osd) - 1).Select(Path.GetFullPath));
        AVC2AVI avc2avi = new AVC2AVI();
        avc2avi.OnProgress += progress => { Console.WriteLine("{0}%", progress); return true; };
        bool done;
        if (osd < 0)
        {
            done = avc2avi.TransfomeAVI_NoOSD(data, null, TimeSpan.FromMinutes(10));
        }
        else
        {
            data.OSDs.Add(new OSDData { OSD = args[osd + 1], Pos = 2 });
            done = avc2avi.TransfomeAVI_OSD(data, null, TimeSpan.FromMinutes(10));
        }
        Console.WriteLine(done ? "Done: " + data.OutputAVI : "Timed out");
        return done ? 0 : 1;
    }
}
