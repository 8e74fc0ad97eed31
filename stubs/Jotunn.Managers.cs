// Stand-in for Jotunn: see Jotunn.cs and README.md.
using System;
using System.Collections.Generic;
using System.Linq;
using Jotunn.Entities;
using UnityEngine;

namespace Jotunn.Managers;

public class LocalizationManager
{
    public static LocalizationManager Instance { get; } = new LocalizationManager();
    private readonly CustomLocalization m_localization = new CustomLocalization();
    public CustomLocalization GetLocalization() => m_localization;
}

public class PrefabManager
{
    static PrefabManager() => Hooks.Init();
    public static PrefabManager Instance { get; } = new PrefabManager();
    public static event Action OnVanillaPrefabsAvailable;
    internal static void Raise() => OnVanillaPrefabsAvailable?.Invoke();

    private readonly Dictionary<string, GameObject> m_prefabs = new Dictionary<string, GameObject>();
    private Transform m_holder;

    // The mod's prefabs sit under an inactive holder: never live.
    private Transform Holder()
    {
        if (m_holder == null)
        {
            m_holder = new GameObject("_JotunnPrefabs").transform;
            m_holder.gameObject.SetActive(false);
        }
        return m_holder;
    }

    public GameObject CreateEmptyPrefab(string name, bool addZNetView = true)
    {
        var go = new GameObject(name);
        go.transform.SetParent(Holder(), false);
        if (addZNetView) go.AddComponent<ZNetView>();
        return m_prefabs[name] = go;
    }

    public GameObject CreateClonedPrefab(string name, GameObject baseObject)
    {
        GameObject go = UnityEngine.Object.Instantiate(baseObject, Holder(), false);
        go.name = name;
        return m_prefabs[name] = go;
    }

    public GameObject GetPrefab(string name) => m_prefabs.TryGetValue(name, out GameObject p) ? p : Cache.GetPrefab<GameObject>(name);

    public static class Cache
    {
        /// <summary>
        /// This looks only in ZNetScene's prefabs and then in ObjectDB's items, and it gives null
        /// while neither instance exists. Jotunn's own cache instead searches every loaded Unity
        /// object of type T.
        /// </summary>
        public static T GetPrefab<T>(string name) where T : UnityEngine.Object
        {
            GameObject go = ZNetScene.instance?.GetPrefab(name) ?? ObjectDB.instance?.GetItemPrefab(name);
            if (go == null) return null;
            return go is T t ? t : go.GetComponent<T>();
        }
    }
}

public class CreatureManager
{
    static CreatureManager() => Hooks.Init();
    public static CreatureManager Instance { get; } = new CreatureManager();
    public static event Action OnVanillaCreaturesAvailable;
    internal static void Raise() => OnVanillaCreaturesAvailable?.Invoke();
    internal readonly List<CustomCreature> Creatures = new List<CustomCreature>();
    public void AddCreature(CustomCreature creature) => Creatures.Add(creature);
}

public class ItemManager
{
    static ItemManager() => Hooks.Init();
    public static ItemManager Instance { get; } = new ItemManager();
    public static event Action OnItemsRegistered;
    internal static void RaiseRegistered() => OnItemsRegistered?.Invoke();
    private readonly List<CustomItem> m_items = new List<CustomItem>();
    private readonly List<CustomStatusEffect> m_effects = new List<CustomStatusEffect>();

    public void AddItem(CustomItem item) => m_items.Add(item);
    public void AddStatusEffect(CustomStatusEffect effect) => m_effects.Add(effect);

    internal void Register(ObjectDB db)
    {
        foreach (CustomItem item in m_items)
        {
            db.m_items.Add(item.ItemPrefab);
            ZNetScene.instance.m_prefabs.Add(item.ItemPrefab);
        }
        foreach (CustomItem item in m_items.Where(i => i.Config.Requirements.Count > 0))
        {
            Recipe recipe = ScriptableObject.CreateInstance<Recipe>();
            recipe.name = "Recipe_" + item.ItemPrefab.name;
            recipe.m_item = item.ItemDrop;
            recipe.m_craftingStation = Hooks.Station(item.Config.CraftingStation);
            recipe.m_resources = Hooks.Requirements(item.Config.Requirements);
            db.m_recipes.Add(recipe);
        }
        db.m_StatusEffects.AddRange(m_effects.Select(e => e.StatusEffect));
    }
}

public class PieceManager
{
    static PieceManager() => Hooks.Init();
    public static PieceManager Instance { get; } = new PieceManager();
    private readonly List<CustomPiece> m_pieces = new List<CustomPiece>();
    public void AddPiece(CustomPiece piece) => m_pieces.Add(piece);

    internal void Register(ObjectDB db)
    {
        foreach (CustomPiece p in m_pieces)
        {
            p.Piece.m_resources = Hooks.Requirements(p.Config.Requirements);
            p.Piece.m_craftingStation = Hooks.Station(p.Config.CraftingStation);
            PieceTable table = db.m_items.Select(i => i.GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces)
                .FirstOrDefault(t => t != null && t.name == p.Config.PieceTable);
            table?.m_pieces.Add(p.PiecePrefab);
            ZNetScene.instance.m_prefabs.Add(p.PiecePrefab);
        }
    }
}

// Renders nothing: a blank sprite of the asked size.
public class RenderManager
{
    public static RenderManager Instance { get; } = new RenderManager();

    public class RenderRequest
    {
        public GameObject Target;
        public Quaternion Rotation;
        public int Width = 128, Height = 128;
        public float DistanceMultiplier = 1f;
        public bool UseCache = true;
        public RenderRequest(GameObject target) => Target = target;
    }

    /// <summary>
    /// Rotation, DistanceMultiplier and UseCache are read nowhere here. Jotunn's renderer uses them
    /// to pose the target and to cache the image.
    /// </summary>
    public Sprite Render(RenderRequest request)
    {
        Sprite s = Sprite.Create(new Texture2D(request.Width, request.Height), new Rect(0, 0, request.Width, request.Height), new Vector2(0.5f, 0.5f));
        s.name = request.Target.name;
        return s;
    }
}

public class CommandManager
{
    public static CommandManager Instance { get; } = new CommandManager();

    public void AddConsoleCommand(ConsoleCommand cmd) =>
        new Terminal.ConsoleCommand(cmd.Name, cmd.Help, a => cmd.Run(a.Args.Skip(1).ToArray()), cmd.IsCheat);
}

// No server here: only a caller raises it.
public class SynchronizationManager
{
    public static event EventHandler OnConfigurationSynchronized;
    public static void Synchronized() => OnConfigurationSynchronized?.Invoke(null, EventArgs.Empty);
}
