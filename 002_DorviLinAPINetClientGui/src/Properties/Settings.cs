/*
 * Holds the user-scoped preferences of the GUI on top of ApplicationSettingsBase. Each property
 * reads and writes the settings store under a string key equal to its own name. When nothing is
 * stored for a key, the value comes from its DefaultSettingValue attribute, converted to the
 * property's type. Changes stay in memory until Save is called.
 */
using System.Configuration;

namespace DorviLin.API.NetClient.Gui.Properties
{
    /// <summary>
    /// The user's settings, with their defaults; Save stores them in the user's configuration.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// A single synchronized wrapper shared by the whole application, so every caller of
        /// Default sees the same values.
        /// </summary>
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool AutoConnect
        {
            // The indexer key must match the property name exactly; a mismatch makes
            // ApplicationSettingsBase throw when the key is looked up. The cast relies on the
            // stored value having the property's type.
            get { return (bool)this["AutoConnect"]; }
            set { this["AutoConnect"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool AutoRefreshCredit
        {
            get { return (bool)this["AutoRefreshCredit"]; }
            set { this["AutoRefreshCredit"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool AutoRefreshOrders
        {
            get { return (bool)this["AutoRefreshOrders"]; }
            set { this["AutoRefreshOrders"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ConfirmClose
        {
            get { return (bool)this["ConfirmClose"]; }
            set { this["ConfirmClose"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ConfirmOrder
        {
            get { return (bool)this["ConfirmOrder"]; }
            set { this["ConfirmOrder"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ErrorMessageBoxes
        {
            get { return (bool)this["ErrorMessageBoxes"]; }
            set { this["ErrorMessageBoxes"] = value; }
        }

        /// <summary>
        /// A culture name, such as "en-US", for dates and times.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("en-US")]
        public string DefaultDateTimeLocale
        {
            // Stored as a plain string; nothing here checks that it names a valid culture.
            get { return (string)this["DefaultDateTimeLocale"]; }
            set { this["DefaultDateTimeLocale"] = value; }
        }
    }
}
