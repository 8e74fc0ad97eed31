// Stand-in for Valheim (the host program): items, inventories, containers, pieces, crafting,
// the object database, the net scene and portals. See README.md.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ItemDrop : MonoBehaviour
{
    [Serializable]
    public class ItemData
    {
        public enum ItemType { None, Material, Tool }

        [Serializable]
        public class SharedData
        {
            public string m_name = "", m_description = "";
            public ItemType m_itemType = ItemType.Material;
            public Sprite[] m_icons = new Sprite[0];
            public int m_maxStackSize = 1;
            public float m_weight = 1f;
            public bool m_teleportable = true;
            public PieceTable m_buildPieces;
        }

        public int m_stack = 1;
        public bool m_equipped;
        public Vector2Int m_gridPos;
        public SharedData m_shared = new SharedData();
        [NonSerialized] public GameObject m_dropPrefab;

        public ItemData Clone() => (ItemData)MemberwiseClone();
    }

    public ItemData m_itemData = new ItemData();
}

public class Inventory
{
    private readonly string m_name;
    private readonly Sprite m_bkg;
    private readonly int m_width, m_height;
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();
    public Action m_onChanged;

    public Inventory(string name, Sprite bkg, int w, int h)
    {
        m_name = name;
        m_bkg = bkg;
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
    public enum PieceCategory { Misc = 0, Crafting = 1, All = 100 }

    [Serializable]
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public int m_amountPerLevel = 1;
        public bool m_recover = true;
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
    private readonly Dictionary<Piece.PieceCategory, List<Piece>> m_availablePieces = new Dictionary<Piece.PieceCategory, List<Piece>>();
    private readonly Dictionary<Piece.PieceCategory, Vector2Int> m_selectedPiece = new Dictionary<Piece.PieceCategory, Vector2Int>();

    public void UpdateAvailable(HashSet<string> knownRecipies, Player player, bool hideUnavailable, bool noPlacementCost)
    {
        m_availablePieces.Clear();
        foreach (Piece piece in m_pieces.Select(p => p.GetComponent<Piece>()))
        {
            if (!noPlacementCost && !player.HaveRequirements(piece, Player.RequirementMode.IsKnown)) continue;
            if (!m_availablePieces.TryGetValue(piece.m_category, out List<Piece> list))
                m_availablePieces[piece.m_category] = list = new List<Piece>();
            list.Add(piece);
        }
    }

    public bool GetPieceIndex(Piece p, out Vector2Int index, out Piece.PieceCategory category)
    {
        foreach (var pair in m_availablePieces)
        {
            int i = pair.Value.IndexOf(p);
            if (i < 0) continue;
            index = new Vector2Int(i % 15, i / 15);
            category = pair.Key;
            return true;
        }
        index = Vector2Int.zero;
        category = Piece.PieceCategory.All;
        return false;
    }

    public void SetSelected(Vector2Int p) => m_selectedPiece[m_selectedCategory] = p;

    public Piece GetSelectedPiece()
    {
        if (!m_selectedPiece.TryGetValue(m_selectedCategory, out Vector2Int p) || !m_availablePieces.TryGetValue(m_selectedCategory, out List<Piece> list))
            return null;
        int i = p.y * 15 + p.x;
        return i < list.Count ? list[i] : null;
    }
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
    public int m_amount = 1;
    public bool m_enabled = true;
    public CraftingStation m_craftingStation;
    public int m_minStationLevel = 1;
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
