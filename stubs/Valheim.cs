// Stand-in for Valheim (the host program): the classes and members the mod uses, with only
// the vanilla behaviour that its patches hand on to or its jobs rely on. Not the game.
// See README.md.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

public static class StringExtensionMethods
{
    public static int GetStableHashCode(this string str)
    {
        unchecked
        {
            int a = 5381, b = a;
            for (int i = 0; i < str.Length; i += 2)
            {
                a = ((a << 5) + a) ^ str[i];
                if (i == str.Length - 1) break;
                b = ((b << 5) + b) ^ str[i + 1];
            }
            return a + b * 1566083941;
        }
    }
}

public class ZPackage
{
    private readonly MemoryStream m_stream;
    private readonly BinaryWriter m_writer;
    private readonly BinaryReader m_reader;

    public ZPackage() : this(new MemoryStream()) { }
    public ZPackage(string base64) : this(new MemoryStream(string.IsNullOrEmpty(base64) ? new byte[0] : Convert.FromBase64String(base64))) { }
    private ZPackage(MemoryStream s) { m_stream = s; m_writer = new BinaryWriter(s); m_reader = new BinaryReader(s); }

    public int Size() => (int)m_stream.Length;
    public void Write(int v) => m_writer.Write(v);
    public void Write(string v) => m_writer.Write(v);
    public int ReadInt() => m_reader.ReadInt32();
    public string ReadString() => m_reader.ReadString();
    public string GetBase64() => Convert.ToBase64String(m_stream.ToArray());
}

public static class ZDOMan
{
    private static long s_sessionID = 1;
    public static long GetSessionID() => s_sessionID;
}

// One process: a ZDO is a key/value store with an owner and a data revision.
public class ZDO
{
    private readonly Dictionary<string, object> m_data = new Dictionary<string, object>();
    private long m_owner;
    public uint DataRevision;

    public void Set(string name, object value)
    {
        if (m_data.TryGetValue(name, out object old) && Equals(old, value)) return;
        m_data[name] = value;
        DataRevision++;
    }

    private T Get<T>(string name, T defaultValue) => m_data.TryGetValue(name, out object v) ? (T)Convert.ChangeType(v, typeof(T)) : defaultValue;
    public int GetInt(string name, int defaultValue = 0) => Get(name, defaultValue);
    public long GetLong(string name, long defaultValue = 0) => Get(name, defaultValue);
    public float GetFloat(string name, float defaultValue = 0f) => Get(name, defaultValue);
    public bool GetBool(string name, bool defaultValue = false) => Get(name, defaultValue);
    public string GetString(string name, string defaultValue = "") => Get(name, defaultValue);

    public long GetOwner() => m_owner;
    public void SetOwner(long uid) { m_owner = uid; DataRevision++; }
    public bool IsOwner() => m_owner == ZDOMan.GetSessionID();
}

public class ZNetView : MonoBehaviour
{
    public const long Everybody = 0;
    public static bool m_forceDisableInit;
    public bool m_persistent;
    private ZDO m_zdo;
    private readonly Dictionary<string, Delegate> m_functions = new Dictionary<string, Delegate>();

    private void Awake()
    {
        if (m_forceDisableInit) return;
        m_zdo = new ZDO();
        m_zdo.SetOwner(ZDOMan.GetSessionID());
    }

    public ZDO GetZDO() => m_zdo;
    public bool IsValid() => m_zdo != null;
    public bool IsOwner() => IsValid() && m_zdo.IsOwner();
    internal void ResetZDO() => m_zdo = null;

    public void Register(string name, Action<long> f) => m_functions[name] = f;
    public void Register<T>(string name, Action<long, T> f) => m_functions[name] = f;
    public void Register<T, U>(string name, Action<long, T, U> f) => m_functions[name] = f;

    public void InvokeRPC(string method, params object[] parameters) => InvokeRPC(Everybody, method, parameters);

    // Every peer is this process: the call runs here at once.
    public void InvokeRPC(long targetID, string method, params object[] parameters)
    {
        if (m_functions.TryGetValue(method, out Delegate f))
            f.DynamicInvoke(new object[] { ZDOMan.GetSessionID() }.Concat(parameters).ToArray());
    }
}

public class Localization
{
    private static Localization s_instance;
    public static Localization instance => s_instance ?? (s_instance = new Localization());
    private readonly Dictionary<string, string> m_translations = new Dictionary<string, string>();

    public void AddWord(string key, string text) => m_translations[key] = text;

    public string Localize(string text) =>
        Regex.Replace(text ?? "", @"\$([\w]+)", m => m_translations.TryGetValue(m.Groups[1].Value, out string t) ? t : m.Value);
}

public class MessageHud : MonoBehaviour
{
    public enum MessageType { TopLeft = 1, Center = 2 }
    public static MessageHud instance;
    public readonly Queue<string> m_msgQeue = new Queue<string>();

    private void Awake() => instance = this;

    public void ShowMessage(MessageType type, string text, int amount = 0, Sprite icon = null)
    {
        m_msgQeue.Enqueue(text);
        System.Console.WriteLine("[message " + type + "] " + Localization.instance.Localize(text));
    }
}

public interface Hoverable
{
    string GetHoverText();
    string GetHoverName();
}

public interface Interactable
{
    bool Interact(Humanoid user, bool hold, bool alt);
    bool UseItem(Humanoid user, ItemDrop.ItemData item);
}

