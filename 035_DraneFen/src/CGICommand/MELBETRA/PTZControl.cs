/*
 * Drives a network pan-tilt-zoom camera by turning control requests into HTTP calls against CGI
 * endpoints. Each fixed action has a hex command string stored in a lookup table. The enum-based
 * Control sends that string to Serial.cgi, using a prefix chosen by the control. The joystick
 * methods build their own strings with a speed byte taken from the pan or tilt speed table. They
 * send only when the speed differs from the remembered last pan or tilt speed, and the stop
 * methods reset that memory to zero. Limits, positions, sliders and named presets go through
 * PTZ.cgi and Preset.cgi as plain form parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;

using CGICommand.Define;
using CGICommand.Joystick;
namespace CGICommand.MELBETRA
{
    /// <summary>
    /// Adds the fixed-command table, the speed tables and the remembered last speeds to the
    /// inherited HTTP helpers, and implements the joystick interface on top of them.
    /// </summary>
    public class PTZControl : CQCGI_MELBETRA,IJoystickControl
    {
        #region PTZControls
        /// <summary>
        /// Lists every control a caller can request. Only the members added to m_PTZTable in the
        /// constructor produce a request from Control(PTZControls). The Slider_ members are handled
        /// by PTZ_Slider instead.
        /// </summary>
        public enum PTZControls
        {
            Up, 
            Up_Turbo, 
            Up_Continuous, 
            Down, 
            Down_Turbo, 
            Down_Continuous, 
            Right, 
            Right_Turbo, 
            Right_Continuous, 
            Left,
            Left_Turbo, 
            Left_Continuous, 
            LeftUp, 
            RightUp, 
            LeftDown, 
            RightDown, 
            ZoomIn, 
            ZoomOut, 
            ZoomInMax, 
            ZoomOutMax, 
            AutoTracking, 
            AutoPan, 
            AutoPan_Start, 
            AutoPan_Stop, 
            AutoFocus, 
            FocusNear, 
            FocusFar, 
            Slider_Pan, 
            Slider_Zoom, 
            Slider_Tilt, 
            Stop,
            GotoPreset1,
            GotoPreset2,
            GotoPreset3,
            GotoPreset4,
            GotoPreset5,
            GotoPreset6,
            GotoPreset7,
            GotoPreset8,
            GotoPreset9,
            GotoPreset10,
            GotoPreset11,
            GotoPreset12,
            GotoPreset13,
            GotoPreset14,
            GotoPreset15,
            GotoPreset16,
            SetPreset1,
            SetPreset2,
            SetPreset3,
            SetPreset4,
            SetPreset5,
            SetPreset6,
            SetPreset7,
            SetPreset8,
            SetPreset9,
            SetPreset10,
            SetPreset11,
            SetPreset12,
            SetPreset13,
            SetPreset14,
            SetPreset15,
            SetPreset16,
            Cruise1_Start,
            Cruise_Stop,
            Cruise1_ReocrdStart,
            Cruise1_ReocrdStop,
            Cruise1_ReocrdClear,
            Cruise2_Start,
            Cruise2_ReocrdStart,
            Cruise2_ReocrdStop,
            Cruise2_ReocrdClear,
            Cruise3_Start,
            Cruise3_ReocrdStart,
            Cruise3_ReocrdStop,
            Cruise3_ReocrdClear,
            Cruise4_Start,
            Cruise4_ReocrdStart,
            Cruise4_ReocrdStop,
            Cruise4_ReocrdClear,
            Sequence1_Start,
            Sequence1_Stop,
            Sequence2_Start,
            Sequence2_Stop,
            Sequence3_Start,
            Sequence3_Stop,
            Sequence4_Start,
            Sequence4_Stop
        }
        #endregion

        #region Member
        /// <summary>
        /// Maps a control to its space-separated hex command string. It is filled once in the
        /// constructor and then only read, by Control(PTZControls).
        /// </summary>
        private Dictionary<PTZControls, string> m_PTZTable = null;
        /// <summary>
        /// Holds the last pan speed sent, sign included. Left, Right and the diagonal methods skip
        /// the request when asked for the same value again, and the stop methods set it back to 0.
        /// </summary>
        private int m_LastPanSpeed;
        private int m_LastZoomSpeed;
        private int m_LastTiltSpeed;
        #endregion

        #region Methods
        /// <summary>
        /// Starts every remembered speed at 0, so a first joystick call with speed 0 sends nothing.
        /// It then fills the command table and both speed tables before any control method can look
        /// them up.
        /// </summary>
        public PTZControl()
        {
            m_LastPanSpeed = 0;
            m_LastZoomSpeed = 0;
            m_LastTiltSpeed = 0;
            #region PTZ Commands List
            // Dictionary.Add throws on a duplicate key, so each control may appear only once in
            // this list.
            m_PTZTable = new Dictionary<PTZControls, string>();
            m_PTZTable.Add(PTZControls.Up, "07 D0 01 55 4B EF FF 5F 00 23");
            m_PTZTable.Add(PTZControls.Up_Turbo, "07 D0 01 55 4B EF FF 5F 01 23");
            // Up_Turbo and Up_Continuous use the same string. They differ only in the action
            // prefix that Control(PTZControls) adds for the Continuous members, and the same holds
            // for the Left, Right and Down groups.
            m_PTZTable.Add(PTZControls.Up_Continuous, "07 D0 01 55 4B EF FF 5F 01 23");

            m_PTZTable.Add(PTZControls.Left, "07 D0 01 55 4B BF FF 2F 00 23");
            m_PTZTable.Add(PTZControls.Left_Turbo, "07 D0 01 55 4B BF FF 2F 01 23");
            m_PTZTable.Add(PTZControls.Left_Continuous, "07 D0 01 55 4B BF FF 2F 01 23");

            m_PTZTable.Add(PTZControls.Right, "07 D0 01 55 4B 7F FF EF 00 23");
            m_PTZTable.Add(PTZControls.Right_Turbo, "07 D0 01 55 4B 7F FF EF 01 23");
            m_PTZTable.Add(PTZControls.Right_Continuous, "07 D0 01 55 4B 7F FF EF 01 23");

            m_PTZTable.Add(PTZControls.Down, "07 D0 01 55 4B DF FF 4F 00 23");
            m_PTZTable.Add(PTZControls.Down_Turbo, "07 D0 01 55 4B DF FF 4F 01 23");
            m_PTZTable.Add(PTZControls.Down_Continuous, "07 D0 01 55 4B DF FF 4F 01 23");

            m_PTZTable.Add(PTZControls.LeftUp, "07 D0 01 55 4B AF FF 1F 00 23");
            m_PTZTable.Add(PTZControls.RightUp, "07 D0 01 55 4B 6F FF DF 00 23");
            m_PTZTable.Add(PTZControls.LeftDown, "07 D0 01 55 4B 9F FF 0F 00 23");
            m_PTZTable.Add(PTZControls.RightDown, "07 D0 01 55 4B 5F FF CF 00 23");

            m_PTZTable.Add(PTZControls.ZoomIn, "07 D0 01 55 4B FE FF 6E 00 23");
            m_PTZTable.Add(PTZControls.ZoomOut, "07 D0 01 55 4B FD FF 6D 00 23");
            // ZoomInMax and ZoomOutMax reuse the ZoomIn and ZoomOut strings. Control(PTZControls)
            // sets them apart by sending them with the "instruct=limit&" prefix.
            m_PTZTable.Add(PTZControls.ZoomInMax, "07 D0 01 55 4B FE FF 6E 00 23");
            m_PTZTable.Add(PTZControls.ZoomOutMax, "07 D0 01 55 4B FD FF 6D 00 23");

            m_PTZTable.Add(PTZControls.AutoTracking, "07 D0 01 55 4B FF FD 6D 00 23");
            m_PTZTable.Add(PTZControls.AutoPan, "07 D0 01 55 4B FF EF 5F 00 23");
            m_PTZTable.Add(PTZControls.AutoPan_Start, "07 D0 01 55 47 00 03 70 01 23");
            m_PTZTable.Add(PTZControls.AutoPan_Stop, "07 D0 01 55 47 00 04 71 01 23");

            m_PTZTable.Add(PTZControls.AutoFocus, "07 D0 01 55 4e 0e 00 81 01 23");
            m_PTZTable.Add(PTZControls.FocusNear, "07 D0 01 55 4B F7 FF 67 00 23");

            m_PTZTable.Add(PTZControls.FocusFar, "07 D0 01 55 4B FB FF 6B 00 23");
            // This single Stop entry serves every stop method in this class: pan, tilt, pan-tilt,
            // and the stops sent before auto pan, cruise and sequence.
            m_PTZTable.Add(PTZControls.Stop, "07 D0 00 00 4B FF FF 00");

            // Presets 1 to 16 differ only in the sixth and eighth tokens, and each of those rises
            // by one from each preset to the next.
            m_PTZTable.Add(PTZControls.GotoPreset1, "07 D0 01 55 50 00 00 76 00 23");
            m_PTZTable.Add(PTZControls.GotoPreset2, "07 D0 01 55 50 01 00 77 00 23");
            m_PTZTable.Add(PTZControls.GotoPreset3, "07 D0 01 55 50 02 00 78 00 23");
            m_PTZTable.Add(PTZControls.GotoPreset4, "07 D0 01 55 50 03 00 79 00 23");
            m_PTZTable.Add(PTZControls.GotoPreset5, "07 D0 01 55 50 04 00 7A 00 23");
            m_PTZTable.Add(PTZControls.GotoPreset6, "07 D0 01 55 50 05 00 7B 00 23");
            m_PTZTable.Add(PTZControls.GotoPreset7, "07 D0 01 55 50 06 00 7C 00 23");
            m_PTZTable.Add(PTZControls.GotoPreset8, "07 D0 01 55 50 07 00 7D 00 23");
            m_PTZTable.Add(PTZControls.GotoPreset9, "07 D0 01 55 50 08 00 7E 00 23");
            m_PTZTable.Add(PTZControls.GotoPreset10, "07 D0 01 55 50 09 00 7F 00 23");
            m_PTZTable.Add(PTZControls.GotoPreset11, "07 D0 01 55 50 0A 00 80 00 23");
            m_PTZTable.Add(PTZControls.GotoPreset12, "07 D0 01 55 50 0B 00 81 00 23");
            m_PTZTable.Add(PTZControls.GotoPreset13, "07 D0 01 55 50 0C 00 82 00 23");
            m_PTZTable.Add(PTZControls.GotoPreset14, "07 D0 01 55 50 0D 00 83 00 23");
            m_PTZTable.Add(PTZControls.GotoPreset15, "07 D0 01 55 50 0E 00 84 00 23");
            m_PTZTable.Add(PTZControls.GotoPreset16, "07 D0 01 55 50 0F 00 85 00 23");

            // The SetPreset strings follow the same pattern as GotoPreset: the sixth and eighth
            // tokens rise by one for each preset.
            m_PTZTable.Add(PTZControls.SetPreset1, "07 D0 00 3C 51 00 00 5D 00 23");
            m_PTZTable.Add(PTZControls.SetPreset2, "07 D0 00 3C 51 01 00 5E 00 23");
            m_PTZTable.Add(PTZControls.SetPreset3, "07 D0 00 3C 51 02 00 5F 00 23");
            m_PTZTable.Add(PTZControls.SetPreset4, "07 D0 00 3C 51 03 00 60 00 23");
            m_PTZTable.Add(PTZControls.SetPreset5, "07 D0 00 3C 51 04 00 61 00 23");
            m_PTZTable.Add(PTZControls.SetPreset6, "07 D0 00 3C 51 05 00 62 00 23");
            m_PTZTable.Add(PTZControls.SetPreset7, "07 D0 00 3C 51 06 00 63 00 23");
            m_PTZTable.Add(PTZControls.SetPreset8, "07 D0 00 3C 51 07 00 64 00 23");
            m_PTZTable.Add(PTZControls.SetPreset9, "07 D0 00 3C 51 08 00 65 00 23");
            m_PTZTable.Add(PTZControls.SetPreset10, "07 D0 00 3C 51 09 00 66 00 23");
            m_PTZTable.Add(PTZControls.SetPreset11, "07 D0 00 3C 51 0A 00 67 00 23");
            m_PTZTable.Add(PTZControls.SetPreset12, "07 D0 00 3C 51 0B 00 68 00 23");
            m_PTZTable.Add(PTZControls.SetPreset13, "07 D0 00 3C 51 0C 00 69 00 23");
            m_PTZTable.Add(PTZControls.SetPreset14, "07 D0 00 3C 51 0D 00 6A 00 23");
            m_PTZTable.Add(PTZControls.SetPreset15, "07 D0 00 3C 51 0E 00 6B 00 23");
            m_PTZTable.Add(PTZControls.SetPreset16, "07 D0 00 3C 51 0F 00 6C 00 23");

            // There is one start string for each of cruises 1 to 4, but a single Cruise_Stop
            // covers all of them.
            m_PTZTable.Add(PTZControls.Cruise1_Start, "07 D0 01 55 47 8A 00 F7 01 23");
            m_PTZTable.Add(PTZControls.Cruise2_Start, "07 D0 01 55 47 8A 01 F8 01 23");
            m_PTZTable.Add(PTZControls.Cruise3_Start, "07 D0 01 55 47 8A 02 F9 01 23");
            m_PTZTable.Add(PTZControls.Cruise4_Start, "07 D0 01 55 47 8A 03 FA 01 23");
            m_PTZTable.Add(PTZControls.Cruise_Stop, "07 D0 01 55 47 00 07 74 01 23");

            m_PTZTable.Add(PTZControls.Cruise1_ReocrdStart, "07 D0 01 55 47 85 00 F2 01 23");
            m_PTZTable.Add(PTZControls.Cruise2_ReocrdStart, "07 D0 01 55 47 85 01 F3 01 23");
            m_PTZTable.Add(PTZControls.Cruise3_ReocrdStart, "07 D0 01 55 47 85 02 F4 01 23");
            m_PTZTable.Add(PTZControls.Cruise4_ReocrdStart, "07 D0 01 55 47 85 03 F5 01 23");

            m_PTZTable.Add(PTZControls.Cruise1_ReocrdStop, "07 D0 01 55 47 86 00 F3 01 23");
            m_PTZTable.Add(PTZControls.Cruise2_ReocrdStop, "07 D0 01 55 47 86 01 F4 01 23");
            m_PTZTable.Add(PTZControls.Cruise3_ReocrdStop, "07 D0 01 55 47 86 02 F5 01 23");
            m_PTZTable.Add(PTZControls.Cruise4_ReocrdStop, "07 D0 01 55 47 86 03 F6 01 23");

            m_PTZTable.Add(PTZControls.Cruise1_ReocrdClear, "07 D0 01 55 47 88 00 F5 01 23");
            m_PTZTable.Add(PTZControls.Cruise2_ReocrdClear, "07 D0 01 55 47 88 01 F6 01 23");
            m_PTZTable.Add(PTZControls.Cruise3_ReocrdClear, "07 D0 01 55 47 88 02 F7 01 23");
            m_PTZTable.Add(PTZControls.Cruise4_ReocrdClear, "07 D0 01 55 47 88 03 F8 01 23");

            // Only sequence 1 has entries, and Josytick_Sequence_Start and Josytick_Sequence_Stop
            // always use them, whatever index they are given.
            m_PTZTable.Add(PTZControls.Sequence1_Start, "07 D0 01 55 47 00 05 72 01 23");
            m_PTZTable.Add(PTZControls.Sequence1_Stop, "07 D0 01 55 47 00 06 73 01 23");
            #endregion

            // Maps a speed magnitude from 0 to 6 to the byte placed in a pan command. The joystick
            // methods index it with Math.Abs(speed), so any magnitude above 6 makes the Dictionary
            // indexer throw KeyNotFoundException.
            PanSpeedTable = new Dictionary<int, int>();
            PanSpeedTable.Add(0, 0);
            PanSpeedTable.Add(1, 0x6F);
            PanSpeedTable.Add(2, 0x9f);
            PanSpeedTable.Add(3, 0xAF);
            PanSpeedTable.Add(4, 0xC0);
            PanSpeedTable.Add(5, 0xBF);
            PanSpeedTable.Add(6, 0xEF);

            // Maps a tilt magnitude from 0 to 6 to its command byte, looked up the same way as
            // PanSpeedTable. Speed 0 gives byte 00.
            TiltSpeedTable = new Dictionary<int, int>();
            TiltSpeedTable.Add(0, 0);
            TiltSpeedTable.Add(1, 0xE0);
            TiltSpeedTable.Add(2, 0xF0);
            TiltSpeedTable.Add(3, 0xF3);
            TiltSpeedTable.Add(4, 0xF7);
            TiltSpeedTable.Add(5, 0xFA);
            TiltSpeedTable.Add(6, 0xFF);
        }

        /// <summary>
        /// Object to string
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Produces a line such as "PTZControl IP=x Port=y" from the inherited IP and Port, for
            // use in logs.
            StringBuilder tmpStr = new StringBuilder();
            tmpStr.Append("PTZControl");
            tmpStr.Append(" IP=" + this.IP);
            tmpStr.Append(" Port=" + this.Port);
            return tmpStr.ToString();
        }
        
        /// <summary>
        /// Sends an absolute position for one axis to PTZ.cgi, with Mode 4 for pan, 6 for zoom and
        /// 5 for tilt. Any other control sends nothing and returns true. A failed post or an
        /// exception returns false, and the exception is stored in Error.
        /// </summary>
        public bool PTZ_Slider(PTZControls control, int pos)
        {
            bool bRet = true;
            try
            {
                if (control == PTZControls.Slider_Pan)
                {
                    string url = BuildUri("cgi-bin/user/PTZ.cgi");
                    // pos is appended as a plain decimal number with no range check, so a value of
                    // 120 becomes "LocationP=120".
                    string param = "action=set&Mode=4&info=location&LocationP=" + pos;
                    string src = "";
                    if (HTTP_Post(url, param, ref src) == false)
                    {
                        bRet = false;
                    }
                }
                else if (control == PTZControls.Slider_Zoom)
                {
                    string url = BuildUri("cgi-bin/user/PTZ.cgi");
                    string param = "action=set&Mode=6&info=location&LocationZ=" + pos;
                    string src = "";
                    if (HTTP_Post(url, param, ref src) == false)
                    {
                        bRet = false;
                    }
                }
                else if (control == PTZControls.Slider_Tilt)
                {
                    string url = BuildUri("cgi-bin/user/PTZ.cgi");
                    string param = "action=set&Mode=5&info=location&LocationT=" + pos;
                    string src = "";
                    if (HTTP_Post(url, param, ref src) == false)
                    {
                        bRet = false;
                    }
                }
            }
            catch (System.Exception err)
            {
          
                Trace.WriteLine(err.Message);
                Error = err;
                bRet = false;
            }
            return bRet;
        }

        /// <summary>
        /// Sends an already built parameter string to Serial.cgi as a GET query. The joystick
        /// methods pass it the output of BuildParam_PTZ. It returns false on a failed request or an
        /// exception, and stores the exception in Error.
        /// </summary>
        public bool Control(string cmd)
        {
            bool bRet = true;
            try
            {
                string url = BuildUri("cgi-bin/user/Serial.cgi");
                string param = cmd;             
                // The parameters travel in the URL itself, so param is cleared before HTTP_Get and
                // no separate body is passed.
                url += "?" + param;
                string src = "";
                param = "";
                if (HTTP_Get(url, param, ref src) == false)
                {
                    bRet = false;
                }
            }
            catch (System.Exception err)
            {

                Trace.WriteLine(err.Message);
                Error = err;
                bRet = false;
            }
            return bRet;
        }

        /// <summary>
        /// Looks up the command string for a fixed control and posts it to Serial.cgi, then traces
        /// the control, URL, parameters and elapsed milliseconds. A control with no table entry
        /// sends nothing and still returns true.
        /// </summary>
        public bool Control(PTZControls control)
        {
            bool bRet = true;
            try
            {
                if (m_PTZTable.ContainsKey(control))
                {
                    string strAction = "";
                    // Chooses the prefix that BuildParam_PTZ puts before the command. The four
                    // Continuous moves get "instruct=move&", the two Max zooms get
                    // "instruct=limit&", and every other control keeps the empty prefix.
                    switch (control)
                    { 
                        case PTZControls.Up_Continuous:
                        case PTZControls.Down_Continuous:
                        case PTZControls.Right_Continuous:
                        case PTZControls.Left_Continuous:
                            {
                                strAction = "instruct=move&";
                                break;
                            }
                     
                        case PTZControls.ZoomInMax:
                     
                        case PTZControls.ZoomOutMax:
                         
                            {
                                strAction = "instruct=limit&";
                                break;
                            }
                    }

                    string url = BuildUri("cgi-bin/user/Serial.cgi");
                    string param = BuildParam_PTZ(strAction, m_PTZTable[control]);
                  
                    // The stopwatch covers only the post, so the time traced below is the round
                    // trip of one request.
                    Stopwatch sp = Stopwatch.StartNew();

                    string src = "";
                    if (HTTP_Post(url, param, ref src) == false)
                    {
                        bRet = false;
                    }

                    sp.Stop();
                     string msg = string.Format("{0} {1}?{2}   {3}", control, url, param, sp.ElapsedMilliseconds);
                      Trace.WriteLine(msg);
                    
                    
                }
            }
            catch (System.Exception err)
            {
                Trace.WriteLine(err.Message);
                Error = err;
                bRet = false;
            }
            return bRet;
        }

        /// <summary>
        /// Reads the pan, tilt and zoom limits from the camera and copies them into the interface
        /// limit properties. It has to run before anything reads LimitPanLeft through ZoomMax,
        /// which otherwise keep their default of 0.
        /// </summary>
        public void InitPTZLocationControl()
        {
            string strPTZLimit = "";
            // The success flag from GetPTZLimit is not checked, so parsing goes ahead on whatever
            // text was returned.
            GetPTZLimit(ref strPTZLimit);

            int val = 0;
            // val is one variable reused for every key, and each result is copied to its property
            // straight after its lookup. An exception from any lookup other than ZoomTLimit leaves
            // this method.
            GetItemValue(strPTZLimit, "PanLLimit",ref val);
            this.LimitPanLeft = val;
            GetItemValue(strPTZLimit, "PanRLimit", ref val);
            this.LimitPanRight = val;
            GetItemValue(strPTZLimit, "TiltULimit", ref val);
            this.LimitTiltUp = val;
            GetItemValue(strPTZLimit, "TiltDLimit", ref val);
            this.LimitTiltDown = val;
            GetItemValue(strPTZLimit, "ZoomWLimit", ref val);
            this.ZoomMin = val;
            // Only the ZoomTLimit lookup is guarded. If it throws, the message is traced and
            // ZoomMax is still assigned from val, which then holds whatever the earlier lookup or
            // the failed call left in it.
            try
            {
                GetItemValue(strPTZLimit, "ZoomTLimit", ref val);
            }
            catch (Exception e) { 
                Trace.WriteLine(e.Message);
            }
            this.ZoomMax = val;
        }

        /// <summary>
        /// Posts a ptz_limit query and returns the raw reply in src for the caller to parse. There
        /// is no try/catch here, so an exception from HTTP_Post reaches the caller instead of being
        /// stored in Error.
        /// </summary>
        public bool GetPTZLimit(ref string src)
        {
            bool bRet = true;
           
                //cgi-bin/user/PTZ.cgi
                string url = BuildUri("cgi-bin/user/PTZ.cgi");
                string param = "action=query&info=ptz_limit";
                
                if (HTTP_Post(url, param, ref src) == false)
                {
                    bRet = false;
                }

          
            return bRet;
        }

        /// <summary>
        /// Posts a location query and hands the raw reply back through src. Like GetPTZLimit, it
        /// lets exceptions pass to the caller.
        /// </summary>
        public bool GetPTZPos(ref string src)
        {
            bool bRet = true;
      
                //cgi-bin/user/PTZ.cgi
                string url = BuildUri("cgi-bin/user/PTZ.cgi");
                string param = "action=query&info=location";
                
                if (HTTP_Post(url, param, ref src) == false)
                {
                    bRet = false;
                }

          
            return bRet;
        }     

        /// <summary>
        /// Asks Preset.cgi for the list of named presets and returns the reply unparsed in src.
        /// </summary>
        public bool GetPreset(ref string src)
        {
            bool bRet = true;

            string url = BuildUri("cgi-bin/supervisor/Preset.cgi");
            string param = "action=list";
            if (HTTP_Post(url, param, ref src) == false)
            {
                bRet = false;
            }
        
            return bRet;
        }

        /// <summary>
        /// Creates a named preset through Preset.cgi. The name is appended to the form body exactly
        /// as given, and the reply is discarded.
        /// </summary>
        public bool AddPreset(string name)
        {
            bool bRet = true;
            string url = BuildUri("cgi-bin/supervisor/Preset.cgi");
            string param = "action=join&name=" + name;
            string src = "";

            if (HTTP_Post(url, param, ref src) == false)
            {
                bRet = false;
            }

            return bRet;
        }

        /// <summary>
        /// Deletes a preset by its number through Preset.cgi and returns only whether the post
        /// succeeded.
        /// </summary>
        public bool RemovePreset(int index)
        {
            bool bRet = true;
           
                string url = BuildUri("cgi-bin/supervisor/Preset.cgi");
                string param = "action=del&no=" + index;
                string src = "";

                if (HTTP_Post(url, param, ref src) == false)
                {
                    bRet = false;
                }
          

            return bRet;
        }

        /// <summary>
        /// Moves to a preset chosen by name through PTZ.cgi. This is separate from
        /// Josytick_GotoPreset, which picks one of 16 numbered fixed commands.
        /// </summary>
        public bool GotoPreset(string posname)
        {
            bool bRet = true;
          
                string url = BuildUri("cgi-bin/user/PTZ.cgi");
                string param = "action=goto&preset_name=" + posname;
                string src = "";

                if (HTTP_Post(url, param, ref src) == false)
                {
                    bRet = false;
                }

            

            return bRet;
        }

        #region IJoystickControl  接口实现

        /// <summary>
        /// These six limits are filled only by InitPTZLocationControl. Nothing else in this class
        /// writes them.
        /// </summary>
        public int LimitPanLeft
        {
            get;
            set;
        }

        public int LimitPanRight
        {
            get;
            set;
        }

        public int LimitTiltUp
        {
            get;
            set;
        }

        public int LimitTiltDown
        {
            get;
            set;
        }

        public int ZoomMin
        {
            get;
            set;
        }

        public int ZoomMax
        {
            get;
            set;
        }

     
        /// <summary>
        /// Both speed tables are public and settable, so a caller can replace them. The joystick
        /// methods index whatever table is set at the time of the call.
        /// </summary>
        public Dictionary<int, int> PanSpeedTable
        {
            get;
            set;
        }

        public Dictionary<int, int> TiltSpeedTable
        {
            get;
            set;
        }

        /// <summary>
        /// Starts or changes a left pan at the given speed and returns true without checking the
        /// request's result. When speed equals m_LastPanSpeed nothing is sent, so repeated joystick
        /// events at a steady position cost no requests.
        /// </summary>
        public bool Joystick_Left(int speed)
        {
            bool bRet = true;

            // The comparison uses the signed speed, while the table lookup uses its absolute
            // value. So 3 and -3 count as different speeds here, yet put the same byte into the
            // command.
            if (m_LastPanSpeed != speed)
            {
                Stopwatch sp = Stopwatch.StartNew();

                m_LastPanSpeed = speed;
                string param = "";

                // The speed byte is written as two uppercase hex digits in the seventh position.
                // For speed 2, table value 0x9f is written as "9F".
                string cmd = "07 D0 01 55 4A BF " + PanSpeedTable[Math.Abs(speed)].ToString("X2") + " FF 01 23";
                // A CCTV2IP device gets a differently laid out command string with no action
                // prefix. Every other device type gets the default string with "instruct=move&".
                if (DeviceType == DeviceTypes.CCTV2IP)
                {
                    cmd = "07 FF 01 00 04 20 20 " + PanSpeedTable[Math.Abs(speed)].ToString("X2") + " 00 23";
                    param = BuildParam_PTZ("", cmd);
                       
                }
                else
                {
                    
                    param = BuildParam_PTZ("instruct=move&", cmd);
                }
                // Control(string) sends the built parameters as a GET to Serial.cgi. Its result is
                // not used here.
                Control(param);

                sp.Stop();
                Trace.WriteLine("JoystickMontior Joystick_Left " + speed + " " + sp.ElapsedMilliseconds);
            }

            return bRet;
        }

        /// <summary>
        /// Works like Joystick_Left, with its own command strings and the same shared pan-speed
        /// memory. A Right call at the speed of the previous Left call is therefore skipped.
        /// </summary>
        public bool Joystick_Right(int speed)
        {
            bool bRet = true;
            if (m_LastPanSpeed != speed)
            {
                Stopwatch sp = Stopwatch.StartNew();

                m_LastPanSpeed = speed;
                string param = "";
                string cmd = "07 D0 01 55 4A 7F " + PanSpeedTable[Math.Abs(speed)].ToString("X2") + " FF 01 23";
                if (DeviceType == DeviceTypes.CCTV2IP)
                {
                    cmd = "07 FF 01 00 02 20 20 " + PanSpeedTable[Math.Abs(speed)].ToString("X2") + " 00 23";
                    param = BuildParam_PTZ("", cmd);

                    
                }
                else
                {
                    param = BuildParam_PTZ("instruct=move&", cmd);
                }
                Control(param);

                sp.Stop();
                Trace.WriteLine("JoystickMontior Joystick_Right " + speed + " " + sp.ElapsedMilliseconds);
            }
            return bRet;
        }

        /// <summary>
        /// Tilts up at the speed taken from TiltSpeedTable and shares m_LastTiltSpeed with
        /// Joystick_Down and the diagonals. It has no separate CCTV2IP form.
        /// </summary>
        public bool Joystick_Up(int speed)
        {
            bool bRet = true;
            if (m_LastTiltSpeed != speed)
            {
                Stopwatch sp = Stopwatch.StartNew();

                m_LastTiltSpeed = speed;
                // Unlike the pan commands, the tilt byte goes in the eighth position and the
                // seventh is fixed at FF.
                string cmd = "07 D0 01 55 4A EF FF " + TiltSpeedTable[Math.Abs(speed)].ToString("X2") + " 01 23";
                string param = BuildParam_PTZ("instruct=move&", cmd);
                Control(param);

                sp.Stop();
                Trace.WriteLine("JoystickMontior Joystick_Up " + speed + " " + sp.ElapsedMilliseconds);
            }
            return bRet;
        }

        /// <summary>
        /// Mirrors Joystick_Up with a different sixth token. It skips the request under the same
        /// rule on m_LastTiltSpeed.
        /// </summary>
        public bool Joystick_Down(int speed)
        {
            bool bRet = true;

            if (m_LastTiltSpeed != speed)
            {
                Stopwatch sp = Stopwatch.StartNew();
                m_LastTiltSpeed = speed;
                string cmd = "07 D0 01 55 4A DF FF " + TiltSpeedTable[Math.Abs(speed)].ToString("X2") + " 01 23";
                string param = BuildParam_PTZ("instruct=move&", cmd);
                Control(param);

                sp.Stop();
                Trace.WriteLine("JoystickMontior Joystick_Down " + speed + " " + sp.ElapsedMilliseconds);
            }
            return bRet;
        }

        /// <summary>
        /// Sends the zoom-in move on every call with a fixed command. speed is used only in the
        /// trace, and no last-zoom memory is consulted.
        /// </summary>
        public bool Josytick_ZoomIn(int speed)
        {

            Stopwatch sp = Stopwatch.StartNew();
            string cmd = "07 D0 01 55 4A FE FF FF 01 23";
            string param = BuildParam_PTZ("instruct=move&", cmd);
            Control(param);
            sp.Stop();
            Trace.WriteLine("JoystickMontior JoystickMontior Josytick_ZoomIn " + speed + " " + sp.ElapsedMilliseconds);
            return true;
        }

        /// <summary>
        /// Like Josytick_ZoomIn, it sends a fixed command every time and uses speed only in the
        /// trace line.
        /// </summary>
        public bool Josytick_ZoomOut(int speed)
        {
            Stopwatch sp = Stopwatch.StartNew();
            string cmd = "07 D0 01 55 4A FD FF FF 01 23";
            string param = BuildParam_PTZ("instruct=move&", cmd);
            Control(param);
            sp.Stop();
            Trace.WriteLine("JoystickMontior JoystickMontior Josytick_ZoomOut " + speed + " " + sp.ElapsedMilliseconds);
            return true;
        }

        /// <summary>
        /// The three focus methods forward to the table commands and return Control's result. None
        /// of them changes the remembered speeds.
        /// </summary>
        public bool Josytick_AutoFocus()
        {
           return Control(PTZControls.AutoFocus);
       
        }

        public bool Josytick_NearFcous()
        {
           return Control(PTZControls.FocusNear);
        }

        public bool Josytick_FarFcous()
        {
           return Control(PTZControls.FocusFar);
        }

        /// <summary>
        /// Scales a position linearly into a speed: speed = pos × |max_speed − min_speed| / range.
        /// For example, pos 50, range 100, max 6 and min 0 give a rate of 0.06 and a speed of 3.
        /// min_speed only shapes the rate and is not added back.
        /// </summary>
        public bool CalacSpeed(double pos, double range, double max_speed, double min_speed, out double speed)
        { 
            speed = 0;
            bool bRet = true;
            try
            {
                // Double division by zero does not throw. It gives infinity or NaN, so a range of
                // 0 still returns true.
                var rate = Math.Abs(max_speed - min_speed)/ range; 
                var step = pos; 
                speed = step * rate;
            }
            catch (Exception e) { 
                Trace.WriteLine(e.Message);
                bRet = false;
            }

            return bRet;
        }

        /// <summary>
        /// Sends the zoom stop command and, unlike the zoom moves, returns Control's result. The
        /// last-speed memories are left alone.
        /// </summary>
        public bool Josytick_ZoomStop()
        {
            bool bRet = true;
            Stopwatch sp = Stopwatch.StartNew();
            
            string cmd = "07 D0 01 55 4A FC 00 00 01 23";
            string param = BuildParam_PTZ("instruct=move&", cmd);
            bRet = Control(param);
             sp.Stop();
            Trace.WriteLine("JoystickMontior Josytick_ZoomStop " + sp.ElapsedMilliseconds);
            return bRet;
        }

        /// <summary>
        /// Moves up and left using both speed tables and updates both memories together. A change
        /// in either speed resends the command, so pan 2 with tilt 3 followed by pan 2 with tilt 4
        /// sends twice.
        /// </summary>
        public bool Joystick_LeftUp(int pan_speed, int titlt_speed)
        {
            bool bRet = true;
            if (m_LastPanSpeed != pan_speed || m_LastTiltSpeed != titlt_speed)
            {
                Stopwatch sp = Stopwatch.StartNew();
                m_LastPanSpeed = pan_speed;
                m_LastTiltSpeed = titlt_speed;
                // The command carries the pan byte in the seventh position and the tilt byte in
                // the eighth. Pan 1 with tilt 6 gives "... 4A AF 6F FF 01 23".
                string cmd = "07 D0 01 55 4A AF " + PanSpeedTable[Math.Abs(m_LastPanSpeed)].ToString("X2") + " " + TiltSpeedTable[Math.Abs(m_LastTiltSpeed)].ToString("X2") + " 01 23";
                string param = BuildParam_PTZ("instruct=move&", cmd);
                Control(param);
                sp.Stop();
                Trace.WriteLine("JoystickMontior Joystick_LeftUp " + pan_speed + " " + titlt_speed + " " + sp.ElapsedMilliseconds);
            }
            return bRet;
        }

        /// <summary>
        /// Same rules as Joystick_LeftUp, differing only in the sixth token.
        /// </summary>
        public bool Joystick_LeftDwon(int pan_speed, int titlt_speed)
        {
            bool bRet = true;
            if (m_LastPanSpeed != pan_speed || m_LastTiltSpeed != titlt_speed)
            {
                Stopwatch sp = Stopwatch.StartNew();
                m_LastPanSpeed = pan_speed;
                m_LastTiltSpeed = titlt_speed;
                string cmd = "07 D0 01 55 4A 9F " + PanSpeedTable[Math.Abs(m_LastPanSpeed)].ToString("X2") + " " + TiltSpeedTable[Math.Abs(m_LastTiltSpeed)].ToString("X2") + " 01 23";
                string param = BuildParam_PTZ("instruct=move&", cmd);
                Control(param);
                sp.Stop();
                Trace.WriteLine("JoystickMontior Joystick_LeftDwon " + pan_speed + " " + titlt_speed + " " + sp.ElapsedMilliseconds);
            }
            return bRet;
        }

        /// <summary>
        /// Same rules as Joystick_LeftUp, with the pan and tilt memories shared across all four
        /// diagonals.
        /// </summary>
        public bool Joystick_RightUp(int pan_speed, int titlt_speed)
        {
            bool bRet = true;
            if(m_LastPanSpeed != pan_speed || m_LastTiltSpeed != titlt_speed)
            {
                Stopwatch sp = Stopwatch.StartNew();
                m_LastPanSpeed=pan_speed;
                m_LastTiltSpeed=titlt_speed;   
                string cmd = "07 D0 01 55 4A 6F " +PanSpeedTable[Math.Abs(m_LastPanSpeed)].ToString("X2") +" " +TiltSpeedTable[Math.Abs(m_LastTiltSpeed)].ToString("X2") +" 01 23";
                string param = BuildParam_PTZ("instruct=move&",cmd);
                Control(param);
                sp.Stop();
                Trace.WriteLine("JoystickMontior Joystick_RightUp " + pan_speed + " " + titlt_speed + " " + sp.ElapsedMilliseconds);
            }
            return bRet;
        }

        /// <summary>
        /// Same rules as Joystick_LeftUp, differing only in the sixth token of the command.
        /// </summary>
        public bool Joystick_RightDwon(int pan_speed, int titlt_speed)
        {
            bool bRet = true;
            if(m_LastPanSpeed != pan_speed || m_LastTiltSpeed != titlt_speed)
            {
                Stopwatch sp = Stopwatch.StartNew();
                m_LastPanSpeed=pan_speed;
                m_LastTiltSpeed=titlt_speed;  
                string cmd = "07 D0 01 55 4A 5F " +PanSpeedTable[Math.Abs(m_LastPanSpeed)].ToString("X2") +" " +TiltSpeedTable[Math.Abs(m_LastTiltSpeed)].ToString("X2") +" 01 23";
                string param = BuildParam_PTZ("instruct=move&",cmd);
                Control(param);
                sp.Stop();
                Trace.WriteLine("JoystickMontior Joystick_RightDwon " + pan_speed + " " + titlt_speed + " " + sp.ElapsedMilliseconds);
            }
            return bRet;
        }

        /// <summary>
        /// Clears both the pan and tilt memories, since the Stop command it sends is the single
        /// shared Stop, which carries no axis field.
        /// </summary>
        public bool Joystick_PanStop()
        {
            m_LastPanSpeed = m_LastTiltSpeed = 0;
            bool bRet = true;
            bRet = Control(PTZControls.Stop);
            return bRet;
        }

        /// <summary>
        /// Clears only the tilt memory. A later pan call at the last pan speed is still skipped,
        /// even though the shared Stop command was sent.
        /// </summary>
        public bool Joystick_TiltStop()
        {
            m_LastTiltSpeed = 0;
            return Control(PTZControls.Stop);
        }

        /// <summary>
        /// Resets both memories before sending Stop, so the next move call at any nonzero speed is
        /// sent.
        /// </summary>
        public bool Joystick_PanTiltStop()
        {
            m_LastPanSpeed = m_LastTiltSpeed = 0;
            return Control(PTZControls.Stop);
        }

        /// <summary>
        /// For every device type it first stops and clears both speed memories through
        /// Joystick_PanStop, then sends AutoPan_Start and returns that result.
        /// </summary>
        public bool Josytick_AutoPan()
        {
            bool bRet=true;
            
            if (DeviceType == DeviceTypes.DVR)
            {
                Joystick_PanStop();
               bRet= Control(PTZControls.AutoPan_Start);
            }
            else
            {
                Joystick_PanStop();
               bRet= Control(PTZControls.AutoPan_Start); 
            }
            return bRet;
        }

        /// <summary>
        /// Always stops first, then starts cruise 1 to 4. Any other index sends only the stop and
        /// returns true.
        /// </summary>
        public bool Josytick_Cruise_Start(int index)
        {
            bool bRet = true;
            Joystick_PanStop();
           
            switch (index)
            { 
                case 1:
                    bRet=Control(PTZControls.Cruise1_Start); 
                        break;
                case 2:
                    bRet=Control(PTZControls.Cruise2_Start); 
                        break;
                case 3:
                    bRet=Control(PTZControls.Cruise3_Start); 
                        break;
                case 4:
                    bRet=Control(PTZControls.Cruise4_Start); 
                        break;
            }
            return bRet;
        }

        /// <summary>
        /// Saves the current position as one of the 16 numbered presets. Indexes outside 1 to 16
        /// send nothing, and the return is true in every case because Control's result is not kept.
        /// </summary>
        public bool Josytick_SetPreset(int index)
        {
            bool bRet = true;
            switch (index)
            {
                case 1:
                    Control(PTZControls.SetPreset1);
                    break;
                case 2:
                    Control(PTZControls.SetPreset2);
                    break;
                case 3:
                    Control(PTZControls.SetPreset3);
                    break;
                case 4:
                    Control(PTZControls.SetPreset4);
                    break;
                case 5:
                    Control(PTZControls.SetPreset5);
                    break;
                case 6:
                    Control(PTZControls.SetPreset6);
                    break;
                case 7:
                    Control(PTZControls.SetPreset7);
                    break;
                case 8:
                    Control(PTZControls.SetPreset8);
                    break;
                case 9:
                    Control(PTZControls.SetPreset9);
                    break;
                case 10:
                    Control(PTZControls.SetPreset10);
                    break;
                case 11:
                    Control(PTZControls.SetPreset11);
                    break;
                case 12:
                    Control(PTZControls.SetPreset12);
                    break;
                case 13:
                    Control(PTZControls.SetPreset13);
                    break;
                case 14:
                    Control(PTZControls.SetPreset14);
                    break;
                case 15:
                    Control(PTZControls.SetPreset15);
                    break;
                case 16:
                    Control(PTZControls.SetPreset16);
                    break;
                default:
                    break;
            }
            return bRet;
        }

        /// <summary>
        /// Recalls one of the 16 numbered presets, using the same index rules and the same
        /// always-true return as Josytick_SetPreset.
        /// </summary>
        public bool Josytick_GotoPreset(int index)
        {
            bool bRet = true;
            switch (index)
            { 
                case 1:
                    Control(PTZControls.GotoPreset1);
                    break;
                case 2:
                    Control(PTZControls.GotoPreset2);
                    break;
                case 3:
                    Control(PTZControls.GotoPreset3);
                    break;
                case 4:
                    Control(PTZControls.GotoPreset4);
                    break;
                case 5:
                    Control(PTZControls.GotoPreset5);
                    break;
                case 6:
                    Control(PTZControls.GotoPreset6);
                    break;
                case 7:
                    Control(PTZControls.GotoPreset7);
                    break;
                case 8:
                    Control(PTZControls.GotoPreset8);
                    break;
                case 9:
                    Control(PTZControls.GotoPreset9);
                    break;
                case 10:
                    Control(PTZControls.GotoPreset10);
                    break;
                case 11:
                    Control(PTZControls.GotoPreset11);
                    break;
                case 12:
                    Control(PTZControls.GotoPreset12);
                    break;
                case 13:
                    Control(PTZControls.GotoPreset13);
                    break;
                case 14:
                    Control(PTZControls.GotoPreset14);
                    break;
                case 15:
                    Control(PTZControls.GotoPreset15);
                    break;
                case 16:
                    Control(PTZControls.GotoPreset16);
                    break;
                default:
                    break;
            }
            return bRet;
        }

        
        

        /// <summary>
        /// Begins recording a cruise path for index 1 to 4. Any other index sends nothing, and the
        /// result is always true.
        /// </summary>
        public bool Josytick_Cruise_StartRecord(int index)
        {
            bool bRet = true;

            switch (index)
            { 
                case 1:
                    Control(PTZControls.Cruise1_ReocrdStart);
                    break;
                 case 2:
                    Control(PTZControls.Cruise2_ReocrdStart);
                    break;
                 case 3:
                    Control(PTZControls.Cruise3_ReocrdStart);
                    break;
                 case 4:
                    Control(PTZControls.Cruise4_ReocrdStart);
                    break;
            }


            return bRet;
        }

        /// <summary>
        /// Ends recording for cruise 1 to 4 under the same index and return rules as
        /// Josytick_Cruise_StartRecord.
        /// </summary>
        public bool Josytick_Cruise_StopRecord(int index)
        {
            bool bRet = true;

            switch (index)
            {
                case 1:
                    Control(PTZControls.Cruise1_ReocrdStop);
                    break;
                 case 2:
                    Control(PTZControls.Cruise2_ReocrdStop);
                    break;
                 case 3:
                    Control(PTZControls.Cruise3_ReocrdStop);
                    break;
                 case 4:
                    Control(PTZControls.Cruise4_ReocrdStop);
                    break;
            }

            return bRet;
        }

        /// <summary>
        /// Stops movement and clears both memories, then starts sequence 1 whatever the index. It
        /// returns true regardless of the outcome.
        /// </summary>
        public bool Josytick_Sequence_Start(int index)
        {
             bool bRet = true;
             Joystick_PanStop();
             Control(PTZControls.Sequence1_Start);
             return bRet;
        }

        /// <summary>
        /// Always sends the sequence 1 stop and ignores the index.
        /// </summary>
        public bool Josytick_Sequence_Stop(int index)
        {
             bool bRet = true;
             Control(PTZControls.Sequence1_Stop);
             return bRet;
        }

        /// <summary>
        /// time and count build a running total of request times for Joystick_PanTiltZoom. They are
        /// shared by every call on this instance.
        /// </summary>
        long time;
        int count;
        /// <summary>
        /// Sends pan, tilt and zoom together as one PTZ.cgi joystick GET and does not use the
        /// last-speed memories. It always returns true, whatever the request's outcome.
        /// </summary>
        public bool Joystick_PanTiltZoom(int pan_speed, int tilt_speed, int zoom_speed)
        {
            

            bool bRet = true;

            string url = BuildUri("cgi-bin/user/PTZ.cgi");
            // Zoom is reduced to a direction only: any positive speed gives 1, any negative speed
            // gives -1, and 0 gives 0.
            int action=0;
            if (zoom_speed > 0)
            {
                action = 1;
            }
            else if (zoom_speed < 0)
            {
                action = -1;
            }
        
            // url is argument {0} but is not used by the format. Pan 3, tilt -2 and zoom 5 give
            // "action=joystick&move=3,-2,1" before BuildParam processes it.
            string param = BuildParam(string.Format("action=joystick&move={1},{2},{3}", url, pan_speed, tilt_speed,action));
            string src = "";
            url += "?" + param;

            Stopwatch sp = Stopwatch.StartNew();

            // The parameters are already in the URL, and the result of HTTP_Get is not checked.
            HTTP_Get(url, param, ref src);
            sp.Stop();
            CGIProfiling(url, sp);
            Trace.WriteLine(string.Format("JoystickMontior Joystick_PanTiltZoom Pan:{0} Tilt:{1} Zoom{2} {3}", pan_speed, tilt_speed, zoom_speed, sp.ElapsedMilliseconds));
            
            // The check runs before this call's time is added. So the 11th call prints the average
            // of the first 10, then starts a new window with its own time and count 1.
            if (count >= 10)
            {
                Trace.WriteLine(string.Format("JoystickMontior Joystick_PanTiltZoom Avg time:{0} count:{1}", time / count, count));
               count = 0;
               time = 0;
            }


            time += sp.ElapsedMilliseconds;
            count++;
            return bRet;
        }

       
       

        #endregion

        #endregion
    }
}
