// Stand-in for Valheim (the host program): the classes and members the mod uses, with only
// the vanilla behaviour that its patches hand on to or its jobs rely on, the vanilla prefabs
// it reads by name, the main menu, saves and the console. Not the game. See README.md.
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
    /// <summary>
    /// Always 1 here, so every ZDO and ZNetView in the process counts as owned by the same session;
    /// in the game each peer has its own session ID.
    /// </summary>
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

    /// <summary>
    /// The message is only queued and printed, localized, to standard output; the amount and icon
    /// are ignored and nothing is drawn on a HUD.
    /// </summary>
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
        public float m_chop, m_pickaxe;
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

    /// <summary>
    /// No level is ever stored in m_skillLevels, so this always returns 0 for every skill, whereas
    /// the game's factor grows with the player's level in that skill.
    /// </summary>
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
    /// <summary>
    /// Only the name is kept: nothing in this stub reads m_forceEnv, so forcing an environment does
    /// not change the weather as it does in the game.
    /// </summary>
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
    /// <summary>
    /// Only records the container so that IsContainerOpen turns true; nothing is displayed and
    /// activeGroup is ignored, unlike the game's inventory window.
    /// </summary>
    public void Show(Container container, int activeGroup = 1) => m_currentContainer = container;
    public void Hide() => m_currentContainer = null;
}

public class GameCamera : MonoBehaviour
{
    public static GameCamera instance;
    public float m_distance = 4f, m_minDistance = 1f, m_maxDistanceBoat = 6f;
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

public class Character : MonoBehaviour
{
    public string m_name = "";
    public float m_speed = 10f, m_walkSpeed = 5f, m_runSpeed = 10f, m_crouchSpeed = 2f, m_swimSpeed = 2f;
    public float m_turnSpeed = 300f, m_runTurnSpeed = 300f, m_acceleration = 1f;
    public float m_jumpForce = 10f, m_jumpForceForward;
    public float m_health = 10f;
    public bool m_hideHud;
    public Transform m_eye;
    public GameObject m_visual;
    public EffectList m_hitEffects = new EffectList(), m_critHitEffects = new EffectList(),
        m_backstabHitEffects = new EffectList(), m_deathEffects = new EffectList(), m_jumpEffects = new EffectList();

    protected ZNetView m_nview;
    protected bool m_attached;
    protected Transform m_attachPoint;
    protected Vector3 m_detachOffset;
    private readonly SEMan m_seman = new SEMan();

    protected virtual void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_nview != null && m_nview.IsValid() && m_nview.GetZDO().GetFloat("max_health") <= 0f)
        {
            SetMaxHealth(m_health);
            SetHealth(m_health);
        }
    }

    // An attached character rides along with its attach point.
    protected virtual void LateUpdate()
    {
        if (m_attached && m_attachPoint != null)
            transform.SetPositionAndRotation(m_attachPoint.position, m_attachPoint.rotation);
    }

    public float GetHealth() => m_nview.GetZDO().GetFloat("health");
    public void SetHealth(float health) => m_nview.GetZDO().Set("health", health);
    public void SetMaxHealth(float health) => m_nview.GetZDO().Set("max_health", health);

    public bool IsAttached() => m_attached;
    public Transform GetAttachPoint() => m_attachPoint;
    public GameObject GetVisual() => m_visual;
    public SEMan GetSEMan() => m_seman;
    /// <summary>
    /// Fixed to false: no character is ever in the intro here, while the game reports true for a
    /// player during the arrival intro.
    /// </summary>
    public bool InIntro() => false;
    public bool AlwaysRotateCamera() => false;
    public virtual void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null) { }
}

public class Humanoid : Character
{
    public GameObject[] m_defaultItems = new GameObject[0], m_randomWeapon = new GameObject[0],
        m_randomArmor = new GameObject[0], m_randomShield = new GameObject[0];

    protected Inventory m_inventory = new Inventory("Inventory", null, 8, 4);
    protected ItemDrop.ItemData m_rightItem;

    public Inventory GetInventory() => m_inventory;
    public ItemDrop.ItemData GetRightItem() => m_rightItem;

    public bool EquipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (item == null || !m_inventory.GetAllItems().Contains(item)) return false;
        m_rightItem = item;
        return true;
    }

    public void HideHandItems()
    {
        m_rightItem = null;
    }

    protected virtual GameObject GetHoverObject() => null;

    // A hotbar item used on what the player hovers goes to its Interactable.
    public void UseItem(Inventory inventory, ItemDrop.ItemData item, bool fromInventoryGui)
    {
        GameObject hover = GetHoverObject();
        Interactable target = hover != null ? hover.GetComponentInParent<Interactable>() : null;
        if (target != null && target.UseItem(this, item)) return;
        EquipItem(item);
    }
}

public class Player : Humanoid
{
    public enum PlacementStatus { Valid, Invalid, NoRayHits }
    public enum RequirementMode { CanBuild, IsKnown }

    public static Player m_localPlayer;
    public static bool m_debugMode;
    private static readonly List<Player> s_players = new List<Player>();
    private static long s_nextID = 1000;

