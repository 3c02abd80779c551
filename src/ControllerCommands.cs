/*
 * Holds one process-wide static table mapping string keys to integer values.
 */
using System.Collections.Generic;

internal class ControllerCommands
{
    /// <summary>
    /// Has no initializer, so it stays null until something assigns it.
    /// </summary>
    internal static Dictionary<string, int> Commands;
}
