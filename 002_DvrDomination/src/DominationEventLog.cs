/*
 * Writes diagnostic messages to one text file per day in a DominationLogs folder beside the
 * executable. Messages are filtered by level and written under a lock shared by all callers. A
 * message is skipped when the drive is nearly full even after ReleaseDiskSpace has deleted the
 * oldest log.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace DvrDomination
{
    public static class DominationEventLog
    {
        static string exePath = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Free-space limit in megabytes used by WriteEntry.
        /// </summary>
        static int minMemoryValue = 10;
        /// <summary>
        /// 0 means no level filtering.
        /// </summary>
        static int logLevel = 0;
        /// <summary>
        /// Set once the log folder has been created, so CreateDirectory is called only until it
        /// first succeeds.
        /// </summary>
        static bool isInit = false;
        static object syncRoot = new object();

        /// <summary>
        /// Appends the message to DominationLogs/year.month.day.log beside the executable. logLevel 0
        /// writes every level, otherwise levels up to it (Error 1, Warning 2, Information 4). While
        /// the drive has less than minMemoryValue megabytes free the oldest log is deleted, and the
        /// message is dropped if that did not free enough. Failures are ignored.
        /// </summary>
        public static void WriteEntry(string Message, int messageLevel)
        {
            // The level check runs before the lock, so filtered messages cost no file work.
            if (logLevel != 0 && messageLevel > logLevel)
                return;
            try
            {
                string strDirectory = Path.Combine(exePath, "DominationLogs");
                lock (syncRoot)
                {
                    if (!isInit)
                    {
                        Directory.CreateDirectory(strDirectory);
                        isInit = true;
                    }
                    // At most one log file is deleted per message before the message is given up.
                    if (!isMemoryEnough(minMemoryValue))
                    {
                        ReleaseDiskSpace();
                        if (!isMemoryEnough(minMemoryValue))
                            return;
                    }
                    DateTime now = DateTime.Now;
                    // Month and day are not zero-padded in the name, which is why ReleaseDiskSpace
                    // parses the numbers instead of comparing names. Casting the level prints its
                    // enum name, such as Error for 1, or the bare number when no name matches.
                    File.AppendAllText(Path.Combine(strDirectory, now.Year + "." + now.Month + "." + now.Day + ".log"),
                        now.ToString("HH:mm:ss.fff") + " " + (System.Diagnostics.EventLogEntryType)messageLevel + ": " + Message + "\r\n");
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Overload taking an event log entry type; its numeric value is used as the level.
        /// </summary>
        public static void WriteEntry(string Message, System.Diagnostics.EventLogEntryType Type)
        {
            WriteEntry(Message, (int)Type);
        }

        /// <summary>
        /// Finds the log with the earliest year, month and day in its name and deletes it. Files
        /// whose names do not parse as three numbers are skipped, and a failed delete is ignored.
        /// </summary>
        public static void ReleaseDiskSpace()
        {
            bool isFirst = true;
            int minYear = 0;
            int minMonth = 0;
            int minDay = 0;
            string strDirectory = Path.Combine(exePath, "DominationLogs");
            string[] arrFiles = Directory.GetFiles(strDirectory);
            for (int i = 0, c = arrFiles.Length; i < c; i++)
            {
                int slashPos = arrFiles[i].LastIndexOf(Path.DirectorySeparatorChar);
                int logPos = arrFiles[i].LastIndexOf(".log");
                if ((slashPos != -1) && (logPos != -1))
                {
                    // Takes the text between the last separator and the last .log, so a name of
                    // the form year.month.day.log splits into three numbers.
                    string[] logDate = arrFiles[i].Substring(slashPos + 1, logPos - slashPos - 1).Split('.');
                    int logYear = -1;
                    int logMonth = -1;
                    int logDay = -1;
                    if ((logDate.Length >= 3) &&
                            (Int32.TryParse(logDate[0], out logYear)) && (Int32.TryParse(logDate[1], out logMonth)) &&
                            (Int32.TryParse(logDate[2], out logDay)))
                    {
                        if (isFirst)
                        {
                            isFirst = false;
                            minYear = logYear;
                            minMonth = logMonth;
                            minDay = logDay;
                        }
                        else
                        {
                            // Year decides first, then month within the earliest year, then day
                            // within the earliest month.
                            if (logYear < minYear)
                            {
                                minYear = logYear;
                                minMonth = logMonth;
                                minDay = logDay;
                            }
                            if (logYear == minYear)
                            {
                                if (logMonth < minMonth)
                                {
                                    minMonth = logMonth;
                                    minDay = logDay;
                                }
                                if (logMonth == minMonth)
                                {
                                    if (logDay < minDay)
                                    {
                                        minDay = logDay;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // A folder holding only one file keeps it.
            if ((isFirst) || (arrFiles.Length > 1))
            {
                string fileName = minYear.ToString() + "." + minMonth.ToString() + "." + minDay.ToString() + ".log";
                if (File.Exists(Path.Combine(strDirectory, fileName)))
                {
                    try
                    {
                        File.Delete(Path.Combine(strDirectory, fileName));
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
        /// <summary>
        /// Checks the free space on the executable's drive against a limit in megabytes; for
        /// example, 10 gives 10,485,760 bytes. The drive is taken as the root of the path, such as
        /// "C:\" or "/", so a network path never matches and the result is false.
        /// </summary>
        private static bool isMemoryEnough(int minMemoryValue)
        {
            // The long literals make the product long, so limits above 2047 megabytes do not
            // overflow int.
            long safyMem = minMemoryValue * 1024L * 1024L;
            string exeDrive = Path.GetPathRoot(exePath);
            DriveInfo[] allDrives = DriveInfo.GetDrives();

            foreach (DriveInfo d in allDrives)
            {
                if (d.Name == exeDrive)
                {
                    if (d.AvailableFreeSpace < safyMem)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
