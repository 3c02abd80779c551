using System;

namespace DRAVEVIO.Robotics.Dcl
{
    /// <summary>
    /// The base of every SDK object that talks to the controller: it knows the controller's URL,
    /// the object's own URL below it and the client id, and it is disposed once.
    /// </summary>
    public abstract class DclBase : IDisposable
    {
        /// <summary>
        /// The controller's root in every URL: units are found below ControllerUrl + "/MOTIONSYSTEM"
        /// and the configuration below ControllerUrl + "/CONFIG".
        /// </summary>
        public const string ControllerUrl = "ctrl";

        private string _url = ControllerUrl;
        private bool _isDisposed;

        /// <summary>
        /// The URL of this object; subclasses narrow it below the controller's root.
        /// </summary>
        protected string Url
        {
            get { return _url; }
            set { _url = value; }
        }

        /// <summary>
        /// The id this program uses as the controller's client.
        /// </summary>
        internal uint ClientID
        {
            get { return (uint)Environment.ProcessId; }
        }

        protected bool IsDisposed
        {
            get { return _isDisposed; }
        }

        ~DclBase()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            if (!_isDisposed)
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            _isDisposed = true;
        }
    }

    /// <summary>
    /// The data of an SDK event: when it happened.
    /// </summary>
    public class DclEventArgs : EventArgs
    {
        private DateTime _time;

        public DclEventArgs(DateTime time)
        {
            _time = time;
        }

        public DateTime Time
        {
            get { return _time; }
        }
    }
}
