using DRAVEVIO.Robotics.Dcl.Cfg;
using Microsoft.Win32;

namespace DRAVEVIO.Robotics.Dcl.Motion
{
    /// <summary>
    /// Represent the action that causes a MechUnit to change the working mode
    /// </summary>
    internal enum MechUnitMode
    {
        /// <summary>
        /// Values are implicit, so Deactivated is 0 and is also the default of an unassigned field.
        /// </summary>
        Deactivated,
        Activated
    }
    /// <summary>
    /// The MechUnit NonServo Modes.
    /// NonServo mode is a mode where the drive system is not activated.
    /// </summary>
    public enum RobNonServoExecutionMode
    {
        /// <summary>
        /// Mechanical Unit is not in NonServo mode.
        /// </summary>
        Off = 0,

        /// <summary>
        /// Mechanical Unit is in NonServo mode.
        /// </summary>
        On,
    }

    /// <summary>
    /// The calibration status of a MechUnit.
    /// </summary>
    public enum MechUnitStatus
    {
        /// <summary>
        /// The values step in order up to Calibrated, so inserting a member would shift the numbers
        /// after it.
        /// </summary>
        None = 0,
        NotCommutated = 1,
        NotResolverOffsetCalibrated = 2,
        NotRevCountsUpdated = 3,
        Calibrated = 4,
        Locked = 5,
        LockedShow = 6
    }

    /// <summary>
    /// Handles a change of the working mode of a MechUnit.
    /// </summary>
    public delegate void ModeChangeHandler(MechUnitModeArgs args);

    /// <summary>
    /// Handles changed data of a MechUnit.
    /// </summary>
    public delegate void MechUnitDataEventHandler(MechUnit sender, MechUnitDataEventArgs e);

    /// <summary>
    /// Internal counterpart of MechUnitDataEventHandler that takes a MechUnitEx sender.
    /// </summary>
    internal delegate void MechUnitDataEventHandlerEx(MechUnitEx sender, MechUnitDataEventArgs e);
}