    public GameObject m_hovering;
    private long m_playerID;
    private readonly Skills m_skills = new Skills();
    private IDoodadController m_doodadController;
    private Vector3 m_lookDir = Vector3.forward;
    private float m_lookPitch;
    private bool m_godMode, m_noPlacementCost;
    private readonly HashSet<string> m_knownRecipes = new HashSet<string>();
    private readonly HashSet<string> m_knownMaterial = new HashSet<string>();
    private readonly HashSet<string> m_knownStations = new HashSet<string>();
    private PieceTable m_buildPieces;
    private GameObject m_placementGhost;
    private PlacementStatus m_placementStatus = PlacementStatus.Invalid;
    private int m_placeRotation;
    private bool m_teleporting;
    private float m_teleportTimer;
    private Vector3 m_teleportTargetPos;
    private Quaternion m_teleportTargetRot;

    protected override void Awake()
    {
        base.Awake();
        m_playerID = s_nextID++;
        s_players.Add(this);
        m_inventory.m_onChanged += () => m_inventory.GetAllItems().ForEach(i => m_knownMaterial.Add(i.m_shared.m_name));
    }

    private void OnDestroy()
    {
        s_players.Remove(this);
        if (m_localPlayer == this) m_localPlayer = null;
    }

    private void FixedUpdate() => UpdateTeleport(Time.fixedDeltaTime);

    public static List<Player> GetAllPlayers() => s_players;
    public long GetPlayerID() => m_playerID;
    public Skills GetSkills() => m_skills;
    public void OnSpawned() => Message(MessageHud.MessageType.TopLeft, "$msg_spawn");
    public void SetGodMode(bool god) => m_godMode = god;
    public bool InGodMode() => m_godMode;
    public bool NoCostCheat() => m_noPlacementCost;
    public bool IsTeleportable() => m_inventory.IsTeleportable();
    public bool IsTeleporting() => m_teleporting;
    public bool IsEncumbered() => m_inventory.GetTotalWeight() > 300f;
    public void UpdateEyeRotation() { if (m_eye != null) m_eye.rotation = Quaternion.LookRotation(m_lookDir); }
    protected override GameObject GetHoverObject() => m_hovering;

    public override void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null)
    {
        if (this == m_localPlayer && MessageHud.instance != null) MessageHud.instance.ShowMessage(type, msg, amount, icon);
    }

    public void UseHotbarItem(int index)
    {
        ItemDrop.ItemData item = m_inventory.GetItemAt(index - 1, 0);
        if (item != null) UseItem(null, item, false);
    }

    public new bool EquipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (!base.EquipItem(item, triggerEquipEffects)) return false;
        m_buildPieces = item.m_shared.m_buildPieces;
        return true;
    }

    // Riding and sitting.
    public IDoodadController GetDoodadController() => m_doodadController;
    public bool IsRiding() => m_doodadController is Sadle && m_doodadController.IsValid();

    public void StartDoodadControl(IDoodadController controller)
    {
        m_doodadController = controller;
        controller.OnUseStart(this);
    }

    public void StopDoodadControl()
    {
        IDoodadController controller = m_doodadController;
        m_doodadController = null;
        if (controller != null && controller.IsValid()) controller.OnUseStop(this);
    }

    public void SetControls(Vector3 movedir, bool attack, bool attackHold, bool secondaryAttack, bool secondaryAttackHold,
        bool block, bool blockHold, bool jump, bool crouch, bool run, bool autoRun, bool dodge)
    {
        if (m_doodadController != null && m_doodadController.IsValid())
            m_doodadController.ApplyControlls(movedir, m_lookDir, run, autoRun, blockHold);
    }

    public void AttachStart(Transform attachPoint, GameObject colliderRoot, bool hideWeapons, bool isBed, bool onShip,
        string attachAnimation, Vector3 detachOffset, Transform cameraRot)
    {
        if (m_attached) return;
        m_attached = true;
        m_attachPoint = attachPoint;
        m_detachOffset = detachOffset;
        if (hideWeapons) HideHandItems();
        transform.SetPositionAndRotation(attachPoint.position, attachPoint.rotation);
    }

    public void AttachStop()
    {
        if (!m_attached) return;
        if (m_attachPoint != null) transform.position = m_attachPoint.TransformPoint(m_detachOffset);
        m_attached = false;
        m_attachPoint = null;
    }

    // Building.
    public void AddKnownStation(CraftingStation station) => m_knownStations.Add(station.m_name);

    public bool HaveRequirements(Piece piece, RequirementMode mode)
    {
        if (piece.m_craftingStation != null)
        {
            if (mode == RequirementMode.IsKnown ? !m_knownStations.Contains(piece.m_craftingStation.m_name)
                    : CraftingStation.HaveBuildStationInRange(piece.m_craftingStation.m_name, transform.position) == null)
                return false;
        }
        if (m_noPlacementCost && mode != RequirementMode.IsKnown) return true;
        foreach (Piece.Requirement r in piece.m_resources)
        {
            if (r.m_resItem == null) continue;
            string name = r.m_resItem.m_itemData.m_shared.m_name;
            if (mode == RequirementMode.IsKnown ? !m_knownMaterial.Contains(name) : m_inventory.CountItems(name) < r.m_amount)
                return false;
        }
        return true;
    }

    private void SetupPlacementGhost()
    {
        if (m_placementGhost != null) Destroy(m_placementGhost);
        Piece selected = m_buildPieces != null ? m_buildPieces.GetSelectedPiece() : null;
        if (selected == null) return;
        ZNetView.m_forceDisableInit = true;
        m_placementGhost = Instantiate(selected.gameObject);
        ZNetView.m_forceDisableInit = false;
        m_placementGhost.name = selected.gameObject.name;
        foreach (MonoBehaviour mb in m_placementGhost.GetComponentsInChildren<MonoBehaviour>(true))
            if (!(mb is Piece) && !(mb is ZNetView)) DestroyImmediate(mb);
    }

    // The camera's ray to the ground places the ghost.
    private void UpdatePlacementGhost(bool flashGuardStone)
    {
        m_placementStatus = PlacementStatus.Invalid;
        if (m_placementGhost == null) return;
        Transform cam = GameCamera.instance.transform;
        ZoneSystem.instance.GetGroundHeight(cam.position, out float ground);
        float t = cam.forward.y < -0.01f ? (cam.position.y - ground) / -cam.forward.y : float.MaxValue;
        if (t > 8f)
        {
            m_placementStatus = PlacementStatus.NoRayHits;
            return;
        }
        m_placementGhost.transform.SetPositionAndRotation(cam.position + cam.forward * t, Quaternion.Euler(0f, 22.5f * m_placeRotation, 0f));
        Piece piece = m_placementGhost.GetComponent<Piece>();
        m_placementStatus = piece.m_craftingStation == null || CraftingStation.HaveBuildStationInRange(piece.m_craftingStation.m_name, m_placementGhost.transform.position) != null
            ? PlacementStatus.Valid : PlacementStatus.Invalid;
    }

    public bool TryPlacePiece(Piece piece)
    {
        if (m_placementStatus != PlacementStatus.Valid || m_placementGhost == null)
        {
            Message(MessageHud.MessageType.Center, "$msg_invalidplacement");
            return false;
        }
        Instantiate(piece.gameObject, m_placementGhost.transform.position, m_placementGhost.transform.rotation);
        return true;
    }

    public void ConsumeResources(Piece.Requirement[] requirements, int qualityLevel, int itemQuality = -1)
    {
        foreach (Piece.Requirement r in requirements)
            if (r.m_resItem != null) m_inventory.RemoveItem(r.m_resItem.m_itemData.m_shared.m_name, r.m_amount);
    }

    // Teleporting: the player arrives after 2 s.
    public bool TeleportTo(Vector3 pos, Quaternion rot, bool distantTeleport)
    {
        if (m_teleporting) return false;
        m_teleporting = true;
        m_teleportTimer = 0f;
        m_teleportTargetPos = pos;
        m_teleportTargetRot = rot;
        return true;
    }

    public void UpdateTeleport(float dt)
    {
        if (!m_teleporting) return;
        m_teleportTimer += dt;
        if (m_teleportTimer <= 2f) return;
        transform.SetPositionAndRotation(m_teleportTargetPos, m_teleportTargetRot);
        if (ZNetScene.instance.IsAreaReady(m_teleportTargetPos)) m_teleporting = false;
    }
}

