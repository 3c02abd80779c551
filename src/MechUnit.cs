using System;
using System.Collections;
using System.IO;

using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DRAVEVIO.Robotics.Dcl.Rapid;

namespace DRAVEVIO.Robotics.Dcl.Motion
{
  /// <summary>
  /// Represents a mechanical unit
  /// </summary>
  public class MechUnit : DclBase, IDisposable
  {
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="mechInfo">MechUnitInfo</param> 
    public MechUnit(MechUnitInfo mechInfo)
    {
      // Instances with the same MechUnitInfo.Name share one MechUnitEx held in the static
      // _mechUnits table. That backend carries a count of the wrappers using it. The first wrapper
      // creates the backend and every later one only increments the count. For example, three
      // wrappers for the same unit give a count of 3, and the backend is disposed only when the
      // third of them is disposed.
      try
      {
        // Each wrapper has its own lock object, so it guards only this wrapper's subscription flag
        // and handler chain. It does not guard the shared table or the shared backend.
        _lockObject = new object();

        // The static constructor already creates the table, so this only runs if the field has
        // been cleared in between.
        if(_mechUnits == null)
        {
          _mechUnits = new Hashtable();
        }

        // The name is the only key, and a second MechUnitInfo with the same name reuses the first
        // backend as it is. The check and the add are locked on the table, as is the release in
        // Dispose, so two wrappers for a new name share one backend.
        lock(_mechUnits)
        {
          if(_mechUnits.Contains(mechInfo.Name))
          {
            _mechUnitEx = (MechUnitEx)_mechUnits[mechInfo.Name];
            _mechUnitEx.IncreaseNumberOfInstances();
          }
          else
          {
            _mechUnitEx = new MechUnitEx(mechInfo);
            _mechUnits.Add(mechInfo.Name, _mechUnitEx);
          }
        }
      }
      catch(System.Exception exc)
      {
        // A failure here can leave _mechUnitEx null, and then the other members of this wrapper
        // fail when they use it.
        ExceptionHelp.GenerateException(this, "MechUnit", exc);
      }
    }

    #region Destructor
    /// <summary>
    /// Disposes this instance.
    /// </summary>
    /// <param name="disposing">Specifies whether managed resources should be disposed.</param>
    protected override void Dispose(bool disposing)
    {
      // Teardown order matters here. First this wrapper unsubscribes from the shared backend, so
      // the backend no longer calls into a disposed object. Then the shared count is decremented.
      // Only the wrapper that brings the count to zero or below disposes the backend and removes
      // it from the table. An exception is only handled, never passed on, so Dispose does not
      // throw to the caller.
      try
      {
        if (!IsDisposed)
        {
          if (disposing)
          {
            string name;

            if(_bMechUnitExSubscribe)
            {
              lock(_lockObject)
              {
                _mechUnitEx.MechUnitDataChanged -= new MechUnitDataEventHandlerEx(On_MechUnitDataChanged);
                _bMechUnitExSubscribe           = false;
              }
            }

            // The count is compared with zero or less rather than equal to zero, so a count that
            // has gone below zero still releases the backend. The table's lock keeps a constructor
            // from taking the backend while it is released.
            lock(_mechUnits)
            {
              if(_mechUnitEx.DecreaseNumberOfInstances() <= 0)
              {
                // The name is read before the backend is disposed, because it is needed as the key
                // for removal from the table.
                name = _mechUnitEx.MechUnitInfo.Name;
                _mechUnitEx.Dispose();
              
                // Checking the key first keeps Remove from acting on a table where the entry is
                // already gone.
                if(_mechUnits.Contains(name))
                {
                  _mechUnits.Remove(name);
                }
              }
            }
          }

          base.Dispose(disposing);
        }  
      }
      catch(System.Exception e)
      {
        ExceptionHelp.HandleException(this, "Dispose", e);
      }

    }
    #endregion

		#region Properties
		
    /// <summary>
    /// Get the mechanical unit calibration data
    /// </summary>
    public RobCalibrationInfo RobCalibrationInfo
    {
      get
      {
        return _mechUnitEx.RobCalibrationInfo;
      }
    }

		/// <summary>
		/// Property for accessing the mechanical unit client 
		/// </summary>
    internal int MechUnitClient
    {
			get
			{
        return _mechUnitEx._mechUnitClient;
			}
		}
		/// <summary>
		/// Property for accessing the mechanical unit information of this mechanical unit
		/// </summary>
    public MechUnitInfo MechUnitInfo
    {
			get 
			{
        return _mechUnitEx.MechUnitInfo;
			}
		}
		
