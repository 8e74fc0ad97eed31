// Stand-in for Valheim (the host program): characters, riding, items, storage, building and
// portals, with only the vanilla behaviour the mod relies on. See README.md.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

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
    protected Rigidbody m_body;
    protected bool m_attached;
    protected Transform m_attachPoint;
    protected Vector3 m_detachOffset;
    private readonly SEMan m_seman = new SEMan();

    protected virtual void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_body = GetComponent<Rigidbody>();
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
    public bool InIntro() => false;
    public bool AlwaysRotateCamera() => false;
    public virtual void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null) { }
}

public class Humanoid : Character
{
    public GameObject[] m_defaultItems = new GameObject[0], m_randomWeapon = new GameObject[0],
        m_randomArmor = new GameObject[0], m_randomShield = new GameObject[0];

    protected Inventory m_inventory = new Inventory("Inventory", null, 8, 4);
    protected ItemDrop.ItemData m_rightItem, m_hiddenRightItem;

    public Inventory GetInventory() => m_inventory;
    public ItemDrop.ItemData GetRightItem() => m_rightItem;

    public bool EquipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (item == null || !m_inventory.GetAllItems().Contains(item)) return false;
        if (m_rightItem != null) m_rightItem.m_equipped = false;
        m_rightItem = item;
        item.m_equipped = true;
        return true;
    }

    public void HideHandItems()
    {
        if (m_rightItem == null) return;
        m_hiddenRightItem = m_rightItem;
        m_rightItem.m_equipped = false;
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

    // ---- riding and sitting ----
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

    // ---- building ----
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

    // ---- teleporting: the player arrives after 2 s ----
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
    private float m_randomMoveTimer;

    // A ridden tame is steered by its saddle; otherwise it idles, taking a random step
    // within m_randomMoveRange every m_randomMoveInterval.
    protected override bool UpdateAI(float dt)
    {
        Tameable tame = GetComponent<Tameable>();
        if (tame != null && tame.m_saddle != null && tame.m_saddle.UpdateRiding(dt)) return true;
        m_randomMoveTimer += dt;
        if (m_randomMoveTimer < m_randomMoveInterval) return true;
        m_randomMoveTimer = 0f;
        transform.position += new Vector3(UnityEngine.Random.Range(-1f, 1f), 0f, UnityEngine.Random.Range(-1f, 1f)) * m_randomMoveRange;
        return true;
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
        if (hold) return false;
        if (!alt && HaveSaddle() && m_saddle != null) return m_saddle.Interact(user, hold, alt);
        user.Message(MessageHud.MessageType.Center, m_character.m_name + " " + m_tameText);
        return true;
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
