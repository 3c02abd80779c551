using System;
using System.Collections;
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
    /// <summary>
    /// The RAPID data type of a method parameter.
    /// </summary>
    public enum RapidDataType
    {
        Num,
        RobTarget,
        Pose,
        MethodParameterCollection,
    }

    /// <summary>
    /// Whether RAPID execution is starting or ending.
    /// </summary>
    public enum ExecutionEvent
    {
        Entering,
        Exiting,
    }

    /// <summary>
    /// Runs a method with the parameters the caller filled in.
    /// </summary>
    public delegate MethodReadyEventArgs RunMethodDelegate(Method method, MethodParameterCollection parameters);

    /// <summary>
    /// Commits the succeeded result of a method to the controller.
    /// </summary>
    public delegate void CommitMethodDelegate(Method method, MethodReadyEventArgs result);

    /// <summary>
    /// A procedure offered by a mechanical unit (a calibration, a frame definition). A method
    /// without a RunMethodCallback is only listed.
    /// </summary>
    public class Method
    {
        private string _name;
        private string _id;
        private string _grant;
        private MethodParameterCollection _parameters = new MethodParameterCollection();

        public Method(string name, string id, string grant)
        {
            _name = name;
            _id = id;
            _grant = grant;
        }

        public string Name
        {
            get { return _name; }
        }

        public string Id
        {
            get { return _id; }
        }

        /// <summary>
        /// The grant the user needs to run the method.
        /// </summary>
        public string Grant
        {
            get { return _grant; }
        }

        public MethodParameterCollection Parameters
        {
            get { return _parameters; }
        }

        public RunMethodDelegate RunMethodCallback { get; set; }

        public CommitMethodDelegate CommitMethodCallback { get; set; }
    }

    /// <summary>
    /// The methods of one kind that a mechanical unit offers.
    /// </summary>
    public class MethodCollection : List<Method>
    {
    }

    /// <summary>
    /// A named, typed parameter of a method, or a value of its result.
    /// </summary>
    public class MethodParameter
    {
        private string _name;
        private RapidDataType _type;

        public MethodParameter(string name, RapidDataType type)
        {
            _name = name;
            _type = type;
        }

        public MethodParameter(string name, RapidDataType type, object value)
            : this(name, type)
        {
            Value = value;
        }

        public string Name
        {
            get { return _name; }
        }

        public RapidDataType Type
        {
            get { return _type; }
        }

        public object Value { get; set; }
    }

    /// <summary>
    /// The parameters of a method, in order.
    /// </summary>
    public class MethodParameterCollection : ArrayList
    {
        public new MethodParameter this[int index]
        {
            get { return (MethodParameter)base[index]; }
        }

        public int Add(MethodParameter parameter)
        {
            return base.Add(parameter);
        }

        /// <summary>
        /// The parameter with that name, or null.
        /// </summary>
        public MethodParameter GetParamItem(string name)
        {
            foreach (MethodParameter parameter in this)
            {
                if (parameter.Name == name)
                {
                    return parameter;
                }
            }
            return null;
        }

        /// <summary>
        /// A copy whose parameters, and any nested collection, are new objects.
        /// </summary>
        public MethodParameterCollection CloneDeep()
        {
            MethodParameterCollection copy = new MethodParameterCollection();
            foreach (MethodParameter parameter in this)
            {
                MethodParameterCollection nested = parameter.Value as MethodParameterCollection;
                copy.Add(new MethodParameter(parameter.Name, parameter.Type,
                                             nested != null ? nested.CloneDeep() : parameter.Value));
            }
            return copy;
        }
    }

    /// <summary>
    /// The outcome of running a method: whether it succeeded and what it computed.
    /// </summary>
    public class MethodReadyEventArgs : EventArgs
    {
        private object _result;
        private bool _succeeded;

        public MethodReadyEventArgs(bool succeeded)
            : this(null, succeeded)
        {
        }

        public MethodReadyEventArgs(object result, bool succeeded)
        {
            _result = result;
            _succeeded = succeeded;
        }

        public object Result
        {
            get { return _result; }
        }

        public bool Succeeded
        {
            get { return _succeeded; }
        }
    }
}
