/*
 * Adds keypad handling for a joystick whose buttons enter numbers and pick a function, with
 * feedback shown through IQShowInput. Each button-state change runs one pass over all buttons:
 * buttons 0–9 append digits to a text buffer on new presses, held mode buttons choose the function
 * type, and button 11 confirms. Confirming parses the buffer and calls the database or the camera
 * controller for the chosen function. The function type is rebuilt from scratch on every pass, so
 * most modes stay active only while their button is held; only group mode is latched, by button
 * 18. Button 28 is a set mode that turns preset and cruise confirmations into store and record
 * actions, and a cruise recording locks the buffer until set mode is released.
 */
using JoystickProcess.Define;
using QJoystickProcess;
using QJoystickProcessCommon.Define;
using SharpDX.DirectInput;
using System.Collections.Generic;
using System.Diagnostics;

namespace JoystickProcess.Control
{
    public class QJoystick_Control_AVX102 : QJoystick_Control
    {
        /// <summary>
        /// While this is null the button handler returns at once and ignores all input, including
        /// the tracking of digit states.
        /// </summary>
        public IQShowInput ShowInput { get; set; }

        /// <summary>
        /// Cruise number currently being recorded, used to stop that recording when set mode is
        /// released; -1 until the first recording starts.
        /// </summary>
        private int m_LastContent = -1;
        /// <summary>
        /// Function chosen on the previous pass. Digit buttons are tested against it because they
        /// come before the mode buttons in the loop.
        /// </summary>
        private FunctionTypes m_FunctionType;
        /// <summary>
        /// Mirrors button 28 as of the last pass.
        /// </summary>
        private bool m_IsSetMode;
        /// <summary>
        /// False while a cruise recording runs; it blocks digit entry and the clear button.
        /// </summary>
        private bool m_CanChangeContent = true;
        private List<bool> m_FunctionEnables = new List<bool>(); 
        /// <summary>
        /// Previous states of buttons 0–9, used to detect new presses so that a held digit is
        /// entered once.
        /// </summary>
        private bool[] m_LastDigitStates = new bool[10];

        public QJoystick_Control_AVX102(QJoystick jj)
            : base(jj)
        {
            // Joystick is non-null here because the base constructor stored jj first. From now on,
            // every state change runs the handler below.
            Joystick.OnButtonStateChange += Joystick_OnButtonStateChange;
        }

        /// <summary>
        /// Digits typed so far. Cleared by button 10, by button 25 and after every confirm.
        /// </summary>
        private string m_Content= "";

        /// <summary>
        /// True only on the pass where button i goes from released to pressed. Index i must be
        /// below 10 to fit m_LastDigitStates.
        /// </summary>
        private bool IsNewDigitPress(int i)
        {
            return Joystick.ButtonStates[i] && !m_LastDigitStates[i];
        }


