namespace VikingWeapons.Configuration
{
    /// <summary>
    /// Display settings that ConfigurationManager reads from a config entry's tags.
    /// </summary>
    public class ConfigurationManagerAttributes
    {
        /// <summary>
        /// A field left null is treated as unset, and ConfigurationManager falls back to its own
        /// behaviour for it.
        /// </summary>
        public bool? Browsable;
        public string Category;
        public bool? DefaultValue;
        public bool? HideDefaultButton;
        public bool? HideSettingName;
        public string Description;
        public int? Order;
        public bool? ReadOnly;
        public bool? IsAdvanced;
        public bool? IsAdminOnly;
    }
}
