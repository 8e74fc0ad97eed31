// Stand-in for Jotunn (outside code, not served by any registry here): a small working
// replacement that registers creatures, prefabs, items, recipes, status effects, pieces,
// translations and console commands into the Valheim stand-in, hooking the game with
// Harmony as Jotunn does. See README.md.
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace Jotunn;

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
