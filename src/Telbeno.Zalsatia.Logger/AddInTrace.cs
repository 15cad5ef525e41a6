/*
 * Sends exceptions to Trace as errors, with their full ToString text, and messages through
 * Trace.WriteLine, with the level's name as category.
 */
using System;
using System.Diagnostics;

namespace Telbeno.Zalsatia.Logger
{
    /// <summary>
    /// Writes the add-in's trace through System.Diagnostics.Trace.
    /// </summary>
    public static class AddInTrace
    {
        public static void WriteException(Exception exception)
        {
            Trace.TraceError(exception.ToString());
        }

        public static void WriteInfo(string message, TraceLevel level)
        {
            Trace.WriteLine(message, level.ToString());
        }
    }
}