public class BaseAI : MonoBehaviour
{
    public EffectList m_idleSound = new EffectList();
    public float m_idleSoundChance = 0.5f;
    public float m_randomMoveRange = 10f, m_randomMoveInterval = 5f;
    protected Character m_character;
    protected ZNetView m_nview;

    protected virtual void Awake()
    {
        m_character = GetComponent<Character>();
        m_nview = GetComponent<ZNetView>();
    }

    private void FixedUpdate()
    {
        if (m_nview.IsValid() && m_nview.IsOwner()) UpdateAI(Time.fixedDeltaTime);
    }

    protected virtual bool UpdateAI(float dt) => true;
}

public class MonsterAI : BaseAI
{
    public EffectList m_alertedEffects = new EffectList(), m_wakeupEffects = new EffectList(), m_sleepEffects = new EffectList();
    public bool m_attackPlayerObjects = true;
    public List<ItemDrop> m_consumeItems = new List<ItemDrop>();
    // A ridden tame is steered by its saddle; otherwise it idles where it stands.
    protected override bool UpdateAI(float dt)
    {
        Tameable tame = GetComponent<Tameable>();
        return tame != null && tame.m_saddle != null && tame.m_saddle.UpdateRiding(dt);
    }
}

public class Tameable : MonoBehaviour, Interactable, Hoverable
{
    public EffectList m_tamedEffect = new EffectList(), m_sootheEffect = new EffectList(), m_petEffect = new EffectList();
    public bool m_startsTamed, m_commandable = true, m_dropSaddleOnDeath = true;
    public float m_tamingTime = 1800f, m_fedDuration = 30f;
    public string m_tameText = "$hud_tamelove";
    public Sadle m_saddle;
    private Character m_character;
    private ZNetView m_nview;

    private void Awake()
    {
        m_character = GetComponent<Character>();
        m_nview = GetComponent<ZNetView>();
    }

    public bool HaveSaddle() => m_nview.GetZDO().GetBool("HaveSaddle");
    public bool IsHungry() => Time.time - m_nview.GetZDO().GetFloat("TameLastFeeding", -1e9f) > m_fedDuration;
    public string GetStatusString() => IsHungry() ? "$hud_tamehungry" : "$hud_tamehappy";
    public string GetHoverName() => m_character.m_name;
    public string GetHoverText() => Localization.instance.Localize(m_character.m_name + " ( " + GetStatusString() + " )");

    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        return !alt && HaveSaddle() && m_saddle != null && m_saddle.Interact(user, hold, alt);
    }

    public bool UseItem(Humanoid user, ItemDrop.ItemData item) => false;
}

