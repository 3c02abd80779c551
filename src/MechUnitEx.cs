/*
 * Wraps one mechanical unit on a robot controller. The constructor connects a native client handle
 * through AdaptMechUnit. Unit properties such as mode, tool, work object, payload, coordinate
 * system, jog mode and base frame are read and written through a CmdServer at the unit's Url.
 * Configuration values are read and written through a lazily created Cfg object, at paths built
 * from ControllerUrl, the task, the mechanical unit group and the motion planner. Setters raise
 * change notices through a static table keyed by instance; OnDataChange filters those by unit name
 * and forwards them to this instance's subscribers. Calibration and frame-definition methods are
 * built lazily: their run callbacks format point lists into a Calib request, and their commit
 * callbacks write the computed pose back. The motion mode is cached per unit name in a static
 * Hashtable and reconciled with the controller's jog mode on every read.
 */
using System;
using System.Text;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Str = System.String;
using DRAVEVIO.Robotics.Dcl.Internal;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DRAVEVIO.Robotics.Controllers.MotionDomain;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Controllers;

namespace DRAVEVIO.Robotics.Dcl.Motion
{
  /// <summary>
  /// Internal wrapper class.
  /// </summary>
  internal class MechUnitEx : DclBase, IDisposable
  {
    /// <summary>
    /// Tolerance passed as the -Tolerance argument to the RobotAxisRot2, SingleUserLin and
    /// RotExtCtrlZdef calibration requests, written with the invariant number format so the decimal
    /// separator is always a dot.
    /// </summary>
    const double _tolerance = 0.0000001;
    /// <summary>
    /// Cached motion planner name; empty means not resolved yet, so the MotionPlanner getter reads
    /// it from configuration, or picks a fixed name when no group is known.
    /// </summary>
    private string _motionPlanner = Str.Empty;

    /// <summary>
    /// Cached mechanical unit group of this unit's task; while it is empty, each
    /// MechanicalUnitGroup get reads the task's configuration entry again.
    /// </summary>
    private string _mechUnitGroup = Str.Empty;

    /// <summary>
    /// Cached name of the motion supervision instance used by the motion planner. It becomes a
    /// segment of every supervision configuration path below, and JogAndPathSupChangesAllowed
    /// compares it with "default".
    /// </summary>
    private string _usedMotionSupervision = Str.Empty;

    /// <summary>
    /// Cached maximum supervision level. -1 means not read yet, and it stays -1 when changes are
    /// not allowed, because JogAndPathMaxLevel reads it only when they are.
    /// </summary>
    private int _motSupMaxLevel = -1;

    /// <summary>
    /// Configuration paths for the path and jog supervision switches and levels. Each is built on
    /// its first get or set from ControllerUrl and UsedMotionSupervision and then reused; an empty
    /// value means not built yet.
    /// </summary>
    private string _urlPathSupOn = Str.Empty;

    private string _urlPathSupLevel = Str.Empty;

    private string _urlJogSupOn = Str.Empty;

    private string _urlJogSupLevel = Str.Empty;

    /// <summary>
    /// Result compared by MethodSupported to learn that the native client does not implement a
    /// supervision call, which switches that call over to the configuration fallback.
    /// </summary>
    private const UInt32 E_NOINTERFACE = 0x80004002;

    /// <summary>
    /// Result codes compared with GeneralException.HResult and with native return values
    /// throughout. NotConnectedCode is the one most handlers pass on unchanged, and UnavailableCode
    /// is the one IsConnected treats as not connected.
    /// </summary>
    private const int NotConnectedCode = unchecked((int)0xC004FFFE);
    private const int UnavailableCode = unchecked((int)0xC004A815);
    private const int InvalidArgumentCode = unchecked((int)0xC004A403);
    private const int OperationRejectedCode = unchecked((int)0xC0048407);
    private const int UasRejectCode = unchecked((int)0xC0048415);
    private const int LockErrorCode = unchecked((int)0xC004841C);
    private const int MasterRejectCode = unchecked((int)0xC004841D);
    /// <summary>
    /// Calibration result codes. Each calibration callback lists the subset it passes on unchanged
    /// through ReThrowException; any other code goes through GenerateException instead.
    /// </summary>
    private const int CalibrationError1Code = unchecked((int)0xC004A807);
    private const int CalibrationError2Code = unchecked((int)0xC004A808);
    private const int CalibrationError3Code = unchecked((int)0xC004A809);
    private const int CalibrationError4Code = unchecked((int)0xC004A80A);
    private const int MechUnitNotCalibratedCode = unchecked((int)0xC004A80B);
    private const int BaseFrameCalibrationErrorCode = unchecked((int)0xC004A80C);
    private const int BaseFrameCalibrationError2Code = unchecked((int)0xC004A80D);

    /// <summary>
    ///     The number format used when converting strings to floats (decimal numbers use . instead of , to separate float values).
    /// </summary>
    internal static NumberFormatInfo MechUnit_nfi = NumberFormatInfo.InvariantInfo;

    /// <summary>
    /// Property names passed to GetTarget. The first is read by PositionFormat and the second by
    /// the RobTarget form of GetPositionEx; the third is read by GetJointValues, JointFormat and
    /// both joint forms of GetPositionEx.
    /// </summary>
    internal static string JointString = "JointTarget";
    internal static string TargetString = "RobotTarget";
    internal static string JointStringAlways = "JointTargetAllways";
    /// <summary>
    /// Instance counter raised by the constructor and IncreaseNumberOfInstances, and lowered by
    /// Dispose and DecreaseNumberOfInstances, always under the shared static lock; only Dispose
    /// clamps it at zero.
    /// </summary>
    private int _noOfInstances = 0;
    /// <summary>
    /// Static lock shared by every instance; it guards the static change-delegate table and every
    /// update of the instance counter.
    /// </summary>
    private static object _lockStaticObj = new object();
    /// <summary>
    /// Native client handle filled by AdaptMechUnit.Connect and passed to every AdaptMechUnit call.
    /// The flag below records whether Connect succeeded, so Dispose disconnects only a connected
    /// client, and only once.
    /// </summary>
    internal int _mechUnitClient;
    private bool _mechUnitClientConnected;

    /// <summary>
    /// Unit description given to the constructor. Its Url, Name, Type, NoOfAxis and BaseFrameType
    /// drive most of the requests and choices below.
    /// </summary>
    MechUnitInfo _mechUnitInfo;
    /// <summary>
    /// Command server for Get and Set of named properties on a unit Url; created in the constructor
    /// before connecting and released in Dispose.
    /// </summary>
    private CmdServer _cServer;
    /// <summary>
    /// Axis list built once by Axes from batched MotorCalibNames replies. It is reset to null when
    /// a read fails, so the next get starts over.
    /// </summary>
    private AxisInfoCollection _axes;
    /// <summary>
    /// Method collections built on first access and then kept. If building the resolver-offset,
    /// revolution-counter or frame-definition collection fails, that collection is reset to null so
    /// it is built again later.
    /// </summary>
    private MethodCollection _resolverOffsetCalibMethods;
    private MethodCollection _revCountersCalibMethods;
    private MethodCollection _smbMemoryMethods;
    private MethodCollection _frameDefinitionMethods;
    /// <summary>
    /// Cached joint state used by PositionFormat. A NoPos value, or _posFormatFetched still false,
    /// makes the next get read from the controller again.
    /// </summary>
    private JointState _posFormat;
    private bool _posFormatFetched;
    /// <summary>
    /// Task name cached by Task; the constructor sets it to empty so that the first get asks the
    /// command server.
    /// </summary>
    private string _task;
    /// <summary>
    /// Configuration reader and writer created on first use of DclCfg and released in Dispose.
    /// </summary>
    private Cfg.Cfg _dclCfg;

    /// <summary>
    /// Read fresh through GetCalibrationInfo on every get; nothing is cached.
    /// </summary>
    internal RobCalibrationInfo RobCalibrationInfo
    {
      get
      {
        return GetCalibrationInfo();
      }
    }

    private Cfg.Cfg DclCfg
    {
      get
      {
        try
        {
          // Creates the Cfg object on first access. A GeneralException from its constructor goes
          // to ReThrowException and any other exception to GenerateException; after that the field
          // is returned as it stands.
          if (_dclCfg == null)
          {
            _dclCfg = new Cfg.Cfg();
          }
        }
        catch (GeneralException ex)
        {
          ExceptionHelp.ReThrowException(this, "get DclCfg", ex);
        }
        catch (Exception ex)
        {
          ExceptionHelp.GenerateException(this, "get DclCfg", ex);
        }
        return _dclCfg;
      }
    }
    /// <summary>
    /// Internal wrapper class.
    /// </summary>
    private string UsedMotionSupervision
    {
      get
      {
        try
        {
          // Read from the motion planner's use_motion_sup entry. Resolving MotionPlanner may in
          // turn resolve the group and the task. While the cached value stays empty, every get
          // reads the entry again.
          if (_usedMotionSupervision == Str.Empty)
          {
            DclCfg.ReadData(ControllerUrl + "/CONFIG/MOC/MOTION_PLANNER/" + MotionPlanner + "/use_motion_sup", out _usedMotionSupervision);
          }
        }
        catch (GeneralException ex)
        {
          ExceptionHelp.ReThrowException(this, "UsedMotionSupervision", ex);
        }
        catch (Exception ex)
        {
          ExceptionHelp.GenerateException(this, "UsedMotionSupervision", ex);
        }
        return _usedMotionSupervision;
      }
    }

    /// <summary>
    /// Internal wrapper class.
    /// </summary>
    internal string MotionPlanner
    {
      get
      {
        try
        {
          // Resolved once. With no known group a fixed planner name is used; otherwise the group's
          // UseMotionPlanner entry is read. MechanicalUnitGroup itself depends on Task.
          if (_motionPlanner == Str.Empty)
          {
            if (MechanicalUnitGroup == Str.Empty)
            {
              _motionPlanner = "motion_planner_1";
              // a guess that it will be something to build on
            }
            else
            {
              DclCfg.ReadData(ControllerUrl + "/CONFIG/SYS/MECHANICAL_UNIT_GROUP/" + MechanicalUnitGroup + "/UseMotionPlanner", out _motionPlanner);
            }
          }
        }
        catch (GeneralException ex)
        {
          ExceptionHelp.ReThrowException(this, "MotionPlanner", ex);
        }
        catch (Exception ex)
        {
          ExceptionHelp.GenerateException(this, "MotionPlanner", ex);
        }
        return _motionPlanner;
      }
    }

    /// <summary>
    /// Internal wrapper class.
    /// </summary>
    internal string MechanicalUnitGroup
    {
      get
      {
        try
        {
          // The task's UseMechanicalUnitGroup entry is read, with the name from Task as a segment
          // of the path.
          if (_mechUnitGroup == Str.Empty)
          {
            DclCfg.ReadData(ControllerUrl + "/CONFIG/SYS/CAB_TASKS/" + Task + "/UseMechanicalUnitGroup", out _mechUnitGroup);
          }
        }
        catch (GeneralException ex)
        {
          ExceptionHelp.ReThrowException(this, "MechanicalUnitGroup", ex);
        }
        catch (Exception ex)
        {
          ExceptionHelp.GenerateException(this, "MechanicalUnitGroup", ex);
        }
        return _mechUnitGroup;
      }
    }

    /// <summary>
    /// Internal wrapper class.
    /// </summary>
    internal bool JogAndPathSupChangesAllowed
    {
      // Any supervision name other than "default", compared after ToLower so case does not matter,
      // allows changes. False is the value returned after a handled exception.
      get
      {
        try
        {
          //if the used motion supervision is "default" it can't be edited
          return UsedMotionSupervision.ToLower() != "default";
        }
        catch (GeneralException ex)
        {
          ExceptionHelp.ReThrowException(this, "JogAndPathSupChangesAllowed", ex);
        }
        catch (Exception ex)
        {
          ExceptionHelp.GenerateException(this, "JogAndPathSupChangesAllowed", ex);
        }
        return false;
      }
    }

    /// <summary>
    /// Internal wrapper class.
    /// </summary>
    public int JogAndPathMaxLevel
    {
      get
      {
        try
        {
          // The maximum is read and parsed only when changes are allowed and it has not been read
          // before; otherwise the cached value is returned. Example: a configuration value of "5"
          // makes this and every later call return 5 without reading again.
          if (JogAndPathSupChangesAllowed && _motSupMaxLevel < 0)
          {
            string str = Str.Empty;
            DclCfg.ReadData(ControllerUrl + "/CONFIG/MOC/MOTION_PLANNER/" + MotionPlanner + "/motion_sup_max_level", out str);
            // A non-numeric entry makes Int32.Parse throw into the generic handler; the cache then
            // stays -1, so a later call tries again.
            _motSupMaxLevel = Int32.Parse(str);
          }
        }
        catch (GeneralException ex)
        {
          ExceptionHelp.ReThrowException(this, "JogAndPathMaxLevel", ex);
        }
        catch (Exception ex)
        {
          ExceptionHelp.GenerateException(this, "JogAndPathMaxLevel", ex);
        }
        return _motSupMaxLevel;
      }
    }

    /// <summary>
    /// Internal wrapper class.
    /// </summary>
    internal bool MotionTaskConnected
    {
      get
      {
        try
        {
          // Read on every call, not cached; only the text TRUE, in any letter case, counts as a
          // connected motion task.
          string str = Str.Empty;
          DclCfg.ReadData(ControllerUrl + "/CONFIG/SYS/CAB_TASKS/" + Task + "/MotionTask", out str);
          return str.ToUpper() == "TRUE";
        }
        catch (GeneralException ex)
        {
          ExceptionHelp.ReThrowException(this, "MotionTaskConnected", ex);
        }
        catch (Exception ex)
        {
          ExceptionHelp.GenerateException(this, "MotionTaskConnected", ex);
        }
        return false;
      }
    }

    private bool PathSupervisionOn
    {
      get
      {
        try
        {
          // The path is built once, but the value is read on every get; only TRUE, in any letter
          // case, counts as on.
          if (_urlPathSupOn == Str.Empty)
          {
            _urlPathSupOn = String.Format("{0}/CONFIG/MOC/MOTION_SUP/{1}/path_col_detect_on", ControllerUrl, UsedMotionSupervision);
          }

          string str = Str.Empty;
          DclCfg.ReadData(_urlPathSupOn, out str);
          return str.ToUpper() == "TRUE";
        }
        catch (GeneralException ex)
        {
          ExceptionHelp.ReThrowException(this, "get PathSupervisionOn", ex);
        }
        catch (Exception ex)
        {
          ExceptionHelp.GenerateException(this, "get PathSupervisionOn", ex);
        }
        return false;
      }
      set
      {
        try
        {
          if (_urlPathSupOn == Str.Empty)
          {
            _urlPathSupOn = String.Format("{0}/CONFIG/MOC/MOTION_SUP/{1}/path_col_detect_on", ControllerUrl, UsedMotionSupervision);
          }
          // bool.ToString gives "True" or "False", so ToUpper writes "TRUE" or "FALSE", the same
          // form the getter compares with.
          DclCfg.WriteData(_urlPathSupOn, value.ToString().ToUpper());
        }
        catch (GeneralException ex)
        {
          ExceptionHelp.ReThrowException(this, "set PathSupervisionOn", ex);
        }
        catch (Exception ex)
        {
          ExceptionHelp.GenerateException(this, "set PathSupervisionOn", ex);
        }
      }
    }

    private int PathSupervisionLevel
    {
      get
      {
        try
        {
          if (_urlPathSupLevel == Str.Empty)
          {
            _urlPathSupLevel = String.Format("{0}/CONFIG/MOC/MOTION_SUP/{1}/path_col_detect_level", ControllerUrl, UsedMotionSupervision);
          }

          string str = Str.Empty;
          DclCfg.ReadData(_urlPathSupLevel, out str);
          // The level entry must be an integer. A parse failure goes to the generic handler, and
          // the value returned after the handlers is -1.
          return Int32.Parse(str);
        }
        catch (GeneralException ex)
        {
          ExceptionHelp.ReThrowException(this, "get PathSupervisionLevel", ex);
        }
        catch (Exception ex)
        {
          ExceptionHelp.GenerateException(this, "get PathSupervisionLevel", ex);
        }
        return -1;
      }
      set
      {
        try
        {
          if (_urlPathSupLevel == Str.Empty)
          {
            _urlPathSupLevel = String.Format("{0}/CONFIG/MOC/MOTION_SUP/{1}/path_col_detect_level", ControllerUrl, UsedMotionSupervision);
          }
          DclCfg.WriteData(_urlPathSupLevel, value.ToString());
        }
        catch (GeneralException ex)
        {
          ExceptionHelp.ReThrowException(this, "set PathSupervisionLevel", ex);
        }
        catch (Exception ex)
        {
          ExceptionHelp.GenerateException(this, "set PathSupervisionLevel", ex);
        }
      }
    }

    /// <summary>
    /// Returns false only for E_NOINTERFACE, and only on platforms other than Windows CE. On
    /// Windows CE every result counts as supported, so the configuration fallbacks in the
    /// supervision methods are never taken there.
    /// </summary>
    private bool MethodSupported(int hRes)
    {
      bool res = true;

      if (Environment.OSVersion.Platform != PlatformID.WinCE)
      {
        // E_NOINTERFACE is declared unsigned, so it is cast unchecked to an int before comparing
        // it with the signed native result.
        if (hRes == unchecked((int)E_NOINTERFACE))//Not supported
        {
          res = false;
        }
      }

      return res;
    }

    /// <summary>
    /// Internal wrapper class.
    /// </summary>
    public void GetJogSupervision(ref bool mode, ref int level)
    {
      int hRes = 0;

      try
      {
        // The native call fills mode and level directly. If the client is connected but the call
        // is not supported, both values come from configuration and the result is cleared. If
        // IsConnected reports not connected, mode and level are set to false and 0 and the result
        // is cleared, so no error is raised.
        hRes = AdaptMechUnit.GetJogSupervision(_mechUnitClient, ref mode, ref level);

        if (IsConnected(hRes))
        {
          if (!MethodSupported(hRes))
          {
            hRes = 0;
            mode = JogSupervisionOn;
            level = JogSupervisionLevel;
          }
        }
        else
        {
          hRes = 0;
          mode = false;
          level = 0;
        }
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException(this, "GetJogSupervision", e);
      }

      // Any negative result still left is reported with NotConnectedCode in the pass-through list,
      // together with the client's last error text.
      if (hRes < 0)
      {
        ExceptionHelp.GenerateException(
          this,
          "GetJogSupervision",
          (ReturnCodeRobAPI)hRes,
          new ReturnCodeRobAPI[] { unchecked((ReturnCodeRobAPI)NotConnectedCode) },
          AdaptMechUnit.GetLastError(_mechUnitClient, hRes));
      }
    }

    /// <summary>
    /// Internal wrapper class.
    /// </summary>
    public void SetJogSupervisionMode(bool mode)
    {
      int hRes = 0;

      try
      {
        // When the client is connected but the native call is not supported, the mode is written
        // to configuration instead and the result is cleared. An UnavailableCode result is not
        // cleared, so it reaches the error report below.
        hRes = AdaptMechUnit.SetJogSupervisionMode(_mechUnitClient, mode);

        if (IsConnected(hRes) && !MethodSupported(hRes))
        {
          hRes = 0;
          JogSupervisionOn = mode;
        }
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException(this, "SetJogSupervisionMode", e);
      }

      if (hRes < 0)
      {
        ExceptionHelp.GenerateException(
          this,
          "SetJogSupervisionMode",
          (ReturnCodeRobAPI)hRes,
          new ReturnCodeRobAPI[] { unchecked((ReturnCodeRobAPI)NotConnectedCode) },
          AdaptMechUnit.GetLastError(_mechUnitClient, hRes));
      }
    }

    /// <summary>
    /// Internal wrapper class.
    /// </summary>
    public void SetJogSupervisionLevel(int level)
    {
      int hRes = 0;

      try
      {
        // The level must lie between 0 and JogAndPathMaxLevel. When changes are not allowed the
        // maximum is -1, so every level is rejected, including 0. Example: with a maximum of 5,
        // level 6 fails here before any native call.
        if (level < 0)
        {
          // These ArgumentExceptions are thrown inside the try, so the method's own catch hands
          // them to GenerateException rather than letting them escape directly.
          throw new ArgumentException("Negative values are not allowed!");
        }

        if (level > JogAndPathMaxLevel)
        {
          throw new ArgumentException("Value can not be greater than JogAndPathMaxLevel!");
        }

        hRes = AdaptMechUnit.SetJogSupervisionLevel(_mechUnitClient, level);

        if (IsConnected(hRes) && !MethodSupported(hRes))
        {
          hRes = 0;
          JogSupervisionLevel = level;
        }
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException(this, "SetJogSupervisionLevel", e);
      }

      if (hRes < 0)
      {
        ExceptionHelp.GenerateException(
          this,
          "SetJogSupervisionLevel",
          (ReturnCodeRobAPI)hRes,
          new ReturnCodeRobAPI[] { unchecked((ReturnCodeRobAPI)NotConnectedCode) },
          AdaptMechUnit.GetLastError(_mechUnitClient, hRes));
      }
    }

    /// <summary>
    /// Only UnavailableCode counts as not connected. Zero, positive and every other negative result
    /// count as connected and are left for the caller to judge.
    /// </summary>
    private bool IsConnected(int hRes)
    {
      bool connected = true;

      if (hRes < 0)
      {
        if (hRes == UnavailableCode) //Not connected
        {
          connected = false;
        }
      }

      return connected;
    }

