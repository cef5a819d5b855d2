// Stand-in (stubs/SharpDX.DirectInput): a joystick opened on an attached DeviceInstance (see DirectInput.cs).
using System;
using System.Collections.Generic;

namespace SharpDX.DirectInput
{
    public enum JoystickOffset
    {
        X = 0,
        Y = 4,
        Z = 8,
        /// <summary>
        /// Button n is Buttons0 + n.
        /// </summary>
        Buttons0 = 48
    }

    public class JoystickState
    {
        /// <summary>
        /// Axes from 0 to 65535, 32767 in the middle.
        /// </summary>
        public int X { get; set; }
        public int Y { get; set; }
        public int Z { get; set; }
        public int[] Sliders { get; set; }
        public bool[] Buttons { get; set; }

        internal JoystickState Copy()
        {
            return new JoystickState { X = X, Y = Y, Z = Z, Sliders = (int[])Sliders.Clone(), Buttons = (bool[])Buttons.Clone() };
        }
    }

    public struct JoystickUpdate
    {
        public JoystickOffset Offset { get; set; }

        /// <summary>
        /// The axis position, or 128 for a button pressed and 0 for one released.
        /// </summary>
        public int Value { get; set; }
    }

    public class DeviceProperties
    {
        public string InstanceName { get; internal set; }

        /// <summary>
        /// How many changes are kept between two reads of the buffer; older ones are lost.
        /// </summary>
        public int BufferSize { get; set; }
    }

    public class Capabilities
    {
        public int ButtonCount { get; internal set; }
    }

    public class Joystick : IDisposable
    {
        private readonly DeviceInstance m_Device;
        private readonly Queue<JoystickUpdate> m_Buffer = new Queue<JoystickUpdate>();
        private JoystickState m_State;

        public Joystick(DirectInput directInput, Guid instanceGuid)
        {
            lock (DirectInput.Attached)
            {
                m_Device = DirectInput.Attached.Find(d => d.InstanceGuid == instanceGuid);
            }
            if (m_Device == null) throw new SharpDXException("DirectInput: no device " + instanceGuid);
            Properties = new DeviceProperties { InstanceName = m_Device.InstanceName };
            Capabilities = new Capabilities { ButtonCount = m_Device.State.Buttons.Length };
        }

        public DeviceProperties Properties { get; private set; }
        public Capabilities Capabilities { get; private set; }

        public void Acquire()
        {
            m_State = Read();
        }

        /// <summary>
        /// Reads the device: its state becomes the current one, and each axis and button that changed is buffered.
        /// </summary>
        public void Poll()
        {
            JoystickState state = Read();
            Change(JoystickOffset.X, m_State.X, state.X);
            Change(JoystickOffset.Y, m_State.Y, state.Y);
            Change(JoystickOffset.Z, m_State.Z, state.Z);
            for (int i = 0; i < state.Buttons.Length; i++)
            {
                Change(JoystickOffset.Buttons0 + i, m_State.Buttons[i] ? 128 : 0, state.Buttons[i] ? 128 : 0);
            }
            m_State = state;
        }

        public JoystickState GetCurrentState()
        {
            Read();
            return m_State.Copy();
        }

        public JoystickUpdate[] GetBufferedData()
        {
            Read();
            JoystickUpdate[] data = m_Buffer.ToArray();
            m_Buffer.Clear();
            return data;
        }

        public void Dispose()
        {
            m_State = null;
        }

        private JoystickState Read()
        {
            lock (DirectInput.Attached)
            {
                if (!DirectInput.Attached.Contains(m_Device)) throw new SharpDXException("DirectInput: input lost");
                return m_Device.State.Copy();
            }
        }

        private void Change(JoystickOffset offset, int before, int now)
        {
            if (before == now) return;
            m_Buffer.Enqueue(new JoystickUpdate { Offset = offset, Value = now });
            while (m_Buffer.Count > Properties.BufferSize) m_Buffer.Dequeue();
        }
    }
}
