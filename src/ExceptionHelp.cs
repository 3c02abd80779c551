using System;
using System.Runtime.ExceptionServices;
using DRAVEVIO.Robotics.Dcl.Internal;
using DRAVEVIO.Robotics.Dcl.Rapid;

namespace DRAVEVIO.Robotics.Dcl
{
    /// <summary>
    /// Turns the errors met in the SDK into the exceptions its callers see. Every GenerateException
    /// and ReThrowException throws; HandleException and the two Trace methods only write a line.
    /// </summary>
    internal static class ExceptionHelp
    {
        /// <summary>
        /// A GeneralException or an argument error passes on unchanged; any other exception is
        /// wrapped in a GeneralException that holds it as InnerException.
        /// </summary>
        internal static void GenerateException(object source, string method, Exception exception)
        {
            if (exception is GeneralException || exception is ArgumentException)
            {
                ReThrowException(source, method, exception);
            }
            throw new GeneralException(exception.Message, exception.HResult, exception);
        }

        internal static void GenerateException(object source, string method, string message)
        {
            throw new GeneralException(message, method, SourceName(source), null);
        }

        /// <summary>
        /// A controller error: the return code becomes HResult and the adapter's text the message.
        /// </summary>
        internal static void GenerateException(object source, string method, ReturnCodeRobAPI code,
                                               ReturnCodeRobAPI[] expected, string message)
        {
            throw new GeneralException(message, (int)code, null);
        }

        internal static void ReThrowException(object source, string method, Exception exception)
        {
            ExceptionDispatchInfo.Capture(exception).Throw();
        }

        internal static void HandleException(object source, string method, Exception exception)
        {
            Write("Handled", source, method, exception, null);
        }

        internal static void TraceHandledSystemExceptions(object source, string method, Exception exception)
        {
            Write("Handled", source, method, exception, null);
        }

        internal static void TraceHandledSystemExceptions(object source, string method, Exception exception, string details)
        {
            Write("Handled", source, method, exception, details);
        }

        internal static void TraceUnhandledSystemExceptions(object source, string method, Exception exception)
        {
            Write("Unhandled", source, method, exception, null);
        }

        private static void Write(string kind, object source, string method, Exception exception, string details)
        {
            try
            {
                DclConsole.WriteLine("[{0}] {1}.{2}: {3}{4}", kind, SourceName(source), method,
                                     exception.Message, details);
            }
            catch (Exception)
            {
            }
        }

        private static string SourceName(object source)
        {
            return (source as string) ?? source.GetType().Name;
        }
    }
}