public class Sadle : MonoBehaviour, Interactable, Hoverable, IDoodadController
{
    public string m_hoverText = "";
    public float m_maxUseRange = 10f;
    public Transform m_attachPoint;
    public Vector3 m_detachOffset;
    public string m_attachAnimation = "attach_chair";
    public float m_maxStamina = 100f, m_runStaminaDrain = 10f, m_swimStaminaDrain = 10f;
    public float m_staminaRegen = 10f, m_staminaRegenHungry = 10f, m_staminaRegenDelay = 1f;
    public Sprite m_mountIcon;
    private Character m_character;
    private ZNetView m_nview;
    private Tameable m_tambable;
    private float m_raiseStaminaTimer;

    private void Awake()
    {
        m_character = GetComponentInParent<Character>();
        m_nview = m_character.GetComponent<ZNetView>();
        m_tambable = GetComponentInParent<Tameable>();
    }

    public bool Interact(Humanoid character, bool hold, bool alt)
    {
        if (hold || !InUseDistance(character) || !(character is Player player)) return false;
        if (HaveValidUser())
        {
            character.Message(MessageHud.MessageType.Center, "$msg_inuse");
            return false;
        }
        player.StartDoodadControl(this);
        return true;
    }

    public bool InUseDistance(Humanoid human) =>
        human != null && Vector3.Distance(human.transform.position, m_attachPoint.position) < m_maxUseRange;

    public string GetHoverName() => m_hoverText;
    public string GetHoverText() => Localization.instance.Localize(m_hoverText + "\n[<color=yellow><b>$KEY_Use</b></color>] $hud_ride");
    public bool UseItem(Humanoid user, ItemDrop.ItemData item) => false;

    public void OnUseStart(Player player)
    {
        m_nview.GetZDO().Set("user", player.GetPlayerID());
        player.AttachStart(m_attachPoint, m_character.gameObject, false, false, false, m_attachAnimation, m_detachOffset, null);
    }

    public void OnUseStop(Player player)
    {
        m_nview.GetZDO().Set("user", 0L);
        player.AttachStop();
    }

    public bool HaveValidUser()
    {
        long user = m_nview.GetZDO().GetLong("user");
        return user != 0 && Player.GetAllPlayers().Any(p => p.GetPlayerID() == user && p.IsAttached());
    }

    // Vanilla hands the controls to the owner for UpdateRiding; riding a Lox is not stood in for.
    public void ApplyControlls(Vector3 moveDir, Vector3 lookDir, bool run, bool autoRun, bool block) { }

    public bool UpdateRiding(float dt) => HaveValidUser();
    public bool IsValid() => this;

    public float GetStamina() => m_nview.GetZDO().GetFloat("stamina", m_maxStamina);
    public float GetMaxStamina() => m_maxStamina;

    public void UseStamina(float v)
    {
        if (v == 0f) return;
        m_nview.GetZDO().Set("stamina", Mathf.Max(0f, GetStamina() - v));
        m_raiseStaminaTimer = m_staminaRegenDelay;
    }

    // Stamina comes back once it has not been used for a moment.
    private void FixedUpdate()
    {
        if (!m_nview.IsOwner()) return;
        m_raiseStaminaTimer -= Time.fixedDeltaTime;
        if (m_raiseStaminaTimer > 0f || GetStamina() >= m_maxStamina) return;
        float regen = m_tambable != null && m_tambable.IsHungry() ? m_staminaRegenHungry : m_staminaRegen;
        m_nview.GetZDO().Set("stamina", Mathf.Min(m_maxStamina, GetStamina() + regen * Time.fixedDeltaTime));
    }
}

public class ItemDrop : MonoBehaviour
{
    [Serializable]
    public class ItemData
    {
        [Serializable]
        public class SharedData
        {
            public string m_name = "", m_description = "";
            public Sprite[] m_icons = new Sprite[0];
            public int m_maxStackSize = 1;
            public float m_weight = 1f;
            public bool m_teleportable = true;
            public PieceTable m_buildPieces;
        }

        public int m_stack = 1;
        public Vector2Int m_gridPos;
        public SharedData m_shared = new SharedData();
        [NonSerialized] public GameObject m_dropPrefab;

        public ItemData Clone() => (ItemData)MemberwiseClone();
    }

    public ItemData m_itemData = new ItemData();
}

public class Inventory
{
    private readonly int m_width, m_height;
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();
    public Action m_onChanged;

    /// <summary>
    /// The name and background sprite are ignored and only the grid size is kept, unlike the game's
    /// Inventory, which keeps its name.
    /// </summary>
    public Inventory(string name, Sprite bkg, int w, int h)
    {
        m_width = w;
        m_height = h;
    }

    private void Changed() => m_onChanged?.Invoke();
    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;
    public int NrOfItems() => m_inventory.Count;
    public int CountItems(string name) => m_inventory.Where(i => i.m_shared.m_name == name).Sum(i => i.m_stack);
    public ItemDrop.ItemData GetItem(string name) => m_inventory.FirstOrDefault(i => i.m_shared.m_name == name);
    public ItemDrop.ItemData GetItemAt(int x, int y) => m_inventory.FirstOrDefault(i => i.m_gridPos.x == x && i.m_gridPos.y == y);
    public bool IsTeleportable() => m_inventory.All(i => i.m_shared.m_teleportable);
    public float GetTotalWeight() => m_inventory.Sum(i => i.m_shared.m_weight * i.m_stack);

