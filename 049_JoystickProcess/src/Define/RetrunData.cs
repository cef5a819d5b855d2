/*
 * Pairs a FunctionTypes value with an integer; the constructor sets both, and both remain settable
 * afterwards.
 */
using CGICommand;
using SharpDX.DirectInput;

namespace JoystickProcess.Define
{
    public class RetrunData
    {
        public RetrunData(FunctionTypes type, int data)
        {
            this.Types = type;
            this.Data = data;
        }

        public FunctionTypes Types { get; set; }
        public int Data { get; set; }
    }
}
