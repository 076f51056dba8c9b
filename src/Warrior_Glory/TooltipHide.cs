/*
 * Strips chosen stat lines from the tooltips of listed prefabs, mostly offhand throwing weapons
 * plus one cape. HiddenStats pairs groups of TooltipStat values with prefab names.
 * BuildHiddenTokens runs once, during type initialization, and turns those pairs into a per-prefab
 * set of line prefixes through StatTokens. A late Harmony postfix on ItemData.GetTooltip looks up
 * the item's drop-prefab name in that map. It then removes one matching line for each prefix from
 * the returned text.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;

namespace Warrior_Glory
{
    /// <summary>
    /// 투척 무기(OffhandThrowing*) 및 일부 아이템의 툴팁에서
    /// 기본으로 표시되지 않아야 할 스탯/라인을 제거하는 패치.
    /// </summary>
    public static class TooltipHide
    {
        /// <summary>
        /// Reads HiddenStats and StatTokens, which are declared above HiddenTokens; static field
        /// initializers run in declaration order, so moving HiddenTokens above either would make
        /// this method see null.
        /// </summary>
        private static Dictionary<string, HashSet<string>> BuildHiddenTokens()
        {
            // Ordinal keys, so prefab names must match Utils.GetPrefabName output exactly,
            // including case.
            var map = new Dictionary<string, HashSet<string>>(StringComparer.Ordinal);

            foreach (var entry in HiddenStats)
            {
                var enums = entry.Item1;
                var prefabs = entry.Item2;

                foreach (var prefab in prefabs)
                {
                    // A prefab listed under several HiddenStats entries gets one merged set;
                    // OffhandThrowingKnifeBronze_DO collects BlockArmor, BlockForce and
                    // ParryAdrenaline from the first entry plus Knockback and Weight from the
                    // second, five prefixes in all.
                    if (!map.TryGetValue(prefab, out var tokens))
                    {
                        tokens = new HashSet<string>(StringComparer.Ordinal);
                        map.Add(prefab, tokens);
                    }

                    foreach (var stat in enums)
                    {
                        // A stat with no StatTokens entry is dropped silently instead of throwing.
                        if (StatTokens.TryGetValue(stat, out var token))
                        {
                            tokens.Add(token);
                        }
                    }
                }
            }

            return map;
        }

        private static string RemoveLine(string tooltip, string token)
        {
            // Splits on '\n' only, so a '\r' stays at the end of its line and is put back
            // unchanged by the Join.
            var lines = tooltip.Split('\n');

            // Scans from the bottom and removes only the last line that starts with token;
            // 'A\n$item_weight: 2\nB' with '$item_weight:' becomes 'A\nB', and with no match the
            // input string is returned unchanged.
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

        [HarmonyPatch(typeof(ItemDrop.ItemData),
            nameof(ItemDrop.ItemData.GetTooltip),
            typeof(ItemDrop.ItemData), typeof(int), typeof(bool), typeof(float), typeof(int), typeof(bool))]
        private static class ItemData_GetTooltip_Patch
        {
            /// <summary>
            /// Running last among GetTooltip postfixes means lines that earlier postfixes append
            /// are also seen and can be removed.
            /// </summary>
            [HarmonyPriority(Priority.Last)] // 가능한 한 끝에서 문자열 정리
            private static void Postfix(ItemDrop.ItemData item, ref string __result)
            {
                // Harmony binds item by parameter name and __result by reference, so assigning
                // __result replaces the text the game shows; a missing drop prefab or empty text
                // leaves it untouched.
                if (item?.m_dropPrefab == null || string.IsNullOrEmpty(__result))
                {
                    return;
                }

                var prefab = Utils.GetPrefabName(item.m_dropPrefab);

                // Prefabs with no entry in the map keep their full tooltip.
                if (!HiddenTokens.TryGetValue(prefab, out var tokens))
                {
                    return;
                }

                // Every token ends in ':' with no other colon, so no token is a prefix of another;
                // each pass removes at most one distinct line, and the unordered HashSet iteration
                // gives the same result.
                foreach (var token in tokens)
                {
                    __result = RemoveLine(__result, token);
                }
            }
        }

        // 1. ItemDrop.ItemData.m_shared의 필드를 기준으로 '보통 툴팁에 노출되는' 항목들
        // 2. Player.GetHoverText의 옵션 출력 로직 + Valheim 기본값 근거로 붙인 항목들
        public enum TooltipStat
        {
            // 1. ItemDrop.ItemData.m_shared 기반
            Weight,        // $item_weight
            Quality,       // $item_quality
            Durability,    // $item_durability
            RepairLevel,   // $item_repairlevel
            Value,         // $item_value
            Armor,         // $item_armor

            Damage,        // $inventory_damage
            Blunt,         // $inventory_blunt
            Slash,         // $inventory_slash
            Pierce,        // $inventory_pierce
            Fire,          // $inventory_fire
            Frost,         // $inventory_frost
            Lightning,     // $inventory_lightning
            Poison,        // $inventory_poison
            Spirit,        // $inventory_spirit

            BlockArmor,    // $item_blockarmor
            BlockForce,    // $item_blockforce
            ParryBonus,    // $item_parrybonus
            ParryAdrenaline, // $item_parryadrenaline

            Knockback,     // $item_knockback
            Backstab,      // $item_backstab

            // 2. Player.GetHoverText 기반 추가 항목
            EitrRegen,     // $item_eitrregen_modifier
            FallDamage     // $item_falldamage
        }

        // 각각의 스탯이 어떤 '__result 토큰'으로 표기되는지 라벨링
        private static readonly Dictionary<TooltipStat, string> StatTokens =
            new Dictionary<TooltipStat, string>
            {
                { TooltipStat.Weight,   "$item_weight:" },
                { TooltipStat.Quality,  "$item_quality:" },
                { TooltipStat.Durability, "$item_durability:" },

                { TooltipStat.RepairLevel, "$item_repairlevel:" },
                { TooltipStat.Value,    "$item_value:" },
                { TooltipStat.Armor,    "$item_armor:" },

                { TooltipStat.Damage,    "$inventory_damage:" },
                { TooltipStat.Blunt,     "$inventory_blunt:" },
                { TooltipStat.Slash,     "$inventory_slash:" },
                { TooltipStat.Pierce,    "$inventory_pierce:" },
                { TooltipStat.Fire,      "$inventory_fire:" },
                { TooltipStat.Frost,     "$inventory_frost:" },
                { TooltipStat.Lightning, "$inventory_lightning:" },
                { TooltipStat.Poison,    "$inventory_poison:" },
                { TooltipStat.Spirit,    "$inventory_spirit:" },

                { TooltipStat.BlockArmor,    "$item_blockarmor:" },
                { TooltipStat.BlockForce,    "$item_blockforce:" },
                { TooltipStat.ParryBonus,    "$item_parrybonus:" },
                { TooltipStat.ParryAdrenaline, "$item_parryadrenaline:" },

                { TooltipStat.Knockback, "$item_knockback:" },
                { TooltipStat.Backstab,  "$item_backstab:" },

                { TooltipStat.EitrRegen, "$item_eitrregen_modifier:" },
                { TooltipStat.FallDamage, "$item_falldamage:" }
            };

        // 각 무기의 프리팹명 vs 숨길 스탯 조합
        private static readonly (TooltipStat[] enums, string[] prefabs)[] HiddenStats =
        {
            (
                // 투척 무기 전체: 방어력, 막기 힘, 패리 아드레날린 숨김
                new [] { TooltipStat.BlockArmor, TooltipStat.BlockForce, TooltipStat.ParryAdrenaline },
                new [] {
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
                "OffhandThrowingJavelinWood_DO",
            }
            ),

            (
                // 투척 단검/표창: 넉백, 무게 숨김
                new [] { TooltipStat.Knockback, TooltipStat.Weight },
                new [] {
                    "OffhandThrowingKnifeBronze_DO",
                    "OffhandThrowingKnifeFlint_DO",
                    "OffhandThrowingKnifeSilver_DO",

                    "OffhandThrowingShurikenBlackmetal_DO",
                    "OffhandThrowingShurikenFlametal_DO",
                    "OffhandThrowingShurikenIron_DO"
                }
            ),

            (
                // 망토: 낙하 대미지 숨김
                new [] { TooltipStat.FallDamage },
                new [] {
                "ArmorWukongCape_DO",
                }
            )
        };

        // 스탯 - 토큰 데이터를 빌드 (1회 계산)
        private static readonly Dictionary<string, HashSet<string>> HiddenTokens = BuildHiddenTokens();
    }
}
