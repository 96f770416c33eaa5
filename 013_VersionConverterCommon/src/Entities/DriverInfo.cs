/*
 * Immutable pair of a driver id and a name. DriverExportInfo adds an IDriverConverter held in a
 * public field that callers can reassign.
 */
namespace VersionConverter.Common.Entities
{
    public class DriverInfo
    {
        public DriverInfo(int driverId, string driverName)
        {
            DriverId = driverId;
            DriverName = driverName;
        }

        public int DriverId { get; }

        public string DriverName { get; }
    }

    public class DriverExportInfo : DriverInfo
    {
        public IDriverConverter DriverConverter;

        public DriverExportInfo(int driverId, string driverName, IDriverConverter driverConverter) : base(driverId, driverName)
        {
            DriverConverter = driverConverter;
        }
    }
}
