/*
 * Keeps hit counters for the local player's techniques and draws them on screen. Initialize stores
 * the bundle, copies the definition lists, copies them again on every DefinitionsChanged and
 * creates the HUD object. A Harmony postfix on Character.Damage hands each hit's attacker to
 * OnHit, which advances or resets the counters. The HUD's OnGUI reads the same counters and
 * requirements on every call. Both paths share the copied arrays, Progress with its owner, and the
 * icon cache.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using Defs = Warrior_Glory.WarriorTechniqueSystemConfigs;

namespace Warrior_Glory
{
    /// <summary>
    /// The techniques at run time, built only from the definitions and settings of
    /// WarriorTechniqueSystemConfigs. A technique is active while one of its activation sources is
    /// present on the local player. Each of that player's successful hits adds one to its progress;
    /// at the required hits it is ready, and the next hit procs it.
    /// </summary>
    public static class WarriorTechniqueSystem
    {
        /// <summary>
        /// Left null until Initialize; while it is null, GetIcon yields null and the HUD draws text
        /// only.
        /// </summary>
        private static AssetBundle _bundle;
        /// <summary>
        /// Misses are cached as null too, so a missing sprite is looked up once; entries are never
        /// dropped, even when the definitions change.
        /// </summary>
        private static readonly Dictionary<string, Sprite> Icons = new Dictionary<string, Sprite>();

        /// <summary>
        /// Progress belongs to the local player it was counted for, so a new local player starts
        /// every technique at 0.
        /// </summary>
        private static Player _progressOwner;
        private static readonly Dictionary<WarriorTechniqueType, int> Progress = new Dictionary<WarriorTechniqueType, int>();

        // Copies of the definition lists, taken again on every DefinitionsChanged, since the
        // config rebuild replaces the items in place.
        private static Defs.WarriorTechniqueDef[] _techniques = new Defs.WarriorTechniqueDef[0];
        private static Defs.WarriorTechniqueActivationSourceDef[] _activationSources = new Defs.WarriorTechniqueActivationSourceDef[0];
        private static Defs.WarriorTechniqueProgressModifierSourceDef[] _modifierSources = new Defs.WarriorTechniqueProgressModifierSourceDef[0];
        private static Defs.WarriorTechniqueOnProcStatusEffectSourceDef[] _onProcSources = new Defs.WarriorTechniqueOnProcStatusEffectSourceDef[0];

        /// <summary>
        /// Meant for one call: another would subscribe ReadDefinitions twice and add a second HUD
        /// object, drawing every icon twice.
        /// </summary>
        public static void Initialize(AssetBundle bundle)
        {
            _bundle = bundle;
            ReadDefinitions();
            // The first read happens before subscribing. Until Initialize runs the arrays stay
            // empty and OnHit changes nothing.
            Defs.DefinitionsChanged += ReadDefinitions;

            GameObject hud = new GameObject("WarriorTechniqueHud");
            // Kept across scene loads, so one HUD serves the whole session.
            Object.DontDestroyOnLoad(hud);
            hud.AddComponent<WarriorTechniqueHud>();
        }

        private static void ReadDefinitions()
        {
            _techniques = new List<Defs.WarriorTechniqueDef>(Defs.GetTechniqueDefs()).ToArray();
            _activationSources = new List<Defs.WarriorTechniqueActivationSourceDef>(Defs.GetActivationSourceDefs()).ToArray();
            _modifierSources = new List<Defs.WarriorTechniqueProgressModifierSourceDef>(Defs.GetProgressModifierSourceDefs()).ToArray();
            _onProcSources = new List<Defs.WarriorTechniqueOnProcStatusEffectSourceDef>(Defs.GetOnProcStatusEffectSourceDefs()).ToArray();
        }

        /// <summary>
        /// A StatusEffect source is found by the stable hash of its name. Every other source type
        /// is looked for among equipped items, by an exact, case-sensitive match of the drop
        /// prefab's name. An item without a drop prefab never matches.
        /// </summary>
        private static bool IsSourcePresent(Player player, WarriorTechniqueSourceType sourceType, string sourceName)
        {
            if (sourceType == WarriorTechniqueSourceType.StatusEffect)
            {
                return player.GetSEMan().HaveStatusEffect(sourceName.GetStableHashCode());
            }

            foreach (ItemDrop.ItemData item in player.GetInventory().GetEquippedItems())
            {
                if (item.m_dropPrefab != null && item.m_dropPrefab.name == sourceName)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// One present source of the technique is enough; a technique with no activation source is
        /// never active.
        /// </summary>
        private static bool IsActive(Player player, WarriorTechniqueType technique)
        {
            foreach (Defs.WarriorTechniqueActivationSourceDef source in _activationSources)
            {
                if (source.TechniqueType == technique && IsSourcePresent(player, source.SourceType, source.SourceName))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Each present modifier adds its MaxProgressModifier, which may be negative, and the total
        /// is then clamped. For example, base 10 with modifiers -3 and +5 gives 12. It is
        /// recomputed on every call, so equipping or removing a source changes the count at once.
        /// </summary>
        private static int GetRequiredHits(Player player, Defs.WarriorTechniqueDef def)
        {
            int required = def.BaseMaxProgress;
            foreach (Defs.WarriorTechniqueProgressModifierSourceDef source in _modifierSources)
            {
                if (source.TechniqueType == def.TechniqueType && IsSourcePresent(player, source.SourceType, source.SourceName))
                {
                    required += source.MaxProgressModifier;
                }
            }

            return Mathf.Clamp(required, Defs.MinProgressRequirement, Defs.MaxProgressRequirement);
        }

        private static int GetProgress(Player player, WarriorTechniqueType technique)
        {
            // Player references are compared, so a new local player wipes every counter. This also
            // runs from the HUD, not only from OnHit.
            if (_progressOwner != player)
            {
                _progressOwner = player;
                Progress.Clear();
            }

            return Progress.TryGetValue(technique, out int progress) ? progress : 0;
        }

        private static void OnHit(Character attacker)
        {
            Player player = Player.m_localPlayer;
            // The attacker handed over by the patch may be null; hits by anyone other than the
            // local player are ignored.
            if (!Defs.IsSystemEnabled() || player == null || attacker != player)
            {
                return;
            }

            foreach (Defs.WarriorTechniqueDef def in _techniques)
            {
                if (!IsActive(player, def.TechniqueType))
                {
                    continue;
                }

                int progress = GetProgress(player, def.TechniqueType);
                // With 3 required hits, hits one to three raise the counter from 0 to 3 and the
                // HUD shows the ready icon. The fourth hit resets the counter and procs, so a
                // cycle takes required + 1 hits. If the requirement drops below the stored
                // counter, the next hit procs at once.
                if (progress < GetRequiredHits(player, def))
                {
                    Progress[def.TechniqueType] = progress + 1;
                    continue;
                }

                // The counter resets before the effects are added, and the proc hit itself adds no
                // progress.
                Progress[def.TechniqueType] = 0;
                foreach (Defs.WarriorTechniqueOnProcStatusEffectSourceDef source in _onProcSources)
                {
                    // A source whose trigger is Any fires for each technique that procs, so two
                    // techniques procing on one hit add its effect twice.
                    if ((source.TriggerTechnique == def.TechniqueType || source.TriggerTechnique == WarriorTechniqueType.Any)
                        && IsSourcePresent(player, source.SourceType, source.SourceName))
                    {
                        player.GetSEMan().AddStatusEffect(source.StatusEffectName.GetStableHashCode(), true);
                    }
                }
            }
        }

        private static Sprite GetIcon(string assetName)
        {
            if (!Icons.TryGetValue(assetName, out Sprite icon))
            {
                icon = _bundle != null ? _bundle.LoadAsset<Sprite>(assetName) : null;
                Icons[assetName] = icon;
            }

            return icon;
        }

        /// <summary>
        /// Draws each active technique's icon side by side from the UI position, at the icon's own
        /// size times the UI scale, with its "progress/required" text at the text offset.
        /// </summary>
        internal sealed class WarriorTechniqueHud : MonoBehaviour
        {
            internal void OnGUI()
            {
                Player player = Player.m_localPlayer;
                if (!Defs.IsSystemEnabled() || !Defs.IsCustomUiEnabled() || player == null)
                {
                    return;
                }

                // Style and colour are rebuilt on every OnGUI call; a colour string that can't be
                // parsed falls back to white.
                GUIStyle style = new GUIStyle(GUI.skin.label) { fontSize = Defs.GetUiTextFontSize(), alignment = TextAnchor.MiddleCenter };
                style.normal.textColor = ColorUtility.TryParseHtmlString(Defs.GetUiTextColor(), out Color color) ? color : Color.white;
                float x = Defs.GetUiPosX();
                float y = Defs.GetUiPosY();
                float scale = Defs.GetUiIconScale();

                foreach (Defs.WarriorTechniqueDef def in _techniques)
                {
                    if (!IsActive(player, def.TechniqueType))
                    {
                        continue;
                    }

                    int progress = GetProgress(player, def.TechniqueType);
                    int required = GetRequiredHits(player, def);
                    // The ready icon shows once the counter has reached the requirement, that is,
                    // for the hit before a proc.
                    Sprite icon = GetIcon(progress >= required ? def.ReadyIconAssetName : def.IconAssetName);
                    // A missing sprite gives a zero-sized rect, so its label gets no room. Icons
                    // run left to right with no gap, so the next one starts at the same x.
                    Rect rect = new Rect(x, y, icon != null ? icon.rect.width * scale : 0f, icon != null ? icon.rect.height * scale : 0f);
                    if (icon != null)
                    {
                        GUI.DrawTexture(rect, icon.texture);
                    }

                    GUI.Label(new Rect(x + Defs.GetUiTextOffsetX(), y + Defs.GetUiTextOffsetY(), rect.width, rect.height), progress + "/" + required, style);
                    x += rect.width;
                }
            }
        }

        [HarmonyPatch(typeof(Character), nameof(Character.Damage))]
        private static class Character_Damage_WarriorTechnique_Patch
        {
            private static void Postfix(HitData hit)
            {
                // Runs after every Character.Damage call whatever the damage, so hits on any
                // character count. A null hit passes a null attacker, which OnHit ignores.
                OnHit(hit?.GetAttacker());
            }
        }
    }
}
