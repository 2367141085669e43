// Example host program: listens for the synchronise notices of one firm's timesheet
using System;
using Leap.Timesheet.Synchronisation.Receiver;

public static class Program
{
    public static void Main(string[] args)
    {
        // The first argument is required: with no arguments this throws IndexOutOfRangeException,
        // and a non-numeric value makes int.Parse throw FormatException.
        int firmCode = int.Parse(args[0]);
        // A second argument must parse as a GUID or the Guid constructor throws; without one, each
        // run subscribes under a fresh id.
        Guid timesheetId = args.Length > 1 ? new Guid(args[1]) : Guid.NewGuid();

        SynchroniseListener listener = new SynchroniseListener(firmCode);
        // The handler prints the firm code and id captured here and ignores sender and e.
        listener.SynchroniseNowEvent += (sender, e) => Console.WriteLine("Synchronise now: firm {0}, timesheet {1}", firmCode, timesheetId);
        Console.WriteLine("Started: {0}", listener.Start(timesheetId));

        string line;
        // The loop ends at end of input or on "stop", and lines other than the three commands are
        // ignored.
        while ((line = Console.ReadLine()) != null && line != "stop")
        {
            if (line == "ping")
            {
                Console.WriteLine("Ping: {0}", listener.Ping());
            }
            else if (line == "renew")
            {
                Console.WriteLine("Renew: {0}", listener.Renew(timesheetId));
            }
            else if (line == "expired")
            {
                Console.WriteLine("Expired: {0}", listener.IsExpired);
            }
        }
        listener.Stop();
    }
}
