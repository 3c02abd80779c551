namespace DRAVEVIO.Robotics.Controllers.MotionDomain
{
    /// <summary>
    /// The kind of a mechanical unit.
    /// </summary>
    public enum MechanicalUnitType
    {
        Undefined,
        Robot,
        TCPRobot,
        Single,
        Positioner,
        ExtJoint,
    }

    /// <summary>
    /// What changed when a mechanical unit raises MechUnitDataChanged.
    /// </summary>
    public enum MechanicalUnitDataChangeReason
    {
        Mode,
        Tool,
        WorkObject,
        ActivePayLoad,
        TotalPayLoad,
        CoordSystem,
        MotionMode,
        IncStepSize,
    }

    /// <summary>
    /// The kind of jog step a user defined increment applies to.
    /// </summary>
    public enum UserDefIncStepSizeMode
    {
        JointMode,
        Linear,
        Reorientation,
    }
}
