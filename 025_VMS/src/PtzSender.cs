using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using CGICommand.MELBETRA;
using RenbeVik;
using WPF_QDCCST.Define;
using PTZControls = CGICommand.MELBETRA.PTZControl.PTZControls;

namespace VMS
{
    /// <summary>
    /// One camera's commands, sent in order from the camera's own worker thread: a CGI call may block up to its time-out,
    /// and the stop of a released arrow must follow its move. PTZ, presets, alarm output through 035's PTZControl; the
    /// IR LED level through 062's CQCGI. On the new PTZ version the arrows drive the camera as the joystick does
    /// (PTZ.cgi move=pan,tilt,zoom), else they send the serial commands of PTZControl's table.
    /// </summary>
    public class PtzSender
    {
        /// <summary>
        /// Each arrow's joystick speeds, pan (left negative) and tilt (up positive), at the joystick's full deflection.
        /// </summary>
        private static readonly Dictionary<PTZControls, int[]> JoystickMoves = new Dictionary<PTZControls, int[]>
        {
            { PTZControls.LeftUp, new[] { -100, 75 } }, { PTZControls.Up, new[] { 0, 75 } }, { PTZControls.RightUp, new[] { 100, 75 } },
            { PTZControls.Left, new[] { -100, 0 } }, { PTZControls.Right, new[] { 100, 0 } },
            { PTZControls.LeftDown, new[] { -100, -75 } }, { PTZControls.Down, new[] { 0, -75 } }, { PTZControls.RightDown, new[] { 100, -75 } },
        };

        private readonly BlockingCollection<Action> m_Queue = new BlockingCollection<Action>();
        private readonly PTZControl m_Ptz = new PTZControl();
        private readonly CQCGI m_Image = new CQCGI();

        public int DeviceId { get; private set; }

        /// <summary>
        /// The camera is on the new PTZ version (joystick moves, sliders and named presets).
        /// </summary>
        public bool NewVersion { get; set; }

        public PtzSender(PtzDevice device)
        {
            DeviceId = device.DeviceId;
            SetDevice(device);
            new Thread(Work) { IsBackground = true, Name = "PTZ " + DeviceId }.Start();
        }

        private void Work()
        {
            foreach (Action action in m_Queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("CMS PTZ " + DeviceId + " " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Queues a call on the camera's PTZControl.
        /// </summary>
        public void Post(Action<PTZControl> action)
        {
            m_Queue.Add(() => action(m_Ptz));
        }

        /// <summary>
        /// The camera's address and account, from the commands queued after this on.
        /// </summary>
        public void SetDevice(PtzDevice device)
        {
            Post(c =>
            {
                c.IP = device.IP;
                c.Port = device.Port;
                c.Account = device.Account;
                c.Password = device.Password;
                m_Image.Device = new CQDevice { IP = device.IP, Port = device.Port, Account = device.Account, Password = device.Password, Channel = device.Channel };
            });
        }

        /// <summary>
        /// An arrow pressed: the move in its direction, until Stop.
        /// </summary>
        public void Move(PTZControls arrow)
        {
            if (NewVersion)
            {
                int[] speeds = JoystickMoves[arrow];
                Post(c => c.Joystick_PanTiltZoom(speeds[0], speeds[1], 0));
            }
            else
            {
                Post(c => c.Control(arrow));
            }
        }

        public void Stop()
        {
            if (NewVersion) Post(c => c.Joystick_PanTiltZoom(0, 0, 0));
            else Post(c => c.Control(PTZControls.Stop));
        }

        /// <summary>
        /// A one-shot command of the table (auto pan, focus, zoom, auto tracking).
        /// </summary>
        public void Send(PTZControls control)
        {
            Post(c => c.Control(control));
        }

        /// <summary>
        /// The preset of that name (new version, Preset.cgi's list) or number 1 to 16 (the table's).
        /// </summary>
        public void GotoPreset(string preset)
        {
            if (NewVersion) Post(c => c.GotoPreset(preset));
            else Post(c => c.Josytick_GotoPreset(int.Parse(preset)));
        }

        /// <summary>
        /// Alarm output 1 on or off (IO.cgi).
        /// </summary>
        public void SetAlarmOut(bool on)
        {
            Post(c =>
            {
                string reply = "";
                c.HTTP_Get(c.BuildUri("cgi-bin/user/IO.cgi"), "action=set&command=output&number=1&value=" + (on ? 1 : 0), ref reply);
            });
        }

        /// <summary>
        /// Reads the IR LED level (IRIntensityCtrl of the image settings); done gets it on the camera's thread.
        /// </summary>
        public void ReadIRLevel(Action<int> done)
        {
            Post(c =>
            {
                Dictionary<string, string> settings;
                string level;
                if (m_Image.GetDCCSList(out settings) && settings.TryGetValue("IRIntensityCtrl", out level))
                    done(int.Parse(level));
            });
        }

        public void SetIRLevel(int level)
        {
            Post(c => m_Image.SetIRlevel(level));
        }

        /// <summary>
        /// Reads the pan/tilt limits, the position and the named presets; done gets them on the camera's thread.
        /// </summary>
        public void ReadState(Action<PtzState> done)
        {
            Post(c =>
            {
                c.InitPTZLocationControl();
                string position = "", presets = "";
                c.GetPTZPos(ref position);
                c.GetPreset(ref presets);
                done(new PtzState(DeviceId, c, position, presets));
            });
        }

        /// <summary>
        /// Ends the worker once the commands queued are sent.
        /// </summary>
        public void Close()
        {
            m_Queue.CompleteAdding();
        }
    }

    /// <summary>
    /// What a camera on the new PTZ version reported: its pan and tilt limits and position, its presets' names.
    /// </summary>
    public class PtzState
    {
        public int DeviceId { get; private set; }
        public int PanLeft { get; private set; }
        public int PanRight { get; private set; }
        public int TiltUp { get; private set; }
        public int TiltDown { get; private set; }
        public int Pan { get; private set; }
        public int Tilt { get; private set; }
        public List<string> Presets { get; private set; }

        /// <summary>
        /// The limits as PTZControl read them, the position from "LocationP=..", "LocationT=.." lines and the presets
        /// from "PresetN=name" lines.
        /// </summary>
        public PtzState(int deviceId, PTZControl ptz, string position, string presets)
        {
            DeviceId = deviceId;
            PanLeft = ptz.LimitPanLeft;
            PanRight = ptz.LimitPanRight;
            TiltUp = ptz.LimitTiltUp;
            TiltDown = ptz.LimitTiltDown;
            int pan = 0, tilt = 0;
            ptz.GetItemValue(position, "LocationP", ref pan);
            ptz.GetItemValue(position, "LocationT", ref tilt);
            Pan = pan;
            Tilt = tilt;
            Presets = new List<string>();
            foreach (string line in presets.Split('\n'))
            {
                int equals = line.IndexOf('=');
                if (line.StartsWith("Preset") && equals > 0)
                    Presets.Add(line.Substring(equals + 1).Trim());
            }
        }
    }
}
