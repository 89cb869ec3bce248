/*
 * Writes a Windows event log entry under one fixed source name, passing the caller's message,
 * entry type and event id straight through.
 */
using System.Diagnostics;

namespace WarmupSharePoint.Server.Helpers
{
  public static class Eventlog
  {
    private const string Source = "ALREVIO Warmup";

    public static void Write(string message, EventLogEntryType type, int eventId)
    {
      EventLog.WriteEntry(Source, message, type, eventId);
    }
  }
}
