/*
 * holds the Breeding config entries, bound in Plugin.Awake and read by Breeding.ApplyOverrides and
 * the Procreate debug postfix. every entry is null until bound, which is why Enabled and Debug are
 * null-checked before use.
 */
using BepInEx.Configuration;

namespace TameableBears
{
    internal static class BreedingConfig
    {
        public static ConfigEntry<bool> Enabled;
        public static ConfigEntry<float> FedDuration;
        public static ConfigEntry<int> MaxCreatures;
        public static ConfigEntry<float> TotalCheckRange;
        public static ConfigEntry<float> PartnerCheckRange;
        public static ConfigEntry<float> PregnancyChance;
        public static ConfigEntry<int> RequiredLovePoints;
        public static ConfigEntry<float> PregnancyDuration;
        public static ConfigEntry<float> UpdateInterval;
        public static ConfigEntry<bool> Debug;
    }
}
