using System.Text.RegularExpressions;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
    /// <summary>
    /// Builds the RAPID value text that is sent to the controller.
    /// </summary>
    public static class RapidDataConverter
    {
        /// <summary>
        /// The values as one RAPID aggregate: "[v1,v2,...]".
        /// </summary>
        public static string CreateValues(params string[] values)
        {
            return "[" + string.Join(",", values) + "]";
        }

        /// <summary>
        /// The text without white space, so that a value stays one word of a command's arguments.
        /// </summary>
        public static string FormatDataString(string data)
        {
            return Regex.Replace(data, @"\s+", string.Empty);
        }
    }
}
