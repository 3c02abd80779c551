// Stand-in for the robot controller's configuration database: it is not rebuilt here. A
// configuration value is kept in the stand-in controller (StandInController) under its path.
using System;
using DRAVEVIO.Robotics.Dcl.Internal;

namespace DRAVEVIO.Robotics.Dcl.Cfg
{
    internal class Cfg : IDisposable
    {
        public void ReadData(string path, out string value)
        {
            value = StandInController.Get(path, string.Empty, string.Empty);
        }

        public void WriteData(string path, string value)
        {
            StandInController.Store(path, string.Empty, string.Empty, value);
        }

        public void Dispose()
        {
        }
    }
}
