using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;

namespace TameableBears
{
    // each cub rolls its own coat the first time it's seen while still growing
    // and keeps it: the variant lives on the bear's ZDO and the roll is derived
    // from its unique ZDOID, so reloads keep the same colour. bears that were
    // never born as cubs under the mod are left natural.
    //
    // the fur texture is remapped towards the target colour, keeping its own
    // lows and highs. multiplying the base colour only ever darkens, which is
    // why the flat tint cannot produce white.
    [DisallowMultipleComponent]
    public class BearColorizer : MonoBehaviour
    {
        // fur variants, ordered to match the numeric code stored on the bear.
        // the cumulative chances stack in this order.
        private struct Variant
        {
            public string Name;
            public Func<ConfigEntry<float>> Chance;
            public Color Target;
        }

        private static readonly Variant[] Variants = new Variant[]
        {
            new Variant { Name = "Cinnamon", Chance = () => BearColorConfig.CinnamonChance, Target = new Color(0.62f, 0.35f, 0.22f) },
            new Variant { Name = "Black",    Chance = () => BearColorConfig.BlackChance,    Target = new Color(0.14f, 0.13f, 0.15f) },
            new Variant { Name = "White",    Chance = () => BearColorConfig.WhiteChance,     Target = new Color(0.97f, 0.97f, 0.98f) }
        };

        // materials whose name hints at non-fur surfaces. these keep the game's
        // own colours when TintEyes is off.
        private static readonly string[] NonFurHints = new[] { "eye", "pupil", "claw", "tooth", "teeth", "nail", "horn", "tongue" };

        private const string KeyBabyStart = "bear_baby_start";   // set by BearBabySizer, do not rename
        private const string KeyVariant = "bear_variant";        // stored variant code: Variants index + 1, or NaturalCode

        private const int NaturalCode = 4;

        private bool _handled;

        private const int MaxWaitFrames = 120;
        private int _waitedFrames;

        // re-checks every frame until the bear is settled, then destroys the component
        private void Update()
        {
            if (_handled) return;

            TryColorize();
        }

        private void TryColorize()
        {
            if (BearColorConfig.Enabled == null || !BearColorConfig.Enabled.Value) { Finish(); return; }

            ZNetView nview = GetComponent<ZNetView>();
            Tameable tameable = GetComponent<Tameable>();
            BaseAI baseAI = GetComponent<BaseAI>();
            if (nview == null || tameable == null || baseAI == null || !nview.IsValid()) return;

            if (!tameable.IsTamed())
            {
                // Gives a new bear up to 120 frames to report as tamed before treating it as wild
                // and giving up.
                if (_waitedFrames++ >= MaxWaitFrames) Finish();
                return;
            }

            ZDO zdo = nview.GetZDO();

            // The stamp from BearBabySizer is the only proof the bear was born as a cub. Without
            // it the bear is never coloured.
            long born = zdo.GetLong(KeyBabyStart, 0L);
            if (born == 0L)
            {
                if (_waitedFrames++ >= MaxWaitFrames)
                {
                    Log("no bear_baby_start on this bear; treating it as natural (never born as a cub).");
                    Finish();
                }
                return;
            }

            double growTime = BearBabySizer.GrowTime != null ? BearBabySizer.GrowTime.Value : 1800f;
            if (growTime < 1.0) growTime = 1.0;
            // Uses the same floored grow time as the sizer, so "growing" here matches the sizer's
            // k < 1.
            bool growing = ((ZNet.instance.GetTime() - new DateTime(born)).TotalSeconds < growTime);

            int variantCode = 0;
            // force reset results: forget the stored decision so this pass re-rolls
            if (!(BearColorConfig.ResetColors != null && BearColorConfig.ResetColors.Value))
            {
                variantCode = zdo.GetInt(KeyVariant, 0);
                // out-of-range values are discarded and re-rolled
                if (variantCode < 0 || variantCode > NaturalCode) { Log("stored variant " + variantCode + " is out of range; discarding and re-rolling."); variantCode = 0; }
            }

            Variant? assigned = null;
            if (variantCode == NaturalCode)
            {
                // already settled as natural on a previous pass; leave the ZDO alone
            }
            else if (variantCode > 0)
            {
                assigned = Variants[variantCode - 1];
            }
            else
            {
                // Only cubs still growing may roll, so adults that were born under the mod before
                // colours were enabled stay natural.
                if (!growing) { Finish(); return; }

                int roll = RollVariant();
                // Natural results are stored too, as code 4, so later passes don't re-roll and the
                // chances apply only once per cub.
                zdo.Set(KeyVariant, roll >= 0 ? roll + 1 : NaturalCode);
                if (roll >= 0) assigned = Variants[roll];
            }

            // test override, both rolled and stored results
            string force = BearColorConfig.ForceVariant != null ? (BearColorConfig.ForceVariant.Value ?? "").Trim() : "";
            if (force.Length > 0)
            {
                bool found = false;
                for (int i = 0; i < Variants.Length; i++)
                {
                    // The override replaces the result but not the stored code, so clearing
                    // ForceVariant brings back the rolled colour.
                    if (string.Equals(Variants[i].Name, force, StringComparison.OrdinalIgnoreCase)) { assigned = Variants[i]; found = true; break; }
                }
                if (!found) Log("ForceVariant '" + force + "' is not one of Cinnamon/Black/White; rolling normally.");
            }

            if (assigned.HasValue) ApplyColor(assigned.Value);
            Finish();
        }

