using System;
using System.Collections.Generic;
using DRAVEVIO.Robotics.Controllers.MotionDomain;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Motion;
using Xunit;

namespace MotionTests
{
    public class MechUnitTests
    {
        /// <summary>
        /// The list fills as events arrive and is returned live, so a test can read or Clear it
        /// between steps; the handler stays attached for as long as the unit lives.
        /// </summary>
        private static List<MechanicalUnitDataChangeReason> WatchChanges(MechUnit unit)
        {
            List<MechanicalUnitDataChangeReason> reasons = new List<MechanicalUnitDataChangeReason>();
            unit.MechUnitDataChanged += delegate (MechUnit sender, MechUnitDataEventArgs e) { reasons.Add(e.Reason); };
            return reasons;
        }

        [Fact]
        public void ActivatedSwitchesTheUnitOffAndOn()
        {
            using (MechUnit unit = StandIn.Open("ROB_2"))
            {
                List<MechanicalUnitDataChangeReason> reasons = WatchChanges(unit);
                // Deactivating ROB_2 is expected to store the Mode text Deactivated.
                unit.Activated = false;
                Assert.Equal("Deactivated", StandIn.Get(StandIn.UnitUrl("ROB_2"), "Mode"));
                Assert.False(unit.Activated);
                unit.Activated = true;
                Assert.True(unit.Activated);
                // One Mode reason per write, off and then on again, and no other event.
                Assert.Equal(new[] { MechanicalUnitDataChangeReason.Mode, MechanicalUnitDataChangeReason.Mode }, reasons);
            }
        }

        [Fact]
        public void StatusMapsTheControllersText()
        {
            using (MechUnit unit = StandIn.Open("ROB_1"))
            {
                Assert.Equal(MechUnitStatus.Calibrated, unit.Status);
            }
            // The static GetMechUnitStatus needs no open unit; CONV_1 is expected to need a
            // resolver offset calibration.
            Assert.Equal(MechUnitStatus.NotResolverOffsetCalibrated, MechUnit.GetMechUnitStatus(MechUnitInfo.CreateFromName("CONV_1")));
        }

        [Fact]
        public void TaskAndMotionTask()
        {
            using (MechUnit unit = StandIn.Open("ROB_1"))
            {
                Assert.Equal("T_ROB1", unit.Task);
                Assert.True(unit.MotionTaskConnected);
            }
        }

        [Fact]
        public void IntegratedUnits()
        {
            using (MechUnit robot = StandIn.Open("ROB_1"))
            using (MechUnit gun = StandIn.Open("GUN_1"))
            using (MechUnit other = StandIn.Open("ROB_2"))
            {
                // ROB_1 is expected to carry an integrated unit and GUN_1 to be one, while ROB_2
                // carries none.
                Assert.True(robot.HasIntegratedUnit);
                Assert.False(robot.IsIntegratedUnit);
                Assert.True(gun.IsIntegratedUnit);
                Assert.False(other.HasIntegratedUnit);
            }
        }

        [Fact]
        public void ToolWorkObjectAndPayloadsAreSetAndToldOf()
        {
            string url = StandIn.UnitUrl("ROB_2");
            using (MechUnit unit = StandIn.Open("ROB_2"))
            {
                List<MechanicalUnitDataChangeReason> reasons = WatchChanges(unit);
                // Each of the four setters is expected to raise exactly one event with its own
                // reason, in the order of the writes.
                unit.ActiveToolName = "gripper";
                unit.ActiveWorkObjectName = "fixture";
                unit.ActivePayLoadName = "box";
                unit.TotalPayLoadName = "box_total";
                Assert.Equal("gripper", unit.ActiveToolName);
                Assert.Equal("fixture", unit.ActiveWorkObjectName);
                Assert.Equal("box", unit.ActivePayLoadName);
                Assert.Equal("box_total", unit.TotalPayLoadName);
                Assert.Equal(new[] { MechanicalUnitDataChangeReason.Tool, MechanicalUnitDataChangeReason.WorkObject,
                                     MechanicalUnitDataChangeReason.ActivePayLoad, MechanicalUnitDataChangeReason.TotalPayLoad },
                             reasons);

                // A RAPID program that changes the tool, then one that changes nothing.
                reasons.Clear();
                StandIn.Set("ctrl/RAPID", "Execution", "Running");
                // The Tool property is written straight to the controller between Running and
                // Stopped, standing for RAPID code that changes it; the unit must report this as
                // one Tool change, and tool0 also undoes the gripper name set above.
                StandIn.Set(url, "Tool", "tool0");
                StandIn.Set("ctrl/RAPID", "Execution", "Stopped");
                Assert.Equal(new[] { MechanicalUnitDataChangeReason.Tool }, reasons);
                StandIn.Set("ctrl/RAPID", "Execution", "Running");
                StandIn.Set("ctrl/RAPID", "Execution", "Stopped");
                Assert.Single(reasons);

                // The other three names are set back through the library, which adds reasons to
                // the list after its last check.
                unit.ActiveWorkObjectName = "wobj0";
                unit.ActivePayLoadName = "load0";
                unit.TotalPayLoadName = "load0";
            }
        }