		/// <summary>
		/// Property for accessing the mode of this mechanical unit
		/// </summary>
    internal MechUnitMode Mode
    {
			get
			{
        // Reading Mode has no wrapper-level exception translation, so whatever the backend throws
        // reaches the caller unchanged.
        return _mechUnitEx.Mode;
			}
			set
			{
        // The pattern used by most members here: a GeneralException is passed to ReThrowException,
        // and any other exception goes through GenerateException. The value after the catch blocks
        // is only returned if neither helper throws.
        try
        {
          _mechUnitEx.Mode = value;
        }
        catch(DRAVEVIO.Robotics.GeneralException ge)
        {
          ExceptionHelp.ReThrowException(this, "set_Mode", ge);
        }
        catch(System.Exception e)
        {
          ExceptionHelp.GenerateException(this, "set_Mode", e);
        }
			}
		}
		/// <summary>
		/// Property for accessing the status of this mechanical unit
		/// </summary>
    public MechUnitStatus Status
    {
			get
			{
        try
        {
          return _mechUnitEx.Status;
        }
        catch(DRAVEVIO.Robotics.GeneralException ge)
        {
          ExceptionHelp.ReThrowException(this, "get_Status", ge);
        }
        catch(System.Exception e)
        {
          ExceptionHelp.GenerateException(this, "get_Status", e);
        }
        // The value returned when both helpers return without throwing is None.
        return MechUnitStatus.None;
			}
		}
		/// <summary>
		/// Property for accessing the activated state of this mechanical unit
		/// </summary>
    public bool Activated
    {
			get 
			{
        try
        {
          return _mechUnitEx.Activated;
        }
        catch(DRAVEVIO.Robotics.GeneralException ge)
        {
          ExceptionHelp.ReThrowException(this, "get_Activated", ge);
        }
        catch(System.Exception e)
        {
          ExceptionHelp.GenerateException(this, "get_Activated", e);
        }
        return false;
			}
			set
			{
        try
        {
          _mechUnitEx.Activated = value;
        }
        catch(DRAVEVIO.Robotics.GeneralException ge)
        {
          ExceptionHelp.ReThrowException(this, "set_Activated", ge);
        }
        catch(System.Exception e)
        {
          ExceptionHelp.GenerateException(this, "set_Activated", e);
        }
			}
		}
		/// <summary>
		/// Property for accessing the name of the task that is using this mechanical unit
		/// </summary>
		public string Task
		{
			get
			{
        try
        {
          return _mechUnitEx.Task;
        }
        catch(DRAVEVIO.Robotics.GeneralException ge)
        {
          ExceptionHelp.ReThrowException(this, "get_Task", ge);
        }
        catch(System.Exception e)
        {
          ExceptionHelp.GenerateException(this, "get_Task", e);
        }
				return null;
			}
		}

    /// <summary>
    /// Property for accessing if this is a integrated unit or not
    /// </summary>
    public bool IsIntegratedUnit
    {
      get
      {
        // Each read can overwrite _parentUnitName, because it is passed by ref to the backend.
        return _mechUnitEx.IsIntegratedUnit(ref _parentUnitName);
      }
    }

    /// <summary>
    /// Property for accessing if this unit is connected to an integrated unit or not
    /// </summary>
    public bool HasIntegratedUnit
    {
      get
      {
        // Each read can overwrite _childUnitName, because it is passed by ref to the backend.
        return _mechUnitEx.HasIntegratedUnit(ref _childUnitName);
      }
    }
		/// <summary>
		/// Returns the axes of this mechanical unit
		/// </summary>
		public AxisInfoCollection Axes
		{
			get 
			{
        try
        {
          return _mechUnitEx.Axes;
        }
        catch(DRAVEVIO.Robotics.GeneralException ge)
        {
          ExceptionHelp.ReThrowException(this, "get_Axes", ge);
        }
        catch(System.Exception e)
        {
          ExceptionHelp.GenerateException(this, "get_Axes", e);
        }
				return null;
			}
		}


		/// <summary>
		/// Set/Get the tool name of the active tool for the mechanical unit in the current task
		/// </summary>
    public string ActiveToolName
		{
			get 
			{
        try
        {
          return _mechUnitEx.ActiveToolName;
        }
        catch(DRAVEVIO.Robotics.GeneralException ge)
        {
          ExceptionHelp.ReThrowException(this, "get ActiveToolName", ge);
        }
        catch(System.Exception e)
        {
          ExceptionHelp.GenerateException(this, "get ActiveToolName", e);
        }
        return String.Empty;
			}
			set
			{
        try
        {
          _mechUnitEx.ActiveToolName = value;
        }
        catch(DRAVEVIO.Robotics.GeneralException ge)
        {
          ExceptionHelp.ReThrowException(this, "set ActiveToolName", ge);
        }
        catch(System.Exception e)
        {
          ExceptionHelp.GenerateException(this, "set ActiveToolName", e);
        }
			}
		}

		/// <summary>
		/// Set/Get the name of the active workobject for the mechanical unit in the current task
		/// </summary>
    public string ActiveWorkObjectName
    {
			get 
			{
        try
        {
          return _mechUnitEx.ActiveWorkObjectName;
        }
        catch(DRAVEVIO.Robotics.GeneralException ge)
        {
          ExceptionHelp.ReThrowException(this, "ActiveWorkObjectName", ge);
        }
        catch(System.Exception e)
        {
          ExceptionHelp.GenerateException(this, "ActiveWorkObjectName", e);
        }
        return String.Empty;
			}
			set
			{
        try
        {
          _mechUnitEx.ActiveWorkObjectName = value;
        }
        catch(DRAVEVIO.Robotics.GeneralException ge)
        {
          ExceptionHelp.ReThrowException(this, "set_ctiveWorkObjectName", ge);
        }
        catch(System.Exception e)
        {
          ExceptionHelp.GenerateException(this, "set_ActiveWorkObjectName", e);
        }
			}
		}
		/// <summary>
		/// Set/Get the name of the active payload for the mechanical unit in the current task
		/// </summary>
    public string ActivePayLoadName
		{
			get
			{
        try
        {
          return _mechUnitEx.ActivePayLoadName;
        }
        catch(DRAVEVIO.Robotics.GeneralException ge)
        {
          ExceptionHelp.ReThrowException(this, "get_ActivePayLoadName", ge);
        }
        catch(System.Exception e)
        {
          ExceptionHelp.GenerateException(this, "get_ActivePayLoadName", e);
        }
        return String.Empty;
			}
			set
			{
        try
        {
          _mechUnitEx.ActivePayLoadName = value;
        }
        catch(DRAVEVIO.Robotics.GeneralException ge)
        {
          ExceptionHelp.ReThrowException(this, "set_ActivePayLoadName", ge);
        }
        catch(System.Exception e)
        {
          ExceptionHelp.GenerateException(this, "set_ActivePayLoadName", e);
        }
			}
		}

