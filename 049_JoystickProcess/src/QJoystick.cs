/*
 * Wraps one DirectInput joystick, turning its raw axis readings into dead-zoned direction and
 * speed values and its buffered button changes into events. The constructor acquires the device
 * and records the starting axis positions. Each Update call polls the device and compares the full
 * button array with the previous snapshot. It recomputes X, Y and Z only when their raw value
 * moved, then drains the device buffer to raise per-button down and up events. Update reports
 * failure by returning the caught exception instead of throwing it, and Clear resets only the stop
 * flag and the Last pan, tilt and zoom values.
 */
using System.Collections.Generic;
using SharpDX.DirectInput;
using System.Xml.Serialization;

namespace JoystickProcess
{
    public class QJoystick
    {
        public delegate void ButtonDownDelegate(JoystickOffset data);

        public delegate void ButtonUpDelegate(JoystickOffset data);

        public delegate void ButtonStateChangeDelegate();

        public enum Directions
        {
            None, Right, Left, Up, Down, Min, Max
        }

        public event ButtonDownDelegate OnButtonDown;

        public event ButtonUpDelegate OnButtonUp;

        public event ButtonStateChangeDelegate OnButtonStateChange;

        /// <summary>
        /// Set to true by the constructor and by Clear; Update never changes it.
        /// </summary>
        public bool IsStop
        {
            get;
            set;
        }

        public int ID
        {
            get;
            set;
        }

        // 按鍵總數
        public int ButtonCount
        {
            get;
            set;
        }

        public string InstanceName
        {
            get;
            set;
        }

        /// <summary>
        /// The device is acquired here, so construction throws if DirectInput cannot acquire it.
        /// The starting AbsPos values come from this first state read, and directions are only
        /// computed when a position changes, so an axis already off-centre at construction reports
        /// None until it next moves.
        /// </summary>
        public QJoystick(Joystick joystick, int id)
        {
            ButtonStates = new List<bool>();
            InstanceName = joystick.Properties.InstanceName;
            ID = id;
            IsStop = true;
            // 給實際運作對象(這類別抽象化)
            m_Joystick = joystick;
            //允许数据进入缓冲区等待进入程序 / set allow data to flow into buffer awaiting program access
            m_Joystick.Properties.BufferSize = 8; // only 1 required, but allow some buffer (small memory usage)
            //开启監聽 / Acquire the device  
            m_Joystick.Acquire();

            JoystickState state = m_Joystick.GetCurrentState();
            // 起始位點
            AbsPosX = state.X;
            AbsPosY = state.Y;
            AbsPosZ = state.Z;
            // 起始方向
            CenterH = 2000;
            CenterV = 2000;
            CenterZ = 6000;
            LastPanSpeed = LastTiltSpeed = LastZoomSpeed = 0;
            LastZoomDirection = Directions.None;
            LastPanDirection = LastTiltDirection = Directions.None;
            ButtonCount = m_Joystick.Capabilities.ButtonCount;
        }

        /// <summary>
        /// Current positions, speeds, directions and the button snapshot are left as they are.
        /// </summary>
        public void Clear()
        {
            IsStop = true;
            LastPanSpeed = LastTiltSpeed = LastZoomSpeed = 0;
            LastZoomDirection = Directions.None;
            LastPanDirection = LastTiltDirection = Directions.None;
        }

        /// <summary>
        /// Holds the previous Update's button array and is replaced wholesale on every call. It
        /// starts empty, so the first Update counts as a change whenever the device reports any
        /// buttons.
        /// </summary>
        public List<bool> ButtonStates { get; set; }

