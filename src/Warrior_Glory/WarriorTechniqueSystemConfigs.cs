/*
 * Binds the Warrior Technique System settings to a BepInEx config file, registers them with
 * ServerSync, and turns three pipe-delimited source lists into typed definition lists that other
 * code reads through static getters. Initialize binds every entry once, hooks each General and
 * Sources entry's SettingChanged to RebuildDefinitionsFromConfig, and runs a first rebuild. Each
 * rebuild clears the four shared lists, refills them from the current values through lenient
 * parsers and duplicate filters, then raises DefinitionsChanged. The activation entry carries a
 * custom IMGUI drawer that edits all three source lists as rows; every pass reparses the stored
 * strings, and any edit writes them back in normalized form. UI settings are bound as client-local
 * values whose getters fall back to the bound defaults before initialization.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using BepInEx.Configuration;
using ServerSync;
using UnityEngine;

namespace Warrior_Glory
{
    /// <summary>
    /// Config entry point for Warrior Technique System.
    /// </summary>
    public static class WarriorTechniqueSystemConfigs
    {
        private const bool EnableConfigDebugLogs = false;

        /// <summary>
        /// Section names group the entries in the config file, and BepInEx looks up a saved value
        /// by section and key together. Renaming a section moves its entries to a new place, and
        /// values saved under the old name are no longer read.
        /// </summary>
        private const string ConfigSectionGeneral = "Warrior Technique System - General";
        private const string ConfigSectionSources = "Warrior Technique System - Sources";
        private const string ConfigSectionUI = "Warrior Technique System - UI";

        /// <summary>
        /// These are the bounds for a technique's base hit requirement. Both the
        /// AcceptableValueRange on the three base entries and ClampProgress use them when
        /// definitions are built, so a base of 0 becomes 1 and 1500 becomes 999.
        /// </summary>
        internal const int MinProgressRequirement = 1;
        internal const int MaxProgressRequirement = 999;
        /// <summary>
        /// BuildTechniqueDefinitions copies these asset and localization key names into the three
        /// WarriorTechniqueDef entries, one set per technique. This class only passes them on and
        /// never looks them up itself.
        /// </summary>
        private const string ExecutionIconAssetName = "Technique_Execution_DO";
        private const string DisciplineIconAssetName = "Technique_Discipline_DO";
        private const string SuppressionIconAssetName = "Technique_Suppression_DO";
        private const string ExecutionReadyIconAssetName = "Technique_Execution_Ready_DO";
        private const string DisciplineReadyIconAssetName = "Technique_Discipline_Ready_DO";
        private const string SuppressionReadyIconAssetName = "Technique_Suppression_Ready_DO";
        private const string ExecutionTechniqueOwnerNameKey = "$warrior_technique_owner_execution_DO";
        private const string DisciplineTechniqueOwnerNameKey = "$warrior_technique_owner_discipline_DO";
        private const string SuppressionTechniqueOwnerNameKey = "$warrior_technique_owner_suppression_DO";
        private const string ExecutionTechniqueNameKey = "$warrior_technique_execution_DO";
        private const string DisciplineTechniqueNameKey = "$warrior_technique_discipline_DO";
        private const string SuppressionTechniqueNameKey = "$warrior_technique_suppression_DO";

        /// <summary>
        /// RebuildDefinitionsFromConfig fills these shared lists. The getters hand out these same
        /// list instances, and each rebuild clears and refills them in place. A caller that keeps a
        /// reference therefore sees the new contents after DefinitionsChanged fires, and sees empty
        /// lists while a rebuild is running.
        /// </summary>
        private static readonly List<WarriorTechniqueSystemConfigs.WarriorTechniqueDef> TechniqueDefs = new List<WarriorTechniqueSystemConfigs.WarriorTechniqueDef>();
        private static readonly List<WarriorTechniqueSystemConfigs.WarriorTechniqueActivationSourceDef> ActivationSourceDefs = new List<WarriorTechniqueSystemConfigs.WarriorTechniqueActivationSourceDef>();
        private static readonly List<WarriorTechniqueSystemConfigs.WarriorTechniqueProgressModifierSourceDef> ProgressModifierSourceDefs = new List<WarriorTechniqueSystemConfigs.WarriorTechniqueProgressModifierSourceDef>();
        private static readonly List<WarriorTechniqueSystemConfigs.WarriorTechniqueOnProcStatusEffectSourceDef> OnProcStatusEffectSourceDefs = new List<WarriorTechniqueSystemConfigs.WarriorTechniqueOnProcStatusEffectSourceDef>();

        /// <summary>
        /// These are the button labels for the selection grids. DrawSourceTypeField,
        /// DrawConcreteTechniqueField and DrawTriggerTechniqueField map each label's index to a raw
        /// string and back. Reordering an array would change which value a click stores.
        /// </summary>
        private static readonly string[] SourceTypeDisplayOptions = { "Status Effect", "Item" };
        private static readonly string[] TechniqueDisplayOptions = { "Execution", "Discipline", "Suppression" };
        private static readonly string[] TriggerTechniqueDisplayOptions = { "Any", "Execution", "Discipline", "Suppression" };

        /// <summary>
        /// These sets hold the expanded state of editor rows, keyed by list position such as
        /// "activation_2" rather than by row content. They are static because the row objects are
        /// rebuilt from the config string on every draw pass and carry no state of their own
        /// between passes.
        /// </summary>
        private static readonly HashSet<string> ExpandedActivationRows = new HashSet<string>();
        private static readonly HashSet<string> ExpandedProgressModifierRows = new HashSet<string>();
        private static readonly HashSet<string> ExpandedOnProcRows = new HashSet<string>();
        /// <summary>
        /// Initialize keeps this file; every entry below is bound to it.
        /// </summary>
        private static ConfigFile _mainConfig;

        // General
        private static ConfigEntry<bool> _enableWarriorTechniqueSystem;
        /// <summary>
        /// The three base requirement entries are synchronized through ServerSync and hooked to a
        /// rebuild. A change to any of them rebuilds all definitions, not just the matching
        /// technique.
        /// </summary>
        private static ConfigEntry<int> _executionBaseMaxProgress;
        private static ConfigEntry<int> _disciplineBaseMaxProgress;
        private static ConfigEntry<int> _suppressionBaseMaxProgress;
        private static ConfigEntry<bool> _enableTechniqueFx;

        // Sources
        private static ConfigEntry<string> _activationSourcesConfig;
        /// <summary>
        /// Each source entry stores a whole multi-line list as one string, one source per line. The
        /// activation entry also hosts the editor for all three lists, while these two entries are
        /// hidden from the configuration manager.
        /// </summary>
        private static ConfigEntry<string> _progressModifierSourcesConfig;
        private static ConfigEntry<string> _onProcStatusEffectSourcesConfig;

        // UI
        private static ConfigEntry<bool> _enableCustomUi;
        /// <summary>
        /// The UI values are bound with synchronization turned off, so each client keeps its own
        /// layout even when a server pushes the other settings. They are read live through their
        /// getters and never trigger a rebuild.
        /// </summary>
        private static ConfigEntry<float> _uiPosX;
        private static ConfigEntry<float> _uiPosY;
        private static ConfigEntry<float> _uiIconScale;
        private static ConfigEntry<float> _uiTextOffsetX;
        private static ConfigEntry<float> _uiTextOffsetY;
        private static ConfigEntry<int> _uiTextFontSize;
        private static ConfigEntry<string> _uiTextColor;

        private static void Log(string msg)
        {
        }

        /// <summary>
        /// Initialize sets this flag only at the end, after the first rebuild. The Is* checks
        /// therefore stay false while that rebuild and its DefinitionsChanged handlers run.
        /// </summary>
        private static bool _initialized;

        /// <summary>
        /// This event is raised at the end of every rebuild, after all four lists are filled. A
        /// rebuild runs once in Initialize, on any change to a General or Sources entry, and on
        /// each Restore All Defaults click in the editor.
        /// </summary>
        public static event Action DefinitionsChanged;

        /// <summary>
        /// There is one of these per technique, built fresh on each rebuild from the constants
        /// above and the matching base entry. BaseMaxProgress has already been clamped to 1..999
        /// when a caller reads it.
        /// </summary>
        public sealed class WarriorTechniqueDef
        {
            public WarriorTechniqueType TechniqueType;
            public string OwnerNameKey;
            public string TechniqueNameKey;
            public string IconAssetName;
            public string ReadyIconAssetName;
            public int BaseMaxProgress;
        }

        /// <summary>
        /// This holds one accepted line of the activation list. SourceName is never blank, and
        /// TechniqueType is always a single concrete technique because the parser rejects None and
        /// Any. DisplayName may be empty, since no check is made on it.
        /// </summary>
        public sealed class WarriorTechniqueActivationSourceDef
        {
            public string DisplayName;
            public WarriorTechniqueSourceType SourceType;
            public string SourceName;
            public WarriorTechniqueType TechniqueType;
        }

        /// <summary>
        /// This holds one accepted line of the progress modifier list. MaxProgressModifier is never
        /// 0, because the parser skips such lines, and it is kept as the signed whole number from
        /// the config. Each default line uses -2.
        /// </summary>
        public sealed class WarriorTechniqueProgressModifierSourceDef
        {
            public string DisplayName;
            public WarriorTechniqueSourceType SourceType;
            public string SourceName;
            public WarriorTechniqueType TechniqueType;
            public int MaxProgressModifier;
        }

        /// <summary>
        /// This holds one accepted on-proc line. Unlike the other two kinds, TriggerTechnique may
        /// be Any. Both SourceName and StatusEffectName are non-blank because the parser and the
        /// duplicate filter skip blank ones.
        /// </summary>
        public sealed class WarriorTechniqueOnProcStatusEffectSourceDef
        {
            public string DisplayName;
            public WarriorTechniqueSourceType SourceType;
            public string SourceName;
            public WarriorTechniqueType TriggerTechnique;
            public string StatusEffectName;
        }

        /// <summary>
        /// This is the editor-side copy of an activation line. It holds text rather than enums, so
        /// a row survives while it is being typed into. The editable parser normalizes the type and
        /// technique strings but keeps both names as trimmed text.
        /// </summary>
        private sealed class EditableActivationRow
        {
            public string DisplayName;
            public string SourceTypeRaw;
            public string SourceName;
            public string TechniqueRaw;
        }

        /// <summary>
        /// This is the editor-side progress modifier line. The modifier is kept as raw text, so a
        /// half-typed value such as "-" is saved and reloaded between draw passes instead of being
        /// lost.
        /// </summary>
        private sealed class EditableProgressModifierRow
        {
            public string DisplayName;
            public string SourceTypeRaw;
            public string SourceName;
            public string TechniqueRaw;
            public string MaxProgressModifierRaw;
        }

        /// <summary>
        /// This is the editor-side on-proc line. After parsing, TriggerTechniqueRaw holds Any,
        /// Execution, Discipline or Suppression, and any unrecognized text has become Any.
        /// </summary>
        private sealed class EditableOnProcRow
        {
            public string DisplayName;
            public string SourceTypeRaw;
            public string SourceName;
            public string TriggerTechniqueRaw;
            public string StatusEffectName;
        }

        /// <summary>
        /// This must run before the getters return configured values. A second call returns at
        /// once, so the config file and sync object from the first call stay in use. The steps run
        /// in order: bind all entries, subscribe to changes, rebuild once, then mark the class
        /// initialized.
        /// </summary>
        public static void Initialize(ConfigFile config, ConfigSync configSync)
        {
            // This guards the static state. A second run would bind and subscribe the same entries
            // again and attach duplicate SettingChanged handlers.
            if (_initialized)
            {
                Log("Initialize called more than once. Ignored.");
                return;
            }

            _mainConfig = config;

            // =========================
            // General
            // =========================
            _enableWarriorTechniqueSystem = BindSynced(
                _mainConfig,
                configSync,
                ConfigSectionGeneral,
                "Enable Warrior Technique System",
                true,
                "Enable or disable the Warrior Technique System.");

            // BepInEx clamps values assigned to this entry to the 1..999 range. ClampProgress
            // applies the same bounds again when the definition is built, so the runtime value
            // stays in range either way.
            _executionBaseMaxProgress = BindSynced(
                _mainConfig,
                configSync,
                ConfigSectionGeneral,
                "Execution Base Max Progress",
                12,
                new ConfigDescription(
                    "Base number of successful hits required to ready the Execution technique.",
                    new AcceptableValueRange<int>(MinProgressRequirement, MaxProgressRequirement)));

            _disciplineBaseMaxProgress = BindSynced(
                _mainConfig,
                configSync,
                ConfigSectionGeneral,
                "Discipline Base Max Progress",
                12,
                new ConfigDescription(
                    "Base number of successful hits required to ready the Discipline technique.",
                    new AcceptableValueRange<int>(MinProgressRequirement, MaxProgressRequirement)));

            _suppressionBaseMaxProgress = BindSynced(
                _mainConfig,
                configSync,
                ConfigSectionGeneral,
                "Suppression Base Max Progress",
                12,
                new ConfigDescription(
                    "Base number of successful hits required to ready the Suppression technique.",
                    new AcceptableValueRange<int>(MinProgressRequirement, MaxProgressRequirement)));

            // This entry is read through IsTechniqueFxEnabled. It is synchronized like the other
            // General entries.
            _enableTechniqueFx = BindSynced(
                _mainConfig,
                configSync,
                ConfigSectionGeneral,
                "Enable Technique FX",
                true,
                "Enable visual and sound effects triggered by Warrior Techniques.");

            // =========================
            // Sources
            // =========================
            _activationSourcesConfig = BindSynced(
                _mainConfig,
                configSync,
                ConfigSectionSources,
                "Technique Sources Editor",
                BuildDefaultActivationSourcesConfig(),
                new ConfigDescription(
                    "Configure sources that activate Warrior Techniques.",
                    null,
                    new ConfigurationManagerAttributes
                    {
                        DispName = "",
                        HideSettingName = true,
                        HideDefaultButton = true,
                        CustomDrawer = _ => DrawCombinedSourcesConfig()
                    }));

            // The progress modifier and on-proc lists are hidden with Browsable = false, but they
            // can still be edited. The custom drawer on the activation entry ignores its argument
            // and draws all three lists from the static entry fields.
            _progressModifierSourcesConfig = BindSynced(
                _mainConfig,
                configSync,
                ConfigSectionSources,
                "Technique Progress Modifier Sources",
                BuildDefaultProgressModifierSourcesConfig(),
                new ConfigDescription(
                    "Configure sources that modify the number of successful hits required to ready Warrior Techniques.",
                    null,
                    new ConfigurationManagerAttributes
                    {
                        Browsable = false
                    }));

            // The default text comes from BuildDefaultOnProcStatusEffectSourcesConfig. That same
            // text is what Restore All Defaults writes back and what the editor compares rows
            // against to mark them default, modified or custom.
            _onProcStatusEffectSourcesConfig = BindSynced(
                _mainConfig,
                configSync,
                ConfigSectionSources,
                "Technique On-Proc Status Effect Sources",
                BuildDefaultOnProcStatusEffectSourcesConfig(),
                new ConfigDescription(
                    "Configure sources that apply additional status effects when Warrior Techniques proc.",
                    null,
                    new ConfigurationManagerAttributes
                    {
                        Browsable = false
                    }));


            // =========================
            // UI
            // =========================
            _enableCustomUi = BindSynced(
                _mainConfig,
                configSync,
                ConfigSectionUI,
                "Enable Custom UI",
                true,
                "Enable the custom Warrior Technique UI.",
                false);

            // Like the enable switch above, the position and the other UI values pass false so
            // that ServerSync leaves them client-local. Their getters repeat these defaults for
            // use before Initialize has bound them.
            _uiPosX = BindSynced(
                _mainConfig,
                configSync,
                ConfigSectionUI,
                "UI Position X",
                330f,
                "Horizontal position of the Warrior Technique UI.",
                false);

            _uiPosY = BindSynced(
                _mainConfig,
                configSync,
                ConfigSectionUI,
                "UI Position Y",
                180f,
                "Vertical position of the Warrior Technique UI.",
                false);

            _uiIconScale = BindSynced(
                _mainConfig,
                configSync,
                ConfigSectionUI,
                "UI Icon Scale",
                1.5f,
                "Scale of the Warrior Technique icon.",
                false);

            _uiTextOffsetX = BindSynced(
                _mainConfig,
                configSync,
                ConfigSectionUI,
                "UI Text Offset X",
                0f,
                "Horizontal offset of the Warrior Technique progress text.",
                false);

            _uiTextOffsetY = BindSynced(
                _mainConfig,
                configSync,
                ConfigSectionUI,
                "UI Text Offset Y",
                -49f,
                "Vertical offset of the Warrior Technique progress text.",
                false);

            // No range is attached to this entry. GetUiTextFontSize clamps the value to 1..128
            // when it is read, so the stored number itself may lie outside that range.
            _uiTextFontSize = BindSynced(
                _mainConfig,
                configSync,
                ConfigSectionUI,
                "UI Text Font Size",
                11,
                "Font size of the Warrior Technique progress text.",
                false);

            // The colour is stored as text. This class neither parses nor checks it and returns it
            // as stored.
            _uiTextColor = BindSynced(
                _mainConfig,
                configSync,
                ConfigSectionUI,
                "UI Text Color",
                "#FFFFFF",
                "Color of the Warrior Technique progress text.",
                false);

            // Only General and Sources entries are hooked, because UI values are read live and
            // need no rebuild. Every hooked change rebuilds all four lists and raises
            // DefinitionsChanged, even when only one list's source text changed.
            _enableWarriorTechniqueSystem.SettingChanged += (_, _) => RebuildDefinitionsFromConfig();
            _executionBaseMaxProgress.SettingChanged += (_, _) => RebuildDefinitionsFromConfig();
            _disciplineBaseMaxProgress.SettingChanged += (_, _) => RebuildDefinitionsFromConfig();
            _suppressionBaseMaxProgress.SettingChanged += (_, _) => RebuildDefinitionsFromConfig();
            _enableTechniqueFx.SettingChanged += (_, _) => RebuildDefinitionsFromConfig();
            _activationSourcesConfig.SettingChanged += (_, _) => RebuildDefinitionsFromConfig();
            _progressModifierSourcesConfig.SettingChanged += (_, _) => RebuildDefinitionsFromConfig();
            _onProcStatusEffectSourcesConfig.SettingChanged += (_, _) => RebuildDefinitionsFromConfig();

            // The first rebuild fills the lists before _initialized is set. A DefinitionsChanged
            // handler that runs now gets false from IsInitialized and from the Is*Enabled checks.
            RebuildDefinitionsFromConfig();

            _initialized = true;
            Log("WarriorTechniqueSystemConfigs initialized.");
        }

        public static bool IsInitialized()
        {
            return _initialized;
        }

        public static bool IsSystemEnabled()
        {
            // This checks the flag and the entry together, so a caller before Initialize gets
            // false instead of a null dereference.
            return _initialized && _enableWarriorTechniqueSystem != null && _enableWarriorTechniqueSystem.Value;
        }

        public static bool IsTechniqueFxEnabled()
        {
            return _initialized && _enableTechniqueFx != null && _enableTechniqueFx.Value;
        }

        public static bool IsCustomUiEnabled()
        {
            return _initialized && _enableCustomUi != null && _enableCustomUi.Value;
        }

        public static float GetUiPosX()
        {
            // If the entry is not bound yet, this returns the same default that Initialize binds.
            return _uiPosX?.Value ?? 330f;
        }

        public static float GetUiPosY()
        {
            return _uiPosY?.Value ?? 180f;
        }

        public static float GetUiIconScale()
        {
            return _uiIconScale?.Value ?? 1.5f;
        }

        public static float GetUiTextOffsetX()
        {
            return _uiTextOffsetX?.Value ?? 0f;
        }

        public static float GetUiTextOffsetY()
        {
            return _uiTextOffsetY?.Value ?? -49f;
        }

        public static int GetUiTextFontSize()
        {
            // For example, a stored 200 reads as 128 and a stored 0 reads as 1. Before binding,
            // the value is 11.
            return Mathf.Clamp(_uiTextFontSize?.Value ?? 11, 1, 128);
        }

        public static string GetUiTextColor()
        {
            return _uiTextColor?.Value ?? "#FFFFFF";
        }

        /// <summary>
        /// This returns the shared list itself, typed as read-only. Its contents are replaced on
        /// every rebuild.
        /// </summary>
        public static IReadOnlyList<WarriorTechniqueSystemConfigs.WarriorTechniqueDef> GetTechniqueDefs()
        {
            return TechniqueDefs;
        }

        public static IReadOnlyList<WarriorTechniqueSystemConfigs.WarriorTechniqueActivationSourceDef> GetActivationSourceDefs()
        {
            return ActivationSourceDefs;
        }

        public static IReadOnlyList<WarriorTechniqueSystemConfigs.WarriorTechniqueProgressModifierSourceDef> GetProgressModifierSourceDefs()
        {
            return ProgressModifierSourceDefs;
        }

        public static IReadOnlyList<WarriorTechniqueSystemConfigs.WarriorTechniqueOnProcStatusEffectSourceDef> GetOnProcStatusEffectSourceDefs()
        {
            return OnProcStatusEffectSourceDefs;
        }

        /// <summary>
        /// This scans the three built definitions in order. It returns null before the first
        /// rebuild, or for None and Any, since BuildTechniqueDefinitions adds only Execution,
        /// Discipline and Suppression.
        /// </summary>
        public static WarriorTechniqueSystemConfigs.WarriorTechniqueDef GetTechniqueDef(WarriorTechniqueType techniqueType)
        {
            for (int i = 0; i < TechniqueDefs.Count; i++)
            {
                WarriorTechniqueSystemConfigs.WarriorTechniqueDef def = TechniqueDefs[i];
                if (def != null && def.TechniqueType == techniqueType)
                {
                    return def;
                }
            }

            return null;
        }

        /// <summary>
        /// The method first clears all four lists, so a line removed from the config disappears
        /// from them. Each source list then goes through two steps: it is parsed into a temporary
        /// list, and that list is filtered for duplicates into the shared list. The shared lists
        /// therefore hold only valid, unique entries in config order. A null entry value parses to
        /// no entries.
        /// </summary>
        private static void RebuildDefinitionsFromConfig()
        {
            TechniqueDefs.Clear();
            ActivationSourceDefs.Clear();
            ProgressModifierSourceDefs.Clear();
            OnProcStatusEffectSourceDefs.Clear();

            BuildTechniqueDefinitions(TechniqueDefs);

            List<WarriorTechniqueSystemConfigs.WarriorTechniqueActivationSourceDef> parsedActivationSourceDefs = new List<WarriorTechniqueSystemConfigs.WarriorTechniqueActivationSourceDef>();
            ParseActivationSourcesConfig(_activationSourcesConfig?.Value, parsedActivationSourceDefs);
            // Parsing and the duplicate filter are kept separate, so the filter only sees lines
            // that already passed every parse check. A malformed line can never take a key ahead
            // of a valid later line.
            AddActivationSourcesWithDuplicateProtection(parsedActivationSourceDefs, ActivationSourceDefs);

            List<WarriorTechniqueSystemConfigs.WarriorTechniqueProgressModifierSourceDef> parsedProgressModifierSourceDefs = new List<WarriorTechniqueSystemConfigs.WarriorTechniqueProgressModifierSourceDef>();
            ParseProgressModifierSourcesConfig(_progressModifierSourcesConfig?.Value, parsedProgressModifierSourceDefs);
            AddProgressModifierSourcesWithDuplicateProtection(parsedProgressModifierSourceDefs, ProgressModifierSourceDefs);

            List<WarriorTechniqueSystemConfigs.WarriorTechniqueOnProcStatusEffectSourceDef> parsedOnProcSourceDefs = new List<WarriorTechniqueSystemConfigs.WarriorTechniqueOnProcStatusEffectSourceDef>();
            ParseOnProcStatusEffectSourcesConfig(_onProcStatusEffectSourcesConfig?.Value, parsedOnProcSourceDefs);
            AddOnProcSourcesWithDuplicateProtection(parsedOnProcSourceDefs, OnProcStatusEffectSourceDefs);

            Log("Definitions rebuilt. " +
                $"Techniques={TechniqueDefs.Count}, " +
                $"ActivationSources={ActivationSourceDefs.Count}, " +
                $"ProgressModifierSources={ProgressModifierSourceDefs.Count}, " +
                $"OnProcStatusEffectSources={OnProcStatusEffectSourceDefs.Count}.");

            // The event is raised last, so handlers always see complete lists.
            DefinitionsChanged?.Invoke();
        }

        /// <summary>
        /// This adds Execution, Discipline and Suppression in that order, each with its own base
        /// value. Before binding, the fallback 12 matches the bound default, and ClampProgress
        /// keeps every base within 1..999.
        /// </summary>
        private static void BuildTechniqueDefinitions(List<WarriorTechniqueSystemConfigs.WarriorTechniqueDef> output)
        {
            if (output == null)
            {
                return;
            }

            output.Add(new WarriorTechniqueSystemConfigs.WarriorTechniqueDef
            {
                TechniqueType = WarriorTechniqueType.Execution,
                OwnerNameKey = ExecutionTechniqueOwnerNameKey,
                TechniqueNameKey = ExecutionTechniqueNameKey,
                IconAssetName = ExecutionIconAssetName,
                ReadyIconAssetName = ExecutionReadyIconAssetName,
                BaseMaxProgress = ClampProgress(_executionBaseMaxProgress?.Value ?? 12)
            });

            output.Add(new WarriorTechniqueSystemConfigs.WarriorTechniqueDef
            {
                TechniqueType = WarriorTechniqueType.Discipline,
                OwnerNameKey = DisciplineTechniqueOwnerNameKey,
                TechniqueNameKey = DisciplineTechniqueNameKey,
                IconAssetName = DisciplineIconAssetName,
                ReadyIconAssetName = DisciplineReadyIconAssetName,
                BaseMaxProgress = ClampProgress(_disciplineBaseMaxProgress?.Value ?? 12)
            });

            output.Add(new WarriorTechniqueSystemConfigs.WarriorTechniqueDef
            {
                TechniqueType = WarriorTechniqueType.Suppression,
                OwnerNameKey = SuppressionTechniqueOwnerNameKey,
                TechniqueNameKey = SuppressionTechniqueNameKey,
                IconAssetName = SuppressionIconAssetName,
                ReadyIconAssetName = SuppressionReadyIconAssetName,
                BaseMaxProgress = ClampProgress(_suppressionBaseMaxProgress?.Value ?? 12)
            });
        }

        /// <summary>
        /// The default text is also the editor's reference list. A row that matches one of these
        /// lines by source type, source name and technique counts as a default row. Lines starting
        /// with '#' are comments that both parsers skip.
        /// </summary>
        private static string BuildDefaultActivationSourcesConfig()
        {
            return string.Join("\n", new[]
            {
                "# Format: DisplayName|SourceType|SourceName|TechniqueType",
                "# SourceType: StatusEffect or Item",
                "# TechniqueType: Execution, Discipline, Suppression",
                "Silent Thorn Armor|StatusEffect|SE_SilentThornArmor_DO|Execution",
                "Bog Cultist Armor|StatusEffect|SE_BogCultistArmor_DO|Execution",
                "Snow Talon Armor|StatusEffect|SE_SnowTalonArmor_DO|Execution",
                "Nocturne Blade Armor|StatusEffect|SE_NocturneBladeArmor_DO|Execution",
                "Fallen Oni Armor|StatusEffect|SE_OniArmor_DO|Execution",
                "Legionary|StatusEffect|SE_LegionaryArmor_DO|Discipline",
                "Captain Armor|StatusEffect|SE_CaptainArmor_DO|Discipline",
                "Emir Armor|StatusEffect|SE_EmirArmor_DO|Discipline",
                "Shogun Armor|StatusEffect|SE_ShogunArmor_DO|Discipline",
                "Crusader Armor|StatusEffect|SE_CrusaderArmor_DO|Suppression",
                "Wukong Armor|StatusEffect|SE_WukongArmor_DO|Suppression",
                "Black Juggernaut Armor|StatusEffect|SE_BlackJuggernautArmor_DO|Suppression",
                "Charred Warlord Armor|StatusEffect|SE_CharredWarlordArmor_DO|Suppression"
            });
        }

        /// <summary>
        /// Each default modifier line lowers its technique by 2. The example line stays a '#'
        /// comment and is never parsed.
        /// </summary>
        private static string BuildDefaultProgressModifierSourcesConfig()
        {
            return string.Join("\n", new[]
            {
                "# Format: DisplayName|SourceType|SourceName|TechniqueType|MaxProgressModifier",
                "# Negative values reduce required hits; positive values increase them",
                "# Example: Warrior Charm|Item|WarriorCharm_DO|Execution|-1",
                "Crusader Belt|Item|ArmorCrusaderBelt_DO|Suppression|-2",
                "Captain Belt|Item|ArmorCaptainBelt_DO|Discipline|-2",
                "Bog Cultist Belt|Item|ArmorBogCultistBelt_DO|Execution|-2"
            });
        }

        /// <summary>
        /// There is one default on-proc line, and it triggers on Any technique. The header lines
        /// are comments and are skipped.
        /// </summary>
        private static string BuildDefaultOnProcStatusEffectSourcesConfig()
        {
            return string.Join("\n", new[]
            {
                "# Format: DisplayName|SourceType|SourceName|TriggerTechnique|StatusEffectName",
                "# TriggerTechnique: Any, Execution, Discipline, Suppression",
                "# Example: Warrior Trinket|Item|WarriorTrinket_DO|Any|SE_WarriorTrinket_DO",
                "Crusader Trinket|Item|ArmorCrusaderTrinket_DO|Any|SE_CrusaderTrinket_DO"
            });
        }

        /// <summary>
        /// The text is split on both CR and LF with empty pieces removed, so CRLF, LF and blank
        /// lines all work. Each line is trimmed, skipped if it is a comment, and split on '|';
        /// fields after the fourth are ignored. For example, "Crusader
        /// Armor|StatusEffect|SE_CrusaderArmor_DO|Suppression" becomes one def, while
        /// "Test|StatusEffect||Execution" is skipped for its blank source name.
        /// </summary>
        private static void ParseActivationSourcesConfig(string raw, List<WarriorTechniqueSystemConfigs.WarriorTechniqueActivationSourceDef> output)
        {
            if (output == null || string.IsNullOrWhiteSpace(raw))
            {
                return;
            }

            string[] lines = raw.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i]?.Trim() ?? string.Empty;
                if (ShouldSkipConfigLine(line))
                {
                    continue;
                }

                string[] parts = line.Split('|');
                // This requires at least four fields. For example, "A|StatusEffect|SE_X" gives
                // three parts and is skipped, while a fifth field is accepted and ignored.
                if (parts.Length < 4)
                {
                    Log($"Skipped invalid activation source line. Expected 4 fields, got {parts.Length}: {line}");
                    continue;
                }

                string displayName = parts[0].Trim();
                string sourceTypeRaw = parts[1].Trim();
                string sourceName = parts[2].Trim();
                string techniqueRaw = parts[3].Trim();

                // The checks run in this order, and the first failure ends the line, so only the
                // first problem on a line is logged.
                if (!TryParseSourceType(sourceTypeRaw, out WarriorTechniqueSourceType sourceType, line))
                {
                    continue;
                }

                if (!TryParseConcreteTechniqueType(techniqueRaw, out WarriorTechniqueType techniqueType, line))
                {
                    continue;
                }

                if (string.IsNullOrWhiteSpace(sourceName))
                {
                    Log($"Skipped activation source with empty SourceName: {line}");
                    continue;
                }

                output.Add(new WarriorTechniqueSystemConfigs.WarriorTechniqueActivationSourceDef
                {
                    DisplayName = displayName,
                    SourceType = sourceType,
                    SourceName = sourceName,
                    TechniqueType = techniqueType
                });
            }
        }

        /// <summary>
        /// This works like the activation parser but needs five fields. A line is kept only if its
        /// source type and technique parse, its source name is non-blank, and its modifier is a
        /// non-zero whole number.
        /// </summary>
        private static void ParseProgressModifierSourcesConfig(string raw, List<WarriorTechniqueSystemConfigs.WarriorTechniqueProgressModifierSourceDef> output)
        {
            if (output == null || string.IsNullOrWhiteSpace(raw))
            {
                return;
            }

            string[] lines = raw.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i]?.Trim() ?? string.Empty;
                if (ShouldSkipConfigLine(line))
                {
                    continue;
                }

                string[] parts = line.Split('|');
                if (parts.Length < 5)
                {
                    Log($"Skipped invalid progress modifier source line. Expected 5 fields, got {parts.Length}: {line}");
                    continue;
                }

                string displayName = parts[0].Trim();
                string sourceTypeRaw = parts[1].Trim();
                string sourceName = parts[2].Trim();
                string techniqueRaw = parts[3].Trim();
                string modifierRaw = parts[4].Trim();

                if (!TryParseSourceType(sourceTypeRaw, out WarriorTechniqueSourceType sourceType, line))
                {
                    continue;
                }

                if (!TryParseConcreteTechniqueType(techniqueRaw, out WarriorTechniqueType techniqueType, line))
                {
                    continue;
                }

                if (string.IsNullOrWhiteSpace(sourceName))
                {
                    Log($"Skipped progress modifier source with empty SourceName: {line}");
                    continue;
                }

                // Text that does not parse falls back to 0. So "-2" gives -2, while "-2.5", "two"
                // or an empty field become 0 and are skipped below, along with a literal 0.
                int maxProgressModifier = ParseIntFlexible(modifierRaw, 0);
                if (maxProgressModifier == 0)
                {
                    Log($"Skipped progress modifier source with 0 modifier: {line}");
                    continue;
                }

                output.Add(new WarriorTechniqueSystemConfigs.WarriorTechniqueProgressModifierSourceDef
                {
                    DisplayName = displayName,
                    SourceType = sourceType,
                    SourceName = sourceName,
                    TechniqueType = techniqueType,
                    MaxProgressModifier = maxProgressModifier
                });
            }
        }

        /// <summary>
        /// This works like the other parsers with five fields. The fourth field is the trigger
        /// technique, and Any is allowed there. Both the source name and the status effect name
        /// must be non-blank for the line to be kept.
        /// </summary>
        private static void ParseOnProcStatusEffectSourcesConfig(string raw, List<WarriorTechniqueSystemConfigs.WarriorTechniqueOnProcStatusEffectSourceDef> output)
        {
            if (output == null || string.IsNullOrWhiteSpace(raw))
            {
                return;
            }

            string[] lines = raw.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i]?.Trim() ?? string.Empty;
                if (ShouldSkipConfigLine(line))
                {
                    continue;
                }

                string[] parts = line.Split('|');
                if (parts.Length < 5)
                {
                    Log($"Skipped invalid on-proc status effect source line. Expected 5 fields, got {parts.Length}: {line}");
                    continue;
                }

                string displayName = parts[0].Trim();
                string sourceTypeRaw = parts[1].Trim();
                string sourceName = parts[2].Trim();
                string triggerRaw = parts[3].Trim();
                string statusEffectName = parts[4].Trim();

                if (!TryParseSourceType(sourceTypeRaw, out WarriorTechniqueSourceType sourceType, line))
                {
                    continue;
                }

                // Unlike the other two lists, Any is accepted here, so one line can react to every
                // technique.
                if (!TryParseTriggerTechniqueType(triggerRaw, out WarriorTechniqueType triggerTechniqueType, line))
                {
                    continue;
                }

                if (string.IsNullOrWhiteSpace(sourceName))
                {
                    Log($"Skipped on-proc source with empty SourceName: {line}");
                    continue;
                }

                if (string.IsNullOrWhiteSpace(statusEffectName))
                {
                    Log($"Skipped on-proc source with empty StatusEffectName: {line}");
                    continue;
                }

                output.Add(new WarriorTechniqueSystemConfigs.WarriorTechniqueOnProcStatusEffectSourceDef
                {
                    DisplayName = displayName,
                    SourceType = sourceType,
                    SourceName = sourceName,
                    TriggerTechnique = triggerTechniqueType,
                    StatusEffectName = statusEffectName
                });
            }
        }

        /// <summary>
        /// The key is SourceType:SourceName:TechniqueType compared ordinally, so the first line
        /// wins and later repeats are dropped. One source can still activate two different
        /// techniques through two lines. Names that differ only in case count as different sources,
        /// and the display name plays no part in the key.
        /// </summary>
        private static void AddActivationSourcesWithDuplicateProtection(List<WarriorTechniqueSystemConfigs.WarriorTechniqueActivationSourceDef> input, List<WarriorTechniqueSystemConfigs.WarriorTechniqueActivationSourceDef> output)
        {
            if (input == null || output == null)
            {
                return;
            }

            HashSet<string> seen = new HashSet<string>(StringComparer.Ordinal);
            for (int i = 0; i < input.Count; i++)
            {
                WarriorTechniqueSystemConfigs.WarriorTechniqueActivationSourceDef def = input[i];
                if (def == null || string.IsNullOrWhiteSpace(def.SourceName))
                {
                    continue;
                }

                // For example, the default Oni line gives the key
                // "StatusEffect:SE_OniArmor_DO:Execution", assuming the source enum names the type
                // StatusEffect.
                string key = def.SourceType + ":" + def.SourceName + ":" + def.TechniqueType;
                if (!seen.Add(key))
                {
                    Log($"Skipped duplicate activation source '{key}'.");
                    continue;
                }

                output.Add(def);
            }
        }

        /// <summary>
        /// The modifier value is not part of the key. A second line for the same source and
        /// technique is dropped even when its number differs, so -2 followed by -3 for one item
        /// keeps only -2.
        /// </summary>
        private static void AddProgressModifierSourcesWithDuplicateProtection(List<WarriorTechniqueSystemConfigs.WarriorTechniqueProgressModifierSourceDef> input, List<WarriorTechniqueSystemConfigs.WarriorTechniqueProgressModifierSourceDef> output)
        {
            if (input == null || output == null)
            {
                return;
            }

            HashSet<string> seen = new HashSet<string>(StringComparer.Ordinal);
            for (int i = 0; i < input.Count; i++)
            {
                WarriorTechniqueSystemConfigs.WarriorTechniqueProgressModifierSourceDef def = input[i];
                if (def == null || string.IsNullOrWhiteSpace(def.SourceName))
                {
                    continue;
                }

                string key = def.SourceType + ":" + def.SourceName + ":" + def.TechniqueType;
                if (!seen.Add(key))
                {
                    Log($"Skipped duplicate progress modifier source '{key}'.");
                    continue;
                }

                output.Add(def);
            }
        }

        /// <summary>
        /// The key includes StatusEffectName, so one source may apply several different effects on
        /// its own lines. The same trigger with the same effect listed twice is kept only once.
        /// </summary>
        private static void AddOnProcSourcesWithDuplicateProtection(List<WarriorTechniqueSystemConfigs.WarriorTechniqueOnProcStatusEffectSourceDef> input, List<WarriorTechniqueSystemConfigs.WarriorTechniqueOnProcStatusEffectSourceDef> output)
        {
            if (input == null || output == null)
            {
                return;
            }

            HashSet<string> seen = new HashSet<string>(StringComparer.Ordinal);
            for (int i = 0; i < input.Count; i++)
            {
                WarriorTechniqueSystemConfigs.WarriorTechniqueOnProcStatusEffectSourceDef def = input[i];
                if (def == null || string.IsNullOrWhiteSpace(def.SourceName) || string.IsNullOrWhiteSpace(def.StatusEffectName))
                {
                    continue;
                }

                string key = def.SourceType + ":" + def.SourceName + ":" + def.TriggerTechnique + ":" + def.StatusEffectName;
                if (!seen.Add(key))
                {
                    Log($"Skipped duplicate on-proc source '{key}'.");
                    continue;
                }

                output.Add(def);
            }
        }

        /// <summary>
        /// The caller is expected to pass a trimmed line. Because callers trim first, a line with
        /// spaces before '#' still counts as a comment. A '#' in the middle of a line does not
        /// start a comment.
        /// </summary>
        private static bool ShouldSkipConfigLine(string line)
        {
            if (string.IsNullOrWhiteSpace(line))
            {
                return true;
            }

            return line.StartsWith("#", StringComparison.Ordinal);
        }

        /// <summary>
        /// Names are matched ignoring case, so "statuseffect" and "status" are compared without
        /// regard to letter case. On failure the line is logged and the caller skips it.
        /// </summary>
        private static bool TryParseSourceType(string raw, out WarriorTechniqueSourceType sourceType, string fullLine)
        {
            if (Enum.TryParse(raw, true, out sourceType))
            {
                return true;
            }

            Log($"Skipped line with invalid SourceType '{raw}'. Use StatusEffect or Item. Line: {fullLine}");
            return false;
        }

        /// <summary>
        /// This rejects None and Any, because activation and modifier lines must name one specific
        /// technique. On failure the out value is reset to None, whatever the enum parse produced.
        /// </summary>
        private static bool TryParseConcreteTechniqueType(string raw, out WarriorTechniqueType techniqueType, string fullLine)
        {
            if (Enum.TryParse(raw, true, out techniqueType) && techniqueType != WarriorTechniqueType.None && techniqueType != WarriorTechniqueType.Any)
            {
                return true;
            }

            techniqueType = WarriorTechniqueType.None;
            Log($"Skipped line with invalid TechniqueType '{raw}'. Use Execution or Discipline. Line: {fullLine}");
            return false;
        }

        /// <summary>
        /// This rejects only None, so Any and every concrete technique pass. On failure the out
        /// value is reset to None.
        /// </summary>
        private static bool TryParseTriggerTechniqueType(string raw, out WarriorTechniqueType techniqueType, string fullLine)
        {
            if (Enum.TryParse(raw, true, out techniqueType) && techniqueType != WarriorTechniqueType.None)
            {
                return true;
            }

            techniqueType = WarriorTechniqueType.None;
            Log($"Skipped line with invalid TriggerTechnique '{raw}'. Use Any, Execution, or Discipline. Line: {fullLine}");
            return false;
        }

        /// <summary>
        /// The text is parsed with the invariant culture and NumberStyles.Integer, which allows a
        /// leading sign. So "+3" gives 3, "-02" gives -2, and "3.5", "1,000" or blank text give the
        /// fallback. The result does not depend on the player's locale.
        /// </summary>
        private static int ParseIntFlexible(string raw, int fallback)
        {
            if (string.IsNullOrWhiteSpace(raw))
            {
                return fallback;
            }

            int value;
            if (int.TryParse(raw.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
            {
                return value;
            }

            return fallback;
        }

        private static float ParseFloatFlexible(string raw, float fallback)
        {
            if (string.IsNullOrWhiteSpace(raw))
            {
                return fallback;
            }

            float value;
            if (float.TryParse(raw.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                return value;
            }

            return fallback;
        }

        /// <summary>
        /// This shares the bounds with the AcceptableValueRange on the base entries, so a value
        /// that skipped the entry's own range check is still bounded here.
        /// </summary>
        private static int ClampProgress(int value)
        {
            return Mathf.Clamp(value, MinProgressRequirement, MaxProgressRequirement);
        }

        /// <summary>
        /// The configuration manager calls this on every IMGUI pass while it paints the activation
        /// entry. It draws the three lists one below another inside one box and reads each entry
        /// from the static fields rather than from the drawer argument.
        /// </summary>
        private static void DrawCombinedSourcesConfig()
        {
            GUILayout.BeginVertical("box");

            GUILayout.Label("Warrior Technique Sources", new GUIStyle(GUI.skin.label)
            {
                fontStyle = FontStyle.Bold
            });

            GUILayout.Space(4f);

            DrawActivationSourcesConfig(_activationSourcesConfig, BuildDefaultActivationSourcesConfig());

            GUILayout.Space(6f);

            DrawProgressModifierSourcesConfig(_progressModifierSourcesConfig, BuildDefaultProgressModifierSourcesConfig());

            GUILayout.Space(6f);

            DrawOnProcSourcesConfig(_onProcStatusEffectSourcesConfig, BuildDefaultOnProcStatusEffectSourcesConfig());

            GUILayout.EndVertical();
        }

        /// <summary>
        /// This is an immediate-mode editor. On every pass the rows are parsed from the stored
        /// string, edited in place, and written back through entry.BoxedValue only when something
        /// changed. Apart from the expanded-row set, the config string is the only state. Rows are
        /// compared with the default text by key to tell default, modified and custom rows apart.
        /// </summary>
        private static void DrawActivationSourcesConfig(ConfigEntryBase entry, string defaultRaw)
        {
            List<WarriorTechniqueSystemConfigs.EditableActivationRow> rows = ParseEditableActivationRows(entry?.BoxedValue as string ?? string.Empty);
            Dictionary<string, WarriorTechniqueSystemConfigs.EditableActivationRow> defaults = BuildActivationRowsByKey(defaultRaw);

            bool changed = false;

            GUILayout.BeginVertical("box");
            GUILayout.BeginHorizontal();
            GUILayout.Label("Activation Sources");
            GUILayout.FlexibleSpace();

            // This writes the full default text, comments included, and clears all expanded state.
            // It then rebuilds the definitions at once, closes the horizontal and vertical groups
            // opened above, and returns before the row loop, so IMGUI Begin and End calls stay
            // paired.
            if (GUILayout.Button("Restore All Defaults", GUILayout.Width(150f)))
            {
                entry.BoxedValue = defaultRaw ?? string.Empty;
                ExpandedActivationRows.Clear();
                RebuildDefinitionsFromConfig();
                GUILayout.EndHorizontal();
                GUILayout.EndVertical();
                return;
            }

            GUILayout.EndHorizontal();

            for (int i = 0; i < rows.Count; i++)
            {
                WarriorTechniqueSystemConfigs.EditableActivationRow row = rows[i];
                // The key depends on position only. It names the row's slot in the list, not the
                // source it holds.
                string rowKey = "activation_" + i;
                bool expanded = ExpandedActivationRows.Contains(rowKey);

                // For example, changing only the display name of "Fallen Oni Armor" keeps its key,
                // so the row shows as a modified default with an R button. Changing its source
                // name changes the key, so the row shows as a custom row with no R button.
                string rowKeyValue = BuildActivationRowKey(row);
                bool hasDefault = defaults.TryGetValue(rowKeyValue, out WarriorTechniqueSystemConfigs.EditableActivationRow defaultRow);
                bool isModifiedDefaultRow = hasDefault && !EditableActivationRowsEqual(row, defaultRow);
                bool isCustomRow = !hasDefault;

                // If the display name is blank, the header shows the source name instead, so a row
                // is never headed by an empty label.
                string headerSourceName = string.IsNullOrWhiteSpace(row.DisplayName) ? row.SourceName : row.DisplayName;
                string baseHeader = headerSourceName + "  |  " + GetSourceTypeDisplayName(row.SourceTypeRaw) + "  |  " + NormalizeConcreteTechniqueRaw(row.TechniqueRaw);
                string header = ApplyRowHeaderColor(baseHeader, isCustomRow, isModifiedDefaultRow);

                GUILayout.BeginHorizontal("box");

                if (GUILayout.Button(expanded ? "▼" : "▶", GUILayout.Width(28f)))
                {
                    SetExpandedState(ExpandedActivationRows, rowKey, !expanded);
                }

                GUILayout.Label(header, new GUIStyle(GUI.skin.label) { richText = true });

                // The && short-circuits, so custom rows draw no R button at all. For a default
                // row, R copies every field of the matching default line back into this row.
                if (!isCustomRow && GUILayout.Button("R", GUILayout.Width(28f)))
                {
                    CopyActivationRow(defaultRow, row);
                    changed = true;
                }

                // Removing a row shifts later rows down, so i is decremented and the row that
                // moved into this index is drawn next. The horizontal group is closed before
                // continue to keep layout calls balanced.
                if (GUILayout.Button("X", GUILayout.Width(28f)))
                {
                    rows.RemoveAt(i);
                    ExpandedActivationRows.Remove(rowKey);
                    changed = true;
                    i--;
                    GUILayout.EndHorizontal();
                    continue;
                }

                GUILayout.EndHorizontal();

                if (expanded)
                {
                    GUILayout.BeginVertical("box");

                    // Each field helper returns true only on a real change. The |= operator
                    // collects the results, so one edited field is enough to save the whole list
                    // at the end of the pass.
                    changed |= DrawStringField("Display Name", ref row.DisplayName);
                    changed |= DrawSourceTypeField(ref row.SourceTypeRaw);
                    changed |= DrawStringField("Source Name", ref row.SourceName);
                    changed |= DrawConcreteTechniqueField(ref row.TechniqueRaw);

                    GUILayout.EndVertical();
                }
            }

            GUILayout.Space(4f);

            // New rows start with placeholder names and count as custom rows. The row is saved at
            // once, and the runtime parser accepts it like any other line, so the placeholder
            // source name stays active until it is edited.
            if (GUILayout.Button("+ Add Activation Source"))
            {
                rows.Add(new WarriorTechniqueSystemConfigs.EditableActivationRow
                {
                    DisplayName = "New Activation Source",
                    SourceTypeRaw = "StatusEffect",
                    SourceName = "SourceNameHere",
                    TechniqueRaw = "Execution"
                });

                changed = true;
            }

            GUILayout.EndVertical();

            if (changed)
            {
                // The value is rewritten in canonical form and comment lines are dropped. A row
                // with an empty source name is kept while it is edited; the runtime parser skips it.
                entry.BoxedValue = SerializeEditableActivationRows(rows);
            }
        }

        /// <summary>
        /// This is the same immediate-mode pattern as the activation editor, over five-field rows.
        /// The header shows the modifier with an explicit sign, and the modifier text is saved
        /// exactly as typed rather than normalized.
        /// </summary>
        private static void DrawProgressModifierSourcesConfig(ConfigEntryBase entry, string defaultRaw)
        {
            List<WarriorTechniqueSystemConfigs.EditableProgressModifierRow> rows = ParseEditableProgressModifierRows(entry?.BoxedValue as string ?? string.Empty);
            Dictionary<string, WarriorTechniqueSystemConfigs.EditableProgressModifierRow> defaults = BuildProgressModifierRowsByKey(defaultRaw);

            bool changed = false;

            GUILayout.BeginVertical("box");
            GUILayout.BeginHorizontal();
            GUILayout.Label("Progress Modifiers");
            GUILayout.FlexibleSpace();

            // As with activation sources, this restores the full default text and rebuilds the
            // definitions. It closes both open groups before returning, skipping the rows for this
            // pass.
            if (GUILayout.Button("Restore All Defaults", GUILayout.Width(150f)))
            {
                entry.BoxedValue = defaultRaw ?? string.Empty;
                ExpandedProgressModifierRows.Clear();
                RebuildDefinitionsFromConfig();
                GUILayout.EndHorizontal();
                GUILayout.EndVertical();
                return;
            }

            GUILayout.EndHorizontal();

            for (int i = 0; i < rows.Count; i++)
            {
                WarriorTechniqueSystemConfigs.EditableProgressModifierRow row = rows[i];
                string rowKey = "progress_" + i;
                bool expanded = ExpandedProgressModifierRows.Contains(rowKey);

                string rowKeyValue = BuildProgressModifierRowKey(row);
                bool hasDefault = defaults.TryGetValue(rowKeyValue, out WarriorTechniqueSystemConfigs.EditableProgressModifierRow defaultRow);
                bool isModifiedDefaultRow = hasDefault && !EditableProgressModifierRowsEqual(row, defaultRow);
                bool isCustomRow = !hasDefault;

                string headerSourceName = string.IsNullOrWhiteSpace(row.DisplayName) ? row.SourceName : row.DisplayName;
                // For example, "-2" shows as "-2", "3" as "+3", and "abc" or a blank field as "0",
                // which gives headers such as "+3 Required Hits".
                string modifierText = NormalizeSignedIntText(row.MaxProgressModifierRaw, "0");
                string baseHeader = headerSourceName
                                    + "  |  "
                                    + GetSourceTypeDisplayName(row.SourceTypeRaw)
                                    + "  |  "
                                    + NormalizeConcreteTechniqueRaw(row.TechniqueRaw)
                                    + "  |  "
                                    + modifierText
                                    + " Required Hits";

                string header = ApplyRowHeaderColor(baseHeader, isCustomRow, isModifiedDefaultRow);

                GUILayout.BeginHorizontal("box");

                if (GUILayout.Button(expanded ? "▼" : "▶", GUILayout.Width(28f)))
                {
                    SetExpandedState(ExpandedProgressModifierRows, rowKey, !expanded);
                }

                GUILayout.Label(header, new GUIStyle(GUI.skin.label) { richText = true });

                // This is present only for rows whose key matches a default line. It restores all
                // five fields, the modifier included.
                if (!isCustomRow && GUILayout.Button("R", GUILayout.Width(28f)))
                {
                    CopyProgressModifierRow(defaultRow, row);
                    changed = true;
                }

                // This mirrors the activation row removal: the row is dropped, its expanded key is
                // removed, the index steps back, and the open horizontal group is closed before
                // skipping ahead.
                if (GUILayout.Button("X", GUILayout.Width(28f)))
                {
                    rows.RemoveAt(i);
                    ExpandedProgressModifierRows.Remove(rowKey);
                    changed = true;
                    i--;
                    GUILayout.EndHorizontal();
                    continue;
                }

                GUILayout.EndHorizontal();

                if (expanded)
                {
                    GUILayout.BeginVertical("box");

                    changed |= DrawStringField("Display Name", ref row.DisplayName);
                    changed |= DrawSourceTypeField(ref row.SourceTypeRaw);
                    changed |= DrawStringField("Source Name", ref row.SourceName);
                    changed |= DrawConcreteTechniqueField(ref row.TechniqueRaw);
                    // The modifier is free text here. A row with "0" or unparseable text stays in the
                    // list and is skipped by the runtime parser.
                    changed |= DrawStringField("Progress Modifier", ref row.MaxProgressModifierRaw);

                    GUILayout.EndVertical();
                }
            }

            GUILayout.Space(4f);

            // The new row starts with -1 against Execution. Since -1 parses as non-zero, the
            // placeholder source is live at runtime as soon as it is saved.
            if (GUILayout.Button("+ Add Progress Modifier"))
            {
                rows.Add(new WarriorTechniqueSystemConfigs.EditableProgressModifierRow
                {
                    DisplayName = "New Progress Modifier",
                    SourceTypeRaw = "Item",
                    SourceName = "SourceNameHere",
                    TechniqueRaw = "Execution",
                    MaxProgressModifierRaw = "-1"
                });

                changed = true;
            }

            GUILayout.EndVertical();

            // Writing BoxedValue with a different string raises the entry's SettingChanged, which
            // runs RebuildDefinitionsFromConfig through the handler hooked in Initialize.
            if (changed)
            {
                entry.BoxedValue = SerializeEditableProgressModifierRows(rows);
            }
        }

        /// <summary>
        /// This is the same immediate-mode pattern for on-proc rows. The status effect name is part
        /// of the row key, so changing it turns a default row into a custom one rather than marking
        /// it modified.
        /// </summary>
        private static void DrawOnProcSourcesConfig(ConfigEntryBase entry, string defaultRaw)
        {
            List<WarriorTechniqueSystemConfigs.EditableOnProcRow> rows = ParseEditableOnProcRows(entry?.BoxedValue as string ?? string.Empty);
            Dictionary<string, WarriorTechniqueSystemConfigs.EditableOnProcRow> defaults = BuildOnProcRowsByKey(defaultRaw);

            bool changed = false;

            GUILayout.BeginVertical("box");
            GUILayout.BeginHorizontal();
            GUILayout.Label("On-Proc Effects");
            GUILayout.FlexibleSpace();

            if (GUILayout.Button("Restore All Defaults", GUILayout.Width(150f)))
            {
                entry.BoxedValue = defaultRaw ?? string.Empty;
                ExpandedOnProcRows.Clear();
                RebuildDefinitionsFromConfig();
                GUILayout.EndHorizontal();
                GUILayout.EndVertical();
                return;
            }

            GUILayout.EndHorizontal();

            for (int i = 0; i < rows.Count; i++)
            {
                WarriorTechniqueSystemConfigs.EditableOnProcRow row = rows[i];
                string rowKey = "onproc_" + i;
                bool expanded = ExpandedOnProcRows.Contains(rowKey);

                string rowKeyValue = BuildOnProcRowKey(row);
                bool hasDefault = defaults.TryGetValue(rowKeyValue, out WarriorTechniqueSystemConfigs.EditableOnProcRow defaultRow);
                bool isModifiedDefaultRow = hasDefault && !EditableOnProcRowsEqual(row, defaultRow);
                bool isCustomRow = !hasDefault;

                string headerSourceName = string.IsNullOrWhiteSpace(row.DisplayName) ? row.SourceName : row.DisplayName;
                // The trigger is shown after normalization, so unrecognized text displays as Any.
                // The status effect name is shown as stored.
                string baseHeader = headerSourceName
                                    + "  |  "
                                    + GetSourceTypeDisplayName(row.SourceTypeRaw)
                                    + "  |  "
                                    + NormalizeTriggerTechniqueRaw(row.TriggerTechniqueRaw)
                                    + "  |  "
                                    + row.StatusEffectName;

                string header = ApplyRowHeaderColor(baseHeader, isCustomRow, isModifiedDefaultRow);

                GUILayout.BeginHorizontal("box");

                if (GUILayout.Button(expanded ? "▼" : "▶", GUILayout.Width(28f)))
                {
                    SetExpandedState(ExpandedOnProcRows, rowKey, !expanded);
                }

                GUILayout.Label(header, new GUIStyle(GUI.skin.label) { richText = true });

                // R appears only when source type, source name, trigger and status effect together
                // match a default line. Since every key field already agrees, restoring can change
                // only the display name.
                if (!isCustomRow && GUILayout.Button("R", GUILayout.Width(28f)))
                {
                    CopyOnProcRow(defaultRow, row);
                    changed = true;
                }

                if (GUILayout.Button("X", GUILayout.Width(28f)))
                {
                    rows.RemoveAt(i);
                    ExpandedOnProcRows.Remove(rowKey);
                    changed = true;
                    i--;
                    GUILayout.EndHorizontal();
                    continue;
                }

                GUILayout.EndHorizontal();

                if (expanded)
                {
                    GUILayout.BeginVertical("box");

                    changed |= DrawStringField("Display Name", ref row.DisplayName);
                    changed |= DrawSourceTypeField(ref row.SourceTypeRaw);
                    changed |= DrawStringField("Source Name", ref row.SourceName);
                    changed |= DrawTriggerTechniqueField(ref row.TriggerTechniqueRaw);
                    changed |= DrawStringField("Status Effect", ref row.StatusEffectName);

                    GUILayout.EndVertical();
                }
            }

            GUILayout.Space(4f);

            // The new row triggers on Any, with placeholder source and effect names that the
            // runtime parser accepts as they are.
            if (GUILayout.Button("+ Add On-Proc Effect"))
            {
                rows.Add(new WarriorTechniqueSystemConfigs.EditableOnProcRow
                {
                    DisplayName = "New On-Proc Effect",
                    SourceTypeRaw = "Item",
                    SourceName = "SourceNameHere",
                    TriggerTechniqueRaw = "Any",
                    StatusEffectName = "SE_StatusEffectNameHere"
                });

                changed = true;
            }

            GUILayout.EndVertical();

            if (changed)
            {
                entry.BoxedValue = SerializeEditableOnProcRows(rows);
            }
        }

        /// <summary>
        /// This draws a fixed-width label and a text box, and writes back only when the text
        /// differs. Null and empty count as equal, so an unset field does not mark the row changed
        /// on every pass.
        /// </summary>
        private static bool DrawStringField(string label, ref string value)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label(label, GUILayout.Width(135f));

            string updated = GUILayout.TextField(value ?? string.Empty);

            GUILayout.EndHorizontal();

            if (string.Equals(updated, value ?? string.Empty, StringComparison.Ordinal))
            {
                return false;
            }

            value = updated;
            return true;
        }

        /// <summary>
        /// Any raw value that does not normalize to Item shows as Status Effect. Picking a button
        /// writes the canonical text "Item" or "StatusEffect", matching the order of
        /// SourceTypeDisplayOptions.
        /// </summary>
        private static bool DrawSourceTypeField(ref string raw)
        {
            int currentIndex = IsItemSourceTypeRaw(raw) ? 1 : 0;
            GUILayout.BeginHorizontal();
            GUILayout.Label("Source Type", GUILayout.Width(135f));
            int selected = GUILayout.SelectionGrid(currentIndex, SourceTypeDisplayOptions, 2);
            GUILayout.EndHorizontal();

            if (selected == currentIndex)
            {
                return false;
            }

            raw = selected == 1 ? "Item" : "StatusEffect";
            return true;
        }

        /// <summary>
        /// Unrecognized text shows as Execution at index 0. Picking a button writes the exact label
        /// text, so the stored value always matches a name the runtime parser checks for.
        /// </summary>
        private static bool DrawConcreteTechniqueField(ref string raw)
        {
            string normalized = NormalizeConcreteTechniqueRaw(raw);
            int currentIndex = normalized == "Discipline" ? 1 : normalized == "Suppression" ? 2 : 0;
            GUILayout.BeginHorizontal();
            GUILayout.Label("Technique", GUILayout.Width(135f));
            int selected = GUILayout.SelectionGrid(currentIndex, TechniqueDisplayOptions, 3);
            GUILayout.EndHorizontal();

            if (selected == currentIndex)
            {
                return false;
            }

            raw = selected == 2 ? "Suppression" : selected == 1 ? "Discipline" : "Execution";
            return true;
        }

        /// <summary>
        /// The indexes follow TriggerTechniqueDisplayOptions: 0 is Any, 1 is Execution, 2 is
        /// Discipline and 3 is Suppression. Unrecognized text shows as Any.
        /// </summary>
        private static bool DrawTriggerTechniqueField(ref string raw)
        {
            string normalized = NormalizeTriggerTechniqueRaw(raw);
            int currentIndex = normalized == "Execution" ? 1 : normalized == "Discipline" ? 2 : normalized == "Suppression" ? 3 : 0;
            GUILayout.BeginHorizontal();
            GUILayout.Label("Trigger Technique", GUILayout.Width(135f));
            int selected = GUILayout.SelectionGrid(currentIndex, TriggerTechniqueDisplayOptions, 4);
            GUILayout.EndHorizontal();

            if (selected == currentIndex)
            {
                return false;
            }

            raw = selected == 3 ? "Suppression" : selected == 2 ? "Discipline" : selected == 1 ? "Execution" : "Any";
            return true;
        }

        /// <summary>
        /// This adds or removes a row key, ignoring a null set or blank key. Removing a key that is
        /// not present has no effect.
        /// </summary>
        private static void SetExpandedState(HashSet<string> set, string key, bool expanded)
        {
            if (set == null || string.IsNullOrWhiteSpace(key))
            {
                return;
            }

            if (expanded)
            {
                set.Add(key);
                return;
            }

            set.Remove(key);
        }

        /// <summary>
        /// This wraps the header in a rich-text colour tag. The custom check comes first, so a row
        /// is never coloured as both, and unchanged default rows keep the plain label colour. The
        /// labels that draw the header enable richText, so the tags are not shown as text.
        /// </summary>
        private static string ApplyRowHeaderColor(string header, bool isCustomRow, bool isModifiedRow)
        {
            if (isCustomRow)
            {
                return "<color=#86D9FF>" + header + "</color>";
            }

            if (isModifiedRow)
            {
                return "<color=#FFD37A>" + header + "</color>";
            }

            return header;
        }

        /// <summary>
        /// This gives the header text for a source type. Anything that does not normalize to Item
        /// is shown as Status Effect.
        /// </summary>
        private static string GetSourceTypeDisplayName(string raw)
        {
            if (IsItemSourceTypeRaw(raw))
            {
                return "Item";
            }

            return "Status Effect";
        }

        private static bool IsItemSourceTypeRaw(string raw)
        {
            return string.Equals(NormalizeSourceTypeRaw(raw), "Item", StringComparison.Ordinal);
        }

        /// <summary>
        /// Spaces, underscores and hyphens are removed before comparing, ignoring case. For
        /// example, "item", " Item " and "item-stat" become "Item", while "status_effect", blank
        /// text or any unknown word becomes "StatusEffect".
        /// </summary>
        private static string NormalizeSourceTypeRaw(string raw)
        {
            if (string.IsNullOrWhiteSpace(raw))
            {
                return "StatusEffect";
            }

            string trimmed = raw.Trim().Replace(" ", string.Empty).Replace("_", string.Empty).Replace("-", string.Empty);
            if (string.Equals(trimmed, "Item", StringComparison.OrdinalIgnoreCase) || string.Equals(trimmed, "ItemStat", StringComparison.OrdinalIgnoreCase))
            {
                return "Item";
            }

            return "StatusEffect";
        }

        /// <summary>
        /// Anything other than Discipline or Suppression, including blank or misspelled text, maps
        /// to Execution. For example, "discipline " gives "Discipline" and "Axe" gives "Execution".
        /// Because the editor parses through this, an edit that saves the list rewrites such a line
        /// as Execution.
        /// </summary>
        private static string NormalizeConcreteTechniqueRaw(string raw)
        {
            if (string.Equals(raw?.Trim(), "Discipline", StringComparison.OrdinalIgnoreCase))
            {
                return "Discipline";
            }

            if (string.Equals(raw?.Trim(), "Suppression", StringComparison.OrdinalIgnoreCase))
            {
                return "Suppression";
            }

            return "Execution";
        }

        /// <summary>
        /// Only the three concrete names are recognized, ignoring case and surrounding spaces.
        /// Anything else, including "None" or blank text, becomes "Any".
        /// </summary>
        private static string NormalizeTriggerTechniqueRaw(string raw)
        {
            if (string.Equals(raw?.Trim(), "Execution", StringComparison.OrdinalIgnoreCase))
            {
                return "Execution";
            }

            if (string.Equals(raw?.Trim(), "Discipline", StringComparison.OrdinalIgnoreCase))
            {
                return "Discipline";
            }

            if (string.Equals(raw?.Trim(), "Suppression", StringComparison.OrdinalIgnoreCase))
            {
                return "Suppression";
            }

            return "Any";
        }

        /// <summary>
        /// The fallback is itself parsed, so "0" gives 0. A positive value gets an explicit '+',
        /// while zero and negative values print as they are.
        /// </summary>
        private static string NormalizeSignedIntText(string raw, string fallback)
        {
            int fallbackValue = ParseIntFlexible(fallback, 0);
            int value = ParseIntFlexible(raw, fallbackValue);
            if (value > 0)
            {
                return "+" + value.ToString(CultureInfo.InvariantCulture);
            }

            return value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// This is used only in row equality. It makes " -02" and "-2" compare equal, and makes
        /// unparseable text compare equal to "0".
        /// </summary>
        private static string NormalizeIntText(string raw, string fallback)
        {
            int fallbackValue = ParseIntFlexible(fallback, 0);
            int value = ParseIntFlexible(raw, fallbackValue);
            return value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// This removes '|' and line breaks so a typed value cannot add fields or split a row into
        /// two lines. For example, "A|B" is saved as "AB". The result is also trimmed.
        /// </summary>
        private static string SanitizeConfigField(string raw)
        {
            if (string.IsNullOrEmpty(raw))
            {
                return string.Empty;
            }

            return raw.Replace("|", string.Empty).Replace("\r", string.Empty).Replace("\n", string.Empty).Trim();
        }

        /// <summary>
        /// The display name is left out of the key, so renaming a row keeps it matched to its
        /// default. Type and technique are normalized, so "item" and "Item" match, while the source
        /// name is compared after trimming but with case kept.
        /// </summary>
        private static string BuildActivationRowKey(WarriorTechniqueSystemConfigs.EditableActivationRow row)
        {
            if (row == null)
            {
                return string.Empty;
            }

            return NormalizeSourceTypeRaw(row.SourceTypeRaw) + "|" + (row.SourceName?.Trim() ?? string.Empty) + "|" + NormalizeConcreteTechniqueRaw(row.TechniqueRaw);
        }

        private static string BuildProgressModifierRowKey(WarriorTechniqueSystemConfigs.EditableProgressModifierRow row)
        {
            if (row == null)
            {
                return string.Empty;
            }

            return NormalizeSourceTypeRaw(row.SourceTypeRaw) + "|" + (row.SourceName?.Trim() ?? string.Empty) + "|" + NormalizeConcreteTechniqueRaw(row.TechniqueRaw);
        }

        private static string BuildOnProcRowKey(WarriorTechniqueSystemConfigs.EditableOnProcRow row)
        {
            if (row == null)
            {
                return string.Empty;
            }

            return NormalizeSourceTypeRaw(row.SourceTypeRaw)
                   + "|"
                   + (row.SourceName?.Trim() ?? string.Empty)
                   + "|"
                   + NormalizeTriggerTechniqueRaw(row.TriggerTechniqueRaw)
                   + "|"
                   + (row.StatusEffectName?.Trim() ?? string.Empty);
        }

        /// <summary>
        /// This builds a lookup of default rows by key. If the default text repeats a key, the
        /// indexer overwrites it and the last row wins. The blank-key check only skips null rows,
        /// since any real key contains '|' separators.
        /// </summary>
        private static Dictionary<string, WarriorTechniqueSystemConfigs.EditableActivationRow> BuildActivationRowsByKey(string raw)
        {
            Dictionary<string, WarriorTechniqueSystemConfigs.EditableActivationRow> map = new Dictionary<string, WarriorTechniqueSystemConfigs.EditableActivationRow>(StringComparer.Ordinal);
            List<WarriorTechniqueSystemConfigs.EditableActivationRow> rows = ParseEditableActivationRows(raw);
            for (int i = 0; i < rows.Count; i++)
            {
                WarriorTechniqueSystemConfigs.EditableActivationRow row = rows[i];
                string key = BuildActivationRowKey(row);
                if (string.IsNullOrWhiteSpace(key))
                {
                    continue;
                }

                map[key] = row;
            }

            return map;
        }

        /// <summary>
        /// Like the activation lookup, keys ignore the modifier, so the default row matches any row
        /// with the same source and technique whatever its number.
        /// </summary>
        private static Dictionary<string, WarriorTechniqueSystemConfigs.EditableProgressModifierRow> BuildProgressModifierRowsByKey(string raw)
        {
            Dictionary<string, WarriorTechniqueSystemConfigs.EditableProgressModifierRow> map = new Dictionary<string, WarriorTechniqueSystemConfigs.EditableProgressModifierRow>(StringComparer.Ordinal);
            List<WarriorTechniqueSystemConfigs.EditableProgressModifierRow> rows = ParseEditableProgressModifierRows(raw);
            for (int i = 0; i < rows.Count; i++)
            {
                WarriorTechniqueSystemConfigs.EditableProgressModifierRow row = rows[i];
                string key = BuildProgressModifierRowKey(row);
                if (string.IsNullOrWhiteSpace(key))
                {
                    continue;
                }

                map[key] = row;
            }

            return map;
        }

        /// <summary>
        /// The key covers all on-proc fields except the display name, so the matched default row
        /// can differ from the live row only in that name.
        /// </summary>
        private static Dictionary<string, WarriorTechniqueSystemConfigs.EditableOnProcRow> BuildOnProcRowsByKey(string raw)
        {
            Dictionary<string, WarriorTechniqueSystemConfigs.EditableOnProcRow> map = new Dictionary<string, WarriorTechniqueSystemConfigs.EditableOnProcRow>(StringComparer.Ordinal);
            List<WarriorTechniqueSystemConfigs.EditableOnProcRow> rows = ParseEditableOnProcRows(raw);
            for (int i = 0; i < rows.Count; i++)
            {
                WarriorTechniqueSystemConfigs.EditableOnProcRow row = rows[i];
                string key = BuildOnProcRowKey(row);
                if (string.IsNullOrWhiteSpace(key))
                {
                    continue;
                }

                map[key] = row;
            }

            return map;
        }

        /// <summary>
        /// Display and source names compare exactly, ordinal and untrimmed. Type and technique
        /// compare after normalization, so a case-only difference in those fields does not mark a
        /// row as modified.
        /// </summary>
        private static bool EditableActivationRowsEqual(WarriorTechniqueSystemConfigs.EditableActivationRow a, WarriorTechniqueSystemConfigs.EditableActivationRow b)
        {
            if (a == null || b == null)
            {
                return false;
            }

            return string.Equals(a.DisplayName ?? string.Empty, b.DisplayName ?? string.Empty, StringComparison.Ordinal)
                   && string.Equals(NormalizeSourceTypeRaw(a.SourceTypeRaw), NormalizeSourceTypeRaw(b.SourceTypeRaw), StringComparison.Ordinal)
                   && string.Equals(a.SourceName ?? string.Empty, b.SourceName ?? string.Empty, StringComparison.Ordinal)
                   && string.Equals(NormalizeConcreteTechniqueRaw(a.TechniqueRaw), NormalizeConcreteTechniqueRaw(b.TechniqueRaw), StringComparison.Ordinal);
        }

        /// <summary>
        /// This adds the modifier, compared as a parsed integer. So "-2" typed as "-02" still
        /// counts as unmodified, and any unparseable text equals "0".
        /// </summary>
        private static bool EditableProgressModifierRowsEqual(WarriorTechniqueSystemConfigs.EditableProgressModifierRow a, WarriorTechniqueSystemConfigs.EditableProgressModifierRow b)
        {
            if (a == null || b == null)
            {
                return false;
            }

            return string.Equals(a.DisplayName ?? string.Empty, b.DisplayName ?? string.Empty, StringComparison.Ordinal)
                   && string.Equals(NormalizeSourceTypeRaw(a.SourceTypeRaw), NormalizeSourceTypeRaw(b.SourceTypeRaw), StringComparison.Ordinal)
                   && string.Equals(a.SourceName ?? string.Empty, b.SourceName ?? string.Empty, StringComparison.Ordinal)
                   && string.Equals(NormalizeConcreteTechniqueRaw(a.TechniqueRaw), NormalizeConcreteTechniqueRaw(b.TechniqueRaw), StringComparison.Ordinal)
                   && string.Equals(NormalizeIntText(a.MaxProgressModifierRaw, "0"), NormalizeIntText(b.MaxProgressModifierRaw, "0"), StringComparison.Ordinal);
        }

        /// <summary>
        /// The status effect name compares exactly here, while the trigger is normalized first.
        /// </summary>
        private static bool EditableOnProcRowsEqual(WarriorTechniqueSystemConfigs.EditableOnProcRow a, WarriorTechniqueSystemConfigs.EditableOnProcRow b)
        {
            if (a == null || b == null)
            {
                return false;
            }

            return string.Equals(a.DisplayName ?? string.Empty, b.DisplayName ?? string.Empty, StringComparison.Ordinal)
                   && string.Equals(NormalizeSourceTypeRaw(a.SourceTypeRaw), NormalizeSourceTypeRaw(b.SourceTypeRaw), StringComparison.Ordinal)
                   && string.Equals(a.SourceName ?? string.Empty, b.SourceName ?? string.Empty, StringComparison.Ordinal)
                   && string.Equals(NormalizeTriggerTechniqueRaw(a.TriggerTechniqueRaw), NormalizeTriggerTechniqueRaw(b.TriggerTechniqueRaw), StringComparison.Ordinal)
                   && string.Equals(a.StatusEffectName ?? string.Empty, b.StatusEffectName ?? string.Empty, StringComparison.Ordinal);
        }

        /// <summary>
        /// This copies field by field into the existing row object, so the row stays in the list
        /// being drawn and the save at the end of the pass picks it up.
        /// </summary>
        private static void CopyActivationRow(WarriorTechniqueSystemConfigs.EditableActivationRow source, WarriorTechniqueSystemConfigs.EditableActivationRow target)
        {
            if (source == null || target == null)
            {
                return;
            }

            target.DisplayName = source.DisplayName;
            target.SourceTypeRaw = source.SourceTypeRaw;
            target.SourceName = source.SourceName;
            target.TechniqueRaw = source.TechniqueRaw;
        }

        private static void CopyProgressModifierRow(WarriorTechniqueSystemConfigs.EditableProgressModifierRow source, WarriorTechniqueSystemConfigs.EditableProgressModifierRow target)
        {
            if (source == null || target == null)
            {
                return;
            }

            target.DisplayName = source.DisplayName;
            target.SourceTypeRaw = source.SourceTypeRaw;
            target.SourceName = source.SourceName;
            target.TechniqueRaw = source.TechniqueRaw;
            target.MaxProgressModifierRaw = source.MaxProgressModifierRaw;
        }

        private static void CopyOnProcRow(WarriorTechniqueSystemConfigs.EditableOnProcRow source, WarriorTechniqueSystemConfigs.EditableOnProcRow target)
        {
            if (source == null || target == null)
            {
                return;
            }

            target.DisplayName = source.DisplayName;
            target.SourceTypeRaw = source.SourceTypeRaw;
            target.SourceName = source.SourceName;
            target.TriggerTechniqueRaw = source.TriggerTechniqueRaw;
            target.StatusEffectName = source.StatusEffectName;
        }

        /// <summary>
        /// This is a lenient version of the runtime parser, used by the editor. Lines with too few
        /// fields are dropped silently, and type and technique are normalized instead of rejected,
        /// so every other line becomes a row, even one with a blank source name. Since edits are
        /// saved from these rows, a dropped short line is gone from the config after the next edit.
        /// </summary>
        private static List<WarriorTechniqueSystemConfigs.EditableActivationRow> ParseEditableActivationRows(string raw)
        {
            List<WarriorTechniqueSystemConfigs.EditableActivationRow> rows = new List<WarriorTechniqueSystemConfigs.EditableActivationRow>();
            if (string.IsNullOrWhiteSpace(raw))
            {
                return rows;
            }

            string[] lines = raw.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i]?.Trim() ?? string.Empty;
                if (ShouldSkipConfigLine(line))
                {
                    continue;
                }

                string[] parts = line.Split('|');
                if (parts.Length < 4)
                {
                    continue;
                }

                rows.Add(new WarriorTechniqueSystemConfigs.EditableActivationRow
                {
                    DisplayName = parts[0].Trim(),
                    SourceTypeRaw = NormalizeSourceTypeRaw(parts[1]),
                    SourceName = parts[2].Trim(),
                    TechniqueRaw = NormalizeConcreteTechniqueRaw(parts[3])
                });
            }

            return rows;
        }

        /// <summary>
        /// The modifier text is kept trimmed but unparsed, so the editor can show and save whatever
        /// was typed.
        /// </summary>
        private static List<WarriorTechniqueSystemConfigs.EditableProgressModifierRow> ParseEditableProgressModifierRows(string raw)
        {
            List<WarriorTechniqueSystemConfigs.EditableProgressModifierRow> rows = new List<WarriorTechniqueSystemConfigs.EditableProgressModifierRow>();
            if (string.IsNullOrWhiteSpace(raw))
            {
                return rows;
            }

            string[] lines = raw.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i]?.Trim() ?? string.Empty;
                if (ShouldSkipConfigLine(line))
                {
                    continue;
                }

                string[] parts = line.Split('|');
                if (parts.Length < 5)
                {
                    continue;
                }

                rows.Add(new WarriorTechniqueSystemConfigs.EditableProgressModifierRow
                {
                    DisplayName = parts[0].Trim(),
                    SourceTypeRaw = NormalizeSourceTypeRaw(parts[1]),
                    SourceName = parts[2].Trim(),
                    TechniqueRaw = NormalizeConcreteTechniqueRaw(parts[3]),
                    MaxProgressModifierRaw = parts[4].Trim()
                });
            }

            return rows;
        }

        /// <summary>
        /// On-proc lines need five fields. The trigger is normalized, so an unrecognized trigger is
        /// read, and later saved, as Any.
        /// </summary>
        private static List<WarriorTechniqueSystemConfigs.EditableOnProcRow> ParseEditableOnProcRows(string raw)
        {
            List<WarriorTechniqueSystemConfigs.EditableOnProcRow> rows = new List<WarriorTechniqueSystemConfigs.EditableOnProcRow>();
            if (string.IsNullOrWhiteSpace(raw))
            {
                return rows;
            }

            string[] lines = raw.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i]?.Trim() ?? string.Empty;
                if (ShouldSkipConfigLine(line))
                {
                    continue;
                }

                string[] parts = line.Split('|');
                if (parts.Length < 5)
                {
                    continue;
                }

                rows.Add(new WarriorTechniqueSystemConfigs.EditableOnProcRow
                {
                    DisplayName = parts[0].Trim(),
                    SourceTypeRaw = NormalizeSourceTypeRaw(parts[1]),
                    SourceName = parts[2].Trim(),
                    TriggerTechniqueRaw = NormalizeTriggerTechniqueRaw(parts[3]),
                    StatusEffectName = parts[4].Trim()
                });
            }

            return rows;
        }

        /// <summary>
        /// An empty list gives an empty string, which the runtime parser reads as no sources. Each
        /// field passes through SanitizeConfigField, so a typed '|' or line break cannot split a
        /// row, and rows are joined with "\n".
        /// </summary>
        private static string SerializeEditableActivationRows(List<WarriorTechniqueSystemConfigs.EditableActivationRow> rows)
        {
            if (rows == null || rows.Count == 0)
            {
                return string.Empty;
            }

            List<string> lines = new List<string>();
            for (int i = 0; i < rows.Count; i++)
            {
                WarriorTechniqueSystemConfigs.EditableActivationRow row = rows[i];
                if (row == null)
                {
                    continue;
                }

                string sourceName = SanitizeConfigField(row.SourceName);

                // A blank display name falls back to the source name, so a saved row with a source
                // name always has a non-empty first field.
                string displayName = SanitizeConfigField(string.IsNullOrWhiteSpace(row.DisplayName) ? sourceName : row.DisplayName);
                lines.Add(displayName + "|" + NormalizeSourceTypeRaw(row.SourceTypeRaw) + "|" + sourceName + "|" + NormalizeConcreteTechniqueRaw(row.TechniqueRaw));
            }

            return string.Join("\n", lines);
        }

        /// <summary>
        /// For example, a row with display name "Belt", type "item", source "X", technique
        /// "suppression" and modifier " -2 " is saved as "Belt|Item|X|Suppression|-2".
        /// </summary>
        private static string SerializeEditableProgressModifierRows(List<WarriorTechniqueSystemConfigs.EditableProgressModifierRow> rows)
        {
            if (rows == null || rows.Count == 0)
            {
                return string.Empty;
            }

            List<string> lines = new List<string>();
            for (int i = 0; i < rows.Count; i++)
            {
                WarriorTechniqueSystemConfigs.EditableProgressModifierRow row = rows[i];
                if (row == null)
                {
                    continue;
                }

                string sourceName = SanitizeConfigField(row.SourceName);

                // The text is kept as typed, so a row stays while its number is retyped; the
                // runtime parser skips a zero or unparseable modifier.
                string modifierText = SanitizeConfigField(row.MaxProgressModifierRaw);

                string displayName = SanitizeConfigField(string.IsNullOrWhiteSpace(row.DisplayName) ? sourceName : row.DisplayName);
                lines.Add(displayName + "|" + NormalizeSourceTypeRaw(row.SourceTypeRaw) + "|" + sourceName + "|" + NormalizeConcreteTechniqueRaw(row.TechniqueRaw) + "|" + modifierText);
            }

            return string.Join("\n", lines);
        }

        /// <summary>
        /// For example, a row with a blank display name, source "Trinket_X", type Item, trigger Any
        /// and effect "SE_Y" is saved as "Trinket_X|Item|Trinket_X|Any|SE_Y".
        /// </summary>
        private static string SerializeEditableOnProcRows(List<WarriorTechniqueSystemConfigs.EditableOnProcRow> rows)
        {
            if (rows == null || rows.Count == 0)
            {
                return string.Empty;
            }

            List<string> lines = new List<string>();
            for (int i = 0; i < rows.Count; i++)
            {
                WarriorTechniqueSystemConfigs.EditableOnProcRow row = rows[i];
                if (row == null)
                {
                    continue;
                }

                string sourceName = SanitizeConfigField(row.SourceName);
                string statusEffectName = SanitizeConfigField(row.StatusEffectName);

                string displayName = SanitizeConfigField(string.IsNullOrWhiteSpace(row.DisplayName) ? sourceName : row.DisplayName);
                lines.Add(displayName + "|" + NormalizeSourceTypeRaw(row.SourceTypeRaw) + "|" + sourceName + "|" + NormalizeTriggerTechniqueRaw(row.TriggerTechniqueRaw) + "|" + statusEffectName);
            }

            return string.Join("\n", lines);
        }

        /// <summary>
        /// This binds the entry and, when a ConfigSync is given, registers it there. Passing false
        /// for synchronizedSetting keeps the entry client-local. With a null ConfigSync the entry
        /// is bound to the file only. The two overloads differ only in taking a plain description
        /// or a ConfigDescription that carries a range or drawer attributes.
        /// </summary>
        private static ConfigEntry<T> BindSynced<T>(
            ConfigFile config,
            ConfigSync configSync,
            string section,
            string key,
            T defaultValue,
            string description,
            bool synchronizedSetting = true)
        {
            ConfigEntry<T> entry = config.Bind(section, key, defaultValue, description);
            if (configSync != null)
            {
                configSync.AddConfigEntry(entry).SynchronizedConfig = synchronizedSetting;
            }

            return entry;
        }

        private static ConfigEntry<T> BindSynced<T>(
            ConfigFile config,
            ConfigSync configSync,
            string section,
            string key,
            T defaultValue,
            ConfigDescription description,
            bool synchronizedSetting = true)
        {
            // The ConfigDescription carries any AcceptableValueRange and
            // ConfigurationManagerAttributes, so range clamping and drawer settings apply to this
            // entry.
            ConfigEntry<T> entry = config.Bind(section, key, defaultValue, description);
            if (configSync != null)
            {
                configSync.AddConfigEntry(entry).SynchronizedConfig = synchronizedSetting;
            }

            return entry;
        }
    }
}
