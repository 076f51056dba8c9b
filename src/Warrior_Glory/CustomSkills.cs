using System;
using System.Collections.Generic;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace Warrior_Glory
{
    /// <summary>
    /// The plug-in's own skills. Each is known to the game by a skill type made from its name: the
    /// game's skills find a definition for that type, and its localized name is the skill's name.
    /// </summary>
    public static class CustomSkills
    {
        private static readonly Dictionary<string, Skills.SkillType> SkillTypes = new(StringComparer.Ordinal);
        private static readonly Dictionary<Skills.SkillType, Skills.SkillDef> SkillDefs = new();

        public static void Initialize(AssetBundle bundle, ManualLogSource logger)
        {
            Register("Throwing", logger);
        }

        private static void Register(string name, ManualLogSource logger)
        {
            Skills.SkillType type = (Skills.SkillType)Math.Abs(name.GetStableHashCode());
            SkillTypes[name] = type;
            SkillDefs[type] = new Skills.SkillDef { m_skill = type };
            // The game looks a skill's name up under "$skill_" plus its lower-cased type.
            Localization.instance.AddWord("skill_" + type.ToString().ToLower(), name);
            logger.LogDebug($"Custom skill registered: {name}");
        }

        /// <summary>
        /// Throws for a name that was never registered; callers catch that.
        /// </summary>
        public static Skills.SkillType GetSkillType(string name)
        {
            if (SkillTypes.TryGetValue(name, out Skills.SkillType type)) return type;
            throw new KeyNotFoundException($"Custom skill '{name}' is not registered.");
        }

        /// <summary>The game finds no definition of its own for a custom type; the registered one is given.</summary>
        [HarmonyPatch(typeof(Skills), nameof(Skills.GetSkillDef))]
        private static class Skills_GetSkillDef_Patch
        {
            private static void Postfix(Skills.SkillType type, ref Skills.SkillDef __result)
            {
                if (__result == null) SkillDefs.TryGetValue(type, out __result);
            }
        }
    }
}