		/// <summary>
    /// Set/Get the name of the total payload (i.e. the active payload + any connected integrated unit)
		/// for the mechanical unit in the current task
		/// </summary>
    public string TotalPayLoadName
		{
			get
			{
        try
        {
          return _mechUnitEx.TotalPayLoadName;
        }
        catch(DRAVEVIO.Robotics.GeneralException ge)
        {
          ExceptionHelp.ReThrowException(this, "get_TotalPayLoadName", ge);
        }
        catch(System.Exception e)
        {
          ExceptionHelp.GenerateException(this, "get_TotalPayLoadName", e);
        }
        return String.Empty;
			}
			set
			{
        try
        {
          _mechUnitEx.TotalPayLoadName = value;
        }
        catch(DRAVEVIO.Robotics.GeneralException ge)
        {
          ExceptionHelp.ReThrowException(this, "set_TotalPayLoadName", ge);
        }
        catch(System.Exception e)
        {
          ExceptionHelp.GenerateException(this, "set_TotalPayLoadName", e);
        }
			}
		}

		/// <summary>
		/// Set/Get the coordinate system in jog mode
		/// </summary>
    public CoordinateSystemType CoordSystem
		{
			get 
			{
        try
        {
          return _mechUnitEx.CoordSystem;
        }
        catch(DRAVEVIO.Robotics.GeneralException ge)
        {
          ExceptionHelp.ReThrowException(this, "get_CoordSystem", ge);
        }
        catch(System.Exception e)
        {
          ExceptionHelp.GenerateException(this, "get_CoordSystem", e);
        }
        // The fallback is the enum's zero value.
        return default(CoordinateSystemType);
			}
			set
			{
        try
        {
          _mechUnitEx.CoordSystem = value;
        }
        catch(DRAVEVIO.Robotics.GeneralException ge)
        {
          ExceptionHelp.ReThrowException(this, "set_CoordSystem", ge);
        }
        catch(System.Exception e)
        {
          ExceptionHelp.GenerateException(this, "set_CoordSystem", e);
        }
			}
		}    

		/// <summary>
		/// Returns or sets the motion mode for a movable coordinated mechanical unit in jog (linear, reorient or rigid body movement).
		/// Note: Does not affect independent mechanical units
		/// </summary>
    public MotionModeType MotionMode
    { 
			get
			{
        try
        {
          return _mechUnitEx.MotionMode;
        }
        catch(DRAVEVIO.Robotics.GeneralException ge)
        {
          ExceptionHelp.ReThrowException(this, "get_MotionMode", ge);
        }
        catch(System.Exception e)
        {
          ExceptionHelp.GenerateException(this, "get_MotionMode", e);
        }
        // The fallback is Axis1To3, not the enum's default value.
        return MotionModeType.Axis1To3;
			}
			set
			{
        try
        {
          _mechUnitEx.MotionMode = value;
        }
        catch(DRAVEVIO.Robotics.GeneralException ge)
        {
          ExceptionHelp.ReThrowException(this, "set_MotionMode", ge);
        }
        catch(System.Exception e)
        {
          ExceptionHelp.GenerateException(this, "set_MotionMode", e);
        }
			}
		}
		
		/// <summary>
		/// Returns true if the mechanical unit motion is coordinated 
		/// (i.e. the linear axes are jogged always while the orientation axes are jogged on demand, 
		/// depending on the motion mode)
		/// </summary>
    public bool IsCoordinated
    {
			get 
			{
        try
        {
          return _mechUnitEx.IsCoordinated;
        }
        catch(DRAVEVIO.Robotics.GeneralException ge)
        {
          ExceptionHelp.ReThrowException(this, "get_IsCoordinated", ge);
        }
        catch(System.Exception e)
        {
          ExceptionHelp.GenerateException(this, "get_IsCoordinated", e);
        }
				return false;
			}
		}
    
		/// <summary>
		/// Returns the reference cartesian coordinate frame for this mechanical unit 
		/// </summary>
		public Pose BaseFrame
		{
			get 
			{
        try
        {
          return _mechUnitEx.BaseFrame;
        }
        catch(DRAVEVIO.Robotics.GeneralException ge)
        {
          ExceptionHelp.ReThrowException(this, "get_BaseFrame", ge);
        }
        catch(System.Exception e)
        {
          ExceptionHelp.GenerateException(this, "get_BaseFrame", e);
        }
				// The fallback is a new, default-constructed Pose.
				return new Pose();
			}
		}
		/// <summary>
		/// Returns the mechcal unit offset calibration procedures
		/// </summary>
    public MethodCollection ResolverOffsetCalibMethods
    {
			get 
			{
        try
        {
          return _mechUnitEx.ResolverOffsetCalibMethods;
        }
        catch(DRAVEVIO.Robotics.GeneralException ge)
        {
          ExceptionHelp.ReThrowException(this, "get_ResolverOffsetCalibMethods", ge);
        }
        catch(System.Exception e)
        {
          ExceptionHelp.GenerateException(this, "get_ResolverOffsetCalibMethods", e);
        }
				return null;
			}
		} 