    /// <summary>
    /// Gets the jog supervision mode status.
    /// </summary>
    /// <returns>Returns the jog supervision of the mode.</returns>
    public bool JogSupervisionStatus
    {
      // Reports only whether the native call returned something other than UnavailableCode. The
      // mode and level it fetches are discarded, and no exception handling wraps the call.
      get
      {
        bool mode = false;
        int level = 0;

        int hRes = AdaptMechUnit.GetJogSupervision(_mechUnitClient, ref mode, ref level);

        return IsConnected(hRes);
      }
    }

    /// <summary>
    /// Gets the path supervision status.
    /// </summary>
    /// <returns>Returns the path supervision of the mode.</returns>
    public bool PathSupervisionStatus
    {
      // Same test as JogSupervisionStatus, applied to the native path supervision call.
      get
      {
        bool mode = false;
        int level = 0;

        int hRes = AdaptMechUnit.GetPathSupervision(_mechUnitClient, ref mode, ref level);

        return IsConnected(hRes);
      }
    }

    /// <summary>
    /// Internal wrapper class.
    /// </summary>
    public void GetPathSupervision(ref bool mode, ref int level)
    {
      int hRes = 0;

      try
      {
        // Follows GetJogSupervision step for step, with the path_col_detect configuration entries
        // as the fallback.
        hRes = AdaptMechUnit.GetPathSupervision(_mechUnitClient, ref mode, ref level);
        if (IsConnected(hRes))
        {
          if (!MethodSupported(hRes))
          {
            hRes = 0;
            mode = PathSupervisionOn;
            level = PathSupervisionLevel;
          }
        }
        else
        {
          hRes = 0;
          mode = false;
          level = 0;
        }
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException(this, "GetPathSupervision", e);
      }

      if (hRes < 0)
      {
        ExceptionHelp.GenerateException(
          this,
          "GetPathSupervision",
          (ReturnCodeRobAPI)hRes,
          new ReturnCodeRobAPI[] { unchecked((ReturnCodeRobAPI)NotConnectedCode) },
          AdaptMechUnit.GetLastError(_mechUnitClient, hRes));
      }
    }

    /// <summary>
    /// Internal wrapper class.
    /// </summary>
    public void SetPathSupervisionMode(bool mode)
    {
      int hRes = 0;

      try
      {
        // Follows SetJogSupervisionMode, with the path_col_detect_on entry as the fallback target.
        hRes = AdaptMechUnit.SetPathSupervisionMode(_mechUnitClient, mode);

        if (IsConnected(hRes) && !MethodSupported(hRes))
        {
          hRes = 0;
          PathSupervisionOn = mode;
        }
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException(this, "SetPathSupervisionMode", e);
      }

      if (hRes < 0)
      {
        ExceptionHelp.GenerateException(
          this,
          "SetPathSupervisionMode",
          (ReturnCodeRobAPI)hRes,
          new ReturnCodeRobAPI[] { unchecked((ReturnCodeRobAPI)NotConnectedCode) },
          AdaptMechUnit.GetLastError(_mechUnitClient, hRes));
      }
    }

    /// <summary>
    /// Internal wrapper class.
    /// </summary>
    public void SetPathSupervisionLevel(int level)
    {
      int hRes = 0;

      try
      {
        // Same bounds as SetJogSupervisionLevel, checked against the shared JogAndPathMaxLevel.
        if (level < 0)
        {
          throw new ArgumentException("Negative values are not allowed!");
        }

        if (level > JogAndPathMaxLevel)
        {
          throw new ArgumentException("Value can not be greater than JogAndPathMaxLevel!");
        }

        hRes = AdaptMechUnit.SetPathSupervisionLevel(_mechUnitClient, level);

        if (IsConnected(hRes) && !MethodSupported(hRes))
        {
          hRes = 0;
          PathSupervisionLevel = level;
        }
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException(this, "SetPathSupervisionLevel", e);
      }

      if (hRes < 0)
      {
        ExceptionHelp.GenerateException(
          this,
          "SetPathSupervisionLevel",
          (ReturnCodeRobAPI)hRes,
          new ReturnCodeRobAPI[] { unchecked((ReturnCodeRobAPI)NotConnectedCode) },
          AdaptMechUnit.GetLastError(_mechUnitClient, hRes));
      }
    }
    /// <summary>
    /// Internal wrapper class.
    /// </summary>
    private bool JogSupervisionOn
    {
      get
      {
        try
        {
          // Configuration fallback for jog supervision, used only when the native client reports
          // E_NOINTERFACE; the path and read rules match PathSupervisionOn.
          if (_urlJogSupOn == Str.Empty)
          {
            _urlJogSupOn = String.Format("{0}/CONFIG/MOC/MOTION_SUP/{1}/jog_col_detect_on", ControllerUrl, UsedMotionSupervision);
          }

          string str = Str.Empty;
          DclCfg.ReadData(_urlJogSupOn, out str);
          return str.ToUpper() == "TRUE";
        }
        catch (GeneralException ex)
        {
          ExceptionHelp.ReThrowException(this, "get JogSupervisionOn", ex);
        }
        catch (Exception ex)
        {
          ExceptionHelp.GenerateException(this, "get JogSupervisionOn", ex);
        }
        return false;
      }
      set
      {
        try
        {
          if (_urlJogSupOn == Str.Empty)
          {
            _urlJogSupOn = String.Format("{0}/CONFIG/MOC/MOTION_SUP/{1}/jog_col_detect_on", ControllerUrl, UsedMotionSupervision);
          }

          DclCfg.WriteData(_urlJogSupOn, value.ToString().ToUpper());
        }
        catch (GeneralException ex)
        {
          ExceptionHelp.ReThrowException(this, "set JogSupervisionOn", ex);
        }
        catch (Exception ex)
        {
          ExceptionHelp.GenerateException(this, "set JogSupervisionOn", ex);
        }
      }
    }

    private int JogSupervisionLevel
    {
      get
      {
        try
        {
          // Configuration fallback for the jog level. The entry must be an integer, and -1 is
          // returned after a handled failure, as with PathSupervisionLevel.
          if (_urlJogSupLevel == Str.Empty)
          {
            _urlJogSupLevel = String.Format("{0}/CONFIG/MOC/MOTION_SUP/{1}/jog_col_detect_level", ControllerUrl, UsedMotionSupervision);
          }

          string str = Str.Empty;
          DclCfg.ReadData(_urlJogSupLevel, out str);
          return Int32.Parse(str);
        }
        catch (GeneralException ex)
        {
          ExceptionHelp.ReThrowException(this, "get JogSupervisionLevel", ex);
        }
        catch (Exception ex)
        {
          ExceptionHelp.GenerateException(this, "get JogSupervisionLevel", ex);
        }
        return -1;
      }
      set
      {
        try
        {
          if (_urlJogSupLevel == Str.Empty)
          {
            _urlJogSupLevel = String.Format("{0}/CONFIG/MOC/MOTION_SUP/{1}/jog_col_detect_level", ControllerUrl, UsedMotionSupervision);
          }

          DclCfg.WriteData(_urlJogSupLevel, value.ToString());
        }
        catch (GeneralException ex)
        {
          ExceptionHelp.ReThrowException(this, "set JogSupervisionLevel", ex);
        }
        catch (Exception ex)
        {
          ExceptionHelp.GenerateException(this, "set JogSupervisionLevel", ex);
        }
      }
    }

    /// <summary>
    /// Gets the mech unit info of the mech unit.
    /// </summary>
    public MechUnitInfo MechUnitInfo { get { return _mechUnitInfo; } }

    /// <summary>
    /// Internal wrapper class.
    /// </summary>
    /// <exception cref="GeneralException">An unknown error code has been returned.</exception>
    /// <exception cref="NotConnectedException">Not connected to the controller.</exception>
    internal MechUnitMode Mode
    {
      get
      {
        MechUnitMode motorMode = MechUnitMode.Deactivated;
        int res = 0;

        try
        {
          // motorMode starts as Deactivated and is filled by the native call. A negative result is
          // reported with NotConnectedCode passed through, together with the client's last error
          // text.
          res = AdaptMechUnit.GetMode(_mechUnitClient, ref motorMode);

        }
        catch (Exception e)
        {
          ExceptionHelp.GenerateException(this, "get_Mode", e);
        }

        if (res < 0)
        {
          ExceptionHelp.GenerateException(
            this,
            "get_Mode",
            (ReturnCodeRobAPI)res,
            new ReturnCodeRobAPI[] { unchecked((ReturnCodeRobAPI)NotConnectedCode) },
            AdaptMechUnit.GetLastError(_mechUnitClient, res));
        }

        return motorMode;
      }
      set
      {
        int res = 0;

        try
        {
          // Uses the same error path as the getter. Unlike the Activated setter, no change notice
          // is raised here.
          res = AdaptMechUnit.SetMode(_mechUnitClient, value);
        }
        catch (Exception e)
        {
          ExceptionHelp.GenerateException(this, "set_Mode", e);
        }

        if (res < 0)
        {
          ExceptionHelp.GenerateException(
            this,
            "set_Mode",
            (ReturnCodeRobAPI)res,
            new ReturnCodeRobAPI[] { unchecked((ReturnCodeRobAPI)NotConnectedCode) },
            AdaptMechUnit.GetLastError(_mechUnitClient, res));
        }
      }
    }

    /// <summary>
    /// Gets the mech unit status of the mech unit.
    /// </summary>
    /// <exception cref="NotConnectedException">Not connected to the controller.</exception>
    /// <returns>Mech unit status of the mech unit.</returns>
    public MechUnitStatus Status
    {
      get
      {
        MechUnitStatus res = MechUnitStatus.None;

        try
        {
          // Delegates to the static GetMechUnitStatus with this unit's info. A NotConnectedCode
          // failure is passed on unchanged; any other GeneralException is generated again under
          // this property's name.
          res = GetMechUnitStatus(_mechUnitInfo);
        }
        catch (GeneralException ex)
        {
          int status = ex.HResult;

          if (status == NotConnectedCode)
          {
            ExceptionHelp.ReThrowException(this, "get_Status", ex);
          }
          else
          {
            ExceptionHelp.GenerateException(this, "get_Status", ex);
          }
        }
        catch (Exception e)
        {
          ExceptionHelp.GenerateException(this, "get_Status", e);
        }

        return res;
      }
    }

    /// <summary>
    /// Gets whether the mech unit is activated or deactivated.
    /// </summary>
    /// <exception cref="NotConnectedException">Not connected to the controller.</exception>
    /// <returns>True if the mech unit is activated otherwise false.</returns>
    public bool Activated
    {
      get
      {
        bool res = false;

        try
        {
          string activatedStr;
          // The command server's Mode text is compared with "Activated" ignoring case; any other
          // reply, such as "Deactivated", gives false.
          _cServer.Get(Url, "Mode", Str.Empty, out activatedStr);
          res = (String.Compare(activatedStr, "Activated", true) == 0);
        }
        catch (GeneralException ex)
        {
          int status = ex.HResult;

          if (status == NotConnectedCode)
          {
            ExceptionHelp.ReThrowException(this, "get_Activated", ex);
          }
          else
          {
            ExceptionHelp.GenerateException(this, "get_Activated", ex);
          }
        }
        catch (Exception e)
        {
          ExceptionHelp.GenerateException(this, "get_Activated", e);
        }

        return res;
      }
      set
      {
        try
        {
          // Writes "Activated" or "Deactivated" and raises a Mode notice only after the Set
          // succeeds. The four listed codes are passed on unchanged; any other code is generated
          // again.
          string activatedStr = value ? "Activated" : "Deactivated";
          _cServer.Set(Url, "Mode", activatedStr);
          StaticOnDataChange(
                             this,
                             MechanicalUnitDataChangeReason.Mode);
        }
        catch (GeneralException ex)
        {
          int hRes = ex.HResult;

          if (hRes == NotConnectedCode ||
              hRes == OperationRejectedCode ||
              hRes == LockErrorCode ||
              hRes == MasterRejectCode)
          {
            ExceptionHelp.ReThrowException(this, "set_Activated", ex);
          }
          else
          {
            ExceptionHelp.GenerateException(this, "set_Activated", ex);
          }

        }
        catch (Exception e)
        {
          ExceptionHelp.GenerateException(this, "set_Activated", e);
        }
      }
    }

    /// <summary>
    /// Gets the name of the task connected to the mech unit group the mech unit belongs to.
    /// Does not work for computer link tasks.
    /// </summary>
    /// <returns>Returns the name of the task connected to the mech unit group the mech unit belongs to </returns>
    public string Task
    {
      get
      {
        try
        {
          // Asked from the command server only while the cache is empty. UnavailableCode resets
          // the cache to empty, so the next get asks again; in the meantime the empty name is
          // returned.
          if (_task == Str.Empty)
          {
            _cServer.Get(Url, "Task", Str.Empty, out _task);
          }
        }
        catch (GeneralException e)
        {
          int res = e.HResult;

          if (res == UnavailableCode)
          {
            _task = Str.Empty;
          }
          else if (res == NotConnectedCode)
          {
            ExceptionHelp.ReThrowException(this, "get_Task", e);
          }
          else
          {
            ExceptionHelp.GenerateException(this, "get_Task", e);
          }
        }
        catch (Exception ex)
        {
          ExceptionHelp.GenerateException(this, "get_Task", ex);
        }

        return _task;
      }
    }

    /// <summary>
    /// Internal wrapper class.
    /// </summary>
    public bool HasIntegratedUnit(ref string Name)
    {
      // Passes straight to the native client with no error handling; Name travels by reference to
      // the native call.
      return AdaptMechUnit.HasIntegratedUnit(_mechUnitClient, ref Name);
    }

    /// <summary>
    /// Internal wrapper class.
    /// </summary>
    public bool IsIntegratedUnit(ref string Name)
    {
      // Same direct native call as HasIntegratedUnit, with no error handling.
      return AdaptMechUnit.IsIntegratedUnit(_mechUnitClient, ref Name);
    }

    /// <summary>
    /// Gets the axis collection of the mech unit.
    /// </summary>
    /// <exception cref="NotConnectedException">Not connected to the controller.</exception>
    /// <returns>The axis collection of the mech unit.</returns>
    public AxisInfoCollection Axes
    {
      get
      {
        try
        {
          // The list is built once, by repeated batched requests. Each request sends the mark from
          // the previous reply. The reply header gives the next mark and an all flag, and the loop
          // ends when that flag is 1 or a reply comes back empty. AxisFound appends each parsed
          // item.
          if (_axes == null)
          {
            _axes = new AxisInfoCollection();

            bool all = true;
            int mark = 0;
            int res = 0;
            do
            {
              string str;
              StringBuilder args = new StringBuilder();
              // endelt -> number of elements the batch shall return. "-1" means the exact amount needed to extract all available elements for the list (calibrated and uncalibrated axes).
              args.Append("-mark ");
              args.Append(mark);
              // -mark carries the continuation position: 0 on the first request, then the mark
              // from the previous reply. -cc 0 is sent unchanged every time, and a tab closes the
              // argument text.
              args.Append(" -noelts -1 -cc 0 \t");

              try
              {
                _cServer.Get(Url, "MotorCalibNames", args.ToString(), out str);

                // skip get result if there was no calibrated axes to get the name of; an empty
                // reply ends the loop.
                if (str.Length > 0)
                {
                  // The header is the text before the first tab. The named groups capture the four
                  // numbers in order. Example: "-noelts,all,mark,cc 3,1,12,0" gives noelts 3, all
                  // true and mark 12.
                  string pattern = @"-noelts,all,mark,cc\s*(?<noelts>\d+)\s*,\s*(?<all>\d+)\s*,\s*(?<mark>\d+)\s*,\s*(?<cc>\d+)";

                  // Extract the string for the -noelts
                  int pos1 = str.IndexOf('\t');
                  // IndexOf returns -1 when the reply has no tab, and Substring then throws. That
                  // failure is traced, rethrown and ends the whole read.
                  string strFirstHalf = str.Substring(0, pos1);

                  // The extracted string for the -noelt is used to determine the "nr of elements to retrieve from the batch" and "the current channel"
                  Match m = Regex.Match(strFirstHalf, pattern);

                  int noElts = int.Parse(m.Groups["noelts"].Value);
                  // The returned mark feeds the next request. A batch that fails before this line
                  // ends the read with an error, and the cache is cleared.
                  all = m.Groups["all"].Value == "1";
                  mark = int.Parse(m.Groups["mark"].Value);
                  // Everything after the cc digits is the item list that goes to the parser.
                  str = str.Substring(m.Groups["cc"].Index + m.Groups["cc"].Length);
                  // A tab that comes after the last ';' is cut off before parsing. Example:
                  // "x;y\t" becomes "x;y", while "x\ty;" keeps its tab because the last ';' comes
                  // after it.
                  int startIndex = str.LastIndexOf('\t');
                  if (startIndex > str.LastIndexOf(';'))
                    str = str.Substring(0, startIndex);

                  // The parser is constructed with 2, ';' and tab. AxisFound reads two properties
                  // from each item it reports, properties[0] and properties[1].
                  CmdServerEnumParser batchParser = new CmdServerEnumParser(
                                                                            2,
                                                                            ';',
                                                                            '\t');
                  batchParser.ItemFound += new ItemCallback(AxisFound);
                  batchParser.Parse(
                                    str,
                                    null,
                                    out res);
                }
                else
                {
                  // An empty reply means there is nothing more to fetch, so the loop stops.
                  all = true;
                }
              }
              catch (GeneralException e)
              {
                // Inner failures are traced and then rethrown, so the outer handlers clear the
                // partial list.
                ExceptionHelp.TraceUnhandledSystemExceptions(this, "Axes", e);
                throw;
              }
              catch (Exception e)
              {
                ExceptionHelp.TraceUnhandledSystemExceptions(this, "Axes", e);
                throw;
              }
            } while (!all);
          }
        }
        catch (GeneralException ex)
        {

          // Clearing the cache makes the next get start over from mark 0 instead of returning a
          // partial list.
          _axes = null;
          ExceptionHelp.ReThrowException(this, "get_Axes", ex);
        }
        catch (Exception ex)
        {
          _axes = null;
          ExceptionHelp.GenerateException(this, "get_Axes", ex);
        }

        return _axes;
      }
    }

    /// <summary>
    /// Gets or set the name of the active tool of the mech unit.
    /// </summary>
    /// <exception cref="NotConnectedException">Not connected to the controller.</exception>
    /// <returns>The name of the active tool of the mech unit.</returns>
    public string ActiveToolName
    {
      get
      {
        string res = Str.Empty;

        try
        {
          // Read on every get, not cached. Only NotConnectedCode is passed on unchanged; any other
          // GeneralException is generated again.
          _cServer.Get(Url, "Tool", Str.Empty, out res);
        }
        catch (GeneralException ex)
        {
          int status = ex.HResult;

          if (status == NotConnectedCode)
          {
            ExceptionHelp.ReThrowException(this, "get_ActiveToolName", ex);
          }
          else
          {
            ExceptionHelp.GenerateException(this, "get_ActiveToolName", ex);
          }
        }
        catch (Exception e)
        {
          ExceptionHelp.GenerateException(this, "get_ActiveToolName", e);
        }
        return res;
      }
      set
      {
        try
        {
          // Writes the tool name and then raises a Tool notice. NotConnectedCode, UnavailableCode,
          // OperationRejectedCode, LockErrorCode and MasterRejectCode are passed on unchanged.
          _cServer.Set(Url, "Tool", value);
          StaticOnDataChange(
                              this,
                              MechanicalUnitDataChangeReason.Tool);
        }
        catch (GeneralException ex)
        {
          int hRes = ex.HResult;

          if (hRes == NotConnectedCode ||
              hRes == UnavailableCode ||
              hRes == OperationRejectedCode ||
              hRes == LockErrorCode ||
              hRes == MasterRejectCode)
          {
            ExceptionHelp.ReThrowException(this, "get_ActiveToolName", ex);
          }
          else
          {
            ExceptionHelp.GenerateException(this, "get_ActiveToolName", ex);
          }

        }
        catch (Exception e)
        {
          ExceptionHelp.GenerateException(this, "get_ActiveToolName", e);
        }
      }
    }

    /// <summary>
    /// Gets or set the name of the active work object of the mech unit.
    /// </summary>
    /// <exception cref="NotConnectedException">Not connected to the controller.</exception>
    /// <returns>The name of the active work object of the mech unit.</returns>
    public string ActiveWorkObjectName
    {
      get
      {
        string res = Str.Empty;

        try
        {
          // Same pattern as the ActiveToolName getter, using the WObj property.
          _cServer.Get(Url, "WObj", Str.Empty, out res);
        }
        catch (GeneralException ex)
        {
          int status = ex.HResult;

          if (status == NotConnectedCode)
          {
            ExceptionHelp.ReThrowException(this, "get_ActiveWorkObjectName", ex);
          }
          else
          {
            ExceptionHelp.GenerateException(this, "get_ActiveWorkObjectName", ex);
          }
        }
        catch (Exception ex)
        {
          ExceptionHelp.GenerateException(this, "get_ActiveWorkObjectName", ex);
        }
        return res;
      }
      set
      {
        try
        {
          // Same pattern as the ActiveToolName setter: the WObj property is written first, and
          // then a WorkObject notice is raised.
          _cServer.Set(Url, "WObj", value);
          StaticOnDataChange(
                              this,
                              MechanicalUnitDataChangeReason.WorkObject);
        }
        catch (GeneralException ex)
        {
          int hRes = ex.HResult;


          if (hRes == NotConnectedCode ||
              hRes == UnavailableCode ||
              hRes == OperationRejectedCode ||
              hRes == LockErrorCode ||
              hRes == MasterRejectCode)
          {
            ExceptionHelp.ReThrowException(this, "set_ActiveWorkObjectName", ex);
          }
          else
          {
            ExceptionHelp.GenerateException(this, "set_ctiveWorkObjectName", ex);
          }
        }
        catch (Exception ex)
        {
          ExceptionHelp.GenerateException(this, "set_ActiveWorkObjectName", ex);
        }
      }
    }

