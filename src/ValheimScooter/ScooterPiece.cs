/*
 * Registers the hammer build piece that places a scooter, and renders its icons from the scooter
 * model. AddPiece runs when the game's prefabs become available and unhooks itself first. It
 * builds an empty networked prefab holding a rotated, scaled copy of the model with a single box
 * collider. It then wraps that prefab in a CustomPiece with coin, bronze and leather costs and
 * attaches ScooterDelivery. When the piece is placed, ScooterDelivery on the owning client swaps
 * it for the real scooter creature.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace ValheimScooter
{
    internal static class ScooterPiece
    {
        /// <summary>
        /// ServerSettings also looks the piece prefab up under this name to rewrite its coin price.
        /// </summary>
        public const string PieceName = "CG350_Piece";

        /// <summary>
        /// AddPiece sets both: Icon is the hammer menu icon, and MountIcon is a near-level side
        /// view with flags hidden.
        /// </summary>
        internal static Sprite Icon;
        internal static Sprite MountIcon;

        public static void Init()
        {
            PrefabManager.OnVanillaPrefabsAvailable += AddPiece;
        }

        // -- Render helpers ----------------------------------------------------
        private static void StripAccessories(GameObject go)
        {
            Accessory.StripAll(go);
        }

        /// <summary>
        /// Returns an inactive, accessory-free copy that keeps the source's name, since Instantiate
        /// would otherwise append "(Clone)". It serves as render input so the asset prefab itself
        /// isn't stripped.
        /// </summary>
        private static GameObject IconModel(GameObject model)
        {
            GameObject clone = Object.Instantiate(model);
            clone.name = model.name;
            StripAccessories(clone);
            clone.SetActive(false);
            return clone;
        }

        /// <summary>
        /// Renders the scooter rotated by pitch and yaw on top of its own local rotation, as a
        /// size×size image at distance multiplier dist. With noFlag set, every child whose name
        /// starts with "Flag" is hidden, inactive ones included. UseCache is false, so each call
        /// renders anew.
        /// </summary>
        internal static Sprite RenderIcon(float pitch, float yaw, float dist, bool noFlag = false, int size = 128)
        {
            GameObject model = Assets.Prefab(ScooterSetup.ModelAsset);
            GameObject clone = IconModel(model);
            if (noFlag)
                foreach (Transform t in clone.GetComponentsInChildren<Transform>(true))
                    if (t.name.StartsWith("Flag")) t.gameObject.SetActive(false);

            return RenderManager.Instance.Render(new RenderManager.RenderRequest(clone) {
                Rotation = Quaternion.Euler(pitch, yaw, 0f) * model.transform.localRotation,
                Width = size, Height = size,
                DistanceMultiplier = dist, UseCache = false
            });
        }

        private static void AddPiece()
        {
            // Unhooking first means the piece is registered a single time even if the event fires
            // again.
            PrefabManager.OnVanillaPrefabsAvailable -= AddPiece;

            try
            {
                GameObject scooter = Assets.Prefab(ScooterSetup.ModelAsset);

                // -- Build piece: physical scooter with Piece strapped on ------
                GameObject piece = PrefabManager.Instance.CreateEmptyPrefab(PieceName, true);
                // Every component the empty prefab came with is removed except its Transform and
                // ZNetView, so only what is added below remains.
                foreach (Component c in piece.GetComponents<Component>())
                    if (!(c is Transform) && !(c is ZNetView)) Object.DestroyImmediate(c);

                GameObject model = Object.Instantiate(scooter, piece.transform, false);
                model.name = ScooterSetup.ModelAsset;
                model.transform.localPosition = Vector3.zero;
                // The configured yaw is applied on top of the model's own import rotation, and the
                // scale is uniform.
                model.transform.localRotation = Quaternion.Euler(0f, ScooterConfig.ModelYaw, 0f) * scooter.transform.localRotation;
                model.transform.localScale = Vector3.one * ScooterConfig.ModelScale;
                StripAccessories(model);

                // All colliders from the model are replaced by one box 0.6 wide, 0.8 tall and 1.25
                // long. Its center at height 0.4 puts the box's bottom at the piece origin.
                foreach (Collider c in piece.GetComponentsInChildren<Collider>(true)) Object.DestroyImmediate(c);
                BoxCollider bc = piece.AddComponent<BoxCollider>();
                bc.center = new Vector3(0f, 0.4f, 0f);
                bc.size = new Vector3(0.6f, 0.8f, 1.25f);
                piece.GetComponent<ZNetView>().m_persistent = true;
                piece.AddComponent<Piece>();

                Icon = RenderManager.Instance.Render(new RenderManager.RenderRequest(IconModel(scooter)) {
                    Rotation = Quaternion.Euler(18f, 215f, 0f) * scooter.transform.localRotation,
                    Width = 128, Height = 128
                });
                // The side view uses pitch 4, yaw 90 and distance multiplier 0.8, with flags
                // hidden.
                MountIcon = RenderIcon(4f, 90f, 0.8f, noFlag: true);
                PieceConfig cfg = new PieceConfig
                {
                    Name = "$cg350_name",
                    Description = "$cg350_piece_desc",
                    PieceTable = PieceTables.Hammer,
                    Category = PieceCategories.Misc,
                    CraftingStation = CraftingStations.Workbench,
                    Icon = Icon
                };
                // Only the coin cost comes from config; ServerSettings.Apply later rewrites this
                // Coins requirement on the registered prefab.
                cfg.AddRequirement(new RequirementConfig("Coins", ScooterConfig.ScooterPriceCoins.Value));
                cfg.AddRequirement(new RequirementConfig("Bronze", 6));
                cfg.AddRequirement(new RequirementConfig("LeatherScraps", 6));

                CustomPiece cp = new CustomPiece(piece, true, cfg);
                cp.Piece.m_groundOnly = true;
                cp.Piece.m_noInWater = true;
                // Added to the prefab itself, so every placed copy runs its Start.
                piece.AddComponent<ScooterDelivery>();

                PieceManager.Instance.AddPiece(cp);

                LocalizationManager.Instance.GetLocalization()
                    .AddTranslation("English", new Dictionary<string, string>
                    {
                        ["cg350_piece_desc"] = "4-wheel mid-size mobility scooter. 4.25 mph, 300 lb capacity, "
                                               + "12 mi range, delta tiller, LED headlight, turn signals, hazards, horn, "
                                               + "front basket. Some assembly required. Batteries included.",
                    });
            }
            catch (System.Exception e)
            {
                // A failure is logged rather than thrown out of the prefab event handler.
                Plugin.Log.LogError("Failed to register the scooter piece: " + e);
            }
        }
    }

    // Swaps the placed build piece for the scooter creature on the owning client.
    public class ScooterDelivery : MonoBehaviour
    {
        /// <summary>
        /// Only the client that owns the placed piece acts. It spawns the creature prefab at the
        /// piece's position and rotation, then destroys the piece through ZNetScene. If the
        /// creature prefab is missing, the error is logged and the piece stays.
        /// </summary>
        void Start()
        {
            ZNetView nview = GetComponent<ZNetView>();
            if (nview == null || !nview.IsValid() || !nview.IsOwner()) return;

            GameObject prefab = ZNetScene.instance.GetPrefab(ScooterSetup.PrefabName);
            if (prefab == null)
            {
                Plugin.Log.LogError("CG-350 creature prefab missing at delivery");
                return;
            }
            Instantiate(prefab, transform.position, transform.rotation);
            ZNetScene.instance.Destroy(gameObject);
        }
    }
}
