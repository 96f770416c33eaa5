/*
 * Keeps the per-user settings of the plug-in through ApplicationSettingsBase. Each property reads
 * and writes the base indexer under its own name. When no value is stored, the text in
 * DefaultSettingValue is parsed into the property's type. All callers share the one wrapped
 * instance returned by Default.
 */
using System.Configuration;
using System.Drawing;

namespace DvrIndigoVision.Properties
{
    /// <summary>
    /// User settings of the plug-in: placement of the client's main window, the live layout and the
    /// panes kept for alarm video.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized returns a thread-safe wrapper, so reads and writes from several threads go
        /// one at a time.
        /// </summary>
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// The indexer looks each setting up by the property's name, so renaming a property means
        /// renaming its key string too.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0, 0, 0, 0")]
        public Rectangle Rectangle
        {
            get { return (Rectangle)this["Rectangle"]; }
            set { this["Rectangle"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("1")]
        public int ShowCmd
        {
            get { return (int)this["ShowCmd"]; }
            set { this["ShowCmd"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0, 0")]
        public Point MinPosition
        {
            get { return (Point)this["MinPosition"]; }
            set { this["MinPosition"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0, 0")]
        public Point MaxPosition
        {
            get { return (Point)this["MaxPosition"]; }
            set { this["MaxPosition"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int Flags
        {
            get { return (int)this["Flags"]; }
            set { this["Flags"] = value; }
        }

        /// <summary>
        /// Starts at 3 until a stored value replaces it.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("3")]
        public int LayoutLive
        {
            get { return (int)this["LayoutLive"]; }
            set { this["LayoutLive"] = value; }
        }

        /// <summary>
        /// Unlike the other settings, this one declares no DefaultSettingValue.
        /// </summary>
        [UserScopedSetting]
        public string AlarmWindows
        {
            get { return (string)this["AlarmWindows"]; }
            set { this["AlarmWindows"] = value; }
        }
    }
}
