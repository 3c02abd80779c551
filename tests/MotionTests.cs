/*
 * Tests the Motion domain against a controller whose state the StandIn helper reads and writes
 * directly. Each test opens its own Motion and reads results back through Motion, MechUnitInfo,
 * MechUnit or raw controller properties. Tests that change the active unit, an activation or an
 * event registration restore it before they finish, because the handler registration is static and
 * other tests expect ROB_1 active with every unit activated.
 */
using System;
using System.Collections.Generic;
using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Controllers.MotionDomain;
using DRAVEVIO.Robotics.Dcl.Motion;
using DRAVEVIO.Robotics.Dcl.Rapid;
using Xunit;

namespace MotionTests
{
    public class MotionTests
    {
        /// <summary>
        /// Controller path whose properties the tests read raw to confirm what a Motion setter
        /// wrote.
        /// </summary>
        private const string MotionSystem = "ctrl/MOTIONSYSTEM";

        [Fact]
        public void MechUnitsListsEveryUnitButTheIntegratedOne()
        {
            using (Motion motion = new Motion())
            {
                // Eight names are listed here, while GetMechUnitsActivationModeList in a later
                // test returns nine entries.
                Assert.Equal(new[] { "ROB_1", "ROB_2", "TRACK_1", "ORBIT_1", "CONV_1", "ROTCONV_1", "FREEROT_1", "STN_1" },
                             motion.MechUnits.ConvertAll(info => info.Name));

                MechUnitInfo track = motion.GetMechUnitInfoFromName("TRACK_1");
                Assert.Equal(StandIn.UnitUrl("TRACK_1"), track.Url);
                Assert.Equal(MechanicalUnitType.Single, track.Type);
                Assert.Equal(1, track.NoOfAxis);
                Assert.Equal(BaseFrameType.LinTrack, track.BaseFrameType);
                Assert.Equal(MechanicalUnitType.Robot, motion.GetMechUnitInfoFromName("ROB_1").Type);

                // An unknown name does not throw here: the lookup gives back an info whose Name is
                // null.
                Assert.Null(motion.GetMechUnitInfoFromName("NO_UNIT").Name);
                // Building the info straight from the name does throw, with the NotFound return
                // code carried in HResult.
                GeneralException error = Assert.Throws<GeneralException>(() => MechUnitInfo.CreateFromName("NO_UNIT"));
                Assert.Equal(ReturnCodeRobAPI.NotFound, (ReturnCodeRobAPI)error.HResult);
            }
        }

        [Fact]
        public void ActiveMechUnitNameIsSetAndEveryHandlerIsTold()
        {
            using (Motion motion = new Motion())
            {
                object owner = new object();
                int calls = 0;
                // The failing handler is registered before the counting one, so the assertion
                // below that calls equals one shows that a throwing handler neither stops the
                // later handler nor escapes the setter.
                EventHandler throwing = delegate { throw new InvalidOperationException("handler fails"); };
                EventHandler counting = delegate { calls++; };
                // Registration is static and keyed by an owner object, so handlers outlive this
                // Motion and must be removed by hand.
                Motion.AddActiveMechUnitChangedEventHandler(owner, throwing);
                Motion.AddActiveMechUnitChangedEventHandler(owner, counting);

                Assert.Equal("ROB_1", motion.ActiveMechUnitName);
                motion.ActiveMechUnitName = "ROB_2";
                Assert.Equal("ROB_2", motion.ActiveMechUnitName);
                Assert.Equal(1, calls);

                Motion.RemoveActiveMechUnitChangedEventHandler(owner, counting);
                motion.ActiveMechUnitName = "ROB_1";
                // The setter is checked against the controller's MechUnit property as well as the
                // getter.
                Assert.Equal("ROB_1", StandIn.Get(MotionSystem, "MechUnit"));
                Assert.Equal(1, calls);
                // Removing the last handler keeps the static list empty for later tests.
                Motion.RemoveActiveMechUnitChangedEventHandler(owner, throwing);
            }
        }

        [Fact]
        public void ModeChangeTellsOfEachActivationUntilTheLastHandlerGoes()
        {
            using (Motion motion = new Motion())
            using (MechUnit unit = StandIn.Open("ROB_2"))
            {
                List<MechUnitModeArgs> changes = new List<MechUnitModeArgs>();
                ModeChangeHandler handler = changes.Add;
                // Taken before subscribing so that the event timestamp can be bounded on both
                // sides.
                DateTime before = DateTime.Now;
                motion.ModeChange += handler;

                // Deactivating then reactivating raises one ModeChange each, giving the count of
                // two.
                unit.Activated = false;
                unit.Activated = true;
                Assert.Equal(2, changes.Count);
                Assert.InRange(changes[0].Time, before, DateTime.Now);

                // With the only handler gone, the next two toggles must add nothing.
                motion.ModeChange -= handler;
                unit.Activated = false;
                unit.Activated = true;
                Assert.Equal(2, changes.Count);
            }
        }

