/*
 * Turns the axis readings of a QJoystick into camera movement commands sent through an
 * IJoystickControl. SetNPTZ, SetD and Set are alternative ways of driving pan and tilt: SetNPTZ
 * also carries zoom, SetD sends zoom separately, and SetZoom drives zoom on its own. Each method
 * compares the joystick's current Speed and Direction values with the Last values stored on the
 * same QJoystick, writes the new ones back, and only then calls the controller. Because that
 * change tracking lives on the shared QJoystick, using two of these methods on one joystick makes
 * each see the other's stored values. JoystickControl must be assigned before any Set method runs,
 * since none of them check it for null.
 */
using CGICommand;
using CGICommand.Joystick;
using JoystickProcess.Define;
using QJoystickProcessCommon.DB;
using SharpDX.DirectInput;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using CGICommand.MELBETRA;
using QJoystickProcessCommon.Define;

namespace JoystickProcess.Control
{
    /// <summary>
    /// Owns the QJoystick passed to the constructor. Dispose disposes it and clears the reference;
    /// after that Clear does nothing and the Set methods would fail on the null joystick.
    /// </summary>
    public class QJoystick_Control : IDisposable
    {
        #region property
        /// <summary>
        /// Used by the AVX102 subclass to change group and device selection; nothing in this class
        /// touches it.
        /// </summary>
        public DataBase DB { get; set; }
        public Dictionary<int, string> FunctionMap { get; set; }


        /// <summary>
        /// Signature of the OnButtonDown event: a function name plus its data string, raised
        /// through Trig_ButtonDown.
        /// </summary>
        public delegate void ButtonDownDelegate(string fun,string data);
        public event ButtonDownDelegate OnButtonDown;

        /// <summary>
        /// Receives every camera command. The Set methods call it without null checks, so it must
        /// be set first.
        /// </summary>
        public IJoystickControl JoystickControl { get; set; }

        #endregion 

        #region option

        public QJoystick Joystick { get; set; }

        /// <summary>
        /// Only stores the joystick and subscribes to none of its events; the AVX102 subclass hooks
        /// them itself.
        /// </summary>
        public QJoystick_Control(QJoystick jj)
        {
            this.Joystick = jj;
        }

        protected void Trig_ButtonDown(string fun, string data)
        {
            // With no handler attached, the call does nothing.
            if (OnButtonDown != null)
            {
                OnButtonDown(fun, data);
            }
        }

        /// <summary>
        /// Sends one combined pan/tilt/zoom command, and only when at least one raw axis value
        /// differs from the last recorded one. An unchanged stick therefore produces no commands.
        /// </summary>
        public void SetNPTZ()
        {
            QJoystick jj = Joystick;
            bool isReflash = false;


            // Only a change of the raw value triggers a recompute here. A direction change with
            // the same raw value is ignored, unlike in SetD.
            if (jj.LastSpeedX != jj.SpeedX)
            {
                jj.LastSpeedX = jj.SpeedX;
                isReflash = true;
                // The second argument is the span from the stored horizontal centre to 32767. The
                // result is truncated to int below and given a sign from the direction.
                JoystickControl.CalacSpeed(jj.SpeedX, 32767 - jj.CenterH, 100, 0, out double speedx);
                // Speed and direction are rewritten only if the computed magnitude or the
                // direction differs from what is stored. A direction outside the three cases
                // leaves LastPanSpeed as it was.
                if (speedx != jj.LastPanSpeed || jj.LastPanDirection != jj.DirectionX)
                {
                    jj.LastPanDirection = jj.DirectionX;

                    // Left becomes a negative speed and Right a positive one, so the sign carries
                    // the direction.
                    switch (jj.LastPanDirection)
                    {
                        case QJoystick.Directions.Left:
                            jj.LastPanSpeed = -(int)speedx;
                            break;
                        case QJoystick.Directions.Right:
                            jj.LastPanSpeed = (int)speedx;
                            break;
                        case QJoystick.Directions.None:
                            jj.LastPanSpeed = 0;
                            break;
                    }
                }
            }

            if (jj.LastSpeedY != jj.SpeedY)
            {
                jj.LastSpeedY = jj.SpeedY;
                isReflash = true;
                JoystickControl.CalacSpeed(jj.SpeedY, 32767 - jj.CenterV, 75, 0, out double speedy);
                if (jj.LastTiltSpeed != speedy || jj.LastTiltDirection != jj.DirectionY)
                {
                    jj.LastTiltDirection = jj.DirectionY;

                    // Up is stored as positive and Down as negative.
                    switch (jj.LastTiltDirection)
                    {
                        case QJoystick.Directions.Up:
                            jj.LastTiltSpeed = (int)speedy;
                            break;
                        case QJoystick.Directions.Down:
                            jj.LastTiltSpeed = -(int)speedy;
                            break;
                        case QJoystick.Directions.None:
                            jj.LastTiltSpeed = 0;
                            break;
                    }
                }
            }

            if (jj.LastSpeedZ != jj.SpeedZ)
            {
                jj.LastSpeedZ = jj.SpeedZ;
                isReflash = true;
                JoystickControl.CalacSpeed(jj.SpeedZ, 32767 - jj.CenterZ, 100, 0, out double speedz);
                if (jj.LastZoomSpeed != speedz || jj.LastZoomDirection != jj.DirectionZ)
                {
                    jj.LastZoomDirection = jj.DirectionZ;
                    // Max becomes a positive zoom speed and Min a negative one, matching SetD,
                    // where Max selects ZoomIn.
                    switch (jj.LastZoomDirection)
                    {
                        case QJoystick.Directions.Max:
                            jj.LastZoomSpeed = (int)speedz;
                            break;
                        case QJoystick.Directions.Min:
                            jj.LastZoomSpeed = -(int)speedz;
                            break;
                        case QJoystick.Directions.None:
                            jj.LastZoomSpeed = 0;
                            break;
                    }
                }
            }


            // The command carries all three stored speeds even if only one axis changed, so the
            // unchanged axes repeat their last value.
            if (isReflash)
            {
                JoystickControl.Joystick_PanTiltZoom(jj.LastPanSpeed, jj.LastTiltSpeed, jj.LastZoomSpeed);
                // IsStop becomes true only when all three stored speeds are zero; it is left
                // untouched on calls where nothing changed.
                if (jj.LastPanSpeed == 0 && jj.LastTiltSpeed == 0 && jj.LastZoomSpeed == 0)
                {
                    jj.IsStop = true;
                }
                else
                {
                    jj.IsStop = false;
                }
            }
        }

