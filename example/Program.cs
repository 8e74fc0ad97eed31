// The host's part: loads the plugin as BepInEx does, shows the main menu, starts the
// world as a player clicking Start would, then runs each command-line argument as a
// console command, stepping frames until it is done.
using UnityEngine;
using ValheimScooter;

public static class Host
{
    // Game time stepped after the start and after each command: long enough for DevKit's
    // spawn automation and for cg350_build's coroutines.
    public const float CommandSeconds = 6f;

    public static void Boot()
    {
        new GameObject("BepInEx_Manager").AddComponent<Plugin>();
        new GameObject("FejdStartup").AddComponent<FejdStartup>();
        Frame.Run(0.5f);
        if (Player.m_localPlayer == null) StartWorld();
        Frame.Run(CommandSeconds);
    }

    // Pick (or make) a character and a world, and press Start.
    private static void StartWorld()
    {
        const string character = "player";
        if (!PlayerProfile.HaveProfile(character))
        {
            var profile = new PlayerProfile(character, FileHelpers.FileSource.Local);
            profile.SetName("Player");
            profile.Save();
        }
        FejdStartup fejd = FejdStartup.instance;
        fejd.SelectCharacter(character, FileHelpers.FileSource.Local);
        fejd.m_world = World.GetCreateWorld("World", FileHelpers.FileSource.Local);
        fejd.OnWorldStart();
    }

    public static void Run(string command)
    {
        Console.instance.TryRunCommand(command);
        Frame.Run(CommandSeconds);
    }

    public static void Main(string[] args)
    {
        Boot();
        foreach (string command in args) Run(command);
    }
}