        private void Finish()
        {
            _handled = true;
            // the bear keeps whatever coat it got, so there's nothing left to watch
            Destroy(this);
        }

        private double Roll()
        {
            ZNetView nview = GetComponent<ZNetView>();
            ZDO zdo = nview != null ? nview.GetZDO() : null;
            if (zdo == null) return -1.0;

            // The roll hashes the ZDOID, so every client and every reload derives the same value
            // without storing it.
            ZDOID uid = zdo.m_uid;
            ulong userId = (ulong)uid.UserID;
            ulong id = uid.ID;
            uint a = Mix(2654435769u ^ (uint)userId);
            a = Mix(a ^ (uint)(userId >> 32));
            a = Mix(a ^ (uint)id);
            a = Mix(a ^ (uint)(id >> 32));
            // Keeps the low 24 bits for a value in [0, 1). For example, 0x800000 gives exactly
            // 0.5.
            return (a & 0xFFFFFF) / 16777216.0;
        }

        private static uint Mix(uint x)
        {
            // Xorshift-multiply mixer that spreads single-bit changes in the ID across the whole
            // word.
            x ^= x >> 16;
            x *= 0x7feb352dU;
            x ^= x >> 15;
            x *= 0x846ca68bU;
            x ^= x >> 16;
            return x;
        }

        // walks the bands in order, so a roll of 0.04 with cinnamon at 0.05 is
        // cinnamon and the same roll with it at 0.01 falls into a later band.
        // returns an index into Variants, or -1 for the bear's own colour.
        private int RollVariant()
        {
            double r = Roll();
            if (r < 0) return -1;

            double cumulative = 0.0;
            for (int i = 0; i < Variants.Length; i++)
            {
                // Negative chances count as zero. Chances summing past 1 leave later variants with
                // a smaller band or none at all.
                ConfigEntry<float> chance = Variants[i].Chance();
                if (chance == null) continue;
                cumulative += Math.Max(0.0, chance.Value);
                if (r < cumulative) { Log($"roll={r:F6} cumulative={cumulative:F4} -> {Variants[i].Name}"); return i; }
            }
            Log($"roll={r:F6} above all bands ({cumulative:F4}) -> natural colour");
            return -1;
        }

        private void ApplyColor(Variant variant)
        {
            Renderer[] renderers = GetComponentsInChildren<Renderer>(true);
            // A missing config means eyes and claws are tinted too, while the bound default is
            // false.
            bool tintEyes = BearColorConfig.TintEyes == null || BearColorConfig.TintEyes.Value;
            // texture remap is the default: flat colour multiply can only darken,
            // so white only comes out of the texture path.
            string mode = BearColorConfig.TintMode != null ? (BearColorConfig.TintMode.Value ?? "Texture") : "Texture";

            int remapped = 0, flat = 0, skipped = 0, failed = 0;

            foreach (Renderer renderer in renderers)
            {
                // Reading .materials returns per-renderer instances, so other bears sharing the
                // prefab material are unaffected.
                Material[] materials = renderer.materials; // instanced copies
                bool changed = false;
                for (int i = 0; i < materials.Length; i++)
                {
                    Material mat = materials[i];
                    if (mat == null) continue;
                    if (!tintEyes && IsNonFur(mat)) { skipped++; continue; }

                    if (string.Equals(mode, "Flat", StringComparison.OrdinalIgnoreCase))
                    {
                        mat.color = variant.Target;
                        flat++;
                        changed = true;
                        continue;
                    }

                    if (RemapTexture(mat, variant.Target))
                    {
                        remapped++;
                        changed = true;
                    }
                    else
                    {
                        failed++;
                        Log("could not remap texture on material '" + mat.name + "'; falling back to a flat tint, which cannot produce White.");
                        mat.color = variant.Target;
                        flat++;
                        changed = true;
                    }
                }
                // The array must be assigned back for the edited materials to take effect on the
                // renderer.
                if (changed) renderer.materials = materials;
            }

            Log($"{variant.Name} cub born! remapped={remapped} flat={flat} skipped={skipped} failed={failed} renderers={renderers.Length}");
        }