        /// <summary>
        /// Returns null on success or the exception that stopped the update. A failure while
        /// reading state or in the state-change handler is captured, and buffered updates collected
        /// before it are still dispatched. A Poll failure or a throwing down/up handler skips the
        /// rest of the update and is also traced.
        /// </summary>
        public System.Exception Update(bool raisebuttonevent = true)
        {
            System.Exception excpetion = null;
            try
            {
                List<JoystickUpdate> updates = new List<JoystickUpdate>();
                // 請求資料(dinput 需要透過主動的請求獲得資料)
                m_Joystick.Poll();
                JoystickUpdate[] datas = null;
                try
                {
                    JoystickState state = m_Joystick.GetCurrentState();

                    // 新的按鈕狀態檢查是否改變
                    bool changed = false;
                    // A length mismatch, including the empty initial list, counts as a change
                    // without comparing any elements.
                    if (ButtonStates.Count != state.Buttons.Length)
                    {
                        changed = true;
                        ButtonStates.Clear();
                        ButtonStates.AddRange(state.Buttons);
                    }
                    else
                    {
                        // Only the first Capabilities.ButtonCount entries are compared, so
                        // differences beyond that count raise no event, although the whole array
                        // is still copied below.
                        for (int i = 0; i < m_Joystick.Capabilities.ButtonCount; i++)
                        {
                            bool newstate = state.Buttons[i];
                            bool oldstate = ButtonStates[i];
                            if (oldstate != newstate)
                            {
                                changed = true;
                                break;
                            }
                        }
                        ButtonStates.Clear();
                        ButtonStates.AddRange(state.Buttons);
                    }
                    if (changed && ButtonStates.Count > 0)
                    {
                        if (OnButtonStateChange != null) OnButtonStateChange();
                    }

                    // 取出絕對座標
                    if (AbsPosX != state.X)
                    {
                        AbsPosX = state.X;
                        int speed = 0;
                        Directions tmpDirection = Directions.None;
                        // For example, with CenterH at 2000, X = 20767 gives Left with speed
                        // 10000, X = 40000 gives Right with speed 5232 (40000 − 34768), and any
                        // value from 30767 to 34768 gives None with speed 0.
                        if (state.X < 32767 - CenterH)
                        {
                            speed = (32767 - CenterH) - state.X;
                            tmpDirection = Directions.Left;
                        }
                        else if (state.X > 32768 + CenterH)
                        {
                            speed = state.X - (32768 + CenterH);
                            tmpDirection = Directions.Right;
                        }
                        DirectionX = tmpDirection;
                        SpeedX = speed;
                    }

                    if (AbsPosY != state.Y)
                    {
                        AbsPosY = state.Y;
                        Directions tmpDirection = Directions.None;
                        int speed = 0;
                        // Unlike X, the Y bounds are inclusive, so Y = 30767 yields Up with speed
                        // 0 rather than None.
                        if (state.Y <= 32767 - CenterV)
                        {
                            speed = (32767 - CenterV) - state.Y;
                            tmpDirection = Directions.Up;
                        }
                        else if (state.Y >= 32768 + CenterV)
                        {
                            speed = state.Y - (32768 + CenterV);
                            tmpDirection = Directions.Down;
                        }
                        DirectionY = tmpDirection;
                        SpeedY = speed;
                    }
                    // Z handling is virtual so that a subclass can replace it, and it runs before
                    // the buffer is drained.
                    Axis_Z(state);
                    // 舊的資料(輸出變化量)
                    datas = m_Joystick.GetBufferedData();
                    if (datas != null)
                    {
                        updates.AddRange(datas);
                    }
                }
                catch (SharpDX.SharpDXException se)
                {
                    excpetion = se;
                }
                catch (System.Exception e)
                {
                    excpetion = e;
                }

                // When this is false, the buffer has already been drained above, so those button
                // changes are discarded rather than deferred to a later call.
                if (raisebuttonevent)
                {
                    // Axis entries are dropped so that only non-axis offsets reach the dispatch
                    // below.
                    updates.RemoveAll(x => x.Offset == JoystickOffset.X | x.Offset == JoystickOffset.Y | x.Offset == JoystickOffset.Z);
                    foreach (JoystickUpdate update in updates)
                    {
                        switch (update.Offset)
                        {
                            // 當X軸或Y軸移動時，略過偵測。因為這兩次踹包含在搖桿移動的事件中做處理
                            case JoystickOffset.X:
                            case JoystickOffset.Y:
                            case JoystickOffset.Z:
                                break;
                            default:
                                // DirectInput reports a pressed button as 128 (high bit set) and a
                                // released one as 0; other values raise neither event.
                                if (update.Value == 128)
                                {
                                    if (OnButtonDown != null)
                                    {
                                        OnButtonDown(update.Offset);
                                    }
                                }
                                else if (update.Value == 0)
                                {
                                    if (OnButtonUp != null)
                                    {
                                        OnButtonUp(update.Offset);
                                    }
                                }
                                break;
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                excpetion = e;
                System.Diagnostics.Trace.WriteLine(e.Message);
            }
            return excpetion;
        }

        /// <summary>
        /// Only the wrapped DirectInput device is disposed; handlers subscribed to the events stay
        /// attached.
        /// </summary>
        public void Dispose()
        {
            if (m_Joystick != null)
                m_Joystick.Dispose();
        }

        /// <summary>
        /// Assigned once in the constructor, then used by Update for the Poll, state and buffer
        /// reads.
        /// </summary>
        public Joystick m_Joystick;

        /// <summary>
        /// With CenterZ at 6000 the neutral band is 26767 to 38768. Values below it give Min and
        /// values above it give Max, with speed measured from the nearer edge; for example, Z =
        /// 20000 gives Min with speed 6767.
        /// </summary>
        protected virtual void Axis_Z(JoystickState state)
        {
            if (AbsPosZ != state.Z)
            {
                AbsPosZ = state.Z;
                Directions tmpDirection = Directions.None;
                int speed = 0;
                if (state.Z < 32767 - (CenterZ))
                {
                    speed = (32767 - CenterZ) - state.Z;
                    tmpDirection = Directions.Min;
                }
                else if (state.Z > 32768 + (CenterZ))
                {
                    speed = state.Z - (32768 + CenterZ);
                    tmpDirection = Directions.Max;
                }
                DirectionZ = tmpDirection;
                SpeedZ = speed;
            }
        }

        /// <summary>
        /// Backing fields for the position, direction, dead-zone and speed properties below, which
        /// add no logic of their own.
        /// </summary>
        private int m_AbsPosX;
        private int m_AbsPosY;
        private int m_AbsPosZ;
        private Directions m_DirectionX;
        private Directions m_DirectionY;
        private Directions m_DirectionZ;
        private int m_CenterH;
        private int m_CenterV;
        private int m_CenterZ;
        private int m_SpeedX;
        private int m_SpeedY;
        private int m_SpeedZ;

        public int CenterV
        {
            get
            {
                return m_CenterV;
            }
            set
            {
                m_CenterV = value;
            }
        }

        public int CenterH
        {
            get
            {
                return m_CenterH;
            }
            set
            {
                m_CenterH = value;
            }
        }

        public int CenterZ
        {
            get
            {
                return m_CenterZ;
            }
            set
            {
                m_CenterZ = value;
            }
        }

        public int SpeedX
        {
            get
            {
                return m_SpeedX;
            }
            set
            {
                m_SpeedX = value;
            }
        }

        public int SpeedY
        {
            get
            {
                return m_SpeedY;
            }
            set
            {
                m_SpeedY = value;
            }
        }

        public int SpeedZ
        {
            get
            {
                return m_SpeedZ;
            }
            set
            {
                m_SpeedZ = value;
            }
        }

        public int LastSpeedX
        {
            get;
            set;
        }

        public int LastSpeedY
        {
            get;
            set;
        }

        public int LastSpeedZ
        {
            get;
            set;
        }

        public int AbsPosX
        {
            get
            {
                return m_AbsPosX;
            }
            set
            {
                m_AbsPosX = value;
            }
        }

        public int AbsPosY
        {
            get
            {
                return m_AbsPosY;
            }
            set
            {
                m_AbsPosY = value;
            }
        }

        public int AbsPosZ
        {
            get
            {
                return m_AbsPosZ;
            }
            set
            {
                m_AbsPosZ = value;
            }
        }

        public Directions DirectionX
        {
            get
            {
                return m_DirectionX;
            }
            set
            {
                m_DirectionX = value;
            }
        }

        public Directions DirectionY
        {
            get
            {
                return m_DirectionY;
            }
            set
            {
                m_DirectionY = value;
            }
        }

        public Directions DirectionZ
        {
            get
            {
                return m_DirectionZ;
            }
            set
            {
                m_DirectionZ = value;
            }
        }

        /// <summary>
        /// Reset to 0 and None by the constructor and by Clear; Update itself does not change
        /// these.
        /// </summary>
        public int LastPanSpeed
        {
            get;
            set;
        }

        public int LastTiltSpeed
        {
            get;
            set;
        }

        public int LastZoomSpeed
        {
            get;
            set;
        }

        public Directions LastPanDirection
        {
            get;
            set;
        }

        public Directions LastTiltDirection
        {
            get;
            set;
        }

        public Directions LastZoomDirection
        {
            get;
            set;
        }
    }
}
