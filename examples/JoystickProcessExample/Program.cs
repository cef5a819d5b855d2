// Example of JoystickProcess (049), doing the part of its host program, which is not in the repository: a joystick
// steers the PTZ camera given on the command line. The joystick is the DirectInput stand-in's: each line of standard
// input moves its stick to "X Y Z" (0 to 65535, 32767 in the middle; Z zooms) for half a second. The example polls it
// every 50 ms through QJoystickManager and sends the stick's moves to a MELBETRA PTZControl for the camera (Set and
// SetZoom); when standard input ends the stick returns to the middle, which stops the camera.
using System;
using System.Threading;
using CGICommand.MELBETRA;
using JoystickProcess;
using JoystickProcess.Control;
using SharpDX.DirectInput;

class Program
{
    static int Main(string[] args)
    {
        if (args.Length != 2 && args.Length != 4)
        {
            Console.Error.WriteLine("usage: JoystickProcessExample.exe IP PORT [ACCOUNT PASSWORD] < stick positions");
            return 1;
        }
        PTZControl ptz = new PTZControl { IP = args[0], Port = int.Parse(args[1]) };
        if (args.Length == 4)
        {
            ptz.Account = args[2];
            ptz.Password = args[3];
        }
        ptz.InitPTZLocationControl();
        Console.WriteLine("Pan {0}..{1}, tilt {2}..{3}, zoom {4}..{5}", ptz.LimitPanLeft, ptz.LimitPanRight, ptz.LimitTiltUp, ptz.LimitTiltDown, ptz.ZoomMin, ptz.ZoomMax);

        DeviceInstance stick = new DeviceInstance("Joystick", 12);
        DirectInput.Attached.Add(stick);
        QJoystickManager manager = new QJoystickManager();
        manager.OnNewCreate += () =>
        {
            foreach (QJoystick_Control control in manager.JoystickList) control.JoystickControl = ptz;
        };
        // The QJoystick takes the stick's position when it is made as its middle: make it before the stick moves.
        manager.Update();
        bool ended = false;
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] xyz = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (xyz.Length != 3) continue;
                stick.State.X = int.Parse(xyz[0]);
                stick.State.Y = int.Parse(xyz[1]);
                stick.State.Z = int.Parse(xyz[2]);
                Thread.Sleep(500);
            }
            stick.State.X = stick.State.Y = stick.State.Z = 32767;
            Thread.Sleep(500);
            ended = true;
        }) { IsBackground = true }.Start();

        while (!ended)
        {
            manager.Update();
            foreach (QJoystick_Control control in manager.JoystickList)
            {
                control.Set();
                control.SetZoom();
            }
            Thread.Sleep(50);
        }
        return manager.DeviceSatae == QJoystickManager.DeviceSataes.Normal ? 0 : 1;
    }
}
