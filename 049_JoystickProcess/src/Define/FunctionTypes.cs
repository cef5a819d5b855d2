namespace JoystickProcess.Define
{
    /// <summary>
    /// What the number entered on the keypad selects: a channel, a group, a preset, a sequence or a cruise; or the
    /// auto pan held down; None takes no number.
    /// </summary>
    public enum FunctionTypes
    {
        None,
        SwitchChannel,
        SwitchGroup,
        SwitchPreset,
        SwitchSequence,
        SwitchCruise,
        SwitchAutoPan
    }
}