    /// <summary>
    /// Returns the mechcal unit revolution counter calibration procedures
    /// </summary>
    public MethodCollection RevCountersCalibMethods
    {
      get 
      {
        try
        {
          return _mechUnitEx.RevCountersCalibMethods;
        }
        catch(DRAVEVIO.Robotics.GeneralException ge)
        {
          // The operation name given to the helpers is the one used for
          // ResolverOffsetCalibMethods, so errors from this property are reported under that name.
          ExceptionHelp.ReThrowException(this, "get_ResolverOffsetCalibMethods", ge);
        }
        catch(System.Exception e)
        {
          ExceptionHelp.GenerateException(this, "get_ResolverOffsetCalibMethods", e);
        }
        return null;
      }
    } 
    
		/// <summary>
		/// Returns the mechcal unit SMB memory procedures
		/// </summary>
    public MethodCollection SMBMemoryMethods
    {
			get 
			{
        return _mechUnitEx.SMBMemoryMethods;
			}
		}

		/// <summary>
		/// Returns the mechcal unit frame definitions procedures
		/// </summary>
    public MethodCollection FrameDefinitionMethods
    {
			get 
			{
        try
        {
          return _mechUnitEx.FrameDefinitionMethods;
        }
        catch(DRAVEVIO.Robotics.GeneralException ge)
        {
          ExceptionHelp.ReThrowException(this, "FrameDefinitionMethods", ge);
        }
        catch(System.Exception e)
        {
          ExceptionHelp.GenerateException(this, "FrameDefinitionMethods", e);
        }
				return null;
			}
		}

    /// <summary>
    /// Get the jointstate for the positional axes of the robot
    /// </summary>
    public JointState PositionFormat
    {
      get 
      {
        try
        {
          return _mechUnitEx.PositionFormat;
        }
        catch(DRAVEVIO.Robotics.GeneralException ge)
        {
          ExceptionHelp.ReThrowException(this, "get_PositionFormat", ge);
        }
        catch(System.Exception e)
        {
          ExceptionHelp.GenerateException(this, "get_PositionFormat", e);
        }

        // The fallback is NoAct.
        return JointState.NoAct;
      }
    }

    /// <summary>
    /// Get the jointstate for all axes of the robot
    /// </summary>
    public JointState[] JointFormat
    {
      get 
      {
        try
        {
          return _mechUnitEx.JointFormat;
        }
        catch(DRAVEVIO.Robotics.GeneralException ge)
        {
          ExceptionHelp.ReThrowException(this, "get_JointFormat", ge);
        }
        catch(System.Exception e)
        {
          ExceptionHelp.GenerateException(this, "get_JointFormat", e);
        }

        return null;

      }
    }

    #region Supervision

    #region Path Supervision

    /// <summary>
    /// Property for accessing if path supervision is on or off for this mechunit
    /// The property will only work for mechunits that are used as "non-tool mechunits " using IPCJOG.
    /// </summary>
    public bool PathSupervisionEnabled
    {
      // This getter has no exception translation. The level reported by the backend is read and
      // then discarded.
      get
      {
        bool bSelected = false;
        int level = 0;

        // The backend fills both values in one call. This property returns only the selected flag.
        _mechUnitEx.GetPathSupervision(ref bSelected, ref level);

        return bSelected;
      }
      set
      {
        // The setter only switches supervision on or off. The level is set separately through
        // PathSupervisionLevel.
        _mechUnitEx.SetPathSupervisionMode(value);
      }
    }

    /// <summary>
    /// Property for accessing the path supervision level for this mechunit
    /// The property will only work for mechunits that are used as "non-tool mechunits " using IPCJOG.
    /// </summary>
    public int PathSupervisionLevel
    {
      get
      {
        try
        {
          bool bSelected = false;
          int level      = 0;

          _mechUnitEx.GetPathSupervision(ref bSelected, ref level);

          return level;

        }
        catch(DRAVEVIO.Robotics.GeneralException ge)
        {
          ExceptionHelp.ReThrowException(this, "get PathSupervisionLevel", ge);
        }
        catch(System.Exception e)
        {
          ExceptionHelp.GenerateException(this, "get PathSupervisionLevel", e);
        }
        // -1 is the fallback level when both helpers return without throwing.
        return -1;
      }
      set
      {
        try
        {
          _mechUnitEx.SetPathSupervisionLevel(value);
        }
        catch(DRAVEVIO.Robotics.GeneralException ge)
        {
          ExceptionHelp.ReThrowException(this, "set PathSupervisionLevel", ge);
        }
        catch(System.Exception e)
        {
          ExceptionHelp.GenerateException(this, "set PathSupervisionLevel", e);
        }
      }

    }

    /// <summary>
    /// Propert for accessing the jog supervision status
    /// </summary>
    public bool JogSupervisionStatus
    {
      get
      {
        return _mechUnitEx.JogSupervisionStatus;
      }
    }
    /// <summary>
    /// Propert for accessing if the path supervision status
    /// </summary>
    public bool PathSupervisionStatus
    {
      get
      {
        return _mechUnitEx.PathSupervisionStatus;
      }
    }

    #endregion

    #region Jog Supervision

    /// <summary>
    /// Property for accessing if jog supervision is on or off for this mechunit
    /// The property will only work for mechunits that are used as "non-tool mechunits " using IPCJOG.
    /// </summary>
    public bool JogSupervisionEnabled
    {
      // This getter has no exception translation. The level reported by the backend is read and
      // then discarded.
      get
      {
        bool bSelected = false;
        int level      = 0;

        _mechUnitEx.GetJogSupervision(ref bSelected, ref level);

        return bSelected;
      }
      set
      {
        // The setter only switches supervision on or off. The level is set separately through
        // JogSupervisionLevel.
        _mechUnitEx.SetJogSupervisionMode(value);
      }
    }

