/*
 * Wraps the controller's motion system for client code: Motion instances read and write motion
 * settings and mechanical-unit data by querying named properties under the instance Url through a
 * command server. They also deliver mode-change and active-unit-change notifications through
 * static handler lists. The command server and event server are static and shared by every Motion
 * instance; a reference count under _refCountObj creates them on the first construction and
 * disposes them, with the subscription and handler lists, when the last instance is disposed. The
 * ModeChange event keeps one controller data subscription while any handler is registered, and its
 * callback copies the handler list under a lock before invoking each handler. MechUnitInfo values
 * are built from unit names and cached per instance by MechUnits, which GetMechUnitInfoFromName
 * and CoordinatedMechUnits then search.
 */
using System;
using System.Text;
using DRAVEVIO.Robotics.Dcl.Internal;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Controllers.MotionDomain;

namespace DRAVEVIO.Robotics.Dcl.Motion
{
    /// <summary>
    /// Contains mechunit mode changes.
    /// </summary>
    public class MechUnitModeArgs : DclEventArgs
    {
        /// <summary>
        /// Carries only the time stamp of the event server message that triggered the change; the
        /// changed unit or mode is not included, so handlers that need the new state have to read
        /// it from the controller.
        /// </summary>
        public MechUnitModeArgs(DateTime time) : base(time) { }
    }

    /// <summary>
    /// Describes an active mode for a mechanical unit.
    /// </summary>
    public struct ActiveMode
    {
        /// <summary>
        /// Holds one entry of the list parsed by GetMechUnitsActivationModeList: the unit name
        /// token and whether its activation flag token equals "1".
        /// </summary>
        private string _name;
        private bool _activated;
        public string MechUnitName
        {
            get { return _name; }
        }
        public bool Activated
        {
            get { return _activated; }
        }

        internal ActiveMode(string mechUnitName, bool activated)
        {
            _name = mechUnitName;
            _activated = activated;
        }
    }

    /// <summary>
    /// An instance of this class represents the Motion object
    /// </summary>
    public class Motion : DclBase, IDisposable
    {
        /// <summary>
        /// Shared event server for every Motion instance; created by the first constructor and set
        /// to null when the reference count drops to zero, and while it is null ModeChange add
        /// records nothing.
        /// </summary>
        private static EventServer _eServer = null;
        /// <summary>
        /// Handlers of ModeChange; null whenever no handler is registered, which is how add decides
        /// whether a new controller subscription is needed.
        /// </summary>
        private static StaticDelegate<ModeChangeHandler> _evtModeChange;
        /// <summary>
        /// Guards _evtModeChange and _subModeChange together; assigned in the static constructor so
        /// it is never null when locked.
        /// </summary>
        private static object _lockModeChange = null;
        /// <summary>
        /// The single controller subscription behind ModeChange, kept only while _evtModeChange
        /// holds handlers.
        /// </summary>
        private static DataSubscription _subModeChange;
        /// <summary>
        /// Shared command server used by every instance property and by CallCmdServer while
        /// _refCount is above zero.
        /// </summary>
        private static CmdServer _cServer = null;
        /// <summary>
        /// Number of live Motion instances; incremented in the constructor and decremented once per
        /// instance in Dispose, both under _refCountObj.
        /// </summary>
        private static int _refCount = 0;
        private static object _refCountObj = new object();
        /// <summary>
        /// Per-instance cache filled on the first MechUnits read; set back to null after a failed
        /// build.
        /// </summary>
        private MechUnitInfoCollection _mechUnitInfos;
        /// <summary>
        /// Static handlers for active-unit changes, registered per owner object through the static
        /// Add and Remove methods rather than through an event.
        /// </summary>
        private static StaticDelegate<EventHandler> _activeMechUnitChangedHandler = null;
        private static object _lockActiveMechUnitChange = null;

        /// <summary>
        /// These two modes are only stored in this object; their properties make no controller
        /// call.
        /// </summary>
        private RobNonServoExecutionMode _nonServo;
        private RobNonIOExecutionMode _nonIO;

