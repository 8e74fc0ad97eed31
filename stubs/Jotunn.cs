// Stand-in for Jotunn (outside code, not served by any registry here): a small working
// replacement that registers creatures, prefabs, items, recipes, status effects, pieces,
// translations and console commands into the Valheim stand-in, hooking the game with
// Harmony as Jotunn does. See README.md.
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace Jotunn
{
    [HarmonyPatch]
    internal static class Hooks
    {
        private static bool s_patched;

        internal static void Init()
        {
            if (s_patched) return;
            s_patched = true;
            new Harmony("com.jotunn.standin").CreateClassProcessor(typeof(Hooks)).Patch();
        }

        internal static GameObject Item(string name) => ObjectDB.instance.GetItemPrefab(name);

        internal static Piece.Requirement[] Requirements(List<RequirementConfig> reqs) =>
            reqs.Select(r => new Piece.Requirement { m_resItem = Item(r.Item).GetComponent<ItemDrop>(), m_amount = r.Amount }).ToArray();

        internal static CraftingStation Station(string name) =>
            string.IsNullOrEmpty(name) ? null : ZNetScene.instance.GetPrefab(name)?.GetComponent<CraftingStation>();

        // The vanilla prefabs are there once the net scene is up.
        [HarmonyPatch(typeof(ZNetScene), "Awake"), HarmonyPostfix]
        private static void ZNetSceneAwake(ZNetScene __instance)
        {
            CreatureManager.Raise();
            PrefabManager.Raise();
            foreach (CustomCreature c in CreatureManager.Instance.Creatures) __instance.m_prefabs.Add(c.Prefab);
        }

        // Items, recipes, status effects and pieces go in with the object database.
        [HarmonyPatch(typeof(ObjectDB), "Awake"), HarmonyPostfix]
        private static void ObjectDBAwake(ObjectDB __instance)
        {
            ItemManager.Instance.Register(__instance);
            PieceManager.Instance.Register(__instance);
            ItemManager.RaiseRegistered();
        }
    }
}

namespace Jotunn.Configs
{
    public class ConfigurationManagerAttributes
    {
        public bool IsAdminOnly;
    }

    public class RequirementConfig
    {
        public string Item;
        public int Amount;

        public RequirementConfig(string item, int amount)
        {
            Item = item;
            Amount = amount;
        }
    }

    public static class CraftingStations
    {
        public const string Workbench = "piece_workbench";
    }

    public static class PieceTables
    {
        public const string Hammer = "_HammerPieceTable";
    }

    public static class PieceCategories
    {
        public const string Misc = "Misc";
    }

    public class CreatureConfig
    {
        public string Name;
    }

    public class ItemConfig
    {
        public string Name, Description, CraftingStation;
        public float Weight = -1f;
        public int StackSize = -1;
        internal readonly List<RequirementConfig> Requirements = new List<RequirementConfig>();
        public void AddRequirement(RequirementConfig requirement) => Requirements.Add(requirement);
    }

    public class PieceConfig
    {
        public string Name, Description, PieceTable, Category, CraftingStation;
        public Sprite Icon;
        internal readonly List<RequirementConfig> Requirements = new List<RequirementConfig>();
        public void AddRequirement(RequirementConfig requirement) => Requirements.Add(requirement);
    }
}

namespace Jotunn.Entities
{
    public class CustomLocalization
    {
        public void AddTranslation(ref string language, Dictionary<string, string> words) => AddTranslation(language, words);

        // The stand-in game speaks English.
        public void AddTranslation(string language, Dictionary<string, string> words)
        {
            if (language != "English") return;
            foreach (var w in words) Localization.instance.AddWord(w.Key, w.Value);
        }
    }

    public class CustomCreature
    {
        public GameObject Prefab;

        public CustomCreature(string name, string basePrefabName, CreatureConfig config)
        {
            Prefab = PrefabManager.Instance.CreateClonedPrefab(name, PrefabManager.Cache.GetPrefab<GameObject>(basePrefabName));
            if (config.Name != null) Prefab.GetComponent<Character>().m_name = config.Name;
        }
    }

    public class CustomItem
    {
        public GameObject ItemPrefab;
        public ItemDrop ItemDrop;
        public ItemConfig Config;

        public CustomItem(string name, string basePrefabName, ItemConfig config)
        {
            ItemPrefab = PrefabManager.Instance.CreateClonedPrefab(name, PrefabManager.Cache.GetPrefab<GameObject>(basePrefabName));
            ItemDrop = ItemPrefab.GetComponent<ItemDrop>();
            Config = config;
            ItemDrop.ItemData.SharedData s = ItemDrop.m_itemData.m_shared;
            s.m_name = config.Name ?? s.m_name;
            s.m_description = config.Description ?? s.m_description;
            if (config.Weight >= 0f) s.m_weight = config.Weight;
            if (config.StackSize > 0) s.m_maxStackSize = config.StackSize;
        }
    }

    public class CustomStatusEffect
    {
        public StatusEffect StatusEffect;
        public CustomStatusEffect(StatusEffect statusEffect, bool fixReference) => StatusEffect = statusEffect;
    }

    public class CustomPiece
    {
        public GameObject PiecePrefab;
        public Piece Piece;
        public PieceConfig Config;

        public CustomPiece(GameObject prefab, bool fixReference, PieceConfig config)
        {
            PiecePrefab = prefab;
            Piece = prefab.GetComponent<Piece>();
            Config = config;
            Piece.m_name = config.Name;
            Piece.m_description = config.Description;
            Piece.m_icon = config.Icon;
            Piece.m_category = (Piece.PieceCategory)Enum.Parse(typeof(Piece.PieceCategory), config.Category);
        }
    }

    public abstract class ConsoleCommand
    {
        public abstract string Name { get; }
        public abstract string Help { get; }
        public virtual bool IsCheat => false;
        public abstract void Run(string[] args);
    }
}

namespace Jotunn.Managers
{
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
}
