// Small working replacement for Jotunn's PrefabManager: its cache serves the game's prefabs from ZNetScene, and
// the host raises OnVanillaPrefabsAvailable once the game's prefabs are loaded.
using System;

namespace Jotunn.Managers
{
    public class PrefabManager
    {
        public static event Action OnVanillaPrefabsAvailable;

        // for the host's part, once the game's prefabs are loaded
        public static void RaiseVanillaPrefabsAvailable()
        {
            if (OnVanillaPrefabsAvailable != null) OnVanillaPrefabsAvailable();
        }

        public static class Cache
        {
            // the game's prefab of that name, or null
            public static T GetPrefab<T>(string name) where T : UnityEngine.Object
            {
                return ZNetScene.instance != null ? ZNetScene.instance.m_prefabs.Find(p => p.name == name) as T : null;
            }
        }
    }
}
