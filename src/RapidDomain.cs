using System.Globalization;

namespace DRAVEVIO.Robotics.Controllers.RapidDomain
{
    /// <summary>
    /// The coordinate system a position is given in, or a unit is jogged in.
    /// </summary>
    public enum CoordinateSystemType
    {
        World,
        Base,
        Tool,
        WorkObject,
    }

    /// <summary>
    /// A position [x,y,z] in mm.
    /// </summary>
    public struct Pos
    {
        public float X;
        public float Y;
        public float Z;

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "[{0},{1},{2}]", X, Y, Z);
        }
    }

    /// <summary>
    /// An orientation as the quaternion [q1,q2,q3,q4].
    /// </summary>
    public struct Orient
    {
        public double Q1;
        public double Q2;
        public double Q3;
        public double Q4;

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "[{0},{1},{2},{3}]", Q1, Q2, Q3, Q4);
        }
    }

    /// <summary>
    /// The axis configuration [cf1,cf4,cf6,cfx] of a robot position.
    /// </summary>
    public struct ConfData
    {
        public int Cf1;
        public int Cf4;
        public int Cf6;
        public int Cfx;

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "[{0},{1},{2},{3}]", Cf1, Cf4, Cf6, Cfx);
        }
    }

    /// <summary>
    /// The positions of the external axes a to f.
    /// </summary>
    public struct ExtJoint
    {
        public float Eax_a;
        public float Eax_b;
        public float Eax_c;
        public float Eax_d;
        public float Eax_e;
        public float Eax_f;
    }

    /// <summary>
    /// The positions of the robot axes 1 to 6.
    /// </summary>
    public struct RobJoint
    {
        public float Rax_1;
        public float Rax_2;
        public float Rax_3;
        public float Rax_4;
        public float Rax_5;
        public float Rax_6;
    }

    /// <summary>
    /// A frame: a position and an orientation.
    /// </summary>
    public struct Pose
    {
        public Pos Trans;
        public Orient Rot;

        public override string ToString()
        {
            return "[" + Trans.ToString() + "," + Rot.ToString() + "]";
        }
    }

    /// <summary>
    /// A robot position: the tool's frame, the axis configuration and the external axes.
    /// </summary>
    public struct RobTarget
    {
        public Pos Trans;
        public Orient Rot;
        public ConfData Robconf;
        public ExtJoint Extax;
    }

    /// <summary>
    /// A position given as the values of the robot axes and the external axes.
    /// </summary>
    public struct JointTarget
    {
        public RobJoint RobAx;
        public ExtJoint ExtAx;
    }
}