    private bool FindEmptySlot(out Vector2Int slot)
    {
        for (int y = 0; y < m_height; y++)
            for (int x = 0; x < m_width; x++)
                if (GetItemAt(x, y) == null)
                {
                    slot = new Vector2Int(x, y);
                    return true;
                }
        slot = default;
        return false;
    }

    public bool AddItem(GameObject prefab, int amount)
    {
        ItemDrop.ItemData proto = prefab.GetComponent<ItemDrop>().m_itemData;
        while (amount > 0)
        {
            ItemDrop.ItemData stack = m_inventory.FirstOrDefault(i => i.m_shared.m_name == proto.m_shared.m_name && i.m_stack < i.m_shared.m_maxStackSize);
            if (stack == null)
            {
                if (!FindEmptySlot(out Vector2Int slot)) break;
                stack = proto.Clone();
                stack.m_stack = 0;
                stack.m_gridPos = slot;
                stack.m_dropPrefab = prefab;
                m_inventory.Add(stack);
            }
            int n = Mathf.Min(amount, stack.m_shared.m_maxStackSize - stack.m_stack);
            stack.m_stack += n;
            amount -= n;
        }
        Changed();
        return amount == 0;
    }

    public bool AddItem(ItemDrop.ItemData item)
    {
        if (!FindEmptySlot(out Vector2Int slot)) return false;
        item.m_gridPos = slot;
        m_inventory.Add(item);
        Changed();
        return true;
    }

    public bool RemoveItem(ItemDrop.ItemData item)
    {
        if (!m_inventory.Remove(item)) return false;
        Changed();
        return true;
    }

    public void RemoveItem(string name, int amount)
    {
        foreach (ItemDrop.ItemData item in m_inventory.Where(i => i.m_shared.m_name == name).ToList())
        {
            int n = Mathf.Min(amount, item.m_stack);
            item.m_stack -= n;
            amount -= n;
            if (item.m_stack == 0) m_inventory.Remove(item);
        }
        Changed();
    }

    public void Save(ZPackage pkg)
    {
        pkg.Write(m_inventory.Count);
        foreach (ItemDrop.ItemData item in m_inventory)
        {
            pkg.Write(item.m_dropPrefab.name);
            pkg.Write(item.m_stack);
            pkg.Write(item.m_gridPos.x);
            pkg.Write(item.m_gridPos.y);
        }
    }

    public void Load(ZPackage pkg)
    {
        m_inventory.Clear();
        int count = pkg.Size() > 0 ? pkg.ReadInt() : 0;
        for (int i = 0; i < count; i++)
        {
            GameObject prefab = ObjectDB.instance.GetItemPrefab(pkg.ReadString());
            ItemDrop.ItemData item = prefab.GetComponent<ItemDrop>().m_itemData.Clone();
            item.m_dropPrefab = prefab;
            item.m_stack = pkg.ReadInt();
            item.m_gridPos = new Vector2Int(pkg.ReadInt(), pkg.ReadInt());
            m_inventory.Add(item);
        }
        Changed();
    }
}

// The inventory lives in the ZDO of its ZNetView (the root's when overridden).
public class Container : MonoBehaviour, Interactable
{
    public string m_name = "Container";
    public Sprite m_bkg;
    public int m_width = 3, m_height = 2;
    public bool m_checkGuardStone = true;
    public ZNetView m_rootObjectOverride;
    public EffectList m_openEffects = new EffectList(), m_closeEffects = new EffectList();
    private ZNetView m_nview;
    private Inventory m_inventory;
    private uint m_lastRevision = uint.MaxValue;
    private bool m_loading;

    private void Awake()
    {
        m_nview = m_rootObjectOverride != null ? m_rootObjectOverride : GetComponent<ZNetView>();
        m_inventory = new Inventory(m_name, m_bkg, m_width, m_height);
        m_inventory.m_onChanged += () => { if (!m_loading) Save(); };
        Load();
    }

    private void Update()
    {
        if (m_nview.IsValid() && m_nview.GetZDO().DataRevision != m_lastRevision) Load();
    }

    private void Load()
    {
        if (!m_nview.IsValid()) return;
        m_loading = true;
        m_inventory.Load(new ZPackage(m_nview.GetZDO().GetString("items")));
        m_loading = false;
        m_lastRevision = m_nview.GetZDO().DataRevision;
    }

    private void Save()
    {
        var pkg = new ZPackage();
        m_inventory.Save(pkg);
        m_nview.GetZDO().Set("items", pkg.GetBase64());
        m_lastRevision = m_nview.GetZDO().DataRevision;
    }

    public Inventory GetInventory() => m_inventory;

    /// <summary>
    /// Opens the inventory window at once for any player: m_checkGuardStone is never consulted and
    /// no open effect plays, while the game first checks for a guard stone's private area when that
    /// flag is set.
    /// </summary>
    public bool Interact(Humanoid character, bool hold, bool alt)
    {
        if (hold || !(character is Player)) return false;
        InventoryGui.instance.Show(this);
        return true;
    }

    public bool UseItem(Humanoid user, ItemDrop.ItemData item) => false;
}

public class Piece : MonoBehaviour
{
    public enum PieceCategory { Misc = 0, Crafting = 1 }

    [Serializable]
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
    }

    public string m_name = "", m_description = "";
    public Sprite m_icon;
    public PieceCategory m_category;
    public bool m_groundOnly, m_noInWater;
    public CraftingStation m_craftingStation;
    public Requirement[] m_resources = new Requirement[0];
}

