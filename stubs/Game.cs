// Stand-in for the game's own classes, in the global namespace as the game has them. A plain stand-in: the
// game's taming, feeding and breeding rules are not rebuilt, only the state the plug-in reads and the
// Procreate tick it patches.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ZNet : MonoBehaviour
{
    public static ZNet instance;
    private static readonly DateTime s_startDate = new DateTime(2026, 1, 1);

    // the session's user id, the first half of every ZDOID made here
    public long m_userId = 1;

    private void Awake() { instance = this; }

    public DateTime GetTime() { return s_startDate.AddSeconds(Time.time); }
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();

    private void Awake() { instance = this; }

    public GameObject GetPrefab(int hash) { return m_prefabs.Find(p => ZDO.Hash(p.name) == hash); }
}

public struct ZDOID
{
    public long UserID;
    public uint ID;
}

public class ZDO
{
    private static uint s_nextId;
    public ZDOID m_uid;
    private readonly int m_prefab;
    private readonly Dictionary<string, int> m_ints = new Dictionary<string, int>();
    private readonly Dictionary<string, long> m_longs = new Dictionary<string, long>();

    public ZDO(int prefab)
    {
        m_prefab = prefab;
        m_uid = new ZDOID { UserID = ZNet.instance.m_userId, ID = ++s_nextId };
    }

    // FNV-1a over the name, the same on every run
    public static int Hash(string name)
    {
        uint hash = 2166136261u;
        foreach (char c in name) hash = (hash ^ c) * 16777619u;
        return (int)hash;
    }

    public int GetPrefab() { return m_prefab; }

    public int GetInt(string name, int defaultValue = 0) { int value; return m_ints.TryGetValue(name, out value) ? value : defaultValue; }
    public long GetLong(string name, long defaultValue = 0L) { long value; return m_longs.TryGetValue(name, out value) ? value : defaultValue; }
    public void Set(string name, int value) { m_ints[name] = value; }
    public void Set(string name, long value) { m_longs[name] = value; }
}

public static class ZDOVars
{
    public static readonly string s_pregnant = "pregnant";
}

public class ZNetView : MonoBehaviour
{
    private ZDO m_zdo;

    private void Awake() { m_zdo = new ZDO(ZDO.Hash(gameObject.name.Replace("(Clone)", ""))); }

    public bool IsValid() { return m_zdo != null; }
    public ZDO GetZDO() { return m_zdo; }
    // one player here, who owns everything
    public bool IsOwner() { return true; }
}

public class BaseAI : MonoBehaviour
{
    private void Awake()
    {
        ZDO zdo = GetComponent<ZNetView>().GetZDO();
        if (zdo.GetLong("spawntime", 0L) == 0L) zdo.Set("spawntime", ZNet.instance.GetTime().Ticks);
    }

    public TimeSpan GetTimeSinceSpawned() { return ZNet.instance.GetTime() - new DateTime(GetComponent<ZNetView>().GetZDO().GetLong("spawntime", 0L)); }

    // nothing here alerts a creature
    public bool IsAlerted() { return false; }
}

public class MonsterAI : BaseAI
{
    public List<ItemDrop> m_consumeItems = new List<ItemDrop>();
    public float m_consumeRange;
    public float m_consumeSearchRange;
    public float m_consumeSearchInterval;
}

public class ItemDrop : MonoBehaviour { }

public class EffectList { }

public class Tameable : MonoBehaviour
{
    public float m_tamingTime;
    public float m_fedDuration;
    public bool m_commandable;
    public string m_tameText;
    public bool m_nameBeforeText;
    public float m_tamingSpeedMultiplierRange;
    public float m_tamingBoostMultiplier;
    public EffectList m_tamedEffect = new EffectList();
    public EffectList m_sootheEffect = new EffectList();
    public EffectList m_petEffect = new EffectList();
    public List<string> m_randomStartingName = new List<string>();

    private ZDO Zdo { get { return GetComponent<ZNetView>().GetZDO(); } }

    public bool IsTamed() { return Zdo.GetInt("tamed", 0) != 0; }

    // for the host's part: a player's taming, or a birth, leaves the creature tamed and fed now
    public void Tame()
    {
        Zdo.Set("tamed", 1);
        Zdo.Set("TameLastFeeding", ZNet.instance.GetTime().Ticks);
    }

    public bool IsHungry()
    {
        return (ZNet.instance.GetTime() - new DateTime(Zdo.GetLong("TameLastFeeding", 0L))).TotalSeconds > m_fedDuration;
    }
}

public class Procreation : MonoBehaviour
{
    public float m_updateInterval;
    public float m_totalCheckRange;
    public int m_maxCreatures;
    public float m_partnerCheckRange;
    public float m_pregnancyChance;
    public float m_pregnancyDuration;
    public int m_requiredLovePoints;
    public GameObject m_offspring;
    public int m_minOffspringLevel;
    public float m_spawnOffset;
    public float m_spawnOffsetMax;
    public bool m_spawnRandomDirection;
    public EffectList m_birthEffects = new EffectList();
    public EffectList m_loveEffects = new EffectList();

    private void Awake() { InvokeRepeating("Procreate", m_updateInterval, m_updateInterval); }

    // the game's breeding tick; nothing breeds here, it is the point the plug-in's postfix hooks
    private void Procreate() { }

    public int GetLovePoints() { return GetComponent<ZNetView>().GetZDO().GetInt("lovePoints", 0); }
}

public static class SpawnSystem
{
    // live instances of the prefab within range; with procreationOnly, only those that can breed
    public static int GetNrOfInstances(GameObject prefab, Vector3 center, float maxRange, bool eventCreaturesOnly, bool procreationOnly)
    {
        int hash = ZDO.Hash(prefab.name);
        return UnityEngine.Object.FindObjectsOfType<ZNetView>().Count(v => v.IsValid() && v.GetZDO().GetPrefab() == hash
            && Vector3.Distance(v.transform.position, center) <= maxRange && (!procreationOnly || v.GetComponent<Procreation>() != null));
    }
}
