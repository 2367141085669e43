using System;
using System.Diagnostics;

namespace Leap.Timesheet.Common
{
    public static class LogHelper
    {
        // Errors go through Trace, so the host program's config decides where they are written
        public static void LogError(string message)
        {
            Trace.TraceError(message);
        }

        public static void LogError(string message, Exception ex)
        {
            Trace.TraceError(message + ex);
        }
    }
}
