namespace DRAVEVIO.Robotics.Dcl.Motion
{
    /// <summary>
    /// General calibration data of a MechUnit.
    /// </summary>
    public struct RobCalibrationData
    {
        public RobCalibrationWindowType UseCalibrationWindowType;
        /// <summary>
        /// Not tied to the length of RobCalibJointItems in RobCalibrationInfo.
        /// </summary>
        public int NoActiveJoints;
        public string CalibrationMethodUsed;
    }

    /// <summary>
    /// The kind of calibration window to use.
    /// </summary>
    public enum RobCalibrationWindowType
    {
        /// <summary>
        /// The explicit 0 and 1 keep Old as the default value.
        /// </summary>
        RobCalibrationWindowType_Old = 0,
        RobCalibrationWindowType_New = 1,
    }

    /// <summary>
    /// The state of the cyclic brake check.
    /// </summary>
    public struct CBCState
    {
        /// <summary>
        /// Plain integer with no unit stated here.
        /// </summary>
        public int NextCBC;
        public CBCTestResult TestResult;
        public CBCStatus Status;
    }

    /// <summary>
    /// The status of the cyclic brake check.
    /// </summary>
    public enum CBCStatus
    {
        /// <summary>
        /// The numbers match CBCTestResult member for member, but the two enums describe different
        /// things.
        /// </summary>
        OK = 0,
        PreWarning = 1,
        RequireCBC = 2,
        Undefined = 3,
        Invalid = 4,
    }

    /// <summary>
    /// The result of the latest cyclic brake check.
    /// </summary>
    public enum CBCTestResult
    {
        OK = 0,
        Warning = 1,
        Error = 2,
        Undefined = 3,
        Invalid = 4,
    }
}