        private void Joystick_OnButtonStateChange()
        {
            m_FunctionEnables.Clear();

            if (ShowInput == null)
            {
                return;
            }

            FunctionTypes type = FunctionTypes.None;
            bool isFocous = false;

            // Cases run in index order, so when several mode buttons are held, the highest index
            // sets type last and wins.
            for (int i = 0; i < Joystick.ButtonStates.Count; i++)
            {
                switch (i)
                {
                    case 0:
                        // Example: with the preset button 23 already held, pressing buttons 0 then
                        // 1 turns the buffer into "12". The checks fail while no function is
                        // active, during auto-pan, or while a recording locks the buffer.
                        if (IsNewDigitPress(i)
                            && m_CanChangeContent
                            && m_FunctionType !=   FunctionTypes.None
                            && m_FunctionType  !=  FunctionTypes.SwitchAutoPan
                            )
                        {
                            m_Content += "1";
                            Trace.WriteLine("this.m_Content=" + m_Content );

                            ShowInput.SetData(m_Content);
                        }
                        break;
                    case 1:
                        if (IsNewDigitPress(i)
                            && m_CanChangeContent
                            && m_FunctionType != FunctionTypes.None
                            && m_FunctionType != FunctionTypes.SwitchAutoPan
                            )
                        {
                            m_Content += "2";
                            ShowInput.SetData(m_Content);
                        }
                        break;
                    case 2:
                        if (IsNewDigitPress(i)
                            && m_CanChangeContent
                            && m_FunctionType != FunctionTypes.None
                            && m_FunctionType != FunctionTypes.SwitchAutoPan
                            )
                        {
                            m_Content += "3";
                            ShowInput.SetData(m_Content);
                        }
                        break;
                    case 3:
                        if (IsNewDigitPress(i)
                            && m_CanChangeContent
                            && m_FunctionType != FunctionTypes.None
                            && m_FunctionType != FunctionTypes.SwitchAutoPan
                            )
                        {
                            m_Content += "4";
                            ShowInput.SetData(m_Content);
                        }
                        break;
                    case 4:
                        if (IsNewDigitPress(i)
                            && m_CanChangeContent
                            && m_FunctionType != FunctionTypes.None
                            && m_FunctionType != FunctionTypes.SwitchAutoPan
                            )
                        {
                            m_Content += "5";
                            ShowInput.SetData(m_Content);
                        }
                        break;
                    case 5:
                        if (IsNewDigitPress(i)
                            && m_CanChangeContent
                            && m_FunctionType != FunctionTypes.None
                            && m_FunctionType != FunctionTypes.SwitchAutoPan
                            )
                        {
                            m_Content += "6";
                            ShowInput.SetData(m_Content);
                        }
                        break;
                    case 6:
                        if (IsNewDigitPress(i)
                            && m_CanChangeContent
                            && m_FunctionType != FunctionTypes.None
                            && m_FunctionType != FunctionTypes.SwitchAutoPan
                            )
                        {
                            m_Content += "7";
                            ShowInput.SetData(m_Content);
                        }
                        break;
                    case 7:
                        if (IsNewDigitPress(i)
                            && m_CanChangeContent
                            && m_FunctionType != FunctionTypes.None
                            && m_FunctionType != FunctionTypes.SwitchAutoPan
                            )
                        {
                            m_Content += "8";
                            ShowInput.SetData(m_Content);
                        }
                        break;
                    case 8:
                        if (IsNewDigitPress(i)
                            && m_CanChangeContent
                            && m_FunctionType != FunctionTypes.None
                            && m_FunctionType != FunctionTypes.SwitchAutoPan
                            )
                        {
                            m_Content += "9";
                            ShowInput.SetData(m_Content);
                        }
                        break;
                    case 9:
                        if (IsNewDigitPress(i)
                            && m_CanChangeContent
                            && m_FunctionType != FunctionTypes.None
                            && m_FunctionType != FunctionTypes.SwitchAutoPan
                            )
                        {
                            // Button 9 enters the digit 0, after 1–9 on buttons 0–8.
                            m_Content += "0";
                            ShowInput.SetData(m_Content);
                        }
                        break;
                    case 10:
                        // Clears on every pass while held, not only on the new press.
                        if (Joystick.ButtonStates[i] && m_CanChangeContent)
                        {
                            ShowInput.Clear();
                            m_Content = "";
                        }
                        break;
                    case 11:
                        {
                            // Only recorded here. The confirm runs after the loop, once every mode
                            // button has set type.
                            isFocous = Joystick.ButtonStates[i];
                        }
                        break;
                    case 12:
                        // Near, far and auto focus (buttons 12, 13, 17) are sent on every pass in
                        // which the button is down, not only on a new press.
                        if (Joystick.ButtonStates[i] && JoystickControl != null)
                        {
                            JoystickControl.Josytick_NearFcous();
                        }
                        break;
                    case 13:
                        if (Joystick.ButtonStates[i] && JoystickControl != null)
                        {
                            JoystickControl.Josytick_FarFcous();
                        }
                        break;
                    case 17:
                        if (Joystick.ButtonStates[i] && JoystickControl != null)
                        {
                            JoystickControl.Josytick_AutoFocus();
                        }
                        break;
                    case 18:
                        // Reads buttons 22–25 directly, so the device must report at least 26
                        // buttons once it reports 19. The toggle has no edge detection: every pass
                        // with 18 down and no mode button held flips group mode on or off.
                        if (!Joystick.ButtonStates[22] && !Joystick.ButtonStates[23]
                           && !Joystick.ButtonStates[24] && !Joystick.ButtonStates[25]
                            && Joystick.ButtonStates[i]
                            )
                        {
                            if (m_FunctionType != FunctionTypes.SwitchGroup)
                            {
                                type = m_FunctionType = FunctionTypes.SwitchGroup;
                            }
                            else
                            {
                                type = m_FunctionType = FunctionTypes.None;
                            }
                        }
                        // Keeps group mode latched across passes, since type otherwise starts at
                        // None each time.
                        if (m_FunctionType == FunctionTypes.SwitchGroup)
                        {
                            type = FunctionTypes.SwitchGroup;
                        }
                        break;
                    case 25:
                        {
                            // While 25 is held, auto-pan is re-sent and the buffer cleared on each
                            // pass. On release, the pan is stopped only if auto-pan was the
                            // function on the previous pass.
                            if (JoystickControl != null)
                            {
                                if (Joystick.ButtonStates[i])
                                {
                                    m_Content = "";
                                    ShowInput.SetData("");
                                    type = FunctionTypes.SwitchAutoPan;
                                    JoystickControl.Josytick_AutoPan();
                                }
                                else
                                {
                                    if (m_FunctionType == FunctionTypes.SwitchAutoPan)
                                    {
                                        m_FunctionType = FunctionTypes.None;
                                        JoystickControl.Joystick_PanStop();
                                    }
                                }
                            }
                        }
                        break;
                    case 22:
                        if (Joystick.ButtonStates[i])
                        {
                            type = FunctionTypes.SwitchChannel;
                        }
                        break;
                    case 23:
                        if (Joystick.ButtonStates[i])
                        {
                            type = FunctionTypes.SwitchPreset;
                        }
                        break;
                    case 24:
                        if (Joystick.ButtonStates[i])
                        {
                            type = FunctionTypes.SwitchSequence;
                        }

                        break;
                    case 26:
                        if (Joystick.ButtonStates[i])
                        {
                            type = FunctionTypes.SwitchCruise;
                        }

                        break;
                    case 28:
                        {
                            // Acts only when button 28 changes state.
                            if (m_IsSetMode != Joystick.ButtonStates[i])
                            {
                                if (m_IsSetMode)
                                {
                                    // While a recording locks the buffer, the switch is forced
                                    // into the cruise case. Releasing set mode then stops that
                                    // recording using the number in m_LastContent and unlocks the
                                    // buffer.
                                    switch (m_CanChangeContent ? m_FunctionType : FunctionTypes.SwitchCruise)
                                    {
                                        case FunctionTypes.SwitchCruise:
                                            {
                                                //中断录制
                                                if (!m_CanChangeContent)
                                                {
                                                    JoystickControl.Josytick_Cruise_StopRecord(m_LastContent);
                                                }
                                                m_CanChangeContent = true;
                                            }
                                            break;
                                    }
                                }
                                m_IsSetMode = Joystick.ButtonStates[i];
                            }
                        }
                        break;
                }
            }
            // The buffer must parse as a positive int. An empty buffer, zero, or more digits than
            // an int holds fail here and only clear the buffer; "007" parses to 7 and is accepted.
            if (isFocous)
            {
                int value;
                bool rs = int.TryParse(m_Content, out value);
                if (rs && value > 0)
                {
                    switch (m_FunctionType)
                    {
                        case FunctionTypes.SwitchGroup:
                            {
                                // The second argument is always -1 from this path.
                                DB.SetGroupIDToSelections(value, -1);
                                Trace.WriteLine("");
                                break;
                            }
                        case FunctionTypes.SwitchChannel:
                            {
                                int intValue;
                                // Parses the same buffer again, so intValue equals value.
                                if (int.TryParse(m_Content, out intValue))
                                {
                                    PTZParameter info;
                                    DB.SetDevicIDToSections(intValue, out info);
                                }

                                break;
                            }
                        case FunctionTypes.SwitchPreset:
                            {
                                if (JoystickControl != null)
                                {
                                    // Set mode selects SetPreset; otherwise GotoPreset is sent.
                                    if (m_IsSetMode)
                                    {
                                        Trace.WriteLine("SetPreset " + value);
                                        JoystickControl.Josytick_SetPreset(value);
                                    }
                                    else
                                    {
                                        Trace.WriteLine("GotoPreset " + value );
                                        JoystickControl.Josytick_GotoPreset(value);
                                    }
                                }
                                break;
                            }
                        case FunctionTypes.SwitchSequence:
                            {
                                if (JoystickControl != null)
                                {
                                    JoystickControl.Josytick_Sequence_Start(value);
                                }
                            }
                            break;
                        case FunctionTypes.SwitchCruise:
                            {
                                if (JoystickControl != null)
                                {
                                    // In set mode, recording starts and the buffer locks until
                                    // button 28 is released. Example: holding 26 and 28, typing 12
                                    // and pressing 11 starts recording 12, and releasing 28 later
                                    // sends Josytick_Cruise_StopRecord(12).
                                    if (m_IsSetMode)
                                    {
                                        m_LastContent = value;
                                        JoystickControl.Josytick_Cruise_StartRecord(value);
                                        m_CanChangeContent = false;
                                    }
                                    else
                                    {
                                        JoystickControl.Josytick_Cruise_Start(value);
                                    }
                                }
                            }
                            break;
                    }
                }
                // The buffer and display are cleared after every confirm, whether or not the value
                // was accepted.
                m_Content = "";
                ShowInput.Clear();
            }


            // Replaces the stored function with this pass's result, so releasing a mode button
            // before confirming drops that mode.
            m_FunctionType = type;
            string modeName = "";
            // The Set tag appears only for cruise; set mode for presets shows no tag.
            if (m_IsSetMode)
            {
                if (m_FunctionType == FunctionTypes.SwitchCruise)
                {
                    modeName = $"  Set  ";
                }
            }

            ShowInput.SetFunction($"{BuildFunctionType()}", modeName, "");

            // Recorded last so the next pass can detect new digit presses. Bounded by both lengths
            // for devices with fewer than ten buttons.
            for (int k = 0; k < m_LastDigitStates.Length && k < Joystick.ButtonStates.Count; k++)
            {
                m_LastDigitStates[k] = Joystick.ButtonStates[k];
            }
        }

        /// <summary>
        /// Returns the localized label for the current function from ShowInput.Lang, or an empty
        /// string for None or when ShowInput is null.
        /// </summary>
        private string BuildFunctionType()
        {
            string data = "";
            if (ShowInput != null)
            {
                switch (m_FunctionType)
                {
                    case FunctionTypes.SwitchGroup:
                        data = $"{ShowInput.Lang.FunctionType_Group}";

                        break;
                    case FunctionTypes.SwitchCruise:
                        data = $"{ShowInput.Lang.FunctionType_Cruise}";

                        break;
                    case FunctionTypes.SwitchAutoPan:
                        data = $"{ShowInput.Lang.FunctionType_AutoPan}";

                        break;
                    case FunctionTypes.SwitchChannel:
                        data = $"{ShowInput.Lang.FunctionType_Channel}";

                        break;
                    case FunctionTypes.SwitchPreset:
                        data = $"{ShowInput.Lang.FunctionType_Preset}";

                        break;
                    case FunctionTypes.SwitchSequence:
                        {
                            data = $"{ShowInput.Lang.FunctionType_Sequence}";
                        }
                        break;
                }
            }
            return data;
        }


    }
}