        private static bool IsNonFur(Material material)
        {
            string name = material.name;
            if (string.IsNullOrEmpty(name)) return false;
            name = name.ToLowerInvariant();
            for (int i = 0; i < NonFurHints.Length; i++)
            {
                if (name.Contains(NonFurHints[i])) return true;
            }
            return false;
        }

        // paints each texel in the target colour, scaled by the texel's own
        // luminance, so the texture's markings stay visible. the original alpha
        // is kept. the result is cached per source texture and target colour.
        private static bool RemapTexture(Material material, Color target)
        {
            Texture texture = material.mainTexture;
            if (texture == null || texture.width <= 0 || texture.height <= 0) return false;

            RenderTexture source = null;
            RenderTexture previous = RenderTexture.active;
            Texture2D copy = null;
            // Instance ID in the high bits, with the 8-bit RGB target below. Two targets that
            // round to the same bytes share one texture.
            long cacheKey = ((long)(uint)texture.GetInstanceID() << 24)
                | ((long)(uint)Mathf.RoundToInt(target.r * 255.0f) << 16)
                | ((long)(uint)Mathf.RoundToInt(target.g * 255.0f) << 8)
                | ((uint)Mathf.RoundToInt(target.b * 255.0f));

            Texture2D cached;
            // Remapped textures are kept for the session and never released, so each
            // texture-and-colour pair is built only once.
            if (TintCache.TryGetValue(cacheKey, out cached) && cached != null)
            {
                material.mainTexture = cached;
                material.color = Color.white;
                return true;
            }

            try
            {
                source = RenderTexture.GetTemporary(texture.width, texture.height, 0, RenderTextureFormat.ARGB32);
                // Blitting into a temporary render target lets a texture that can't be read on the
                // CPU be copied back.
                Graphics.Blit(texture, source);

                RenderTexture.active = source;
                copy = new Texture2D(texture.width, texture.height, TextureFormat.RGBA32, false);
                copy.ReadPixels(new Rect(0.0f, 0.0f, texture.width, texture.height), 0, 0);
                copy.Apply(false);
                // Restoring the active target early keeps later rendering unaffected. The finally
                // block restores it again on failure.
                RenderTexture.active = previous;

                Color32[] pixels = copy.GetPixels32();
                float tr = target.r;
                float tg = target.g;
                float tb = target.b;

                for (int i = 0; i < pixels.Length; i++)
                {
                    Color32 px = pixels[i];
                    float luminance = (0.299f * px.r + 0.587f * px.g + 0.114f * px.b) / 255.0f;   // keeps the texture's own lows and highs as the mask
                    // the darkest texel keeps 45% of the target colour, the brightest reaches it fully
                    float shade = 0.45f + 0.55f * luminance;
                    pixels[i] = new Color32((byte)Math.Min(255.0f, tr * 255.0f * shade),
                        (byte)Math.Min(255.0f, tg * 255.0f * shade),
                        (byte)Math.Min(255.0f, tb * 255.0f * shade),
                        px.a);
                }

                Texture2D remapped = new Texture2D(texture.width, texture.height, TextureFormat.RGBA32, false);
                remapped.SetPixels32(pixels);
                // Mipmaps are regenerated so the recoloured fur looks right at a distance.
                remapped.Apply(true);
                remapped.name = texture.name + "_heybooboo_tint";

                TintCache[cacheKey] = remapped;

                material.mainTexture = remapped;
                // White keeps the multiply neutral, so the texture alone decides the colour.
                material.color = Color.white;
                return true;
            }
            catch (Exception e)
            {
                // some platforms refuse CPU readback of the GPU copy. the caller
                // then resorts to the flat path, which can only darken.
                UnityEngine.Debug.LogWarning("[TameableBears] [Colors] texture remap failed on '" + material.name + "': " + e.Message);
                return false;
            }
            finally
            {
                RenderTexture.active = previous;
                if (source != null) RenderTexture.ReleaseTemporary(source);
                if (copy != null) UnityEngine.Object.DestroyImmediate(copy);
            }
        }

        private static void Log(string message)
        {
            if (BearColorConfig.DebugLog != null && BearColorConfig.DebugLog.Value)
            {
                UnityEngine.Debug.Log("[TameableBears] [Colors] " + message);
            }
        }

        private static readonly Dictionary<long, Texture2D> TintCache = new Dictionary<long, Texture2D>();
    }
}