public interface IDoodadController
{
    void OnUseStart(Player player);
    void OnUseStop(Player player);
    void ApplyControlls(Vector3 moveDir, Vector3 lookDir, bool run, bool autoRun, bool block);
    bool IsValid();
}

public interface IDestructible
{
    void Damage(HitData hit);
}

public class HitData
{
    [Serializable]
    public struct DamageTypes
    {
        public float m_blunt, m_chop, m_pickaxe;
    }

    public DamageTypes m_damage;
    public short m_toolTier;
}

[Serializable]
public class EffectList
{
    [Serializable]
    public class EffectData
    {
        public GameObject m_prefab;
        public bool m_enabled = true;
    }

    public EffectData[] m_effectPrefabs = new EffectData[0];
}

public class StatusEffect : ScriptableObject
{
    public string m_name = "";
    public float m_ttl;
    public Sprite m_icon;
    public int NameHash() => name.GetStableHashCode();
}

public class SE_Stats : StatusEffect
{
    public float m_maxMaxFallSpeed;
    public float m_fallDamageModifier;
}

public class SEMan
{
    private readonly List<StatusEffect> m_statusEffects = new List<StatusEffect>();

    public StatusEffect AddStatusEffect(int nameHash, bool resetTime = false, int itemLevel = 0, float skillLevel = 0f)
    {
        StatusEffect se = ObjectDB.instance.GetStatusEffect(nameHash);
        if (se == null) return null;
        StatusEffect copy = UnityEngine.Object.Instantiate(se);
        copy.name = se.name;
        m_statusEffects.Add(copy);
        return copy;
    }

    public bool HaveStatusEffect(int nameHash) => m_statusEffects.Any(s => s.NameHash() == nameHash);
}

public class Skills
{
    public enum SkillType { None = 0, Ride = 110 }
    private readonly Dictionary<SkillType, float> m_skillLevels = new Dictionary<SkillType, float>();

    public float GetSkillFactor(SkillType skillType) =>
        m_skillLevels.TryGetValue(skillType, out float level) ? Mathf.Clamp01(level / 100f) : 0f;
}

public class Aoe : MonoBehaviour
{
    public HitData.DamageTypes m_damage;
    public bool m_triggerEnterOnly;
    public float m_damageSelf;
    public int m_toolTier;

    // The trigger's hit: one HitData with the box's damage and tool tier.
    public bool OnHit(Collider collider, Vector3 hitPoint)
    {
        IDestructible target = collider.GetComponentInParent<IDestructible>();
        if (target == null || collider.transform.root == transform.root) return false;
        target.Damage(new HitData { m_damage = m_damage, m_toolTier = (short)m_toolTier });
        return true;
    }
}

public class MovementDamage : MonoBehaviour { }
public class Procreation : MonoBehaviour { }

public class CharacterDrop : MonoBehaviour
{
    [Serializable]
    public class Drop
    {
        public GameObject m_prefab;
    }

    public List<Drop> m_drops = new List<Drop>();
}

public class FootStep : MonoBehaviour
{
    [Serializable]
    public class StepEffect
    {
        public GameObject[] m_effectPrefabs = new GameObject[0];
    }

    public List<StepEffect> m_effects = new List<StepEffect>();
}

public class Demister : MonoBehaviour
{
    public ParticleSystemForceField m_forceField;
}

public class EnvMan : MonoBehaviour
{
    public static EnvMan instance;
    public bool m_debugTimeOfDay;
    public float m_debugTime = 0.5f;
    public long m_dayLengthSec = 1200;
    public string m_forceEnv = "";

    private void Awake() => instance = this;

    public float GetDayFraction() => m_debugTimeOfDay ? m_debugTime : (Time.time / m_dayLengthSec + 0.3f) % 1f;
    public static bool IsNight() => instance != null && (instance.GetDayFraction() < 0.25f || instance.GetDayFraction() > 0.75f);
    public void SetForceEnvironment(string env) => m_forceEnv = env;
}

public class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance;
    private void Awake() => instance = this;

    // The stand-in's world is a flat plain at height 0.
    public bool GetGroundHeight(Vector3 p, out float height)
    {
        height = 0f;
        return true;
    }
}

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;
    public Container m_currentContainer;

    private void Awake() => instance = this;
    public bool IsContainerOpen() => m_currentContainer != null;
    public void Show(Container container, int activeGroup = 1) => m_currentContainer = container;
    public void Hide() => m_currentContainer = null;
}

public class GameCamera : MonoBehaviour
{
    public static GameCamera instance;
    public float m_distance = 4f, m_minDistance = 1f, m_maxDistance = 6f, m_maxDistanceBoat = 6f;
    public float m_tiltSmoothnessShipMin = 0.1f, m_tiltSmoothnessShipMax = 0.5f;
    public Vector3 m_smoothedCameraUp = Vector3.up;
    public Vector3 m_smoothedCameraUpVel;

    private void Awake() => instance = this;

    public void LateUpdate()
    {
        Player p = Player.m_localPlayer;
        if (p == null || p.m_eye == null) return;
        Quaternion rot = p.m_eye.rotation;
        ApplyCameraTilt(p, Time.deltaTime, ref rot);
        transform.SetPositionAndRotation(p.m_eye.position - rot * Vector3.forward * m_distance, rot);
    }

    // Vanilla tilts the camera with a ship's deck; on land the view stays level.
    public void ApplyCameraTilt(Player player, float dt, ref Quaternion rot)
    {
        m_smoothedCameraUp = Vector3.up;
    }
}