        [Fact]
        public void MotionSupervisionIsSetOnTheController()
        {
            using (Motion motion = new Motion())
            {
                Assert.True(motion.MotionSupervision);
                motion.MotionSupervision = false;
                Assert.False(motion.MotionSupervision);
                // The boolean maps to the controller's JogCollisionDetect text: false becomes
                // "Off", true becomes "On".
                Assert.Equal("Off", StandIn.Get(MotionSystem, "JogCollisionDetect"));
                motion.MotionSupervision = true;
                Assert.Equal("On", StandIn.Get(MotionSystem, "JogCollisionDetect"));
            }
        }

        [Fact]
        public void ModalPayloadAndAbsoluteAccuracyAreReadFromTheController()
        {
            using (Motion motion = new Motion())
            {
                Assert.Equal(ModalPayloadActive.On, motion.ModalPayloadMode);
                Assert.Equal(AbsAccActive.Off, motion.AbsoluteAccuracy);
            }
        }

        [Fact]
        public void ExecutionModes()
        {
            using (Motion motion = new Motion())
            using (Motion other = new Motion())
            {
                motion.RobNonMotionExecutionMode = RobNonMotionExecutionMode.On;
                Assert.Equal("On", StandIn.Get(MotionSystem, "NonMotionExecution"));
                // A second Motion sees the change, so this mode is read from the controller rather
                // than kept in each instance.
                Assert.Equal(RobNonMotionExecutionMode.On, other.RobNonMotionExecutionMode);
                motion.RobNonMotionExecutionMode = RobNonMotionExecutionMode.Off;
                Assert.Equal(RobNonMotionExecutionMode.Off, motion.RobNonMotionExecutionMode);

                motion.RobNonServoExecutionMode = RobNonServoExecutionMode.On;
                motion.RobNonIOExecutionMode = RobNonIOExecutionMode.On;
                Assert.Equal(RobNonServoExecutionMode.On, motion.RobNonServoExecutionMode);
                Assert.Equal(RobNonIOExecutionMode.On, motion.RobNonIOExecutionMode);
                // The assertions expect the second instance to read Off for these two modes.
                Assert.Equal(RobNonServoExecutionMode.Off, other.RobNonServoExecutionMode);
                Assert.Equal(RobNonIOExecutionMode.Off, other.RobNonIOExecutionMode);
            }
        }

        [Fact]
        public void CoordinatedMechUnitsOfTheActiveUnit()
        {
            using (Motion motion = new Motion())
            {
                // With ROB_1 active, the list holds the robot itself and TRACK_1, and the track
                // keeps its LinTrack base frame type.
                Assert.Equal(new[] { "ROB_1", "TRACK_1" }, motion.CoordinatedMechUnits.ConvertAll(info => info.Name));
                Assert.Equal(BaseFrameType.LinTrack, motion.CoordinatedMechUnits[1].BaseFrameType);
                Assert.True(motion.CoordinationExist);

                motion.ActiveMechUnitName = "ROB_2";
                try
                {
                    Assert.Empty(motion.CoordinatedMechUnits);
                    Assert.False(motion.CoordinationExist);
                }
                finally
                {
                    // Restored in finally so that a failed assertion cannot leave ROB_2 active for
                    // other tests.
                    motion.ActiveMechUnitName = "ROB_1";
                }
            }
        }

        [Fact]
        public void ActivationModeListShowsADeactivatedUnit()
        {
            using (Motion motion = new Motion())
            using (MechUnit unit = StandIn.Open("STN_1"))
            {
                ActiveMode[] modes = motion.GetMechUnitsActivationModeList();
                Assert.Equal(9, modes.Length);
                Assert.All(modes, mode => Assert.True(mode.Activated));

                unit.Activated = false;
                modes = motion.GetMechUnitsActivationModeList();
                // STN_1 sits at index seven, while index zero stays activated.
                Assert.Equal("STN_1", modes[7].MechUnitName);
                Assert.False(modes[7].Activated);
                Assert.True(modes[0].Activated);
                // Reactivated so later tests start with every unit active.
                unit.Activated = true;
            }
        }

        [Fact]
        public void CyclicBrakeCheckStateOfEachDriveModule()
        {
            using (Motion motion = new Motion())
            {
                CBCState state = new CBCState();
                // The return value is zero when the state was read, and the struct is filled
                // through ref.
                Assert.Equal(0, motion.GetCBCState(1, ref state));
                Assert.Equal(712, state.NextCBC);
                Assert.Equal(CBCTestResult.OK, state.TestResult);
                Assert.Equal(CBCStatus.OK, state.Status);

                // The same struct is reused, and this call overwrites all three fields with drive
                // module two's values.
                Assert.Equal(0, motion.GetCBCState(2, ref state));
                Assert.Equal(3, state.NextCBC);
                Assert.Equal(CBCTestResult.Warning, state.TestResult);
                Assert.Equal(CBCStatus.RequireCBC, state.Status);
            }
        }
    }
}
