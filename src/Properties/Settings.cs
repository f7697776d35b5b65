/*
 * Keeps the add-in's per-user options through ApplicationSettingsBase. Each property reads and
 * writes the settings indexer under its own name. DefaultSettingValue supplies the text used until
 * a value is saved.
 */
using System.Configuration;

namespace ReviewSheet.Properties
{
    /// <summary>
    /// The add-in's user settings; Save() keeps them for the next start.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the single shared instance so access to it from different threads is
        /// locked.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// The default text "10" is converted to int whenever no saved value exists; the bool
        /// settings default likewise from "False".
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("10")]
        public int LogbookNumberOfTopCalculatedCells
        {
            // nameof keeps the indexer key equal to the property name, under which the value is
            // stored; the cast must match the declared type.
            get => (int)this[nameof(LogbookNumberOfTopCalculatedCells)];
            set => this[nameof(LogbookNumberOfTopCalculatedCells)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool DesignModeNavigate
        {
            get => (bool)this[nameof(DesignModeNavigate)];
            set => this[nameof(DesignModeNavigate)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool UserModeCalculate2x
        {
            get => (bool)this[nameof(UserModeCalculate2x)];
            set => this[nameof(UserModeCalculate2x)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool UserModeShowFullReportMenu
        {
            get => (bool)this[nameof(UserModeShowFullReportMenu)];
            set => this[nameof(UserModeShowFullReportMenu)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool UserModeShowLogbook
        {
            get => (bool)this[nameof(UserModeShowLogbook)];
            set => this[nameof(UserModeShowLogbook)] = value;
        }
    }
}