    /// <summary>
    /// Property for accessing the jog supervision level for this mechunit
    /// The property will only work for mechunits that are used as "non-tool mechunits " using IPCJOG.
    /// </summary>
    public int JogSupervisionLevel
    {
      get
      {
        try
        {
          bool bSelected = false;
          int level      = 0;

          _mechUnitEx.GetJogSupervision(ref bSelected, ref level);

          return level;

        }
        catch(DRAVEVIO.Robotics.GeneralException ge)
        {
          ExceptionHelp.ReThrowException(this, "get JogSupervisionLevel", ge);
        }
        catch(System.Exception e)
        {
          ExceptionHelp.GenerateException(this, "get JogSupervisionLevel", e);
        }
        return -1;
      }
      set
      {
        try
        {
          _mechUnitEx.SetJogSupervisionLevel(value);
        }
        catch(DRAVEVIO.Robotics.GeneralException ge)
        {
          ExceptionHelp.ReThrowException(this, "set JogSupervisionLevel", ge);
        }
        catch(System.Exception e)
        {
          ExceptionHelp.GenerateException(this, "set JogSupervisionLevel", e);
        }
      }

    }

    /// <summary>
    /// Property for accessing if there is a motion task connected to DCLMOTION
    /// </summary>
    public bool MotionTaskConnected
    {
      get 
      {
        try
        {
          return _mechUnitEx.MotionTaskConnected;
        }
        catch(DRAVEVIO.Robotics.GeneralException ge)
        {
          ExceptionHelp.ReThrowException(this, "get MotionTaskConnected", ge);
        }
        catch(System.Exception e)
        {
          ExceptionHelp.GenerateException(this, "get MotionTaskConnected", e);
        }
        return false;
      }
    }

    /// <summary>
    /// Property for accessing if supervision settings can be changed using IPCJOG
    /// </summary>
    public bool JogAndPathSupChangeAllowed
    {
      get 
      {
        try
        {
          return _mechUnitEx.JogAndPathSupChangesAllowed;
        }
        catch(DRAVEVIO.Robotics.GeneralException ge)
        {
          ExceptionHelp.ReThrowException(this, "get JogAndPathChangeAllowed", ge);
        }
        catch(System.Exception e)
        {
          ExceptionHelp.GenerateException(this, "get JogAndPathChangeAllowed", e);
        }
        return false;
      }
    }

    /// <summary>
    /// Returns the maximum jog+path supervision level defined.
    /// </summary>
    /// <value>Number representing the maximum supervision level.</value>
    public int JogAndPathMaxLevel
    {
      get 
      {
        try
        {
          return _mechUnitEx.JogAndPathMaxLevel;
        }
        catch(DRAVEVIO.Robotics.GeneralException ge)
        {
          ExceptionHelp.ReThrowException(this, "JogAndPathMaxLevel", ge);
        }
        catch(System.Exception e)
        {
          ExceptionHelp.GenerateException(this, "JogAndPathMaxLevel", e);
        }
        return -1;
      } 
    }

    #endregion Jog Supervision

    #endregion Supervision

    /// <summary>
    /// Used to get all valid motion modes for this mechanical unit, in the defined order.
    /// </summary>
    /// <returns> An array of all valid motion modes </returns>
    public MotionModeType[] GetValidMotionModes()
    {
      try
      {
        return _mechUnitEx.GetValidMotionModes();
      }
      catch(DRAVEVIO.Robotics.GeneralException ge)
      {
        ExceptionHelp.ReThrowException(this, "GetValidMotionModes", ge);
      }
      catch(System.Exception e)
      {
        ExceptionHelp.GenerateException(this, "GetValidMotionModes", e);
      }
      return null;
    }


    /// <summary>
    /// Get user defined increment step size for this robot.
    /// </summary>
    /// <param name="mode">Which setting to get the step size from. Rotating, linear or reorientation.</param>
    /// <returns>The user defined step size.</returns>
    public double GetUserDefIncStepSize(DRAVEVIO.Robotics.Controllers.MotionDomain.UserDefIncStepSizeMode mode)
    {
      try
      {
        return _mechUnitEx.GetUserDefIncStepSize(mode);
      }
      catch(DRAVEVIO.Robotics.GeneralException ge)
      {
        ExceptionHelp.ReThrowException(this, "GetUserDefIncStepSize", ge);
      }
      catch(System.Exception e)
      {
        ExceptionHelp.GenerateException(this, "GetUserDefIncStepSize", e);
      }

      // Both catch helpers are expected to throw. This line is reached only if one of them
      // returns, and then no step size is returned.
      throw new Exception("Can't end up here");
    }


    /// <summary>
    /// Set user defined increment step size for this robot.
    /// </summary>
    /// <param name="mode">Which setting to set the step size to. Rotating, linear or reorientation.</param>
    /// <param name="stepSize">The user defined step size.</param>
    public void SetUserDefIncStepSize(DRAVEVIO.Robotics.Controllers.MotionDomain.UserDefIncStepSizeMode mode, double stepSize)       
    {
      try
      {
        _mechUnitEx.SetUserDefIncStepSize(mode, stepSize);
      }
      catch(DRAVEVIO.Robotics.GeneralException ge)
      {
        ExceptionHelp.ReThrowException(this, "SetUserDefIncStepSize", ge);
      }
      catch(System.Exception e)
      {
        ExceptionHelp.GenerateException(this, "SetUserDefIncStepSize", e);
      }
    }

