// Stand-in for ChangeSDN.exe, the Windows tool that rewrites the device numbers inside a copy of
// the converted settings storage (DominationConverter runs it in the program folder as:
// ChangeSDN.exe "tmpDomConverted.stg" "DominOldSdn.txt" "DominNewSdn.txt").
// Works on the plain form DomKSVintoDomination's stand-in writes: one device a line,
// "<device number>;<rest>". Line i of the old-number file pairs with line i of the new-number
// file; every device whose number is in the old list gets the paired new number (all at once, so
// numbers are not rewritten twice). Exits 0, or -1 with the storage untouched on bad input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Stubs.ChangeSDN
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: ChangeSDN.exe <storage> <old numbers> <new numbers>");
                return -1;
            }
            try
            {
                int[] oldNumbers = ReadNumbers(args[1]);
                int[] newNumbers = ReadNumbers(args[2]);
                if (oldNumbers.Length != newNumbers.Length)
                {
                    Console.Error.WriteLine("the number files differ in length");
                    return -1;
                }
                var map = new Dictionary<int, int>();
                for (int i = 0; i < oldNumbers.Length; i++)
                    map[oldNumbers[i]] = newNumbers[i];

                string[] lines = File.ReadAllLines(args[0]);
                int changed = 0;
                for (int i = 0; i < lines.Length; i++)
                {
                    int separator = lines[i].IndexOf(';');
                    int number;
                    if (separator > 0 && int.TryParse(lines[i].Substring(0, separator), out number) && map.ContainsKey(number))
                    {
                        lines[i] = map[number] + lines[i].Substring(separator);
                        changed++;
                    }
                }
                File.WriteAllLines(args[0], lines);
                Console.WriteLine("Changed " + changed + " device number(s)");
                return 0;
            }
            catch (Exception ex) when (ex is IOException || ex is FormatException || ex is UnauthorizedAccessException)
            {
                Console.Error.WriteLine(ex.Message);
                return -1;
            }
        }

        private static int[] ReadNumbers(string path)
        {
            return File.ReadAllLines(path).Where(l => l.Trim().Length > 0).Select(l => int.Parse(l.Trim())).ToArray();
        }
    }
}
