/*
 * Translates between numeric hardware driver identifiers and display names, and holds named
 * integer codes for device types. Unknown identifiers fall back to their decimal text, and the
 * reverse lookup parses such text back, so any identifier survives a round trip through its
 * display name.
 */
using System.Collections.Generic;
using System.Linq;

namespace VersionConverter.Common
{
    public static class StaticDataMap
    {
        /// <summary>
        /// Names must stay unique, because the reverse lookup returns the first entry whose name
        /// matches.
        /// </summary>
        private static readonly Dictionary<int, string> DriverNamesDictionary = new Dictionary<int, string>
        {
            {107, "SNMP"},
            {256, "Solrilor"},
            {257, "Streletz"},
            {258, "Zarya"},
            {259, "Intrepid-2"},
            {260, "Rubezh"},
            {261, "Vibron"},
            {263, "Schrack"},
            {264, "Routes"},
            {265, "Punktir-S"},
            {3473408, "PCNCliDrv"},
            {18546688, "PCNSrvDrv"},
            {385875968, "ESMI FX NET"},
            {402653184, "C2000"},
            {1392508928, "Peridect"},
            {1879048192, "Видео"},
            {1962934272, "Мурена"},
            {1979711488, "CT-Периметр"},
            {2046820352, "Forteza"},
            {2063597568, "Гроза"}
        };

        /// <summary>
        /// Example: 256 gives "Solrilor", while an unlisted 999 gives "999".
        /// </summary>
        public static string GetDriverNameById(int driverId)
        {
            if (!DriverNamesDictionary.TryGetValue(driverId, out var driverName))
                return driverId.ToString();

            return driverName;
        }

        public static int GetDriverIdByName(string driverName)
        {
            // The match is exact and case-sensitive; on a miss FirstOrDefault yields the default
            // pair (key 0, null name), which the next check detects.
            var kvp = DriverNamesDictionary.FirstOrDefault(x => x.Value == driverName);

            if (!kvp.Equals(default(KeyValuePair<int, string>)))
                return kvp.Key;

            // Falls back to numeric text, so "999" gives 999, while text that is neither a listed
            // name nor an integer, such as "solrilor", raises VersionConverterException with code -3.
            if (int.TryParse(driverName, out int result))
                return result;
            else
                throw new VersionConverterException(-3, "Некорректное имя либо идентификатор драйвера " + driverName);
        }

        /// <summary>
        /// Several names share a code: System, User and Driver are all 0, AlarmInput and AlarmZone
        /// are 6, and Plan and Map are 11, so a code cannot be turned back into a single name.
        /// </summary>
        public static class DevTypeCodes
        {
            public const int System = 0;
            public const int User = 0;
            public const int Driver = 0;
            public const int Camera = 1;
            public const int MCam = 2;
            public const int Door = 3;
            public const int Gate = 4;
            public const int CU = 5;
            public const int AlarmInput = 6;
            public const int AlarmZone = 6;
            public const int DetMet = 7;
            public const int Flame = 8;
            public const int Key = 9;
            public const int Out = 10;
            public const int Plan = 11;
            public const int Map = 11;
            public const int Zone = 12;
            public const int Part = 13;
            public const int AdrSmoke = 14;
            public const int AdrHeat = 15;
            public const int AdrFireKey = 16;
            public const int AdrSubZone = 17;
            public const int FireGroup = 18;
            public const int Reader = 19;
            public const int Keyboard = 20;
            public const int AllTimeAlarmZone = 21;
            public const int Turnstation = 22;
            public const int MonitorModule = 23;
            public const int ControlModule = 24;
            public const int Gateway = 25;
            public const int Server = 26;
            public const int PartsGroup = 27;
            public const int SolrilorMBNet = 28;
            public const int Oper = 29;
            public const int PanelUser = 30;
            public const int LocalPart = 31;
            public const int AddressDevice = 32;
            public const int RROP = 33;
            public const int GlobalPart = 34;
            public const int BRoute = 35;
            public const int BCheckpoint = 36;
            public const int Virtual1 = 37;
            public const int Virtual2 = 38;
            public const int Virtual3 = 39;
            public const int SolrilorMBESubNet = 40;
            public const int SolrilorMBEDevice = 41;
            public const int ComPort = 42;
            public const int Group = 43;
            public const int CUEsa = 44;
            public const int CUMesa = 45;
            public const int Script = 46;
            public const int OPSGroup = 47;
            public const int Lamp = 48;
        }
    }
}
