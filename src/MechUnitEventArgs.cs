using System;
using System.Collections.Generic;

using DRAVEVIO.Robotics.Controllers.MotionDomain;

namespace DRAVEVIO.Robotics.Dcl.Motion
{
  /// <summary>
  /// Provides data for certain MechanicalUnit events.
  /// </summary>
  public class MechUnitDataEventArgs : EventArgs
  {
    MechanicalUnitDataChangeReason _reason;

    /// <summary>
    /// Initializes a new instance of the MechUnitDataEventArgs type.
    /// </summary>
    /// <param name="reason">
    /// Indicates on which property or item the change was made.
    /// </param>
    public MechUnitDataEventArgs(MechanicalUnitDataChangeReason reason)
    {
      _reason = reason;
    }

    /// <summary>
    /// Get the mechanical unit event reason.
    /// </summary>
    public MechanicalUnitDataChangeReason Reason
    {
      get { return _reason; }
    }
  }

  /// <summary>
  /// One jog mode's chosen coordinate frame. The parameterless form defaults to Axis1To3 in World.
  /// </summary>
  internal class JogData
  {
    public DRAVEVIO.Robotics.Dcl.Motion.MotionModeType MotionMode;
    public DRAVEVIO.Robotics.Controllers.RapidDomain.CoordinateSystemType CoordinateSystem;
    public JogData(MotionModeType mode, DRAVEVIO.Robotics.Controllers.RapidDomain.CoordinateSystemType coord)
    {
      MotionMode = mode;
      CoordinateSystem = coord;
    }
    public JogData()
    {
      MotionMode = MotionModeType.Axis1To3;
      CoordinateSystem = DRAVEVIO.Robotics.Controllers.RapidDomain.CoordinateSystemType.World;
    }
  }

  internal class JogSettings
  {
    /// <summary>
    /// Maps a mechanical unit name to a List&lt;JogData&gt; indexed by the integer value of
    /// MotionModeType.
    /// </summary>
    static private System.Collections.Hashtable _jogSettings;      //key is mech unit

    //singleton class can not be instantiated.
    private JogSettings() 
    {
    }

    public static void CreateJogData(MechUnitInfo info, MotionModeType mode, DRAVEVIO.Robotics.Controllers.RapidDomain.CoordinateSystemType coord)
    {
      try
      {
        string Name = info.Name;

        if (_jogSettings == null)
        {
          // Created on first use. The static table is not locked, so concurrent first calls can
          // each create one.
          _jogSettings = new System.Collections.Hashtable(4);
        }

        // Repeat calls for a known unit change nothing, so the mode and coord passed later are
        // ignored.
        if (!_jogSettings.Contains(Name))
        {
          List<JogData> jogData = new List<JogData>();
          // Eleven entries, one per mode value 0 to 10, so GetJogData can index by (int)mode. A
          // mode outside that range fails in GetJogData.
          for (int i = 0; i < 11; i++)
          {
            jogData.Add(new JogData((MotionModeType)i, DRAVEVIO.Robotics.Controllers.RapidDomain.CoordinateSystemType.Base));
          }
          // Added before SetJogData runs, because SetJogData only finds units already in the
          // table.
          _jogSettings.Add(Name, jogData);

          //Reorient axis should always be in tool, has no real meaning in any other coordinate system, since work objects can't be rotated 
          SetJogData(Name, MotionModeType.Reorientation, DRAVEVIO.Robotics.Controllers.RapidDomain.CoordinateSystemType.Tool);

          // Only mode 0 or Reorientation takes the given coord. Any other mode keeps Base, and
          // Reorientation keeps Tool unless it is the mode passed.
          if (mode == 0 || mode == MotionModeType.Reorientation)
          {
            SetJogData(Name, mode, coord);
          }
        }
      }
      catch (SystemException exc)
      {
        ExceptionHelp.GenerateException("JogSettings", "CreateJogData", exc);
      }
    }

    public static void SetJogData(string Name, MotionModeType mode, DRAVEVIO.Robotics.Controllers.RapidDomain.CoordinateSystemType coord)
    {
      try
      {
        JogData jogData = GetJogData(Name, mode);

        // Unknown units and failed lookups are skipped without error.
        if (jogData != null)
        {
          jogData.CoordinateSystem = coord;
        }
      }
      catch (SystemException exc)
      {
        ExceptionHelp.GenerateException("JogSettings", "SetJogData", exc);
      }
    }

    public static JogData GetJogData(string Name, MotionModeType mode)
    {
      JogData jogData = null;

      try
      {
        // An unknown name or a table not yet created gives null instead of an exception.
        if (_jogSettings != null && _jogSettings.Contains(Name))
        {
          List<JogData> jog = (List<JogData>)_jogSettings[Name];
          jogData = jog[(int)mode];
        }
      }
      catch (SystemException exc)
      {
        ExceptionHelp.GenerateException("JogSettings", "GetJogData", exc);
      }

      return jogData;
    }
  }
}
