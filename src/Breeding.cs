/*
 * applies the Breeding config to the bear's taming and procreation components and, when that
 * config's DebugLog is on, logs one status line after Procreation.Procreate runs on a tamed bear.
 * Plugin sets TargetPrefabName and calls ApplyOverrides while it edits the bear prefab. The
 * Harmony postfix compares each creature's prefab name against TargetPrefabName, so it logs
 * nothing until that name is set.
 */
using HarmonyLib;
using UnityEngine;

namespace TameableBears
{
    public static class Breeding
    {
        // bear prefab name, used to scope the breeding debug log
        public static string TargetPrefabName;
        // straight setter for the bear's breeding settings from the Breeding config
        public static void ApplyOverrides(GameObject bear, Tameable tameable, Procreation procreation)
        {
            // when Enabled is off or unbound nothing is written, so both components keep the
            // values they already hold (for the bear, the ones copied from the wolf). the other
            // entries are read without null checks, so all of them must be bound before this runs.
            if (BreedingConfig.Enabled == null || !BreedingConfig.Enabled.Value) return;

            tameable.m_fedDuration = BreedingConfig.FedDuration.Value;

            procreation.m_updateInterval = BreedingConfig.UpdateInterval.Value;
            procreation.m_totalCheckRange = BreedingConfig.TotalCheckRange.Value;
            procreation.m_maxCreatures = BreedingConfig.MaxCreatures.Value;
            procreation.m_partnerCheckRange = BreedingConfig.PartnerCheckRange.Value;
            procreation.m_pregnancyChance = BreedingConfig.PregnancyChance.Value;
            procreation.m_pregnancyDuration = BreedingConfig.PregnancyDuration.Value;
            procreation.m_requiredLovePoints = BreedingConfig.RequiredLovePoints.Value;
        }
    }

    // diagnostic: log why a tamed bear isn't making cubs
    // gated by the Breeding "DebugLog" config. watch the BepInEx log
    // throttled to once per bear per ~20s so it doesn't spam, and
    // scoped to the bear prefab (TargetPrefabName = "Bjorn" or "Bear")
    [HarmonyPatch(typeof(Procreation), "Procreate")]
    internal static class Procreate_DebugPatch
    {
        private const float ThrottleSeconds = 20f;
        /// <summary>
        /// last log time per Procreation component, keyed by its Unity instance id and compared
        /// against Time.time.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<int, float> LastLog = new System.Collections.Generic.Dictionary<int, float>();

        private static void Postfix(Procreation __instance)
        {
            if (BreedingConfig.Debug == null || !BreedingConfig.Debug.Value) return;

            ZNetView nview = __instance.GetComponent<ZNetView>();
            if (nview == null || !nview.IsValid()) return;

            GameObject prefab = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(nview.GetZDO().GetPrefab()) : null;
            string prefabName = prefab != null ? prefab.name : null;

            // only creatures whose prefab name equals TargetPrefabName are reported; a null or
            // empty name turns the log off entirely.
            if (string.IsNullOrEmpty(Breeding.TargetPrefabName) || prefabName != Breeding.TargetPrefabName) return;

            Tameable tameable = __instance.GetComponent<Tameable>();
            if (tameable == null || !tameable.IsTamed()) return;

            float now = Time.time;
            float last;
            // a bear logged at Time.time 100 is skipped until 120; a call at 120.5 logs and stores
            // 120.5 as the new mark.
            if (LastLog.TryGetValue(__instance.GetInstanceID(), out last) && now - last < ThrottleSeconds) return;
            LastLog[__instance.GetInstanceID()] = now;

            BaseAI baseAI = __instance.GetComponent<BaseAI>();
            Vector3 pos = __instance.transform.position;

            // s_pregnant holds the ticks of the game time at which pregnancy started, 0 when not
            // pregnant. due means more than m_pregnancyDuration seconds have passed since then,
            // e.g. 2000s elapsed against 1800 is due.
            long pregZdo = nview.GetZDO().GetLong(ZDOVars.s_pregnant, 0L);
            bool pregnant = pregZdo != 0L;
            bool due = pregnant && (ZNet.instance.GetTime() - new System.DateTime(pregZdo)).TotalSeconds > __instance.m_pregnancyDuration;

            // -1 marks a count that could not be taken because the prefab wasn't resolved;
            // otherwise these are instances of that prefab within the total and partner ranges.
            int total = prefab != null ? SpawnSystem.GetNrOfInstances(prefab, pos, __instance.m_totalCheckRange, false, false) : -1;
            int pair = prefab != null ? SpawnSystem.GetNrOfInstances(prefab, pos, __instance.m_partnerCheckRange, false, true) : -1;

            UnityEngine.Debug.Log($"[TameableBears] [Breeding] {prefabName}: owner={nview.IsOwner()} tamed=True hungry={tameable.IsHungry()} alert={baseAI != null && baseAI.IsAlerted()} love={__instance.GetLovePoints()}/{__instance.m_requiredLovePoints} pregnant={pregnant} due={due} pair={pair} total={total}/{__instance.m_maxCreatures} (tcr={__instance.m_totalCheckRange} pcr={__instance.m_partnerCheckRange})");
        }
    }
}
