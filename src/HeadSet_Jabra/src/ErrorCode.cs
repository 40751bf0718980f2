/*
 * Numeric codes passed to the log writer for SDK start-up, command, shutdown and device-change
 * failures.
 */
namespace HeadSets.Jabra
{
    internal enum ErrorCode
    {
        JabraInitializingSdkError = 3000,
        JabraCommandError         = 3001,
        JabraTerminateError       = 3002,
        DeviceStateChangeError    = 3003,
    }
}
