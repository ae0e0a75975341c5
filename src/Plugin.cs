/*
 * a BepInEx plugin that depends on Jotunn and turns the bear into a tameable, breedable creature
 * whose cubs start small and may get a rare coat. Awake first binds every config entry into the
 * static fields read by BearBabySizer, BreedingConfig and BearColorConfig, then applies the
 * Harmony patches and waits for Jotunn to report the vanilla prefabs. MakeBearsTameable then edits
 * the bear prefab once: it copies the wolf's feeding settings and Tameable, clones the wolf's
 * Procreation with the Breeding overrides, and adds the sizer and colorizer components. Because
 * the offspring prefab is the bear itself, each cub carries the same components.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Managers;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TameableBears
{
    [BepInPlugin(GUID, Name, Version)]
    [BepInDependency("com.jotunn.jotunn")]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// also reused as the Harmony id when patching.
        /// </summary>
        public const string GUID = "wayfarers.tameablebears";
        public const string Name = "HeyBooBoo!";
        public const string Version = "1.2.0";

        /// <summary>
        /// config is bound before anything else so the statics are set by the time prefab callbacks
        /// or spawned components read them.
        /// </summary>
        private void Awake()
        {
            // the sizer clamps BabyScale to at least 0.05, and both the sizer and the colorizer
            // treat GrowTime as at least 1 second.
            BearBabySizer.BabyScale = Config.Bind("Appearance", "BabyScale", 0.3f, "Spawn scale of newborn (bred) bears. 1.0 = adult size.");
            BearBabySizer.GrowTime = Config.Bind("Growth", "GrowTime", 1800f, "Seconds for a baby bear to grow to full size. 1800 = one Valheim day.");
            BearBabySizer.DebugLog = Config.Bind("Growth", "DebugLog", false, "Log baby-size decisions (newborn detected / finished growing).");

            // Enabled only gates Breeding.ApplyOverrides; the procreation component is still added
            // when it is off.
            BreedingConfig.Enabled = Config.Bind("Breeding", "Enabled", true, "Enable bear breeding.");
            BreedingConfig.FedDuration = Config.Bind("Breeding", "FedDuration", 7200f,
                "Seconds a bear stays 'fed' after eating (breeding is blocked while hungry).");
            BreedingConfig.MaxCreatures = Config.Bind("Breeding", "MaxCreatures", 30,
                "Max bears (tamed+wild, incl. cubs) allowed within TotalCheckRange before breeding stops.");
            BreedingConfig.TotalCheckRange = Config.Bind("Breeding", "TotalCheckRange", 20f,
                "Radius used for the total-bear count.");
            BreedingConfig.PartnerCheckRange = Config.Bind("Breeding", "PartnerCheckRange", 30f,
                "Radius a second tamed bear must be within for a pair.");
            BreedingConfig.PregnancyChance = Config.Bind("Breeding", "PregnancyChance", 0.25f,
                "Chance per tick to gain a love point (0..1).");
            BreedingConfig.RequiredLovePoints = Config.Bind("Breeding", "RequiredLovePoints", 5,
                "Love points needed before the bear gets pregnant.");
            BreedingConfig.PregnancyDuration = Config.Bind("Breeding", "PregnancyDuration", 1800f,
                "Seconds a bear stays pregnant before giving birth. 1800 = one Valheim day.");
            BreedingConfig.UpdateInterval = Config.Bind("Breeding", "UpdateInterval", 2f,
                "Seconds between breeding checks.");
            BreedingConfig.Debug = Config.Bind("Breeding", "DebugLog", false,
                "Log one breeding status line per tamed bear every ~20 seconds.");

            BearColorConfig.Enabled = Config.Bind("Bear Colors", "Enabled", true,
                "Cubs born to tamed bears can inherit a rare colour variant: Cinnamon, Black & White.");
            // the three chances stack in this order: with 0.05 each, a roll below 0.05 is
            // Cinnamon, below 0.10 Black, below 0.15 White, anything else keeps the natural coat.
            // a roll of 0.12 therefore gives White.
            BearColorConfig.CinnamonChance = Config.Bind("Bear Colors", "CinnamonChance", 0.05f,
                "Chance a newborn cub is Cinnamon (reddish-brown), 0..1. 0.05 = 5%.");
            BearColorConfig.BlackChance = Config.Bind("Bear Colors", "BlackChance", 0.05f,
                "Chance a newborn cub is Black, 0..1. 0.05 = 5%.");
            BearColorConfig.WhiteChance = Config.Bind("Bear Colors", "WhiteChance", 0.05f,
                "Chance a newborn cub is White, 0..1. 0.05 = 5%.");
            // matched case-insensitively against the variant names and applied over both rolled
            // and stored results; an unknown name is logged and the normal result stands.
            BearColorConfig.ForceVariant = Config.Bind("Bear Colors", "ForceVariant", "",
                "Test only: force every newborn cub to Cinnamon, Black or White. Leave empty to roll normally.");
            BearColorConfig.TintMode = Config.Bind("Bear Colors", "TintMode", "Texture",
                "Texture = recolour the fur texture, the only mode that can produce White. Flat = multiply the material colour, which can only darken.");
            BearColorConfig.TintEyes = Config.Bind("Bear Colors", "TintEyes", false,
                "Also tint eyes, claws and teeth. Off by default so they keep their natural colour.");
            // while on, the stored code is ignored: cubs still growing re-roll, and bears past
            // GrowTime get no tint. the roll comes from the ZDOID, so a re-roll only differs if
            // the chances changed.
            BearColorConfig.ResetColors = Config.Bind("Bear Colors", "ResetColors", false,
                "Forget every cub's stored colour decision and re-roll from the chances below. Turn this on, load the world, then turn it back off.");
            BearColorConfig.DebugLog = Config.Bind("Bear Colors", "DebugLog", false,
                "Log the roll result and which materials were recoloured.");

            // PatchAll picks up every HarmonyPatch class in this assembly, including the Procreate
            // debug postfix.
            new Harmony(GUID).PatchAll(typeof(Plugin).Assembly);
            // the bear is only edited once Jotunn reports the vanilla prefabs as loaded; earlier
            // lookups could find no wolf or bear.
            PrefabManager.OnVanillaPrefabsAvailable += MakeBearsTameable;
        }

        private void OnDestroy()
        {
            // unsubscribes so a destroyed plugin isn't called back when prefabs load again.
            PrefabManager.OnVanillaPrefabsAvailable -= MakeBearsTameable;
        }

        private void MakeBearsTameable()
        {
            GameObject wolf = PrefabManager.Cache.GetPrefab<GameObject>("Wolf");
            GameObject bear = null;
            string bearPrefabName = null;   // captured for the breeding-debug patch
            // resolve the bear prefab: try "Bjorn" first, then "Bear"
            foreach (string candidate in new string[] { "Bjorn", "Bear" })
            {
                // the first candidate that exists and has a MonsterAI wins; its name is kept for
                // the breeding log scope.
                GameObject cand = PrefabManager.Cache.GetPrefab<GameObject>(candidate);
                if (cand != null && cand.GetComponent<MonsterAI>() != null)
                {
                    bear = cand; bearPrefabName = candidate; break;
                }
            }
            // if either prefab is missing a warning is logged and the bear is left unchanged.
            if (wolf == null || bear == null) { Logger.LogWarning($"Missing prefabs (wolf={wolf != null} bear={bear != null})"); return; }

            Tameable wolfTameable = wolf.GetComponent<Tameable>();
            MonsterAI wolfAI = wolf.GetComponent<MonsterAI>();
            MonsterAI bearAI = bear.GetComponent<MonsterAI>();
            if (wolfTameable == null || wolfAI == null || bearAI == null) { Logger.LogWarning($"Missing components (wolfTameable={wolfTameable != null} wolfAI={wolfAI != null} bearAI={bearAI != null})"); return; }

            // a new list so the bear gets its own copy of the wolf's food list rather than sharing
            // the same list object.
            bearAI.m_consumeItems = new List<ItemDrop>(wolfAI.m_consumeItems);
            bearAI.m_consumeRange = wolfAI.m_consumeRange;
            bearAI.m_consumeSearchRange = wolfAI.m_consumeSearchRange;
            bearAI.m_consumeSearchInterval = wolfAI.m_consumeSearchInterval;

            // if the bear already has a Tameable, only the feeding settings above are applied;
            // breeding, the sizer and the colorizer are not added.
            if (bear.GetComponent<Tameable>() != null) { Logger.LogInfo("Bear already has a Tameable component; nothing to do."); return; }

            // every taming field is copied from the wolf, so the bear tames on the same food,
            // timings and effects.
            Tameable clone = bear.AddComponent<Tameable>();
            clone.m_tamingTime = wolfTameable.m_tamingTime;
            clone.m_fedDuration = wolfTameable.m_fedDuration;
            clone.m_commandable = wolfTameable.m_commandable;
            clone.m_tameText = wolfTameable.m_tameText;
            clone.m_nameBeforeText = wolfTameable.m_nameBeforeText;
            clone.m_tamingSpeedMultiplierRange = wolfTameable.m_tamingSpeedMultiplierRange;
            clone.m_tamingBoostMultiplier = wolfTameable.m_tamingBoostMultiplier;
            clone.m_tamedEffect = wolfTameable.m_tamedEffect;
            clone.m_sootheEffect = wolfTameable.m_sootheEffect;
            clone.m_petEffect = wolfTameable.m_petEffect;
            // again a fresh list copy of the name pool.
            clone.m_randomStartingName = new List<string>(wolfTameable.m_randomStartingName);

            // clone wolf breeding structure onto the bear (only if the wolf has one and the bear doesn't)
            Procreation wolfProc = wolf.GetComponent<Procreation>();
            Procreation bearProc = bear.GetComponent<Procreation>();
            // breeding is only added when the wolf has a Procreation to copy and the bear has none
            // of its own.
            if (wolfProc != null && bearProc == null)
            {
                bearProc = bear.AddComponent<Procreation>();
                // straight clone of wolf procreation settings, then apply straight bear overrides
                bearProc.m_updateInterval = wolfProc.m_updateInterval;
                bearProc.m_totalCheckRange = wolfProc.m_totalCheckRange;
                bearProc.m_maxCreatures = wolfProc.m_maxCreatures;
                bearProc.m_partnerCheckRange = wolfProc.m_partnerCheckRange;
                bearProc.m_pregnancyChance = wolfProc.m_pregnancyChance;
                bearProc.m_pregnancyDuration = wolfProc.m_pregnancyDuration;
                bearProc.m_requiredLovePoints = wolfProc.m_requiredLovePoints;
                // cubs are instances of this same prefab, so they carry the Tameable, Procreation,
                // sizer and colorizer added here.
                bearProc.m_offspring = bear;   // offspring is the bear prefab itself
                bearProc.m_minOffspringLevel = wolfProc.m_minOffspringLevel;
                bearProc.m_spawnOffset = wolfProc.m_spawnOffset;
                bearProc.m_spawnOffsetMax = wolfProc.m_spawnOffsetMax;
                bearProc.m_spawnRandomDirection = wolfProc.m_spawnRandomDirection;
                bearProc.m_birthEffects = wolfProc.m_birthEffects;
                bearProc.m_loveEffects = wolfProc.m_loveEffects;
                // straight bear overrides: Enabled / FedDuration / all Breeding intervals / MaxCreatures / ranges / chances / love points / pregnancy
                Breeding.TargetPrefabName = bearPrefabName;
                // runs after the wolf copy so the configured Breeding values replace the wolf's.
                Breeding.ApplyOverrides(bear, clone, bearProc);
                Logger.LogInfo("Bears can now breed (pairs of fed, tamed bears produce cubs).");
            }

            // baby bears spawn small (Procreation.Procreate just instantiates the
            // offspring, so a newborn bear would pop out at full grown size) and
            // grow to full size over GrowTime. other bears keep their full size.
            if (bear.GetComponent<BearBabySizer>() == null)
            {
                // the sizer stamps bear_baby_start on newborn tamed bears; the colorizer reads
                // that stamp to decide which bears are cubs.
                bear.AddComponent<BearBabySizer>();
                Logger.LogInfo($"Baby bears spawn small and grow to full size ({bearPrefabName}).");
            }

            // newly born bears roll for a rare fur colour. no shader or asset
            // bundle needed: the variant is a texture remap or a material tint,
            // and the decision is remembered on the bear's ZDO so every cub gets
            // its colour once, no matter how often it is saved or reloaded
            if (bear.GetComponent<BearColorizer>() == null)
            {
                // the colorizer waits up to 120 frames for the bear to be tamed and stamped, and
                // leaves it natural if neither happens.
                bear.AddComponent<BearColorizer>();
                Logger.LogInfo("Rare colour variants can appear on cubs (Cinnamon, Black & White).");
            }

            // logged in either case once the bear has a Tameable, whether or not breeding was
            // added above.
            Logger.LogInfo("Bears are now tameable! Feed them raw meat, drop it near them, and wait (like wolves).");
        }
    }
}
