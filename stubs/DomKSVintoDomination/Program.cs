// Stand-in for DomKSVintoDomination.exe, the Windows tool that converts the old video server's
// settings storage DominSrv.stg into the new driver's settings (DominationConverter runs it from
// the program folder as: DomKSVintoDomination.exe "<user>" "<password>" "<host>:<database path>").
// Plain form used by the stand-ins: DominSrv.stg and DomConverted.stg are text files with one
// device a line, "<device number>;<rest>" (ChangeSDN's stand-in rewrites the numbers).
// Beside itself it writes DomConverted.stg (the device lines of DominSrv.stg) and
// DominationSettings.xml: <driverList><driver host=".." database=".."><Config /></driver></driverList>.
// Exits 0, or -1 with nothing written when an argument or DominSrv.stg is missing.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Stubs.DomKSVintoDomination
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: DomKSVintoDomination.exe <user> <password> <host>:<database>");
                return -1;
            }
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            string source = Path.Combine(folder, "DominSrv.stg");
            if (!File.Exists(source))
            {
                Console.Error.WriteLine("DominSrv.stg not found in " + folder);
                return -1;
            }

            string[] devices = File.ReadAllLines(source).Select(l => l.Trim()).Where(l => l.Length > 0).ToArray();
            int colon = args[2].IndexOf(':');
            string host = colon < 0 ? string.Empty : args[2].Substring(0, colon);
            string database = args[2].Substring(colon + 1);

            File.WriteAllLines(Path.Combine(folder, "DomConverted.stg"), devices);
            new XDocument(
                new XElement("driverList",
                    new XElement("driver",
                        new XAttribute("host", host),
                        new XAttribute("database", database),
                        new XElement("Config"))))
                .Save(Path.Combine(folder, "DominationSettings.xml"));
            Console.WriteLine("Converted " + devices.Length + " device(s) for " + args[2]);
            return 0;
        }
    }
}
