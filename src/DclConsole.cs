using System.Diagnostics;

namespace DRAVEVIO.Robotics.Dcl.Internal
{
    /// <summary>
    /// The SDK's diagnostic output. It goes to the trace listeners, not to the console of the
    /// program that uses the SDK.
    /// </summary>
    internal static class DclConsole
    {
        internal static void WriteLine(string format, params object[] args)
        {
            Trace.WriteLine(string.Format(format, args));
        }
    }
}