    #endregion

    #region Methods
		/// <summary>
		/// Returns the status for a mechanical unit 
		/// </summary>
    /// <param name="mechUnitInfo"></param> 
    /// <returns>MechUnitStatus</returns>
    public static MechUnitStatus GetMechUnitStatus(MechUnitInfo mechUnitInfo)
    {
      // This is a static call, so it works without an instance or a shared backend. Errors are
      // reported under the file name instead of an instance.
      try
      {
        return MechUnitEx.GetMechUnitStatus(mechUnitInfo);
      }
      catch(DRAVEVIO.Robotics.GeneralException ge)
      {
        ExceptionHelp.ReThrowException("MechUnit.cs", "GetMechUnitStatus", ge);
      }
      catch(System.Exception e)
      {
        ExceptionHelp.GenerateException("MechUnit.cs", "GetMechUnitStatus", e);
      }
      return MechUnitStatus.None;
    }
		
    #region smb battery backup


    internal void SetSMBData(RobSMBControllerSelector sel)
    {
      try
      {
        _mechUnitEx.SetSMBData(sel);
      }
      catch(DRAVEVIO.Robotics.GeneralException ge)
      {
        ExceptionHelp.ReThrowException(this, "SetSMBData", ge);
      }
      catch(System.Exception e)
      {
        ExceptionHelp.GenerateException(this, "SetSMBData", e);
      }
    }
  
    internal void ClearSMBData(RobSMBControllerSelector sel)
    {
      try
      {
        _mechUnitEx.ClearSMBData(sel);
      }
      catch(DRAVEVIO.Robotics.GeneralException ge)
      {
        ExceptionHelp.ReThrowException(this, "ClearSMBData", ge);
      }
      catch(System.Exception e)
      {
        ExceptionHelp.GenerateException(this, "ClearSMBData", e);
      }
    }
  
    internal RobSMBControllerDataFP GetSMBData()
    {
      try
      {
       return _mechUnitEx.GetSMBData();
      }
      catch(DRAVEVIO.Robotics.GeneralException ge)
      {
        ExceptionHelp.ReThrowException(this, "GetSMBData", ge);
      }
      catch(System.Exception e)
      {
        ExceptionHelp.GenerateException(this, "GetSMBData", e);
      }
      // The fallback is a new, default-constructed data object.
      return new RobSMBControllerDataFP();

    }
    #endregion

		/// <summary>
		/// Returns the TCP position of tool0 
		/// </summary>
		/// <param name="target">RobTarget, [out] TCP position.</param> 
		/// <param name="coordSystem">CoordinateSystemType, coordinate system type.</param> 
		/// <returns></returns>
    public bool GetPositionTool0(out RobTarget target, CoordinateSystemType coordSystem)
    {
      // The out value is given a default first, so the caller always gets a target even when the
      // backend call throws.
      target = new RobTarget();
      try
      {
        // Every exception goes to GenerateException here, including GeneralException.
        return _mechUnitEx.GetPositionTool0(out target, coordSystem);
      }
      catch(System.Exception e)
      {
        ExceptionHelp.GenerateException(this, "GetPositionTool0", e);
      }
      return false;
    }
	
		/// <summary>
		/// Returns the TCP position of tool0 for a static mechunit
		/// </summary>
		/// <param name="mechUnitName">String, the mechunit name.</param>
		/// <param name="target">RobTarget, [out] the target.</param> 
		/// <param name="coordSystem">CoordinateSystemType, coordinate system type.</param>
		/// <returns></returns>
    public static bool GetPositionTool0(string mechUnitName, 
      out RobTarget target, CoordinateSystemType coordSystem)
    {
      // The out value is given a default first, so the caller always gets a target even when the
      // backend call throws.
      target = new RobTarget();
      try
      {
        return MechUnitEx.GetPositionTool0(mechUnitName, out target, coordSystem);
      }
      catch(System.Exception e)
      {
        ExceptionHelp.GenerateException("MechUnit.cs", "GetPositionTool0", e);
      }
      return false;
    }

		/// <summary>
		/// Returns the TCP position of tool0 
		/// </summary>
		/// <param name="target">RobTarget, [out] the target.</param> 
		/// <param name="coordSystem">CoordinateSystemType, coordinate system type.</param> 
		/// <returns></returns>
    public bool GetPosition(out RobTarget target, CoordinateSystemType coordSystem)
    {
      target = new RobTarget();
      try
      {
        return _mechUnitEx.GetPosition(out target, coordSystem);
      }
      catch(System.Exception e)
      {
        ExceptionHelp.GenerateException(this, "GetPosition", e);
      }
      return false;
    }
	
		/// <summary>
		/// Returns the joint values of tool0 
		/// </summary>
		/// <param name="values">Array[float], [out] the joint values.</param>
		/// <param name="states">Array[JointState], the joint state.</param> 
		/// <returns></returns>
    public int GetJointValues(float [] values, JointState [] states)
    {
      try
      {
        // The caller supplies the arrays. The returned count is 0 if an exception is turned into a
        // return value.
        return _mechUnitEx.GetJointValues(values, states);
      }
      catch(System.Exception e)
      {
        ExceptionHelp.GenerateException(this, "GetJointValues", e);
      }
      return 0;
    }
			
