using System;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Controllers.MotionDomain;
using DRAVEVIO.Robotics.Dcl.Internal;

namespace DRAVEVIO.Robotics.Dcl.Motion
{
    /// <summary>
    /// An instance of this class represents a MechUnitInfo object of a MechUnit.
    /// </summary>
    public struct MechUnitInfo
    {
        private string _url;
        private MechanicalUnitType _type;
        private BaseFrameType _baseFrameType;
        private string _name;
        private int _noOfAxis;

        /// <summary>
        /// Gets the URL name of this object.
        /// </summary>
        public string Url
        {
            get { return _url; }
        }

        /// <summary>
        /// Gets the mechanical unit type this object represents.
        /// </summary>
        public MechanicalUnitType Type
        {
            get { return _type; }
        }

        /// <summary>
        /// Gets the base frame type of the MechUnit, if its type is not
        /// of type TCPRobot the BaseFrameType is set to BaseFrameType.Undefined.
        /// </summary>
        public BaseFrameType BaseFrameType
        {
            get { return _baseFrameType; }
        }

        /// <summary>
        /// Get the name of this object.
        /// </summary>
        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Gets the number of axis of this mechunit, this is the total number of axis 
        /// including virtual axis.
        /// </summary>
        public int NoOfAxis
        {
            get { return _noOfAxis; }
        }

        private MechUnitInfo(string url, string name, MechanicalUnitType type,
                           BaseFrameType baseFrameType, int noOfAxis)
        {
            _url = url;
            _name = name;
            _type = type;
            _baseFrameType = baseFrameType;
            _noOfAxis = noOfAxis;
        }

        private static BaseFrameType GetBaseFrameType(CmdServer cServer, string url)
        {
            string cbuf;
            BaseFrameType baseFrameType = BaseFrameType.Undefined;
            try
            {
                // The controller returns the frame type as text; it is matched against each enum
                // member name, and a text that names none leaves Undefined.
                cServer.Get(url, "BaseFrameType", string.Empty, out cbuf);

                foreach (BaseFrameType tmpbaseFrameType in Enum.GetValues(typeof(BaseFrameType)))
                {
                    if (tmpbaseFrameType.ToString() == cbuf)
                    {
                        baseFrameType = tmpbaseFrameType;
                    }
                }
            }
            catch (GeneralException ex)
            {
                ReturnCodeRobAPI ret = (ReturnCodeRobAPI)ex.HResult;
                //dont't touch No permission to access this exception,
                //this is used for systemvariables to be ignored.
                if (ret == ReturnCodeRobAPI.NoPermission)
                {
                    ExceptionHelp.ReThrowException("MechUnitInfo", "GetBaseFrameType", ex);
                }
                else
                {
                    ExceptionHelp.GenerateException("MechUnitInfo", "GetBaseFrameType", ex);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException("MechUnitInfo", "GetBaseFrameType", ex);
            }
            // If an error is wrapped by the helper without being thrown, Undefined is returned.
            return baseFrameType;
        }

        /// <summary>
        /// Factory method to create an MechUnitInfo object from the specified mechanical uint.
        /// </summary>
        /// <param name="name">The name of the mechanical unit.</param>
        public static MechUnitInfo CreateFromName(string name)
        {
            // The default struct is returned unchanged when any step below fails and the error is
            // not thrown, so Url and Name are then null and NoOfAxis is zero.
            MechUnitInfo mechUnitInfo = new MechUnitInfo();
            try
            {
                using (CmdServer cServer = CmdServer.CreateCmdServer())
                {
                    string mechUnitUrl = MechUnitEx.GetMechUnitUrl(name);
                    string sbuf;
                    cServer.Get(mechUnitUrl, "Type", string.Empty, out sbuf);
                    MechanicalUnitType tmpType;
                    // Only the three names shown map to a type; any other text, including an empty
                    // one, becomes Undefined.
                    switch (sbuf)
                    {
                        case "Robot":
                            tmpType = MechanicalUnitType.Robot;
                            break;
                        case "TCPRobot":
                            tmpType = MechanicalUnitType.TCPRobot;
                            break;
                        case "Single":
                            tmpType = MechanicalUnitType.Single;
                            break;
                        default:
                            tmpType = MechanicalUnitType.Undefined;
                            break;
                    }

                    // Update NoOfAxisTotal
                    try
                    {
                        // A failed axis-count read is traced and treated as zero axes, so the
                        // object is still created.
                        cServer.Get(mechUnitUrl, "NoOfAxesTotal", string.Empty, out sbuf);
                    }
                    catch (GeneralException ex)
                    {
                        ExceptionHelp.TraceHandledSystemExceptions("MechUnitInfo.cs", "CreateFromName", ex);
                        sbuf = "0";
                    }

                    // Get baseFrame type
                    BaseFrameType tmpBaseFrameType = MechUnitInfo.GetBaseFrameType(cServer, mechUnitUrl);

                    // Convert.ToInt16 limits the axis count to the Int16 range; text that is not a
                    // number, or is out of that range, ends up in the catch below.
                    mechUnitInfo = new MechUnitInfo(mechUnitUrl, name, tmpType, tmpBaseFrameType,
                                                   Convert.ToInt16(sbuf));
                }
            }
            catch (GeneralException ex)
            {
                ReturnCodeRobAPI ret = (ReturnCodeRobAPI)ex.HResult;
                //dont't touch No permission to access this exception,
                //this is used for systemvariables to be ignored.
                if (ret == ReturnCodeRobAPI.NoPermission)
                {
                    ExceptionHelp.ReThrowException("MechUnitInfo.cs", "CreateFromName", ex);
                }
                else
                {
                    ExceptionHelp.GenerateException("MechUnitInfo.cs", "CreateFromName", ex);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException("MechUnitInfo.cs", "CreateFromName", ex);
            }
            return mechUnitInfo;
        }
    }
}
