// Stand-in for the robot controller's command server: it is not rebuilt here. It reads and writes
// the values of the one stand-in controller (StandInController), and does the few things that the
// controller itself does when a command arrives.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using DRAVEVIO.Robotics.Dcl.Rapid;

namespace DRAVEVIO.Robotics.Dcl.Internal
{
    public class CmdServer : IDisposable
    {
        private const int CalibrationErrorCode = unchecked((int)0xC004A807);
        private static readonly string[] PointListWords = { "ROBOT", "ROBOT2", "SINGLE", "SINGLE2", "ZDEF" };
        private static readonly Regex Number = new Regex(@"[-+]?(\d+\.?\d*|\.\d+)([eE][-+]?\d+)?");

        private CmdServer()
        {
        }

        public static CmdServer CreateCmdServer()
        {
            return new CmdServer();
        }

        public int Get(string url, string property, string args, out string value)
        {
            if (property == "MecunitsMode")
            {
                value = MechUnitsMode();
            }
            else if (property == "Calib")
            {
                value = Calibrate(args);
            }
            else
            {
                value = StandInController.Get(url, property, args);
            }
            return 0;
        }

        public void Set(string url, string property, string value)
        {
            switch (property)
            {
                case "Mode":
                    StandInController.Store(url, property, string.Empty, value);
                    string motionSystem = DclBase.ControllerUrl + "/MOTIONSYSTEM";
                    string count;
                    StandInController.TryGet(motionSystem, "MecModeChCo", string.Empty, out count);
                    StandInController.Store(motionSystem, "MecModeChCo", string.Empty,
                                            (Convert.ToInt32(count) + 1).ToString(CultureInfo.InvariantCulture));
                    break;
                case "FineCalibrate":
                case "Syncronize":
                    StandInController.Store(url, "Status", value, "Synchronized");
                    break;
                case "Commutate":
                    StandInController.Store(url, "Status", value, "NotCalibrated");
                    break;
                case "BaseFrame":
                    StandInController.Store(url, property, string.Empty, PoseValue(value));
                    break;
                case "AxisPose":
                    string axis = value.Substring(0, value.IndexOf(" -Pose"));
                    StandInController.Store(url, property, axis, PoseValue(value));
                    break;
                default:
                    StandInController.Store(url, property, string.Empty, value);
                    break;
            }
            if (url == DclBase.ControllerUrl + "/RAPID" && property == "Execution")
            {
                if (value == "Running")
                {
                    StandInController.RaiseExecutionChange(ExecutionEvent.Entering);
                }
                else if (value == "Stopped")
                {
                    StandInController.RaiseExecutionChange(ExecutionEvent.Exiting);
                }
            }
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// "-Pose [x,y,z],[q1,q2,q3,q4]" as the controller answers a frame: "x,y,z,q1,q2,q3,q4".
        /// </summary>
        private static string PoseValue(string args)
        {
            string pose = args.Substring(args.IndexOf("-Pose") + "-Pose".Length);
            return pose.Replace("[", string.Empty).Replace("]", string.Empty).Trim();
        }

        /// <summary>
        /// The activation of every unit: "-noelts N" and, per unit, its name, whether it is active
        /// and its mode.
        /// </summary>
        private static string MechUnitsMode()
        {
            List<string> units = new List<string>();
            foreach (string name in StandInController.Children(DclBase.ControllerUrl + "/MOTIONSYSTEM/MECHUNITS"))
            {
                string mode;
                if (StandInController.TryGet(DclBase.ControllerUrl + "/MOTIONSYSTEM/MECHUNITS/" + name, "Mode", string.Empty, out mode))
                {
                    units.Add(string.Format("-name {0} -active {1} -mode {2}", name, mode == "Activated" ? 1 : 0, mode));
                }
            }
            return string.Format("-noelts {0} {1}", units.Count, string.Join(" ", units));
        }

        /// <summary>
        /// Computes a frame from the measured points: the position of each [...] group after a
        /// point-list word is a point; the frame lies at their centroid, and the errors are the
        /// largest, smallest and mean distance of the points from it.
        /// </summary>
        private static string Calibrate(string args)
        {
            List<double[]> points = new List<double[]>();
            bool inPoints = false;
            foreach (string word in args.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (Array.IndexOf(PointListWords, word) >= 0)
                {
                    inPoints = true;
                }
                else if (inPoints && word.StartsWith("["))
                {
                    MatchCollection numbers = Number.Matches(word);
                    points.Add(new double[] {
                        double.Parse(numbers[0].Value, CultureInfo.InvariantCulture),
                        double.Parse(numbers[1].Value, CultureInfo.InvariantCulture),
                        double.Parse(numbers[2].Value, CultureInfo.InvariantCulture) });
                }
            }
            if (points.Count == 0)
            {
                throw new GeneralException("No points to calibrate from", CalibrationErrorCode, null);
            }

            double[] centre = new double[3];
            foreach (double[] point in points)
            {
                for (int i = 0; i < 3; i++)
                {
                    centre[i] += point[i];
                }
            }
            for (int i = 0; i < 3; i++)
            {
                centre[i] /= points.Count;
            }
            double max = 0, min = double.MaxValue, sum = 0;
            foreach (double[] point in points)
            {
                double dx = point[0] - centre[0], dy = point[1] - centre[1], dz = point[2] - centre[2];
                double distance = Math.Sqrt(dx * dx + dy * dy + dz * dz);
                max = Math.Max(max, distance);
                min = Math.Min(min, distance);
                sum += distance;
            }
            return string.Format(CultureInfo.InvariantCulture, "<{0},{1},{2},1,0,0,0,{3},{4},{5}>",
                                 centre[0], centre[1], centre[2], max, min, sum / points.Count);
        }
    }
}
