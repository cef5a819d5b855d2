using JoystickProcess;

namespace QJoystickProcess
{
    /// <summary>
    /// Shows the keypad's entry: the number typed so far, and the function and mode it is for, in the labels of Lang.
    /// </summary>
    public interface IQShowInput
    {
        Language Lang { get; }

        void SetData(string text);

        void Clear();

        void SetFunction(string function, string mode, string extra);
    }
}
