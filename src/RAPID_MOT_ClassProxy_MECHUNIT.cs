using DRAVEVIO.Robotics.Dcl.Rapid;

namespace DRAVEVIO.Robotics.Dcl.Motion
{
	/// <summary>
	/// The state of the active payload.
	/// </summary>
    public enum ModalPayloadActive
    {
		/// <summary>
		/// The state of the active payload is unknown.
		/// </summary>
        Unknown = 0,
		
		/// <summary>
		/// No modal payload is active.
		/// </summary>
		Off = 1,

		/// <summary>
		/// A modal payload is active.
		/// </summary>
		On = 2
    };

    /* Different states for Absolute AccuracyActive */
    public enum AbsAccActive
    {
        /// <summary>
        /// Same numbering as ModalPayloadActive, with Unknown as the zero default.
        /// </summary>
        Unknown = 0,
        Off = 1 ,
        On = 2
    } ;
}
