namespace DRAVEVIO.Robotics.Dcl.Motion
{
    /// <summary>
    /// Specifies the state of a robot joint.
    /// </summary>
    public enum JointState
    {
        /// <summary>
        /// The joint is not active.
        /// </summary>
        NoAct,
        /// <summary>
        /// The joint is a rotational joint.
        /// </summary>
        Rot,
        /// <summary>
        /// The joint is a linear joint.
        /// </summary>
        Lin,
        /// <summary>
        /// The joint is not available.
        /// </summary>
        NoPos
    }

    /// <summary>
    /// Calibration data together with the calibration information of each joint.
    /// </summary>
    public struct RobCalibrationInfo
    {
        public RobCalibrationData RobCalibrationData;
        /// <summary>
        /// An array inside a struct: copying a RobCalibrationInfo copies only the reference, so
        /// both copies share the same items.
        /// </summary>
        public RobCalibrationJointItem[] RobCalibJointItems;
    }

    /// <summary>
    /// Calibration information of one joint.
    /// </summary>
    public struct RobCalibrationJointItem
    {
        public bool ShowAxis;
        public string JointName;
        public string FactoryCalibrationMethod;
        public string CurrentCalibrationMethod;
    }
}
