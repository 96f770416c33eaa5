/*
 * Holds one driver instance read from an XML element. All four attributes are required, and a
 * missing or malformed one throws VersionConverterException.
 */
namespace VersionConverter.Common.Entities
{
    using System.Xml.Linq;

    public class DriverInstance
    {
        public DriverInstance()
        {
        }

        public int Din { get; set; }
        public int DriverId { get; set; }
        public string Name { get; set; }
        public int Socket { get; set; }
        public static DriverInstance LoadFromXml(XElement driverInstanceNode)
        {
            // The din attribute fills Din and the socketId attribute fills Socket.
            return new DriverInstance
            {
                Din = driverInstanceNode.GetInt("din"),
                DriverId = driverInstanceNode.GetInt("driverId"),
                Name = driverInstanceNode.GetString("name"),
                Socket = driverInstanceNode.GetInt("socketId")
            };
        }
    }
}
