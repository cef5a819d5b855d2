/*
 * Keeps a controller for each attached DirectInput joystick and drives them through a three-state
 * loop that the caller advances by calling Update repeatedly. In None it rebuilds the DirectInput
 * object and the whole list, picking a device-specific wrapper by instance name, and moves to
 * Normal once at least one device is found. In Normal it updates each controller, and a controller
 * error moves the manager to Error, which waits and falls back to None so the devices are rebuilt
 * from scratch. The waits are Thread.Sleep calls, so Update blocks its calling thread.
 */
using System.Collections.Generic;
using SharpDX.DirectInput;
using System;
using JoystickProcess.Control;

namespace JoystickProcess
{
    public class QJoystickManager
    {
        public enum DeviceSataes { None, Normal, Error }
        public delegate void NewCreateDelegate();

        public event NewCreateDelegate OnNewCreate;

        /// <summary>
        /// SetJoystick refills this list in place: old controllers are disposed and removed before
        /// new ones are added, so references kept from an earlier rebuild point at disposed
        /// controllers.
        /// </summary>
        public List<QJoystick_Control> JoystickList { get; set; }

        /// <summary>
        /// A new instance is created on each rebuild, and GetAllJoystick needs it to be set
        /// beforehand.
        /// </summary>
        private DirectInput m_DirectInput;

        public QJoystickManager.DeviceSataes DeviceSatae { get; set; }

        public QJoystickManager()
        {
            JoystickList = new List<QJoystick_Control>();
            DeviceSatae = DeviceSataes.None;
        }

        /// <summary>
        /// Traces the message, then each stack-trace line with the same prefix. A failure while
        /// splitting or writing the trace is caught, so logging never throws to the caller, and
        /// null input is ignored.
        /// </summary>
        private void OutputExpection(System.Exception ee)
        {
            if (ee != null)
            {
                System.Diagnostics.Trace.WriteLine("JoystickMontior " + ee.Message);
                try
                {
                    string[] sa = ee.StackTrace.Split(new char[] { '\n' });
                    foreach (string f in sa)
                    {
                        System.Diagnostics.Trace.Write("JoystickMontior " + f);
                    }
                }
                catch (System.Exception e)
                {
                    System.Diagnostics.Trace.WriteLine("JoystickMontior OutputExpection " + e.Message);
                }
            }
        }

        /// <summary>
        /// Returns false when no joystick is enumerated or any step throws. An exception part-way
        /// through leaves the controllers built so far in JoystickList, and the next rebuild
        /// disposes them.
        /// </summary>
        private bool SetJoystick()
        {
            bool re = true;
            try
            {
                if (m_DirectInput != null) m_DirectInput.Dispose();
                // 初始化搖桿設定
                m_DirectInput = new DirectInput();

                List<DeviceInstance> DeviceInstances;
                // The return value is not checked: on an enumeration failure the list comes back
                // empty, which produces the false result below.
                GetAllJoystick(out DeviceInstances);
                foreach (QJoystick_Control control in JoystickList)
                {
                    control.Dispose();
                }
                JoystickList.Clear();

                if (DeviceInstances.Count > 0)
                {
                    for (int i = 0; i < DeviceInstances.Count; i++)
                    {
                        // The loop index becomes the wrapper's ID, so IDs follow enumeration order
                        // and can change between rebuilds.
                        var joystick = new Joystick(m_DirectInput, DeviceInstances[i].InstanceGuid);
                        QJoystick_Control control = null;
                        // joystick的名稱就是標注廠牌，這個案例使用真實校正器，因為廠牌不公開所以有些特征只有試試
                        switch (joystick.Properties.InstanceName)
                        {
                            // This is an exact, case-sensitive match on the instance name; every
                            // other name falls back to the general wrapper.
                            case "AVX102":
                                QJoystick_AVX102 j_AVX102 = new QJoystick_AVX102(joystick, i);
                                control = new QJoystick_Control_AVX102(j_AVX102);
                                break;
                            default:
                                QJoystick j_General = new QJoystick(joystick, i);
                                control = new QJoystick_Control_General(j_General);
                                break;
                        }
                        JoystickList.Add(control);
                    }
                }
                else
                {
                    re = false;
                }
            }
            catch (System.Exception ee)
            {
                re = false;
                OutputExpection(ee);
            }

            return re;
        }

        /// <summary>
        /// 找所有的搖桿裝置
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool GetAllJoystick(out List<DeviceInstance> data)
        {
            data = new List<DeviceInstance>();
            bool re = true;
            try
            {
                foreach (var deviceInstance in
                    m_DirectInput.GetDevices(DeviceType.Joystick, DeviceEnumerationFlags.AllDevices))
                {
                    data.Add(deviceInstance);
                }
            }
            catch (System.Exception e)
            {
                OutputExpection(e);
                re = false;
            }
            return re;
        }

        /// <summary>
        /// Each call performs one step of the state machine. A device that fails during its update
        /// shows up as a returned exception, which sends the machine through Error and back to None
        /// for a full rebuild.
        /// </summary>
        public void Update(bool raisebuttonevent = true)
        {

            try
            {
                switch (DeviceSatae)
                {
                    // This repeats on every call while no device is found, sleeping 3 seconds each
                    // time. OnNewCreate fires before the state becomes Normal, so its handlers run
                    // before any controller is updated.
                    case DeviceSataes.None:
                        if (SetJoystick())
                        {
                            // 声明回调机制
                            if (OnNewCreate != null)
                                OnNewCreate();
                            DeviceSatae = DeviceSataes.Normal;
                        }
                        else
                        {
                            System.Threading.Thread.Sleep(3000);
                        }
                        break;
                    // After this 5-second wait, the next call rebuilds everything.
                    case DeviceSataes.Error:
                        System.Threading.Thread.Sleep(5000);
                        DeviceSatae = DeviceSataes.None;
                        break;
                    case DeviceSataes.Normal:
                        foreach (var control in JoystickList)
                        {
                            // The first failing controller ends the loop, so the controllers after
                            // it are not updated this round.
                            Exception excpetion = control.Update();
                            if (excpetion != null)
                            {
                                DeviceSatae = DeviceSataes.Error;
                                break;
                            }
                        }
                        break;

                }
            }
            catch (System.Exception e)
            {
                OutputExpection(e);
            }
        }
    }
}
