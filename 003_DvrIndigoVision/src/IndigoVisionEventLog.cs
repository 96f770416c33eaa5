/*
 * Writes timestamped messages to one log file per day in a folder beside the executable, filtered
 * by level and serialized by a lock. Before each write it checks the free space on the
 * executable's drive. When space is short, it deletes the oldest dated log through
 * ReleaseDiskSpace.
 */
using System;
using System.IO;

namespace DvrIndigoVision
{
    public static class IndigoVisionEventLog
    {
        private static String exePath = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Free-space threshold in megabytes; isMemoryEnough turns 10 into 10 × 1024 × 1024 =
        /// 10485760 bytes.
        /// </summary>
        private static int minMemoryValue = 10;

        private static int logLevel = 0;

        /// <summary>
        /// Set once the folder exists, so CreateDirectory runs only on the first write of the
        /// process. It is read and written under syncRoot.
        /// </summary>
        private static bool isInit = false;

        private static Object syncRoot = new Object();

        /// <summary>
        /// Appends the message to IndigoVisionLogs/year.month.day.log beside the executable.
        /// logLevel 0 writes every level, otherwise levels up to it (see EventCode). While the drive
        /// has less than minMemoryValue megabytes free the oldest log is deleted, and the message is
        /// dropped if that did not free enough. Failures are ignored.
        /// </summary>
        public static void WriteEntry(String Message, Int32 messageLevel)
        {
            // With logLevel 2, levels 1 and 2 are written and level 4 is skipped.
            if (logLevel != 0 && messageLevel > logLevel)
                return;
            try
            {
                String directory = Path.Combine(exePath, "IndigoVisionLogs");
                lock (syncRoot)
                {
                    if (!isInit)
                    {
                        Directory.CreateDirectory(directory);
                        isInit = true;
                    }
                    if (!isMemoryEnough(minMemoryValue))
                    {
                        ReleaseDiskSpace();
                        if (!isMemoryEnough(minMemoryValue))
                            return;
                    }
                    DateTime now = DateTime.Now;
                    // Date parts are not zero-padded, so day 7 of month 3 ends the name in
                    // 3.7.log, the form that ReleaseDiskSpace parses. The level prints by its
                    // EventLogEntryType name, so 1 prints as Error.
                    File.AppendAllText(Path.Combine(directory, now.Year + "." + now.Month + "." + now.Day + ".log"),
                        now.ToString("HH:mm:ss.fff") + " " + (System.Diagnostics.EventLogEntryType)messageLevel + ": " + Message + "\r\n");
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Passes the enum's numeric value, which matches the EventCode constants.
        /// </summary>
        public static void WriteEntry(String Message, System.Diagnostics.EventLogEntryType Type)
        {
            WriteEntry(Message, (Int32)Type);
        }

        /// <summary>
        /// Message levels, the values of EventLogEntryType.
        /// </summary>
        public static class EventCode
        {
            public const Int32 Error = 1;
            public const Int32 Warning = 2;
            public const Int32 Information = 4;
        }

        /// <summary>
        /// Finds the oldest log by parsing year.month.day from each file name, comparing year, then
        /// month, then day, and deletes that file. Names without .log, and names whose parts do not
        /// parse as numbers, are skipped, and delete failures are ignored.
        /// </summary>
        public static void ReleaseDiskSpace()
        {
            bool isFirst = true;
            Int32 lessYear = 0;
            Int32 lessMonth = 0;
            Int32 lessDay = 0;

            String[] allFiles = Directory.GetFiles(Path.Combine(exePath, "IndigoVisionLogs"));
            Int32 startIndex;
            int endIndex;

            Int32 tmpYear = -1;
            Int32 tmpMonth = -1;
            Int32 tmpDay = -1;

            foreach (String file in allFiles)
            {
                startIndex = file.LastIndexOf(Path.DirectorySeparatorChar);
                endIndex = file.LastIndexOf(".log");
                if (startIndex != -1 && endIndex != -1)
                {
                    // The text between the last separator and ".log" is split on dots, so
                    // "2014.3.7.log" yields "2014", "3" and "7".
                    String[] dates = file.Substring(startIndex+1, endIndex - startIndex-1).Split('.');
                    tmpYear = -1;
                    tmpMonth = -1;
                    tmpDay = -1;
                    if (Int32.TryParse(dates[0], out tmpYear) && Int32.TryParse(dates[1], out tmpMonth) && Int32.TryParse(dates[2], out tmpDay))
                    {
                        // Trace for files 5.3.7, 4.12.1 and 4.11.30 in that order: the first sets
                        // 5/3/7. The second has a smaller year and gives 4/12/1. The third has an
                        // equal year and a smaller month and gives 4/11/30.
                        if (isFirst)
                        {
                            isFirst = false;
                            lessYear = tmpYear;
                            lessMonth = tmpMonth;
                            lessDay = tmpDay;
                        }
                        else
                        {
                            if (tmpYear < lessYear)
                            {
                                lessYear = tmpYear;
                                lessMonth = tmpMonth;
                                lessDay = tmpDay;
                            }
                            if (tmpYear == lessYear)
                            {
                                if (tmpMonth < lessMonth)
                                {
                                    lessMonth = tmpMonth;
                                    lessDay = tmpDay;
                                }
                                if (tmpMonth == lessMonth)
                                {
                                    if (tmpDay < lessDay)
                                    {
                                        lessDay = tmpDay;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // When exactly one file exists and it parsed, nothing is deleted.
            if (isFirst || (allFiles.Length > 1))
            {
                // Rebuilt without padding, matching the names that WriteEntry creates.
                String candidateFile = lessYear.ToString() + "." + lessMonth.ToString() + "." + lessDay.ToString() + ".log";
                if (File.Exists(Path.Combine(exePath, "IndigoVisionLogs", candidateFile)))
                {
                    try
                    {
                        File.Delete(Path.Combine(exePath, "IndigoVisionLogs", candidateFile));
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Returns whether the drive holding the executable has at least the given megabytes free.
        /// If no drive name equals the path root, it returns false, so WriteEntry drops the message
        /// after trying a cleanup.
        /// </summary>
        private static bool isMemoryEnough(int minMemoryValue)
        {
            long minMemoryValueB = minMemoryValue*1024L*1024L;
            // The root of the path, such as "C:\" or "/", is compared with DriveInfo.Name.
            String driveNmae = Path.GetPathRoot(exePath);
            DriveInfo[] ds = DriveInfo.GetDrives();
            foreach (DriveInfo d in ds)
            {
                if (d.Name == driveNmae)
                {
                    if (d.AvailableFreeSpace < minMemoryValueB)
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
