namespace VersionConverter.Common
{
    using System.Xml.Linq;

    /// <summary>
    /// The data a video migration unit converts.
    /// </summary>
    public interface IVideoMigrationDataContext
    {
        XElement TargetRecords { get; }
    }

    /// <summary>
    /// The migration figures of one driver.
    /// </summary>
    public class DriverMigrationStatistic
    {
        public int DriverId { get; set; }
    }
}
