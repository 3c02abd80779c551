using System;

namespace DRAVEVIO.Robotics
{
    /// <summary>
    /// The exception that the SDK throws for an error reported by the controller or found in the
    /// SDK itself. A controller error carries its RobAPI return code as HResult.
    /// </summary>
    public class GeneralException : Exception
    {
        public GeneralException(string message, string method, string className, string details)
            : base(message)
        {
        }

        /// <summary>
        /// An exception for a controller error: the return code becomes HResult.
        /// </summary>
        internal GeneralException(string message, int returnCode, Exception inner)
            : base(message, inner)
        {
            HResult = returnCode;
        }
    }
}

namespace DRAVEVIO.Robotics.Controllers
{
    /// <summary>
    /// The controller rejected the call because the user lacks the grant for it.
    /// </summary>
    public class UasRejectException : GeneralException
    {
        public UasRejectException(Exception inner, string className, string method, string details)
            : base(inner.Message, inner.HResult, inner)
        {
        }
    }

    /// <summary>
    /// The controller rejected the call because this client does not hold mastership.
    /// </summary>
    public class MasterRejectException : GeneralException
    {
        public MasterRejectException(Exception inner, string className, string method, string details)
            : base(inner.Message, inner.HResult, inner)
        {
        }
    }
}

namespace DRAVEVIO.Robotics.Controllers.RapidDomain
{
    /// <summary>
    /// The data read from the controller does not have the expected RAPID format.
    /// </summary>
    public class RapidDataFormatException : GeneralException
    {
        public RapidDataFormatException(string message, string method, string className, string details)
            : base(message, method, className, details)
        {
        }
    }
}
