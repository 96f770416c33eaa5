/*
 * Holds one device's settings read from an XML element. LoadFromXml requires every listed
 * attribute and parses each through XmlHelper, which throws VersionConverterException when one is
 * missing or malformed. The parent id comes from the caller, not from the XML.
 */
namespace VersionConverter.Common.Entities
{
    using System.Xml.Linq;

    public class Device
    {
        public Device()
        {
        }

        public int Sdn { get; set; }
        public bool IsActive { get; set; }
        public int Address { get; set; }
        public string Name { get; set; }
        public int DeviceNo { get; set; }
        public bool Visible { get; set; }
        public int? ParentId { get; set; }
        public int DeviceType { get; set; }
        public SpecificParams SpecificParams { get; } = new SpecificParams();

        public static Device LoadFromXml(int? parentId, XElement deviceNode)
        {
            var device = new Device
            {
                Sdn = deviceNode.GetInt("sdn"),
                IsActive = deviceNode.GetBool("isActive"),
                Address = deviceNode.GetInt("address"),
                Name = deviceNode.GetString("name"),
                DeviceNo = deviceNode.GetInt("din"),
                Visible = deviceNode.GetBool("visible"),
                ParentId = parentId,
                DeviceType = deviceNode.GetInt("devType")
            };

            // Only a SpecificParams element nested inside a SpecificParams child is read. It is
            // turned back into text for SpecificParams.Load, and when it is absent the params stay
            // empty.
            var specificParamsNode = deviceNode.Element("SpecificParams")?.Element("SpecificParams");
            if (specificParamsNode != null)
            {
                device.SpecificParams.Load(specificParamsNode.ToString());
            }

            return device;
        }
    }
}
