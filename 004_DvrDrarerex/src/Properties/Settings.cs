using System.Configuration;
using System.Drawing;

namespace DvrDrarerex.Properties
{
    /// <summary>
    /// User settings of the plug-in: where the close panel was last moved to.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("48, 500")]
        public Point FormCloseMonitorPos
        {
            get { return (Point)this["FormCloseMonitorPos"]; }
            set { this["FormCloseMonitorPos"] = value; }
        }
    }
}