    /// <summary>
    /// Gets or sets the name of the active payload of the mech unit.
    /// </summary>
    /// <exception cref="NotConnectedException">Not connected to the controller.</exception>
    /// <returns>The name of the active payload of the mech unit.</returns>
    public string ActivePayLoadName
    {
      get
      {
        string res = Str.Empty;

        try
        {
          // Same pattern as the ActiveToolName getter, using the Payload property.
          _cServer.Get(Url, "Payload", Str.Empty, out res);
        }
        catch (GeneralException ex)
        {
          int status = ex.HResult;

          if (status == NotConnectedCode)
          {
            ExceptionHelp.ReThrowException(this, "get_ActivePayLoadName", ex);
          }
          else
          {
            ExceptionHelp.GenerateException(this, "get_ActivePayLoadName", ex);
          }
        }
        catch (Exception ex)
        {
          ExceptionHelp.GenerateException(this, "get_ActivePayLoadName", ex);
        }
        return res;
      }
      set
      {
        try
        {
          // Writes Payload and then raises an ActivePayLoad notice; the same five codes are passed
          // on unchanged.
          _cServer.Set(Url, "Payload", value);
          StaticOnDataChange(
                              this,
                              MechanicalUnitDataChangeReason.ActivePayLoad);
        }
        catch (GeneralException ex)
        {
          int hRes = ex.HResult;

          if (hRes == NotConnectedCode ||
              hRes == UnavailableCode ||
              hRes == OperationRejectedCode ||
              hRes == LockErrorCode ||
              hRes == MasterRejectCode)
          {
            ExceptionHelp.ReThrowException(this, "set_ActivePayLoadName", ex);
          }
          else
          {
            ExceptionHelp.GenerateException(this, "set_ActivePayLoadName", ex);
          }
        }
        catch (Exception ex)
        {
          ExceptionHelp.GenerateException(this, "set_ActivePayLoadName", ex);
        }
      }
    }

    /// <summary>
    /// Gets or sets the name of the total payload of the mech unit.
    /// </summary>
    /// <exception cref="NotConnectedException">Not connected to the controller.</exception>
    /// <returns>The name of the total payload of the mech unit.</returns>
    public string TotalPayLoadName
    {
      get
      {
        string res = Str.Empty;
        try
        {
          // Same pattern as the ActiveToolName getter, using the TotalPayload property.
          _cServer.Get(Url, "TotalPayload", Str.Empty, out res);

        }
        catch (GeneralException ex)
        {
          int status = ex.HResult;

          if (status == NotConnectedCode)
          {
            ExceptionHelp.ReThrowException(this, "get_TotalPayLoadName", ex);
          }
          else
          {
            ExceptionHelp.GenerateException(this, "get_TotalPayLoadName", ex);
          }
        }
        catch (Exception ex)
        {
          ExceptionHelp.GenerateException(this, "get_TotalPayLoadName", ex);
        }
        return res;
      }
      set
      {
        try
        {
          // Writes TotalPayload and then raises a TotalPayLoad notice; the same five codes are
          // passed on unchanged.
          _cServer.Set(Url, "TotalPayload", value);
          StaticOnDataChange(
                            this,
                            MechanicalUnitDataChangeReason.TotalPayLoad);
        }
        catch (GeneralException ex)
        {
          int hRes = ex.HResult;

          if (hRes == NotConnectedCode ||
              hRes == UnavailableCode ||
              hRes == OperationRejectedCode ||
              hRes == LockErrorCode ||
              hRes == MasterRejectCode)
          {
            ExceptionHelp.ReThrowException(this, "set_TotalPayLoadName", ex);
          }
          else
          {
            ExceptionHelp.GenerateException(this, "set_TotalPayLoadName", ex);
          }
        }
        catch (Exception ex)
        {
          ExceptionHelp.GenerateException(this, "set_TotalPayLoadName", ex);
        }
      }
    }

    /// <summary>
    /// Gets or sets the name of the coord system of the mech unit.
    /// </summary>
    /// <exception cref="NotConnectedException">Not connected to the controller.</exception>
    /// <returns>The coord system of the mech unit.</returns>
    public CoordinateSystemType CoordSystem
    {
      get
      {
        CoordinateSystemType res = CoordinateSystemType.World;

        try
        {
          string str;
          // The reply is matched, ignoring case, against four fixed texts; an unmatched reply
          // leaves the World default. Example: "-coord tool" gives Tool.
          _cServer.Get(Url, "CoordSystem", Str.Empty, out str);

          if (String.Compare(str, "-Coord World", true) == 0)
          {
            res = CoordinateSystemType.World;
          }
          else if (String.Compare(str, "-Coord Base", true) == 0)
          {
            res = CoordinateSystemType.Base;
          }
          else if (String.Compare(str, "-Coord Tool", true) == 0)
          {
            res = CoordinateSystemType.Tool;
          }
          else if (String.Compare(str, "-Coord Wobj", true) == 0)
          {
            res = CoordinateSystemType.WorkObject;
          }
        }
        catch (GeneralException ex)
        {
          int hRes = ex.HResult;

          if (hRes == NotConnectedCode)
          {
            ExceptionHelp.ReThrowException(this, "get_CoordSystem", ex);
          }
          else
          {
            ExceptionHelp.GenerateException(this, "get_CoordSystem", ex);
          }
        }
        catch (Exception ex)
        {
          ExceptionHelp.GenerateException(this, "get_CoordSystem", ex);
        }
        return res;
      }
      set
      {
        try
        {
          string str = Str.Empty;
          // Each enum value maps to the text the getter matches. A value outside the four cases
          // sends an empty string.
          switch (value)
          {
            case CoordinateSystemType.World:
              str = "-Coord World";
              break;

            case CoordinateSystemType.Base:
              str = "-Coord Base";
              break;

            case CoordinateSystemType.Tool:
              str = "-Coord Tool";
              break;

            case CoordinateSystemType.WorkObject:
              str = "-Coord Wobj";
              break;
          }
          _cServer.Set(Url, "CoordSystem", str);
          string mechUnitName = _mechUnitInfo.Name;
          // Once the controller has accepted the new system, it is recorded in JogSettings
          // together with the motion mode cached for this unit. SetMotionMode reads it back
          // through JogSettings.GetJogData when Linear or Reorientation is selected.
          if (_motionModeTable != null)
          {
            JogData data = (JogData)_motionModeTable[mechUnitName];
            if (data != null)
            {
              JogSettings.SetJogData(_mechUnitInfo.Name, data.MotionMode, value);
            }
          }

          StaticOnDataChange(
                              this,
                              MechanicalUnitDataChangeReason.CoordSystem);
        }
        catch (GeneralException ex)
        {
          int hRes = ex.HResult;

          if (hRes == NotConnectedCode)
          {
            ExceptionHelp.ReThrowException(this, "set_CoordSystem", ex);
          }
          else
          {
            ExceptionHelp.GenerateException(this, "set_CoordSystem", ex);
          }
        }
        catch (Exception ex)
        {
          ExceptionHelp.GenerateException(this, "set_CoordSystem", ex);
        }
      }
    }

    /// <summary>
    /// Gets or sets the name of the motion mode of the mech unit.
    /// </summary>
    /// <exception cref="NotConnectedException">Not connected to the controller.</exception>
    /// <returns>The motion mode of the mech unit.</returns>
    public MotionModeType MotionMode
    {
      get
      {
        MotionModeType res = MotionModeType.Axis1To3;
        try
        {
          // GetMotionMode combines the mode cached in the static table with the controller's jog
          // mode. Axis1To3 is the value returned after a handled failure.
          res = GetMotionMode();
        }
        catch (GeneralException ex)
        {
          int status = ex.HResult;
          if (status == NotConnectedCode)
          {
            ExceptionHelp.ReThrowException(this, "get_MotionMode", ex);
          }
          else
          {
            ExceptionHelp.GenerateException(this, "get_MotionMode", ex);
          }
        }
        catch (Exception ex)
        {
          ExceptionHelp.GenerateException(this, "get_MotionMode", ex);
        }
        return res;
      }

      set
      {
        try
        {
          // SetMotionMode checks and applies the mode. A MotionMode notice is raised only after
          // that. Linear and Reorientation also raise a CoordSystem notice, because SetMotionMode
          // may have restored a coordinate system for them.
          SetMotionMode(value);
          StaticOnDataChange(this, MechanicalUnitDataChangeReason.MotionMode);

          if (value == MotionModeType.Linear ||
              value == MotionModeType.Reorientation)
          {
            StaticOnDataChange(this, MechanicalUnitDataChangeReason.CoordSystem);
          }
        }
        catch (GeneralException ex)
        {
          int hRes = ex.HResult;
          if (hRes == NotConnectedCode)
          {
            ExceptionHelp.ReThrowException(this, "set_MotionMode", ex);
          }
          else
          {
            ExceptionHelp.GenerateException(this, "set_MotionMode", ex);
          }
        }
        catch (Exception ex)
        {
          ExceptionHelp.GenerateException(this, "set_MotionMode", ex);
        }
      }
    }

    /// <summary>
    /// Gets whether the mech unit is in a coordinated group or not.
    /// </summary>
    /// <returns>True if the mech unit is in a coordinated group otherwise false.</returns>
    public bool IsCoordinated
    {
      get
      {
        bool res = false;

        try
        {
          String[] coordinatedMechUnits = new String[0];
          // Fetches the names of the coordinated units from the native client and looks for this
          // unit's name by exact, case-sensitive comparison; an empty list gives false.
          AdaptMechUnit.GetCoordinatedMechUnits(_mechUnitClient, ref coordinatedMechUnits);

          foreach (String mechUnitName in coordinatedMechUnits)
          {
            if (mechUnitName == this.MechUnitInfo.Name)
            {
              res = true;
              break;
            }
          }
        }
        catch (GeneralException ex)
        {
          ExceptionHelp.ReThrowException(this, "get_IsCoordinated", ex);
        }
        catch (Exception ex)
        {
          ExceptionHelp.GenerateException(this, "get_IsCoordinated", ex);
        }
        return res;
      }
    }

    /// <summary>
    /// Gets the base frame, including the position and orientation of the robot base, for the mech unit.
    /// </summary>
    /// <exception cref="RapidDataFormatException">The data for the setting has not the expected format.</exception>
    /// <exception cref="NotConnectedException">Not connected to the controller.</exception>
    /// <returns>The base frame of the mech unit.</returns>
    public Pose BaseFrame
    {
      get
      {
        Pose res = new Pose();

        try
        {
          string str;
          // Expects seven comma-separated numbers: x, y, z, then q1 to q4. A wrong count is only
          // logged and parsing goes on, so fewer fields fail in the generic handler and extra
          // fields are ignored. Example: "100,0,500,1,0,0,0" gives translation (100,0,500) and
          // rotation (1,0,0,0).
          _cServer.Get(Url, "BaseFrame", Str.Empty, out str);
          String[] words = str.Split(',');
          if (words.Length != 7)
          {
            DclConsole.WriteLine("[Dcl.MechUnit] Error in result value when calling Get BaseFrame. Expected 'x,y,z,q1,q2,q2,q4' and received '{0}'", str);
          }

          res.Trans.X = Single.Parse(words[0], NumberStyles.Float, MechUnit_nfi);
          res.Trans.Y = Single.Parse(words[1], NumberStyles.Float, MechUnit_nfi);
          res.Trans.Z = Single.Parse(words[2], NumberStyles.Float, MechUnit_nfi);
          res.Rot.Q1 = Double.Parse(words[3], NumberStyles.Float, MechUnit_nfi);
          res.Rot.Q2 = Double.Parse(words[4], NumberStyles.Float, MechUnit_nfi);
          res.Rot.Q3 = Double.Parse(words[5], NumberStyles.Float, MechUnit_nfi);
          res.Rot.Q4 = Double.Parse(words[6], NumberStyles.Float, MechUnit_nfi);
        }
        catch (GeneralException ex)
        {
          ExceptionHelp.ReThrowException(this, "get_BaseFrame", ex);
        }
        catch (Exception ex)
        {
          ExceptionHelp.GenerateException(this, "get_BaseFrame", ex);
        }
        return res;
      }
    }

    /// <summary>
    /// Gets the method collection offset calibration of the mech unit.
    /// </summary>
    /// <exception cref="GeneralException">An unknown error code has been returned.</exception>
    /// <returns>The resolver offset calibration methods of the mech unit.</returns>
    public MethodCollection ResolverOffsetCalibMethods
    {
      get
      {
        try
        {
          // Built once. LoadParameters and TypeResolverOffsetValues carry no run callback.
          // Commutation is added only when the base frame type is not IRBRobot, and
          // FineCalibration always comes last. An IRBRobot unit therefore gets three methods, and
          // any other unit four.
          if (_resolverOffsetCalibMethods == null)
          {
            _resolverOffsetCalibMethods = new MethodCollection();

            _resolverOffsetCalibMethods.Add(new Method("LoadParameters", Str.Empty, "UAS_CFG_WRITE"));
            _resolverOffsetCalibMethods.Add(new Method("TypeResolverOffsetValues", Str.Empty, "UAS_CFG_WRITE"));

            if (MechUnitInfo.BaseFrameType != BaseFrameType.IRBRobot)
            {
              Method commMethod = new Method("Commutation", Str.Empty, "UAS_CFG_WRITE");
              commMethod.RunMethodCallback = new RunMethodDelegate(RunCommutation);
              _resolverOffsetCalibMethods.Add(commMethod);
            }

            Method mechMethod = new Method("FineCalibration", Str.Empty, "UAS_CALIBRATE");
            mechMethod.RunMethodCallback = new RunMethodDelegate(RunFineCalibration);
            _resolverOffsetCalibMethods.Add(mechMethod);
          }
        }
        catch (Exception e)
        {
          _resolverOffsetCalibMethods = null;
          ExceptionHelp.GenerateException(this, "get_ResolverOffsetCalibMethods", e);
        }

        return _resolverOffsetCalibMethods;
      }
    }

    /// <summary>
    /// Gets the revolution counter calibration method collection of the mech unit.
    /// </summary>
    /// <returns>The revolution counter calibration methods of the mech unit.</returns>
    public MethodCollection RevCountersCalibMethods
    {
      get
      {
        try
        {
          // One method, whose run callback sends Syncronize for each selected axis and then checks
          // that every axis is calibrated.
          if (_revCountersCalibMethods == null)
          {
            _revCountersCalibMethods = new MethodCollection();

            Method revCounterMethod = new Method("RevCountersCalibration", Str.Empty, "UAS_REVOLUTION_COUNTER_UPDATE");
            revCounterMethod.RunMethodCallback = new RunMethodDelegate(RunRevCountersCalibration);
            _revCountersCalibMethods.Add(revCounterMethod);
          }
        }
        catch (Exception e)
        {
          _revCountersCalibMethods = null;
          ExceptionHelp.GenerateException(this, "get_ResolverOffsetCalibMethods", e);
        }

        return _revCountersCalibMethods;
      }
    }

    /// <summary>
    /// Gets the method collection of the SMB memory access of the mech unit.
    /// </summary>
    /// <exception cref="GeneralException">An unknown error code has been returned.</exception>
    /// <returns>The SMB memory access of the mech unit.</returns>
    public MethodCollection SMBMemoryMethods
    {
      get
      {
        // Three methods with no run callbacks. Unlike the other collections, there is no exception
        // handler here, so a failure propagates directly.
        if (_smbMemoryMethods == null)
        {
          _smbMemoryMethods = new MethodCollection();

          _smbMemoryMethods.Add(new Method("Show Status", Str.Empty, "UAS_CALIBRATE"));
          _smbMemoryMethods.Add(new Method("Update", Str.Empty, "UAS_CALIBRATE"));
          _smbMemoryMethods.Add(new Method("Advanced", Str.Empty, "UAS_CALIBRATE"));
        }

        return _smbMemoryMethods;
      }
    }

    /// <summary>
    /// Gets the method collection of the frame definition of the mech unit.
    /// </summary>
    /// <exception cref="GeneralException">An unknown error code has been returned.</exception>
    /// <returns>The frame definition of the mech unit.</returns>
    public MethodCollection FrameDefinitionMethods
    {
      get
      {
        try
        {
          // Built once, chosen by the unit's base frame type. Each method's run callback computes
          // a frame through the Calib request, and its commit callback writes the result. A type
          // with no case here, or Undefined without rotating axes, leaves the collection empty.
          if (_frameDefinitionMethods == null)
          {
            _frameDefinitionMethods = new MethodCollection();

            switch (MechUnitInfo.BaseFrameType)
            {
              case BaseFrameType.IRBRobot:
                {
                  // The three Tip values start at 0.0 and are read by name in
                  // CalibrateMasterRobotBase. The six RobTarget parameters are sent in the order
                  // they are added, because that callback walks the collection in order.
                  Method method = new Method("IRBRobotCalibration", "Unit", "UAS_CALIBRATE");
                  method.RunMethodCallback = new RunMethodDelegate(CalibrateMasterRobotBase);
                  method.CommitMethodCallback = new CommitMethodDelegate(CommitBaseFrameDefinition);
                  method.Parameters.Add(new MethodParameter("TipX", RapidDataType.Num, 0.0));
                  method.Parameters.Add(new MethodParameter("TipY", RapidDataType.Num, 0.0));
                  method.Parameters.Add(new MethodParameter("TipZ", RapidDataType.Num, 0.0));
                  method.Parameters.Add(new MethodParameter("Point1", RapidDataType.RobTarget));
                  method.Parameters.Add(new MethodParameter("Point2", RapidDataType.RobTarget));
                  method.Parameters.Add(new MethodParameter("Point3", RapidDataType.RobTarget));
                  method.Parameters.Add(new MethodParameter("Point4", RapidDataType.RobTarget));
                  method.Parameters.Add(new MethodParameter("ElongX", RapidDataType.RobTarget));
                  method.Parameters.Add(new MethodParameter("ElongZ", RapidDataType.RobTarget));

                  _frameDefinitionMethods.Add(method);

                  // check if at least one intergrated unit exists
                  int numIntegrated = 0;
                  // A temporary Motion object lists every unit. Each unit other than this one
                  // whose type is Robot is counted, and the object is disposed right after the
                  // loop.
                  using (Motion motion = new Motion())
                  {
                    foreach (MechUnitInfo mechunit in motion.MechUnits)
                    {
                      if (mechunit.Name != _mechUnitInfo.Name && mechunit.Type == MechanicalUnitType.Robot)
                        numIntegrated++;
                    }
                  }
                  // The relative method exists only when another robot is present. It starts with
                  // NumPoints 5 and two five-point lists; RelativePoints gets a deep clone, so the
                  // two lists are separate objects.
                  if (numIntegrated > 0)
                  {
                    MethodParameter numPoints = new MethodParameter("NumPoints", RapidDataType.Num, 5);
                    MethodParameterCollection pointsParameter = new MethodParameterCollection();
                    pointsParameter.Add(new MethodParameter("Point1", RapidDataType.RobTarget));
                    pointsParameter.Add(new MethodParameter("Point2", RapidDataType.RobTarget));
                    pointsParameter.Add(new MethodParameter("Point3", RapidDataType.RobTarget));
                    pointsParameter.Add(new MethodParameter("Point4", RapidDataType.RobTarget));
                    pointsParameter.Add(new MethodParameter("Point5", RapidDataType.RobTarget));

                    method = new Method("IRBRobotCalibrationRelative", "RelUnit", "UAS_CALIBRATE");
                    method.RunMethodCallback = new RunMethodDelegate(CalibrateMasterRobotBaseRelative);
                    method.CommitMethodCallback = new CommitMethodDelegate(CommitBaseFrameDefinition);
                    method.Parameters.Add(numPoints);
                    method.Parameters.Add(new MethodParameter("Points", RapidDataType.MethodParameterCollection, pointsParameter));
                    method.Parameters.Add(new MethodParameter("RelativePoints", RapidDataType.MethodParameterCollection, pointsParameter.CloneDeep()));


                    _frameDefinitionMethods.Add(method);
                  }
                  break;
                }
              case BaseFrameType.Orbit:
                {
                  // Three points, each contributing its first external axis value in
                  // CalibrateExternalRobotNomBase.
                  Method method = new Method("OrbitCalibration", "Orbit", "UAS_CALIBRATE");
                  method.RunMethodCallback = new RunMethodDelegate(CalibrateExternalRobotNomBase);
                  method.CommitMethodCallback = new CommitMethodDelegate(CommitBaseFrameDefinition);
                  method.Parameters.Add(new MethodParameter("NegX", RapidDataType.RobTarget));
                  method.Parameters.Add(new MethodParameter("PosX", RapidDataType.RobTarget));
                  method.Parameters.Add(new MethodParameter("PosY", RapidDataType.RobTarget));
                  _frameDefinitionMethods.Add(method);
                  break;
                }
              case BaseFrameType.LinTrack:
                {
                  // Three points, each contributing its first external axis value in
                  // CalibrateSingleTrack.
                  Method method = new Method("LinTrackCalibration", "LinT", "UAS_CALIBRATE");
                  method.RunMethodCallback = new RunMethodDelegate(CalibrateSingleTrack);
                  method.CommitMethodCallback = new CommitMethodDelegate(CommitBaseFrameDefinition);
                  method.Parameters.Add(new MethodParameter("Point1", RapidDataType.RobTarget));
                  method.Parameters.Add(new MethodParameter("Point2", RapidDataType.RobTarget));
                  method.Parameters.Add(new MethodParameter("Point3", RapidDataType.RobTarget));
                  _frameDefinitionMethods.Add(method);
                  break;
                }
              case BaseFrameType.LinConveyor:
                {
                  // Four points; CalibrateSingleUserLin chooses which external axis value each one
                  // sends from the unit's logical axis.
                  Method method = new Method("LinConveyorCalibration", "LinC", "UAS_CALIBRATE");
                  method.RunMethodCallback = new RunMethodDelegate(CalibrateSingleUserLin);
                  method.CommitMethodCallback = new CommitMethodDelegate(CommitBaseFrameDefinition);
                  method.Parameters.Add(new MethodParameter("Point1", RapidDataType.RobTarget));
                  method.Parameters.Add(new MethodParameter("Point2", RapidDataType.RobTarget));
                  method.Parameters.Add(new MethodParameter("Point3", RapidDataType.RobTarget));
                  method.Parameters.Add(new MethodParameter("Point4", RapidDataType.RobTarget));
                  _frameDefinitionMethods.Add(method);
                  break;
                }
              case BaseFrameType.RotConveyor:
              case BaseFrameType.FreeRotAxis:
                {
                  Method method;

                  // Both rotating types share one run callback; only the method name and the
                  // second constructor argument differ. ElongZ is sent separately as the ZDEF
                  // point and is not counted among the points.
                  if (MechUnitInfo.BaseFrameType == BaseFrameType.RotConveyor)
                  {
                    method = new Method("RotConveyorCalibration", "RotC", "UAS_CALIBRATE");
                  }
                  else
                  {
                    method = new Method("FreeRotAxisCalibration", "RotF", "UAS_CALIBRATE");
                  }
                  method.RunMethodCallback = new RunMethodDelegate(CalibrateRotExtCtrlZdef);
                  method.CommitMethodCallback = new CommitMethodDelegate(CommitBaseFrameDefinition);
                  method.Parameters.Add(new MethodParameter("Point1", RapidDataType.RobTarget));
                  method.Parameters.Add(new MethodParameter("Point2", RapidDataType.RobTarget));
                  method.Parameters.Add(new MethodParameter("Point3", RapidDataType.RobTarget));
                  method.Parameters.Add(new MethodParameter("Point4", RapidDataType.RobTarget));
                  method.Parameters.Add(new MethodParameter("ElongZ", RapidDataType.RobTarget));

                  _frameDefinitionMethods.Add(method);
                  break;
                }
              case BaseFrameType.Undefined:
                {
                  // An undefined base frame gets one method per axis, but only when the controller
                  // reports RotAxes. AxisNo is 1-based here and is sent 0-based later. Reading
                  // Axes may trigger the batched axis read. Example: three axes give RotA1, RotA2
                  // and RotA3.
                  AxisPoseType axisPoseType = GetAxisPoseType();
                  if (axisPoseType == AxisPoseType.RotAxes)
                  {
                    for (int axis = 1; axis <= Axes.Count; axis++)
                    {
                      Method method = new Method("RotAxisCalibration", string.Format("RotA{0}", axis), "UAS_CALIBRATE");
                      method.RunMethodCallback = new RunMethodDelegate(CalibrateRobotAxisRot);
                      method.CommitMethodCallback = new CommitMethodDelegate(CommitAxisPoseDefinition);
                      method.Parameters.Add(new MethodParameter("Point1", RapidDataType.RobTarget));
                      method.Parameters.Add(new MethodParameter("Point2", RapidDataType.RobTarget));
                      method.Parameters.Add(new MethodParameter("Point3", RapidDataType.RobTarget));
                      method.Parameters.Add(new MethodParameter("Point4", RapidDataType.RobTarget));
                      method.Parameters.Add(new MethodParameter("AxisNo", RapidDataType.Num, axis));

                      _frameDefinitionMethods.Add(method);
                    }
                  }
                  break;
                }
            }
          }
        }
        catch (Exception e)
        {
          // A failure leaves no partial collection behind, so the next get builds the collection
          // from scratch.
          _frameDefinitionMethods = null;
          ExceptionHelp.GenerateException(this, "FrameDefinitionMethods", e);
        }

        return _frameDefinitionMethods;
      }
    }

