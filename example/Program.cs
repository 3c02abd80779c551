/*
 * Prints each mechanical unit that Motion lists, then wraps the unit Motion names as active in a
 * MechUnit, prints its status, tool, axes and World position, and sets its motion mode to Linear
 * before printing the mode back. The nested using blocks dispose the MechUnit before the Motion it
 * was looked up from.
 */
using System;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DRAVEVIO.Robotics.Dcl.Motion;

namespace MotionExample
{
    /// <summary>
    /// Lists the units of the stand-in controller, then shows the active unit and jogs it in Linear.
    /// </summary>
    class Program
    {
        static void Main()
        {
            using (Motion motion = new Motion())
            {
                foreach (MechUnitInfo info in motion.MechUnits)
                {
                    Console.WriteLine("{0,-10} {1,-8} {2} axes, base frame {3}", info.Name, info.Type, info.NoOfAxis, info.BaseFrameType);
                }
                Console.WriteLine("Active unit: {0}", motion.ActiveMechUnitName);

                using (MechUnit unit = new MechUnit(motion.GetMechUnitInfoFromName(motion.ActiveMechUnitName)))
                {
                    Console.WriteLine("Status {0}, task {1}", unit.Status, unit.Task);
                    Console.WriteLine("Tool {0}, work object {1}, payload {2}", unit.ActiveToolName, unit.ActiveWorkObjectName, unit.ActivePayLoadName);
                    foreach (AxisInfo axis in unit.Axes)
                    {
                        Console.WriteLine("Axis {0}: {1} (motor {2})", axis.Index, axis.Name, axis.MotorName);
                    }

                    RobTarget target;
                    unit.GetPosition(out target, CoordinateSystemType.World);
                    // Pos and Orient format themselves as bracketed lists in the invariant
                    // culture, so X=100.5 prints as 100.5 with a dot on any locale.
                    Console.WriteLine("Position in World: {0} {1}", target.Trans, target.Rot);

                    unit.MotionMode = MotionModeType.Linear;
                    Console.WriteLine("Motion mode {0}, coordinate system {1}", unit.MotionMode, unit.CoordSystem);
                }
            }
        }
    }
}
