using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DRAVEVIO.Robotics.Dcl.Motion;
using DRAVEVIO.Robotics.Dcl.Rapid;
using Xunit;

namespace MotionTests
{
    public class CalibrationTests
    {
        /// <summary>
        /// The axes travel as one parameter named Axes of type Num, and the method's own
        /// RunMethodCallback is called with the method itself as its first argument.
        /// </summary>
        private static MethodReadyEventArgs Run(Method method, AxisInfoCollection axes)
        {
            MethodParameterCollection parameters = new MethodParameterCollection();
            parameters.Add(new MethodParameter("Axes", RapidDataType.Num, axes));
            return method.RunMethodCallback(method, parameters);
        }

        /// <summary>
        /// Matches on Name, not Id; the STN_1 methods all share one Name and differ only by Id, so
        /// that test picks them by index instead.
        /// </summary>
        private static Method Find(MethodCollection methods, string name)
        {
            return methods.Find(method => method.Name == name);
        }

        /// <summary>
        /// Only the translation, Q1 = 1 and the first external axis at 250 are set; every other
        /// field keeps whatever a new RobTarget holds.
        /// </summary>
        private static RobTarget Point(float x, float y, float z)
        {
            RobTarget target = new RobTarget();
            target.Trans.X = x;
            target.Trans.Y = y;
            target.Trans.Z = z;
            target.Rot.Q1 = 1;
            target.Extax.Eax_a = 250;
            return target;
        }

        /// <summary>
        /// Six points 100 mm from (1000, 500, 300) along each axis, given in turn to the RobTarget
        /// parameters of the collection.
        /// </summary>
        private static void FillPoints(MethodParameterCollection parameters)
        {
            // The pairs sit at plus and minus 100 mm on X, then Y, then Z, so their midpoint is
            // (1000, 500, 300) and each point lies 100 mm from it, which matches the pose and the
            // errors of 100 that the base frame test expects.
            RobTarget[] points = { Point(1100, 500, 300), Point(900, 500, 300), Point(1000, 600, 300),
                                   Point(1000, 400, 300), Point(1000, 500, 400), Point(1000, 500, 200) };
            // next walks the six points: a collection with more than six RobTarget parameters
            // would index past the array and throw IndexOutOfRangeException, and one with fewer
            // leaves the later points unused.
            int next = 0;
            foreach (MethodParameter parameter in parameters)
            {
                // Parameters of other types, such as Axes or NumPoints, are skipped and don't
                // advance next.
                if (parameter.Type == RapidDataType.RobTarget)
                {
                    parameter.Value = points[next++];
                }
            }
        }

        private static Pose ResultPose(MethodReadyEventArgs result)
        {
            // The result is expected to carry a parameter collection whose entry named pose holds
            // the computed Pose; either cast throws InvalidCastException if the result holds
            // something else.
            return (Pose)((MethodParameterCollection)result.Result).GetParamItem("pose").Value;
        }

