/*
 * Exports peridect.sql once and checks the Peridect driver tree, the groups, the self-links of
 * inputs and the code maps of the device types. PeridectExport overrides neither Prepare nor
 * Cleanup, because this converter needs no side file.
 */
namespace DriverConverters.Tests
{
    using System.Linq;
    using VersionConverter.Common;
    using VersionConverter.Driver.Peridect;
    using Xunit;

    public sealed class PeridectExport : ExportFixture
    {
        public PeridectExport() : base("peridect.sql", new Converter())
        {
        }
    }

    public class PeridectConverterTests : IClassFixture<PeridectExport>
    {
        private readonly PeridectExport _export;

        public PeridectConverterTests(PeridectExport export)
        {
            _export = export;
        }

        [Fact]
        public void ExportSavesTheDriverTreeFromTheRows()
        {
            Assert.True(_export.Result);
            // Unlike C2000, no operator group or pass list is expected, only these four entity
            // types in this order.
            Assert.Equal(new[] { EntityType.DriverList, EntityType.DeviceGroupList, EntityType.DevTypeList, EntityType.DeviceLinkList },
                _export.Saved.Keys.ToArray());

            var driver = _export.Saved[EntityType.DriverList].Element("driver");
            Assert.Equal("Peridect", driver.Attr("name"));
            Assert.Equal("2", driver.Attr("socketId"));
            Assert.Equal("COM4", driver.Element("comPort").Attr("name"));

            var panel = driver.Device("Приборы").Device("Панель");
            Assert.Equal("1392512000", panel.Attr("oldSdn"));
            Assert.Equal("3", panel.Attr("address"));
            Assert.Equal("5", panel.Attr("devType"));
            Assert.Equal("5", panel.Device("Список входов").Device("Вход").Attr("address"));
            var relay = panel.Device("Список выходов").Device("Выход");
            Assert.Equal("17", relay.Attr("address"));
            // The output device is saved hidden, with visible set to false.
            Assert.Equal("false", relay.Attr("visible"));

            var sensor = panel.Device("Список датчиков PDS").Device("Датчик");
            Assert.Equal("33", sensor.Attr("address"));
            // Sensor parameters are separate child elements here rather than the params text that
            // the Params helper parses.
            var sensorParams = sensor.Element("SpecificParams").Element("SpecificParams");
            Assert.Equal("12.5", (string)sensorParams.Element("Distance"));
            Assert.Equal("3", (string)sensorParams.Element("Number"));

            // The module input 0x31 gives address 0x31 + 0xF6; its output is the row 128 above.
            var module = panel.Device("Список модулей PIO").Device("Модуль PIO 01.295");
            // 1392512049 is the panel's 1392512000 plus 49, which is 0x31.
            Assert.Equal("1392512049", module.Device("Входы PIO").Device("Вход PIO").Attr("oldSdn"));
            // 1392512177 is the input's 1392512049 plus 128.
            Assert.Equal("1392512177", module.Device("Выходы PIO").Device("Выход PIO").Attr("oldSdn"));

            Assert.Equal("2", driver.Device("Периметры").Device("Периметр").Attr("address"));
        }

        /// <summary>
        /// The last group is tied by old ASDN alone: its member 1392512033 is the panel's
        /// 1392512000 plus 33, the sensor's address.
        /// </summary>
        [Fact]
        public void GroupsTieEachListToItsOwner()
        {
            // tempIds: driver 1, panels 2, inputs 3, outputs 4, sensors 5, modules 6, perimeters 7.
            Assert.Equal(new[]
            {
                "t1:6:t2",
                "o1392512000:2:t3",
                "o1392512000:3:t4",
                "o1392512000:4:t5",
                "o1392512000:1:t6",
                "t1:7:t7",
                "o1392541698:5:o1392512033",
            }, _export.Saved[EntityType.DeviceGroupList].Groups());
        }

        [Fact]
        public void InputsLinkToThemselvesAndCodesAreMapped()
        {
            var links = _export.Saved[EntityType.DeviceLinkList].Elements("device").ToArray();
            // Only these two inputs get links, in this order: the panel input at address 5
            // (1392512000 + 5) and the PIO module input.
            Assert.Equal(new[] { "1392512005", "1392512049" }, links.Select(l => l.Attr("donorOldSdn")));
            Assert.All(links, l => Assert.Equal(l.Attr("donorOldSdn"), l.Attr("recipientOldSdn")));
            // Every link carries the same message map, with old code 9 to 5 and old code 10 to 7,
            // in that order.
            Assert.All(links, l => Assert.Equal(new[] { "9>5", "10>7" },
                l.Element("messageList").Elements().Select(m => m.Attr("oldCode") + ">" + m.Attr("newCode"))));

            var devTypes = _export.Saved[EntityType.DevTypeList];
            // Codes finds the devType by its id through Single, so a missing or repeated id fails
            // the test.
            Assert.Equal(new[] { "84>5" }, devTypes.Codes(6, "actionList"));
            Assert.Equal(new[] { "0>4", "1>3" }, devTypes.Codes(10, "actionList"));
        }
    }
}