    /// <summary>
    /// Gets the position format of the mech unit.
    /// </summary>
    /// <exception cref="RapidDataFormatException">The data for the setting has not the expected format.</exception>
    /// <exception cref="GeneralException">An unknown error code has been returned.</exception>
    /// <exception cref="NotConnectedException">Not connected to the controller.</exception>
    /// <returns>The position format of the mech unit.</returns>
    public JointState PositionFormat
    {
      get
      {
        try
        {
          // Read again until a state other than NoPos has been fetched; after that the cached
          // state is returned. A failed read returns NoPos without marking anything as fetched.
          if (!_posFormatFetched || _posFormat == JointState.NoPos)
          {

            string str = Str.Empty;
            if (GetTarget(Url, JointString, Str.Empty, out str) < 0)
            {
              _posFormat = JointState.NoPos;
              return _posFormat;
            }

            try
            {
              // Brackets are removed, and the second comma-separated field picks the format.
              // Example: "[12.5,Lin]" becomes "12.5,Lin" and gives Lin.
              str = str.Replace("[", Str.Empty);
              str = str.Replace("]", Str.Empty);
              String[] joints = str.Split(',');

              // An unknown text maps to NoPos, so the next get reads from the controller again.
              switch (joints[1])
              {
                case "NoAct":
                  _posFormat = JointState.NoAct;
                  break;

                case "Rot":
                  _posFormat = JointState.Rot;
                  break;

                case "Lin":
                  _posFormat = JointState.Lin;
                  break;

                case "NoPos":
                  _posFormat = JointState.NoPos;
                  break;

                default:
                  _posFormat = JointState.NoPos;
                  break;
              }

              _posFormatFetched = true;
            }
            catch (Exception e)
            {
              System.Text.StringBuilder message = new System.Text.StringBuilder("Unable to Parse data. The data '");
              message.Append(str);
              message.Append("' is not of type JointTarget'");

              // Parse failures, such as a reply with no comma, are wrapped as
              // RapidDataFormatException, which the outer handler passes to GenerateException.
              throw new Controllers.RapidDomain.RapidDataFormatException(
                                                               message.ToString(),
                                                               "PositiomFormat",
                                                               GetType().ToString(),
                                                               e.ToString());
            }
          }
        }
        catch (Exception e)
        {
          ExceptionHelp.GenerateException(this, "get_PositionFormat", e);
        }
        return _posFormat;
      }
    }


    /// <summary>
    /// Trims out jointvalues not needed for robots.
    /// </summary>
    /// <param name="value">string to be trimmed</param>
    /// <returns></returns>
    private static string TrimJointValue(string value)
    {
      // Flattens nested joint lists into one comma list: "][" becomes a comma and the remaining
      // brackets are removed. Example: "[[10,Rot][20,Lin]]" becomes "10,Rot,20,Lin". Null or empty
      // input gives an empty string.
      String res = Str.Empty;

      if (value != null && value.Length > 0)
      {
        StringBuilder sbValue = new StringBuilder(value);

        sbValue = sbValue.Replace("][", ",");
        sbValue = sbValue.Replace("[", Str.Empty);
        sbValue = sbValue.Replace("]", Str.Empty);

        res = sbValue.ToString();
      }

      return res;
    }

    private JointState GetJointState(string data)
    {

      // Exact, case-sensitive match; any other text, including a number, gives NoPos.
      JointState jState = JointState.NoPos;
      switch (data)
      {
        case "NoAct":
          jState = JointState.NoAct;
          break;
        case "Rot":
          jState = JointState.Rot;
          break;
        case "Lin":
          jState = JointState.Lin;
          break;
        case "NoPos":
          jState = JointState.NoPos;
          break;
      }

      return jState;
    }

    /// <summary>
    /// Internal wrapper class.
    /// </summary>
    public int GetJointValues(float[] values, JointState[] states)
    {
      int res = 0;
      try
      {
        String joints = Str.Empty;

        // Fills the caller's arrays in place from a flat list of value and state pairs, with pair
        // i at fields 2i and 2i+1. Example: "[[10,Rot][20,Lin]]" gives values 10 and 20 with
        // states Rot and Lin. The values array sets how many pairs are needed, and states must be
        // at least as long.
        res = GetTarget(Url, JointStringAlways, Str.Empty, out joints);
        if (res < 0)
        {
          // A failed read sets every value to 0 and every state to NoPos, then returns the
          // negative code instead of raising an error.
          for (int i = 0; i < values.Length; ++i)
          {
            values[i] = 0;
            states[i] = JointState.NoPos;
          }
          return res;
        }

        try
        {
          String[] tjoints;

          joints = TrimJointValue(joints);
          tjoints = joints.Split(',');
          for (int i = 0; i < values.Length; ++i)
          {
            int start = 2 * i;

            // Too few fields for the requested count raise an ArgumentException, which is wrapped
            // below as a format error. Example: asking for two values from "10,Rot" fails on the
            // second pair.
            if (tjoints.Length > start + 1)
            {
              values[i] = Single.Parse(tjoints[start], MechUnit_nfi);
              states[i] = GetJointState(tjoints[start + 1]);
            }
            else
            {
              throw new ArgumentException();
            }
          }

        }
        catch (Exception e)
        {
          System.Text.StringBuilder message = new System.Text.StringBuilder("Unable to Parse data. The data '");
          message.Append(joints);
          message.Append("' is not of type JointTarget'");

          throw new Controllers.RapidDomain.RapidDataFormatException(
                                                           message.ToString(),
                                                           "GetJointValues",
                                                           GetType().ToString(),
                                                           e.ToString());
        }
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException(this, "GetJointValues", e);
      }

      return res;
    }

    /// <summary>
    /// Gets the joionts format of the mech unit.
    /// </summary>
    /// <exception cref="RapidDataFormatException">The data for the setting has not the expected format.</exception>
    /// <exception cref="GeneralException">An unknown error code has been returned.</exception>
    /// <exception cref="NotConnectedException">Not connected to the controller.</exception>
    /// <returns>The joint format of the mech unit.</returns>
    public JointState[] JointFormat
    {
      get
      {
        // The array length comes from Axes.Count, so this may trigger the batched axis read. Only
        // the state fields at indices 1, 3, 5 and so on are used.
        JointState[] res = new JointState[Axes.Count];

        try
        {
          String joints = Str.Empty;

          // A failed read returns NoPos for every axis without raising an error.
          if (GetTarget(Url, JointStringAlways, Str.Empty, out joints) < 0)
          {
            for (int i = 0; i < res.Length; ++i)
            {
              res[i] = JointState.NoPos;
            }
            return res;
          }

          try
          {
            String[] tjoints;

            joints = TrimJointValue(joints);
            tjoints = joints.Split(',');
            for (int i = 0; i < res.Length; ++i)
            {
              int start = 2 * i;

              if (tjoints.Length > start + 1)
              {
                res[i] = GetJointState(tjoints[start + 1]);
              }
              else
              {
                throw new ArgumentException();
              }
            }
          }
          catch (Exception e)
          {
            System.Text.StringBuilder message = new System.Text.StringBuilder("Unable to Parse data. The data '");
            message.Append(joints);
            message.Append("' is not of type JointTarget'");

            throw new Controllers.RapidDomain.RapidDataFormatException(
                                                             message.ToString(),
                                                             "JointFormat",
                                                             GetType().ToString(),
                                                             e.ToString());
          }
        }
        catch (Exception e)
        {
          ExceptionHelp.GenerateException(this, "get_JointFormat", e);
        }
        return res;
      }
    }

    /// <summary>
    /// Gets the user defined incremental step size of the mech unit.
    /// </summary>
    /// <exception cref="GeneralException">An unknown error code has been returned.</exception>
    /// <exception cref="NotConnectedException">Not connected to the controller.</exception>
    /// <returns>The user defined incremental step size of the mech unit.</returns>
    public double GetUserDefIncStepSize(UserDefIncStepSizeMode mode)
    {
      try
      {
        // JointMode is accepted for any unit type, Linear and Reorientation need a Robot unit, and
        // any other mode is rejected. The ArgumentExceptions are caught below and passed to
        // GenerateException.
        if (mode == UserDefIncStepSizeMode.JointMode)
        {
        }
        else if (mode == UserDefIncStepSizeMode.Linear)
        {
          if (this.MechUnitInfo.Type != MechanicalUnitType.Robot)
          {
            throw new ArgumentException("Linear-mode not supported for external axis");
          }
        }
        else if (mode == UserDefIncStepSizeMode.Reorientation)
        {
          if (this.MechUnitInfo.Type != MechanicalUnitType.Robot)
          {
            throw new ArgumentException("Reorientation-mode not supported for external axis");
          }
        }
        else
        {
          throw new ArgumentException("Mode not supported");
        }

        // The step size is read only for a motion task, from the motion planner's jog parameters,
        // and parsed with the invariant culture; for example, "0.5" gives 0.5.
        if (MotionTaskConnected)
        {
          string strValue = Str.Empty;
          string url;

          if (mode == UserDefIncStepSizeMode.JointMode)
          {
            url = ControllerUrl + "/CONFIG/MOC/JOG_PARAMETERS/" + MotionPlanner + "/joint_step_size";
          }
          else if (mode == UserDefIncStepSizeMode.Linear)
          {
            url = ControllerUrl + "/CONFIG/MOC/JOG_PARAMETERS/" + MotionPlanner + "/linear_step_size";
          }
          else
          {
            url = ControllerUrl + "/CONFIG/MOC/JOG_PARAMETERS/" + MotionPlanner + "/reorient_step_size";
          }

          DclCfg.ReadData(url, out strValue);
          return double.Parse(strValue, System.Globalization.CultureInfo.InvariantCulture);
        }
        else
        {
          // This GeneralException is caught by the handler just below and goes through
          // ReThrowException.
          throw new GeneralException("The mechanical unit belongs to a non-motion task",
                                                               "GetUserDefIncStepSize",
                                                               this.GetType().ToString(),
                                                               null);
        }
      }
      catch (GeneralException ex)
      {
        ExceptionHelp.ReThrowException(this, "GetUserDefIncStepSize", ex);
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException(this, "GetUserDefIncStepSize", e);
      }

      // Reached only when a handler above returns instead of throwing; every path through the try
      // body either returns a value or throws.
      throw new Exception("Can't end up here");
    }

    /// <summary>
    /// Internal wrapper class.
    /// </summary>
    public void SetUserDefIncStepSize(UserDefIncStepSizeMode mode, double stepSize)
    {
      try
      {
        // Same mode and motion-task checks as GetUserDefIncStepSize.
        if (mode == UserDefIncStepSizeMode.JointMode)
        {

        }
        else if (mode == UserDefIncStepSizeMode.Linear)
        {
          if (this.MechUnitInfo.Type != MechanicalUnitType.Robot)
          {
            throw new ArgumentException("Linear-mode not supported for external axis");
          }
        }
        else if (mode == UserDefIncStepSizeMode.Reorientation)
        {
          if (this.MechUnitInfo.Type != MechanicalUnitType.Robot)
          {
            throw new ArgumentException("Reorientation-mode not supported for external axis");
          }
        }
        else
        {
          throw new ArgumentException("Mode not supported");
        }

        if (MotionTaskConnected)
        {
          string url;
          if (mode == UserDefIncStepSizeMode.JointMode)
          {
            url = ControllerUrl + "/CONFIG/MOC/JOG_PARAMETERS/" + MotionPlanner + "/joint_step_size";
          }
          else if (mode == UserDefIncStepSizeMode.Linear)
          {
            url = ControllerUrl + "/CONFIG/MOC/JOG_PARAMETERS/" + MotionPlanner + "/linear_step_size";
          }
          else
          {
            url = ControllerUrl + "/CONFIG/MOC/JOG_PARAMETERS/" + MotionPlanner + "/reorient_step_size";
          }
          // Written with the invariant culture so the decimal point is a dot; an IncStepSize
          // notice follows only after a successful write.
          DclCfg.WriteData(url, Convert.ToString(stepSize, System.Globalization.CultureInfo.InvariantCulture));
          StaticOnDataChange(this, MechanicalUnitDataChangeReason.IncStepSize);
        }
        else
        {
          throw new GeneralException(
                                   "The mechanical unit belongs to a non-motion task",
                                   "SetUserDefIncStepSize",
                                   GetType().ToString(),
                                   null);
        }
      }
      catch (GeneralException ex)
      {
        // Codes are mapped to specific exceptions: InvalidArgumentCode becomes
        // ArgumentOutOfRangeException, and UasRejectCode and MasterRejectCode become their own
        // exception types. Any other code, including the non-motion-task GeneralException thrown
        // above, goes through ReThrowException.
        int hRes = ex.HResult;

        if (hRes == InvalidArgumentCode)
        {
          throw new ArgumentOutOfRangeException("Attribute is out of range");
        }
        else if (hRes == UasRejectCode)
        {
          throw new UasRejectException(ex, GetType().ToString(), "SetUserDefIncStepSize", null);
        }
        else if (hRes == MasterRejectCode)
        {
          throw new MasterRejectException(ex, GetType().ToString(), "SetUserDefIncStepSize", null);
        }
        else
        {
          ExceptionHelp.ReThrowException(this, "SetUserDefIncStepSize", ex);

        }
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException(this, "SetUserDefIncStepSize", e);
      }
    }

    /// <summary>
    /// Internal wrapper class.
    /// </summary>
    public MechUnitEx(MechUnitInfo mechInfo)
    {
      int hRes = 0;
      try
      {
        // Counts the instance, stores the unit info and Url, creates the command server and then
        // connects the native client. _task is set to empty so Task asks the command server on
        // first use.
        lock (_lockStaticObj)
        {
          _noOfInstances = _noOfInstances + 1;
        }
        Url = mechInfo.Url;
        _mechUnitInfo = mechInfo;
        // The command server is created before connecting; a failed connect disposes it below.
        _cServer = CmdServer.CreateCmdServer();

        hRes = AdaptMechUnit.Connect(
          _mechUnitInfo.Url,
          ClientID,
          ref _mechUnitClient);

        // Only a non-negative connect result marks the client as connected, which is what later
        // lets Dispose disconnect it.
        if (hRes >= 0)
        {
          _mechUnitClientConnected = true;
        }
        _task = Str.Empty;

        // Both the add and the remove accessor of MechUnitDataChanged lock on this object, so it
        // has to be created here in the constructor.
        _lockobject = new Object();
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(this, "MechUnitEx", ex);
      }

      // A failed connect releases what was taken above, then raises an error; the code after it
      // runs only on success.
      if (hRes < 0)
      {
        Dispose();
        ExceptionHelp.GenerateException(
          this,
          "MechUnit",
          (ReturnCodeRobAPI)hRes,
          null,
          AdaptMechUnit.GetLastErrorGeneral(hRes));
        return;
      }

      try
      {
        // After a successful connect, the current motion mode and coordinate system are read from
        // the controller, the mode is cached in the static table, and JogSettings gets its initial
        // entry for this unit. For a unit name with no cached mode yet, GetMotionMode starts from
        // Axis1To3.
        MotionModeType motionMode = MotionMode;
        StoreMotionMode(_mechUnitInfo, motionMode);
        CoordinateSystemType coord = CoordSystem;
        JogSettings.CreateJogData(mechInfo, motionMode, coord);
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException(this, "MechUnitEx", e);
      }
    }
    /// <summary>
    /// RAPID object created on the first MechUnitDataChanged subscription; its ExecutionChange
    /// event drives RapidExecutionChange.
    /// </summary>
    private Rapid.Rapid _rapid;
    /// <summary>
    /// Static map from unit name to JogData, holding a motion mode and a coordinate system. All
    /// instances share it, and StoreMotionMode creates it on first use.
    /// </summary>
    private static Hashtable _motionModeTable = null;

    /// <summary>
    /// Adds and removes this instance's handler in the static delegate table under the static lock,
    /// keyed by the instance.
    /// </summary>
    private event MechUnitDataEventHandlerEx StaticMechUnitDataChanged
    {
      add
      {
        try
        {
          // The delegate must be stored using the instance as a key since the
          // handlers are static due to the C-style interface
          lock (_lockStaticObj)
          {
            if (_staticEvtMechUnitDataChanged == null)
            {
              _staticEvtMechUnitDataChanged = new StaticDelegate<MechUnitDataEventHandlerEx>();
            }

            _staticEvtMechUnitDataChanged.Add(this, value);
          }
        }
        catch (Exception e)
        {
          ExceptionHelp.GenerateException("MechUnit.cs", "StaticMechUnitDataChanged::add", e);
        }
      }
      remove
      {
        try
        {
          lock (_lockStaticObj)
          {
            if (_staticEvtMechUnitDataChanged != null)
            {
              _staticEvtMechUnitDataChanged.Remove(this, value);
            }
          }
        }
        catch (Exception e)
        {
          ExceptionHelp.GenerateException("MechUnit.cs", "StaticMechUnitDataChanged::remove", e);
        }
      }
    }
    /// <summary>
    /// Static table of handlers from every instance. StaticOnDataChange calls all of them for any
    /// change, so each instance's OnDataChange filters by unit name.
    /// </summary>
    private static StaticDelegate<MechUnitDataEventHandlerEx> _staticEvtMechUnitDataChanged;
    /// <summary>
    /// This instance's own subscribers, always read and changed under _lockobject.
    /// </summary>
    private MechUnitDataEventHandlerEx _evtMechUnitDataChanged;
    /// <summary>
    /// True while OnDataChange is in the static table and RapidExecutionChange is attached to
    /// _rapid; it keeps those hookups from being made more than once per instance.
    /// </summary>
    private bool _subscribed = false;
    private Object _lockobject = null;

