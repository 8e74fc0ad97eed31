// Stand-in for Jotunn: see Jotunn.cs and README.md.
using System.Collections.Generic;
using UnityEngine;

namespace Jotunn.Configs;

/// <summary>
/// Only IsAdminOnly is kept here, whereas Jotunn's class also carries the other
/// ConfigurationManager display fields, such as Order and Browsable.
/// </summary>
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
