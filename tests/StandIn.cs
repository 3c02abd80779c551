/*
 * Helpers that read and write controller properties through a command server, bypassing Motion, so
 * that tests can check what Motion wrote.
 */
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Internal;
using DRAVEVIO.Robotics.Dcl.Motion;

namespace MotionTests
{
    /// <summary>
    /// Reaches the stand-in controller directly, as its own programs (and a RAPID program) would.
    /// </summary>
    internal static class StandIn
    {
        internal static string UnitUrl(string name)
        {
            // Builds the path of a mechanical unit under the controller URL, and it matches the
            // Url that MechUnitInfo reports.
            return DclBase.ControllerUrl + "/MOTIONSYSTEM/MECHUNITS/" + name;
        }

        internal static string Get(string url, string property, string args = "")
        {
            string value;
            // Each call opens a fresh command server and disposes it once the value has been read.
            using (CmdServer server = CmdServer.CreateCmdServer())
            {
                server.Get(url, property, args, out value);
            }
            return value;
        }

        internal static void Set(string url, string property, string value)
        {
            using (CmdServer server = CmdServer.CreateCmdServer())
            {
                server.Set(url, property, value);
            }
        }

        internal static MechUnit Open(string name)
        {
            // Throws for an unknown name, as CreateFromName does, and the caller must dispose the
            // unit.
            return new MechUnit(MechUnitInfo.CreateFromName(name));
        }
    }
}
