using BepInEx;
using BepInEx.Logging;
using HarmonyLib;

namespace ValheimScooter
{
    /// <summary>
    /// The plugin BepInEx creates: binds the config, loads the art, registers the
    /// scooter, its piece and accessories, and applies the patches.
    /// </summary>
    [BepInPlugin(ModGuid, ModName, ModVersion)]
    public class Plugin : BaseUnityPlugin
    {
        public const string ModGuid = "com.valheimscooter.cg350";
        public const string ModName = "ValheimScooter";
        public const string ModVersion = "1.0.0";

        internal static ManualLogSource Log;

        private void Awake()
        {
            Log = Logger;
            ScooterConfig.Bind(Config);
            DevKit.Bind(Config);
            Assets.Load();

            ScooterSetup.Init();
            ScooterPiece.Init();
            SidecarItem.Init();
            FrontBars.Init();
            ServerSettings.Init();

            new Harmony(ModGuid).PatchAll();
        }
    }
}
