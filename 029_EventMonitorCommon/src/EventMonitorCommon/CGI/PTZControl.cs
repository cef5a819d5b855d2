/*
 * Sends pan-tilt-zoom commands and preset and limit queries to a device by posting form strings to
 * CGI paths built from the inherited IP and Port. Fixed movement commands go through a table,
 * filled once in the constructor, that maps PTZControls values to serial data strings;
 * Control(PTZControls) wraps the chosen string in a Serial.cgi write request, and Control(string)
 * posts a caller-built body to the same path. Absolute slider positions and the limit and location
 * queries go to PTZ.cgi, and preset list, add and delete go to Preset.cgi. InitPTZLocationControl
 * reads the limit reply into six properties. The command methods turn exceptions into false and
 * Error, while the query and preset methods let exceptions reach the caller.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Diagnostics;

namespace EventMonitorCommon.CGI
{
    public class PTZControl : CGI
    {
        #region Definition
        /// <summary>
        /// Not every value has a table entry: the three Slider_ values are handled only by
        /// PTZ_Slider, and every other value has an entry in m_PTZTable.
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
            GotoPreset16
        }
        #endregion

        #region Table
        /// <summary>
        /// Filled only in the constructor; each value is a space-separated byte string sent
        /// unchanged as the data field by Control(PTZControls).
        /// </summary>
        private Dictionary<PTZControls, string> m_PTZTable;
        #endregion

        /// <summary>
        /// Pan, tilt and zoom limits; they stay 0 until InitPTZLocationControl fills them from the
        /// device's limit reply.
        /// </summary>
        public int LimitPanLeft { get; set; }
        public int LimitPanRight { get; set; }
        public int LimitTiltUp { get; set; }
        public int LimitTiltDown { get; set; }
        public int ZoomMin { get; set; }
        public int ZoomMax { get; set; }

        public PTZControl()
        {
            // Dictionary.Add throws on a duplicate key, so each enum value may be added only once
            // here.
            m_PTZTable = new Dictionary<PTZControls, string>();
            m_PTZTable.Add(PTZControls.Up, "07 D0 01 55 4B EF FF 5F 00 23");
            // Turbo and Continuous entries carry the same string; Control(PTZControls) tells them
            // apart only by adding instruct=move for the Continuous ones.
            m_PTZTable.Add(PTZControls.Up_Turbo, "07 D0 01 55 4B EF FF 5F 01 23");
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
            // ZoomInMax and ZoomOutMax reuse the ZoomIn and ZoomOut strings; what differs on the
            // wire is the instruct=limit field that Control(PTZControls) adds for them.
            m_PTZTable.Add(PTZControls.ZoomInMax, "07 D0 01 55 4B FE FF 6E 00 23");
            m_PTZTable.Add(PTZControls.ZoomOutMax, "07 D0 01 55 4B FD FF 6D 00 23");
            m_PTZTable.Add(PTZControls.AutoTracking, "07 D0 01 55 4B FF FD 6D 00 23");
            m_PTZTable.Add(PTZControls.AutoPan, "07 D0 01 55 4B FF EF 5F 00 23");
            m_PTZTable.Add(PTZControls.FocusNear, "07 D0 01 55 4B F7 FF 67 00 23");
            m_PTZTable.Add(PTZControls.FocusFar, "07 D0 01 55 4B FB FF 6B 00 23");

            // Stop's string is shorter than the other entries and is sent as it stands.
            m_PTZTable.Add(PTZControls.Stop, "07 D0 00 00 4B FF FF 00");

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
        }

        /// <summary>
        /// Moves one axis to an absolute position by choosing the Mode number and Location field
        /// from the control and posting to PTZ.cgi. For Slider_Pan with pos 120 the body is
        /// action=set&amp;Mode=4&amp;info=location&amp;LocationP=120. Any other control sends
        /// nothing and returns true. pos is not compared with the Limit properties here.
        /// </summary>
        public bool PTZ_Slider(PTZControls control, int pos)
        {
            bool isPass = true;

            try
            {
                if (control == PTZControls.Slider_Pan)
                {
                    string URL = "http://" + IP + ":" + Port + "/cgi-bin/user/PTZ.cgi";
                    string buffer = "action=set&Mode=4&info=location&LocationP=" + pos;
                    string response = "";
                    if (!HTTP_Post(URL, buffer, ref response))
                    {
                        isPass = false;
                    }
                    
                }
                else if (control == PTZControls.Slider_Zoom)
                {
                    string URL = "http://" + IP + ":" + Port + "/cgi-bin/user/PTZ.cgi";
                    string buffer = "action=set&Mode=6&info=location&LocationZ=" + pos;
                    string response = "";
                    if (!HTTP_Post(URL, buffer, ref response))
                    {
                        isPass = false;
                    }
                }
                else if(control == PTZControls.Slider_Tilt)
                {
                    string URL = "http://" + IP + ":" + Port + "/cgi-bin/user/PTZ.cgi";
                    string buffer = "action=set&Mode=5&info=location&LocationT=" + pos;
                    string response = "";
                    if (!HTTP_Post(URL, buffer, ref response))
                    {
                        isPass = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from building or posting the request are traced, kept in Error for
                // the caller to inspect, and turned into a false result.
                Trace.WriteLine(ex.Message);
                Error = ex;
                isPass = false;
            }

            return isPass;
        }

        /// <summary>
        /// Posts cmd unchanged as the whole body to Serial.cgi, so the caller must supply the
        /// complete form string; returns false if the post reports failure or throws.
        /// </summary>
        public bool Control(string cmd)
        {
            bool isPass = true;

            try
            {
                string URL = "http://" + IP + ":" + Port + "/cgi-bin/user/Serial.cgi";
                string buffer = cmd;
                string response = "";
                if (!HTTP_Post(URL, buffer, ref response))
                {
                    isPass = false;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Error = ex;
                isPass = false;
            }
            return isPass;
        }

        /// <summary>
        /// Sends the table entry for control as a serial write. A control without an entry, such as
        /// a Slider_ value, sends nothing and returns true.
        /// </summary>
        public bool Control(PTZControls control)
        {
            bool isPass = true;

            try
            {
                if (m_PTZTable.ContainsKey(control))
                {
                    string instruct = "";
                    // The optional instruct field sits between channel and data; for
                    // Left_Continuous the body reads
                    // action=write&device=MASTER&channel=1&instruct=move&data= followed by that
                    // entry's table string, while plain Left has no instruct field.
                    if (control == PTZControls.ZoomOutMax || control == PTZControls.ZoomInMax)
                    {
                        instruct = "instruct=limit&";
                    }
                    else if (control == PTZControls.Up_Continuous ||
                             control == PTZControls.Down_Continuous ||
                             control == PTZControls.Right_Continuous ||
                             control == PTZControls.Left_Continuous)
                    {
                        instruct = "instruct=move&";
                    }
                    else if (control == PTZControls.GotoPreset1)
                    {
                        instruct = "";
                    }

                    string URL = "http://" + IP + ":" + Port + "/cgi-bin/user/Serial.cgi";
                    string buffer = "action=write&device=MASTER&channel=1&" + instruct + "data=" + m_PTZTable[control];
                    string response = "";
                    if (!HTTP_Post(URL, buffer, ref response))
                    {
                        isPass = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Error = ex;
                isPass = false;
            }
            return isPass;
        }

        /// <summary>
        /// Queries the limits and copies six named values from the reply into the properties. The
        /// result of GetPTZLimit is not checked, so the lookups run on whatever src holds
        /// afterwards. One number variable is reused across all six lookups.
        /// </summary>
        public void InitPTZLocationControl()
        {
            string src = "";
            GetPTZLimit(ref src);

            int number = 0;

            GetItemValue(src, "PanLLimit", ref number);
            LimitPanLeft = number;

            GetItemValue(src, "PanRLimit", ref number);
            LimitPanRight = number;

            GetItemValue(src, "TiltULimit", ref number);
            LimitTiltUp = number;

            GetItemValue(src, "TiltDLimit", ref number);
            LimitTiltDown = number;

            GetItemValue(src, "ZoomWLimit", ref number);
            ZoomMin = number;

            // Only the last lookup is guarded: if it throws, the exception is traced and ZoomMax
            // gets whatever number holds, which is the ZoomWLimit value unless the call changed it
            // first. GetPTZLimit and the first five lookups are unguarded, so their exceptions
            // reach the caller.
            try
            {
                GetItemValue(src, "ZoomTLimit", ref number);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }

            ZoomMax = number;
        }

        /// <summary>
        /// Posts the limit query to PTZ.cgi and returns the raw reply in src for
        /// InitPTZLocationControl to parse; unlike the command methods it has no try/catch, so
        /// exceptions reach the caller.
        /// </summary>
        public bool GetPTZLimit(ref string src)
        {
            bool isPass = true;
            string URL = "http://" + IP + ":" + Port + "/cgi-bin/user/PTZ.cgi";
            string buffer = "action=query&info=ptz_limit";
            if (!HTTP_Post(URL, buffer, ref src))
            {
                isPass = false;
            }
            return isPass;
        }

        /// <summary>
        /// Same pattern as GetPTZLimit but asks for the current location; the reply is returned in
        /// src unparsed.
        /// </summary>
        public bool GetPTZPos(ref string src)
        {
            bool isPass = true;
            string URL = "http://" + IP + ":" + Port + "/cgi-bin/user/PTZ.cgi";
            string buffer = "action=query&info=location";
            if (!HTTP_Post(URL, buffer, ref src))
            {
                isPass = false;
            }
            return isPass;
        }

        /// <summary>
        /// Lists presets from the supervisor Preset.cgi path; the raw reply comes back in src and
        /// exceptions are not caught.
        /// </summary>
        public bool GetPreset(ref string src)
        {
            bool isPass = true;
            string URL = "http://" + IP + ":" + Port + "/cgi-bin/supervisor/Preset.cgi";
            string buffer = "action=list";
            if (!HTTP_Post(URL, buffer, ref src))
            {
                isPass = false;
            }
            return isPass;
        }

        /// <summary>
        /// Adds a preset through action=join; name is appended to the body exactly as given.
        /// </summary>
        public bool AddPreset(string name)
        {
            bool isPass = true;
            string URL = "http://" + IP + ":" + Port + "/cgi-bin/supervisor/Preset.cgi";
            string buffer = "action=join&name=" + name;
            string response = "";
            if (!HTTP_Post(URL, buffer, ref response))
            {
                isPass = false;
            }
            return isPass;
        }

        /// <summary>
        /// Deletes a preset by number; the int is written in decimal, so index 3 gives
        /// action=del&amp;no=3.
        /// </summary>
        public bool RemovePreset(int index)
        {
            bool isPass = true;
            string URL = "http://" + IP + ":" + Port + "/cgi-bin/supervisor/Preset.cgi";
            string buffer = "action=del&no=" + index;
            string response = "";
            if (!HTTP_Post(URL, buffer, ref response))
            {
                isPass = false;
            }
            return isPass;
        }

        /// <summary>
        /// Moves to a preset by name through PTZ.cgi rather than Preset.cgi, separately from the
        /// GotoPresetN table entries, which go out as serial writes via Control(PTZControls).
        /// </summary>
        public bool GotoPreset(string posname)
        {
            bool isPass = true;
            string URL = "http://" + IP + ":" + Port + "/cgi-bin/user/PTZ.cgi";
            string buffer = "action=goto&preset_name=" + posname;
            string response = "";
            if (!HTTP_Post(URL, buffer, ref response))
            {
                isPass = false;
            }
            return isPass;
        }

    }
}
