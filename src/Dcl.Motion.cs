/*
 * Exposes a native mechanical-unit library to managed code and builds an axis-level view over the
 * controller's motion configuration. AdaptMechUnit declares the P/Invoke entry points and wraps
 * the ones that hand back native strings or string arrays, copying them into managed strings and
 * returning the memory to the library through FreeString or FreeCoordinatedMechUnits. The wrappers
 * treat a negative native return as failure and pass it to ExceptionHelp with InvalidController as
 * the allowed code and the text from GetLastError. Axis reads and writes motor calibration entries
 * through one Cfg object shared by all Axis instances and kept alive by a reference count, and
 * asks the command server for an axis status. AxisInfo is the read-only description of one axis
 * that Axis works from.
 */
using System;
using DRAVEVIO.Robotics.Controllers.MotionDomain;
using DRAVEVIO.Robotics.Dcl.Cfg;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics;

namespace DRAVEVIO.Robotics.Dcl.Motion
{
    // ===============================================================
    // [PRIVATE]
    // For accessing to AdaptMechUnit library
    // ---------------------------------------------------------------

    abstract class AdaptMechUnit
    {
        /// <summary>
        /// Connects to the unit at Url and writes the native handle into client; most other entry
        /// points take that handle as their first argument, and the wrappers below treat a negative
        /// return as failure.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("AdaptMechUnit.dll", 
             CharSet=System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern int Connect(string Url, uint clientID, ref int client); 

        /// <summary>
        /// Ends the session for a handle obtained from Connect.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("AdaptMechUnit.dll")]
        internal static extern void Disconnect(int client);

        /// <summary>
        /// Private because the native side allocates the name and hands back a pointer; callers go
        /// through the GetTool(int, ref string) overload, which copies the text and frees the
        /// pointer.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("AdaptMechUnit.dll")]
        static extern int GetTool(int client, out IntPtr refName);

        /// <summary>
        /// Unicode marshaling sends Name as a UTF-16 string; the setters return only an int, so no
        /// native memory comes back to release.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("AdaptMechUnit.dll",
            CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern int SetTool(int client, string Name);

        /// <summary>
        /// Same pattern as GetTool: the pointer is consumed through the ref string overload via
        /// GetObject.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("AdaptMechUnit.dll")]
        static extern int GetWorkObject(int client, out IntPtr refName);

