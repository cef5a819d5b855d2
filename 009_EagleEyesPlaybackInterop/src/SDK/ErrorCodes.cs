/*
 * Defines named integer result codes. Success is 1, Fail is 0, and the rest have specific names.
 */
namespace EagleEyesPlayback_Interop.SDK
{
    public enum ErrorCodes
    {
        Fail = 0,
        Success = 1,
        LoginFail = -2,
        HDBusy = -15,
        NoRecord = -16,
        NoRecord1 = -17,
        ConnectErr = 18,
        SystemBusy = -33,
    }
}