    internal event MechUnitDataEventHandlerEx MechUnitDataChanged
    {
      add
      {
        try
        {
          // The first subscriber hooks this instance into the static table and into RAPID
          // execution changes; later subscribers are only added to the instance delegate.
          if (!_subscribed)
          {
            StaticMechUnitDataChanged += new MechUnitDataEventHandlerEx(OnDataChange);
            if (_rapid == null)
            {
              _rapid = new Rapid.Rapid();
            }
            _rapid.ExecutionChange += new Rapid.Rapid.ExecutionChangeHandler(RapidExecutionChange);
            _subscribed = true;
          }

          lock (_lockobject)
          {
            _evtMechUnitDataChanged += value;
          }

         
        }
        catch (Exception e)
        {
          ExceptionHelp.GenerateException("MechUnit.cs", "StaticMechUnitDataChanged::add", e);
        }
      }
      remove
      {
        try
        {
          lock (_lockobject)
          {
            // When the last subscriber leaves, both hookups are undone, each by passing a newly
            // built delegate with the same target and method.
            _evtMechUnitDataChanged -= value;
            if (_subscribed && _evtMechUnitDataChanged == null)
            {
              StaticMechUnitDataChanged -= new MechUnitDataEventHandlerEx(OnDataChange);
              _rapid.ExecutionChange -= new Rapid.Rapid.ExecutionChangeHandler(RapidExecutionChange);
              _subscribed = false;
            }
          }
        }
        catch (Exception e)
        {
          ExceptionHelp.GenerateException("MechUnit.cs", "StaticMechUnitDataChanged::remove", e);
        }
      }
    }

    /// <summary>
    /// Internal wrapper class.
    /// </summary>
    private static void StaticOnDataChange(MechUnitEx sender, MechanicalUnitDataChangeReason reason)
    {
      // Copies the handler list under the static lock, then calls each handler outside the lock
      // with the sender and a new args object for the reason. A handler that throws is passed to
      // HandleException and does not stop the rest.
      try
      {
        Delegate[] list = null;

        lock (_lockStaticObj)
        {
          if (_staticEvtMechUnitDataChanged != null)
          {
            list = _staticEvtMechUnitDataChanged.GetInvocationList();
          }
        }
        MechUnitDataEventArgs args = new MechUnitDataEventArgs(reason);

        if (list != null)
        {
          for (int i = 0; i < list.Length; i++)
          {
            Delegate d = list[i];
            try
            {
              ((MechUnitDataEventHandlerEx)d)(sender, args);
            }
            catch (Exception e)
            {
              ExceptionHelp.HandleException(
                                            "MechUnit.cs",
                                            String.Format(
                                                          "StaticOnDataChange, EventHandler {0} throw an exception",
                                                          d.ToString()),
                                            e);
            }
          }
        }
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException("MechUnit.cs", "StaticOnDataChange", e);
      }
    }

    /// <summary>
    /// Tool and work object names captured when RAPID execution enters; they are compared with the
    /// current names when it exits.
    /// </summary>
    private string _activetoolname;
    private string _activeworkobjectname;

    private void RapidExecutionChange(object sender, Rapid.Rapid.ExecutionArgs args)
    {
      try
      {
        // On Entering, the current tool and work object names are saved. On Exiting, each is read
        // again, and a Tool or WorkObject notice goes to this instance's subscribers only if it
        // changed. Example: entering with tool0 and exiting with tool1 raises a Tool notice but no
        // WorkObject notice.
        if (args.ExecutionEvent == ExecutionEvent.Entering)
        {
          _activetoolname = this.ActiveToolName;
          _activeworkobjectname = this.ActiveWorkObjectName;
        }
        else if (args.ExecutionEvent == ExecutionEvent.Exiting)
        {
          if (this.ActiveToolName != _activetoolname)
          {
            MechUnitDataEventArgs ea = new MechUnitDataEventArgs(MechanicalUnitDataChangeReason.Tool);
            OnDataChange(this, ea);
          }

          if (this.ActiveWorkObjectName != _activeworkobjectname)
          {
            MechUnitDataEventArgs ea = new MechUnitDataEventArgs(MechanicalUnitDataChangeReason.WorkObject);
            OnDataChange(this, ea);
          }
        }
      }
      catch (GeneralException ex)
      {
        ExceptionHelp.ReThrowException(this, "RapidExecutionChange", ex);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(this, "RapidExecutionChange", ex);
      }
    }
    /// <summary>
    /// Internal wrapper class.
    /// </summary>
    private void OnDataChange(MechUnitEx sender, MechUnitDataEventArgs args)
    {
      try
      {

        // Every instance's handler receives every change from the static table, so notices from a
        // unit with another name are dropped here. The handler list is copied under _lockobject
        // and called outside it; a handler's exception goes to HandleException and the rest still
        // run.
        MechUnitInfo mechUnitInfo = sender.MechUnitInfo;

        if (mechUnitInfo.Name != this.MechUnitInfo.Name)
        {
          return;
        }

        Delegate[] list = null;

        lock (_lockobject)
        {
          if (_evtMechUnitDataChanged != null)
          {
            list = _evtMechUnitDataChanged.GetInvocationList();
          }
        }

        if (list != null)
        {
          for (int i = 0; i < list.Length; i++)
          {
            Delegate d = list[i];
            try
            {
              ((MechUnitDataEventHandlerEx)d)(sender, args);
            }
            catch (Exception e)
            {
              ExceptionHelp.HandleException(
                                            this,
                                            String.Format(
                                                          "OnJogDataChange, EventHandler {0} throw an exception",
                                                          d.ToString()),
                                            e);
            }
          }
        }
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException(this, "OnDataChange", e);
      }
    }

    private AxisPoseType GetAxisPoseType()
    {
      string res;
      AxisPoseType axisPoseType = AxisPoseType.Undefined;

      try
      {
        // The reply is compared by exact ToString match against each integer enum value from
        // Undefined to RotAxes; no match leaves Undefined.
        _cServer.Get(Url, "AxisPoseType", Str.Empty, out res);

        AxisPoseType tmpType;

        for (tmpType = AxisPoseType.Undefined; tmpType <= AxisPoseType.RotAxes; tmpType++)
        {
          if (tmpType.ToString() == res)
          {
            axisPoseType = tmpType;
          }
        }
      }
      catch (GeneralException ex)
      {
        ExceptionHelp.ReThrowException(this, "GetAxisPoseType", ex);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(this, "GetAxisPoseType", ex);
      }

      return axisPoseType;
    }

    /// <summary>
    /// Internal wrapper class.
    /// </summary>
    private void AxisFound(object state, params object[] properties)
    {
      try
      {
        // Called by the batch parser for each item. properties[0] and properties[1] go to the
        // AxisInfo constructor, and the number is the list's count plus one, so axes are numbered
        // 1, 2, 3 in the order they arrive.
        _axes.Add(new AxisInfo((string) properties[0], MechUnitInfo, _axes.Count + 1,(string)  properties[1]));
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException(this, "AxisFound", e);
      }
    }

    /// <summary>
    /// Method for setting the motion mode.
    /// </summary>
    /// <exception cref="ArgumentException">invalid motionMode.</exception> 
    /// <exception cref="GeneralException">An unknown error code has been returned.</exception>
    /// <exception cref="NotConnectedException">Not connected to the controller.</exception>
    /// <param name="motionMode">The arg_desc.</param>
    private void SetMotionMode(MotionModeType motionMode)
    {
      try
      {
        // The mode must be among GetValidMotionModes; otherwise an ArgumentException is raised and
        // passed to GenerateException.
        if (!CheckMotionMode(motionMode))
        {
          throw new ArgumentException(String.Format(
                                                    "The selected motion mode, {0}, is not valid for this " +
                                                    "mechanical unit.",
                                                    motionMode.ToString()));
        }
      }
      catch (GeneralException ex)
      {
        int status = ex.HResult;

        if (status == NotConnectedCode)
        {
          ExceptionHelp.ReThrowException(this, "SetMotionMode", ex);
        }
        else
        {
          ExceptionHelp.GenerateException(this, "SetMotionMode", ex);
        }
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException(this, "SetMotionMode", e);
      }

      try
      {
        // Maps the mode to a controller jog mode, sends it, and then caches the user-level mode.
        // Linear and Reorientation share Cartesian on the controller, so the cache is what tells
        // them apart on later reads. For those two, the coordinate system saved in JogSettings for
        // that mode is restored, if one exists.
        ControllerMotionModeType controllerMotionMode = ConvertMotionMode(motionMode);
        SetMotionModeOnController(controllerMotionMode);
        StoreMotionMode(this.MechUnitInfo, motionMode);
        if (motionMode == MotionModeType.Linear || motionMode == MotionModeType.Reorientation)
        {
          JogData data = JogSettings.GetJogData(this.MechUnitInfo.Name, motionMode);
          if(data != null)
          {
            this.CoordSystem = data.CoordinateSystem;
          }
        }
      }
      catch (GeneralException ex)
      {
        int status = ex.HResult;

        if (status == NotConnectedCode)
        {
          ExceptionHelp.ReThrowException(this, "SetMotionMode", ex);
        }
        else
        {
          ExceptionHelp.GenerateException(this, "SetMotionMode", ex);
        }
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException(this, "SetMotionMode", e);
      }
    }

    /// <summary>
    /// Method for getting the motion mode.
    /// </summary>
    /// <exception cref="GeneralException">An unknown error code has been returned.</exception>
    /// <exception cref="NotConnectedException">Not connected to the controller.</exception>
    private MotionModeType GetMotionMode()
    {
      MotionModeType motionMode;
      try
      {
        // Starts from the cached mode, or from Axis1To3 when none is stored, and then lets the
        // controller's jog mode override it where the two disagree.
        motionMode = RetrieveMotionMode(MechUnitInfo);
      }
      catch (ArgumentException)
      {
        motionMode = MotionModeType.Axis1To3;
      }
      try
      {
        ControllerMotionModeType controllerMotionMode = 
          GetMotionModeFromController();
        motionMode = ConvertControllerMotionMode(controllerMotionMode, motionMode);
      }
      catch (GeneralException ex)
      {
        int status = ex.HResult;

        if (status == NotConnectedCode)
        {
          ExceptionHelp.ReThrowException(this, "GetMotionMode", ex);
        }
        else
        {
          ExceptionHelp.GenerateException(this, "GetMotionMode", ex);
        }
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException(this, "GetMotionMode", e);
      }
      return motionMode;
    }

    /// <summary>
    /// Checks if the sent parameter at the input is a valid motion mode
    /// </summary>
    /// <param name="motionMode">motion mode as string-value</param>
    /// <returns>True if input string value is a valid motion mode </returns>
    private bool CheckMotionMode(MotionModeType motionMode)
    {
      bool motionModeOK = false;

      try
      {
        // Membership test against GetValidMotionModes, whose result depends on unit type, axis
        // count and calibration status.
        MotionModeType[] validMotionModes = GetValidMotionModes();

        foreach (MotionModeType validMotionMode in validMotionModes)
        {
          if (motionMode == validMotionMode)
          {
            motionModeOK = true;
            break;
          }
        }
      }
      catch (GeneralException ex)
      {
        int status = ex.HResult;

        if (status == NotConnectedCode)
        {
          ExceptionHelp.ReThrowException(this, "CheckMotionMode", ex);
        }
        else
        {
          ExceptionHelp.GenerateException(this, "CheckMotionMode", ex);
        }
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(this, "CheckMotionMode", ex);
      }

      return motionModeOK;
    }

    /// <summary>
    /// Fetches what motion modes the mechanical unit supports
    /// </summary>
    /// <returns>
    ///   Array of motion modes that the mechanical unit supports
    /// </returns>
    public MotionModeType[] GetValidMotionModes()
    {
      // A Robot always gets Axis1To3 and Axis4To6, plus Axis7To9 above six axes. Only when
      // calibrated does it also get Linear, Reorientation, Align and GoToPosition, plus Arm above
      // six axes. Positioners get an empty list. Any other type gets Axis1To3, then Axis4To6 above
      // three axes and Axis7To9 above six. Example: a calibrated seven-axis robot gets all eight
      // modes.
      List<MotionModeType> motionModes = new List<MotionModeType>(7);
      try
      {
        if (MechUnitInfo.Type == MechanicalUnitType.Robot)
        {
          motionModes.Add(MotionModeType.Axis1To3);
          motionModes.Add(MotionModeType.Axis4To6);
          if (MechUnitInfo.NoOfAxis > 6)
          {
            motionModes.Add(MotionModeType.Axis7To9);
          }

          // Status asks the controller, so a robot's list of modes can change over the unit's
          // lifetime.
          if (Status == MechUnitStatus.Calibrated)
          {
            motionModes.Add(MotionModeType.Linear);
            motionModes.Add(MotionModeType.Reorientation);
            motionModes.Add(MotionModeType.Align);
            motionModes.Add(MotionModeType.GoToPosition);
            if (MechUnitInfo.NoOfAxis > 6)
            {
              motionModes.Add(MotionModeType.Arm);
            }
          }
        }
        else if (MechUnitInfo.Type != MechanicalUnitType.Positioner)
        {
          motionModes.Add(MotionModeType.Axis1To3);
          if (MechUnitInfo.NoOfAxis > 3)
          {
            motionModes.Add(MotionModeType.Axis4To6);
          }
          if (MechUnitInfo.NoOfAxis > 6)
          {
            motionModes.Add(MotionModeType.Axis7To9);
          }
        }
      }
      catch (GeneralException ex)
      {
        int status = ex.HResult;

        if (status == NotConnectedCode)
        {
          ExceptionHelp.ReThrowException(this, "GetValidMotionModes", ex);
        }
        else
        {
          ExceptionHelp.GenerateException(this, "GetValidMotionModes", ex);
        }
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(this, "GetValidMotionModes", ex);
      }

      return motionModes.ToArray();
    }

    /// <summary>
    /// Virtual method for disposing the unmanaged resources of the object.
    /// </summary>
    /// <param name="disposing">
    ///     True if disposing both the managed and unmanaged resources. False if disposing only the unmanaged resources.
    /// </param>
    protected override void Dispose(bool disposing)
    {
      try
      {
        // Runs once, guarded by IsDisposed. The instance count is lowered and clamped at zero, the
        // static and RAPID hookups are removed, and managed objects are released only when
        // disposing. The native client is disconnected in either case, and base.Dispose runs even
        // if a step fails.
        if (!IsDisposed)
        {
          try
          {
            lock (_lockStaticObj)
            {
              _noOfInstances = _noOfInstances - 1;
              if (_noOfInstances <= 0)
              {
                _noOfInstances = 0;
              }
            }
            if (_subscribed)
            {
              StaticMechUnitDataChanged -= new MechUnitDataEventHandlerEx(OnDataChange);
              if (disposing)//On CF the event is trigerred from outside the win32 process
              { 
                _rapid.ExecutionChange -= new Rapid.Rapid.ExecutionChangeHandler(RapidExecutionChange);
              }
              _subscribed = false;
            }
            if (disposing)
            {
              if (_rapid != null)
              {
                _rapid.Dispose();
                _rapid = null;
              }
              if (_cServer != null)
              {
                _cServer.Dispose();
                _cServer = null;
              }
              if (_dclCfg != null)
              {
                _dclCfg.Dispose();
                _dclCfg = null;
              }
            }
            // The flag is cleared before the call, so Disconnect runs at most once.
            if (_mechUnitClientConnected)
            {
              _mechUnitClientConnected = false;

              AdaptMechUnit.Disconnect(_mechUnitClient);
            }
          }
          finally
          {
            base.Dispose(disposing);
          }
        }
      }
      catch (Exception e)
      {
        //Pass tru to exception helper to connect the exception with a telegram
        ExceptionHelp.HandleException(this, "Dispose", e);
      }
    }

    /// <summary>
    /// Internal wrapper class.
    /// </summary>
    /// <exception cref="GeneralException">An unknown error code has been returned.</exception>
    /// <param name="mechUnitName">The mech unit name.</param>
    /// <returns>The url of the mech unit.</returns>
    internal static string GetMechUnitUrl(string mechUnitName)
    {
      // Builds ControllerUrl/MOTIONSYSTEM/MECHUNITS/<name>; the bare name is returned as the
      // fallback if building fails and the handler returns.
      string url = mechUnitName;

      try
      {
        url = ControllerUrl + "/MOTIONSYSTEM/MECHUNITS/" + mechUnitName;
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException("MechUnit.cs", "GetMechUnitUrl", e);
      }

      return url;
    }

    /// <summary>
    /// Parses the input from the controller to generate an correspondly <see cref="MechUnitStatus"/>-status.
    /// </summary>
    /// <param name="str">the input from the controller.</param>
    /// <returns><see cref="MechUnitStatus"/> depending on thin input from the controller.</returns>
    static internal MechUnitStatus ParseStatus(string str)
    {
      // Exact, case-sensitive mapping. Undefined and Initiated both give None, both
      // synchronization texts give NotRevCountsUpdated, and any unknown text is treated as
      // NotResolverOffsetCalibrated.
      switch (str)
      {
        case "Undefined":
          return MechUnitStatus.None;

        case "Initiated":
          return MechUnitStatus.None;

        case "NotCommutated":
          return MechUnitStatus.NotCommutated;

        case "NotCalibrated":
          return MechUnitStatus.NotResolverOffsetCalibrated;

        case "NotAMSSynchronized":
          return MechUnitStatus.NotRevCountsUpdated;

        case "NotSMSSynchronized":
          return MechUnitStatus.NotRevCountsUpdated;

        case "Synchronized":
          return MechUnitStatus.Calibrated;

        case "Locked":
          return MechUnitStatus.Locked;

        case "LockedShow":
          return MechUnitStatus.LockedShow;

        default:
          return MechUnitStatus.NotResolverOffsetCalibrated;
      }
    }

    /// <summary>
    /// Stores the sent motion mode to the sent mech unit
    /// </summary>
    /// <param name="mechUnitInfo">The mech unit which the motion mode shall be stored to</param>
    /// <param name="motionMode"></param>
    private static void StoreMotionMode(MechUnitInfo mechUnitInfo, MotionModeType motionMode)
    {
      try
      {
        // Creates the table on first use. An existing entry keeps its coordinate system and only
        // its motion mode changes; a new entry starts with World. The entry is written back in
        // either case.
        if (_motionModeTable == null)
        {
          _motionModeTable = new Hashtable();
        }

        if (_motionModeTable.ContainsKey(mechUnitInfo.Name))
        {
          JogData data = (JogData)_motionModeTable[mechUnitInfo.Name];
          data.MotionMode = motionMode;
          _motionModeTable[mechUnitInfo.Name] = data;
        }
        else
        {
          JogData data = new JogData(motionMode, CoordinateSystemType.World);
          _motionModeTable.Add(mechUnitInfo.Name, data);
        }
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException("MechUnit.cs", "StoreMotionMode", e);
      }
    }

    /// <summary>
    /// Returns the stored motion mode for the sent mech unit
    /// </summary>
    /// <param name="mechUnitInfo">The mech unit whose motion mode shall be fetched</param>
    /// <returns>The stored motion mode</returns>
    private static MotionModeType RetrieveMotionMode(MechUnitInfo mechUnitInfo)
    {
      // Throws ArgumentException when nothing is stored for the name; GetMotionMode catches
      // exactly that exception and falls back to Axis1To3.
      if (_motionModeTable == null ||
    !_motionModeTable.ContainsKey(mechUnitInfo.Name))
        throw new ArgumentException("No motion mode value stored for this mech unit", "mechUnitInfo");

      JogData data = (JogData)_motionModeTable[mechUnitInfo.Name];
      return data.MotionMode;
    }

    private void SetMotionModeOnController(ControllerMotionModeType controllerMotionMode)
    {
      try
      {
        string str = String.Empty;

        // Each controller mode maps to one -Motion text, sent as JogMode;
        // GetMotionModeFromController matches the same texts.
        switch (controllerMotionMode)
        {
          case ControllerMotionModeType.Cartesian:
            str = "-Motion Cartesian";
            break;
          case ControllerMotionModeType.Align:
            str = "-Motion Align";
            break;
          case ControllerMotionModeType.GoToPosition:
            str = "-Motion GoToPos";
            break;
          case ControllerMotionModeType.AxisGroup1:
            str = "-Motion AxisGroup1";
            break;
          case ControllerMotionModeType.AxisGroup2:
            str = "-Motion AxisGroup2";
            break;
          case ControllerMotionModeType.Configuration:
            str = "-Motion ConfigurationJog";
            break;
        }
        _cServer.Set(Url, "JogMode", str);
      }
      catch (GeneralException ex)
      {
        int status = ex.HResult;

        if (status == NotConnectedCode)
        {
          ExceptionHelp.ReThrowException(this, "SetMotionModeOnController", ex);
        }
        else
        {
          ExceptionHelp.GenerateException(this, "SetMotionModeOnController", ex);
        }
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(this, "SetMotionModeOnController", ex);
      }
    }