        [System.Runtime.InteropServices.DllImport("AdaptMechUnit.dll",
            CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern int SetWorkObject(int client, string Name);

        /// <summary>
        /// Same pattern as GetTool, reached through GetPayload(int, ref string).
        /// </summary>
        [System.Runtime.InteropServices.DllImport("AdaptMechUnit.dll")]
        static extern int GetPayload(int client, out IntPtr refName);

        [System.Runtime.InteropServices.DllImport("AdaptMechUnit.dll",
            CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern int SetPayload(int client, string Name);

        /// <summary>
        /// The coordinate system is written straight into refSystem, with no string marshaling or
        /// freeing; the int result is the raw code for the caller to check.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("AdaptMechUnit.dll")]
        internal static extern int GetCoordSystem(int client, ref Controllers.RapidDomain.CoordinateSystemType refSystem);

        [System.Runtime.InteropServices.DllImport("AdaptMechUnit.dll")]
        internal static extern int SetCoordSystem(int client, DRAVEVIO.Robotics.Controllers.RapidDomain.CoordinateSystemType System);

        /// <summary>
        /// The jog mode enum is passed by ref or by value directly, so nothing needs freeing;
        /// callers check the returned code themselves.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("AdaptMechUnit.dll")]
        internal static extern int GetJogMode(int client, ref ControllerMotionModeType refMode);

        [System.Runtime.InteropServices.DllImport("AdaptMechUnit.dll")]
        internal static extern int SetJogMode(int client, ControllerMotionModeType Mode);

        /// <summary>
        /// Private for the same reason as GetTool; GetTask(int, ref string) copies and frees the
        /// returned name.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("AdaptMechUnit.dll")]
        static extern int GetTask(int client, out IntPtr refName);

        [System.Runtime.InteropServices.DllImport("AdaptMechUnit.dll")]
        internal static extern int GetType(int client, ref Controllers.MotionDomain.MechanicalUnitType refType);

        [System.Runtime.InteropServices.DllImport("AdaptMechUnit.dll")]
        internal static extern int GetMode(int client, ref MechUnitMode refMode);

        [System.Runtime.InteropServices.DllImport("AdaptMechUnit.dll")]
        internal static extern int SetMode(int client, MechUnitMode Mode);

        /// <summary>
        /// Writes the axis count into refCount; the value is only meaningful when the returned code
        /// is not negative.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("AdaptMechUnit.dll")]
        internal static extern int GetNoOfAxes(int client, ref int refCount);

        /// <summary>
        /// Two bindings share one managed name: this one calls the plain native export, the next
        /// maps through EntryPoint to GetCoordinatedMechUnits2, which adds a calibrated flag passed
        /// as an int. Both return a pointer to count entries spaced size bytes apart.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("AdaptMechUnit.dll")]
        static extern int GetCoordinatedMechUnits(int client, out IntPtr refUnits, ref int count, ref int size);

        [System.Runtime.InteropServices.DllImport("AdaptMechUnit.dll", EntryPoint = "GetCoordinatedMechUnits2")]
        static extern int GetCoordinatedMechUnits(int client, int bCalibrated, out IntPtr refUnits, ref int count, ref int size);

        /// <summary>
        /// Releases the array returned by either GetCoordinatedMechUnits binding; MarshalMechUnits
        /// calls it after copying the names, so callers of the wrappers never hold that pointer.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("AdaptMechUnit.dll")]
        static extern void FreeCoordinatedMechUnits(IntPtr refObj, int count);

        /// <summary>
        /// Releases one native string; every string pointer this class copies, including error
        /// texts, is handed back through it.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("AdaptMechUnit.dll")]
        static extern void FreeString(IntPtr refStr);

        // Last error
        [System.Runtime.InteropServices.DllImport("AdaptMechUnit.dll")]
        internal static extern int GetLastErrorInfo(int client, ref IntPtr refName);

        /// <summary>
        /// Like GetLastErrorInfo but without a client handle; GetLastErrorGeneral wraps it.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("AdaptMechUnit.dll")]
        internal static extern int GetLastErrorInfoGeneral(ref IntPtr refName);

        // SMB

        [System.Runtime.InteropServices.DllImport("AdaptMechUnit.dll", EntryPoint = "GetSMBData")]
        internal static extern int AdaptGetSMBData(int client, ref RobSMBControllerDataFP RobSMBContData);

        /// <summary>
        /// ClearSMBData and SetSMBData are bound under Adapt-prefixed managed names through
        /// EntryPoint; both take a selector value and return the raw native code.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("AdaptMechUnit.dll", EntryPoint = "ClearSMBData")]
        internal static extern int AdaptClearSMBData(int client, RobSMBControllerSelector RobSMBContSelector);

        [System.Runtime.InteropServices.DllImport("AdaptMechUnit.dll", EntryPoint = "SetSMBData")]
        internal static extern int AdaptSetSMBData(int client, RobSMBControllerSelector RobSMBContSelector);

        // Supervision
        [System.Runtime.InteropServices.DllImport("AdaptMechUnit.dll")]
        internal static extern int GetJogSupervision(int client, ref bool mode, ref int level);

        /// <summary>
        /// Mode and level are read together by GetJogSupervision but written by two separate calls,
        /// so changing both needs both setters.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("AdaptMechUnit.dll")]
        internal static extern int SetJogSupervisionMode(int client, bool mode);

        [System.Runtime.InteropServices.DllImport("AdaptMechUnit.dll")]
        internal static extern int SetJogSupervisionLevel(int client, int level);

        /// <summary>
        /// Path supervision mirrors jog supervision: one getter for mode and level, separate
        /// setters for each.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("AdaptMechUnit.dll")]
        internal static extern int GetPathSupervision(int client, ref bool mode, ref int level);

        [System.Runtime.InteropServices.DllImport("AdaptMechUnit.dll")]
        internal static extern int SetPathSupervisionMode(int client, bool mode);

        [System.Runtime.InteropServices.DllImport("AdaptMechUnit.dll")]
        internal static extern int SetPathSupervisionLevel(int client, int level);

        // Integrated units
        [System.Runtime.InteropServices.DllImport("AdaptMechUnit.dll")]
        internal static extern int HasIntegratedUnit(int client, ref IntPtr refName);

        /// <summary>
        /// HasIntegratedUnit and IsIntegratedUnit return the related unit's name through refName;
        /// the managed wrappers treat a zero pointer as no such unit.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("AdaptMechUnit.dll")]
        internal static extern int IsIntegratedUnit(int client, ref IntPtr refName);

        /// <summary>
        /// The ref string overload of GetTotalPayLoad reaches this export through GetObject, which
        /// copies and frees the returned name.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("AdaptMechUnit.dll")]
        internal static extern int GetTotalPayLoad(int client, out IntPtr refName);

        /// <summary>
        /// Sets the total payload by name, the counterpart of GetTotalPayLoad.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("AdaptMechUnit.dll",
            CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern int SetTotalPayLoad(int client, string Name);

        // ------------------------------------------------------------
        // Function    : MarshalMechUnits
        // Description : Marshal Mechanical Units Data retreived from native code
        // ------------------------------------------------------------
        static string[] MarshalMechUnits(IntPtr data, int count, int size)
        {
            // Starts as an empty array so that a zero count or a zero pointer yields no names
            // rather than null.
            string[] names = new string[0];
            try
            {
                // The native array is freed only inside this branch, so a call that reports zero
                // entries or a zero pointer leaves nothing to release.
                if (count > 0 && data != IntPtr.Zero)
                {
                    try
                    {
                        // Create a new string array to holde the string names
                        names = new string[count];

                        // Loop through them
                        for (int i = 0; i < count; i++)
                        {
                            // Get the pointer to the current structure
                            IntPtr ptrData = System.Runtime.InteropServices.Marshal.ReadIntPtr(data, i * size);
                            // The pointer read just above sits i * size bytes into the block and
                            // points at a UTF-16 name; with size 8 and count 3 the pointers come
                            // from offsets 0, 8 and 16.
                            names[i] = System.Runtime.InteropServices.Marshal.PtrToStringUni(ptrData);
                        }
                    }
                    catch (Exception exc)
                    {
                        // A marshaling failure is reported here, but the finally block below still
                        // returns the native array, so the memory is released whether or not all
                        // names were copied.
                        ExceptionHelp.GenerateException("AdaptMechUnit.cs", "MarshalMechUnits", exc);
                    }
                    finally
                    {
                        // Free memory
                        FreeCoordinatedMechUnits(data, count);
                    }
                }
            }
            catch(Exception exc)
            {
                // This outer handler also covers an exception from the release call in the finally
                // block.
                ExceptionHelp.GenerateException("AdaptMechUnit.cs", "MarshalMechUnits", exc);
            }

            return (names);
        }

        // ---------------------

        internal static void GetCoordinatedMechUnits(int client, bool bCalibrated, ref string[] names)
        {
            // hRes starts at zero so an exception thrown before the native call returns does not
            // also pass the check below as a negative return code.
            int hRes = 0;
            IntPtr ptrData;
            int size=0, count=0;

            try
            { 
                // bCalibrated is passed as 1 or 0 because the native export takes an int flag;
                // with that extra int argument the call binds to the GetCoordinatedMechUnits2
                // extern.
                hRes = GetCoordinatedMechUnits(client, (bCalibrated ? 1 : 0), out ptrData, ref count, ref size);
                if (hRes >= 0)
                {
                    // names is replaced only on success; on a negative return the caller's array
                    // is left as it was.
                    names = MarshalMechUnits(ptrData, count, size);
                }
            }
            catch (System.Exception exc)
            {
                ExceptionHelp.GenerateException("AdaptMechUnit.cs", "GetCoordinatedMechUnits2", exc);
            }

            // Because this check sits outside the try block, whatever ExceptionHelp does here is
            // not intercepted by the catch above; the native error text is fetched with the same
            // client handle.
            if (hRes < 0)
            {
                // The allowed list holds only InvalidController; the return code and the native
                // message travel alongside it.
                Rapid.ReturnCodeRobAPI[] allowedReturnCodeList = { Rapid.ReturnCodeRobAPI.InvalidController };
                ExceptionHelp.GenerateException("AdaptMechUnit.cs", "GetCoordinatedMechUnits2", (Rapid.ReturnCodeRobAPI)hRes, allowedReturnCodeList, GetLastError(client, hRes));
            }
        }

        /// <summary>
        /// Same flow as the overload above but calls the native export without the calibrated flag.
        /// </summary>
        internal static void GetCoordinatedMechUnits(int client, ref string[] names)
        {
            int hRes = 0;
            IntPtr ptrData;
            int size=0, count=0;

            try
            { 
                // With out IntPtr and two ref ints this binds to the four-argument extern, not to
                // this wrapper.
                hRes = GetCoordinatedMechUnits(client, out ptrData, ref count, ref size);
                if (hRes >= 0)
                {
                    names = MarshalMechUnits(ptrData, count, size);
                }
            }
            catch (System.Exception exc)
            {
                ExceptionHelp.GenerateException("AdaptMechUnit.cs", "GetCoordinatedMechUnits", exc);
            }

            if (hRes < 0)
            {
                Rapid.ReturnCodeRobAPI[] allowedReturnCodeList = { Rapid.ReturnCodeRobAPI.InvalidController };
                ExceptionHelp.GenerateException("AdaptMechUnit.cs", "GetCoordinatedMechUnits", (Rapid.ReturnCodeRobAPI)hRes, allowedReturnCodeList, GetLastError(client, hRes));
            }
        }

        // ---------------------

        internal static void GetTool(int client, ref string Name)
        {
            try
            {
                // GetObject makes the native call and does the copying and freeing; this wrapper
                // only labels failures with its own method name.
                GetObject(client, ObjectType.Tool, ref Name);
            }
            catch(GeneralException exc)
            {
                // A GeneralException goes through ReThrowException and any other exception type to
                // GenerateException; the sibling getters below use the same split.
                ExceptionHelp.ReThrowException("AdaptMechUnit.cs", "GetTool", exc);
            }
            catch(Exception exc)
            {
                ExceptionHelp.GenerateException("AdaptMechUnit.cs", "GetTool", exc);
            }
        }

        internal static void GetWorkObject(int client, ref string Name)
        {
            try
            {
                GetObject(client, ObjectType.WorkObject, ref Name);
            }
            catch(GeneralException exc)
            {
                ExceptionHelp.ReThrowException("AdaptMechUnit.cs", "GetWorkObject", exc);
            }
            catch(Exception exc)
            {
                ExceptionHelp.GenerateException("AdaptMechUnit.cs", "GetWorkObject", exc);
            }
        }

        internal static void GetPayload(int client, ref string Name)
        {
            try
            {
                GetObject(client, ObjectType.PayLoad, ref Name);
            }
            catch(GeneralException exc)
            {
                ExceptionHelp.ReThrowException("AdaptMechUnit.cs", "GetPayload", exc);
            }
            catch(Exception exc)
            {
                ExceptionHelp.GenerateException("AdaptMechUnit.cs", "GetPayload", exc);
            }
        }

        internal static void GetTotalPayLoad(int client, ref string Name)
        {
            try
            {
                // Reads the total payload name, separate from the one GetPayload reads; both go
                // through the same GetObject path.
                GetObject(client, ObjectType.TotalPayLoad, ref Name);
            }
            catch(GeneralException exc)
            {
                ExceptionHelp.ReThrowException("AdaptMechUnit.cs", "GetTotalPayload", exc);
            }
            catch(Exception exc)
            {
                ExceptionHelp.GenerateException("AdaptMechUnit.cs", "GetTotalPayload", exc);
            }
        }

        internal static void GetTask(int client, ref string Name)
        {
            try
            {
                // The task name comes through GetObject too, so an empty string means the native
                // call succeeded without returning a pointer.
                GetObject(client, ObjectType.Task, ref Name);
            }
            catch(GeneralException exc)
            {
                ExceptionHelp.ReThrowException("AdaptMechUnit.cs", "GetTask", exc);
            }
            catch(Exception exc)
            {
                ExceptionHelp.GenerateException("AdaptMechUnit.cs", "GetTask", exc);
            }
        }

        // ------------------------------------------------------------
        // Function    : GetObject
        // Description : Common method for Tool, WorkObject, Payload and Task
        // ------------------------------------------------------------ 
        enum ObjectType
        {
            /// <summary>
            /// In this file these values only choose the branch in GetObject; none is sent to
            /// native code.
            /// </summary>
            Tool,
            WorkObject,
            PayLoad,
            Task,
            TotalPayLoad,
        };

        static void GetObject(int client, ObjectType type, ref string name)
        {
            int hRes    = 0;    // Result from functions
            // data starts as a zero pointer, so MarshalString returns string.Empty if the call
            // succeeds but leaves no pointer.
            IntPtr data = new IntPtr();
            
            try
            {
                switch (type)
                {
                    // With an out IntPtr argument each call binds to the private extern, not to
                    // the ref string wrapper of the same name.
                    case ObjectType.Tool:        hRes = GetTool(client, out data);      break;
                    case ObjectType.WorkObject:  hRes = GetWorkObject(client, out data); break;
                    case ObjectType.PayLoad:     hRes = GetPayload(client, out data);    break;
                    case ObjectType.TotalPayLoad:  hRes = GetTotalPayLoad(client, out data);    break;
                    case ObjectType.Task:        hRes = GetTask(client, out data);       break;
                    default:
                        // Reached only for a value outside the five members, such as a cast
                        // integer; the exception is then handed to the catch below.
                        throw new ArgumentException("Argument ObjectType isn't valid");
                }

                if (hRes >= 0)
                {
                    // true makes MarshalString free the native string after copying it, so data
                    // must not be used again after this line.
                    name = MarshalString(data, true);
                }
            }
            catch(Exception exc)
            {
                ExceptionHelp.GenerateException("AdaptMechUnit.cs", "GetObject", exc);
            }

            // A negative hRes is reported after the try, with InvalidController as the allowed
            // code and the controller's own error text; name keeps its previous value in that
            // case.
            if (hRes < 0)
            {
                Rapid.ReturnCodeRobAPI[] allowedReturnCodeList = { Rapid.ReturnCodeRobAPI.InvalidController };
                ExceptionHelp.GenerateException("AdaptMechUnit.cs", "GetObject", (Rapid.ReturnCodeRobAPI)hRes, allowedReturnCodeList, GetLastError(client, hRes));
            }
        }

        // ---------------------
        // Integrated units
        // ---------------------
        internal static bool HasIntegratedUnit(int client, ref string Name)
        {
            // ret stays false unless GetUnitName finds a name, so false is what a successful call
            // without a name returns.
            bool ret    = false;    // Return value
            int hRes    = 0;        // Result from functions
            IntPtr data = new IntPtr();
            
            try
            {
                // data is an IntPtr passed by ref, so this binds to the extern; the code and
                // pointer go to GetUnitName, which does all the checking.
                hRes = HasIntegratedUnit(client, ref data);
                ret = GetUnitName(client, "HasIntegratedUnit", hRes, data, ref Name);
            }
            catch(GeneralException exc)
            {
                ExceptionHelp.ReThrowException("AdaptMechUnit.cs", "HasIntegratedUnit", exc);
            }
            catch(Exception exc)
            {
                ExceptionHelp.GenerateException("AdaptMechUnit.cs", "HasIntegratedUnit", exc);
            }
            return (ret);
        }

        // ---------------------

        internal static bool IsIntegratedUnit(int client, ref string Name)
        {
            bool ret    = false;    // Return value
            int hRes    = 0;        // Result from functions
            IntPtr data = new IntPtr();
            
            try
            {
                // Same flow as HasIntegratedUnit, against the other native export.
                hRes = IsIntegratedUnit(client, ref data);
                ret = GetUnitName(client, "IsIntegratedUnit", hRes, data, ref Name);
            }
            catch(GeneralException exc)
            {
                ExceptionHelp.ReThrowException("AdaptMechUnit.cs", "IsIntegratedUnit", exc);
            }
            catch(Exception exc)
            {
                ExceptionHelp.GenerateException("AdaptMechUnit.cs", "IsIntegratedUnit", exc);
            }
            return (ret);
        }

        // ------------------------------------------------------------
        // Function    : GetUnitName
        // Description : Common method for HasIntegratedUnit and IsIntegratedUnit
        // ------------------------------------------------------------
        static bool GetUnitName(int client, string method, int hRes, IntPtr data, ref string Name)
        {
            bool ret = false;
            
            try
            {
                // Returns true only when the call succeeded and produced a non-zero pointer; a
                // success with a zero pointer returns false and leaves Name as it was.
                if (hRes >= 0)
                {
                    if (data != IntPtr.Zero)
                    {
                        // MarshalString frees the native string here, so it is released once on
                        // this path.
                        Name = MarshalString(data, true);
                        ret = true;
                    }
                }
                else if (hRes < 0)
                {
                    Rapid.ReturnCodeRobAPI[] allowedReturnCodeList = { Rapid.ReturnCodeRobAPI.InvalidController };
                    // method carries the caller's name, so the report names HasIntegratedUnit or
                    // IsIntegratedUnit rather than this helper.
                    ExceptionHelp.GenerateException("AdaptMechUnit.cs", method, (Rapid.ReturnCodeRobAPI)hRes, allowedReturnCodeList, GetLastError(client, hRes));
                }
            }
            catch(Exception exc)
            {
                ExceptionHelp.GenerateException("AdaptMechUnit.cs", "GetUnitName", exc);
            }

            return (ret);
        }

        // ------------------------------------------------------------
        // Function    : MarshalString
        // Description : A common method for marshaling native returns
        // ------------------------------------------------------------
        static string MarshalString(IntPtr ptr, bool release)
        {
            // Returns string.Empty for a zero pointer, so callers get an empty name rather than
            // null when the library returns no string.
            string name = string.Empty;

            // Marshal data
            try
            {
                if (ptr != IntPtr.Zero)
                {
                    name = System.Runtime.InteropServices.Marshal.PtrToStringUni(ptr);

                    // release lets a caller keep ownership of the pointer; every call in this file
                    // passes true.
                    if (release)
                    {
                        // FreeString runs only after PtrToStringUni has copied the text into a
                        // managed string, which is why the copy comes first.
                        FreeString(ptr);
                    }
                }
            }
            catch(Exception exc)
            {
                ExceptionHelp.GenerateException("AdaptMechUnit.cs", "MarshalString", exc);
            }

            return (name);
        }

        // ------------------------------------------------------------
        // Function    : GetLastError
        // Description : Get the last error information
        // ------------------------------------------------------------
        internal static string GetLastError(int client, int hRes)
        {
            // Fallback text used if no native message can be had; for example hRes -7 gives
            // "RobAPI return code: -7".
            string message = string.Format("RobAPI return code: {0}", hRes.ToString());

            try
            {
                IntPtr hName = new IntPtr(0);

                // Asks the library for the message tied to this client's last failure; a negative
                // result keeps the fallback.
                int hr = GetLastErrorInfo(client, ref hName);
                if (hr >= 0)
                {
                    message = System.Runtime.InteropServices.Marshal.PtrToStringUni(hName);
                    // Freed right after copying, since the managed string no longer needs the
                    // native buffer.
                    FreeString(hName);
                }
            }
            catch (Exception )
            {
            }

            // Exceptions while fetching the text are swallowed, leaving the fallback or the copied
            // message, so building an error report does not itself throw from here.
            return (message);
        }

        // ---------------------

        internal static string GetLastErrorGeneral(int hRes)
        {
            // Same as GetLastError but uses the native call that needs no client handle.
            string message = string.Format("RobAPI return code: {0}", hRes.ToString());

            try
            {
                IntPtr hName = new IntPtr(0);

                int hr = GetLastErrorInfoGeneral(ref hName);
                if (hr >= 0)
                {
                    message = System.Runtime.InteropServices.Marshal.PtrToStringUni(hName);
                    FreeString(hName);
                }
            }
            catch (Exception )
            {
            }

            return (message);
        }
    }
}

namespace DRAVEVIO.Robotics.Dcl.Motion
{
    // ===============================================================
    // Axis class
    // ---------------------------------------------------------------

    public class Axis : DclBase, System.IDisposable
    {
        //=================================================
        // Private

        private static int _refCount = 0;
        /// <summary>
        /// _refCount and _dclCfg are static, so all Axis instances share one Cfg; this object
        /// guards both, and the constructor and Dispose update them only under it.
        /// </summary>
        private static object _refCountObj = new object();
        /// <summary>
        /// Created by the first Axis constructed and disposed when the count falls to zero; a later
        /// constructor creates a new one.
        /// </summary>
        private static Cfg.Cfg _dclCfg;

        /// <summary>
        /// Built lazily by GetMotorCalibUrl and cached; string.Empty marks it as not yet built.
        /// </summary>
        private string _motorCalibUrl;
        /// <summary>
        /// Copy of the AxisInfo struct given to the constructor; it supplies the motor name for
        /// calibration paths and the index and parent URL for status queries.
        /// </summary>
        private AxisInfo _axisInfo;

        //=================================================
        // Public

        public AxisInfo AxisInfo
        {
            get 
            {
                // Returns a copy, since AxisInfo is a struct.
                return (_axisInfo);
            }
        }

        // ----------------------------------

        public MechUnitStatus Status
        {
            get
            {
                // Starts as None and is replaced only when GetAxisStatus returns.
                MechUnitStatus status = MechUnitStatus.None;

                try
                {
                    // Each read goes to the controller through the command server; no status is
                    // cached.
                    status = GetAxisStatus(_axisInfo);
                }
                catch (DRAVEVIO.Robotics.GeneralException exc)
                {
                    // InvalidController is passed on through ReThrowException; every other
                    // GeneralException goes to GenerateException, the same split GetAxisStatus
                    // uses.
                    Rapid.ReturnCodeRobAPI hRes = (Rapid.ReturnCodeRobAPI)exc.HResult;
                    if (hRes == Rapid.ReturnCodeRobAPI.InvalidController)
                        ExceptionHelp.ReThrowException(this, "Status::Get", exc);
                    else
                        ExceptionHelp.GenerateException(this, "Status::Get", exc);
                }
                catch (Exception exc)
                {
                    ExceptionHelp.GenerateException(this, "Status::Get", exc);
                }

                return (status);
            }
        }

        // ----------------------------------

        public double ResolverOffsetValue
        {
            get
            {
                double value = 0;
                
                try
                {
                    // The path is the motor calibration URL plus /cal_offset, e.g.
                    // <ControllerUrl>/CONFIG/MOC/MOTOR_CALIB/<motor>/cal_offset.
                    System.Text.StringBuilder path = new System.Text.StringBuilder(GetMotorCalibUrl());
                    path.Append("/cal_offset");
                    
                    string svalue;
                    // Relies on the shared Cfg, which exists only while at least one Axis is
                    // undisposed. The text is parsed as a Single before widening to double, so a
                    // stored 0.1 reads back as about 0.10000000149.
                    _dclCfg.ReadData(path.ToString(), out svalue);

                    // Must use same culture info as set below in SetResolverOffset
                    value = Single.Parse(svalue, MechUnitEx.MechUnit_nfi);
                }
                catch(DRAVEVIO.Robotics.GeneralException exc)
                {
                    // The read rethrows a wider set of codes than the setter, adding
                    // ConnectionDisabled, ObjectNotDeclared and ObjectFull; all others go to
                    // GenerateException.
                    Rapid.ReturnCodeRobAPI hRes = (Rapid.ReturnCodeRobAPI)exc.HResult;
                    switch (hRes)
                    {
                        case  Rapid.ReturnCodeRobAPI.InvalidP1:
                        case  Rapid.ReturnCodeRobAPI.ConnectionDisabled:
                        case  Rapid.ReturnCodeRobAPI.InvalidP2:
                        case  Rapid.ReturnCodeRobAPI.ObjectNotDeclared:
                        case  Rapid.ReturnCodeRobAPI.ObjectFull:
                        case  Rapid.ReturnCodeRobAPI.InvalidController:
                            ExceptionHelp.ReThrowException(this, "ResolverOffsetValue::Get", exc);
                            break;
                        default:
                            ExceptionHelp.GenerateException(this, "ResolverOffsetValue::Get", exc);
                            break;
                    }
                }
                catch(Exception exc)
                {
                    ExceptionHelp.GenerateException(this, "ResolverOffsetValue::Get", exc);
                }
                
                return (value);
            }
            set
            {
                try
                {
                    // Writes to the same cal_offset path the getter reads.
                    System.Text.StringBuilder path = new System.Text.StringBuilder(GetMotorCalibUrl());
                    path.Append("/cal_offset");

                    // Must use same culture info as used above in while reading the value
                    _dclCfg.WriteData(path.ToString(), value.ToString(MechUnitEx.MechUnit_nfi));
                }
                catch(DRAVEVIO.Robotics.GeneralException exc)
                {
                    // Only the parameter and controller codes are rethrown here; other
                    // configuration errors go to GenerateException.
                    Rapid.ReturnCodeRobAPI hRes = (Rapid.ReturnCodeRobAPI)exc.HResult;
                    switch (hRes)
                    {
                        case  Rapid.ReturnCodeRobAPI.InvalidP1:
                        case  Rapid.ReturnCodeRobAPI.InvalidP2:
                        case  Rapid.ReturnCodeRobAPI.InvalidController:
                            ExceptionHelp.ReThrowException(this, "ResolverOffsetValue::Set", exc);
                            break;
                        default:
                            ExceptionHelp.GenerateException(this, "ResolverOffsetValue::Set", exc);
                            break;
                    }
                }
                catch(Exception exc)
                {
                    ExceptionHelp.GenerateException(this, "ResolverOffsetValue::Set", exc);
                }
            }
        }

        // ----------------------------------

        public bool CommutatorOffsetValid
        {
            get
            {
                bool ret = false;

                try
                {
                    System.Text.StringBuilder path = new System.Text.StringBuilder(GetMotorCalibUrl());
                    // The commutator offset flag sits under the same motor calibration entry as
                    // cal_offset; this property has no setter.
                    path.Append("/valid_com_offset");
                    string svalue;
                    _dclCfg.ReadData(path.ToString(), out svalue);

                    // ToUpper makes the comparison case-insensitive, so "True", "true" and "TRUE"
                    // all give true and any other text gives false.
                    ret = svalue.ToUpper() == "TRUE";
                }
                catch(DRAVEVIO.Robotics.GeneralException exc)
                {
                    Rapid.ReturnCodeRobAPI hRes = (Rapid.ReturnCodeRobAPI)exc.HResult;
                    switch (hRes)
                    {
                        case  Rapid.ReturnCodeRobAPI.InvalidP1:
                        case  Rapid.ReturnCodeRobAPI.ConnectionDisabled:
                        case  Rapid.ReturnCodeRobAPI.InvalidP2:
                        case  Rapid.ReturnCodeRobAPI.ObjectNotDeclared:
                        case  Rapid.ReturnCodeRobAPI.ObjectFull:
                        case  Rapid.ReturnCodeRobAPI.InvalidController:
                            ExceptionHelp.ReThrowException(this, "get_CommutatorOffsetValid", exc);
                            break;
                        default:
                            ExceptionHelp.GenerateException(this, "get_CommutatorOffsetValid", exc);
                            break;
                    }
                }
                catch(Exception exc)
                {
                    ExceptionHelp.GenerateException(this, "get_CommutatorOffsetValid:", exc);
                }

                return (ret);
            }
        }

        // ----------------------------------

        public bool ResolverOffsetValid
        {
            get
            {
                bool ret = false;

                try
                {
                    System.Text.StringBuilder path = new System.Text.StringBuilder(GetMotorCalibUrl());
                    // Same motor calibration entry as cal_offset, under the valid_cal_offset leaf.
                    path.Append("/valid_cal_offset");
                    string svalue;
                    _dclCfg.ReadData(path.ToString(), out svalue);

                    ret = svalue.ToUpper() == "TRUE";
                }
                catch(DRAVEVIO.Robotics.GeneralException exc)
                {
                    Rapid.ReturnCodeRobAPI hRes = (Rapid.ReturnCodeRobAPI)exc.HResult;
                    switch (hRes)
                    {
                        case  Rapid.ReturnCodeRobAPI.InvalidP1:
                        case  Rapid.ReturnCodeRobAPI.ConnectionDisabled:
                        case  Rapid.ReturnCodeRobAPI.InvalidP2:
                        case  Rapid.ReturnCodeRobAPI.ObjectNotDeclared:
                        case  Rapid.ReturnCodeRobAPI.ObjectFull:
                        case  Rapid.ReturnCodeRobAPI.InvalidController:
                            ExceptionHelp.ReThrowException(this, "ResolverOffsetValid::Get", exc);
                            break;
                        default:
                            ExceptionHelp.GenerateException(this, "ResolverOffsetValid::Get", exc);
                            break;
                    }
                }
                catch(Exception exc)
                {
                    ExceptionHelp.GenerateException(this, "ResolverOffsetValid::Get", exc);
                }

                return (ret);
            }
            set
            {
                try
                {
                    System.Text.StringBuilder path = new System.Text.StringBuilder(GetMotorCalibUrl());
                    path.Append("/valid_cal_offset");
                    // bool.ToString writes "True" or "False", which the getter's ToUpper
                    // comparison reads back as true or false.
                    _dclCfg.WriteData(path.ToString(), value.ToString());
                }
                catch(DRAVEVIO.Robotics.GeneralException exc)
                {
                    Rapid.ReturnCodeRobAPI hRes = (Rapid.ReturnCodeRobAPI)exc.HResult;
                    switch (hRes)
                    {
                        case  Rapid.ReturnCodeRobAPI.InvalidP1:
                        case  Rapid.ReturnCodeRobAPI.InvalidP2:
                        case  Rapid.ReturnCodeRobAPI.InvalidController:
                            ExceptionHelp.ReThrowException(this, "ResolverOffsetValid::Set", exc);
                            break;
                        default:
                            ExceptionHelp.GenerateException(this, "ResolverOffsetValid::Set", exc);
                            break;
                    }
                }
                catch(Exception exc)
                {
                    ExceptionHelp.GenerateException(this, "ResolverOffsetValid::Set", exc);
                }
            }
        }

        //===================================================================
        // Constructor
        //===================================================================

        public Axis(AxisInfo axisInfo)
        {
            try
            {
                // The counter and Cfg creation happen under the lock so two Axis objects built at
                // once do not both create a Cfg.
                lock (_refCountObj)
                {
                    // Counted before the Cfg exists; Dispose undoes this increment.
                    _refCount++;

                    // Create Cfg object
                    if (_dclCfg == null)
                    {
                        _dclCfg = new Cfg.Cfg();
                    }
                }

                _axisInfo = axisInfo;
                // Left empty so the first calibration access builds the path from ControllerUrl.
                _motorCalibUrl = string.Empty;
            }
            catch(Exception exc)
            {
                ExceptionHelp.GenerateException(this, "Axis", exc);
            }
        }

        // -------------------------------

        private string GetMotorCalibUrl()
        {
            try
            {
                // Only the first call formats the URL; later calls return the cached value, so a
                // later change to ControllerUrl is not picked up.
                if (_motorCalibUrl == string.Empty)
                {
                    // For a motor named M7 this gives <ControllerUrl>/CONFIG/MOC/MOTOR_CALIB/M7;
                    // the properties append a leaf such as /cal_offset.
                    _motorCalibUrl = string.Format("{0}/CONFIG/MOC/MOTOR_CALIB/{1}", ControllerUrl, _axisInfo.MotorName);
                    return (_motorCalibUrl);
                }
            }
            catch(Exception exc)
            {
                ExceptionHelp.GenerateException(this, "GetMotorCalibUrl", exc);
            }
            return (_motorCalibUrl);
        }

        //===================================================================
        // Methods
        //===================================================================

        protected override void Dispose(bool disposing)
        {
            try
            {
                // The shared count is decremented only while IsDisposed is false.
                if (!IsDisposed)
                {
                    try
                    {
                        lock (_refCountObj)
                        {
                            _refCount--;
                            // When the count reaches zero the shared Cfg is disposed and cleared,
                            // so the next constructor creates a fresh one.
                            if (_refCount <= 0)
                            {
                                if (_dclCfg != null)
                                    _dclCfg.Dispose();

                                _dclCfg = null;
                            }
                        }
                    }
                    finally
                    {
                        // Base disposal runs in finally, so it happens even if disposing the
                        // shared Cfg fails.
                        base.Dispose(disposing);
                    }
                }
            }
            catch (Exception exc)
            {
                // Errors during disposal go to HandleException.
                ExceptionHelp.HandleException(this, "Dispose", exc);
            }
        }

        // -----------------------------------

        public static MechUnitStatus GetAxisStatus(AxisInfo axisInfo)
        {
            // Static, so status can be read from an AxisInfo alone, without an Axis or the shared
            // Cfg.
            MechUnitStatus status = MechUnitStatus.None;
            string tempStatus;

            try
            {
                // The arguments take the form "-Axis <index>"; index 3 gives "-Axis 3".
                System.Text.StringBuilder args = new System.Text.StringBuilder("-Axis ");
                args.Append(axisInfo.Index.ToString());

                // The command goes to the command server at the parent unit's URL, and
                // MechUnitEx.ParseStatus turns the reply text into a MechUnitStatus.
                Motion.CallCmdServer(axisInfo.Parent.Url, "Status", args.ToString(), out tempStatus);
                status = MechUnitEx.ParseStatus(tempStatus);
            }
            catch(DRAVEVIO.Robotics.GeneralException exc)
            {
                // Same InvalidController split as the Status property, labelled with Axis.cs.
                Rapid.ReturnCodeRobAPI hRes = (Rapid.ReturnCodeRobAPI)exc.HResult;
                if (hRes == Rapid.ReturnCodeRobAPI.InvalidController)
                    ExceptionHelp.ReThrowException("Axis.cs", "GetAxisStatus", exc);
                else
                    ExceptionHelp.GenerateException("Axis.cs", "GetAxisStatus", exc);
            }
            catch(Exception exc)
            {
                ExceptionHelp.GenerateException("Axis.cs", "GetAxisStatus", exc);
            }

            return (status);
        }

        // -----------------------------------

        void System.IDisposable.Dispose()
        {
            // The explicit interface implementation forwards to the base class's public Dispose.
            base.Dispose();
        }

    }

    // ===============================================================
    // AxisInfo class
    // ---------------------------------------------------------------

    public struct AxisInfo
    {
        /// <summary>
        /// Set only by the internal constructor and exposed through getters, so an AxisInfo cannot
        /// change after creation; default(AxisInfo) holds null strings and index 0.
        /// </summary>
        private string _name;
        private MechUnitInfo _parent;
        private int _index;
        private string _motorName;

        // -------------

        public string Name
        {
            get
            {
                return (_name);
            }
        }

        public MechUnitInfo Parent
        {
            get
            {
                return (_parent);
            }
        }

        /// <summary>
        /// Sent as the -Axis argument of status queries.
        /// </summary>
        public int Index
        {
            get
            {
                return (_index);
            }
        }

        /// <summary>
        /// Last segment of the motor calibration path that Axis builds.
        /// </summary>
        public string MotorName
        {
            get
            {
                return (_motorName);
            }
        }

        /// <summary>
        /// Internal, so code outside this assembly receives AxisInfo values rather than building
        /// them.
        /// </summary>
        internal AxisInfo(string name, MechUnitInfo parent, int index, string motorName)
        {
            _name = name;
            _parent = parent;
            _index = index;
            _motorName = motorName;
        }

    }

}