public class PieceTable : MonoBehaviour
{
    public List<GameObject> m_pieces = new List<GameObject>();
    private Piece.PieceCategory m_selectedCategory;
    private readonly List<Piece> m_availablePieces = new List<Piece>();
    private Vector2Int m_selectedPiece;

    public void UpdateAvailable(HashSet<string> knownRecipies, Player player, bool hideUnavailable, bool noPlacementCost)
    {
        m_availablePieces.Clear();
        m_availablePieces.AddRange(m_pieces.Select(p => p.GetComponent<Piece>())
            .Where(p => noPlacementCost || player.HaveRequirements(p, Player.RequirementMode.IsKnown)));
    }

    // The available pieces of one category's tab, in order.
    private List<Piece> Tab(Piece.PieceCategory category) => m_availablePieces.Where(p => p.m_category == category).ToList();

    public bool GetPieceIndex(Piece p, out Vector2Int index, out Piece.PieceCategory category)
    {
        category = p.m_category;
        index = new Vector2Int(Tab(category).IndexOf(p), 0);
        return index.x >= 0;
    }

    public void SetSelected(Vector2Int p) => m_selectedPiece = p;
    public Piece GetSelectedPiece() => Tab(m_selectedCategory).ElementAtOrDefault(m_selectedPiece.x);
}

public class CraftingStation : MonoBehaviour
{
    public string m_name = "";
    public float m_rangeBuild = 10f;
    private static readonly List<CraftingStation> m_allStations = new List<CraftingStation>();

    private void Awake() => m_allStations.Add(this);
    private void OnDestroy() => m_allStations.Remove(this);

    public static CraftingStation HaveBuildStationInRange(string name, Vector3 point) =>
        m_allStations.FirstOrDefault(s => s.m_name == name && Vector3.Distance(s.transform.position, point) < s.m_rangeBuild);
}

public class Recipe : ScriptableObject
{
    public ItemDrop m_item;
    public CraftingStation m_craftingStation;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();
    public List<StatusEffect> m_StatusEffects = new List<StatusEffect>();

    private void Awake()
    {
        instance = this;
        m_items.AddRange(VanillaPrefabs.All.Where(p => p.GetComponent<ItemDrop>() != null));
    }

    public GameObject GetItemPrefab(string name) => m_items.FirstOrDefault(i => i.name == name);
    public StatusEffect GetStatusEffect(int nameHash) => m_StatusEffects.FirstOrDefault(s => s.NameHash() == nameHash);
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();
    public List<GameObject> m_nonNetViewPrefabs = new List<GameObject>();

    private void Awake()
    {
        instance = this;
        foreach (GameObject p in VanillaPrefabs.All)
            (p.GetComponent<ZNetView>() != null ? m_prefabs : m_nonNetViewPrefabs).Add(p);
    }

    public GameObject GetPrefab(string name) =>
        m_prefabs.FirstOrDefault(p => p.name == name) ?? m_nonNetViewPrefabs.FirstOrDefault(p => p.name == name);

    /// <summary>
    /// Always reports the area as ready, so a teleport completes on the first fixed step after its
    /// 2 s delay; in the game this waits until the zones around the point have loaded.
    /// </summary>
    public bool IsAreaReady(Vector3 point) => true;

    public void Destroy(GameObject go)
    {
        ZNetView nview = go.GetComponent<ZNetView>();
        if (nview != null) nview.ResetZDO();
        UnityEngine.Object.Destroy(go);
    }
}

public class TeleportWorld : MonoBehaviour
{
    public bool m_allowAllItems;
    public float m_exitDistance = 1f;
    public string m_tag = "";

    // Portals with the same tag are connected.
    public void Teleport(Player player)
    {
        TeleportWorld target = FindObjectsByType<TeleportWorld>(FindObjectsSortMode.None).FirstOrDefault(t => t != this && t.m_tag == m_tag);
        if (target == null) return;
        if (!m_allowAllItems && !player.IsTeleportable())
        {
            player.Message(MessageHud.MessageType.Center, "$msg_noteleport");
            return;
        }
        Transform t = target.transform;
        player.TeleportTo(t.position + t.forward * m_exitDistance, t.rotation, true);
    }
}

namespace UnityEngine.UI
{
    /// <summary>
    /// A plain class whose isOn is a bare field, unlike Unity's Toggle, which is a UI component
    /// where setting isOn also raises onValueChanged.
    /// </summary>
    public class Toggle
    {
        public bool isOn;
    }
}

public class GuiInputField
{
    public string text = "";
}

public static class FileHelpers
{
    public enum FileSource { Legacy, Local, Cloud }
}

public static class SaveSystem
{
    private static uint s_saveNumber;
    private static List<string> s_worldListCache;

    public static void SetSaveNumber(uint number) => s_saveNumber = number;
    public static void ClearWorldListCache(bool reload) => s_worldListCache = null;
    internal static string Folder(string sub) => Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, sub)).FullName;
}

// A character is a file in <save folder>/characters holding its name.
public class PlayerProfile
{
    public string m_filename;
    public bool m_firstSpawn = true;
    private string m_playerName = "";

    public PlayerProfile(string filename, FileHelpers.FileSource fileSource)
    {
        m_filename = filename;
        string path = Path(filename);
        if (File.Exists(path)) m_playerName = File.ReadAllText(path);
    }

    private static string Path(string filename) => System.IO.Path.Combine(SaveSystem.Folder("characters"), filename + ".fch");
    public static bool HaveProfile(string name) => File.Exists(Path(name));
    public void SetName(string name) => m_playerName = name;
    public string GetName() => m_playerName;
    public void Save() => File.WriteAllText(Path(m_filename), m_playerName);
}