        [Fact]
        public void AxesAndAxis()
        {
            using (MechUnit unit = StandIn.Open("ROB_1"))
            {
                AxisInfoCollection axes = unit.Axes;
                // ROB_1 is expected to have six axes, rob1_1 to rob1_6, on motors rob1_m1 to
                // rob1_m6, with a 1-based Index and ROB_1 as their Parent.
                Assert.Equal(6, axes.Count);
                for (int i = 0; i < 6; i++)
                {
                    Assert.Equal("rob1_" + (i + 1), axes[i].Name);
                    Assert.Equal("rob1_m" + (i + 1), axes[i].MotorName);
                    Assert.Equal(i + 1, axes[i].Index);
                    Assert.Equal("ROB_1", axes[i].Parent.Name);
                }

                // Configuration instance of the third motor (axes[2], Index 3), whose cal_offset
                // and valid_cal_offset attributes are where the Axis properties below are checked.
                string calib = "ctrl/CONFIG/MOC/MOTOR_CALIB/rob1_m3/";
                using (Axis axis = new Axis(axes[2]))
                {
                    Assert.Equal(MechUnitStatus.Calibrated, axis.Status);
                    // Commutate on axis 3 is expected to leave the axis needing a resolver offset
                    // calibration, and the FineCalibrate that follows returns ROB_1 to the state
                    // later tests rely on.
                    StandIn.Set(StandIn.UnitUrl("ROB_1"), "Commutate", "-Axis 3");
                    // The static GetAxisStatus reads the same status from an AxisInfo, with no
                    // Axis instance needed.
                    Assert.Equal(MechUnitStatus.NotResolverOffsetCalibrated, Axis.GetAxisStatus(axes[2]));
                    StandIn.Set(StandIn.UnitUrl("ROB_1"), "FineCalibrate", "-Axis 3");

                    // 0.5 is the stored offset; writing 1.25 must reach cal_offset as the text
                    // 1.25, and the offset is then set back to 0.5.
                    Assert.Equal(0.5, axis.ResolverOffsetValue);
                    axis.ResolverOffsetValue = 1.25;
                    Assert.Equal(1.25, axis.ResolverOffsetValue);
                    Assert.Equal("1.25", StandIn.Get(calib + "cal_offset", "", ""));
                    axis.ResolverOffsetValue = 0.5;

                    Assert.True(axis.ResolverOffsetValid);
                    // A false flag is expected to be written as the text False, and the flag is
                    // set back to true right after.
                    axis.ResolverOffsetValid = false;
                    Assert.False(axis.ResolverOffsetValid);
                    Assert.Equal("False", StandIn.Get(calib + "valid_cal_offset", "", ""));
                    axis.ResolverOffsetValid = true;

                    Assert.True(axis.CommutatorOffsetValid);
                }
            }
        }

        [Fact]
        public async Task AxesComeInBatchesAndAFailingBatchIsAnError()
        {
            // Both MotorCalibNames values are read before anything changes, so the finally block
            // can restore them even when an assertion fails partway.
            string station = StandIn.UnitUrl("STN_1"), orbit = StandIn.UnitUrl("ORBIT_1");
            string secondBatch = StandIn.Get(station, "MotorCalibNames"), orbitAxes = StandIn.Get(orbit, "MotorCalibNames");
            try
            {
                using (MechUnit unit = StandIn.Open("STN_1"))
                {
                    Assert.Equal(new[] { "stn1_1", "stn1_2" }, unit.Axes.ConvertAll(axis => axis.Name));
                }

                // A later batch that fails ends the read with an error, and one with no text ends it.
                StandIn.Set(station, "MotorCalibNames", "no header\t");
                using (MechUnit unit = StandIn.Open("STN_1"))
                {
                    // Task.Run with WaitAsync caps the read at ten seconds, so a read that kept
                    // asking for batches fails with a TimeoutException instead of hanging;
                    // ThrowsAsync wants exactly GeneralException, so a timeout fails the assertion
                    // too.
                    await Assert.ThrowsAsync<GeneralException>(() => Task.Run(() => unit.Axes).WaitAsync(TimeSpan.FromSeconds(10)));
                    StandIn.Set(station, "MotorCalibNames", "");
                    // The same unit that just threw reads again, now with an empty later batch,
                    // and is expected to end with exactly one axis, so one failed read does not
                    // block the next.
                    Assert.Single(await Task.Run(() => unit.Axes).WaitAsync(TimeSpan.FromSeconds(10)));
                }

                // A first batch that fails is an error too, and the next read asks again.
                StandIn.Set(orbit, "MotorCalibNames", "no header\t");
                using (MechUnit unit = StandIn.Open("ORBIT_1"))
                {
                    Assert.Throws<GeneralException>(() => unit.Axes);
                    StandIn.Set(orbit, "MotorCalibNames", orbitAxes);
                    // 2 is the axis count ORBIT_1 gets from its restored value.
                    Assert.Equal(2, unit.Axes.Count);
                }
            }
            finally
            {
                // Restores both units' values for the tests that follow, whether or not the
                // assertions above passed.
                StandIn.Set(station, "MotorCalibNames", secondBatch);
                StandIn.Set(orbit, "MotorCalibNames", orbitAxes);
            }
        }

