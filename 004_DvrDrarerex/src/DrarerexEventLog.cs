using System;
using System.Diagnostics;
using System.IO;

namespace DvrDrarerex
{
    /// <summary>
    /// Error log of the plug-in: one file a day, DrarerexLogs/&lt;year&gt;.&lt;month&gt;.&lt;day&gt;.log beside the
    /// host program. A failure to write is dropped, so logging never throws into the caller.
    /// </summary>
    public static class DrarerexEventLog
    {
        private static readonly object sync = new object();

        public static void WriteEntry(string Message, EventLogEntryType Type)
        {
            try
            {
                DateTime now = DateTime.Now;
                string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DrarerexLogs");
                lock (sync)
                {
                    Directory.CreateDirectory(folder);
                    File.AppendAllText(Path.Combine(folder, now.Year + "." + now.Month + "." + now.Day + ".log"),
                        now.ToString("HH:mm:ss.fff") + " " + Type + " " + Message + Environment.NewLine);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
