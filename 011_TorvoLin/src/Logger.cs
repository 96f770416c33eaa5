/*
 * Writes the wizard's log files beside the program.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace TorvoLin {
    public static class Logger {
        private const string CardDuplicatesLogName = "CardDuplicates.log";

        /// <summary>
        /// The file the duplicate cards were last written to: the program's folder, or the temp
        /// folder when the program's folder cannot be written.
        /// </summary>
        public static string CardDuplicatesLogPath { get; private set; } =
            Path.Combine( AppDomain.CurrentDomain.BaseDirectory, CardDuplicatesLogName );

        /// <summary>
        /// Replaces the file's content with a dated header and one line per entry. It throws
        /// nothing, because WaitForm calls it outside any try.
        /// </summary>
        public static void SaveCardDuplicates( List<string> cardDuplicates ) {
            var lines = new List<string> {
                $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} Дубликаты карт доступа ({cardDuplicates.Count}):"
            };
            lines.AddRange( cardDuplicates );

            foreach ( var folder in new[] { AppDomain.CurrentDomain.BaseDirectory, Path.GetTempPath() } ) {
                try {
                    var path = Path.Combine( folder, CardDuplicatesLogName );
                    File.WriteAllLines( path, lines, Encoding.UTF8 );
                    CardDuplicatesLogPath = path;
                    return;
                }
                catch ( Exception ) {
                    // Try the next folder.
                }
            }
        }
    }
}