    /// <summary>
    /// Gets the controller motion mode from the controller
    /// </summary>
    /// <returns>Controller motion mode</returns>
    private ControllerMotionModeType GetMotionModeFromController()
    {
      ControllerMotionModeType controllerMotionMode = ControllerMotionModeType.AxisGroup1;
      try
      {
        string str;
        // Matched ignoring case; an unknown text is passed to GenerateException along with the
        // reply, and AxisGroup1 is the starting value.
        _cServer.Get(Url, "JogMode", Str.Empty, out str);

        if (String.Compare(str, "-Motion Cartesian", true) == 0)
        {
          controllerMotionMode = ControllerMotionModeType.Cartesian;
        }
        else if (String.Compare(str, "-Motion Align", true) == 0)
        {
          controllerMotionMode = ControllerMotionModeType.Align;
        }
        else if (String.Compare(str, "-Motion AxisGroup1", true) == 0)
        {
          controllerMotionMode = ControllerMotionModeType.AxisGroup1;
        }
        else if (String.Compare(str, "-Motion AxisGroup2", true) == 0)
        {
          controllerMotionMode = ControllerMotionModeType.AxisGroup2;
        }
        else if (String.Compare(str, "-Motion GoToPos", true) == 0)
        {
          controllerMotionMode = ControllerMotionModeType.GoToPosition;
        }
        else if (String.Compare(str, "-Motion ConfigurationJog", true) == 0)
        {
          controllerMotionMode = ControllerMotionModeType.Configuration;
        }
        else
        {
        	ExceptionHelp.GenerateException(
            this, 
            "GetMotionModeFromController",
            str);
        }
      }
      catch (GeneralException ex)
      {
        int status = ex.HResult;

        if (status == NotConnectedCode)
        {
          ExceptionHelp.ReThrowException(this, "GetMotionModeFromController", ex);
        }
        else
        {
          ExceptionHelp.GenerateException(this, "GetMotionModeFromController", ex);
        }
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(this, "GetMotionModeFromController", ex);
      }

      return controllerMotionMode;
    }

    /// <summary>
    /// Converts the sent motionModeType to the corresponding ControllerMotionModeType
    /// </summary>
    /// <param name="motionMode">The motion mode type</param>
    /// <returns>The controller motion mode type</returns>
    private ControllerMotionModeType ConvertMotionMode(MotionModeType motionMode)
    {
      ControllerMotionModeType controllerMotionMode = ControllerMotionModeType.AxisGroup1;
      try
      {
        // Linear and Reorientation both become Cartesian, and Axis1To3 and Axis4To6 both become
        // AxisGroup1, so this mapping loses what StoreMotionMode keeps. The console lines log the
        // input and the result.
        DclConsole.WriteLine("motionMode = " + motionMode.ToString());
        switch (motionMode)
        {
          case MotionModeType.Linear:
          case MotionModeType.Reorientation:
            controllerMotionMode = ControllerMotionModeType.Cartesian;
            break;
          case MotionModeType.Align:
            controllerMotionMode = ControllerMotionModeType.Align;
            break;
          case MotionModeType.GoToPosition:
            controllerMotionMode = ControllerMotionModeType.GoToPosition;
            break;
          case MotionModeType.Axis1To3:
          case MotionModeType.Axis4To6:
            controllerMotionMode = ControllerMotionModeType.AxisGroup1;
            break;
          case MotionModeType.Axis7To9:
            controllerMotionMode = ControllerMotionModeType.AxisGroup2;
            break;
          case MotionModeType.Arm:
            controllerMotionMode = ControllerMotionModeType.Configuration;
            break;
          default:
            controllerMotionMode = ControllerMotionModeType.AxisGroup1;
            break;
        }
        DclConsole.WriteLine("MotionMode = " + controllerMotionMode.ToString());
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException(this, "ConvertMotionMode", e);
      }

      return controllerMotionMode;
    }

    /// <summary>
    /// Converts the sent ControllerMotionModeType to the corresponding MotionModeType
    /// </summary>
    /// <param name="controllerMotionMode">The controller motion mode type</param>
    /// <param name="motionMode">The motion mode if it is ok</param>
    /// <returns>The motion mode type</returns>
    private MotionModeType ConvertControllerMotionMode(ControllerMotionModeType controllerMotionMode, MotionModeType motionMode)
    {
      try
      {
        // For Cartesian and AxisGroup1, the cached mode is kept when it is one of the two modes
        // the controller mode could stand for; otherwise the first of them is chosen. The other
        // controller modes map one to one. Example: cached Reorientation with Cartesian stays
        // Reorientation, while cached Axis7To9 with Cartesian becomes Linear.
        switch (controllerMotionMode)
        {
          case ControllerMotionModeType.Cartesian:
            if ((motionMode != MotionModeType.Linear) && (motionMode != MotionModeType.Reorientation))
            {
              motionMode = MotionModeType.Linear;
            }
            break;

          case ControllerMotionModeType.AxisGroup1:
            if ((motionMode != MotionModeType.Axis1To3) && (motionMode != MotionModeType.Axis4To6))
            {
              motionMode = MotionModeType.Axis1To3;
            }
            break;

          case ControllerMotionModeType.AxisGroup2:
            motionMode = MotionModeType.Axis7To9;
            break;

          case ControllerMotionModeType.Align:
            motionMode = MotionModeType.Align;
            break;

          case ControllerMotionModeType.GoToPosition:
            motionMode = MotionModeType.GoToPosition;
            break;

          case ControllerMotionModeType.Configuration:
            motionMode = MotionModeType.Arm;
            break;

          default:
            motionMode = MotionModeType.Axis1To3;
            break;
        }
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException(this, "ConvertControllerMotionMode", e);
      }
      return motionMode;
    }

    /// <summary>
    /// This method increases the number of instances by 1.
    /// </summary>
    /// <exception cref="GeneralException">An unknown error code has been returned.</exception>
    /// <exception cref="NotConnectedException">Not connected to the controller.</exception>
    /// <returns>Number of instances.</returns>
    public int IncreaseNumberOfInstances()
    {

      try
      {
        // The count returned is read after leaving the lock.
        lock (_lockStaticObj)
        {
          _noOfInstances = _noOfInstances + 1;
        }
      }
      catch (GeneralException ex)
      {
        ExceptionHelp.ReThrowException(this, "IncreaseNumberOfInstances", ex);
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException(this, "IncreaseNumberOfInstances", e);
      }
      return _noOfInstances;
    }

    /// <summary>
    /// Internal wrapper class
    /// </summary>
    /// <exception cref="GeneralException">An unknown error code has been returned.</exception>
    /// <exception cref="NotConnectedException">Not connected to the controller.</exception>
    /// <returns>Number of instances.</returns>
    public int DecreaseNumberOfInstances()
    {

      try
      {
        lock (_lockStaticObj)
        {
          // Unlike Dispose, this does not clamp the count at zero.
          _noOfInstances = _noOfInstances - 1;
        }
      }
      catch (GeneralException ex)
      {
        ExceptionHelp.ReThrowException(this, "IncreaseNumberOfInstances", ex);
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException(this, "IncreaseNumberOfInstances", e);
      }
      return _noOfInstances;
    }

    /// <summary>
    /// Internal wrapper class.
    /// </summary>
    /// <exception cref="GeneralException">An unknown error code has been returned.</exception>
    /// <param name="mechUnitInfo">The name of the mech unit.</param>
    /// <returns>The status of the mech unit.</returns>
    public static MechUnitStatus GetMechUnitStatus(MechUnitInfo mechUnitInfo)
    {
      string statusStr;
      var res = MechUnitStatus.None;
      try
      {
        // Static so it works from a MechUnitInfo alone: Motion.CallCmdServer reads the Status
        // property at the unit's Url, and ParseStatus maps the text.
        Motion.CallCmdServer(mechUnitInfo.Url, "Status", Str.Empty, out statusStr);
        res = ParseStatus(statusStr);

      }
      catch (GeneralException ex)
      {
        int status = ex.HResult;
        if (status == NotConnectedCode)
        {
          ExceptionHelp.ReThrowException("MechUnit.cs", "GetMechUnitStatus", ex);
        }
        else
        {
          ExceptionHelp.GenerateException("MechUnit.cs", "GetMechUnitStatus", ex);
        }
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException("MechUnit.cs", "GetMechUnitStatus", ex);
      }
      return res;
    }

    /// <summary>
    /// Internal wrapper class.
    /// </summary>
    /// <exception cref="GeneralException">An unknown error code has been returned.</exception>
    /// <exception cref="NotConnectedException">Not connected to the controller.</exception>
    /// <param name="sel"></param>
    public void SetSMBData(RobSMBControllerSelector sel)
    {

      int hRes = 0;
      try
      {
        // Native call with the selector; a negative result is reported with NotConnectedCode
        // passed through, together with the client's last error text.
        hRes = AdaptMechUnit.AdaptSetSMBData(_mechUnitClient, sel);
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException(this, "SetSMBData", e);
      }

      if (hRes < 0)
      {
        ExceptionHelp.GenerateException(
          this,
          "SetSMBData",
          (ReturnCodeRobAPI)hRes,
          new ReturnCodeRobAPI[] { unchecked((ReturnCodeRobAPI)NotConnectedCode) },
          AdaptMechUnit.GetLastError(_mechUnitClient, hRes));
      }
    }

    /// <summary>
    /// Internal wrapper class.
    /// </summary>
    /// <exception cref="GeneralException">An unknown error code has been returned.</exception>
    /// <exception cref="NotConnectedException">Not connected to the controller.</exception>
    /// <param name="sel"></param>
    public void ClearSMBData(RobSMBControllerSelector sel)
    {
      int hRes = 0;
      try
      {
        // Same pattern as SetSMBData, using the native clear call.
        hRes = AdaptMechUnit.AdaptClearSMBData(_mechUnitClient, sel);
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException(this, "ClearSMBData", e);
      }

      if (hRes < 0)
      {
        ExceptionHelp.GenerateException(
          this,
          "ClearSMBData",
          (ReturnCodeRobAPI)hRes,
          new ReturnCodeRobAPI[] { unchecked((ReturnCodeRobAPI)NotConnectedCode) },
          AdaptMechUnit.GetLastError(_mechUnitClient, hRes));
      }
    }

    /// <summary>
    /// Internal wrapper class.
    /// </summary>
    /// <exception cref="GeneralException">An unknown error code has been returned.</exception>
    /// <exception cref="NotConnectedException">Not connected to the controller.</exception>
    /// <returns>The sbm data of the mech unit.</returns>
    public RobSMBControllerDataFP GetSMBData()
    {
      int hRes = 0;
      RobSMBControllerDataFP data = new RobSMBControllerDataFP();
      try
      {
        // The native call fills the structure; the same negative-result reporting as SetSMBData
        // follows before it is returned.
        hRes = AdaptMechUnit.AdaptGetSMBData(_mechUnitClient, ref data);
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException(this, "GetSMBData", e);
      }

      if (hRes < 0)
      {
        ExceptionHelp.GenerateException(
          this,
          "GetSMBData",
          (ReturnCodeRobAPI)hRes,
          new ReturnCodeRobAPI[] { unchecked((ReturnCodeRobAPI)NotConnectedCode) },
          AdaptMechUnit.GetLastError(_mechUnitClient, hRes));
      }


      return data;
    }

    /// <summary>
    /// Internal wrapper class.
    /// </summary>
    /// <exception cref="GeneralException">An unknown error code has been returned.</exception>
    /// <exception cref="NotConnectedException">Not connected to the controller.</exception>
    /// <returns>The id of the axis</returns>
    public int GetLogicalAxis(int axis)
    {
      int result = -1;
      try
      {
        string res;
        string args = "-Axis " + axis;
        // Asks the LogicalAxis property with "-Axis <n>" and parses the integer reply; -1 is
        // returned if the read fails and the handler returns. CalibrateRobotAxisRot switches on
        // this value.
        _cServer.Get(Url, "LogicalAxis", args, out res);

        result = Int32.Parse(res);
      }
      catch (GeneralException ex)
      {
        int status = ex.HResult;

        if (status == NotConnectedCode)
        {
          ExceptionHelp.ReThrowException(this, "GetLogicalAxis", ex);
        }
        else
        {
          ExceptionHelp.GenerateException(this, "GetLogicalAxis", ex);
        }
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(this, "GetLogicalAxis", ex);
      }
      return result;
    }

    /// <summary>
    /// Internal wrapper class.
    /// </summary>
    /// <exception cref="GeneralException">An unknown error code has been returned.</exception>
    /// <exception cref="RapidDataFormatException">The data for the setting has not the expected format.</exception> 
    /// <exception cref="NotConnectedException">Not connected to the controller.</exception>
    /// <param name="target">The tool0 target postion and orientation.</param>
    /// <param name="coordSystem">The reference coordinate system type.</param>
    /// <returns>True for the tool0 target on the mech unit otherwise false.</returns>
    public bool GetPositionTool0(out RobTarget target, CoordinateSystemType coordSystem)
    {
      // Reads with tool0 and no work object; GetPositionEx builds the argument text.
      target = new RobTarget();

      try
      {
        return GetPositionEx(Url, "tool0", null, coordSystem, out target);
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException(this, "GetPositionTool0", e);
      }

      return false;
    }

    /// <summary>
    /// Internal wrapper class.
    /// </summary>
    /// <exception cref="GeneralException">An unknown error code has been returned.</exception>
    /// <exception cref="RapidDataFormatException">The data for the setting has not the expected format.</exception> 
    /// <exception cref="NotConnectedException">Not connected to the controller.</exception>
    /// <param name="mechUnitName">The name of the mech unit.</param>
    /// <param name="target">The tool0 position and orientation..</param>
    /// <param name="coordSystem">The reference coordinate system type.</param>
    /// <returns>True for the tool0 target on the mech unit otherwise false.</returns>
    public static bool GetPositionTool0(string mechUnitName, out RobTarget target, CoordinateSystemType coordSystem)
    {
      target = new RobTarget();

      try
      {
        // Static form of the previous method: the unit Url is built from its name.
        return GetPositionEx(GetMechUnitUrl(mechUnitName), "tool0", null, coordSystem, out target);
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException("MechUnit.cs", "GetPositionTool0", e);
      }

      return false;
    }

    /// <summary>
    /// Internal wrapper class.
    /// </summary>
    /// <exception cref="GeneralException">An unknown error code has been returned.</exception>
    /// <exception cref="RapidDataFormatException">The data for the setting has not the expected format.</exception> 
    /// <exception cref="NotConnectedException">Not connected to the controller.</exception>
    /// <param name="target">The target postion and orientation.</param>
    /// <param name="coordSystem">The reference coordinate system type.</param>
    /// <returns>True if the position could be read otherwise false.</returns>
    public bool GetPosition(out RobTarget target, CoordinateSystemType coordSystem)
    {
      target = new RobTarget();

      try
      {
        return GetPositionEx(Url, null, null, coordSystem, out target);
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException(this, "GetPosition", e);
      }

      return false;
    }

    /// <summary>
    /// Internal wrapper class.
    /// </summary>
    /// <exception cref="GeneralException">An unknown error code has been returned.</exception>
    /// <exception cref="RapidDataFormatException">The data for the setting has not the expected format.</exception> 
    /// <exception cref="NotConnectedException">Not connected to the controller.</exception>
    /// <param name="target">The target postion and orientation.</param>
    /// <returns>The result code of the read.</returns>
    public int GetPosition(out JointTarget target)
    {
      target = new JointTarget();

      try
      {
        // Returns GetTarget's result code; 0 is returned after a handled exception.
        return GetPositionEx(Url, out target);
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException(this, "GetPosition", e);
      }

      return 0;
    }

    /// <summary>
    /// Internal wrapper class.
    /// </summary>
    /// <exception cref="GeneralException">An unknown error code has been returned.</exception>
    /// <exception cref="RapidDataFormatException">The data for the setting has not the expected format.</exception> 
    /// <exception cref="NotConnectedException">Not connected to the controller.</exception>
    /// <param name="target">The target postion and orientation.</param>
    /// <returns>The result code of the read.</returns>
    public int GetPosition2(out JointTarget target)
    {
      target = new JointTarget();

      try
      {
        // Uses the instance variant, which lays the axes out by unit type.
        return GetPositionEx2(Url, out target);
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException(this, "GetPosition", e);
      }

      return 0;
    }

    /// <summary>
    /// Internal wrapper class.
    /// </summary>
    /// <exception cref="GeneralException">An unknown error code has been returned.</exception>
    /// <exception cref="RapidDataFormatException">The data for the setting has not the expected format.</exception> 
    /// <exception cref="NotConnectedException">Not connected to the controller.</exception>
    /// <param name="mechUnitName">The name of the mech unit.</param>
    /// <param name="target">The target postion and orientation.</param>
    /// <param name="coordSystem">The reference coordinate system type.</param>
    /// <returns>True if the position could be read otherwise false.</returns>
    public static bool GetPosition(string mechUnitName, out RobTarget target, CoordinateSystemType coordSystem)
    {
      target = new RobTarget();

      try
      {
        return GetPositionEx(GetMechUnitUrl(mechUnitName), null, null, coordSystem, out target);
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException("MechUnit.cs", "GetPosition", e);
      }
      return false;
    }

    /// <summary>
    /// Internal wrapper class.
    /// </summary>
    /// <exception cref="GeneralException">An unknown error code has been returned.</exception>
    /// <exception cref="RapidDataFormatException">The data for the setting has not the expected format.</exception> 
    /// <exception cref="NotConnectedException">Not connected to the controller.</exception>
    /// <param name="mechUnitName">The name of the mech unit.</param>
    /// <param name="target">The target postion and orientation.</param>
    /// <param name="wObjName">The work object name.</param>
    /// <returns>True if the position could be read otherwise false.</returns>
    public static bool GetPosition(string mechUnitName, out RobTarget target, string wObjName)
    {
      target = new RobTarget();

      try
      {
        // Always uses the WorkObject coordinate system with the named work object.
        return GetPositionEx(GetMechUnitUrl(mechUnitName), null, wObjName, CoordinateSystemType.WorkObject, out target);
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException("MechUnit.cs", "GetPosition", e);
      }
      return false;
    }

    /// <summary>
    /// Internal wrapper class.
    /// </summary>
    /// <exception cref="GeneralException">An unknown error code has been returned.</exception>
    /// <exception cref="RapidDataFormatException">The data for the setting has not the expected format.</exception> 
    /// <exception cref="NotConnectedException">Not connected to the controller.</exception>
    /// <param name="mechUnitName">The name of the mech unit.</param>
    /// <param name="target">The target postion and orientation.</param>
    /// <returns>The result code of the read.</returns>
    public static int GetPosition(string mechUnitName, out JointTarget target)
    {
      target = new JointTarget();

      try
      {
        return GetPositionEx(GetMechUnitUrl(mechUnitName), out target);
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException("MechUnit.cs", "GetPosition", e);
      }
      return 0;
    }

    private static bool GetPositionEx(
      string url,
      string toolName,
      string wobjName,
      CoordinateSystemType coordSystem,
      out RobTarget target)
    {
      target = new RobTarget();

      try
      {
        string res = Str.Empty;

        StringBuilder args = new StringBuilder();

        switch (coordSystem)
        {
          case CoordinateSystemType.World:
            args.Append("World");
            break;

          case CoordinateSystemType.WorkObject:
            args.Append("Wobj");
            break;

          default:
            args.Append("Base");
            break;
        }

        args.Append(" ");

        if (toolName != null && toolName.Length > 0)
        {
          args.Append(toolName);
        }
        else
        {
          args.Append("<none>");
        }

        args.Append(" ");

        if (wobjName != null && wobjName.Length > 0)
        {
          args.Append(wobjName);
        }
        else
        {
          args.Append("<none>");
        }

        args.Append(" ");

        args.Append("false");

        // A negative read result returns false without raising an error.
        if (GetTarget(url, TargetString, args.ToString(), out res) < 0)
        {
          return false;
        }

        try
        {
          String[] joints;

          // With brackets removed, the reply needs at least 17 fields: 3 translation, 4
          // quaternion, 4 configuration and 6 external axis values. Fewer fields fail to parse and
          // are wrapped as RapidDataFormatException.
          res = res.Replace("[", Str.Empty);
          res = res.Replace("]", Str.Empty);
          joints = res.Split(',');

          target.Trans.X = (Single)Double.Parse(joints[0], MechUnit_nfi);
          target.Trans.Y = (Single)Double.Parse(joints[1], MechUnit_nfi);
          target.Trans.Z = (Single)Double.Parse(joints[2], MechUnit_nfi);
          target.Rot.Q1 = Double.Parse(joints[3], MechUnit_nfi);
          target.Rot.Q2 = Double.Parse(joints[4], MechUnit_nfi);
          target.Rot.Q3 = Double.Parse(joints[5], MechUnit_nfi);
          target.Rot.Q4 = Double.Parse(joints[6], MechUnit_nfi);
          target.Robconf.Cf1 = Int32.Parse(joints[7], MechUnit_nfi);
          target.Robconf.Cf4 = Int32.Parse(joints[8], MechUnit_nfi);
          target.Robconf.Cf6 = Int32.Parse(joints[9], MechUnit_nfi);
          target.Robconf.Cfx = Int32.Parse(joints[10], MechUnit_nfi);
          target.Extax.Eax_a = Single.Parse(joints[11], MechUnit_nfi);
          target.Extax.Eax_b = Single.Parse(joints[12], MechUnit_nfi);
          target.Extax.Eax_c = Single.Parse(joints[13], MechUnit_nfi);
          target.Extax.Eax_d = Single.Parse(joints[14], MechUnit_nfi);
          target.Extax.Eax_e = Single.Parse(joints[15], MechUnit_nfi);
          target.Extax.Eax_f = Single.Parse(joints[16], MechUnit_nfi);
        }
        catch (Exception e)
        {
          System.Text.StringBuilder message = new System.Text.StringBuilder("Unable to Parse data. The data '");
          message.Append(res);
          message.Append("' is not of type RobTarget'");

          throw new Controllers.RapidDomain.RapidDataFormatException(
                                                           message.ToString(),
                                                           "GetPositionEx",
                                                           "Dcl.motion/MechUnit.cs",
                                                           e.ToString());

        }
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException("MechUnit.cs", "GetPositionEx", e);
      }
      return true;
    }

