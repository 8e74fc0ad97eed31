/*
 * Loads the mod's asset bundle from the folder holding the plugin assembly, then serves prefabs
 * from it and points its materials at game shaders found by name. Load must run before Prefab or
 * ConvertMaterialsToVanilla, since both read s_bundle. A missing bundle is only logged, so
 * s_bundle stays null.
 */
using System.IO;
using UnityEngine;

namespace ValheimScooter
{
    /// <summary>The mod's asset bundle, shipped beside the DLL.</summary>
    internal static class Assets
    {
        public const string BundleName = "cg350";

        private static AssetBundle s_bundle;

        public static void Load()
        {
            string path = Path.Combine(Path.GetDirectoryName(typeof(Plugin).Assembly.Location), BundleName);
            s_bundle = AssetBundle.LoadFromFile(path);
            if (s_bundle == null) Plugin.Log.LogError("CG-350: asset bundle missing: " + path);
        }

        public static GameObject Prefab(string name)
        {
            return s_bundle.LoadAsset<GameObject>(name);
        }

        /// <summary>Points the bundle's materials at the game's shaders of the same name.</summary>
        public static void ConvertMaterialsToVanilla()
        {
            foreach (Material m in s_bundle.LoadAllAssets<Material>())
            {
                Shader game = Shader.Find(m.shader.name);
                // A material whose shader name the game doesn't know keeps the bundle's shader.
                if (game != null) m.shader = game;
            }
        }
    }
}