        [Fact]
        public void CoordinateSystemAndMotionMode()
        {
            using (MechUnit robot = StandIn.Open("ROB_1"))
            using (MechUnit orbit = StandIn.Open("ORBIT_1"))
            {
                robot.CoordSystem = CoordinateSystemType.Tool;
                Assert.Equal(CoordinateSystemType.Tool, robot.CoordSystem);
                // Choosing Tool is expected to be written as the text -Coord Tool.
                Assert.Equal("-Coord Tool", StandIn.Get(StandIn.UnitUrl("ROB_1"), "CoordSystem"));

                // ROB_1 offers six robot motion modes, while ORBIT_1 offers only Axis1To3.
                Assert.Equal(new[] { MotionModeType.Axis1To3, MotionModeType.Axis4To6, MotionModeType.Linear,
                                     MotionModeType.Reorientation, MotionModeType.Align, MotionModeType.GoToPosition },
                             robot.GetValidMotionModes());
                Assert.Equal(new[] { MotionModeType.Axis1To3 }, orbit.GetValidMotionModes());

                // The test expects each motion mode to bring back a coordinate system of its own:
                // Linear writes -Motion Cartesian and shows Base, WorkObject is chosen while in
                // Linear, Reorientation shows Tool, and returning to Linear shows WorkObject
                // again.
                robot.MotionMode = MotionModeType.Linear;
                Assert.Equal(MotionModeType.Linear, robot.MotionMode);
                Assert.Equal("-Motion Cartesian", StandIn.Get(StandIn.UnitUrl("ROB_1"), "JogMode"));
                Assert.Equal(CoordinateSystemType.Base, robot.CoordSystem);
                robot.CoordSystem = CoordinateSystemType.WorkObject;

                robot.MotionMode = MotionModeType.Reorientation;
                Assert.Equal(MotionModeType.Reorientation, robot.MotionMode);
                Assert.Equal(CoordinateSystemType.Tool, robot.CoordSystem);

                robot.MotionMode = MotionModeType.Linear;
                Assert.Equal(CoordinateSystemType.WorkObject, robot.CoordSystem);

                // Arm is not a valid mode for ROB_1; ThrowsAny accepts ArgumentException or any
                // subclass, and the mode must stay Linear.
                Assert.ThrowsAny<ArgumentException>(() => robot.MotionMode = MotionModeType.Arm);
                Assert.Equal(MotionModeType.Linear, robot.MotionMode);

                // Returns ROB_1 to Axis1To3 and World for later tests.
                robot.MotionMode = MotionModeType.Axis1To3;
                robot.CoordSystem = CoordinateSystemType.World;
            }
        }

        [Fact]
        public void IsCoordinated()
        {
            using (MechUnit robot = StandIn.Open("ROB_1"))
            using (MechUnit track = StandIn.Open("TRACK_1"))
            using (MechUnit other = StandIn.Open("ROB_2"))
            {
                // ROB_1 and TRACK_1 are expected to be coordinated; ROB_2 is not.
                Assert.True(robot.IsCoordinated);
                Assert.True(track.IsCoordinated);
                Assert.False(other.IsCoordinated);
            }
        }

        [Fact]
        public void BaseFrameIsReadFromTheController()
        {
            using (MechUnit unit = StandIn.Open("ROB_2"))
            {
                Pose frame = unit.BaseFrame;
                // ROB_2's base frame is expected at X 2000 with Q1 0 and Q4 1; translations are
                // compared as float and quaternion parts as double.
                Assert.Equal(2000f, frame.Trans.X);
                Assert.Equal(0f, frame.Trans.Y);
                Assert.Equal(0.0, frame.Rot.Q1);
                Assert.Equal(1.0, frame.Rot.Q4);
            }
        }

        [Fact]
        public void JointFormatAndValues()
        {
            using (MechUnit unit = StandIn.Open("ROB_1"))
            {
                Assert.Equal(JointState.Rot, unit.PositionFormat);
                Assert.Equal(new[] { JointState.Rot, JointState.Rot, JointState.Rot, JointState.Rot, JointState.Rot, JointState.Rot },
                             unit.JointFormat);

                // Seven slots for ROB_1's six axes: the call is expected to return 0, and the
                // seventh slot comes back as 9e9 with state NoPos.
                float[] values = new float[7];
                JointState[] states = new JointState[7];
                Assert.Equal(0, unit.GetJointValues(values, states));
                Assert.Equal(new float[] { 10, -20, 30, 0, 45, 90, 9e9f }, values);
                Assert.Equal(JointState.Rot, states[5]);
                Assert.Equal(JointState.NoPos, states[6]);
            }
        }