        /// <summary>
        /// Sends pan and tilt together as signed speeds in one Joystick_LeftUp call, and zoom
        /// through separate ZoomIn/ZoomOut calls. Each part is sent only when its raw value or its
        /// direction changed.
        /// </summary>
        public void SetD()
        {
            QJoystick jj = Joystick;
            bool isReflash = false;


            // Runs when the raw axis value or the direction changed since the last call.
            if (jj.LastSpeedX != jj.SpeedX || jj.LastPanDirection != jj.DirectionX)
            {
                jj.LastSpeedX = jj.SpeedX;
                isReflash = true;
                // Same signing as SetNPTZ: Left is negative, Right positive, and a direction
                // outside the cases keeps the previous LastPanSpeed.
                JoystickControl.CalacSpeed(jj.SpeedX, 32767 - jj.CenterH, 75, 0, out double speedx);
                jj.LastPanDirection = jj.DirectionX;
                switch (jj.LastPanDirection)
                {
                    case QJoystick.Directions.Left:
                        jj.LastPanSpeed = -(int)speedx;
                        break;
                    case QJoystick.Directions.Right:
                        jj.LastPanSpeed = (int)speedx;
                        break;
                    case QJoystick.Directions.None:
                        jj.LastPanSpeed = 0;
                        break;
                }
            }

            if (jj.LastSpeedY != jj.SpeedY || jj.LastTiltDirection != jj.DirectionY)
            {
                jj.LastSpeedY = jj.SpeedY;
                isReflash = true;

                JoystickControl.CalacSpeed(jj.SpeedY, 32767 - jj.CenterV, 75, 0, out double speedy);
                jj.LastTiltDirection = jj.DirectionY;
                switch (jj.LastTiltDirection)
                {
                    case QJoystick.Directions.Up:
                        jj.LastTiltSpeed = (int)speedy;
                        break;
                    case QJoystick.Directions.Down:
                        jj.LastTiltSpeed = -(int)speedy;
                        break;
                    case QJoystick.Directions.None:
                        jj.LastTiltSpeed = 0;
                        break;
                }
            }

            // Joystick_LeftUp receives both signed speeds for every pan/tilt combination,
            // including the all-zero case.
            if (isReflash)
            {
                JoystickControl.Joystick_LeftUp(jj.LastPanSpeed, jj.LastTiltSpeed);
                // IsStop here reflects only pan and tilt, because the zoom block below never sets
                // isReflash.
                if (jj.LastPanSpeed == 0 & jj.LastTiltSpeed == 0)
                {
                    jj.IsStop = true;
                }
                else
                {
                    jj.IsStop = false;
                }
            }


            // Zoom is handled apart from isReflash and never changes IsStop.
            if (jj.LastSpeedZ != jj.SpeedZ || jj.LastZoomDirection != jj.DirectionZ)
            {
                jj.LastSpeedZ = jj.SpeedZ;
                JoystickControl.CalacSpeed(jj.SpeedZ, 32767 - jj.CenterZ, 100, 0, out double speedz);
                // The zoom speed is stored unsigned; the direction instead picks ZoomIn or
                // ZoomOut.
                jj.LastZoomSpeed = (int)speedz;
                jj.LastZoomDirection = jj.DirectionZ;

                switch (jj.LastZoomDirection)
                {
                    case QJoystick.Directions.Max:
                        JoystickControl.Josytick_ZoomIn(jj.LastZoomSpeed);
                        break;
                    case QJoystick.Directions.Min:
                        JoystickControl.Josytick_ZoomOut(jj.LastZoomSpeed);
                        break;
                    // A centred zoom axis sends ZoomIn with speed 0 rather than a stop call.
                    case QJoystick.Directions.None:
                        JoystickControl.Josytick_ZoomIn(0);
                        break;
                }
                Trace.WriteLine($"JoystickMontior SetDZ  {jj.LastZoomDirection} {jj.LastZoomSpeed}");
            }
        }

