/*
 * Runs the whole hammer build flow from a cheat console command, with no player input. Run starts
 * the Flow coroutine on the local player. Flow moves the player 40 m ahead and tops up the
 * inventory. It makes sure a workbench is in range, equips the hammer and selects the scooter
 * piece in the hammer's piece table. It then aims the camera and drives the game's own ghost setup
 * and update through reflection. Unless the "ghost" argument was given, it places and pays for the
 * piece and starts Check, which logs the outcome 1.5 s later. Debug mode is switched off for the
 * whole flow and restored in the finally block.
 */
using System.Collections;
using System.Collections.Generic;
using HarmonyLib;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace ValheimScooter
{
    /// <summary>
    /// Dev command: walk the whole build path in code against the live game —
    /// stock the materials, make sure a workbench is near, equip the hammer,
    /// select the scooter piece, point the camera at a spot, and let the normal
    /// ghost/validation/placement pipeline run. Lets iteration happen without
    /// anyone holding the trigger.
    /// </summary>
    internal class BuildCommand : ConsoleCommand
    {
        public override string Name => "cg350_build";
        public override string Help => "run the hammer build path end to end (dev)";
        public override bool IsCheat => true;

        /// <summary>
        /// These reflection accessors are resolved once when the class loads. Field refs can be
        /// assigned through as well as read, which is how the selected category is written further
        /// down.
        /// </summary>
        private static readonly AccessTools.FieldRef<Player, PieceTable> s_buildPieces =
            AccessTools.FieldRefAccess<Player, PieceTable>("m_buildPieces");
        private static readonly AccessTools.FieldRef<Player, HashSet<string>> s_knownRecipes =
            AccessTools.FieldRefAccess<Player, HashSet<string>>("m_knownRecipes");
        private static readonly AccessTools.FieldRef<PieceTable, Piece.PieceCategory> s_selectedCategory =
            AccessTools.FieldRefAccess<PieceTable, Piece.PieceCategory>("m_selectedCategory");
        private static readonly AccessTools.FieldRef<Player, Player.PlacementStatus> s_placementStatus =
            AccessTools.FieldRefAccess<Player, Player.PlacementStatus>("m_placementStatus");
        private static readonly System.Reflection.MethodInfo s_updateGhost =
            AccessTools.Method(typeof(Player), "UpdatePlacementGhost");
        private static readonly System.Reflection.MethodInfo s_setupGhost =
            AccessTools.Method(typeof(Player), "SetupPlacementGhost");

        public override void Run(string[] args)
        {
            var player = Player.m_localPlayer;
            if (player == null) return;
            // Only an exact first argument "ghost" selects ghost-only mode; any other arguments
            // are ignored.
            player.StartCoroutine(Flow(player, ghostOnly: args.Length > 0 && args[0] == "ghost"));
        }

        private static IEnumerator Flow(Player player, bool ghostOnly)
        {
            Inventory inv = player.GetInventory();
            bool debug = Player.m_debugMode;
            // Debug mode means free building, so it is turned off to make the requirement, cost
            // and placement checks behave as they do for a normal player. It stays off across
            // every yield until the iterator finishes.
            Player.m_debugMode = false;
            try
            {
                Vector3 spot = player.transform.position + player.transform.forward * 40f;
                // If no ground height is found, the spot keeps the player's current height;
                // otherwise the player lands 0.3 m above the ground.
                if (ZoneSystem.instance.GetGroundHeight(spot, out float h)) spot.y = h + 0.3f;
                player.transform.position = spot;
                // Gives the game a second at the new position before anything checks range or
                // ground.
                yield return new WaitForSeconds(1.0f);
                Plugin.Log.LogInfo($"cg350_build: moved to {player.transform.position}");

                // stock what's missing
                var needed = new[] { ("Hammer", 1), ("Coins", ScooterConfig.ScooterPriceCoins.Value), ("Bronze", 6), ("LeatherScraps", 6) };
                // Tops up only the shortfall: holding 2 bronze against the 6 needed adds 4, and
                // holding 10 adds nothing.
                foreach (var (shortName, amount) in needed)
                {
                    GameObject p = ZNetScene.instance.GetPrefab(shortName);
                    // Inventory counts go by the item's shared name token, not by the prefab name,
                    // so that token is looked up from the prefab.
                    string itemName = p.GetComponent<ItemDrop>().m_itemData.m_shared.m_name;
                    int have = inv.CountItems(itemName);
                    if (have < amount) inv.AddItem(p, amount - have);
                }
                Plugin.Log.LogInfo($"cg350_build: stocked, " + Inv(inv));

                // the piece needs a workbench in range
                CraftingStation station = CraftingStation.HaveBuildStationInRange("$piece_workbench", player.transform.position);
                if (station == null)
                {
                    GameObject benchPrefab = ZNetScene.instance.GetPrefab("piece_workbench");
                    Vector3 benchPos = player.transform.position + player.transform.right * 3f;
                    if (ZoneSystem.instance.GetGroundHeight(benchPos, out float benchY)) benchPos.y = benchY;
                    GameObject bench = Object.Instantiate(benchPrefab, benchPos,
                        Quaternion.LookRotation(-player.transform.right, Vector3.up));
                    station = bench.GetComponent<CraftingStation>();
                    Plugin.Log.LogInfo("cg350_build: placed a workbench 3 m to the right");
                    // Lets one frame pass so the new bench's components run their startup before
                    // the station is used.
                    yield return null;
                }
                // Registers the station with the player so recipes that need a workbench count as
                // known.
                player.AddKnownStation(station);

                ItemDrop.ItemData hammer = inv.GetItem("$item_hammer");
                bool equipped = player.EquipItem(hammer);
                PieceTable table = s_buildPieces(player);
                Plugin.Log.LogInfo($"cg350_build: hammer equipped={equipped} table={(table != null ? table.name : "null")}");
                if (table == null) yield break;

                // Refreshes the table's available pieces from the player's known recipes, so the
                // scooter piece can be in the menu before it is looked up.
                table.UpdateAvailable(s_knownRecipes(player), player, false, player.NoCostCheat());

                GameObject prefab = PrefabManager.Instance.GetPrefab(ScooterPiece.PieceName);
                var piece = prefab != null ? prefab.GetComponent<Piece>() : null;
                if (piece == null) { Plugin.Log.LogError("cg350_build: piece prefab missing"); yield break; }
                bool known = player.HaveRequirements(piece, Player.RequirementMode.IsKnown);
                // canBuild is reused below to decide whether placement is even attempted.
                bool canBuild = player.HaveRequirements(piece, Player.RequirementMode.CanBuild);
                bool inMenu = table.GetPieceIndex(piece, out Vector2Int pieceIndex, out Piece.PieceCategory cat);
                var reqs = System.Array.ConvertAll(piece.m_resources, r => $"{r.m_resItem.m_itemData.m_shared.m_name} x{r.m_amount}");
                Plugin.Log.LogInfo($"cg350_build: in menu={inMenu} category={cat} index={pieceIndex} known={known} canBuild={canBuild} resources={string.Join(", ", reqs)} station={(piece.m_craftingStation != null ? piece.m_craftingStation.m_name : "none")}");
                if (!inMenu) yield break;

                // pieceIndex was found within cat, so the table's category is switched to cat
                // before the index is selected.
                s_selectedCategory(table) = cat;
                table.SetSelected(pieceIndex);
                Piece selected = table.GetSelectedPiece();
                Plugin.Log.LogInfo($"cg350_build: selected={(selected != null ? selected.name : "null")} desc={Localization.instance.Localize(selected ? selected.m_description : "")}");

                // point the camera at a ground spot and let the real pipeline
                // find the surface a player's ray would find
                Transform cam = GameCamera.instance.transform;
                Vector3 eye = player.transform.position + Vector3.up * 1.6f;
                // The eye sits 1.6 m up and the target 3 m ahead at foot level, so the camera
                // pitches down about 28 degrees (atan of 1.6/3).
                Vector3 lookTarget = player.transform.position + player.transform.forward * 3f;
                cam.SetPositionAndRotation(eye, Quaternion.LookRotation(lookTarget - eye, Vector3.up));
                // The ghost is created for the selected piece first, and then updated once so the
                // placement status reflects this camera ray.
                s_setupGhost.Invoke(player, null);
                s_updateGhost.Invoke(player, new object[] { true });
                var status = s_placementStatus(player);
                Plugin.Log.LogInfo($"cg350_build: placement status={status}");

                if (ghostOnly)
                {
                    // look down at the ghost for screenshots/inspection
                    AccessTools.Field(typeof(Player), "m_lookPitch").SetValue(player, 35f);
                    GameObject ghost = AccessTools.Field(typeof(Player), "m_placementGhost").GetValue(player) as GameObject;
                    Transform model = ghost != null ? ghost.transform.Find(ScooterSetup.ModelAsset) : null;
                    Plugin.Log.LogInfo($"cg350_build: ghost only. ghost rot=" + (ghost != null ? ghost.transform.eulerAngles.ToString() : "none")
                        + " model local rot=" + (model != null ? model.localEulerAngles.ToString() : "none")
                        + " model up=" + (model != null ? model.up.ToString() : "none"));
                    yield break;
                }

                // This count is taken before placement so Check can compare it with the count 1.5
                // s later.
                int before = Object.FindObjectsByType<ScooterController>(FindObjectsSortMode.None).Length;
                // Placement is only attempted when the requirement check passed, and resources are
                // only consumed once placement succeeded.
                bool placed = canBuild && player.TryPlacePiece(selected);
                if (placed) player.ConsumeResources(selected.m_resources, 0);
                Plugin.Log.LogInfo($"cg350_build: placed={placed}, after paying {Inv(inv)}");
                // Started on the player so it runs on after this coroutine ends; by then debug
                // mode has already been restored.
                player.StartCoroutine(Check(player, before));
            }
            finally
            {
                Player.m_debugMode = debug;
            }
        }

        private static IEnumerator Check(Player player, int before)
        {
            // With no scooters present, nearest stays at float.MaxValue in the log.
            yield return new WaitForSeconds(1.5f);
            int pieces = Object.FindObjectsByType<ScooterDelivery>(FindObjectsSortMode.None).Length;
            var scooters = Object.FindObjectsByType<ScooterController>(FindObjectsSortMode.None);
            float nearest = float.MaxValue;
            foreach (var s in scooters)
                nearest = Mathf.Min(nearest, Vector3.Distance(s.transform.position, player.transform.position));
            ItemDrop.ItemData hand = player.GetRightItem();
            Plugin.Log.LogInfo($"cg350_build: delivery check: scooters {before} -> {scooters.Length}, leftover piece objects={pieces}, nearest scooter {nearest:F2} m, right hand={hand?.m_shared.m_name ?? "empty"}");
        }

        private static string Inv(Inventory inv) => $"coins={inv.CountItems("$item_coins")} bronze={inv.CountItems("$item_bronze")} leather={inv.CountItems("$item_leatherscraps")}";
    }
}
