using BepInEx.Configuration;

namespace TameableBears
{
    // rare coat settings. the chances stack in the order Cinnamon, Black, White;
    // whatever is left over keeps the bear's natural colour.
    internal static class BearColorConfig
    {
        /// <summary>
        /// Master switch. When off, BearColorizer finishes on its first check and never writes a
        /// variant to the ZDO, so cubs born meanwhile stay natural for good.
        /// </summary>
        public static ConfigEntry<bool> Enabled;
        public static ConfigEntry<float> CinnamonChance;
        public static ConfigEntry<float> BlackChance;
        public static ConfigEntry<float> WhiteChance;
        /// <summary>
        /// Matched against the variant names ignoring case and surrounding spaces. It overrides
        /// both fresh rolls and stored codes, but only in memory, never on the ZDO.
        /// </summary>
        public static ConfigEntry<string> ForceVariant;
        public static ConfigEntry<string> TintMode;
        public static ConfigEntry<bool> TintEyes;
        /// <summary>
        /// While on, every colorizer ignores the stored code and re-rolls, so a bear outside its
        /// growing window finishes and keeps its natural coat.
        /// </summary>
        public static ConfigEntry<bool> ResetColors;
        public static ConfigEntry<bool> DebugLog;
    }
}