        [Fact]
        public void Positions()
        {
            using (MechUnit robot = StandIn.Open("ROB_1"))
            {
                RobTarget target;
                // The World target's orientation and external axis are checked as well as its
                // translation: Q1 0.7071068 and Eax_f 9e9.
                Assert.True(robot.GetPosition(out target, CoordinateSystemType.World));
                Assert.Equal(600f, target.Trans.X);
                Assert.Equal(800f, target.Trans.Z);
                Assert.Equal(0.7071068, target.Rot.Q1);
                Assert.Equal(9e9f, target.Extax.Eax_f);

                // The static overloads take the unit's name; the one given the work object wobj1
                // is expected to return Y 200 and Cf4 -1.
                Assert.True(MechUnit.GetPosition("ROB_1", out target, "wobj1"));
                Assert.Equal(200f, target.Trans.Y);
                Assert.Equal(-1, target.Robconf.Cf4);
                Assert.True(MechUnit.GetPosition("ROB_1", out target, CoordinateSystemType.World));
                Assert.Equal(600f, target.Trans.X);

                // GetPositionTool0 is expected to give a different target from GetPosition in the
                // same World frame: Z 712 against 800.
                Assert.True(robot.GetPositionTool0(out target, CoordinateSystemType.World));
                Assert.Equal(712f, target.Trans.Z);
                Assert.True(MechUnit.GetPositionTool0("ROB_1", out target, CoordinateSystemType.World));
                Assert.Equal(0.8660254, target.Rot.Q3);

                JointTarget joints;
                // Joint reads return an int, expected to be 0, and fill robot axes that match
                // GetJointValues above: -20 on axis 2, 45 on axis 5, 90 on axis 6.
                Assert.Equal(0, robot.GetPosition(out joints));
                Assert.Equal(-20f, joints.RobAx.Rax_2);
                Assert.Equal(90f, joints.RobAx.Rax_6);
                Assert.Equal(0, MechUnit.GetPosition("ROB_1", out joints));
                Assert.Equal(45f, joints.RobAx.Rax_5);

                Assert.Equal(3, robot.GetLogicalAxis(3));

                // A robot's axes come first, another unit's external axes, with both units open.
                using (MechUnit track = StandIn.Open("TRACK_1"))
                {
                    Assert.Equal(0, track.GetPosition2(out joints));
                    // TRACK_1's target holds its own axis in Eax_a (1500.5) with its robot axes at
                    // 9e9, and ROB_1's is the reverse, Rax_1 10 with Eax_a at 9e9.
                    Assert.Equal(1500.5f, joints.ExtAx.Eax_a);
                    Assert.Equal(9e9f, joints.RobAx.Rax_1);
                    Assert.Equal(0, robot.GetPosition2(out joints));
                    Assert.Equal(10f, joints.RobAx.Rax_1);
                    Assert.Equal(9e9f, joints.ExtAx.Eax_a);
                }
            }
        }

        [Fact]
        public void JogAndPathSupervision()
        {
            // ROB_1's supervision switches are stored under this configuration path; a disabled
            // switch is expected as the uppercase text FALSE.
            string sup = "ctrl/CONFIG/MOC/MOTION_SUP/rob1/";
            using (MechUnit unit = StandIn.Open("ROB_1"))
            using (MechUnit other = StandIn.Open("ROB_2"))
            {
                Assert.True(unit.JogSupervisionStatus);
                Assert.True(unit.PathSupervisionStatus);
                Assert.True(unit.JogAndPathSupChangeAllowed);
                Assert.Equal(300, unit.JogAndPathMaxLevel);
                // ROB_1 allows changes up to level 300, while ROB_2 allows none, so any level
                // write to it must throw (checked at the end).
                Assert.False(other.JogAndPathSupChangeAllowed);

                Assert.True(unit.JogSupervisionEnabled);
                unit.JogSupervisionEnabled = false;
                Assert.False(unit.JogSupervisionEnabled);
                Assert.Equal("FALSE", StandIn.Get(sup + "jog_col_detect_on", "", ""));
                unit.JogSupervisionEnabled = true;

                Assert.Equal(100, unit.JogSupervisionLevel);
                unit.JogSupervisionLevel = 300;
                Assert.Equal(300, unit.JogSupervisionLevel);
                unit.JogSupervisionLevel = 100;

                unit.PathSupervisionEnabled = false;
                Assert.False(unit.PathSupervisionEnabled);
                Assert.Equal("FALSE", StandIn.Get(sup + "path_col_detect_on", "", ""));
                unit.PathSupervisionEnabled = true;
                unit.PathSupervisionLevel = 0;
                Assert.Equal(0, unit.PathSupervisionLevel);
                unit.PathSupervisionLevel = 100;

                // Levels run from 0 to JogAndPathMaxLevel inclusive: 0 and 300 were accepted
                // above, -1 fails with this exact message, and 301 fails; a rejected write must
                // leave the path level at the 100 written back above.
                ArgumentException negative = Assert.ThrowsAny<ArgumentException>(() => unit.JogSupervisionLevel = -1);
                Assert.Equal("Negative values are not allowed!", negative.Message);
                Assert.ThrowsAny<ArgumentException>(() => unit.PathSupervisionLevel = 301);
                Assert.ThrowsAny<ArgumentException>(() => other.JogSupervisionLevel = 0);
                Assert.Equal(100, unit.PathSupervisionLevel);
            }
        }