        /// <summary>
        /// Scales the raw X and Y values to the controller's speed range, then issues one
        /// direction-specific move call, or a stop when both axes are centred. Unlike SetNPTZ and
        /// SetD, it sends a move on every call without comparing against stored speeds.
        /// </summary>
        public void Set()
        {
            QJoystick jj = Joystick;

            int panSpeed = 0;
            int tiltSpeed = 0;
            bool isSet = false;

            // Overwritten on every call, so after this method LastPanDirection always mirrors the
            // current reading.
            jj.LastPanDirection = jj.DirectionX;

            if (jj.DirectionX != QJoystick.Directions.None)
            {
                isSet = true;

                // Here LastPanSpeed holds the raw axis value, not a speed computed by CalacSpeed
                // as in SetNPTZ and SetD.
                jj.LastPanSpeed = jj.SpeedX;
                // Defaults to 6 when the controller is not MELBETRA; otherwise the highest key in
                // its speed table becomes the maximum.
                double renbeVik_MaxPanSpeed = 6;

                // Only a MELBETRA PTZControl supplies its own maximum. Last() throws if its table
                // is empty, so such a controller needs a non-empty PanSpeedTable (and
                // TiltSpeedTable below).
                CGICommand.MELBETRA.PTZControl ppp = JoystickControl as CGICommand.MELBETRA.PTZControl;
                if (ppp != null)
                {
                    var da = ppp.PanSpeedTable.Last();
                    renbeVik_MaxPanSpeed = da.Key;
                }

                // Maps the raw span from centre to 32767 onto 0 to max. Example: CenterH 767, max
                // 6, SpeedX 16000 gives ratio 6/32000 = 0.0001875, and 16000 × 0.0001875 = 3, so
                // panSpeed is 3.
                double panRatio = Math.Abs(renbeVik_MaxPanSpeed - 0) / (32767 - jj.CenterH);

                double ls = jj.LastPanSpeed;
                double zzz = ls * panRatio;


                panSpeed = (int)zzz;
                // Right is sent as negative and Left as positive, the reverse of the signs used in
                // SetNPTZ and SetD.
                if (jj.LastPanDirection == QJoystick.Directions.Right)
                {
                    panSpeed = -panSpeed;
                }
            }



            jj.LastTiltDirection = jj.DirectionY;
            if (jj.DirectionY != QJoystick.Directions.None)
            {
                isSet = true;
                jj.LastTiltSpeed = jj.SpeedY;

                double renbeVik_MaxTiltSpeed = 6;
                CGICommand.MELBETRA.PTZControl ppp = JoystickControl as CGICommand.MELBETRA.PTZControl;
                if (ppp != null)
                {
                    var da = ppp.TiltSpeedTable.Last();
                    renbeVik_MaxTiltSpeed = da.Key;
                }

                double tiltRatio = Math.Abs(renbeVik_MaxTiltSpeed - 0) / (32767 - jj.CenterV);

                double ls = jj.LastTiltSpeed;
                double zzz = ls * tiltRatio;

                tiltSpeed = (int)zzz;
                // Down is negated, so Up stays positive.
                if (jj.LastTiltDirection == QJoystick.Directions.Down)
                {
                    tiltSpeed = -tiltSpeed;
                }

            }

            // Joystick_PanStop is sent on at most five consecutive centred calls. stopcount resets
            // as soon as either axis moves, so each return to centre gets up to five stop commands
            // and then the method stays silent.
            if (jj.LastPanDirection == QJoystick.Directions.None && jj.LastTiltDirection == QJoystick.Directions.None)
            {
                if (stopcount < 5)
                {
                    stopcount++;
                    // The stopwatch only times Joystick_PanStop for the trace output.
                    var sw = Stopwatch.StartNew();
                    JoystickControl.Joystick_PanStop();
                    sw.Stop();
                    Trace.WriteLine("JoystickMontior XY Stop " + sw.ElapsedMilliseconds);
                    jj.IsStop = true;
                }
            }
            else
            {
                stopcount = 0;
                jj.IsStop = false;

                // Each of the eight pan/tilt combinations maps to its own controller call and
                // returns right after it. panSpeed and tiltSpeed keep the signs set above.
                if (isSet)
                {
                    if (jj.LastPanDirection == QJoystick.Directions.Right && jj.LastTiltDirection == QJoystick.Directions.None)
                    {
                        JoystickControl.Joystick_Right(panSpeed);

                        return;
                    }

                    if (jj.LastPanDirection == QJoystick.Directions.Left && jj.LastTiltDirection == QJoystick.Directions.None)
                    {
                        JoystickControl.Joystick_Left(panSpeed);

                        return;
                    }

                    if (jj.LastPanDirection == QJoystick.Directions.None && jj.LastTiltDirection == QJoystick.Directions.Up)
                    {
                        JoystickControl.Joystick_Up(tiltSpeed);

                        return;
                    }


                    if (jj.LastPanDirection == QJoystick.Directions.None && jj.LastTiltDirection == QJoystick.Directions.Down)
                    {
                        JoystickControl.Joystick_Down(tiltSpeed);

                        return;
                    }


                    if (jj.LastPanDirection == QJoystick.Directions.Left && jj.LastTiltDirection == QJoystick.Directions.Up)
                    {

                        JoystickControl.Joystick_LeftUp(panSpeed, tiltSpeed);

                        return;
                    }


                    if (jj.LastPanDirection == QJoystick.Directions.Left && jj.LastTiltDirection == QJoystick.Directions.Down)
                    {
                        JoystickControl.Joystick_LeftDwon(panSpeed, tiltSpeed);

                        return;
                    }

                    if (jj.LastPanDirection == QJoystick.Directions.Right && jj.LastTiltDirection == QJoystick.Directions.Up)
                    {
                        JoystickControl.Joystick_RightUp(panSpeed, tiltSpeed);

                        return;
                    }

                    if (jj.LastPanDirection == QJoystick.Directions.Right && jj.LastTiltDirection == QJoystick.Directions.Down)
                    {
                        JoystickControl.Joystick_RightDwon(panSpeed, tiltSpeed);

                        return;
                    }


                }

            }
        }

