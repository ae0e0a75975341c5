using System;
using BepInEx.Configuration;
using UnityEngine;

namespace TameableBears
{
    // baby bears spawn at a fraction of their full size and grow to full size
    // over a configurable window. newborns are detected in Update (tamed and
    // spawned no more than 30s ago); the birth time is stored on the bear's ZDO
    // so growth resumes correctly after a reload. bears older than 30s keep
    // their full size. only the scale changes: health, damage and drops stay
    // at adult values.
    [DisallowMultipleComponent]
    public class BearBabySizer : MonoBehaviour
    {
        public static ConfigEntry<float> BabyScale;   // spawn scale of newborn (bred) bears; full size = 1
        public static ConfigEntry<float> GrowTime;    // seconds to grow to full size; 1800 = one Valheim day
        public static ConfigEntry<bool> DebugLog;     // log newborn detection / finished growing

        private const string KeyBabyStart = "bear_baby_start";   // shared with BearColorizer, do not rename

        private Vector3 _babyScale = Vector3.one;
        private bool _decided;

        private void Awake()
        {
            // Floored at 0.05 so a zero or negative setting cannot make a bear invisible or inside
            // out. A missing config falls back to 0.3.
            _babyScale = Vector3.one * Mathf.Max(0.05f, (BabyScale != null ? BabyScale.Value : 0.3f));
        }

        private void Update()
        {
            // Decide runs every frame until it reaches a verdict. Until then the ZDO stamp is
            // usually unset and the method returns before touching the scale.
            if (!_decided) Decide();

            ZNetView nview = GetComponent<ZNetView>();
            if (nview == null || !nview.IsValid()) return;

            // Zero means no stamp. Only a newborn owner writes this key, so bears without it are
            // never resized here.
            long startTicks = nview.GetZDO().GetLong(KeyBabyStart, 0L);
            if (startTicks == 0L) return;

            // Floored at 1s to avoid dividing by zero. With GrowTime 1800 and an age of 900s, k is
            // 0.5 and the scale is halfway between BabyScale and 1.
            float grow = Mathf.Max(1f, (GrowTime != null ? GrowTime.Value : 1800f));
            // Uses network time, not local time, so every client computes the same age from the
            // shared stamp.
            TimeSpan age = ZNet.instance.GetTime() - new DateTime(startTicks);
            float k = Mathf.Clamp01((float)(age.TotalSeconds / grow));

            // A negative age, for example clock skew against the stamp, clamps to 0 and shows baby
            // size.
            Vector3 target = k <= 0f ? _babyScale : Vector3.Lerp(_babyScale, Vector3.one, k);
            if (transform.localScale != target) transform.localScale = target;

            if (k >= 1f)
            {
                if (DebugLog != null && DebugLog.Value) Debug.Log($"[TameableBears] [BabySizer] {gameObject.name}: finished growing to full size.");
                // Removing the component stops per-frame work. Reloaded bears get a new sizer that
                // reads the same stamp and finishes at once.
                Destroy(this);
            }
        }

        private void Decide()
        {
            Tameable tameable = GetComponent<Tameable>();
            BaseAI baseAI = GetComponent<BaseAI>();
            ZNetView nview = GetComponent<ZNetView>();
            if (tameable == null || baseAI == null || nview == null || !nview.IsValid()) return;

            // The 30s window allows for the bear needing a few frames before it reports as tamed
            // after being spawned.
            TimeSpan age = baseAI.GetTimeSinceSpawned();

            // a bear that already carries the growth stamp was born earlier.
            // resume the timed growth from that stamp instead of shrinking again
            if (nview.GetZDO().GetLong(KeyBabyStart, 0L) != 0L)
            {
                _decided = true;
                if (DebugLog != null && DebugLog.Value) Debug.Log($"[TameableBears] [BabySizer] {gameObject.name}: born earlier (zdo key set), resuming growth from started ticks.");
                return;
            }

            bool tamed = tameable.IsTamed();

            // Bred offspring are spawned already tamed, so tamed-and-young marks a newborn. Only
            // the owner writes the stamp; other clients wait here until it syncs.
            if (tamed && age.TotalSeconds <= 30.0)
            {
                if (nview.IsOwner()) nview.GetZDO().Set(KeyBabyStart, ZNet.instance.GetTime().Ticks);
                _decided = true;
                if (DebugLog != null && DebugLog.Value) Debug.Log($"[TameableBears] [BabySizer] {gameObject.name}: newborn detected (age={age.TotalSeconds:F1}s, tamed=true), shrinking to baby size.");
                return;
            }

            // anything older than 30s is an existing bear - keep it at full size
            if (age.TotalSeconds > 30.0)
            {
                if (DebugLog != null && DebugLog.Value) Debug.Log($"[TameableBears] [BabySizer] {gameObject.name}: adult bear (age={age.TotalSeconds:F1}s, tamed={tamed}), leaving full size.");
                Destroy(this);
            }
        }
    }
}
