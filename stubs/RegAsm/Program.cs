// Stand-in for RegAsm.exe, the .NET Framework's Windows tool that registers an assembly's
// classes for COM (DominationConverter runs it as: RegAsm.exe "<folder>/DvrDomination.dll" /codebase).
// There is no COM registration here: it only checks that the assembly it is given exists and
// loads, and exits 0; otherwise it prints why and exits 100.
using System;
using System.IO;
using System.Reflection;

namespace Stubs.RegAsm
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("RegAsm : error : no input file");
                return 100;
            }
            string path = Path.GetFullPath(args[0]);
            if (!File.Exists(path))
            {
                Console.Error.WriteLine("RegAsm : error : unable to locate input assembly '" + path + "'");
                return 100;
            }
            try
            {
                Assembly assembly = Assembly.LoadFrom(path);
                Console.WriteLine("Loaded " + assembly.FullName + " (no COM registration in this stand-in)");
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("RegAsm : error : " + ex.Message);
                return 100;
            }
        }
    }
}
