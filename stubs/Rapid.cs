// Stand-in for the robot controller's RAPID execution: it is not rebuilt here. Setting the
// property Execution of ControllerUrl + "/RAPID" to Running or Stopped on the stand-in command
// server plays a program's start or end, and every live Rapid raises ExecutionChange.
using System;
using DRAVEVIO.Robotics.Dcl.Internal;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
    internal class Rapid : IDisposable
    {
        public delegate void ExecutionChangeHandler(object sender, ExecutionArgs args);

        public class ExecutionArgs : EventArgs
        {
            private ExecutionEvent _executionEvent;

            internal ExecutionArgs(ExecutionEvent executionEvent)
            {
                _executionEvent = executionEvent;
            }

            public ExecutionEvent ExecutionEvent
            {
                get { return _executionEvent; }
            }
        }

        public event ExecutionChangeHandler ExecutionChange;

        public Rapid()
        {
            StandInController.AddRapid(this);
        }

        internal void OnExecutionChange(ExecutionEvent executionEvent)
        {
            ExecutionChangeHandler handler = ExecutionChange;
            if (handler != null)
            {
                handler(this, new ExecutionArgs(executionEvent));
            }
        }

        public void Dispose()
        {
            StandInController.RemoveRapid(this);
        }
    }
}