// A world is a file in <save folder>/worlds_local holding its seed.
public class World
{
    public string m_name, m_seedName;
    public FileHelpers.FileSource m_fileSource = FileHelpers.FileSource.Local;

    public World(string name, string seed)
    {
        m_name = name;
        m_seedName = seed;
    }

    private static string Path(string name) => System.IO.Path.Combine(SaveSystem.Folder("worlds_local"), name + ".fwl");
    public static bool HaveWorld(string name) => File.Exists(Path(name));
    public void SaveWorldFWLData(DateTime now) => File.WriteAllText(Path(m_name), m_seedName);

    public static World GetCreateWorld(string name, FileHelpers.FileSource source)
    {
        var world = new World(name, HaveWorld(name) ? File.ReadAllText(Path(name)) : name) { m_fileSource = source };
        world.SaveWorldFWLData(DateTime.Now);
        return world;
    }
}

public class FejdStartup : MonoBehaviour
{
    public static FejdStartup instance;
    public World m_world;
    public List<PlayerProfile> m_profiles;
    public bool m_instantStart;
    public UnityEngine.UI.Toggle m_openServerToggle = new UnityEngine.UI.Toggle(), m_publicServerToggle = new UnityEngine.UI.Toggle();
    public GuiInputField m_serverPassword = new GuiInputField();
    private int m_profileIndex = -1;

    // The menu scene holds the net scene, the object database and the console.
    private void Awake()
    {
        instance = this;
        if (ZNetScene.instance == null)
        {
            var main = new GameObject("_GameMain");
            main.AddComponent<ZNetScene>();
            main.AddComponent<ObjectDB>();
            main.AddComponent<Console>();
        }
    }

    public void Start() => System.Console.WriteLine("Main menu");

    public void SelectCharacter(string name, FileHelpers.FileSource source) => SetSelectedProfile(name);

    public void SetSelectedProfile(string filename)
    {
        if (m_profiles == null)
            m_profiles = Directory.GetFiles(SaveSystem.Folder("characters"), "*.fch")
                .Select(f => new PlayerProfile(Path.GetFileNameWithoutExtension(f), FileHelpers.FileSource.Local)).ToList();
        m_profileIndex = m_profiles.FindIndex(p => p.m_filename == filename);
    }

    public PlayerProfile GetSelectedProfile() => m_profiles != null && m_profileIndex >= 0 ? m_profiles[m_profileIndex] : null;

    // Start pressed: the world comes up and the local player spawns in it.
    public void OnWorldStart()
    {
        PlayerProfile profile = GetSelectedProfile();
        if (m_world == null || profile == null) return;
        System.Console.WriteLine("Starting world " + m_world.m_name + " as " + profile.GetName());
        var world = new GameObject("_World");
        world.AddComponent<ZoneSystem>();
        world.AddComponent<EnvMan>();
        world.AddComponent<InventoryGui>();
        world.AddComponent<MessageHud>();
        new GameObject("Main Camera").AddComponent<GameCamera>();
        GameObject player = Instantiate(ZNetScene.instance.GetPrefab("Player"), Vector3.zero, Quaternion.identity);
        player.name = profile.GetName();
        Player.m_localPlayer = player.GetComponent<Player>();
        Player.m_localPlayer.OnSpawned();
        Destroy(gameObject);
    }
}

public class Terminal : MonoBehaviour
{
    public delegate void ConsoleEvent(ConsoleEventArgs args);

    public class ConsoleEventArgs
    {
        public string[] Args;
        public Terminal Context;
    }

    public class ConsoleCommand
    {
        public bool IsCheat;
        private readonly ConsoleEvent m_action;

        public ConsoleCommand(string command, string description, ConsoleEvent action, bool isCheat = false)
        {
            m_action = action;
            IsCheat = isCheat;
            commands[command.ToLowerInvariant()] = this;
        }

        public void RunAction(ConsoleEventArgs args) => m_action(args);
    }

    public static bool m_cheat;
    public static readonly Dictionary<string, ConsoleCommand> commands = new Dictionary<string, ConsoleCommand>();
    public readonly List<string> m_chatBuffer = new List<string>();

    /// <summary>
    /// Only devcommands, tod and env are registered, so TryRunCommand reports every other vanilla
    /// console command as unknown.
    /// </summary>
    static Terminal()
    {
        new ConsoleCommand("devcommands", "toggle cheats", a => { m_cheat = !m_cheat; a.Context.Print("Dev commands: " + m_cheat); });
        new ConsoleCommand("tod", "-1 off, 0-1 time of day", a =>
        {
            float t = float.Parse(a.Args[1], System.Globalization.CultureInfo.InvariantCulture);
            EnvMan.instance.m_debugTimeOfDay = t >= 0f;
            EnvMan.instance.m_debugTime = t;
        }, true);
        new ConsoleCommand("env", "[env] force an environment", a => EnvMan.instance.SetForceEnvironment(a.Args.Length > 1 ? a.Args[1] : ""), true);
    }

    public void Print(string text)
    {
        m_chatBuffer.Add(text);
        System.Console.WriteLine(text);
    }