        [Fact]
        public void UserDefinedIncrementStepSizes()
        {
            using (MechUnit unit = StandIn.Open("ROB_1"))
            using (MechUnit track = StandIn.Open("TRACK_1"))
            {
                // Expected values per mode: 0.0025 for joints, 1 for linear and 0.005 for
                // reorientation.
                Assert.Equal(0.0025, unit.GetUserDefIncStepSize(UserDefIncStepSizeMode.JointMode));
                Assert.Equal(1.0, unit.GetUserDefIncStepSize(UserDefIncStepSizeMode.Linear));
                Assert.Equal(0.005, unit.GetUserDefIncStepSize(UserDefIncStepSizeMode.Reorientation));

                List<MechanicalUnitDataChangeReason> reasons = WatchChanges(unit);
                unit.SetUserDefIncStepSize(UserDefIncStepSizeMode.Linear, 2.5);
                Assert.Equal(2.5, unit.GetUserDefIncStepSize(UserDefIncStepSizeMode.Linear));
                // A write raises exactly one IncStepSize event; the Linear size is then set back
                // to 1.
                Assert.Equal(new[] { MechanicalUnitDataChangeReason.IncStepSize }, reasons);
                unit.SetUserDefIncStepSize(UserDefIncStepSizeMode.Linear, 1);

                // TRACK_1 is expected to reject reading a Linear step size with an
                // ArgumentException.
                Assert.ThrowsAny<ArgumentException>(() => track.GetUserDefIncStepSize(UserDefIncStepSizeMode.Linear));
            }
        }

        [Fact]
        public void LeadThrough()
        {
            using (MechUnit unit = StandIn.Open("ROB_1"))
            {
                string error;
                // The menu item is expected to be enabled for ROB_1 with an empty error text, and
                // refused for ROB_2 with a non-empty message.
                Assert.True(unit.EnableLeadThroughMenuItem("ROB_1", out error));
                Assert.Equal(string.Empty, error);
                Assert.False(unit.EnableLeadThroughMenuItem("ROB_2", out error));
                Assert.NotEmpty(error);

                Assert.True(unit.ActivateLeadThrough("ROB_1", out error));
                // After activation the status text starts with -activate 1 and may go on; after
                // deactivation it must be exactly -activate 0.
                Assert.StartsWith("-activate 1", unit.LeadThroughStatus("ROB_1"));
                Assert.True(unit.DeactivateLeadThrough("ROB_1", out error));
                Assert.Equal("-activate 0", unit.LeadThroughStatus("ROB_1"));
            }
        }

        [Fact]
        public void CalibrationInfo()
        {
            using (MechUnit unit = StandIn.Open("ROB_1"))
            using (MechUnit other = StandIn.Open("ROB_2"))
            {
                RobCalibrationInfo info = unit.RobCalibrationInfo;
                // ROB_1 is expected to use the new calibration window with six joints; names and
                // methods are compared after Trim, so padding around the text does not matter to
                // the test.
                Assert.Equal(RobCalibrationWindowType.RobCalibrationWindowType_New, info.RobCalibrationData.UseCalibrationWindowType);
                Assert.Equal(6, info.RobCalibrationData.NoActiveJoints);
                Assert.Equal("Axis Calibration", info.RobCalibrationData.CalibrationMethodUsed.Trim());
                Assert.Equal(6, info.RobCalibJointItems.Length);
                Assert.True(info.RobCalibJointItems[5].ShowAxis);
                Assert.Equal("rob1_6", info.RobCalibJointItems[5].JointName.Trim());
                Assert.Equal("Axis Calibration", info.RobCalibJointItems[5].FactoryCalibrationMethod.Trim());
                Assert.Equal("Fine Calibration", info.RobCalibJointItems[5].CurrentCalibrationMethod.Trim());

                // ROB_2 is expected to use the old window type.
                Assert.Equal(RobCalibrationWindowType.RobCalibrationWindowType_Old,
                             other.RobCalibrationInfo.RobCalibrationData.UseCalibrationWindowType);
            }
        }
    }
}
