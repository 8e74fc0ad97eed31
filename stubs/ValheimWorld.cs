// Stand-in for Valheim (the host program): the vanilla prefabs the mod reads by name, the
// main menu, saves, starting the world and the console. See README.md.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace UnityEngine.UI
{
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
        if (HaveWorld(name)) return new World(name, File.ReadAllText(Path(name))) { m_fileSource = source };
        var world = new World(name, name) { m_fileSource = source };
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
        public string FullLine;
        public Terminal Context;
    }

    public class ConsoleCommand
    {
        public string Command, Description;
        public bool IsCheat;
        private readonly ConsoleEvent m_action;

        public ConsoleCommand(string command, string description, ConsoleEvent action, bool isCheat = false)
        {
            Command = command;
            Description = description;
            m_action = action;
            IsCheat = isCheat;
            commands[command.ToLowerInvariant()] = this;
        }

        public void RunAction(ConsoleEventArgs args) => m_action(args);
    }

    public static bool m_cheat;
    public static readonly Dictionary<string, ConsoleCommand> commands = new Dictionary<string, ConsoleCommand>();
    public readonly List<string> m_chatBuffer = new List<string>();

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
        command.RunAction(new ConsoleEventArgs { Args = args, FullLine = text, Context = this });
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

    private static GameObject Item(Transform holder, string prefab, string name, int stack, bool teleportable, ItemDrop.ItemData.ItemType type = ItemDrop.ItemData.ItemType.Material)
    {
        GameObject go = Make(holder, prefab, true, typeof(ItemDrop), typeof(BoxCollider));
        ItemDrop.ItemData.SharedData s = go.GetComponent<ItemDrop>().m_itemData.m_shared;
        s.m_name = name;
        s.m_maxStackSize = stack;
        s.m_teleportable = teleportable;
        s.m_itemType = type;
        return go;
    }

    private static List<GameObject> Build()
    {
        Transform holder = new GameObject("_VanillaPrefabs").transform;
        holder.gameObject.SetActive(false);
        var all = new List<GameObject>();
        foreach (string fx in new[] { "vfx_HitSparks", "sfx_cart_hit", "vfx_damaged_cart", "sfx_metalbars_break", "sfx_chest_open", "sfx_chest_close" })
            all.Add(Make(holder, fx, false, typeof(AudioSource)));
        EffectList Fx(string n) => new EffectList { m_effectPrefabs = new[] { new EffectList.EffectData { m_prefab = all.First(p => p.name == n) } } };

        GameObject bench = Make(holder, "piece_workbench", true, typeof(Piece), typeof(CraftingStation), typeof(BoxCollider));
        bench.GetComponent<Piece>().m_name = bench.GetComponent<CraftingStation>().m_name = "$piece_workbench";
        bench.GetComponent<Piece>().m_category = Piece.PieceCategory.Crafting;
        GameObject chest = Make(holder, "piece_chest_wood", true, typeof(Piece), typeof(Container), typeof(BoxCollider));
        chest.GetComponent<Piece>().m_name = "$piece_chestwood";
        Container box = chest.GetComponent<Container>();
        box.m_name = "$piece_chestwood";
        box.m_width = 5;
        box.m_bkg = Sprite.Create(new Texture2D(64, 64), new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f));
        box.m_openEffects = Fx("sfx_chest_open");
        box.m_closeEffects = Fx("sfx_chest_close");
        all.Add(bench);
        all.Add(chest);

        GameObject table = Make(holder, "_HammerPieceTable", false, typeof(PieceTable));
        table.GetComponent<PieceTable>().m_pieces.AddRange(new[] { bench, chest });
        GameObject hammer = Item(holder, "Hammer", "$item_hammer", 1, true, ItemDrop.ItemData.ItemType.Tool);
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
        lox.GetComponent<Character>().m_eye = Child(lox, "EyePos").transform;
        lox.GetComponent<Character>().m_visual = visual;
        all.Add(lox);

        GameObject player = Make(holder, "Player", true, typeof(Rigidbody), typeof(CapsuleCollider), typeof(Player));
        player.GetComponent<Player>().m_eye = Child(player, "EyePos").transform;
        player.GetComponent<Player>().m_eye.localPosition = new Vector3(0f, 1.6f, 0f);
        player.GetComponent<Player>().m_visual = Child(player, "Visual", typeof(SkinnedMeshRenderer));
        all.Add(player);
        return all;
    }
}
