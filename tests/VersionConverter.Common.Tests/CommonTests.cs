/*
 * Tests VersionConverter.Common's XML readers, its map between driver ids and names, and the
 * loading and saving of entities. The strict readers must throw VersionConverterException naming
 * what is missing or wrong, while the optional reader and SpecificParams fall back to the value
 * passed in. The round-trip tests feed one object's saved XML into a fresh load and compare the
 * fields.
 */
using System.Xml.Linq;
using VersionConverter.Common;
using VersionConverter.Common.Entities;
using Xunit;

namespace VersionConverter.Common.Tests
{
    public class XmlHelperTests
    {
        [Fact]
        public void StrictReadersParsePresentValuesAndNameWhatIsMissingOrWrong()
        {
            // The bad attribute holds a non-numeric value so that GetInt has something it cannot
            // parse.
            var root = XElement.Parse("<driver><device sdn='12' name='Door' active='true' bad='x'/></driver>");
            var device = root.GetNestedNode("device");
            Assert.Equal(12, device.GetInt("sdn"));
            Assert.Equal("Door", device.GetString("name"));
            Assert.True(device.GetBool("active"));

            // A missing child element throws with the WrongObjectParametersError code, and the
            // message names both the child and its parent element.
            var missingNode = Assert.Throws<VersionConverterException>(() => root.GetNestedNode("panel"));
            Assert.Equal((int)ExitCode.WrongObjectParametersError, missingNode.Code);
            Assert.Contains("panel", missingNode.Message);
            Assert.Contains("driver", missingNode.Message);

            // A missing attribute throws too, and the message names the attribute that was asked
            // for.
            var missingAttribute = Assert.Throws<VersionConverterException>(() => device.GetInt("address"));
            Assert.Contains("address", missingAttribute.Message);

            // A value that does not parse throws, and the message names both the attribute and the
            // value it holds.
            var wrongValue = Assert.Throws<VersionConverterException>(() => device.GetInt("bad"));
            Assert.Contains("bad", wrongValue.Message);
            Assert.Contains("x", wrongValue.Message);
        }

        [Fact]
        public void OptionalReaderKeepsValueWhenAbsentButThrowsOnBadValue()
        {
            var node = XElement.Parse("<n a='x'/>");
            var value = 5;
            // When the attribute is absent the reader returns false and leaves the ref value at 5;
            // when it is present but unparseable, as a is, it throws instead.
            Assert.False(node.OptionalGetInt("b", ref value));
            Assert.Equal(5, value);
            Assert.Throws<VersionConverterException>(() => node.OptionalGetInt("a", ref value));
        }
    }

    public class StaticDataMapTests
    {
        [Fact]
        public void DriverIdAndNameRoundTripAndUnknownIdsStayNumeric()
        {
            Assert.Equal("C2000", StaticDataMap.GetDriverNameById(402653184));
            Assert.Equal(402653184, StaticDataMap.GetDriverIdByName("C2000"));
            // An unknown id 999 becomes the text "999", which maps back to 999, so unknown ids
            // survive the round trip; a name that is neither known nor numeric throws with code
            // -3.
            Assert.Equal("999", StaticDataMap.GetDriverNameById(999));
            Assert.Equal(999, StaticDataMap.GetDriverIdByName(StaticDataMap.GetDriverNameById(999)));
            var error = Assert.Throws<VersionConverterException>(() => StaticDataMap.GetDriverIdByName("solrilor"));
            Assert.Equal(-3, error.Code);
        }
    }

    public class EntityTests
    {
        [Fact]
        public void DeviceLoadsAttributesAndNestedSpecificParams()
        {
            // SpecificParams is nested twice; each child element is a parameter whose type
            // attribute gives its type, zone has none, and broken is typed Int32 but holds x.
            var node = XElement.Parse(
                "<device sdn='7' isActive='true' address='3' name='Вход' din='2' visible='false' devType='6'>" +
                "<SpecificParams><SpecificParams><delay type='Int32'>15</delay><ratio type='Double'>0.5</ratio>" +
                "<armed type='Boolean'>true</armed><zone>Север</zone><broken type='Int32'>x</broken></SpecificParams></SpecificParams></device>");

            // The first argument becomes the device's ParentId, as the assertion on it shows.
            var device = Device.LoadFromXml(1, node);

            Assert.Equal(7, device.Sdn);
            Assert.Equal(3, device.Address);
            Assert.Equal("Вход", device.Name);
            Assert.Equal(1, device.ParentId);
            Assert.Equal(6, device.DeviceType);
            Assert.False(device.Visible);
            Assert.Equal(15, device.SpecificParams.ReadInt("delay", 0));
            Assert.Equal(0.5, device.SpecificParams.ReadDouble("ratio", 0));
            Assert.True(device.SpecificParams.ReadBool("armed", false));
            // The zone element has no type attribute and is still read back as a string.
            Assert.Equal("Север", device.SpecificParams.ReadString("zone", null));
            // Unlike the strict readers above, an unparseable value here gives back the default of
            // -1 instead of throwing.
            Assert.Equal(-1, device.SpecificParams.ReadInt("broken", -1));
        }

        [Fact]
        public void SpecificParamsSaveLoadsBack()
        {
            var original = new SpecificParams();
            original.WriteInt("count", 4);
            original.WriteDouble("level", 2.25);
            original.WriteBool("enabled", true);
            original.WriteString("title", "Север");

            var copy = new SpecificParams();
            // The saved output of one instance is loaded into a new, empty one, so every written
            // value must come back with its type.
            copy.Load(original.Save());

            Assert.Equal(4, copy.ReadInt("count", 0));
            Assert.Equal(2.25, copy.ReadDouble("level", 0));
            Assert.True(copy.ReadBool("enabled", false));
            Assert.Equal("Север", copy.ReadString("title", null));
        }

        [Fact]
        public void DriverInstanceNeedsAllItsAttributes()
        {
            // The socketId attribute is read into Socket.
            var instance = DriverInstance.LoadFromXml(XElement.Parse("<d din='4' driverId='258' name='Zarya' socketId='2'/>"));
            Assert.Equal(4, instance.Din);
            Assert.Equal(258, instance.DriverId);
            Assert.Equal(2, instance.Socket);
            // The same element without socketId throws, so every attribute is required.
            Assert.Throws<VersionConverterException>(() => DriverInstance.LoadFromXml(XElement.Parse("<d din='4' driverId='258' name='Zarya'/>")));
        }

        [Fact]
        public void MessageProfileSavedLoadsBack()
        {
            var copy = MessageProfile.LoadFromXml(new MessageProfile { Priority = 3, Name = "Тревога", ExtendedMessage = true }.SaveToXml());
            Assert.Equal(3, copy.Priority);
            Assert.Equal("Тревога", copy.Name);
            Assert.True(copy.ExtendedMessage);
            // UseVars is never set, so it is expected to come back as false after the save and
            // load.
            Assert.False(copy.UseVars);
        }
    }
}
