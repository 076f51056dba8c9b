/*
 * Gives allow-listed prefabs' area effects and projectiles an owning character when they spawn,
 * and strips selected stat lines from item tooltips. Three Harmony postfixes run after ZNetView,
 * Aoe and Projectile wake up. Each asks PrefabOwnerBinderConfig whether the prefab, or the nearest
 * networked ancestor, is allow-listed and requires that this client owns the network view. Each
 * fills only owner fields that are still null, so whichever postfix runs first sets the owner and
 * the others leave it. The tooltip part builds a prefab-name-to-token map once at class load and
 * removes the matching lines from the text GetTooltip returns.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace Warrior_Glory
{
    [HarmonyPatch(typeof(ZNetView), "Awake")]
    static class PrefabOwnerBinder_ZNetView_Awake
    {
        /// <summary>
        /// The allow-list check runs before IsOwner, and only the owning client writes anything, so
        /// a non-owner returns without touching the ZDO or any component.
        /// </summary>
        static void Postfix(ZNetView __instance)
        {
            if (__instance == null) return;
            var go = __instance.gameObject;
            var prefabName = PrefabOwnerBinderConfig.GetPrefabName(go);
            if (!PrefabOwnerBinderConfig.IsAllowed(prefabName)) return;
            if (!__instance.IsOwner()) return;
            // The owner comes from the view's object: the nearest Character up the hierarchy, else
            // a parent Projectile's owner if set, else the local player. It is null only when all
            // of these are missing, for example before a local player exists.
            var owner = PrefabOwnerBinderConfig.ResolveOwnerCandidate(go);
            if (owner == null) return;
            var zdo = __instance.GetZDO();
            // Stamps the ZDO with this session's ID; the null-conditional skips the call when
            // GetZDO returns null.
            zdo?.SetOwner(ZDOMan.GetSessionID());
            int filledAoes = 0;
            int filledProjectiles = 0;
            // includeInactive: true also reaches effects on disabled children, and the search
            // includes the root object itself. Components that already have an owner are left
            // untouched.
            foreach (var aoe in go.GetComponentsInChildren<Aoe>(includeInactive: true))
            {
                if (aoe != null && aoe.m_owner == null)
                {
                    aoe.m_owner = owner;
                    filledAoes++;
                }
            }

            foreach (var projectile in go.GetComponentsInChildren<Projectile>(includeInactive: true))
            {
                if (projectile != null && projectile.m_owner == null)
                {
                    projectile.m_owner = owner;
                    filledProjectiles++;
                }
            }
        }
    }

    [HarmonyPatch(typeof(Aoe), "Awake")]
    static class PrefabOwnerBinder_Aoe_Awake
    {
        /// <summary>
        /// There are two exclusive paths. If this Aoe's own prefab is allow-listed, only its own
        /// ZNetView decides and the method returns without looking at ancestors. Otherwise the
        /// nearest ZNetView on this object or an ancestor must be owned and belong to an
        /// allow-listed prefab. Example: an unlisted effect under a listed
        /// projectile_chakram_iron_DO root takes the second path.
        /// </summary>
        static void Postfix(Aoe __instance)
        {
            if (__instance == null) return;
            // An owner that is already set always wins; this patch never overwrites it.
            if (__instance.m_owner != null) return;
            var go = __instance.gameObject;
            var view = go.GetComponent<ZNetView>();
            var prefabName = PrefabOwnerBinderConfig.GetPrefabName(go);
            if (PrefabOwnerBinderConfig.IsAllowed(prefabName))
            {
                if (view != null && view.IsOwner())
                {
                    var owner = PrefabOwnerBinderConfig.ResolveOwnerCandidate(go);
                    if (owner != null)
                    {
                        __instance.m_owner = owner;
                    }
                }
                return;
            }

            // GetComponentInParent starts at this object, so an unlisted object carrying its own
            // view finds that view and then fails the allow-list check below.
            var parentView = go.GetComponentInParent<ZNetView>();
            if (parentView != null && parentView.IsOwner())
            {
                var parentName = PrefabOwnerBinderConfig.GetPrefabName(parentView.gameObject);
                if (PrefabOwnerBinderConfig.IsAllowed(parentName))
                {
                    // The owner is resolved from the Aoe's own object, not the parent view's, so
                    // the nearest Character above the effect is preferred.
                    var owner = PrefabOwnerBinderConfig.ResolveOwnerCandidate(go);
                    if (owner != null)
                    {
                        __instance.m_owner = owner;
                    }
                }
            }
        }
    }

    [HarmonyPatch(typeof(Projectile), "Awake")]
    static class PrefabOwnerBinder_Projectile_Awake
    {
        /// <summary>
        /// Applies the same two-path logic as the Aoe patch, but to Projectile.m_owner.
        /// </summary>
        static void Postfix(Projectile __instance)
        {
            if (__instance == null) return;
            if (__instance.m_owner != null) return;
            var go = __instance.gameObject;
            var view = go.GetComponent<ZNetView>();
            var prefabName = PrefabOwnerBinderConfig.GetPrefabName(go);
            if (PrefabOwnerBinderConfig.IsAllowed(prefabName))
            {
                if (view != null && view.IsOwner())
                {
                    // ResolveOwnerCandidate's Projectile search starts at this object and finds
                    // this same component with its still-null owner. Unless a Character is above
                    // it, it falls back to the local player.
                    var owner = PrefabOwnerBinderConfig.ResolveOwnerCandidate(go);
                    if (owner != null)
                    {
                        __instance.m_owner = owner;
                    }
                }
                return;
            }

            var parentView = go.GetComponentInParent<ZNetView>();
            if (parentView != null && parentView.IsOwner())
            {
                var parentName = PrefabOwnerBinderConfig.GetPrefabName(parentView.gameObject);
                if (PrefabOwnerBinderConfig.IsAllowed(parentName))
                {
                    var owner = PrefabOwnerBinderConfig.ResolveOwnerCandidate(go);
                    if (owner != null)
                    {
                        __instance.m_owner = owner;
                    }
                }
            }
        }
    }

    /// <summary>
    /// The tooltip's text is filtered per item after GetTooltip builds it; stats are named by enum
    /// and mapped to tokens here.
    /// </summary>
    public static class TooltipHide
    {
        public enum TooltipStat
        {
            Weight, Quality, Durability, RepairLevel, Value, Armor, Damage,
            Blunt, Slash, Pierce, Fire, Frost, Lightning, Poison, Spirit,
            BlockArmor, BlockForce, ParryBonus, ParryAdrenaline,
            Knockback, Backstab, EitrRegen, FallDamage
        }

        /// <summary>
        /// Keys are the tokens that begin a stat line. RemoveLine matches them as line prefixes, so
        /// a line must start with the token, colon included.
        /// </summary>
        static readonly Dictionary<TooltipStat, string> StatTokens = new()
        {
            { TooltipStat.Weight, "$item_weight:" },
            { TooltipStat.Quality, "$item_quality:" },
            { TooltipStat.Durability, "$item_durability:" },
            { TooltipStat.RepairLevel, "$item_repairlevel:" },
            { TooltipStat.Value, "$item_value:" },
            { TooltipStat.Armor, "$item_armor:" },
            { TooltipStat.Damage, "$inventory_damage:" },
            { TooltipStat.Blunt, "$inventory_blunt:" },
            { TooltipStat.Slash, "$inventory_slash:" },
            { TooltipStat.Pierce, "$inventory_pierce:" },
            { TooltipStat.Fire, "$inventory_fire:" },
            { TooltipStat.Frost, "$inventory_frost:" },
            { TooltipStat.Lightning, "$inventory_lightning:" },
            { TooltipStat.Poison, "$inventory_poison:" },
            { TooltipStat.Spirit, "$inventory_spirit:" },
            { TooltipStat.BlockArmor, "$item_blockarmor:" },
            { TooltipStat.BlockForce, "$item_blockforce:" },
            { TooltipStat.ParryBonus, "$item_parrybonus:" },
            { TooltipStat.ParryAdrenaline, "$item_parryadrenaline:" },
            { TooltipStat.Knockback, "$item_knockback:" },
            { TooltipStat.Backstab, "$item_backstab:" },
            { TooltipStat.EitrRegen, "$item_eitrregen_modifier:" },
            { TooltipStat.FallDamage, "$item_falldamage:" },
        };

        /// <summary>
        /// Each entry pairs stats with the item prefabs that hide them. An item listed in several
        /// entries gets the union of their tokens. Example: OffhandThrowingKnifeBronze_DO is in the
        /// first two entries and loses five lines (block armor, block force, parry adrenaline,
        /// knockback, weight), while javelins lose only the first three.
        /// </summary>
        static readonly (TooltipStat[] stats, string[] itemNames)[] HiddenStats =
        {
            (new[] { TooltipStat.BlockArmor, TooltipStat.BlockForce, TooltipStat.ParryAdrenaline },
                new[]
                {
                    "OffhandThrowingKnifeBronze_DO", "OffhandThrowingKnifeFlint_DO", "OffhandThrowingKnifeSilver_DO",
                    "OffhandThrowingShurikenBlackmetal_DO", "OffhandThrowingShurikenFlametal_DO", "OffhandThrowingShurikenIron_DO",
                    "OffhandThrowingJavelinBlackmetal_DO", "OffhandThrowingJavelinBloodgold_DO", "OffhandThrowingJavelinFlametal_DO",
                    "OffhandThrowingJavelinIron_DO", "OffhandThrowingJavelinSilver_DO", "OffhandThrowingJavelinWood_DO"
                }),
            (new[] { TooltipStat.Knockback, TooltipStat.Weight },
                new[]
                {
                    "OffhandThrowingKnifeBronze_DO", "OffhandThrowingKnifeFlint_DO", "OffhandThrowingKnifeSilver_DO",
                    "OffhandThrowingShurikenBlackmetal_DO", "OffhandThrowingShurikenFlametal_DO", "OffhandThrowingShurikenIron_DO"
                }),
            (new[] { TooltipStat.FallDamage },
                new[] { "ArmorWukongCape_DO" }),
        };

        // prefab name -> set of tooltip tokens to strip. Built once from HiddenStats, used by the Postfix below.
        static readonly Dictionary<string, HashSet<string>> HiddenTokens = BuildHiddenTokens();

        /// <summary>
        /// Ordinal comparers make both the prefab-name lookup and the token sets case-sensitive. A
        /// stat missing from StatTokens is skipped instead of throwing, and the HashSet drops
        /// repeated tokens.
        /// </summary>
        static Dictionary<string, HashSet<string>> BuildHiddenTokens()
        {
            var map = new Dictionary<string, HashSet<string>>(StringComparer.Ordinal);
            foreach (var (stats, itemNames) in HiddenStats)
            {
                foreach (var itemName in itemNames)
                {
                    if (!map.TryGetValue(itemName, out var tokens))
                    {
                        tokens = new HashSet<string>(StringComparer.Ordinal);
                        map.Add(itemName, tokens);
                    }
                    foreach (var stat in stats)
                    {
                        if (StatTokens.TryGetValue(stat, out var token))
                        {
                            tokens.Add(token);
                        }
                    }
                }
            }
            return map;
        }

        /// <summary>
        /// Scans from the end and removes only the last line that starts with the token, joining
        /// the rest with "\n". Example: "A\n$item_weight: 5\nB" with "$item_weight:" yields "A\nB";
        /// text with no match comes back unchanged. A line with spaces or markup before the token
        /// does not match.
        /// </summary>
        static string RemoveLine(string tooltip, string token)
        {
            var lines = tooltip.Split('\n');
            for (int i = lines.Length - 1; i >= 0; i--)
            {
                if (lines[i].StartsWith(token, StringComparison.Ordinal))
                {
                    var list = new List<string>(lines);
                    list.RemoveAt(i);
                    return string.Join("\n", list);
                }
            }
            return tooltip;
        }

        [HarmonyPatch(typeof(ItemDrop.ItemData), "GetTooltip",
            new Type[] { typeof(ItemDrop.ItemData), typeof(int), typeof(bool), typeof(float), typeof(int), typeof(bool) })]
        static class ItemData_GetTooltip_Patch
        {
            // Priority.Last makes this postfix run after other GetTooltip postfixes, so lines they
            // add are already in __result when tokens are stripped.
            [HarmonyPriority(Priority.Last)]
            static void Postfix(ItemDrop.ItemData item, ref string __result)
            {
                if (item?.m_dropPrefab == null || string.IsNullOrEmpty(__result)) return;

                // Lookup is by the drop prefab's name, so HiddenStats entries must match prefab
                // names exactly, case included.
                string itemName = Utils.GetPrefabName(item.m_dropPrefab);
                if (!HiddenTokens.TryGetValue(itemName, out var tokens)) return;

                // Each pass removes at most one line per token; the order of tokens in the set
                // does not change the result.
                foreach (var token in tokens)
                {
                    __result = RemoveLine(__result, token);
                }
            }
        }
    }
}
