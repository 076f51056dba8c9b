using System;
using System.Collections.Generic;
using BepInEx.Logging;
using UnityEngine;

namespace Warrior_Glory
{
    /// <summary>
    /// The plug-in's own skills. Each is known to the game by a skill type made from its name.
    /// </summary>
    public static class CustomSkills
    {
        private static readonly Dictionary<string, Skills.SkillType> SkillTypes = new(StringComparer.Ordinal);

        public static void Initialize(AssetBundle bundle, ManualLogSource logger)
        {
            Register("Throwing", logger);
        }

        private static void Register(string name, ManualLogSource logger)
        {
            SkillTypes[name] = (Skills.SkillType)Math.Abs(name.GetStableHashCode());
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
    }
}
