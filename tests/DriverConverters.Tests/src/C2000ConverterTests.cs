/*
 * Runs the C2000 converter once on the filled sample database and checks the saved driver tree,
 * groups, links, operator groups and passes. C2000Export puts the C2000.txt sample into the
 * current directory before the export if none is there, and removes it afterwards only when it put
 * it there. The base ExportFixture runs Prepare, then the export, then Cleanup, all in its
 * constructor. Every test shares that one export through IClassFixture, and the test constructor
 * picks the driver element out of the saved DriverList.
 */
namespace DriverConverters.Tests
{
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using VersionConverter.Common;
    using VersionConverter.Driver.C2000;
    using Xunit;

    public sealed class C2000Export : ExportFixture
    {
        // The converter reads <DEVICENAME>.txt from the current directory.
        private static readonly string ConfigFile = Path.Combine(Directory.GetCurrentDirectory(), "C2000.txt");
        /// <summary>
        /// Set only when Prepare copied the file, so Cleanup deletes a config it created and leaves
        /// one that already existed.
        /// </summary>
        private bool _copied;

        public C2000Export() : base("c2000.sql", new Converter())
        {
        }

        protected override void Prepare()
        {
            // An existing C2000.txt in the working directory is used as it is, so its content, not
            // the Data sample's, decides the parameters the tests see.
            if (!File.Exists(ConfigFile))
            {
                File.Copy(SampleDatabase.DataFile("C2000.txt"), ConfigFile);
                _copied = true;
            }
        }

        protected override void Cleanup()
        {
            if (_copied)
                File.Delete(ConfigFile);
        }
    }

    public class C2000ConverterTests : IClassFixture<C2000Export>
    {
        private readonly C2000Export _export;
        private readonly XElement _driver;

        public C2000ConverterTests(C2000Export export)
        {
            _export = export;
            // Runs for each test instance; if no DriverList was saved, the indexer throws
            // KeyNotFoundException here before any test body runs.
            _driver = export.Saved[EntityType.DriverList].Element("driver");
        }

        [Fact]
        public void ExportSavesTheDriverTreeFromTheRows()
        {
            Assert.True(_export.Result);
            // The keys are compared as an ordered array, so both the set of saved entity types and
            // the order the dictionary yields them in are checked.
            Assert.Equal(new[]
            {
                EntityType.DriverList, EntityType.DeviceGroupList, EntityType.DevTypeList,
                EntityType.OpsGroupList, EntityType.PassInfoList, EntityType.DeviceLinkList,
            }, _export.Saved.Keys.ToArray());

            Assert.Equal("C2000", _driver.Attr("name"));
            Assert.Equal("2", _driver.Attr("socketId"));
            Assert.Equal("COM1", _driver.Element("comPort").Attr("name"));

            // Each Device call uses Single, so it also asserts that exactly one child device
            // carries that name.
            var device = _driver.Device("Приборы").Device("Прибор");
            Assert.Equal("402653952", device.Attr("oldSdn"));
            Assert.Equal("3", device.Attr("address"));
            var zone = device.Device("Зоны").Device("Зона");
            Assert.Equal("1", zone.Attr("address"));
            Assert.Equal("6", zone.Attr("devType"));
            Assert.Equal("1", device.Device("Реле").Device("Реле").Attr("address"));
            Assert.Equal("1", _driver.Device("Разделы").Device("Раздел").Attr("address"));
            Assert.Equal("2", _driver.Device("Группы разделов").Device("Группа").Attr("address"));
        }

        [Fact]
        public void DeviceParamsComeFromTheWindows1251ConfigFile()
        {
            // The config text sits two SpecificParams levels down; Contains checks only that the
            // given line appears in it as a substring.
            var config = (string)_driver.Device("Настройки").Element("SpecificParams").Element("SpecificParams").Element("config");
            Assert.Contains("Тип_прибора=1,20,3,\"Сигнал-20П\"", config);

            var deviceParams = _driver.Device("Приборы").Device("Прибор").Params();
            Assert.Equal("1", deviceParams["Номер типа прибора"]);
            Assert.Equal("Сигнал-20П", deviceParams["Тип прибора"]);
            Assert.Equal("20", deviceParams["Число шлейфов"]);
            Assert.Equal("3", deviceParams["Число реле"]);
            Assert.Equal("1.05", deviceParams["Версия"]);
        }

        [Fact]
        public void WithoutAPultDeviceAPultIsAddedWithParamsAsText()
        {
            var pult = _driver.Device("Приборы").Device("Пульт С2000/С2000М");
            Assert.Equal("127", pult.Attr("address"));
            // The pult's parameters are kept as text inside Параметры rather than as child
            // elements, so HasElements is false while Params still parses them.
            Assert.False(pult.Element("SpecificParams").Element("SpecificParams").Element("Параметры").HasElements);
            var pultParams = pult.Params();
            Assert.Equal("250", pultParams["Номер типа прибора"]);
            Assert.Equal("127", pultParams["Адрес"]);
        }

        /// <summary>
        /// Each group reads owner:typeId:members; for example, "o402653952:2:t4" is the type 2
        /// group owned by the device with old ASDN 402653952, whose member is the zones list with
        /// tempId 4.
        /// </summary>
        [Fact]
        public void GroupsTieEachListToItsOwner()
        {
            // tempIds: driver 1, settings 2, devices 3, zones 4, relays 5, partitions 6,
            // partition groups 7.
            Assert.Equal(new[]
            {
                "t1:12:t2",
                "t1:0:t3",
                "o402653952:2:t4",
                "o402653952:3:t5",
                "t1:4:t6",
                "t1:6:t7",
                "o402685953:5:o402653953",
                "o402690050:7:o402685953",
            }, _export.Saved[EntityType.DeviceGroupList].Groups());

            // Single makes the check fail unless exactly one device link was saved.
            var link = _export.Saved[EntityType.DeviceLinkList].Elements("device").Single();
            Assert.Equal("402653957", link.Attr("donorOldSdn"));
            Assert.Equal("402653952", link.Attr("recipientOldSdn"));
        }

        [Fact]
        public void OperatorGroupsGrantDisarmingOnlyForRights1And3()
        {
            // Exactly one hwGroup must be saved; its id 7 is the opsGroupId each pass below refers
            // to.
            var group = _export.Saved[EntityType.OpsGroupList].Elements("hwGroup").Single();
            Assert.Equal("Охрана", group.Attr("name"));
            Assert.Equal("7", group.Attr("id"));
            Assert.Equal("1", group.Attr("address"));
            Assert.Equal(new[] { "402685953:true", "402685954:false" },
                group.Elements("member").Select(m => m.Attr("oldSdn") + ":" + m.Attr("canDisarm")));
        }

        [Fact]
        public void PassesAreCardPinOrBoth()
        {
            // Each pass is flattened to its attributes in document order, so a missing attribute,
            // such as pin on a card-only pass, simply does not appear, and the attribute order is
            // part of the check.
            var passes = _export.Saved[EntityType.PassInfoList].Elements("passInfo")
                .Select(p => string.Join(" ", p.Attributes().Select(a => a.Name + "=" + a.Value))).ToArray();
            Assert.Equal(new[]
            {
                "passId=1 card=43981 opsGroupId=7 identificationType=card",
                "passId=2 card=256 pin=0042 opsGroupId=7 identificationType=pinAndCard",
                "passId=3 pin=1234 opsGroupId=7 identificationType=pin",
            }, passes);
        }
    }
}
