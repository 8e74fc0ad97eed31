// Stand-in for Jotunn: see Jotunn.cs and README.md.
using System;
using System.Collections.Generic;
using Jotunn.Configs;
using Jotunn.Managers;
using UnityEngine;

namespace Jotunn.Entities;

public class CustomLocalization
{
    // The stand-in game speaks English.
    public void AddTranslation(string language, Dictionary<string, string> words)
    {
        // This stub drops every language but English and writes words straight into the live
        // Localization, while Jotunn keeps the translations for each language.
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
        // Enum.Parse throws on any name that is not a built-in Piece.PieceCategory, while Jotunn
        // also accepts custom category names.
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