    /// <summary>
    /// Returns the position of a mechanical unit.
    /// The Index of the Joint in the returned Target is the same as the MechUnit axis number.
    /// Example: 
    /// Target /Joint /Item
    ///     1           1           J1
    ///     2           2           J2
    /// default values will be returned if axis is idle.
    /// </summary>
    /// <param name="target">returns the position in JointTarget format. Default values will be returned if an axis is idle.</param>   
    /// <returns>number of axis. 0 if an error occurs</returns>
    public int GetPosition(out JointTarget target)
    {
      target = new JointTarget();
      try
      {
        return _mechUnitEx.GetPosition(out target);
      }
      catch(System.Exception e)
      {
        ExceptionHelp.GenerateException(this, "GetPosition", e);
      }
      return 0;
    }
    
    /// <summary>
    /// Returns the position of the end effecters.
    /// No Resolution
    /// </summary>
    /// <param name="target">returns the position in JointTarget format.</param>   
    /// <returns>number of axis. 0 if an error occurs</returns>
    public int GetPosition2(out JointTarget target)
    {
      target = new JointTarget();
      try
      {
        return _mechUnitEx.GetPosition2(out target);
      }
      catch(System.Exception e)
      {
        // The operation name given to the helpers is the one used for GetPosition, so errors from
        // GetPosition2 are reported under that name.
        ExceptionHelp.GenerateException(this, "GetPosition", e);
      }
      return 0;
    }
    
    /// <summary>
    /// Returns the TCP position for a static mechunit
    /// </summary>
    /// <param name="mechUnitName">String, the mechunit name.</param> 
    /// <param name="target">RobTarget, [out] the target.</param> 
    /// <param name="coordSystem">CoordinateSystemType, the coordinate system type.</param>
    /// <returns>true/false, value that indicates success</returns>
    public static bool GetPosition(string mechUnitName,                                 
      out RobTarget target, 
      CoordinateSystemType coordSystem)
    {
      target = new RobTarget();
      try
      {
        return MechUnitEx.GetPosition(mechUnitName, out target, coordSystem);
      }
      catch(System.Exception e)
      {
        ExceptionHelp.GenerateException("MechUnit.cs", "GetPosition", e);
      }
      return false;
    }

    /// <summary>
    /// Returns the TCP position for a static mechunit
    /// </summary>
    /// <param name="mechUnitName">String, the mechunit name.</param> 
    /// <param name="target">RobTarget, [out] the target.</param> 
    /// <param name="wObjName">String, the work object name.</param>
    /// <returns>true/false, value that indicates success</returns>
    public static bool GetPosition(string mechUnitName,                                 
      out RobTarget target, 
      string wObjName)
    {
      target = new RobTarget();
      try
      {
        return MechUnitEx.GetPosition(mechUnitName, out target, wObjName);
      }
      catch(System.Exception e)
      {
        ExceptionHelp.GenerateException("MechUnit.cs", "GetPosition", e);
      }
      return false; 
    }

    /// <summary>
    /// Returns the position of a mechanical unit.
    /// The Index of the Joint in the returned Target is the same as the MechUnit axis number.
    /// Example: 
    /// Target /Joint /Item
    ///     1           1           J1
    ///     2           2           J2
    /// default values will be returned if axis is idle.
    /// </summary>
    /// <param name="target">returns the position in JointTarget format. Default values will be returned if an axis is idle.</param>   
    /// <returns>number of axis. 0 if an error occurs</returns>
    public static int GetPosition(string mechUnitName, 
      out JointTarget target)
    {
      target = new JointTarget();
      try
      {
        return MechUnitEx.GetPosition(mechUnitName, out target);
      }
      catch(System.Exception e)
      {
        ExceptionHelp.GenerateException("MechUnit.cs", "GetPosition", e);
      }
      return 0;
    }

    #region old (obsolete) get/set methods for monitors

    /// <summary>
    /// Get the Logical Axis number from Physical Axis.
    /// </summary>
    /// <param name="axis">Physical Axis number</param>
    /// <returns>Logical Axis number</returns>
    public int GetLogicalAxis(int axis)
    {
      // -1 is returned when an exception is translated without being thrown.
      int axisNbr = -1;

      try
      {
        axisNbr = _mechUnitEx.GetLogicalAxis(axis);
      }
      catch(DRAVEVIO.Robotics.GeneralException ge)
      {
        ExceptionHelp.ReThrowException(this, "GetLogicalAxis", ge);
      }
      catch(System.Exception e)
      {
        ExceptionHelp.GenerateException(this, "GetLogicalAxis", e);
      }
      return axisNbr;
    }  

    #endregion old get/set methods for monitors

		#endregion

    #region Events
    /// <summary>
    /// Event handler for the MechUnitDataEvent event
    /// </summary>
    public event MechUnitDataEventHandler MechUnitDataChanged
    {
      // Several wrappers for one unit share one backend, and each wrapper hooks into it only once.
      // The first handler added subscribes this wrapper to the backend, and later handlers are
      // only chained onto _evtMechUnitDataChanged. The flag and the chain are changed together
      // under _lockObject so that Dispose and remove see a consistent pair.
      add
      {
        lock(_lockObject)
        { 
          if(!_bMechUnitExSubscribe)
          {
            _mechUnitEx.MechUnitDataChanged += new MechUnitDataEventHandlerEx(On_MechUnitDataChanged);
            _bMechUnitExSubscribe           = true;
          }
        
          _evtMechUnitDataChanged += value;
        }
      }
      // Removing the last handler also removes this wrapper's single subscription on the backend.
      // A later add subscribes it again.
      remove
      {
        lock(_lockObject)
        { 
          _evtMechUnitDataChanged -= value;

          // The backend subscription is dropped only after the last handler is gone. Removing a
          // handler that was never added leaves _evtMechUnitDataChanged unchanged, so the backend
          // subscription is kept while other handlers remain.
          if(_bMechUnitExSubscribe && _evtMechUnitDataChanged == null)
          {
            _mechUnitEx.MechUnitDataChanged -= new MechUnitDataEventHandlerEx(On_MechUnitDataChanged);
            _bMechUnitExSubscribe           = false;
          }
        }
      }

    }

