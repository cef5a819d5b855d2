// Stand-in (stubs/SharpDX.DirectInput) for SharpDX.DirectInput, which no registry serves: DirectInput's joysticks with
// the members 049 JoystickProcess uses. There is no input hardware here: a joystick is a DeviceInstance put in
// DirectInput.Attached (by a test or a program driving it), whose State the driver sets; a Joystick made on it reads
// that State when polled, buffers the changes of its axes and buttons, and fails once the device is taken out.
using System;
using System.Collections.Generic;

namespace SharpDX.DirectInput
{
    public enum DeviceType
    {
        Joystick = 4
    }

    public enum DeviceEnumerationFlags
    {
        AllDevices = 0
    }

    public class DeviceInstance
    {
        /// <summary>
        /// A device named instanceName with buttonCount buttons, its stick and slider at rest in the middle.
        /// </summary>
        public DeviceInstance(string instanceName, int buttonCount)
        {
            InstanceGuid = Guid.NewGuid();
            InstanceName = instanceName;
            State = new JoystickState { X = 32767, Y = 32767, Z = 32767, Sliders = new[] { 32767, 32767 }, Buttons = new bool[buttonCount] };
        }

        public Guid InstanceGuid { get; private set; }
        public string InstanceName { get; private set; }

        /// <summary>
        /// The device's axes and buttons as they are now.
        /// </summary>
        public JoystickState State { get; private set; }
    }

    public class DirectInput : IDisposable
    {
        /// <summary>
        /// The joysticks plugged in.
        /// </summary>
        public static readonly List<DeviceInstance> Attached = new List<DeviceInstance>();

        public IList<DeviceInstance> GetDevices(DeviceType deviceType, DeviceEnumerationFlags flags)
        {
            lock (Attached)
            {
                return new List<DeviceInstance>(Attached);
            }
        }

        public void Dispose()
        {
        }
    }
}