    private static int GetPositionEx(string url, out JointTarget target)
    {
      target = new JointTarget();

      int hRes = 0;

      try
      {
        String joints = Str.Empty;

        // Only the value fields at even indices 0 to 12 are used, for six robot axes and then the
        // first external axis; the state fields at odd indices are skipped. A negative read result
        // is returned as it is, without raising.
        hRes = GetTarget(url, JointStringAlways, Str.Empty, out joints);
        if (hRes < 0)
        {
          return hRes;
        }

        try
        {
          String[] tjoints;

          joints = TrimJointValue(joints);
          tjoints = joints.Split(',');

          target.RobAx.Rax_1 = (Single)Double.Parse(tjoints[0], MechUnit_nfi);
          target.RobAx.Rax_2 = (Single)Double.Parse(tjoints[2], MechUnit_nfi);
          target.RobAx.Rax_3 = (Single)Double.Parse(tjoints[4], MechUnit_nfi);
          target.RobAx.Rax_4 = (Single)Double.Parse(tjoints[6], MechUnit_nfi);
          target.RobAx.Rax_5 = (Single)Double.Parse(tjoints[8], MechUnit_nfi);
          target.RobAx.Rax_6 = (Single)Double.Parse(tjoints[10], MechUnit_nfi);
          target.ExtAx.Eax_a = (Single)Double.Parse(tjoints[12], MechUnit_nfi);
        }
        catch (Exception e)
        {
          System.Text.StringBuilder message = new System.Text.StringBuilder("Unable to Parse data. The data '");
          message.Append(joints);
          message.Append("' is not of type JointTarget'");

          throw new Controllers.RapidDomain.RapidDataFormatException(
                                                           message.ToString(),
                                                           "PositiomFormat",
                                                           "Dcl.motion/MechUnit.cs",
                                                           e.ToString());
        }
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException("MechUnit.cs", "GetPositionEx", e);
      }

      return hRes;
    }

    private int GetPositionEx2(string url, out JointTarget target)
    {
      target = new JointTarget();

      int hRes = 0;

      try
      {
        String joints = Str.Empty;

        hRes = GetTarget(url, JointStringAlways, Str.Empty, out joints);
        if (hRes < 0)
        {
          return hRes;
        }

        try
        {
          String[] tjoints;

          joints = TrimJointValue(joints);
          tjoints = joints.Split(',');

          // For a Robot, the first six pairs fill the robot axes and the seventh fills Eax_a. For
          // any other unit type, the first six pairs fill external axes a to f and the seventh
          // fills Rax_1. Either way, at least 13 fields are needed.
          if (_mechUnitInfo.Type == MechanicalUnitType.Robot)
          {
            target.RobAx.Rax_1 = (Single)Double.Parse(tjoints[0], MechUnit_nfi);
            target.RobAx.Rax_2 = (Single)Double.Parse(tjoints[2], MechUnit_nfi);
            target.RobAx.Rax_3 = (Single)Double.Parse(tjoints[4], MechUnit_nfi);
            target.RobAx.Rax_4 = (Single)Double.Parse(tjoints[6], MechUnit_nfi);
            target.RobAx.Rax_5 = (Single)Double.Parse(tjoints[8], MechUnit_nfi);
            target.RobAx.Rax_6 = (Single)Double.Parse(tjoints[10], MechUnit_nfi);
            target.ExtAx.Eax_a = (Single)Double.Parse(tjoints[12], MechUnit_nfi);
          }
          else
          {
            target.ExtAx.Eax_a = (Single)Double.Parse(tjoints[0], MechUnit_nfi);
            target.ExtAx.Eax_b = (Single)Double.Parse(tjoints[2], MechUnit_nfi);
            target.ExtAx.Eax_c = (Single)Double.Parse(tjoints[4], MechUnit_nfi);
            target.ExtAx.Eax_d = (Single)Double.Parse(tjoints[6], MechUnit_nfi);
            target.ExtAx.Eax_e = (Single)Double.Parse(tjoints[8], MechUnit_nfi);
            target.ExtAx.Eax_f = (Single)Double.Parse(tjoints[10], MechUnit_nfi);
            target.RobAx.Rax_1 = (Single)Double.Parse(tjoints[12], MechUnit_nfi);
          }
        }
        catch (Exception e)
        {
          System.Text.StringBuilder message = new System.Text.StringBuilder("Unable to Parse data. The data '");
          message.Append(joints);
          message.Append("' is not of type JointTarget'");

          throw new Controllers.RapidDomain.RapidDataFormatException(
                                                           message.ToString(),
                                                           "PositiomFormat",
                                                           "Dcl.motion/MechUnit.cs",
                                                           e.ToString());
        }
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException("MechUnit.cs", "GetPositionEx", e);
      }

      return hRes;
    }

    /// <summary>
    /// Turns a GeneralException into its HResult, so callers test for a negative result instead of
    /// catching; any other exception goes to GenerateException.
    /// </summary>
    private static int GetTarget(string url, string Property, string args, out string target)
    {
      target = null;

      try
      {
        return Motion.CallCmdServer(url, Property, args, out target);
      }
      catch (GeneralException e)
      {
        return e.HResult;
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException("MechUnit.cs", "GetTarget", e);
      }

      // 0 is the fallback returned when the generic handler returns.
      return 0;
    }

    private MethodReadyEventArgs RunFineCalibration(Method method, MethodParameterCollection parameters)
    {
      bool res = true;
      try
      {
        // parameters[0] must hold an AxisInfoCollection. Each axis gets FineCalibrate with "-Axis
        // <index>" on its parent unit's Url. A failing axis is traced and clears the result, and
        // the loop goes on with the next axis.
        AxisInfoCollection axes = (AxisInfoCollection)parameters[0].Value;
        foreach (AxisInfo axis in axes)
        {
          StringBuilder axisArgs = new StringBuilder("-Axis ");
          axisArgs.Append(axis.Index.ToString());

          try
          {
            _cServer.Set(axis.Parent.Url, "FineCalibrate", axisArgs.ToString());
          }
          catch (GeneralException e)
          {
            res = false;
            int status = e.HResult;
            if (status == OperationRejectedCode)
            {
              ExceptionHelp.TraceUnhandledSystemExceptions(this, "RunFineCalibration", e);
            }
            else if (status == MasterRejectCode)
            {
              ExceptionHelp.TraceUnhandledSystemExceptions(this, "RunFineCalibration", e);
            }
            else if (status == NotConnectedCode)
            {
              ExceptionHelp.TraceUnhandledSystemExceptions(this, "RunFineCalibration", e);
            }
            else
            {
              ExceptionHelp.TraceUnhandledSystemExceptions(this, "RunFineCalibration", e);
            }
          }
          catch (Exception e)
          {
            res = false;
            //no need to recat
            ExceptionHelp.TraceUnhandledSystemExceptions(this, "RunFineCalibration", e);

          }
        }

        // Only when every request succeeded is each axis's status checked; any axis that is not
        // Calibrated makes the result false.
        if (res)
        {
          foreach (AxisInfo axis in axes)
          {
            if (Axis.GetAxisStatus(axis) != MechUnitStatus.Calibrated)
            {
              res = false;
              break;
            }
          }
        }
      }
      catch (GeneralException ex)
      {
        int status = ex.HResult;
        if (status == NotConnectedCode)
        {
          ExceptionHelp.ReThrowException(this, "RunFineCalibration", ex);
        }
        else
        {
          ExceptionHelp.GenerateException(this, "RunFineCalibration", ex);
        }
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException(this, "RunFineCalibration", e);
      }

      return new MethodReadyEventArgs(res);
    }

    private MethodReadyEventArgs RunCommutation(Method method, MethodParameterCollection parameters)
    {
      bool res = true;
      try
      {
        // Same loop, using the Commutate request. Afterwards only None or NotCommutated count as
        // failure, so an axis that is commutated but not yet calibrated passes.
        AxisInfoCollection axes = (AxisInfoCollection)parameters[0].Value;

        foreach (AxisInfo axis in axes)
        {
          StringBuilder axisArgs = new StringBuilder("-Axis ");
          axisArgs.Append(axis.Index.ToString());

          try
          {
            _cServer.Set(axis.Parent.Url, "Commutate", axisArgs.ToString());
          }
          catch (GeneralException e)
          {
            res = false;

            int status = e.HResult;
            if (status == OperationRejectedCode)
            {
              ExceptionHelp.TraceUnhandledSystemExceptions(this, "RunFineCalibration", e);
            }
            else if (status == MasterRejectCode)
            {
              ExceptionHelp.TraceUnhandledSystemExceptions(this, "RunFineCalibration", e);
            }
            else if (status == NotConnectedCode)
            {
              ExceptionHelp.TraceUnhandledSystemExceptions(this, "RunFineCalibration", e);
            }
            else
            {
              ExceptionHelp.TraceUnhandledSystemExceptions(this, "RunFineCalibration", e);
            }
          }
          catch (Exception e)
          {
            res = false;
            //no need to recat
            ExceptionHelp.TraceUnhandledSystemExceptions(this, "RunFineCalibration", e);
          }
        }

        if (res)
        {
          foreach (AxisInfo axis in axes)
          {
            MechUnitStatus status = Axis.GetAxisStatus(axis);

            if (status == MechUnitStatus.None || status == MechUnitStatus.NotCommutated)
            {
              res = false;
              break;
            }
          }
        }
      }
      catch (GeneralException ex)
      {
        int status = ex.HResult;
        if (status == NotConnectedCode)
        {
          ExceptionHelp.ReThrowException(this, "RunCommutation", ex);
        }
        else
        {
          ExceptionHelp.GenerateException(this, "RunCommutation", ex);
        }
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException(this, "RunCommutation", e);
      }

      return new MethodReadyEventArgs(res);
    }

    private MethodReadyEventArgs RunRevCountersCalibration(Method method, MethodParameterCollection parameters)
    {
      bool res = true;
      try
      {
        // Sends Syncronize for each axis; success needs every axis to be Calibrated afterwards.
        AxisInfoCollection axes = (AxisInfoCollection)parameters[0].Value;

        foreach (AxisInfo axis in axes)
        {
          StringBuilder axisArgs = new StringBuilder("-Axis ");
          axisArgs.Append(axis.Index.ToString());

          try
          {
            _cServer.Set(axis.Parent.Url, "Syncronize", axisArgs.ToString());
          }
          catch (GeneralException e)
          {
            res = false;
            int status = e.HResult;
            if (status == OperationRejectedCode)
            {
              ExceptionHelp.TraceUnhandledSystemExceptions(this, "RunRevCountersCalibration", e);
            }
            else if (status == NotConnectedCode)
            {
              ExceptionHelp.TraceUnhandledSystemExceptions(this, "RunRevCountersCalibration", e);
            }
            else
            {
              ExceptionHelp.TraceUnhandledSystemExceptions(this, "RunRevCountersCalibration", e);
            }
          }
          catch (Exception e)
          {
            res = false;
            //no need to recat
            ExceptionHelp.TraceUnhandledSystemExceptions(this, "RunRevCountersCalibration", e);
          }
        }

        if (res)
        {
          foreach (AxisInfo tmpAxis in axes)
          {
            if (Axis.GetAxisStatus(tmpAxis) != MechUnitStatus.Calibrated)
            {
              res = false;
              break;
            }
          }
        }
      }
      catch (GeneralException ex)
      {
        int status = ex.HResult;

        if (status == NotConnectedCode)
        {
          ExceptionHelp.ReThrowException(this, "RunFineCalibration", ex);
        }
        else
        {
          ExceptionHelp.GenerateException(this, "RunFineCalibration", ex);
        }
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException(this, "RunFineCalibration", e);
      }

      return new MethodReadyEventArgs(res);
    }

    private MethodReadyEventArgs CalibrateMasterRobotBase
      (Method method, MethodParameterCollection parameters)
    {
      MethodReadyEventArgs res = null;

      try
      {
        // Every RobTarget parameter, in collection order, adds its translation, rotation and
        // configuration as one formatted value and is counted. The request is "-Method BaseFrame
        // -Reference <TipX>,<TipY>,<TipZ> -Points <count> ROBOT" followed by the points; with the
        // six points defined in FrameDefinitionMethods the count is 6.
        System.Text.StringBuilder posArgs = new
          System.Text.StringBuilder();
        int points = 0;
        foreach (MethodParameter param in parameters)
        {
          if (param.Type == RapidDataType.RobTarget)
          {
            points++;
            posArgs.Append(" ");

            RobTarget rt = (RobTarget)param.Value;

            string values =
              RapidDataConverter.CreateValues(
                rt.Trans.ToString(),
                rt.Rot.ToString(),
                rt.Robconf.ToString());

            posArgs.Append(RapidDataConverter.FormatDataString(values));
          }
        }

        {
          System.Text.StringBuilder args = new System.Text.StringBuilder("-Method BaseFrame");

          args.Append(" -Reference ");

          args.Append(parameters.GetParamItem("TipX").Value.ToString());
          args.Append(",");
          args.Append(parameters.GetParamItem("TipY").Value.ToString());
          args.Append(",");
          args.Append(parameters.GetParamItem("TipZ").Value.ToString());
          args.Append(" ");

          args.Append(" -Points ");
          args.Append(points.ToString());
          args.Append(" ROBOT ");
          args.Append(posArgs.ToString());

          res = CallBaseFrameDefinition(args.ToString());
        }
      }
      catch (GeneralException ex)
      {
        int hRes = ex.HResult;

        // MechUnitNotCalibratedCode and NotConnectedCode are passed on unchanged; any other code
        // is generated again.
        if ((hRes == MechUnitNotCalibratedCode) ||
            (hRes == NotConnectedCode))
        {
          ExceptionHelp.ReThrowException(this, "CalibrateMasterRobotBase", ex);
        }
        else
        {
          ExceptionHelp.GenerateException(this, "CalibrateMasterRobotBase", ex);
        }
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException(this, "CalibrateMasterRobotBase", e);
      }

      return res;
    }

    private MethodReadyEventArgs CalibrateMasterRobotBaseRelative(Method method, MethodParameterCollection parameters)
    {

      MethodReadyEventArgs res = null;

      try
      {
        System.Text.StringBuilder posArgs = new System.Text.StringBuilder();
        // NumPoints sets how many entries are read from both lists, index by index, so it must not
        // exceed either list's length. Zero points or a missing list is logged, and a failed
        // result is returned without calling the controller.
        int numPoints = (int)parameters.GetParamItem("NumPoints").Value;
        MethodParameterCollection measuredPoints = (MethodParameterCollection)parameters.GetParamItem("Points").Value;
        MethodParameterCollection relativePoints = (MethodParameterCollection)parameters.GetParamItem("RelativePoints").Value;
        if ((numPoints == 0) || (measuredPoints == null) || (relativePoints == null))
        {
          DclConsole.WriteLine("[Dcl.MechUnit] Error: There are no points and/or relative points to calculate the base frame in MRS");
          return new MethodReadyEventArgs(null, false);
        }

        for (var registerPoint = 0; registerPoint < numPoints; registerPoint++)
        {
          RobTarget measuredPoint = (RobTarget)measuredPoints[registerPoint].Value;
          RobTarget relativePoint = (RobTarget)relativePoints[registerPoint].Value;

          posArgs.Append(" ");
          // Each entry sends the relative point's translation and rotation first, then the
          // measured point's translation, rotation and configuration.
          string values = RapidDataConverter.CreateValues(
                                                    relativePoint.Trans.ToString(),
                                                    relativePoint.Rot.ToString(),
                                                    measuredPoint.Trans.ToString(),
                                                    measuredPoint.Rot.ToString(),
                                                    measuredPoint.Robconf.ToString());

          posArgs.Append(RapidDataConverter.FormatDataString(values));
        }

        // The request is "-Method BaseFrameMoving -Points <n> ROBOT2" followed by the point pairs.
        System.Text.StringBuilder args = new System.Text.StringBuilder("-Method BaseFrameMoving");
        args.Append(" -Points ");
        args.Append(numPoints.ToString());
        args.Append(" ROBOT2 ");
        args.Append(posArgs.ToString());

        res = CallBaseFrameDefinition(args.ToString());
      }
      catch (GeneralException ex)
      {
        int hRes = ex.HResult;

        if ((hRes == CalibrationError1Code) ||
            (hRes == CalibrationError2Code) ||
            (hRes == CalibrationError3Code) ||
            (hRes == NotConnectedCode))
        {
          ExceptionHelp.ReThrowException(this, "CalibrateMasterRobotBaseRelative", ex);
        }
        else
        {
          ExceptionHelp.GenerateException(this, "CalibrateMasterRobotBaseRelative", ex);
        }
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException(this, "CalibrateMasterRobotBaseRelative", e);
      }

      return res;
    }

    private MethodReadyEventArgs CalibrateRobotAxisRot(Method method, MethodParameterCollection parameters)
    {
      MethodReadyEventArgs res = null;

      try
      {
        System.Text.StringBuilder posArgs = new System.Text.StringBuilder();
        // For each RobTarget, the external axis value is chosen by the logical axis of AxisNo,
        // which is asked from the controller once per point. Logical axes 1 and 7 take Eax_a and 2
        // and 8 take Eax_b, up to 6 and 12 taking Eax_f; any other value, including -1, throws.
        // Example: logical axis 8 selects Eax_b.
        MethodParameter axis = parameters.GetParamItem("AxisNo");
        int points = 0;

        foreach (MethodParameter param in parameters)
        {
          if (param.Type == RapidDataType.RobTarget)
          {
            points++;
            posArgs.Append(" ");

            double val = 0.0;

            RobTarget rt = (RobTarget)param.Value;
            switch (GetLogicalAxis((int)axis.Value))
            {
              case 1:
              case 7:
                val = rt.Extax.Eax_a;
                break;

              case 2:
              case 8:
                val = rt.Extax.Eax_b;
                break;

              case 3:
              case 9:
                val = rt.Extax.Eax_c;
                break;

              case 4:
              case 10:
                val = rt.Extax.Eax_d;
                break;

              case 5:
              case 11:
                val = rt.Extax.Eax_e;
                break;

              case 6:
              case 12:
                val = rt.Extax.Eax_f;
                break;

              default:
                throw new ArgumentOutOfRangeException("[CalibrateRobotAxisRot], Logical axis returns -1");
            }

            string values =
              RapidDataConverter.CreateValues(
                rt.Trans.ToString(),
                rt.Rot.ToString(),
                val.ToString("G9")
                );

            posArgs.Append(RapidDataConverter.FormatDataString(values));
          }
        }

        {
          // The request is "-Method RobotAxisRot2 -Tolerance <t> -Axis <n> -Points <count>
          // SINGLE2" followed by the points.
          System.Text.StringBuilder args = new System.Text.StringBuilder("-Method RobotAxisRot2");
          args.Append(" -Tolerance ");
          args.Append(_tolerance.ToString(MechUnit_nfi));
          args.Append(" -Axis ");

          // The RAPID method starts with axis 0 and counts up, ROBAPI will start with 1
          if (axis != null)
          {
            // Example: AxisNo 3 is sent as -Axis 2, while 0 stays 0.
            int id = (int)axis.Value;

            if (id > 0)
            {
              id--;
            }

            args.Append(id);
          }
          args.Append(" -Points ");

          args.Append(points.ToString());

          args.Append(" SINGLE2 ");
          args.Append(posArgs.ToString());

          res = CallBaseFrameDefinition(args.ToString());
        }
      }
      catch (GeneralException ex)
      {
        int hRes = ex.HResult;

        if ((hRes == CalibrationError1Code) ||
            (hRes == CalibrationError2Code) ||
            (hRes == CalibrationError3Code) ||
            (hRes == CalibrationError4Code) ||
            (hRes == NotConnectedCode))
        {
          ExceptionHelp.ReThrowException(this, "CalibrateRobotAxisRot", ex);
        }
        else
        {
          ExceptionHelp.GenerateException(this, "CalibrateRobotAxisRot", ex);
        }
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException(this, "CalibrateRobotAxisRot", e);
      }

      return res;
    }

    private MethodReadyEventArgs CalibrateSingleTrack(Method method, MethodParameterCollection parameters)
    {
      MethodReadyEventArgs res = null;

      try
      {
        // Each RobTarget adds its translation, rotation and first external axis value. The request
        // is "-Method SingleTrack -Points <count> SINGLE" followed by the points.
        System.Text.StringBuilder posArgs = new System.Text.StringBuilder();
        int points = 0;

        foreach (MethodParameter param in parameters)
        {
          if (param.Type == RapidDataType.RobTarget)
          {
            points++;
            posArgs.Append(" ");

            RobTarget rt = (RobTarget)param.Value;

            string values =
              RapidDataConverter.CreateValues(
                rt.Trans.ToString(),
                rt.Rot.ToString(),
                rt.Extax.Eax_a.ToString("G9")
                );

            posArgs.Append(RapidDataConverter.FormatDataString(values));
          }
        }

        System.Text.StringBuilder args = new System.Text.StringBuilder("-Method SingleTrack");
        args.Append(" -Points ");

        args.Append(points.ToString());

        args.Append(" SINGLE ");
        args.Append(posArgs.ToString());

        res = CallBaseFrameDefinition(args.ToString());
      }
      catch (GeneralException ex)
      {
        int hRes = ex.HResult;

        if ((hRes == CalibrationError1Code) ||
          (hRes == BaseFrameCalibrationErrorCode) ||
          (hRes == BaseFrameCalibrationError2Code) ||
          (hRes == NotConnectedCode))
        {
          ExceptionHelp.ReThrowException(this, "CalibrateSingleTrack", ex);
        }
        else
        {
          ExceptionHelp.GenerateException(this, "CalibrateSingleTrack", ex);
        }
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException(this, "CalibrateSingleTrack", e);
      }

      return res;
    }