    #endregion

    #region Methods that handle events

    /// <summary>
    /// Forwards a shared-backend change to every subscriber of this wrapper. The handler list is
    /// copied under the lock and invoked outside it, so a handler that subscribes or unsubscribes
    /// while being called cannot deadlock or change the loop. Each handler runs in its own try
    /// block, so one throwing handler is logged and the rest still receive the event. The sender
    /// passed on is this wrapper, not the shared backend.
    /// </summary>
    private void On_MechUnitDataChanged(MechUnitEx sender, MechUnitDataEventArgs e)
    {
      try
      {
        Delegate[] subs = null;
        
        lock(_lockObject)
        { 
          if (_evtMechUnitDataChanged != null)
          {
            subs = _evtMechUnitDataChanged.GetInvocationList();
          }
        }
        
        if (subs != null)
        {
          for (int i = 0; i < subs.Length; i++)
          {
            Delegate evtHandler = subs[i];

            try
            {
              ((MechUnitDataEventHandler)evtHandler)(this, e);
            }
            catch(System.Exception exc)
            {
              ExceptionHelp.HandleException(this, 
                String.Format("On_MechUnitDataChanged, EventHandler {0} throw an exception", evtHandler.ToString()), 
                exc);
            }
          }
        }
      }
      catch(System.Exception exc)
      {
        ExceptionHelp.GenerateException(this, "On_MechUnitDataChanged", exc);
      }	
    }

    #endregion

    #region lead through
     /// <summary>
     /// Exceptions are only handled, not passed on, so on failure the result is false and errorMSG
     /// is left empty.
     /// </summary>
     public bool EnableLeadThroughMenuItem(string mechUnitName, out string errorMSG)
    {
      errorMSG = String.Empty;

      bool result = false;

      try
      {
        result = _mechUnitEx.EnableLeadThroughMenuItem(mechUnitName, out errorMSG);
      }
      catch(System.Exception e)
      {
        ExceptionHelp.HandleException(this, "EnableLeadThroughMenuItem", e);
      }

      return result;
    }




    /// <summary>
    /// On an exception, the exception message is returned in place of a status, so the caller
    /// cannot tell it apart from a real status.
    /// </summary>
    public string LeadThroughStatus(string mechUnitName)
    {
      string status = String.Empty;
      try
      {
        status = _mechUnitEx.LeadThroughStatus(mechUnitName);
      }
      catch(System.Exception e)
      {
        status = e.Message;
        ExceptionHelp.HandleException(this, "LeadThroughStatus", e);
      }

      return status;
    }





    /// <summary>
    /// Exceptions are only handled, not passed on, so on failure the result is false and errorMSG
    /// is left empty.
    /// </summary>
    public bool DeactivateLeadThrough(string mechUnitName, out string errorMSG)
    {
      errorMSG = String.Empty;

      bool result = false;

      try
      {
        result = _mechUnitEx.DeactivateLeadThrough(mechUnitName, out errorMSG);
      }
      catch(System.Exception e)
      {
        ExceptionHelp.HandleException(this, "DeactivateLeadThrough", e);
      }

      return result;
    }






    /// <summary>
    /// Exceptions are only handled, not passed on, so on failure the result is false and errorMSG
    /// is left empty.
    /// </summary>
    public bool ActivateLeadThrough(string mechUnitName, out string errorMSG)
    {
      errorMSG = String.Empty;

      bool result = false;

      try
      {
        result = _mechUnitEx.ActivateLeadThrough(mechUnitName, out errorMSG);
      }
      catch(System.Exception e)
      {
        ExceptionHelp.HandleException(this, "ActivateLeadThrough", e);
      }

      return result;
    }





    #endregion

    #region IDisposable member

    /// <summary>
    /// Explicit IDisposable goes through the base Dispose. That call is expected to reach the
    /// protected Dispose(bool) override above with disposing set to true.
    /// </summary>
    void IDisposable.Dispose()
    {
      base.Dispose();
    }

    #endregion


    #region Data members

    /// <summary>
    /// The table maps a unit name to its shared MechUnitEx for the whole process. It is static, and
    /// it is its own lock.
    /// </summary>
    private static Hashtable            _mechUnits;
    private MechUnitEx                  _mechUnitEx;
    private MechUnitDataEventHandler    _evtMechUnitDataChanged;
    /// <summary>
    /// These hold the unit names reported back by IsIntegratedUnit and HasIntegratedUnit, which
    /// pass them by ref.
    /// </summary>
    private string                      _childUnitName    = string.Empty;
    private string                      _parentUnitName   = string.Empty;

    private object                      _lockObject;
    /// <summary>
    /// This is true while this wrapper is subscribed to the backend's MechUnitDataChanged. It is
    /// only changed under _lockObject, and it keeps the backend from getting more than one
    /// subscription per wrapper.
    /// </summary>
    private bool                        _bMechUnitExSubscribe;
    #endregion

    #region static constructor

    /// <summary>
    /// This creates the shared table before any instance is built.
    /// </summary>
    static MechUnit()
    {
      if(_mechUnits == null)
      {
        _mechUnits = new Hashtable();
      }
    }

    #endregion
  }
}