        #region Event

        /// <summary>
        /// Occurs when there has been a change of mechanical unit mode.
        /// </summary>
        /// <remarks>The ModeChange event keep a reference to this object, make sure to use dispose
        /// to unsubscribe this event.</remarks>
        public event ModeChangeHandler ModeChange
        {
            // The first handler creates the controller subscription for MecModeChCo under Url with
            // OnModeChange as callback; later handlers are appended to the existing list. When
            // _eServer is null the handler is not recorded at all.
            add
            {
                try
                {
                    lock (_lockModeChange)
                    {
                        if (_eServer != null)
                        {
                            if (_evtModeChange == null)
                            {
                                _subModeChange = new DataSubscription(Url, "MecModeChCo", "", false,
                                                                      new EventServerHandler(OnModeChange), 0,
                                                                      EventPriority.Low);
                                try
                                {
                                    // Subscribe onto number of changes.
                                    _eServer.Subscribe(ref _subModeChange);
                                    // The handler list is created only after Subscribe succeeds,
                                    // so a failed subscribe leaves _evtModeChange null and the
                                    // next add tries again.
                                    _evtModeChange = new StaticDelegate<ModeChangeHandler>();
                                    _evtModeChange.Add(this, value);
                                }
                                catch (GeneralException ex)
                                {
                                    ExceptionHelp.ReThrowException(this, "add ModeChange", ex);
                                }
                                catch (Exception ex)
                                {
                                    ExceptionHelp.GenerateException(this, "add ModeChange", ex);
                                }
                            }
                            else
                            {
                                _evtModeChange.Add(this, value);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "add ModeChange", ex);
                }
            }
            // Removing the last handler sets the list to null and unsubscribes from the
            // controller, so a later add starts a new subscription; a remove while no handlers
            // exist does nothing.
            remove
            {
                try
                {
                    lock (_lockModeChange)
                    {
                        if (_evtModeChange != null)
                        {
                            _evtModeChange.Remove(this, value);
                            if (_evtModeChange.Size == 0)
                                _evtModeChange = null;
                            if (_evtModeChange == null)
                            {
                                if ((_eServer != null) && (_subModeChange != null))
                                    _eServer.Unsubscribe(_subModeChange);
                                _subModeChange = null;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "remove ModeChange", ex);
                }
            }
        }

        /// <summary>
        /// Invoked by the event server for each MecModeChCo notification; if no handlers remain it
        /// drops the subscription and raises nothing.
        /// </summary>
        private static void OnModeChange(EventServerMsg eventMsg)
        {
            try
            {
                string strData = eventMsg.Data;
                lock (_lockModeChange)
                {
                    // Covers a notification that arrives after the last handler was removed: the
                    // subscription is torn down here as well.
                    if ((_evtModeChange == null) || (_evtModeChange.Size == 0))
                    {
                        if ((_subModeChange != null) && (_eServer != null))
                            _eServer.Unsubscribe(_subModeChange);
                        _subModeChange = null;
                        _evtModeChange = null;
                    }
                }
                if (_evtModeChange != null)
                {
                    Delegate[] Delegates = null;
                    // The invocation list is copied under the lock and the handlers run outside
                    // it, so the lock is not held while client code executes and concurrent add or
                    // remove calls cannot change the array being iterated.
                    lock (_lockModeChange)
                    {
                        if (_evtModeChange != null)
                            Delegates = _evtModeChange.GetInvocationList();
                    }
                    if (Delegates != null)
                    {
                        // One args object, stamped with the notification time, is shared by every
                        // handler in this round.
                        MechUnitModeArgs args = new MechUnitModeArgs(eventMsg.Time);

                        for (int i = 0; i < Delegates.Length; i++)
                        {
                            Delegate handler = Delegates[i];
                            // Each handler gets its own try block so a throwing handler does not
                            // stop the remaining ones from being called.
                            try
                            {
                                ((ModeChangeHandler)handler).Invoke(args);
                            }
                            catch (Exception ex)
                            {
                                ExceptionHelp.HandleException("Dcl.Motion/Motion.cs", "OnModeChange", ex);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException("Dcl.Motion/Motion.cs", "OnModeChange", ex);
            }
        }

        /// <summary>
        /// Adds a new eventhandler to the event ActiveMechUnitChanged.
        /// </summary>
        /// <param name="ownerObject">The object that is adding an eventhandler.</param>
        /// <param name="evtHandler">The eventhandler that will be 
        /// called when the event is triggered.</param>
        public static void AddActiveMechUnitChangedEventHandler(object ownerObject, EventHandler evtHandler)
        {
            // The lock object comes from the static constructor, so registration works before any
            // Motion instance exists; the handler list is created on first registration.
            lock (_lockActiveMechUnitChange)
            {
                if (_activeMechUnitChangedHandler == null)
                {
                    _activeMechUnitChangedHandler = new StaticDelegate<EventHandler>();
                }
                _activeMechUnitChangedHandler.Add(ownerObject, evtHandler);
            }
        }

        /// <summary>
        /// Removes an eventhandler from the event ActiveMechUnitChanged.
        /// </summary>
        /// <param name="ownerObject">The object that is removing an eventhandler.</param>
        /// <param name="evtHandler">The eventhandler that will be 
        /// removed so that it will not be called anymore</param>
        public static void RemoveActiveMechUnitChangedEventHandler(object ownerObject, EventHandler evtHandler)
        {
            // Removing when no handler was ever added is ignored.
            lock (_lockActiveMechUnitChange)
            {
                if (_activeMechUnitChangedHandler != null)
                {
                    _activeMechUnitChangedHandler.Remove(ownerObject, evtHandler);
                }
            }
        }

        /// <summary>
        /// Raised only from the ActiveMechUnitName setter after the controller accepted the new
        /// name; handlers receive a null sender and EventArgs.Empty.
        /// </summary>
        private static void OnActiveMechUnitChanged()
        {
            try
            {
                Delegate[] Delegates = null;

                lock (_lockActiveMechUnitChange)
                {
                    if (_activeMechUnitChangedHandler != null)
                    {
                        // Copying under the lock lets the handlers run unlocked, as in
                        // OnModeChange.
                        Delegates = _activeMechUnitChangedHandler.GetInvocationList();
                    }
                }
                if (Delegates != null)
                {

                    for (int i = 0; i < Delegates.Length; i++)
                    {
                        Delegate handler = Delegates[i];
                        try
                        {
                            ((EventHandler)handler)(null, EventArgs.Empty);
                        }
                        catch (Exception ex)
                        {
                            // A failing handler is reported and the loop continues with the next
                            // one.
                            ExceptionHelp.HandleException("Motion.cs", "OnActiveMechUnitChanged", ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException("Motion.cs", "OnActiveMechUnitChanged", ex);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets and sets the non servo execution mode.
        /// </summary>
        public RobNonServoExecutionMode RobNonServoExecutionMode
        {
            get { return _nonServo; }
            set { _nonServo = value; }
        }

        /// <summary>
        /// Gets or sets the non I/O execution mode.
        /// </summary>
        public RobNonIOExecutionMode RobNonIOExecutionMode
        {
            get { return _nonIO; }
            set { _nonIO = value; }
        }

        /// <summary>
        /// Gets or sets the collision supervision (manual jog).
        /// </summary>
        public bool MotionSupervision
        {
            // Reads JogCollisionDetect; only the exact reply "On" yields true, and a
            // GeneralException goes to TraceHandledSystemExceptions and the getter reports false.
            get
            {
                bool bRet = false;
                try
                {
                    string strStatus = String.Empty;
                    _cServer.Get(Url, "JogCollisionDetect", String.Empty, out strStatus);
                    if (strStatus == "On")
                    {
                        bRet = true;
                    }
                }
                catch (GeneralException ex)
                {
                    ExceptionHelp.TraceHandledSystemExceptions(this, "get MotionSupervisionEnabled", ex);
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "get MotionSupervisionEnabled", ex);
                }
                return bRet;
            }
            set
            {
                try
                {
                    string strStatus = "Off";
                    if (value)
                    {
                        strStatus = "On";
                    }
                    // Sends "On" for true and "Off" for false; a GeneralException goes to
                    // TraceHandledSystemExceptions rather than to the rethrow helper used by
                    // RobNonMotionExecutionMode.
                    _cServer.Set(Url, "JogCollisionDetect", strStatus);
                }
                catch (GeneralException ex)
                {
                    ExceptionHelp.TraceHandledSystemExceptions(this, "set MotionSupervision", ex);
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "set MotionSupervision", ex);
                }
            }

        }

        /// <summary>
        /// Gets the status of the modal payload.
        /// </summary>
        public ModalPayloadActive ModalPayloadMode
        {
            get
            {
                ModalPayloadActive modalPayloadStatus = ModalPayloadActive.Off;
                try
                {
                    string strStatus = String.Empty;
                    _cServer.Get(Url, "ModalPayloadMode", String.Empty, out strStatus);
                    // Only the exact reply "-mode on" counts as On; any other reply, and a traced
                    // read failure, leaves Off.
                    if (strStatus == "-mode on")
                    {
                        modalPayloadStatus = ModalPayloadActive.On;
                    }
                }
                catch (GeneralException ex)
                {
                    ExceptionHelp.TraceHandledSystemExceptions(this, "ModalPayload", ex);
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "ModalPayload", ex);
                }
                return modalPayloadStatus;
            }
        }

        /// <summary>
        /// Gets the status of the absolute accuracy calculation.
        /// </summary>
        public AbsAccActive AbsoluteAccuracy
        {
            get
            {
                AbsAccActive absaccActiveStatus = AbsAccActive.Off;
                try
                {
                    string strStatus = String.Empty;
                    _cServer.Get(Url, "AbsaccActive", String.Empty, out strStatus);
                    // Any reply other than the exact string "On" gives Off.
                    if (strStatus == "On")
                    {
                        absaccActiveStatus = AbsAccActive.On;
                    }
                }
                catch (GeneralException ex)
                {
                    ExceptionHelp.TraceHandledSystemExceptions(this, "AbsoluteAccuracy", ex);
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "AbsoluteAccuracy", ex);
                }
                return absaccActiveStatus;
            }
        }

        /// <summary>
        /// Gets or sets the non motion execution mode. If the robot is in non motion mode or not.
        /// </summary>
        /// <value>On if robot is in non motion execution mode otherwise Off.</value>
        public RobNonMotionExecutionMode RobNonMotionExecutionMode
        {
            get
            {
                RobNonMotionExecutionMode nonMotionStatus = RobNonMotionExecutionMode.Off;
                try
                {
                    string strStatus = String.Empty;
                    _cServer.Get(Url, "NonMotionExecution", String.Empty, out strStatus);
                    if (strStatus == "On")
                    {
                        nonMotionStatus = RobNonMotionExecutionMode.On;
                    }
                }
                catch (GeneralException ex)
                {
                    // Unlike the other getters here, controller errors go to ReThrowException
                    // instead of being traced.
                    ExceptionHelp.ReThrowException(this, "get RobNonMotionExecutionMode", ex);
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "get RobNonMotionExecutionMode", ex);
                }
                return nonMotionStatus;
            }
            set
            {
                try
                {
                    // value.ToString() sends the enum member name, so On and Off travel as "On"
                    // and "Off", the same text the getter compares against.
                    _cServer.Set(Url, "NonMotionExecution", value.ToString());
                }
                catch (GeneralException ex)
                {
                    ExceptionHelp.ReThrowException(this, "set RobNonMotionExecutionMode", ex);
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "set RobNonMotionExecutionMode", ex);
                }
            }
        }

        /// <summary>
        /// Gets all available MechUnits, in the active task,
        /// excluding IntegratedMechUnits.
        /// </summary>
        public MechUnitInfoCollection MechUnits
        {
            get
            {
                try
                {
                    // Built once per instance: later reads return the same collection, so changes
                    // on the controller after the first read are not seen through this instance.
                    if (_mechUnitInfos == null)
                    {
                        _mechUnitInfos = new MechUnitInfoCollection();

                        RobObjectInfo[] mechNames;
                        // Children are listed under Url plus "/MECHUNITS"; after the constructor
                        // has run, the path ends in "/MOTIONSYSTEM/MECHUNITS".
                        StringBuilder sb = new StringBuilder(this.Url);
                        sb.Append("/MECHUNITS");
                        using (ObjectBrowser objBrw = new ObjectBrowser())
                        {
                            objBrw.GetChildren(sb.ToString(), out mechNames);
                            foreach (RobObjectInfo robObjectInfo in mechNames)
                            {
                                // Each child name is resolved into a MechUnitInfo by querying the
                                // controller, then wrapped in a temporary MechUnit only to test
                                // IsIntegratedUnit; integrated units are left out.
                                MechUnitInfo info = MechUnitInfo.CreateFromName(robObjectInfo.Name);
                                using (MechUnit mechUnit = new MechUnit(info))
                                {
                                    if (!mechUnit.IsIntegratedUnit)
                                    {
                                        _mechUnitInfos.Add(info);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (GeneralException ex)
                {
                    // Clearing the cache on failure makes the next read rebuild it instead of
                    // returning a partly filled list.
                    _mechUnitInfos = null;
                    ExceptionHelp.ReThrowException(this, "MechUnits", ex);
                }
                catch (Exception ex)
                {
                    _mechUnitInfos = null;
                    ExceptionHelp.GenerateException(this, "MechUnits", ex);
                }
                return _mechUnitInfos;
            }
        }

        /// <summary>
        /// Gets all mechanical units coordinated with the current active mechanical unit 
        /// including the current mechanical unit.
        /// </summary>
        public MechUnitInfoCollection CoordinatedMechUnits
        {
            get
            {
                MechUnitInfoCollection mechUnitInfos = null;
                try
                {
                    // A new collection on each call, filled from the active unit's coordination
                    // list; each name is matched against the cached MechUnits, so a name missing
                    // there, such as an integrated unit, gives a default MechUnitInfo with null
                    // Url and Name.
                    mechUnitInfos = new MechUnitInfoCollection();
                    string[] strMechUnit = GetCoordinatedMechUnitsName();
                    foreach (string str in strMechUnit)
                    {
                        mechUnitInfos.Add(GetMechUnitInfoFromName(str));
                    }
                }
                catch (GeneralException ex)
                {
                    ExceptionHelp.ReThrowException(this, "CoordinatedMechUnits", ex);
                    mechUnitInfos = null;
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "CoordinatedMechUnits", ex);
                    mechUnitInfos = null;
                }
                return mechUnitInfos;
            }
        }

        /// <summary>
        /// Check if there exist a mechunit coordination with the current mechunit.
        /// </summary>
        public bool CoordinationExist
        {
            get
            {
                // The coordination list includes the active unit itself, so a length of 1 means no
                // other unit is coordinated: 1 gives false, 2 or more gives true. This getter has
                // no catch of its own.
                string[] strMechUnit = GetCoordinatedMechUnitsName();
                return (strMechUnit.Length > 1);
            }
        }

        /// <summary>
        /// Gets and sets the name of the current active mechanical unit.
        /// </summary>
        public string ActiveMechUnitName
        {
            get
            {
                string strActiveMechUnitName = String.Empty;
                try
                {
                    // Reads the MechUnit property; a NotFound error is rethrown, while other
                    // controller errors are traced and leave an empty string as the result.
                    _cServer.Get(Url, "MechUnit", String.Empty, out strActiveMechUnitName);
                }
                catch (GeneralException ex)
                {
                    ReturnCodeRobAPI ret = (ReturnCodeRobAPI)ex.HResult;
                    if (ret == ReturnCodeRobAPI.NotFound)
                        ExceptionHelp.ReThrowException(this, "ActiveMechUnitName", ex);
                    else
                        ExceptionHelp.TraceHandledSystemExceptions(this, "ActiveMechUnitName", ex);
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "ActiveMechUnitName", ex);
                }
                return strActiveMechUnitName;
            }
            set
            {
                try
                {
                    // The change event fires only after Set returns, so a name the controller
                    // rejects raises no ActiveMechUnitChanged.
                    _cServer.Set(Url, "MechUnit", value);
                    OnActiveMechUnitChanged();
                }
                catch (GeneralException ex)
                {
                    ExceptionHelp.ReThrowException(this, "ActiveMechUnitName", ex);
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "ActiveMechUnitName", ex);
                }
            }
        }

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public Motion()
        {
            try
            {
                // The count and the creation of the shared servers happen under one lock, so two
                // instances constructed at the same time create only one server of each kind.
                lock (_refCountObj)
                {
                    _refCount++;
                    if (_cServer == null)
                    {
                        _cServer = CmdServer.CreateCmdServer();
                    }
                    if (_eServer == null)
                    {
                        _eServer = EventServer.CreateEventServer();
                    }
                }
                // Every instance narrows the base Url to its /MOTIONSYSTEM child, which all
                // property queries in this class use.
                StringBuilder sb = new StringBuilder(Url);
                sb.Append("/MOTIONSYSTEM");
                Url = sb.ToString();
            }
            catch (GeneralException ex)
            {
                ReturnCodeRobAPI ret = (ReturnCodeRobAPI)ex.HResult;
                if (ret == ReturnCodeRobAPI.NoPermission)
                {
                    ExceptionHelp.ReThrowException(this, "Motion", ex);
                }
                else
                {
                    ExceptionHelp.GenerateException(this, "Motion", ex);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "Motion", ex);
            }
        }

        /// <summary>
        /// Runs once before any static member is used and creates the two event locks, so the
        /// static Add and Remove methods can lock them even before any Motion exists.
        /// </summary>
        static Motion()
        {
            _cServer = null;
            _eServer = null;
            _lockActiveMechUnitChange = new object();
            _lockModeChange = new object();
        }

        /// <summary>
        /// Method used by other DCLbase objects.
        /// </summary>
        internal static int CallCmdServer(string url, string property, string arg, out string result)
        {
            // Lets code without a Motion reference query the controller: while at least one Motion
            // instance is alive it reuses the shared _cServer, otherwise it opens a temporary
            // CmdServer and disposes it after the single Get.
            result = String.Empty;
            try
            {
                lock (_refCountObj)
                {
                    if (_refCount > 0)
                    {
                        // Keeping the call inside _refCountObj stops Dispose from disposing
                        // _cServer while this Get is running.
                        return _cServer.Get(url, property, arg, out result);
                    }
                }
                using (CmdServer cServer = CmdServer.CreateCmdServer())
                {
                    return cServer.Get(url, property, arg, out result);
                }
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException("Motion.cs", "CallCmdServer", ex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException("Motion.cs", "CallCmdServer", ex);
            }
            // Reached only when the exception helpers return instead of throwing; -1 then stands
            // for failure.
            return -1;
        }

        /// <summary>
        /// Returns MechUnitInfo matching name, if not found an empty MechUnitInfo is returned.
        /// </summary>
        public MechUnitInfo GetMechUnitInfoFromName(string name)
        {
            // The default struct has null Url and Name, zero axes and default enum values; that is
            // what callers get when no unit matches.
            MechUnitInfo mechUnitInfo = new MechUnitInfo();
            try
            {
                // Searches the cached MechUnits, so integrated units are never found; names are
                // compared with case-sensitive ordinal equality and the first match wins.
                MechUnitInfoCollection mechUnitInfoArr = MechUnits;
                foreach (MechUnitInfo tmpMechUnitInfo in mechUnitInfoArr)
                {
                    if (tmpMechUnitInfo.Name == name)
                    {
                        mechUnitInfo = tmpMechUnitInfo;
                        break;
                    }
                }
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "GetMechUnitInfoFromName", ex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "GetMechUnitInfoFromName", ex);
            }
            return mechUnitInfo;
        }

        /// <summary>
        /// Get the activation mode and if it is activated for all mechanical units.
        /// </summary>
        public ActiveMode[] GetMechUnitsActivationModeList()
        {
            string strModeList = string.Empty;
            ActiveMode[] modeList = null;
            try
            {
                // The reply token at index 1 holds the unit count and each unit then takes six
                // tokens, with its name at offset 3 and its activation flag two tokens later. For
                // a count of 2 the names are read from tokens 3 and 9 and the flags from tokens 5
                // and 11.
                _cServer.Get(Url, "MecunitsMode", string.Empty, out strModeList);
                // Split keeps empty entries, so two separators in a row would shift every later
                // index.
                string[] strings = strModeList.Split(" \t".ToCharArray());
                // A count larger than the tokens provided raises IndexOutOfRangeException, which
                // the second catch handles with modeList left null.
                int noMechUnits = Convert.ToInt32(strings[1]);
                modeList = new ActiveMode[noMechUnits];
                int i = 3;
                for (int p = 0; p < noMechUnits; ++p)
                {
                    // Only the exact token "1" marks a unit as activated.
                    modeList[p] = new ActiveMode(strings[i], strings[i + 2] == "1");
                    i += 6;
                }
            }
            catch (GeneralException ex)
            {
                modeList = null;
                ExceptionHelp.ReThrowException(this, "GetMechUnitsActivationModeList", ex);
            }
            catch (Exception ex)
            {
                modeList = null;
                ExceptionHelp.GenerateException(this, "GetMechUnitsActivationModeList", ex);
            }
            return modeList;
        }

        /// <summary>
        /// Gets cyclic brake check state.
        /// </summary>
        /// <returns>Zero indicates success.</returns>
        public int GetCBCState(int driveModuleIndex, ref CBCState state)
        {
            string strState = string.Empty;
            int retnValue = -1;
            try
            {
                // For drive module 2 the argument string is "-drive_module 2".
                string args = string.Format("-drive_module {0}", driveModuleIndex);
                // The controller's return code becomes the result; it stays -1 if Get throws and
                // the helpers return.
                retnValue = _cServer.Get(Url, "CyclicBrakeCheckState", args, out strState);
                string[] strings = strState.Split(" \t".ToCharArray());

                // Tokens 1, 3 and 5 hold the next-check value, the test result and the status, and
                // the tokens between them are skipped; the word comparisons ignore case and any
                // unrecognized word maps to Invalid.
                state.NextCBC = Convert.ToInt32(strings[1]);
                
                string testResult = strings[3];
                if (testResult.Equals("ok", StringComparison.InvariantCultureIgnoreCase))
                    state.TestResult = CBCTestResult.OK;
                else if (testResult.Equals("warning", StringComparison.InvariantCultureIgnoreCase))
                    state.TestResult = CBCTestResult.Warning;
                else if (testResult.Equals("error", StringComparison.InvariantCultureIgnoreCase))
                    state.TestResult = CBCTestResult.Error;
                else if (testResult.Equals("undefined", StringComparison.InvariantCultureIgnoreCase))
                    state.TestResult = CBCTestResult.Undefined;
                else 
                    state.TestResult = CBCTestResult.Invalid;

                // Here "warning" maps to PreWarning and "required" to RequireCBC, so the status
                // words differ from the test result words above.
                string status = strings[5];
                if (status.Equals("ok", StringComparison.InvariantCultureIgnoreCase))
                    state.Status = CBCStatus.OK;
                else if (status.Equals("warning", StringComparison.InvariantCultureIgnoreCase))
                    state.Status = CBCStatus.PreWarning;
                else if (status.Equals("required", StringComparison.InvariantCultureIgnoreCase))
                    state.Status = CBCStatus.RequireCBC;
                else if (status.Equals("undefined", StringComparison.InvariantCultureIgnoreCase))
                    state.Status = CBCStatus.Undefined;
                else
                    state.Status = CBCStatus.Invalid;
                
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "GetCBCState", ex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "GetCBCState", ex);
            }
            return retnValue;
        }

        /// <summary>Releases the unmanaged resources allocated by the DclBase class 
        /// and optionally releases the managed resources. 
        /// The Dispose method leaves the DclBase in an unusable state. After calling 
        /// Dispose, you must release all references to the DclBase so the garbage collector 
        /// can reclaim the memory that the DclBase was occupying.</summary>
        /// <param name="disposing">If true releases both managed and unmanaged resources, 
        /// otherwise releases only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                // IsDisposed keeps a second Dispose on the same instance from decrementing the
                // shared count twice.
                if (!IsDisposed)
                {
                    // The finally below makes DclBase release its own part even when the shared
                    // teardown throws.
                    try
                    {
                        lock (_refCountObj)
                        {
                            _refCount--;
                            // The last instance tears down the shared state: the ModeChange
                            // subscription, both servers and the static handler lists, so a later
                            // Motion starts from scratch and handlers added through
                            // AddActiveMechUnitChangedEventHandler are dropped too.
                            if (_refCount <= 0)
                            {
                                if (_eServer != null)
                                {
                                    // The subscription is released before _eServer.Dispose, while
                                    // the server that owns it is still alive.
                                    Subscription sub = _subModeChange;
                                    if (sub != null)
                                    {
                                        _eServer.Unsubscribe(sub);
                                    }
                                    _eServer.Dispose();
                                    _eServer = null;
                                }
                                if (_cServer != null)
                                {
                                    _cServer.Dispose();
                                    _cServer = null;
                                }
                                // Reset to avoid inbalance, should not be possible.
                                _refCount = 0;

                                // These locks are taken while _refCountObj is held; the handler
                                // lists are cleared even if handlers are still registered.
                                lock (_lockActiveMechUnitChange)
                                {
                                    _activeMechUnitChangedHandler = null;
                                }

                                lock (_lockModeChange)
                                {
                                    _subModeChange = null;
                                    _evtModeChange = null;
                                }
                            }
                        }
                    }
                    finally
                    {
                        // Call base class
                        base.Dispose(disposing);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "Dispose", ex);
            }
        }

        #region Help methods

        /// <summary>
        /// Resolves the active unit's name, builds a temporary MechUnit for it and lets
        /// AdaptMechUnit fill in the coordinated unit names through that unit's client; the array
        /// starts empty so a handled failure returns zero names rather than null.
        /// </summary>
        private string[] GetCoordinatedMechUnitsName()
        {
            string[] mechUnitIDs = new string[0];
            try
            {
                // Coordination is taken from the active unit.
                MechUnitInfo info = MechUnitInfo.CreateFromName(ActiveMechUnitName);
                MechUnit mechUnit = new MechUnit(info);
                // The MechUnit is disposed once the names are copied out.
                using (mechUnit)
                {
                    AdaptMechUnit.GetCoordinatedMechUnits(mechUnit.MechUnitClient, ref mechUnitIDs);
                }
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "GetCoordinatedMechUnitsName", ex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "GetCoordinatedMechUnitsName", ex);
            }
            return mechUnitIDs;
        }
        #endregion
        #region IDisposable Members
        /// <summary>
        /// The explicit interface implementation forwards to DclBase's public Dispose, which is
        /// what a using block on a Motion calls.
        /// </summary>
        void IDisposable.Dispose()
        {
            base.Dispose();
        }
        #endregion
    }
}
