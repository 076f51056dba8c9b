// Stand-in for the game's start-up, scene, pieces, stations, traders, drops, localization and
// utilities (FejdStartup, ZNetScene, Piece, PieceTable, CraftingStation, Trader, CharacterDrop,
// Localization, Utils).
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

public class FejdStartup : MonoBehaviour
{
    public static FejdStartup instance;
    public GameObject m_connectionFailedPanel;
    public TMP_Text m_connectionFailedError;

    public void Awake()
    {
        instance = this;
    }

    /// <summary>Shows the failure panel with the network's status text.</summary>
    public void ShowConnectError(ZNet.ConnectionStatus statusOverride = ZNet.ConnectionStatus.None)
    {
        ZNet.ConnectionStatus status = statusOverride == ZNet.ConnectionStatus.None ? ZNet.GetConnectionStatus() : statusOverride;
        if (status is ZNet.ConnectionStatus.Connected or ZNet.ConnectionStatus.Connecting or ZNet.ConnectionStatus.None) return;
        m_connectionFailedPanel.SetActive(true);
        m_connectionFailedError.text = status switch
        {
            ZNet.ConnectionStatus.ErrorVersion => "$error_incompatibleversion",
            ZNet.ConnectionStatus.ErrorDisconnected => "$error_disconnected",
            _ => "$error_connectfailed"
        };
    }
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new();
    private readonly Dictionary<int, GameObject> m_namedPrefabs = new();

    public void Awake()
    {
        instance = this;
        foreach (GameObject prefab in m_prefabs) m_namedPrefabs[prefab.name.GetStableHashCode()] = prefab;
    }

    public GameObject GetPrefab(string name) => GetPrefab(name.GetStableHashCode());

    public GameObject GetPrefab(int hash)
    {
        if (m_namedPrefabs.TryGetValue(hash, out GameObject prefab)) return prefab;
        return m_prefabs.FirstOrDefault(p => p != null && p.name.GetStableHashCode() == hash);
    }
}

public class Piece : MonoBehaviour
{
    public enum PieceCategory { Misc = 0, Crafting = 1, BuildingWorkbench = 2, BuildingStonecutter = 3, Furniture = 4, Feasts = 5, Food = 6, Meads = 7, Max = 8, All = 100 }

    [Flags]
    public enum UsageTagFlags { None = 0, Cooking = 1, Crafting = 2, Smelting = 4, Storage = 8 }

    [Serializable]
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public int m_amountPerLevel = 1;
        public bool m_recover = true;
    }

    public string m_name = "";
    public PieceCategory m_category;
    public CraftingStation m_craftingStation;
    public Requirement[] m_resources = new Requirement[0];
}

public class PieceTable : MonoBehaviour
{
    public List<GameObject> m_pieces = new();
    public List<Piece.PieceCategory> m_categories = new();
    public List<string> m_categoryLabels = new();
}

public class CraftingStation : MonoBehaviour
{
    public string m_name = "";
}

public class Trader : MonoBehaviour
{
    [Serializable]
    public class TradeItem
    {
        public ItemDrop m_prefab;
        public int m_stack = 1;
        public string m_requiredGlobalKey = "";
    }

    public List<TradeItem> m_items = new();

    /// <summary>The offers whose global key, if any, is set.</summary>
    public List<TradeItem> GetAvailableItems() => m_items.Where(i => string.IsNullOrEmpty(i.m_requiredGlobalKey) || ZoneSystem.s_globalKeys.Contains(i.m_requiredGlobalKey)).ToList();
}

public static class ZoneSystem
{
    public static readonly HashSet<string> s_globalKeys = new();
}

public class CharacterDrop : MonoBehaviour
{
    [Serializable]
    public class Drop
    {
        public GameObject m_prefab;
        public int m_amountMin = 1;
        public int m_amountMax = 1;
        public float m_chance = 1f;
    }

    public List<Drop> m_drops = new();
    /// <summary>
    /// The game draws drop chances and amounts from Unity's random generator. This stub uses one
    /// fixed-seed generator shared by every CharacterDrop, so the same order of calls always yields
    /// the same drop lists.
    /// </summary>
    private static readonly System.Random s_random = new(1);

    public List<KeyValuePair<GameObject, int>> GenerateDropList()
    {
        var list = new List<KeyValuePair<GameObject, int>>();
        foreach (Drop drop in m_drops)
        {
            if (drop.m_prefab == null || s_random.NextDouble() > drop.m_chance) continue;
            list.Add(new KeyValuePair<GameObject, int>(drop.m_prefab, s_random.Next(drop.m_amountMin, drop.m_amountMax + 1)));
        }
        return list;
    }
}

public class Localization
{
    private static Localization m_instance;
    public static Localization instance => m_instance ??= new Localization();
    private readonly Dictionary<string, string> m_translations = new();
    private string m_language = "English";

    public string GetSelectedLanguage() => m_language;
    public void AddWord(string key, string value) => m_translations[key] = value;

    /// <summary>Replaces each $token the table knows; unknown tokens stay.</summary>
    public string Localize(string text)
    {
        if (string.IsNullOrEmpty(text)) return text;
        return System.Text.RegularExpressions.Regex.Replace(text, @"\$([\w.]+)", m => m_translations.TryGetValue(m.Groups[1].Value, out string word) ? word : m.Value);
    }
}

public static class Utils
{
    /// <summary>The object's name up to a "(Clone)" or other bracket the engine appends.</summary>
    public static string GetPrefabName(GameObject gameObject) => GetPrefabName(gameObject.name);

    public static string GetPrefabName(string name)
    {
        int bracket = name.IndexOf('(');
        return (bracket >= 0 ? name.Substring(0, bracket) : name).Trim();
    }

    /// <summary>
    /// The searchType argument is ignored, and every search runs depth-first. The game's
    /// Utils.FindChild searches level by level when BreadthFirst is passed, so a name that occurs
    /// at several depths can resolve to a different child here.
    /// </summary>
    public static Transform FindChild(Transform aParent, string aName, IterativeSearchType searchType = IterativeSearchType.DepthFirst)
    {
        foreach (Transform child in aParent)
        {
            if (child.name == aName) return child;
            Transform found = FindChild(child, aName, searchType);
            if (found != null) return found;
        }
        return null;
    }

    public enum IterativeSearchType { DepthFirst, BreadthFirst }
}

public static class StringExtensionMethods
{
    /// <summary>A string hash that is the same on every run and machine (FNV-1a).</summary>
    public static int GetStableHashCode(this string str)
    {
        // Valheim's own GetStableHashCode uses a different string hash, so the hashes this stub
        // gives do not match the game's. Prefab hashes saved or sent by the real game will not
        // find prefabs registered here.
        unchecked
        {
            uint hash = 2166136261;
            foreach (char c in str) hash = (hash ^ c) * 16777619;
            return (int)hash;
        }
    }
}
