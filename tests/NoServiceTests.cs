/*
 * Checks that SynchroniseListener reports failure and writes a trace error when no notification
 * service is listening. Both Start and a Ping before any Start must return false and leave an
 * expected fragment in the trace output. Sharing the "Sync notification service" collection with
 * ServiceTests keeps xUnit from running these while ServiceFixture's host is open.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;
using Leap.Timesheet.Synchronisation.Receiver;

[Collection("Sync notification service")]
public class NoServiceTests
{
    /// <summary>
    /// Adds a listener over a StringWriter to the process-wide Trace.Listeners for the duration of
    /// the action, so any Trace.TraceError raised meanwhile, such as LogHelper's, is captured. The
    /// finally removes it even when the action throws, so later tests don't keep writing into it.
    /// </summary>
    private static string Logged(Func<bool> action, out bool result)
    {
        var log = new StringWriter();
        var listener = new TextWriterTraceListener(log);
        Trace.Listeners.Add(listener);
        try
        {
            result = action();
        }
        finally
        {
            Trace.Listeners.Remove(listener);
        }
        return log.ToString();
    }

    [Fact]
    public void StartWithNothingListeningFailsAndLogs()
    {
        bool started;
        string log = Logged(() => new SynchroniseListener(7).Start(Guid.NewGuid()), out started);
        Assert.False(started);
        Assert.Contains("Start()", log);
    }

    [Fact]
    public void PingBeforeStartFailsAndLogs()
    {
        bool pinged;
        string log = Logged(() => new SynchroniseListener(7).Ping(), out pinged);
        Assert.False(pinged);
        Assert.Contains("Failed to Ping", log);
    }
}
