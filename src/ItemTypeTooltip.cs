/*
 * Prepends a centered, colored item-category line to item tooltips for a fixed set of prefabs. A
 * Harmony postfix on ItemData.GetTooltip resolves the item's prefab name, looks it up in the Defs
 * table, localizes that entry's key and puts the tagged label above the text the game produced.
 * Defs is scanned top to bottom, so a prefab listed in two entries takes the earlier one. Any
 * exception inside the postfix is caught, so tooltip building continues.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;

public static class ItemTypeTooltip
{
    private const string LogPrefix = "[ItemTypeTooltip]";
    /// <summary>
    /// Each entry pairs a localization key and a hex color with the prefab names it labels.
    /// </summary>
    private static readonly ItemTypeDef[] Defs = new ItemTypeDef[]
    {
        new("$armor_heavy_extra_DO", "#C23331",
            "ArmorBlackJuggernautChest_DO",
            "ArmorBlackJuggernautHelmet_DO",
            "ArmorBlackJuggernautLegs_DO",
            "ArmorCharredWarlordChest_DO",
            "ArmorCharredWarlordHelmet_DO",
            "ArmorCharredWarlordLegs_DO"
        ),
        new("$armor_heavy_DO", "#D66A36",
            "ArmorCrusaderChest_DO",
            "ArmorCrusaderHelmet_DO",
            "ArmorCrusaderLegs_DO",
            "ArmorShogunChest_DO",
            "ArmorShogunHelmet_DO",
            "ArmorShogunLegs_DO",
            "ArmorWukongChest_DO",
            "ArmorWukongHelmet_DO",
            "ArmorWukongLegs_DO"
        ),
        new("$armor_medium_DO", "#D3B34F",
            "ArmorLegionaryChest_DO",
            "ArmorLegionaryHelmet_DO",
            "ArmorLegionaryLegs_DO",
            "ArmorEmirChest_DO",
            "ArmorEmirHelmet_DO",
            "ArmorEmirLegs_DO",
            "ArmorOniChest_DO",
            "ArmorOniHelmet_DO",
            "ArmorOniLegs_DO"
        ),
        new("$armor_light_DO", "#429642",
            "ArmorSilentThornChest_DO",
            "ArmorSilentThornHelmet_DO",
            "ArmorSilentThornLegs_DO",
            "ArmorCaptainChest_DO",
            "ArmorCaptainHelmet_DO",
            "ArmorCaptainLegs_DO",
            "ArmorSnowTalonChest_DO",
            "ArmorSnowTalonHelmet_DO",
            "ArmorSnowTalonLegs_DO",
            "ArmorNocturneBladeChest_DO",
            "ArmorNocturneBladeHelmet_DO",
            "ArmorNocturneBladeLegs_DO"
        ),
        new("$armor_light_extra_DO", "#328C78",
            "ArmorBogCultistChest_DO",
            "ArmorBogCultistHelmet_DO",
            "ArmorBogCultistLegs_DO"
        ),
        new("$offhand_DO", "#78D6C8",
            "OffhandThrowingKnifeBronze_DO",
            "OffhandThrowingKnifeFlint_DO",
            "OffhandThrowingKnifeSilver_DO",
            "OffhandThrowingShurikenBlackmetal_DO",
            "OffhandThrowingShurikenFlametal_DO",
            "OffhandThrowingShurikenIron_DO",
            "OffhandThrowingJavelinBlackmetal_DO",
            "OffhandThrowingJavelinBloodgold_DO",
            "OffhandThrowingJavelinFlametal_DO",
            "OffhandThrowingJavelinIron_DO",
            "OffhandThrowingJavelinSilver_DO",
            "OffhandThrowingJavelinWood_DO"
        )
    };


    /// <summary>
    /// Linear scan returning the first entry whose set holds the name; null or empty input and
    /// unlisted names give null, which makes the postfix skip the item.
    /// </summary>
    private static ItemTypeDef FindDef(string prefabName)
    {
        if (string.IsNullOrEmpty(prefabName))
            return null;

        foreach (var def in Defs)
        {
            if (def != null && def.PrefabNames.Contains(prefabName))
                return def;
        }

        return null;
    }



    /// <summary>
    /// Only text starting with "$" is sent to the game's localizer and plain text passes through
    /// unchanged; before Localization.instance exists even a key comes back raw, so the tooltip
    /// would show the key itself.
    /// </summary>
    private static string Localize(string keyOrText)
    {
        if (string.IsNullOrEmpty(keyOrText))
            return "";

        if (Localization.instance == null)
            return keyOrText;

        if (keyOrText.StartsWith("$"))
            return Localization.instance.Localize(keyOrText);

        return keyOrText;
    }


    private static string GetItemPrefabName(ItemDrop.ItemData item)
    {
        if (item == null)
            return "";

        // The drop prefab's name is preferred and run through Utils.GetPrefabName before lookup.
        if (item.m_dropPrefab != null)
            return Utils.GetPrefabName(item.m_dropPrefab.name);

        // Without a drop prefab, the item is matched to the first ObjectDB item whose shared name
        // equals its own, so two prefabs sharing a name resolve to whichever comes first in
        // m_items; no match yields an empty string.
        if (item.m_shared != null && !string.IsNullOrEmpty(item.m_shared.m_name) && ObjectDB.instance != null)
        {
            var prefab = ObjectDB.instance.m_items.Find(p => p != null && p.TryGetComponent(out ItemDrop drop) && drop.m_itemData.m_shared.m_name == item.m_shared.m_name);
            if (prefab != null)
                return Utils.GetPrefabName(prefab.name);
        }

        return "";
    }

    /// <summary>
    /// Discards its message, so the success and error messages in the postfix produce no output.
    /// </summary>
    private static void DLog(string message)
    {
        // Logging disabled.
    }

    private sealed class ItemTypeDef
    {
        public readonly string LocalizationKey;
        public readonly string Color;
        public readonly HashSet<string> PrefabNames;

        public ItemTypeDef(string localizationKey, string color, params string[] prefabNames)
        {
            LocalizationKey = localizationKey;
            Color = color;
            // A null params array becomes an empty set, and Ordinal makes lookups exact and
            // case-sensitive.
            PrefabNames = new HashSet<string>(prefabNames ?? Array.Empty<string>(), StringComparer.Ordinal);
        }
    }

    /// <summary>
    /// The explicit parameter-type array selects the GetTooltip overload with these six parameters,
    /// which the postfix mirrors by name.
    /// </summary>
    [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetTooltip),
        new Type[] { typeof(ItemDrop.ItemData), typeof(int), typeof(bool), typeof(float), typeof(int), typeof(bool) })]
    private static class ItemData_GetTooltip_ItemTypeTooltipPatch
    {
        private static void Postfix(ItemDrop.ItemData item, int qualityLevel, bool crafting, float worldLevel, int stackOverride, bool appending, ref string __result)
        {
            try
            {
                // Calls with appending set are left untouched, so the label is added only on
                // non-appending calls.
                if (appending)
                    return;

                if (item == null || item.m_shared == null)
                    return;

                string prefabName = ItemTypeTooltip.GetItemPrefabName(item);
                if (string.IsNullOrEmpty(prefabName))
                    return;

                var def = ItemTypeTooltip.FindDef(prefabName);
                if (def == null)
                    return;

                string label = ItemTypeTooltip.Localize(def.LocalizationKey);
                if (string.IsNullOrEmpty(label))
                    return;

                // For a label L and the $armor_heavy_DO entry the line is
                // <align=center><color=#D66A36>[ L ]</color></align>, tags that center and tint
                // only this line.
                string line = $"<align=center>" +
                    $"<color=" + def.Color + ">" +
                    $"[ " + label + " ]" +
                    $"</color>" +
                    $"</align>";

                // An empty tooltip becomes just the label; otherwise the label goes above the
                // existing text, separated by a newline.
                if (string.IsNullOrEmpty(__result))
                    __result = line;
                else
                    __result = line + "\n" + __result;

                ItemTypeTooltip.DLog($"Added item type '{def.LocalizationKey}' to '{prefabName}'.");
            }
            catch (Exception ex)
            {
                ItemTypeTooltip.DLog($"ERROR while adding item type tooltip: {ex}");
            }
        }
    }

    private static class DevLog
    {
        public const bool Enabled = false;
    }
}
