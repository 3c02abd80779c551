namespace DRAVEVIO.Robotics.Dcl.Motion
{   
    /// <summary>
    /// The execution mode of MechUnit.
    /// </summary>
    public enum RobNonMotionExecutionMode
    {
        /// <summary>
        /// Mechanical Unit is not in Motion Disabled mode.
        /// </summary>
        Off = 0,
        /// <summary>
        /// Mechanical Unit in Motion Disabled mode.
        /// </summary>
        On,
    }
      
    /// <summary>
    /// The MechUnit NonIO ExecutionMode. 
    /// NonIO mode is a mode where the external DIO cabinet is not activated
    /// some MU cannot be configured to be IO disabled.
    /// </summary>
    public enum RobNonIOExecutionMode
    {
        /// <summary>
        /// Mechanical Unit is not in NonIO mode.
        /// </summary>
        Off = 0,
        /// <summary>
        /// Mechanical Unit in NonIO mode.
        /// </summary>
        On,
    }

    /// <summary>
    /// The motion mode used when jogging.
    /// </summary>
    public enum MotionModeType
    {
        /// <summary>
        /// Linear through Arm are the Cartesian-style modes; each later member selects a group of
        /// three axes, so Axis1To3 is 5 and Axis19To21 is 11.
        /// </summary>
        Linear = 0,
        Reorientation = 1,
        Align = 2,
        GoToPosition = 3,
        Arm = 4,
        Axis1To3 = 5,
        Axis4To6 = 6,
        Axis7To9 = 7,
        Axis10To12 = 8,
        Axis13To15 = 9,
        Axis16To18 = 10,
        Axis19To21 = 11,
    }

    /// <summary>
    /// The motion mode as used by the controller.
    /// </summary>
    internal enum ControllerMotionModeType
    {
        /// <summary>
        /// Starts at 1, so a zero value is not a named member, and the numbers do not line up with
        /// MotionModeType; for example Align is 2 there and 4 here.
        /// </summary>
        Cartesian = 1,
        AxisGroup1 = 2,
        AxisGroup2 = 3,
        Align = 4,
        GoToPosition = 5,
        Configuration = 6,
    }

    /// <summary>
    /// The type of the base frame of a MechUnit.
    /// </summary>
    public enum BaseFrameType
    {
        /// <summary>
        /// Undefined is 0, so a default value reads as undefined.
        /// </summary>
        Undefined = 0,
        IRBRobot = 1,
        Orbit = 2,
        LinTrack = 3,
        LinConveyor = 4,
        FreeRotAxis = 5,
        RotConveyor = 6,
    }

    internal enum AxisPoseType
    {
        /// <summary>
        /// Undefined is 0, so a default value reads as undefined.
        /// </summary>
        Undefined = 0,
        RotAxes = 1,
    }
}
