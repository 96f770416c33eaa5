/*
 * Exports zarya.sql once and checks the Zarya driver tree, its settings, the device groups and the
 * action code map of one device type. No DeviceLinkList is expected for this converter, and
 * ZaryaExport needs neither Prepare nor Cleanup.
 */
namespace DriverConverters.Tests
{
    using System.Linq;
    using VersionConverter.Common;
    using ZaryaConverter;
    using Xunit;

    public sealed class ZaryaExport : ExportFixture
    {
        public ZaryaExport() : base("zarya.sql", new Converter())
        {
        }
    }

    public class ZaryaConverterTests : IClassFixture<ZaryaExport>
    {
        private readonly ZaryaExport _export;

        public ZaryaConverterTests(ZaryaExport export)
        {
            _export = export;
        }

        [Fact]
        public void ExportSavesTheDriverTreeFromTheRows()
        {
            Assert.True(_export.Result);
            Assert.Equal(new[] { EntityType.DriverList, EntityType.DeviceGroupList, EntityType.DevTypeList },
                _export.Saved.Keys.ToArray());

            var driver = _export.Saved[EntityType.DriverList].Element("driver");
            Assert.Equal("Zarya", driver.Attr("name"));
            Assert.Equal("5", driver.Attr("socketId"));
            Assert.Equal("COM3", driver.Element("comPort").Attr("name"));
            // The baud rate is read from an element of the settings device's nested
            // SpecificParams, not from an attribute.
            Assert.Equal("19200", (string)driver.Device("Настройки").Element("SpecificParams").Element("SpecificParams").Element("baudrate"));

            var panel = driver.Device("Контроллеры").Device("Контроллер");
            Assert.Equal("687867392", panel.Attr("oldSdn"));
            Assert.Equal("3", panel.Attr("address"));
            Assert.Equal("2", panel.Device("Входы").Device("Вход").Attr("address"));
            Assert.Equal("2", panel.Device("Выходы").Device("Выход").Attr("address"));
            // Light addresses run past the byte range; this one is 400.
            Assert.Equal("400", panel.Device("Светильники").Device("Светильник").Attr("address"));
            Assert.Equal("3", panel.Device("Группы светильников").Device("Группа светильников").Attr("address"));
            Assert.Equal("16", driver.Device("Группы контроллеров").Device("Группа контроллеров").Attr("address"));
        }

        /// <summary>
        /// The last two groups are tied by old ASDN alone. In "o687865872:6:o687867392", the
        /// controller 687867392 is a member of the controller group of type 6.
        /// </summary>
        [Fact]
        public void GroupsTieEachListToItsOwnerAndCodesAreMapped()
        {
            // tempIds: driver 1, settings 2, controllers 3, inputs 4, outputs 5, lights 6,
            // light groups 7, controller groups 8.
            Assert.Equal(new[]
            {
                "t1:7:t2",
                "t1:0:t3",
                "o687867392:2:t4",
                "o687867392:8:t5",
                "o687867392:1:t6",
                "o687867392:3:t7",
                "t1:5:t8",
                "o687865999:4:o687866256",
                "o687865872:6:o687867392",
            }, _export.Saved[EntityType.DeviceGroupList].Groups());

            // The pairs are compared in document order: action 1 maps to 5, then 0 maps to 6.
            Assert.Equal(new[] { "1>5", "0>6" }, _export.Saved[EntityType.DevTypeList].Codes(10, "actionList"));
        }
    }
}
