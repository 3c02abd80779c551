// Stand-in for the robot controller's object browser: it is not rebuilt here. It lists the objects
// of the stand-in controller (StandInController) one level below a URL.
using System;
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.Dcl.Internal
{
    internal class RobObjectInfo
    {
        private string _name;

        internal RobObjectInfo(string name)
        {
            _name = name;
        }

        public string Name
        {
            get { return _name; }
        }
    }

    internal class ObjectBrowser : IDisposable
    {
        public void GetChildren(string url, out RobObjectInfo[] children)
        {
            List<string> names = StandInController.Children(url);
            children = names.ConvertAll(name => new RobObjectInfo(name)).ToArray();
        }

        public void Dispose()
        {
        }
    }
}
