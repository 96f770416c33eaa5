// Example host for the driver-converter plug-ins (007-010, 012): it does the version converter's
// part and no more. It loads the converter class, hands it an export context over an open
// Firebird connection, and writes each saved entity to <EntityType>.xml in the output folder.
//   ConverterHost <converter.dll> <Full.Class.Name> <firebird connection string> <output folder>
//   ConverterHost <converter.dll> <Full.Class.Name> --convert <specificParams.xml> <old=new,...> <tempId=new,...> <output.xml>
namespace ConverterHost
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Xml.Linq;
    using FirebirdSql.Data.FirebirdClient;
    using VersionConverter.Common;

    internal sealed class ExportContext : IExportContext
    {
        private readonly string _outputFolder;

        public ExportContext(string driverName, FbConnection connection, string outputFolder)
        {
            DriverName = driverName;
            Connection = connection;
            _outputFolder = outputFolder;
        }

        public string DriverName { get; }

        public FbConnection Connection { get; }

        public void LogEvent(string message) => Console.WriteLine(message);

        public void ReportProgress(int percent) => Console.WriteLine($"{percent}%");

        public void SaveEntity(EntityType type, XElement info) => info.Save(Path.Combine(_outputFolder, type + ".xml"));
    }

    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.Error.WriteLine("usage: ConverterHost <converter.dll> <Full.Class.Name> <connection string> <output folder>");
                Console.Error.WriteLine("   or: ConverterHost <converter.dll> <Full.Class.Name> --convert <specificParams.xml> <old=new,...> <tempId=new,...> <output.xml>");
                return 2;
            }

            var converter = Activator.CreateInstance(Assembly.LoadFrom(Path.GetFullPath(args[0])).GetType(args[1], true));
            if (args[2] == "--convert")
            {
                var result = ((ISpecificParamsSdnConverter)converter).Convert(XElement.Load(args[3]), ParseMap(args[4]), ParseMap(args[5]));
                Console.WriteLine(result == null ? "null" : "converted");
                result?.Save(args[6]);
                return 0;
            }

            Directory.CreateDirectory(args[3]);
            using (var connection = new FbConnection(args[2]))
            {
                connection.Open();
                var exported = ((IDriverConverter)converter).ExportDriver(new ExportContext(args[1], connection, args[3]));
                Console.WriteLine("ExportDriver: " + exported);
                return exported ? 0 : 1;
            }
        }

        private static Dictionary<int, int> ParseMap(string text) =>
            text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(pair => pair.Split('='))
                .ToDictionary(pair => int.Parse(pair[0]), pair => int.Parse(pair[1]));
    }
}