        [Fact]
        public void CalibrationMethodsRunOnTheChosenAxes()
        {
            string url = StandIn.UnitUrl("TRACK_1");
            using (MechUnit robot = StandIn.Open("ROB_1"))
            using (MechUnit track = StandIn.Open("TRACK_1"))
            {
                // The expected lists show TRACK_1 offering Commutation where ROB_1 does not, along
                // with its own rev counter and SMB memory methods.
                Assert.Equal(new[] { "LoadParameters", "TypeResolverOffsetValues", "FineCalibration" },
                             robot.ResolverOffsetCalibMethods.ConvertAll(method => method.Name));
                Assert.Equal(new[] { "LoadParameters", "TypeResolverOffsetValues", "Commutation", "FineCalibration" },
                             track.ResolverOffsetCalibMethods.ConvertAll(method => method.Name));
                Assert.Equal(new[] { "RevCountersCalibration" }, track.RevCountersCalibMethods.ConvertAll(method => method.Name));
                Assert.Equal(new[] { "Show Status", "Update", "Advanced" }, track.SMBMemoryMethods.ConvertAll(method => method.Name));

                AxisInfoCollection axes = track.Axes;
                // Checked in this order: Commutation is expected to leave axis 1 NotCalibrated,
                // and FineCalibration must then take it to Synchronized.
                Assert.True(Run(Find(track.ResolverOffsetCalibMethods, "Commutation"), axes).Succeeded);
                Assert.Equal("NotCalibrated", StandIn.Get(url, "Status", "-Axis 1"));
                Assert.True(Run(Find(track.ResolverOffsetCalibMethods, "FineCalibration"), axes).Succeeded);
                Assert.Equal("Synchronized", StandIn.Get(url, "Status", "-Axis 1"));

                // A raw Commutate takes axis 1 out of calibration again, and the rev counter
                // method is expected to bring it back to Synchronized.
                StandIn.Set(url, "Commutate", "-Axis 1");
                Assert.True(Run(Find(track.RevCountersCalibMethods, "RevCountersCalibration"), axes).Succeeded);
                Assert.Equal("Synchronized", StandIn.Get(url, "Status", "-Axis 1"));

                // Only the chosen axes of the robot are calibrated.
                AxisInfoCollection chosen = new AxisInfoCollection();
                // robot.Axes[1] is axis 2 (Index is 1-based); axes 2 and 4 are both taken out of
                // calibration, and axis 4 serves as the check that an axis outside the collection
                // is left alone.
                chosen.Add(robot.Axes[1]);
                StandIn.Set(StandIn.UnitUrl("ROB_1"), "Commutate", "-Axis 2");
                StandIn.Set(StandIn.UnitUrl("ROB_1"), "Commutate", "-Axis 4");
                Assert.True(Run(Find(robot.ResolverOffsetCalibMethods, "FineCalibration"), chosen).Succeeded);
                Assert.Equal("Synchronized", StandIn.Get(StandIn.UnitUrl("ROB_1"), "Status", "-Axis 2"));
                Assert.Equal("NotCalibrated", StandIn.Get(StandIn.UnitUrl("ROB_1"), "Status", "-Axis 4"));
                // Fine-calibrating axis 4 directly leaves ROB_1 fully calibrated for later tests.
                StandIn.Set(StandIn.UnitUrl("ROB_1"), "FineCalibrate", "-Axis 4");
            }
        }

        [Fact]
        public void RobotBaseFrameIsComputedFromThePointsAndCommitted()
        {
            using (MechUnit unit = StandIn.Open("ROB_1"))
            {
                MethodCollection methods = unit.FrameDefinitionMethods;
                Assert.Equal(new[] { "IRBRobotCalibration", "IRBRobotCalibrationRelative" }, methods.ConvertAll(method => method.Name));

                // methods[0] is IRBRobotCalibration, as the list assertion just above confirms;
                // its own Parameters are filled in place and passed back in.
                Method method = methods[0];
                FillPoints(method.Parameters);
                MethodReadyEventArgs result = method.RunMethodCallback(method, method.Parameters);
                Assert.True(result.Succeeded);
                Pose pose = ResultPose(result);
                Assert.Equal(new[] { 1000f, 500f, 300f }, new[] { pose.Trans.X, pose.Trans.Y, pose.Trans.Z });
                // Both errors come back as the text 100, one for each point's 100 mm from the
                // midpoint.
                Assert.Equal("100", ((MethodParameterCollection)result.Result).GetParamItem("maxError").Value);
                Assert.Equal("100", ((MethodParameterCollection)result.Result).GetParamItem("meanError").Value);

                // Committing is expected to make the computed pose ROB_1's base frame, compared
                // through ToString; the zero translation with quaternion [1,0,0,0] is then written
                // back for later tests.
                method.CommitMethodCallback(method, result);
                Pose frame = unit.BaseFrame;
                Assert.Equal(pose.ToString(), frame.ToString());
                StandIn.Set(StandIn.UnitUrl("ROB_1"), "BaseFrame", "-Pose [0,0,0],[1,0,0,0]");
            }
        }