        /// <summary>
        /// Starts zoom in or out at speed 0 only when the zoom direction changes, and sends
        /// ZoomStop once when it returns to None. Holding a direction sends nothing further. A
        /// non-None direction other than Max or Min is recorded without any command.
        /// </summary>
        public void SetZoom()
        {
            QJoystick jj = Joystick;

            if (jj.DirectionZ != QJoystick.Directions.None)
            {
                if (jj.DirectionZ != jj.LastZoomDirection)
                {
                    jj.LastZoomDirection = jj.DirectionZ;
                    switch (jj.LastZoomDirection)
                    {
                        case QJoystick.Directions.Max:
                            Trace.WriteLine("JoystickMontior Josytick_ZoomIn");
                            JoystickControl.Josytick_ZoomIn(0);
                            break;
                        case QJoystick.Directions.Min:
                            Trace.WriteLine("JoystickMontior Josytick_ZoomOut");
                            JoystickControl.Josytick_ZoomOut(0);
                            break;
                    }
                }
            }
            else
            {
                if (jj.DirectionZ != jj.LastZoomDirection)
                {
                    jj.LastZoomDirection = jj.DirectionZ;
                    Trace.WriteLine("JoystickMontior Josytick_ZoomStop");
                    JoystickControl.Josytick_ZoomStop();
                }
            }
        }

        /// <summary>
        /// Counts consecutive stop commands sent by Set while both axes are centred; capped at
        /// five.
        /// </summary>
        private int stopcount = 0;

        /// <summary>
        /// Returns the wrapped joystick's Update(true) result unchanged.
        /// </summary>
        public Exception Update()
        {
            return Joystick.Update(true);
        }

        /// <summary>
        /// Empty virtual hook; the AVX102 subclass does not override it.
        /// </summary>
        protected virtual void ButtonDown(JoystickOffset data)
        {
        }
        #endregion

        #region clear

        /// <summary>
        /// 初始值
        /// </summary>
        public void Clear()
        {
            // The null check covers calls after Dispose, which clears Joystick.
            if (Joystick != null)
            {
                Joystick.Clear();
            }
        }

        public void Dispose()
        {
            // Because the reference is cleared below, a second Dispose does nothing.
            if (this.Joystick != null)
            {
                this.Joystick.Dispose();
                this.Joystick = null;
            }
        }

        #endregion

    }
}
