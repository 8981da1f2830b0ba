/*
 * Gives the program sixteen read-only string settings through one shared ApplicationSettingsBase
 * instance: a minimum and maximum current and voltage for each of the CCC, CCD, CCCVC and CCCVD
 * prefixes. Each getter reads the base class's indexer under its own name. A value set in the
 * application's config file is returned, and a setting missing there falls back to its
 * DefaultSettingValue.
 */
using System.Configuration;

namespace BrinoRix
{
    /// <summary>
    /// The application settings GlobalData reads the default step bounds from. The defaults are
    /// the bounds GlobalData already holds (0 as a minimum, 1 A and 4.2 V as a maximum), written so
    /// that they parse in en-US.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the new instance in a thread-safe wrapper. Every caller reads through
        /// this one Default object.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// Application-scoped settings are read-only at run time, so the property has no setter.
        /// Changing a bound means editing the config file.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("0")]
        public string CCCMinCurrent
        {
            // nameof ties the setting key to the property name, so renaming the property also
            // renames the key the config file must use. The cast holds because the setting's type
            // is the property's type, string.
            get { return (string)this[nameof(CCCMinCurrent)]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("0")]
        public string CCCMinVoltage
        {
            get { return (string)this[nameof(CCCMinVoltage)]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("1")]
        public string CCCMaxCurrent
        {
            get { return (string)this[nameof(CCCMaxCurrent)]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("4.2")]
        public string CCCMaxVoltage
        {
            get { return (string)this[nameof(CCCMaxVoltage)]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("0")]
        public string CCDMinCurrent
        {
            get { return (string)this[nameof(CCDMinCurrent)]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("0")]
        public string CCDMinVoltage
        {
            get { return (string)this[nameof(CCDMinVoltage)]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("1")]
        public string CCDMaxCurrent
        {
            get { return (string)this[nameof(CCDMaxCurrent)]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("4.2")]
        public string CCDMaxVoltage
        {
            get { return (string)this[nameof(CCDMaxVoltage)]; }
        }

        /// <summary>
        /// The same four settings repeat for each prefix. A new prefix needs all four, each with a
        /// DefaultSettingValue string that parses in en-US.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("0")]
        public string CCCVCMinCurrent
        {
            get { return (string)this[nameof(CCCVCMinCurrent)]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("0")]
        public string CCCVCMinVoltage
        {
            get { return (string)this[nameof(CCCVCMinVoltage)]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("1")]
        public string CCCVCMaxCurrent
        {
            get { return (string)this[nameof(CCCVCMaxCurrent)]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("4.2")]
        public string CCCVCMaxVoltage
        {
            get { return (string)this[nameof(CCCVCMaxVoltage)]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("0")]
        public string CCCVDMinCurrent
        {
            get { return (string)this[nameof(CCCVDMinCurrent)]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("0")]
        public string CCCVDMinVoltage
        {
            get { return (string)this[nameof(CCCVDMinVoltage)]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("1")]
        public string CCCVDMaxCurrent
        {
            get { return (string)this[nameof(CCCVDMaxCurrent)]; }
        }

        /// <summary>
        /// Values come back as stored text. Nothing here checks that a value is numeric or that a
        /// maximum lies above its minimum.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("4.2")]
        public string CCCVDMaxVoltage
        {
            get { return (string)this[nameof(CCCVDMaxVoltage)]; }
        }
    }
}