        [Fact]
        public void RelativeRobotBaseFrame()
        {
            using (MechUnit unit = StandIn.Open("ROB_2"))
            {
                Method method = Find(unit.FrameDefinitionMethods, "IRBRobotCalibrationRelative");
                // On ROB_2 the relative method nests its points: Points and RelativePoints are
                // each a parameter collection of their own, and every RelativePoints value starts
                // as null.
                MethodParameterCollection points = (MethodParameterCollection)method.Parameters.GetParamItem("Points").Value;
                MethodParameterCollection relative = (MethodParameterCollection)method.Parameters.GetParamItem("RelativePoints").Value;
                FillPoints(points);
                Assert.All(relative.ToArray(), parameter => Assert.Null(((MethodParameter)parameter).Value));

                // The failing run gets a CloneDeep copy with NumPoints set to 0, leaving
                // method.Parameters for the run below; the test expects Succeeded false and a null
                // Result.
                MethodParameterCollection none = method.Parameters.CloneDeep();
                none.GetParamItem("NumPoints").Value = 0;
                MethodReadyEventArgs failed = method.RunMethodCallback(method, none);
                Assert.False(failed.Succeeded);
                Assert.Null(failed.Result);

                FillPoints(relative);
                MethodReadyEventArgs result = method.RunMethodCallback(method, method.Parameters);
                Assert.True(result.Succeeded);
                // Both point sets hold the same six points, and the result is expected to keep Y
                // at 500, the Y of their midpoint.
                Assert.Equal(500f, ResultPose(result).Trans.Y);
            }
        }

        [Fact]
        public void FrameDefinitionOfEachBaseFrameType()
        {
            Dictionary<string, string> expected = new Dictionary<string, string>
            {
                { "ORBIT_1", "OrbitCalibration" }, { "TRACK_1", "LinTrackCalibration" },
                { "CONV_1", "LinConveyorCalibration" }, { "ROTCONV_1", "RotConveyorCalibration" },
                { "FREEROT_1", "FreeRotAxisCalibration" },
            };
            foreach (KeyValuePair<string, string> unitMethod in expected)
            {
                using (MechUnit unit = StandIn.Open(unitMethod.Key))
                {
                    // Each unit must offer exactly one frame definition method with the name
                    // listed above; after the run and commit, its BaseFrame must print like the
                    // computed pose, and these commits are not written back.
                    Method method = Assert.Single(unit.FrameDefinitionMethods);
                    Assert.Equal(unitMethod.Value, method.Name);
                    FillPoints(method.Parameters);
                    MethodReadyEventArgs result = method.RunMethodCallback(method, method.Parameters);
                    Assert.True(result.Succeeded);
                    method.CommitMethodCallback(method, result);
                    Assert.Equal(ResultPose(result).ToString(), unit.BaseFrame.ToString());
                }
            }
        }

        [Fact]
        public void RotatingAxisPoseOfEachAxis()
        {
            using (MechUnit unit = StandIn.Open("STN_1"))
            {
                MethodCollection methods = unit.FrameDefinitionMethods;
                // STN_1 offers one RotAxisCalibration per axis, told apart only by Id.
                Assert.Equal(new[] { "RotA1", "RotA2" }, methods.ConvertAll(method => method.Id));
                Assert.All(methods, method => Assert.Equal("RotAxisCalibration", method.Name));

                Method second = methods[1];
                FillPoints(second.Parameters);
                MethodReadyEventArgs result = second.RunMethodCallback(second, second.Parameters);
                Assert.True(result.Succeeded);
                second.CommitMethodCallback(second, result);
                // The committed pose is expected under AxisPose with -Axis 1, as seven
                // comma-separated numbers: the translation, then the quaternion.
                Assert.Equal("1000,500,300,1,0,0,0", StandIn.Get(StandIn.UnitUrl("STN_1"), "AxisPose", "-Axis 1"));
            }
        }
    }
}