    public void TryRunCommand(string text, bool silentFail = false, bool skipAllowedCheck = false)
    {
        string[] args = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (args.Length == 0) return;
        if (!commands.TryGetValue(args[0].ToLowerInvariant(), out ConsoleCommand command))
        {
            if (!silentFail) Print("Unknown command " + args[0]);
            return;
        }
        if (command.IsCheat && !m_cheat && !skipAllowedCheck)
        {
            Print("Cheats are not allowed: '" + args[0] + "' needs devcommands");
            return;
        }
        command.RunAction(new ConsoleEventArgs { Args = args, Context = this });
    }
}

public class Console : Terminal
{
    public static Console instance;
    private static bool s_consoleEnabled;

    private void Awake() => instance = this;
    public static void SetConsoleEnabledForThisSession() => s_consoleEnabled = true;
}

// The vanilla prefabs the mod reads by name, kept under an inactive holder (not live).
public static class VanillaPrefabs
{
    private static List<GameObject> s_all;
    public static List<GameObject> All => s_all ?? (s_all = Build());

    private static GameObject Make(Transform holder, string name, bool netView, params Type[] components)
    {
        var go = new GameObject(name);
        go.transform.SetParent(holder, false);
        if (netView) go.AddComponent<ZNetView>();
        foreach (Type t in components) go.AddComponent(t);
        return go;
    }

    private static GameObject Child(GameObject parent, string name, params Type[] components)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        foreach (Type t in components) go.AddComponent(t);
        return go;
    }

    private static GameObject Item(Transform holder, string prefab, string name, int stack, bool teleportable)
    {
        GameObject go = Make(holder, prefab, true, typeof(ItemDrop), typeof(BoxCollider));
        ItemDrop.ItemData.SharedData s = go.GetComponent<ItemDrop>().m_itemData.m_shared;
        s.m_name = name;
        s.m_maxStackSize = stack;
        s.m_teleportable = teleportable;
        return go;
    }

    private static List<GameObject> Build()
    {
        Transform holder = new GameObject("_VanillaPrefabs").transform;
        holder.gameObject.SetActive(false);
        var all = new List<GameObject>();
        foreach (string fx in new[] { "vfx_HitSparks", "sfx_cart_hit", "vfx_damaged_cart", "sfx_metalbars_break" })
            all.Add(Make(holder, fx, false, typeof(AudioSource)));

        GameObject bench = Make(holder, "piece_workbench", true, typeof(Piece), typeof(CraftingStation), typeof(BoxCollider));
        bench.GetComponent<Piece>().m_name = bench.GetComponent<CraftingStation>().m_name = "$piece_workbench";
        bench.GetComponent<Piece>().m_category = Piece.PieceCategory.Crafting;
        GameObject chest = Make(holder, "piece_chest_wood", true, typeof(Piece), typeof(Container), typeof(BoxCollider));
        chest.GetComponent<Piece>().m_name = "$piece_chestwood";
        Container box = chest.GetComponent<Container>();
        box.m_name = "$piece_chestwood";
        box.m_width = 5;
        box.m_bkg = Sprite.Create(new Texture2D(64, 64), new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f));
        all.Add(bench);
        all.Add(chest);

        GameObject table = Make(holder, "_HammerPieceTable", false, typeof(PieceTable));
        table.GetComponent<PieceTable>().m_pieces.AddRange(new[] { bench, chest });
        GameObject hammer = Item(holder, "Hammer", "$item_hammer", 1, true);
        hammer.GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces = table.GetComponent<PieceTable>();
        all.Add(hammer);
        all.Add(Item(holder, "Coins", "$item_coins", 999, true));
        all.Add(Item(holder, "Bronze", "$item_bronze", 30, false));
        all.Add(Item(holder, "Iron", "$item_iron", 30, false));
        all.Add(Item(holder, "LeatherScraps", "$item_leatherscraps", 50, true));
        all.Add(Item(holder, "SaddleLox", "$item_saddle_lox", 1, true));

        GameObject lox = Make(holder, "Lox", true, typeof(Rigidbody), typeof(CapsuleCollider), typeof(Character), typeof(MonsterAI),
            typeof(Tameable), typeof(CharacterDrop), typeof(Procreation), typeof(MovementDamage));
        lox.GetComponent<Character>().m_name = "$enemy_lox";
        lox.GetComponent<CharacterDrop>().m_drops.Add(new CharacterDrop.Drop());
        GameObject visual = Child(lox, "Visual", typeof(SkinnedMeshRenderer), typeof(FootStep));
        visual.GetComponent<FootStep>().m_effects.Add(new FootStep.StepEffect());
        GameObject saddle = Child(lox, "Saddle", typeof(Sadle), typeof(BoxCollider), typeof(MeshRenderer));
        saddle.GetComponent<Sadle>().m_mountIcon = Sprite.Create(new Texture2D(32, 32), new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f));
        saddle.GetComponent<Sadle>().m_attachPoint = saddle.transform;
        Child(lox, "TrampleBox", typeof(BoxCollider), typeof(Aoe));
        Child(lox, "Steam", typeof(ParticleSystem), typeof(ParticleSystemRenderer));
        all.Add(lox);

        GameObject player = Make(holder, "Player", true, typeof(Rigidbody), typeof(CapsuleCollider), typeof(Player));
        player.GetComponent<Player>().m_eye = Child(player, "EyePos").transform;
        player.GetComponent<Player>().m_eye.localPosition = new Vector3(0f, 1.6f, 0f);
        player.GetComponent<Player>().m_visual = Child(player, "Visual", typeof(SkinnedMeshRenderer));
        all.Add(player);
        return all;
    }
}
