/*
 * Holds user-scoped settings in one shared, synchronized instance reached through Default. Each
 * property reads or writes the base dictionary under a key equal to its own name and casts the
 * result to the property type, so key and name must stay identical. The DefaultSettingValue
 * strings are converted to the property type when nothing has been stored. Changes stay in memory
 * until Save is called on the instance.
 */
using System.Configuration;
using System.Drawing;

namespace DvrDomination.Properties
{
    /// <summary>
    /// User settings of the plug-in: the viewer's window, its layout and panels, the alarm windows,
    /// stay-on-top and the auto-close time.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so that its members can be used from several threads.
        /// All callers share this one object.
        /// </summary>
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool StayOnTop
        {
            get { return (bool)this["StayOnTop"]; }
            set { this["StayOnTop"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("3")]
        public int AutoCloseTime
        {
            get { return (int)this["AutoCloseTime"]; }
            set { this["AutoCloseTime"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ToolBarVisible
        {
            get { return (bool)this["ToolBarVisible"]; }
            set { this["ToolBarVisible"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ObjectInspectorVisible
        {
            get { return (bool)this["ObjectInspectorVisible"]; }
            set { this["ObjectInspectorVisible"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool EventLogVisible
        {
            get { return (bool)this["EventLogVisible"]; }
            set { this["EventLogVisible"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool AutoHideEnabled
        {
            get { return (bool)this["AutoHideEnabled"]; }
            set { this["AutoHideEnabled"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("3")]
        public int LayoutMain
        {
            get { return (int)this["LayoutMain"]; }
            set { this["LayoutMain"] = value; }
        }

        [UserScopedSetting]
        public string AlarmWindows
        {
            get { return (string)this["AlarmWindows"]; }
            set { this["AlarmWindows"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0, 0")]
        public Point MainLocation
        {
            get { return (Point)this["MainLocation"]; }
            set { this["MainLocation"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0, 0")]
        public Size MainSize
        {
            get { return (Size)this["MainSize"]; }
            set { this["MainSize"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool MainMaximized
        {
            get { return (bool)this["MainMaximized"]; }
            set { this["MainMaximized"] = value; }
        }
    }
}