    /// <summary>
    /// Only ExtJoint units read a logical axis, from the JOINT entry named after the unit. Every
    /// other type, or a failed read, which is traced and not raised, gives -1.
    /// </summary>
    private int GetLogicalAxis()
    {
      int logicalAxis = -1;

      try
      {
        string str;
        if (MechUnitInfo.Type == MechanicalUnitType.ExtJoint)
        {
          str = Str.Empty;
          DclCfg.ReadData(ControllerUrl + "/CONFIG/MOC/JOINT/" + MechUnitInfo.Name + "/logical_axis", out str);
          logicalAxis = Int32.Parse(str);
        }
      }
      catch (Exception ex)
      {
        ExceptionHelp.TraceUnhandledSystemExceptions(this, "GetLogicalAxis", ex);
      }
      return logicalAxis;
    }

    private MethodReadyEventArgs CalibrateSingleUserLin(Method method, MethodParameterCollection parameters)
    {
      MethodReadyEventArgs res = null;

      try
      {
        System.Text.StringBuilder posArgs = new System.Text.StringBuilder();
        int logicalAxis = GetLogicalAxis();
        string s = String.Empty;

        int points = 0;

        foreach (MethodParameter param in parameters)
        {
          if (param.Type == RapidDataType.RobTarget)
          {
            points++;
            posArgs.Append(" ");

            RobTarget rt = (RobTarget)param.Value;

            // Logical axes 7 to 12 select Eax_a to Eax_f. Any other value, including -1, sends the
            // fixed 9e9f value formatted with G9 in place of an axis value.
            switch (logicalAxis)
            {
              case 7:
                s = rt.Extax.Eax_a.ToString("G9");
                break;
              case 8:
                s = rt.Extax.Eax_b.ToString("G9");
                break;
              case 9:
                s = rt.Extax.Eax_c.ToString("G9");
                break;
              case 10:
                s = rt.Extax.Eax_d.ToString("G9");
                break;
              case 11:
                s = rt.Extax.Eax_e.ToString("G9");
                break;
              case 12:
                s = rt.Extax.Eax_f.ToString("G9");
                break;

              default:
                s = 9e9f.ToString("G9");
                break;
            }

            string values =
              RapidDataConverter.CreateValues(
                rt.Trans.ToString(),
                rt.Rot.ToString(),
                s
                );

            posArgs.Append(RapidDataConverter.FormatDataString(values));
          }
        }

        // The request is "-Method SingleUserLin -Tolerance <t> -Points <count> SINGLE" followed by
        // the points; the logical axis was read once, before the loop.
        System.Text.StringBuilder args = new System.Text.StringBuilder("-Method SingleUserLin");
        args.Append(" -Tolerance ");
        args.Append(_tolerance.ToString(MechUnit_nfi));
        args.Append(" -Points ");

        args.Append(points.ToString());

        args.Append(" SINGLE ");
        args.Append(posArgs.ToString());

        res = CallBaseFrameDefinition(args.ToString());
      }
      catch (GeneralException ex)
      {
        int hRes = ex.HResult;

        if ((hRes == CalibrationError1Code) ||
          (hRes == CalibrationError2Code) ||
          (hRes == NotConnectedCode))
        {
          ExceptionHelp.ReThrowException(this, "CalibrateSingleUserLin", ex);
        }
        else
        {
          ExceptionHelp.GenerateException(this, "CalibrateSingleUserLin", ex);
        }
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException(this, "CalibrateSingleUserLin", e);
      }

      return res;
    }

    private MethodReadyEventArgs CalibrateRotExtCtrlZdef(Method method, MethodParameterCollection parameters)
    {
      MethodReadyEventArgs res = null;

      try
      {
        System.Text.StringBuilder posArgs = new System.Text.StringBuilder();
        System.Text.StringBuilder zdef = new System.Text.StringBuilder();
        int points = 0;

        foreach (MethodParameter param in parameters)
        {
          if (param.Type == RapidDataType.RobTarget)
          {
            // The parameter named ElongZ is formatted with "0" as its axis value into the ZDEF
            // part and is not counted. Every other RobTarget goes into the SINGLE part with its
            // Eax_a and is counted, so with the four points plus ElongZ from
            // FrameDefinitionMethods, -Points is 4.
            RobTarget rt = (RobTarget)param.Value;
            string values;

            if (param.Name == "ElongZ")
            {
              values =
                RapidDataConverter.CreateValues(
                  rt.Trans.ToString(),
                  rt.Rot.ToString(),
                  "0"
                  );

              zdef.Append(RapidDataConverter.FormatDataString(values));
            }
            else
            {
              points++;
              posArgs.Append(" ");

              values =
                RapidDataConverter.CreateValues(
                  rt.Trans.ToString(),
                  rt.Rot.ToString(),
                  rt.Extax.Eax_a.ToString("G9")
                  );

              posArgs.Append(RapidDataConverter.FormatDataString(values));
            }
          }
        }

        // The request is "-Method RotExtCtrlZdef -Tolerance <t> -Points <count> ZDEF <point>
        // SINGLE" followed by the counted points.
        System.Text.StringBuilder args = new System.Text.StringBuilder("-Method RotExtCtrlZdef");
        args.Append(" -Tolerance ");
        args.Append(_tolerance.ToString(MechUnit_nfi));
        args.Append(" -Points ");

        args.Append(points.ToString());

        args.Append(" ZDEF ");

        args.Append(zdef.ToString());
        args.Append(" SINGLE ");
        args.Append(posArgs.ToString());

        res = CallBaseFrameDefinition(args.ToString());
      }
      catch (GeneralException ex)
      {
        int hRes = ex.HResult;

        if ((hRes == CalibrationError1Code) ||
            (hRes == CalibrationError2Code) ||
          (hRes == CalibrationError4Code) ||
          (hRes == MechUnitNotCalibratedCode) ||
          (hRes == NotConnectedCode))
        {
          ExceptionHelp.ReThrowException(this, "CalibrateRotExtCtrlZdef", ex);
        }
        else
        {
          ExceptionHelp.GenerateException(this, "CalibrateRotExtCtrlZdef", ex);
        }
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException(this, "CalibrateRotExtCtrlZdef", e);
      }

      return res;
    }

    private MethodReadyEventArgs CalibrateExternalRobotNomBase(Method method, MethodParameterCollection parameters)
    {
      MethodReadyEventArgs res = null;

      try
      {
        // Same point format as CalibrateSingleTrack, sent with "-Method ExternalRobotNomBaseNew";
        // with the three Orbit points, -Points is 3.
        System.Text.StringBuilder posArgs = new System.Text.StringBuilder();
        int points = 0;

        foreach (MethodParameter param in parameters)
        {
          if (param.Type == RapidDataType.RobTarget)
          {
            points++;
            posArgs.Append(" ");

            RobTarget rt = (RobTarget)param.Value;

            string values =
              RapidDataConverter.CreateValues(
                rt.Trans.ToString(),
                rt.Rot.ToString(),
                rt.Extax.Eax_a.ToString("G9")
                );

            posArgs.Append(RapidDataConverter.FormatDataString(values));
          }
        }

        System.Text.StringBuilder args = new System.Text.StringBuilder("-Method ExternalRobotNomBaseNew");
        args.Append(" -Points ");

        args.Append(points.ToString());

        args.Append(" SINGLE ");
        args.Append(posArgs.ToString());

        res = CallBaseFrameDefinition(args.ToString());
      }
      catch (GeneralException ex)
      {
        int hRes = ex.HResult;

        if ((hRes == CalibrationError1Code) ||
          (hRes == CalibrationError2Code) ||
          (hRes == CalibrationError4Code) ||
          (hRes == MechUnitNotCalibratedCode) ||
          (hRes == NotConnectedCode))
        {
          ExceptionHelp.ReThrowException(this, "CalibrateExternalRobotNomBase", ex);
        }
        else
        {
          ExceptionHelp.GenerateException(this, "CalibrateExternalRobotNomBase", ex);
        }
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException(this, "CalibrateExternalRobotNomBase", e);
      }

      return res;
    }

    private MethodReadyEventArgs CallBaseFrameDefinition(string args)
    {
      // Starts as a failed result with an empty payload. Sends the arguments as the Calib property
      // and expects ten comma-separated fields, optionally wrapped in < and >: x, y, z, q1 to q4,
      // then max, min and mean error. A wrong count is only logged, and fewer fields then fail
      // while parsing.
      MethodReadyEventArgs res = new MethodReadyEventArgs(String.Empty, false);

      try
      {
        string str = Str.Empty;
        _cServer.Get(Url, "Calib", args, out str);

        String[] pose = str.Split(',');

        if (pose.Length != 10)
        {
          DclConsole.WriteLine("[Dcl.MechUnit] Error in result value when calling IRBRobotCalibration. Expected '<x,y,z,q1,q2,q2,q4,maxerror,minerror,meanerror>' and received '{0}'", str);
        }

        // The < and > are stripped from the first and last fields. Example:
        // "<1,2,3,1,0,0,0,0.4,0.1,0.2>" gives translation (1,2,3), rotation (1,0,0,0) and a
        // maxError of "0.4".
        if (pose[0].StartsWith("<"))
        {
          pose[0] = pose[0].Substring(1);
        }

        if (pose[pose.Length - 1].EndsWith(">"))
        {
          pose[pose.Length - 1] = pose[pose.Length - 1].Substring(0, pose[pose.Length - 1].Length - 1);
        }

        Pose p = new Pose();
        p.Trans.X = Single.Parse(pose[0], NumberStyles.Float, MechUnit_nfi);
        p.Trans.Y = Single.Parse(pose[1], NumberStyles.Float, MechUnit_nfi);
        p.Trans.Z = Single.Parse(pose[2], NumberStyles.Float, MechUnit_nfi);
        p.Rot.Q1 = Double.Parse(pose[3], NumberStyles.Float, MechUnit_nfi);
        p.Rot.Q2 = Double.Parse(pose[4], NumberStyles.Float, MechUnit_nfi);
        p.Rot.Q3 = Double.Parse(pose[5], NumberStyles.Float, MechUnit_nfi);
        p.Rot.Q4 = Double.Parse(pose[6], NumberStyles.Float, MechUnit_nfi);

        MethodParameterCollection methodParams = new MethodParameterCollection();
        methodParams.Add(new MethodParameter("pose", RapidDataType.Pose, p));
        // The three error values are kept as the reply's text rather than parsed into numbers.
        methodParams.Add(new MethodParameter("maxError", RapidDataType.Num, pose[7]));
        methodParams.Add(new MethodParameter("minError", RapidDataType.Num, pose[8]));
        methodParams.Add(new MethodParameter("meanError", RapidDataType.Num, pose[9]));
        res = new MethodReadyEventArgs(methodParams, true);
      }
      catch (GeneralException e)
      {
        ExceptionHelp.ReThrowException(this, "CallBaseFrameDefinition", e);
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException(this, "CallBaseFrameDefinition", e);
      }

      return res;
    }

    private void CommitBaseFrameDefinition(Method method, MethodReadyEventArgs me)
    {
      try
      {
        // Takes the first Pose-typed entry from the run result, or a new Pose if there is none,
        // and formats it. The first and last characters of the formatted text are dropped, and it
        // is written as "-Pose <...>" to BaseFrame. GeneralExceptions are only traced here, not
        // raised.
        MethodParameterCollection parameters = (MethodParameterCollection)me.Result;
        Pose p = new Pose();
        foreach (MethodParameter param in parameters)
        {
          if (param.Type == RapidDataType.Pose)
          {
            p = (Pose)param.Value;
            break;
          }
        }

        StringBuilder args = new StringBuilder();
        args.Append("-Pose ");

        string tmp = RapidDataConverter.FormatDataString(p.ToString());
        args.Append(tmp.Substring(1, tmp.Length - 2));
        _cServer.Set(Url, "BaseFrame", args.ToString());
      }
      catch (GeneralException ex)
      {
        ExceptionHelp.TraceHandledSystemExceptions(this, "CommitBaseFrameDefinition", ex);
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException(this, "CommitBaseFrameDefinition", e);
      }
    }

    private void CommitAxisPoseDefinition(Method method, MethodReadyEventArgs me)
    {
      try
      {
        MethodParameterCollection parameters = (MethodParameterCollection)me.Result;
        Pose p = new Pose();
        foreach (MethodParameter param in parameters)
        {
          if (param.Type == RapidDataType.Pose)
          {
            p = (Pose)param.Value;
            break;
          }
        }

        StringBuilder args = new StringBuilder();
        args.Append("-Axis ");
        // AxisNo minus one is sent as -Axis, matching the 0-based axis that CalibrateRobotAxisRot
        // sent; the pose is extracted as in CommitBaseFrameDefinition and written to AxisPose.
        MethodParameter axis = method.Parameters.GetParamItem("AxisNo");
        args.Append((int)axis.Value - 1);
        args.Append(" -Pose ");


        string tmp = RapidDataConverter.FormatDataString(p.ToString());
        args.Append(tmp.Substring(1, tmp.Length - 2));
        _cServer.Set(Url, "AxisPose", args.ToString());
      }
      catch (GeneralException ex)
      {
        ExceptionHelp.TraceHandledSystemExceptions(this, "CommitAxisPoseDefinition", ex);
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException(this, "CommitAxisPoseDefinition", e);
      }
    }

    /// <summary>
    /// Reads the calibration information of the mech unit.
    /// </summary>
    /// <exception cref="GeneralException">An unknown error code has been returned.</exception>
    /// <exception cref="NotConnectedException">Not connected to the controller.</exception>
    /// <returns>The calibration information of the mech unit.</returns>
    private RobCalibrationInfo GetCalibrationInfo()
    {
      try
      {
        string calibrationInfo;

        // Read fresh on every call and parsed by UnpackCalibrationData; an empty
        // RobCalibrationInfo is returned after a handled exception.
        Motion.CallCmdServer(Url, "CalibrationInfo", Str.Empty, out calibrationInfo);
        return UnpackCalibrationData(calibrationInfo);
      }
      catch (GeneralException ex)
      {
        ExceptionHelp.ReThrowException(this, "GetCalibrationInfo", ex);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(this, "GetCalibrationInfo", ex);
      }
      return new RobCalibrationInfo();
    }

    private RobCalibrationInfo UnpackCalibrationData(string res)
    {
      RobCalibrationInfo rtn = new RobCalibrationInfo();
      try
      {
        //Removing \t from the string, since REGEXP(\s) is removing chars that it needs for matching
        var tmp = string.Join("", Regex.Split(res, @"(?:\t)"));

        // The text is split at every '-', so data[1] onward are option texts with their values.
        // Only when data[1], lower-cased, equals "usew 1 " (trailing space included) is the new
        // window type chosen and the detailed parse done; anything else marks the old type and
        // stops.
        var data = Regex.Split(tmp, @"(?:-)");
        if (data[1].ToLower() == "usew 1 ")
        {
          rtn.RobCalibrationData.UseCalibrationWindowType = RobCalibrationWindowType.RobCalibrationWindowType_New;
          // Values are taken at fixed character offsets into data[2], data[3] and data[4]; the
          // value from data[3] gives the number of joint items.
          rtn.RobCalibrationData.NoActiveJoints = Int32.Parse(data[2].Substring(5));
          rtn.RobCalibrationData.CalibrationMethodUsed = data[4].Substring(7);

          int ind = 0;
          int noElts = Int32.Parse(data[3].Substring(6));
          rtn.RobCalibJointItems = new RobCalibrationJointItem[noElts];

          // Joint items follow from data[5], in groups of four. Example: a count of 2 reads groups
          // starting at 5 and 9, that is data[5] to data[12]. A group whose text does not begin
          // with "show" is skipped; later items then fill earlier slots, which leaves null slots
          // at the end of the array.
          int len = 4;
          var start = 5;
          int noOfDataItems = noElts * len + start;

          for (int i = start; i < noOfDataItems; i += len)
          {
            var show = data[i].Substring(0, 4);
            if (show.Equals("show"))
            {
              rtn.RobCalibJointItems[ind] = new RobCalibrationJointItem();
              // ShowAxis is true only when the value is 1.
              rtn.RobCalibJointItems[ind].ShowAxis = Int32.Parse(data[i].Substring(5)) == 1;
              rtn.RobCalibJointItems[ind].JointName = data[i + 1].Substring(5);
              rtn.RobCalibJointItems[ind].FactoryCalibrationMethod = data[i + 2].Substring(6);
              rtn.RobCalibJointItems[ind].CurrentCalibrationMethod = data[i + 3].Substring(6);
              ind++;
            }
          }
        }
        else
        {
          rtn.RobCalibrationData.UseCalibrationWindowType = RobCalibrationWindowType.RobCalibrationWindowType_Old;
        }
      }
      catch (IndexOutOfRangeException e)
      {
        // A reply with too few parts raises IndexOutOfRangeException, which is passed on through
        // ReThrowException.
        ExceptionHelp.ReThrowException(this, "UnpackCalibrationdata", e);
      }
      catch (GeneralException ex)
      {
        ExceptionHelp.ReThrowException(this, "UnpackCalibrationdata", ex);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(this, "UnpackCalibrationdata", ex);
      }
      return rtn;
    }
    /// <summary>
    /// Holds the last use_lead_through value read by EnableLeadThroughMenuItem.
    /// </summary>
    private string _enableLeadThroughMenu;
    /// <summary>
    /// Reads use_lead_through from the JOINT entry named "&lt;unit&gt;_1"; any non-empty value,
    /// whatever it says, enables the item. Errors are handled here: false is returned, with the
    /// message in errorMSG.
    /// </summary>
    internal bool EnableLeadThroughMenuItem(string mechUnitName, out string errorMSG)
    {
      errorMSG = String.Empty;
      bool rtn = false;
      try 
      {
        string url = ControllerUrl + String.Format("/CONFIG/MOC/JOINT/{0}_1/use_lead_through", mechUnitName);
       
        DclCfg.ReadData(url, out _enableLeadThroughMenu);
        rtn = !String.IsNullOrEmpty(_enableLeadThroughMenu);

      }
      catch (Exception ex) 
      { 
        ExceptionHelp.HandleException(this, "EnableLeadThroughMenu", ex);
        errorMSG = ex.Message;
      }
      return rtn;
      }
    /// <summary>
    /// Holds the last status text, or error message, returned by LeadThroughStatus.
    /// </summary>
    private string _leadThroughStatus;

    internal string LeadThroughStatus(string mechUnitName)
    {
      // Returns the ComplianceLeadThrough reply for the named unit; on failure, the exception
      // message is returned in its place.
      _leadThroughStatus = String.Empty;
      try 
      { 
        string url = ControllerUrl + String.Format("/MOTIONSYSTEM/MECHUNITS/{0}", mechUnitName);
        _cServer.Get(url, "ComplianceLeadThrough", String.Empty, out _leadThroughStatus);

      }
      catch (Exception ex) 
      { 
        ExceptionHelp.HandleException("Controller.cs", "LeadThroughStatus", ex);
        _leadThroughStatus = ex.Message;
      }
      return _leadThroughStatus;
    }

    internal bool DeactivateLeadThrough(string mechUnitName, out string errorMSG)
    {
      bool rtn = false;
      errorMSG = String.Empty;
      try
      {
        // Sends "-activate 0" to the named unit. The result is true only when Set returns without
        // an exception; otherwise the message is placed in errorMSG.
        string args = "-activate 0";
        string url = ControllerUrl + String.Format("/MOTIONSYSTEM/MECHUNITS/{0}", mechUnitName );
        _cServer.Set(url, "ComplianceLeadThrough", args);
       

        rtn = true;
      }
      catch (Exception ex)
      {
        ExceptionHelp.HandleException("Controller.cs", "DeactivateLeadThrough", ex);
        errorMSG = ex.Message;
      }
      return rtn;
    }
    
    
    internal bool ActivateLeadThrough(string mechUnitName, out string errorMSG)
    {
      errorMSG = String.Empty;
      bool rtn = false;
      try 
      {
        // Sends the fixed activation arguments as they stand; the result and error reporting match
        // DeactivateLeadThrough.
        string args = "-activate 1 -cartesian 0 -softness 1,1,1,1,1,1,1,";

        string url = ControllerUrl + String.Format("/MOTIONSYSTEM/MECHUNITS/{0}", mechUnitName);
        _cServer.Set(url, "ComplianceLeadThrough", args);
        rtn = true;

      }
      catch (Exception ex) 
      { 
        ExceptionHelp.HandleException("Controller.cs", "ActivateLeadThrough", ex);
        errorMSG = ex.Message;
      }
      return rtn;
    }



    #region IDisposable Members

    /// <summary>
    /// Forwards to the base class Dispose(); this class's own cleanup is in the Dispose(bool)
    /// override above.
    /// </summary>
    void IDisposable.Dispose()
    {
      base.Dispose();
    }

    #endregion
  }
}
