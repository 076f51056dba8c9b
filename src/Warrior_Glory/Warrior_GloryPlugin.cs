/*
 * Registers a Valheim combat-gear plugin with BepInEx and builds all of its content in a single
 * Awake pass. Awake binds the general settings, copies the restart-only toggles into static fields
 * and loads one asset bundle. It then hands that bundle to the gameplay systems and registers
 * effect and projectile prefabs, the forge and its extensions, and every item recipe. Harmony
 * patching comes after all of that, and then a file watcher starts. From then on, edits to the
 * plugin's .cfg file are reloaded live through ReadConfigValues. Most settings go through the
 * config helper at the bottom, which also enrols them with ServerSync so the server's values
 * override the client's.
 */
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using ItemManager;
using JetBrains.Annotations;
using LocalizationManager;
using PieceManager;
using ServerSync;
using System;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Distant_Origins.Shared;
using UnityEngine;
using WG;
using Logger = BepInEx.Logging.Logger;

namespace Warrior_Glory
{
    /// <summary>
    /// BepInEx finds the plugin through this attribute and keys it by ModGUID. The same GUID also
    /// names the Harmony instance, the ServerSync channel and the config file, so changing it would
    /// cut players off from their saved settings.
    /// </summary>
    [BepInPlugin(ModGUID, ModName, ModVersion)]
    public class Warrior_GloryPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Every patch that PatchAll applies at the end of Awake is filed under this Harmony id.
        /// That lets this plugin's patches be told apart from, or removed separately from, other
        /// plugins patching the same game methods.
        /// </summary>
        private readonly Harmony _harmony = new Harmony(ModGUID);
        internal const string ModName = "Warrior_Glory";
        internal const string ModVersion = "1.1.0";
        internal const string Author = "Solrirex";
        /// <summary>
        /// The GUID is built as Author + "." + ModName. Because it is a compile-time constant, it
        /// can be used in the BepInPlugin attribute above as well as in the field initialisers
        /// below.
        /// </summary>
        private const string ModGUID = Author + "." + ModName;
        /// <summary>
        /// The file name is the GUID plus ".cfg", which is the name BepInEx gives the Config file
        /// of a BaseUnityPlugin. So the watcher and the existence check look at the same file that
        /// Config reads and writes.
        /// </summary>
        private static string ConfigFileName = ModGUID + ".cfg";
        /// <summary>
        /// Built by joining BepInEx's config folder and the file name with the platform separator.
        /// ReadConfigValues only uses it to check that the file exists before reloading.
        /// </summary>
        private static string ConfigFileFullPath = BepInEx.Paths.ConfigPath + Path.DirectorySeparatorChar + ConfigFileName;
        internal static string ConnectionError = "";
        /// <summary>
        /// Created in a static initialiser, so other classes can log through it even before Awake
        /// has run. Messages are tagged with ModName.
        /// </summary>
        public static readonly ManualLogSource Warrior_GloryLogger = BepInEx.Logging.Logger.CreateLogSource(ModName);
        /// <summary>
        /// A static copy of the generated-configs toggle, taken once in Awake. A later reload of
        /// the file does not update it, which is why the setting's description asks for a game
        /// restart.
        /// </summary>
        internal static bool EnableGeneratedConfigs;
        /// <summary>
        /// Assigned in Awake before anything reads it; the null! only silences the nullable warning
        /// for the time before Awake runs.
        /// </summary>
        private ConfigEntry<Toggle> _enableGeneratedConfigs = null!;
        private ConfigEntry<Toggle> _useCustomResources = null!;
        /// <summary>
        /// Holds the watcher created in SetupWatcher for as long as the plugin lives.
        /// </summary>
        private FileSystemWatcher _watcher = null!;

        /// <summary>
        /// One ServerSync channel for the whole plugin, named by the GUID. CurrentVersion and
        /// MinimumRequiredVersion are both ModVersion, so any peer reporting an older version than
        /// this build fails the minimum-version check when it connects.
        /// </summary>
        private static readonly ConfigSync ConfigSync = new(ModGUID)
            { DisplayName = ModName, CurrentVersion = ModVersion, MinimumRequiredVersion = ModVersion };

        /// <summary>
        /// Registered as the locking entry in Awake. While it is On, ServerSync lets only server
        /// admins change the synced entries, and clients keep the server's values.
        /// </summary>
        private static ConfigEntry<Toggle> _serverConfigLocked = null!;
        private static ConfigEntry<Toggle> _recipeIsActiveConfig = null!;

        /// <summary>
        /// Used as an On/Off setting type instead of bool, so the .cfg file and config UIs show the
        /// names On and Off. The numbers 1 and 0 only matter if a value is ever cast to int.
        /// </summary>
        public enum Toggle
        {
            On = 1,
            Off = 0
        }

        /// <summary>
        /// BepInEx calls this once when the plugin loads. The order of the steps below matters:
        /// toggles are read before the systems and items that depend on them are created, and
        /// Harmony patching plus the watcher come last, after all content has been registered.
        /// </summary>
        public void Awake()
        {
            // Translations are loaded before any item or piece is registered.
            Localizer.Load();
            // This entry is created through the config helper, so it is bound, tagged " [Synced
            // with Server]" and enrolled with ConfigSync like any other synced entry. It defaults
            // to On, so a fresh server starts out locked.
            _serverConfigLocked = config("General", "Lock Configuration", Toggle.On,
                "If on, the configuration is locked and can be changed by server admins only.");
            // This marks the entry as the lock switch for every other synced entry. The method's
            // return value is not needed here and is discarded.
            _ = ConfigSync.AddLockingConfigEntry(_serverConfigLocked);
            // Bound straight on Config and not through the helper, so this entry is never added to
            // ConfigSync. Each machine keeps its own value, and the server cannot override it.
            _enableGeneratedConfigs = Config.Bind("General", "Enable Generated Configs", Toggle.Off,
                "Enables generated configuration entries for items and build pieces. Disabled by default to reduce game startup time and simplify updates. Enable if you want to customize item or build piece settings. Requires game restart.");
            // Also bound directly, so it is local to each machine. Its value is only read once, on
            // the next line.
            _useCustomResources = Config.Bind("General", "Use Custom Resources", Toggle.On,
                "Use custom crafting resources when their corresponding mods are installed. When disabled, all supported custom resources are replaced with vanilla alternatives in this mod's recipes. Requires game restart.");

            // Copied into a static before any recipe below is built. Reloading the file later does
            // not change RecipeResourceFallback.UseCustomResources, because nothing shown here
            // writes it again.
            RecipeResourceFallback.UseCustomResources = _useCustomResources.Value == Toggle.On;

            // The lambda passes each of the content-disable entries that this system asks for to
            // the config helper. They end up in this plugin's .cfg file, get the synced tag and
            // are registered with ConfigSync with synchronizedSetting left at true.
            ContentDisableSystem.RegisterGroups((section, name, defaultValue, description) => config(section, name, defaultValue, description));
            // Gets the raw ConfigFile and not the helper or ConfigSync. Entries bound here
            // therefore do not pass through the helper's description tagging.
            OffhandAttack.BindConfig(Config);

            // Read after the content toggles are bound, and before BuildPiece.ConfigurationEnabled
            // is set from it further down.
            EnableGeneratedConfigs = _enableGeneratedConfigs.Value == Toggle.On;
            // Loads the bundle named "warrior_glory" from the "assets" folder. The AssetBundle it
            // returns is shared by every system Initialize call and every RegisterPrefab call
            // below.
            AssetBundle bundle = PrefabManager.RegisterAssetBundle("warrior_glory", "assets");
            // Skills and extra stats are set up from the same bundle, and they receive the
            // plugin's logger, so their messages carry this plugin's source name.
            CustomSkills.Initialize(bundle, Logger);
            ExtraStats.Initialize(bundle, Logger);
            // Receives both the ConfigFile and the ConfigSync instance, unlike OffhandAttack
            // above, so entries it binds can be enrolled for server sync. It is called just before
            // the technique system itself is initialised.
            WarriorTechniqueSystemConfigs.Initialize(Config, ConfigSync);
            WarriorTechniqueSystem.Initialize(bundle);
            // Set before the first BuildPiece is constructed at the forge below. With the default
            // Off, PieceManager creates no per-piece config entries for the four pieces in this
            // method.
            PieceManager.BuildPiece.ConfigurationEnabled = EnableGeneratedConfigs;

            // These animation and attack-cancel systems are set up after the skill and technique
            // systems and before any prefab or item registration.
            PlayerAnimationSystem.Initialize(bundle);
            AttackCancelSystem.Initialize();

            #region PrefabManager_Registrations

            // Each name has to match a prefab inside the bundle exactly, including case. These
            // objects are registered without an Item or BuildPiece wrapper, so they get no recipe
            // and cannot be crafted.
            PrefabManager.RegisterPrefab(bundle, "fx_block_camshake_WG_DO");
            PrefabManager.RegisterPrefab(bundle, "fx_hit_camshake_knife_WG_DO");
            PrefabManager.RegisterPrefab(bundle, "fx_hit_camshake_WG_DO");
            PrefabManager.RegisterPrefab(bundle, "fx_swing_camshake_WG_DO");
            PrefabManager.RegisterPrefab(bundle, "sfx_arrow_hit_WG_DO");
            PrefabManager.RegisterPrefab(bundle, "sfx_atgeir_attack_secondary_WG_DO");
            PrefabManager.RegisterPrefab(bundle, "sfx_atgeir_attack_WG_DO");
            PrefabManager.RegisterPrefab(bundle, "sfx_axe_hit_WG_DO");
            PrefabManager.RegisterPrefab(bundle, "sfx_axe_swing_WG_DO");
            PrefabManager.RegisterPrefab(bundle, "sfx_battleaxe_hit_WG_DO");
            PrefabManager.RegisterPrefab(bundle, "sfx_battleaxe_swing_wosh_WG_DO");
            PrefabManager.RegisterPrefab(bundle, "sfx_build_hammer_metal_WG_DO");
            PrefabManager.RegisterPrefab(bundle, "sfx_build_hammer_stone_WG_DO");
            PrefabManager.RegisterPrefab(bundle, "sfx_build_hammer_wood_WG_DO");
            PrefabManager.RegisterPrefab(bundle, "sfx_club_hit_WG_DO");
            PrefabManager.RegisterPrefab(bundle, "sfx_club_swing_WG_DO");
            PrefabManager.RegisterPrefab(bundle, "sfx_dverger_ball_start_WG_DO");
            PrefabManager.RegisterPrefab(bundle, "sfx_dverger_heal_finish_WG_DO");
            PrefabManager.RegisterPrefab(bundle, "sfx_dverger_heal_start_WG_DO");
            PrefabManager.RegisterPrefab(bundle, "sfx_fist_metal_blocked_WG_DO");
            PrefabManager.RegisterPrefab(bundle, "sfx_gui_craftitem_forge_end_WG_DO");
            PrefabManager.RegisterPrefab(bundle, "sfx_gui_craftitem_forge_WG_DO");
            PrefabManager.RegisterPrefab(bundle, "sfx_gui_repairitem_forge_WG_DO");
            PrefabManager.RegisterPrefab(bundle, "sfx_knife_swing_WG_DO");
            PrefabManager.RegisterPrefab(bundle, "sfx_kromsword_swing_WG_DO");
            PrefabManager.RegisterPrefab(bundle, "sfx_metal_blocked_overlay_WG_DO");
            PrefabManager.RegisterPrefab(bundle, "sfx_metal_blocked_WG_DO");
            PrefabManager.RegisterPrefab(bundle, "sfx_metal_shield_blocked_WG_DO");
            PrefabManager.RegisterPrefab(bundle, "sfx_rock_destroyed_WG_DO");
            PrefabManager.RegisterPrefab(bundle, "sfx_rock_hit_WG_DO");
            PrefabManager.RegisterPrefab(bundle, "sfx_spear_hit_WG_DO");
            PrefabManager.RegisterPrefab(bundle, "sfx_sword_hit_WG_DO");
            PrefabManager.RegisterPrefab(bundle, "sfx_sword_swing_WG_DO");
            PrefabManager.RegisterPrefab(bundle, "sfx_unarmed_hit_WG_DO");
            PrefabManager.RegisterPrefab(bundle, "sfx_wood_blocked_WG_DO");
            PrefabManager.RegisterPrefab(bundle, "sfx_wood_destroyed_WG_DO");
            PrefabManager.RegisterPrefab(bundle, "vfx_arrowhit_WG_DO");
            PrefabManager.RegisterPrefab(bundle, "vfx_blocked_WG_DO");
            PrefabManager.RegisterPrefab(bundle, "vfx_clubhit_WG_DO");
            PrefabManager.RegisterPrefab(bundle, "vfx_ExtensionConnection_WG_DO");
            PrefabManager.RegisterPrefab(bundle, "vfx_HitSparks_WG_DO");
            PrefabManager.RegisterPrefab(bundle, "vfx_MarbleDestroyed_WG_DO");
            PrefabManager.RegisterPrefab(bundle, "vfx_Place_forge_WG_DO");
            PrefabManager.RegisterPrefab(bundle, "vfx_RockDestroyed_WG_DO");
            PrefabManager.RegisterPrefab(bundle, "vfx_SawDust_WG_DO");

            // A second group of plain prefabs from the same bundle. It includes projectiles whose
            // material suffixes line up one for one with the chakram, throwing knife, shuriken and
            // javelin items registered near the end of Awake.
            PrefabManager.RegisterPrefab(bundle, "sfx_bashrad_sword_swing_DO");
            PrefabManager.RegisterPrefab(bundle, "sfx_spear_trigger_DO");
            PrefabManager.RegisterPrefab(bundle, "sfx_club_heavy_hit_WG_DO");
            PrefabManager.RegisterPrefab(bundle, "sfx_thanatos_attack_DO");
            PrefabManager.RegisterPrefab(bundle, "vfx_thanatos_slow_DO");
            PrefabManager.RegisterPrefab(bundle, "fx_crusader_trinket_DO");
            PrefabManager.RegisterPrefab(bundle, "sfx_javelin_fire_DO");
            // There are six javelin projectiles (wood, iron, silver, blackmetal, flametal,
            // bloodgold) and six OffhandThrowingJavelin items below with the same six materials.
            // Renaming one side without the other breaks that pairing by name.
            PrefabManager.RegisterPrefab(bundle, "projectile_throwing_javelin_wood_DO");
            PrefabManager.RegisterPrefab(bundle, "projectile_throwing_javelin_iron_DO");
            PrefabManager.RegisterPrefab(bundle, "projectile_throwing_javelin_silver_DO");
            PrefabManager.RegisterPrefab(bundle, "projectile_throwing_javelin_blackmetal_DO");
            PrefabManager.RegisterPrefab(bundle, "projectile_throwing_javelin_flametal_DO");
            PrefabManager.RegisterPrefab(bundle, "projectile_throwing_javelin_bloodgold_DO");
            PrefabManager.RegisterPrefab(bundle, "sfx_scythe_swing_wosh_WG_DO");
            PrefabManager.RegisterPrefab(bundle, "sfx_scythe_light_swing_wosh_WG_DO");
            PrefabManager.RegisterPrefab(bundle, "sfx_claw_swing_DO");
            PrefabManager.RegisterPrefab(bundle, "sfx_claw_secondary_DO");
            PrefabManager.RegisterPrefab(bundle, "sfx_slasher_swing_DO");
            PrefabManager.RegisterPrefab(bundle, "sfx_slasher_secondary_DO");
            PrefabManager.RegisterPrefab(bundle, "sfx_chakram_swing_DO");
            PrefabManager.RegisterPrefab(bundle, "sfx_chakram_fire_DO");
            // There are four chakram projectiles, matching the four Chakram items (bronze, iron,
            // blackmetal, flametal) registered further down.
            PrefabManager.RegisterPrefab(bundle, "projectile_chakram_bronze_DO");
            PrefabManager.RegisterPrefab(bundle, "projectile_chakram_iron_DO");
            PrefabManager.RegisterPrefab(bundle, "projectile_chakram_blackmetal_DO");
            PrefabManager.RegisterPrefab(bundle, "projectile_chakram_flametal_DO");
            PrefabManager.RegisterPrefab(bundle, "sfx_throwing_fire_DO");
            PrefabManager.RegisterPrefab(bundle, "vfx_throwing_hit_DO");
            // Three knife projectiles and three shuriken projectiles follow, matching the three
            // throwing knife items and three shuriken items near the end.
            PrefabManager.RegisterPrefab(bundle, "projectile_throwing_knife_flint_DO");
            PrefabManager.RegisterPrefab(bundle, "projectile_throwing_knife_bronze_DO");
            PrefabManager.RegisterPrefab(bundle, "projectile_throwing_knife_silver_DO");
            PrefabManager.RegisterPrefab(bundle, "projectile_throwing_shuriken_iron_DO");
            PrefabManager.RegisterPrefab(bundle, "projectile_throwing_shuriken_blackmetal_DO");
            PrefabManager.RegisterPrefab(bundle, "projectile_throwing_shuriken_flametal_DO");

            // The forge piece is loaded by prefab name from the same "warrior_glory" bundle. Its
            // name "WarriorForge_DO" is the string every forge-crafted item below passes to
            // Crafting.Add, so the two must stay identical.
            BuildPiece warriorForge = new BuildPiece("warrior_glory", "WarriorForge_DO");
            // The third argument is PieceManager's recover flag. With it set to true, the
            // resources are returned when the piece is dismantled. For the forge that is 10
            // Bronze, 30 Stone, 40 BronzeNails and 15 Coal.
            warriorForge.RequiredItems.Add("Bronze", 10, true);
            warriorForge.RequiredItems.Add("Stone", 30, true);
            warriorForge.RequiredItems.Add("BronzeNails", 40, true);
            warriorForge.RequiredItems.Add("Coal", 15, true);
            // Puts the piece in a build-menu category named "Distant Origins". All four pieces in
            // this method use the same string, so they share one tab.
            warriorForge.Category.Set("Distant Origins");
            // Placing the forge requires a vanilla Forge nearby. Unlike the items below, it uses
            // PieceManager's CraftingTable enum and not a string name, so the vanilla station is
            // referenced by the library's enum value.
            warriorForge.Crafting.Set(PieceManager.CraftingTable.Forge);
            // Every prefab in this method is registered for a shader swap with UseUnityShader,
            // right after the prefab is created and with the same arguments each time.
            MaterialReplacer.RegisterGameObjectForShaderSwap(warriorForge.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // The first extension costs 15 Wood, 3 Bronze and one BookSmithing_DO. All three are
            // refunded on removal, because each is added with recover set to true.
            BuildPiece warriorForgeExt1 = new BuildPiece("warrior_glory", "WarriorForgeExt1_DO");
            warriorForgeExt1.RequiredItems.Add("Wood", 15, true);
            warriorForgeExt1.RequiredItems.Add("Bronze", 3, true);
            // Requirements are given as prefab name strings, so this can name an item that is not
            // part of this method. The name has to match the real prefab exactly.
            warriorForgeExt1.RequiredItems.Add("BookSmithing_DO", 1, true);
            warriorForgeExt1.Category.Set("Distant Origins");
            MaterialReplacer.RegisterGameObjectForShaderSwap(warriorForgeExt1.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // The second extension moves on to iron-tier materials: 15 RoundLog, 8 Iron and 20
            // IronNails. Like the first, it sets no Crafting station.
            BuildPiece warriorForgeExt2 = new BuildPiece("warrior_glory", "WarriorForgeExt2_DO");
            warriorForgeExt2.RequiredItems.Add("RoundLog", 15, true);
            warriorForgeExt2.RequiredItems.Add("Iron", 8, true);
            warriorForgeExt2.RequiredItems.Add("IronNails", 20, true);
            warriorForgeExt2.Category.Set("Distant Origins");
            MaterialReplacer.RegisterGameObjectForShaderSwap(warriorForgeExt2.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // The third extension needs FittingsSilver_DO, an item defined a few lines below.
            // Requirements are resolved by name, so the order in which they are registered in
            // Awake does not matter here.
            BuildPiece warriorForgeExt3 = new BuildPiece("warrior_glory", "WarriorForgeExt3_DO");
            warriorForgeExt3.RequiredItems.Add("WoodResined_DO", 10, true);
            warriorForgeExt3.RequiredItems.Add("Silver", 8, true);
            // Ten silver fittings take two crafts at 5 per craft, which costs 2 Silver on top of
            // the 8 Silver listed directly.
            warriorForgeExt3.RequiredItems.Add("FittingsSilver_DO", 10, true);
            warriorForgeExt3.Category.Set("Distant Origins");
            MaterialReplacer.RegisterGameObjectForShaderSwap(warriorForgeExt3.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // Fittings are intermediate materials that most armour and capes below consume. Each
            // is listed at two stations, both at minimum level 1.
            ItemManager.Item fittingsBronze = new ItemManager.Item("warrior_glory", "FittingsBronze_DO");
            fittingsBronze.Crafting.Add("WarriorForge_DO", 1);
            fittingsBronze.Crafting.Add("ArtisanWorkshop_DO", 1);
            fittingsBronze.RequiredItems.Add("Bronze", 1);
            // One craft consumes a single Bronze and yields five fittings. For example, an armour
            // piece asking for 10 FittingsBronze_DO costs 10 / 5 = 2 crafts, so 2 Bronze.
            fittingsBronze.CraftAmount = 5;
            MaterialReplacer.RegisterGameObjectForShaderSwap(fittingsBronze.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // Iron fittings follow the same 1-to-5 pattern: 1 Iron in, 5 FittingsIron_DO out, at
            // the same two stations.
            ItemManager.Item fittingsIron = new ItemManager.Item("warrior_glory", "FittingsIron_DO");
            fittingsIron.Crafting.Add("WarriorForge_DO", 1);
            fittingsIron.Crafting.Add("ArtisanWorkshop_DO", 1);
            fittingsIron.RequiredItems.Add("Iron", 1);
            fittingsIron.CraftAmount = 5;
            MaterialReplacer.RegisterGameObjectForShaderSwap(fittingsIron.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // Silver fittings use the same pattern, 1 Silver in and 5 out. They are consumed by
            // the third forge extension, the SnowTalon set and nothing else in this method.
            ItemManager.Item fittingsSilver = new ItemManager.Item("warrior_glory", "FittingsSilver_DO");
            fittingsSilver.Crafting.Add("WarriorForge_DO", 1);
            fittingsSilver.Crafting.Add("ArtisanWorkshop_DO", 1);
            fittingsSilver.RequiredItems.Add("Silver", 1);
            fittingsSilver.CraftAmount = 5;
            MaterialReplacer.RegisterGameObjectForShaderSwap(fittingsSilver.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // Blackmetal fittings: 1 BlackMetal makes 5. The BlackJuggernaut cape and the Shogun,
            // Emir and Wukong sets each draw 10 to 30 of them.
            ItemManager.Item fittingsBlackmetal = new ItemManager.Item("warrior_glory", "FittingsBlackmetal_DO");
            fittingsBlackmetal.Crafting.Add("WarriorForge_DO", 1);
            fittingsBlackmetal.Crafting.Add("ArtisanWorkshop_DO", 1);
            fittingsBlackmetal.RequiredItems.Add("BlackMetal", 1);
            fittingsBlackmetal.CraftAmount = 5;
            MaterialReplacer.RegisterGameObjectForShaderSwap(fittingsBlackmetal.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // Flametal fittings are the last tier: 1 FlametalNew makes 5. They feed the
            // CharredWarlord cape and the Oni set.
            ItemManager.Item fittingsFlametal = new ItemManager.Item("warrior_glory", "FittingsFlametal_DO");
            fittingsFlametal.Crafting.Add("WarriorForge_DO", 1);
            fittingsFlametal.Crafting.Add("ArtisanWorkshop_DO", 1);
            fittingsFlametal.RequiredItems.Add("FlametalNew", 1);
            fittingsFlametal.CraftAmount = 5;
            MaterialReplacer.RegisterGameObjectForShaderSwap(fittingsFlametal.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // The Legionary chest is crafted at forge level 1. It uses 8 Bronze directly plus 10
            // bronze fittings (2 Bronze), so 10 Bronze in total, along with the leather and
            // thread.
            ItemManager.Item armorLegionaryChest = new ItemManager.Item("warrior_glory", "ArmorLegionaryChest_DO");
            armorLegionaryChest.Crafting.Add("WarriorForge_DO", 1);
            armorLegionaryChest.RequiredItems.Add("Bronze", 8);
            armorLegionaryChest.RequiredItems.Add("LeatherResined_DO", 4);
            armorLegionaryChest.RequiredItems.Add("CoarseThread_DO", 5);
            armorLegionaryChest.RequiredItems.Add("FittingsBronze_DO", 10);
            // In ItemManager these are per-level upgrade amounts. Going to quality 2 costs 3
            // Bronze and 2 LeatherResined_DO, quality 3 costs 6 and 4, and so on. Materials that
            // appear only in RequiredItems are not charged for upgrades.
            armorLegionaryChest.RequiredUpgradeItems.Add("Bronze", 3);
            armorLegionaryChest.RequiredUpgradeItems.Add("LeatherResined_DO", 2);
            armorLegionaryChest.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(armorLegionaryChest.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // The legs have no direct Bronze. Their only Bronze cost comes through the 10 fittings
            // (2 Bronze), and their upgrades use leather and thread only.
            ItemManager.Item armorLegionaryLegs = new ItemManager.Item("warrior_glory", "ArmorLegionaryLegs_DO");
            armorLegionaryLegs.Crafting.Add("WarriorForge_DO", 1);
            armorLegionaryLegs.RequiredItems.Add("LeatherResined_DO", 12);
            armorLegionaryLegs.RequiredItems.Add("CoarseThread_DO", 6);
            armorLegionaryLegs.RequiredItems.Add("FittingsBronze_DO", 10);
            armorLegionaryLegs.RequiredUpgradeItems.Add("LeatherResined_DO", 5);
            armorLegionaryLegs.RequiredUpgradeItems.Add("CoarseThread_DO", 2);
            armorLegionaryLegs.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(armorLegionaryLegs.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // The helmet costs 6 Bronze plus 10 fittings, so 6 + 2 = 8 Bronze in total. Its
            // upgrades cost 2 Bronze and 2 LeatherResined_DO per level.
            ItemManager.Item armorLegionaryHelmet = new ItemManager.Item("warrior_glory", "ArmorLegionaryHelmet_DO");
            armorLegionaryHelmet.Crafting.Add("WarriorForge_DO", 1);
            armorLegionaryHelmet.RequiredItems.Add("Bronze", 6);
            armorLegionaryHelmet.RequiredItems.Add("LeatherResined_DO", 4);
            armorLegionaryHelmet.RequiredItems.Add("CoarseThread_DO", 2);
            armorLegionaryHelmet.RequiredItems.Add("FittingsBronze_DO", 10);
            armorLegionaryHelmet.RequiredUpgradeItems.Add("Bronze", 2);
            armorLegionaryHelmet.RequiredUpgradeItems.Add("LeatherResined_DO", 2);
            armorLegionaryHelmet.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(armorLegionaryHelmet.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // Belts here require forge level 4 and list no upgrade items. With 25 fittings (5
            // crafts, 5 Bronze) plus 4 Bronze directly, this belt costs 9 Bronze, plus the brute
            // trophy.
            ItemManager.Item armorLegionaryBelt = new ItemManager.Item("warrior_glory", "ArmorLegionaryBelt_DO");
            armorLegionaryBelt.Crafting.Add("WarriorForge_DO", 4);
            armorLegionaryBelt.RequiredItems.Add("Bronze", 4);
            armorLegionaryBelt.RequiredItems.Add("LeatherResined_DO", 14);
            armorLegionaryBelt.RequiredItems.Add("FittingsBronze_DO", 25);
            armorLegionaryBelt.RequiredItems.Add("TrophyGreydwarfBrute", 1);
            armorLegionaryBelt.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(armorLegionaryBelt.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // The SilentThorn chest and legs use the same recipe: 8 leather, 10 bronze fittings
            // and 4 thread. Each upgrade level takes 4 leather and 5 fittings, which is one more
            // fittings craft per level.
            ItemManager.Item armorSilentThornChest = new ItemManager.Item("warrior_glory", "ArmorSilentThornChest_DO");
            armorSilentThornChest.Crafting.Add("WarriorForge_DO", 1);
            armorSilentThornChest.RequiredItems.Add("LeatherResined_DO", 8);
            armorSilentThornChest.RequiredItems.Add("FittingsBronze_DO", 10);
            armorSilentThornChest.RequiredItems.Add("CoarseThread_DO", 4);
            armorSilentThornChest.RequiredUpgradeItems.Add("LeatherResined_DO", 4);
            armorSilentThornChest.RequiredUpgradeItems.Add("FittingsBronze_DO", 5);
            armorSilentThornChest.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(armorSilentThornChest.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item armorSilentThornLegs = new ItemManager.Item("warrior_glory", "ArmorSilentThornLegs_DO");
            armorSilentThornLegs.Crafting.Add("WarriorForge_DO", 1);
            armorSilentThornLegs.RequiredItems.Add("LeatherResined_DO", 8);
            armorSilentThornLegs.RequiredItems.Add("FittingsBronze_DO", 10);
            armorSilentThornLegs.RequiredItems.Add("CoarseThread_DO", 4);
            armorSilentThornLegs.RequiredUpgradeItems.Add("LeatherResined_DO", 4);
            armorSilentThornLegs.RequiredUpgradeItems.Add("FittingsBronze_DO", 5);
            armorSilentThornLegs.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(armorSilentThornLegs.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // The SilentThorn helmet uses no fittings. It takes one TrophyNeck instead, and its
            // upgrades cost only leather and thread.
            ItemManager.Item armorSilentThornHelmet = new ItemManager.Item("warrior_glory", "ArmorSilentThornHelmet_DO");
            armorSilentThornHelmet.Crafting.Add("WarriorForge_DO", 1);
            armorSilentThornHelmet.RequiredItems.Add("LeatherResined_DO", 6);
            armorSilentThornHelmet.RequiredItems.Add("CoarseThread_DO", 4);
            armorSilentThornHelmet.RequiredItems.Add("TrophyNeck", 1);
            armorSilentThornHelmet.RequiredUpgradeItems.Add("LeatherResined_DO", 2);
            armorSilentThornHelmet.RequiredUpgradeItems.Add("CoarseThread_DO", 2);
            armorSilentThornHelmet.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(armorSilentThornHelmet.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // The Crusader chest costs 20 Iron directly plus 15 iron fittings. The fittings take
            // 15 / 5 = 3 crafts, so 3 more Iron and 23 Iron in total at forge level 1.
            ItemManager.Item armorCrusaderChest = new ItemManager.Item("warrior_glory", "ArmorCrusaderChest_DO");
            armorCrusaderChest.Crafting.Add("WarriorForge_DO", 1);
            armorCrusaderChest.RequiredItems.Add("Iron", 20);
            armorCrusaderChest.RequiredItems.Add("LeatherGreased_DO", 6);
            armorCrusaderChest.RequiredItems.Add("FittingsIron_DO", 15);
            armorCrusaderChest.RequiredItems.Add("CoarseThread_DO", 5);
            armorCrusaderChest.RequiredUpgradeItems.Add("Iron", 5);
            armorCrusaderChest.RequiredUpgradeItems.Add("LeatherGreased_DO", 2);
            armorCrusaderChest.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(armorCrusaderChest.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // The legs repeat the chest's iron, leather and fittings amounts but without the
            // thread, and they use the same 5 Iron and 2 leather per upgrade level.
            ItemManager.Item armorCrusaderLegs = new ItemManager.Item("warrior_glory", "ArmorCrusaderLegs_DO");
            armorCrusaderLegs.Crafting.Add("WarriorForge_DO", 1);
            armorCrusaderLegs.RequiredItems.Add("Iron", 20);
            armorCrusaderLegs.RequiredItems.Add("LeatherGreased_DO", 6);
            armorCrusaderLegs.RequiredItems.Add("FittingsIron_DO", 15);
            armorCrusaderLegs.RequiredUpgradeItems.Add("Iron", 5);
            armorCrusaderLegs.RequiredUpgradeItems.Add("LeatherGreased_DO", 2);
            armorCrusaderLegs.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(armorCrusaderLegs.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // The Crusader helmet takes 20 fittings, which is 4 crafts and 4 Iron, so it uses 24
            // Iron overall. Its upgrades charge 5 fittings per level, which is exactly one
            // fittings craft.
            ItemManager.Item armorCrusaderHelmet = new ItemManager.Item("warrior_glory", "ArmorCrusaderHelmet_DO");
            armorCrusaderHelmet.Crafting.Add("WarriorForge_DO", 1);
            armorCrusaderHelmet.RequiredItems.Add("Iron", 20);
            armorCrusaderHelmet.RequiredItems.Add("FittingsIron_DO", 20);
            armorCrusaderHelmet.RequiredItems.Add("LeatherGreased_DO", 4);
            armorCrusaderHelmet.RequiredUpgradeItems.Add("Iron", 5);
            armorCrusaderHelmet.RequiredUpgradeItems.Add("FittingsIron_DO", 5);
            armorCrusaderHelmet.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(armorCrusaderHelmet.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // The cape needs no Iron bars directly. Its 15 fittings (3 Iron) are its only Iron
            // cost, and upgrades add 5 fittings (1 Iron) per level.
            ItemManager.Item armorCrusaderCape = new ItemManager.Item("warrior_glory", "ArmorCrusaderCape_DO");
            armorCrusaderCape.Crafting.Add("WarriorForge_DO", 1);
            armorCrusaderCape.RequiredItems.Add("LeatherGreased_DO", 10);
            armorCrusaderCape.RequiredItems.Add("FittingsIron_DO", 15);
            armorCrusaderCape.RequiredItems.Add("CoarseThread_DO", 6);
            armorCrusaderCape.RequiredUpgradeItems.Add("LeatherGreased_DO", 4);
            armorCrusaderCape.RequiredUpgradeItems.Add("FittingsIron_DO", 5);
            armorCrusaderCape.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(armorCrusaderCape.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // This belt mixes two tanned leathers, 8 of each, and needs 25 iron fittings, which is
            // 5 Iron. Like the other belts it requires forge level 4.
            ItemManager.Item armorCrusaderBelt = new ItemManager.Item("warrior_glory", "ArmorCrusaderBelt_DO");
            armorCrusaderBelt.Crafting.Add("WarriorForge_DO", 4);
            armorCrusaderBelt.RequiredItems.Add("LeatherGreased_DO", 8);
            armorCrusaderBelt.RequiredItems.Add("LeatherResined_DO", 8);
            armorCrusaderBelt.RequiredItems.Add("FittingsIron_DO", 25);
            armorCrusaderBelt.RequiredItems.Add("Root", 10);
            armorCrusaderBelt.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(armorCrusaderBelt.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // The trinket is another level-4 item with no upgrade list. It uses Iron, AncientSeed
            // and two shaman trophies and no fittings.
            ItemManager.Item armorCrusaderTrinket = new ItemManager.Item("warrior_glory", "ArmorCrusaderTrinket_DO");
            armorCrusaderTrinket.Crafting.Add("WarriorForge_DO", 4);
            armorCrusaderTrinket.RequiredItems.Add("Iron", 6);
            armorCrusaderTrinket.RequiredItems.Add("AncientSeed", 8);
            armorCrusaderTrinket.RequiredItems.Add("TrophyGreydwarfShaman", 2);
            armorCrusaderTrinket.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(armorCrusaderTrinket.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // Captain gear combines both fitting tiers. This chest takes 15 iron fittings (3 Iron)
            // and 10 bronze fittings (2 Bronze), made as two separate sets of fittings crafts.
            ItemManager.Item armorCaptainChest = new ItemManager.Item("warrior_glory", "ArmorCaptainChest_DO");
            armorCaptainChest.Crafting.Add("WarriorForge_DO", 1);
            armorCaptainChest.RequiredItems.Add("LeatherGreased_DO", 12);
            armorCaptainChest.RequiredItems.Add("FittingsIron_DO", 15);
            armorCaptainChest.RequiredItems.Add("FittingsBronze_DO", 10);
            armorCaptainChest.RequiredItems.Add("CoarseThread_DO", 6);
            armorCaptainChest.RequiredUpgradeItems.Add("LeatherGreased_DO", 4);
            armorCaptainChest.RequiredUpgradeItems.Add("FittingsIron_DO", 5);
            armorCaptainChest.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(armorCaptainChest.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // The legs repeat the chest's recipe exactly, including the upgrade of 4 leather and 5
            // iron fittings per level.
            ItemManager.Item armorCaptainLegs = new ItemManager.Item("warrior_glory", "ArmorCaptainLegs_DO");
            armorCaptainLegs.Crafting.Add("WarriorForge_DO", 1);
            armorCaptainLegs.RequiredItems.Add("LeatherGreased_DO", 12);
            armorCaptainLegs.RequiredItems.Add("FittingsIron_DO", 15);
            armorCaptainLegs.RequiredItems.Add("FittingsBronze_DO", 10);
            armorCaptainLegs.RequiredItems.Add("CoarseThread_DO", 6);
            armorCaptainLegs.RequiredUpgradeItems.Add("LeatherGreased_DO", 4);
            armorCaptainLegs.RequiredUpgradeItems.Add("FittingsIron_DO", 5);
            armorCaptainLegs.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(armorCaptainLegs.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // The Captain helmet swaps the bronze fittings for 5 Feathers and keeps the same
            // leather, iron fittings and thread as the chest.
            ItemManager.Item armorCaptainHelmet = new ItemManager.Item("warrior_glory", "ArmorCaptainHelmet_DO");
            armorCaptainHelmet.Crafting.Add("WarriorForge_DO", 1);
            armorCaptainHelmet.RequiredItems.Add("LeatherGreased_DO", 12);
            armorCaptainHelmet.RequiredItems.Add("FittingsIron_DO", 15);
            armorCaptainHelmet.RequiredItems.Add("CoarseThread_DO", 6);
            armorCaptainHelmet.RequiredItems.Add("Feathers", 5);
            armorCaptainHelmet.RequiredUpgradeItems.Add("LeatherGreased_DO", 4);
            armorCaptainHelmet.RequiredUpgradeItems.Add("FittingsIron_DO", 5);
            armorCaptainHelmet.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(armorCaptainHelmet.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // The cape takes 20 iron fittings (4 Iron) and 10 bronze fittings (2 Bronze), plus 6
            // RoundLog. Each upgrade level adds 7 fittings, which needs 2 crafts and leaves 3
            // spare fittings.
            ItemManager.Item armorCaptainCape = new ItemManager.Item("warrior_glory", "ArmorCaptainCape_DO");
            armorCaptainCape.Crafting.Add("WarriorForge_DO", 1);
            armorCaptainCape.RequiredItems.Add("LeatherGreased_DO", 8);
            armorCaptainCape.RequiredItems.Add("FittingsIron_DO", 20);
            armorCaptainCape.RequiredItems.Add("FittingsBronze_DO", 10);
            armorCaptainCape.RequiredItems.Add("RoundLog", 6);
            armorCaptainCape.RequiredUpgradeItems.Add("LeatherGreased_DO", 3);
            armorCaptainCape.RequiredUpgradeItems.Add("FittingsIron_DO", 7);
            armorCaptainCape.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(armorCaptainCape.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // The Captain belt needs forge level 4 and 10 Bloodbag. Its 10 iron fittings cost 2
            // Iron.
            ItemManager.Item armorCaptainBelt = new ItemManager.Item("warrior_glory", "ArmorCaptainBelt_DO");
            armorCaptainBelt.Crafting.Add("WarriorForge_DO", 4);
            armorCaptainBelt.RequiredItems.Add("LeatherGreased_DO", 10);
            armorCaptainBelt.RequiredItems.Add("FittingsIron_DO", 10);
            armorCaptainBelt.RequiredItems.Add("CoarseThread_DO", 10);
            armorCaptainBelt.RequiredItems.Add("Bloodbag", 10);
            armorCaptainBelt.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(armorCaptainBelt.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // The BogCultist chest takes 25 iron fittings (5 Iron). The matching legs, helmet and
            // cape use no fittings at all.
            ItemManager.Item armorBogCultistChest = new ItemManager.Item("warrior_glory", "ArmorBogCultistChest_DO");
            armorBogCultistChest.Crafting.Add("WarriorForge_DO", 1);
            armorBogCultistChest.RequiredItems.Add("CoarseThread_DO", 10);
            armorBogCultistChest.RequiredItems.Add("LeatherGreased_DO", 6);
            armorBogCultistChest.RequiredItems.Add("FittingsIron_DO", 25);
            armorBogCultistChest.RequiredUpgradeItems.Add("CoarseThread_DO", 4);
            armorBogCultistChest.RequiredUpgradeItems.Add("LeatherGreased_DO", 3);
            armorBogCultistChest.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(armorBogCultistChest.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // The legs cost only thread and leather, the same amounts as the chest minus its
            // fittings.
            ItemManager.Item armorBogCultistLegs = new ItemManager.Item("warrior_glory", "ArmorBogCultistLegs_DO");
            armorBogCultistLegs.Crafting.Add("WarriorForge_DO", 1);
            armorBogCultistLegs.RequiredItems.Add("CoarseThread_DO", 10);
            armorBogCultistLegs.RequiredItems.Add("LeatherGreased_DO", 6);
            armorBogCultistLegs.RequiredUpgradeItems.Add("CoarseThread_DO", 4);
            armorBogCultistLegs.RequiredUpgradeItems.Add("LeatherGreased_DO", 3);
            armorBogCultistLegs.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(armorBogCultistLegs.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // The helmet adds one TrophySkeleton to the shared thread-and-leather base. Its
            // per-level upgrade matches the chest and legs.
            ItemManager.Item armorBogCultistHelmet = new ItemManager.Item("warrior_glory", "ArmorBogCultistHelmet_DO");
            armorBogCultistHelmet.Crafting.Add("WarriorForge_DO", 1);
            armorBogCultistHelmet.RequiredItems.Add("CoarseThread_DO", 10);
            armorBogCultistHelmet.RequiredItems.Add("LeatherGreased_DO", 6);
            armorBogCultistHelmet.RequiredItems.Add("TrophySkeleton", 1);
            armorBogCultistHelmet.RequiredUpgradeItems.Add("CoarseThread_DO", 4);
            armorBogCultistHelmet.RequiredUpgradeItems.Add("LeatherGreased_DO", 3);
            armorBogCultistHelmet.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(armorBogCultistHelmet.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // The cape doubles the leather of the other BogCultist pieces to 12, and each upgrade
            // level takes 4 thread and 4 leather.
            ItemManager.Item armorBogCultistCape = new ItemManager.Item("warrior_glory", "ArmorBogCultistCape_DO");
            armorBogCultistCape.Crafting.Add("WarriorForge_DO", 1);
            armorBogCultistCape.RequiredItems.Add("CoarseThread_DO", 10);
            armorBogCultistCape.RequiredItems.Add("LeatherGreased_DO", 12);
            armorBogCultistCape.RequiredUpgradeItems.Add("CoarseThread_DO", 4);
            armorBogCultistCape.RequiredUpgradeItems.Add("LeatherGreased_DO", 4);
            armorBogCultistCape.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(armorBogCultistCape.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // This level-4 belt uses Chain and WitheredBone, and its 20 iron fittings are 4
            // crafts, so 4 Iron.
            ItemManager.Item armorBogCultistBelt = new ItemManager.Item("warrior_glory", "ArmorBogCultistBelt_DO");
            armorBogCultistBelt.Crafting.Add("WarriorForge_DO", 4);
            armorBogCultistBelt.RequiredItems.Add("Chain", 8);
            armorBogCultistBelt.RequiredItems.Add("FittingsIron_DO", 20);
            armorBogCultistBelt.RequiredItems.Add("WitheredBone", 3);
            armorBogCultistBelt.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(armorBogCultistBelt.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // The SnowTalon chest, legs and helmet share one recipe. The 15 silver fittings each
            // of them needs come to 3 Silver, and each upgrade level adds 5 fittings, which is 1
            // Silver.
            ItemManager.Item armorSnowTalonChest = new ItemManager.Item("warrior_glory", "ArmorSnowTalonChest_DO");
            armorSnowTalonChest.Crafting.Add("WarriorForge_DO", 1);
            armorSnowTalonChest.RequiredItems.Add("LeatherFrosted_DO", 12);
            armorSnowTalonChest.RequiredItems.Add("FittingsSilver_DO", 15);
            armorSnowTalonChest.RequiredItems.Add("CoarseThread_DO", 10);
            armorSnowTalonChest.RequiredUpgradeItems.Add("LeatherFrosted_DO", 4);
            armorSnowTalonChest.RequiredUpgradeItems.Add("FittingsSilver_DO", 5);
            armorSnowTalonChest.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(armorSnowTalonChest.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item armorSnowTalonLegs = new ItemManager.Item("warrior_glory", "ArmorSnowTalonLegs_DO");
            armorSnowTalonLegs.Crafting.Add("WarriorForge_DO", 1);
            armorSnowTalonLegs.RequiredItems.Add("LeatherFrosted_DO", 12);
            armorSnowTalonLegs.RequiredItems.Add("FittingsSilver_DO", 15);
            armorSnowTalonLegs.RequiredItems.Add("CoarseThread_DO", 10);
            armorSnowTalonLegs.RequiredUpgradeItems.Add("LeatherFrosted_DO", 4);
            armorSnowTalonLegs.RequiredUpgradeItems.Add("FittingsSilver_DO", 5);
            armorSnowTalonLegs.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(armorSnowTalonLegs.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item armorSnowTalonHelmet = new ItemManager.Item("warrior_glory", "ArmorSnowTalonHelmet_DO");
            armorSnowTalonHelmet.Crafting.Add("WarriorForge_DO", 1);
            armorSnowTalonHelmet.RequiredItems.Add("LeatherFrosted_DO", 12);
            armorSnowTalonHelmet.RequiredItems.Add("FittingsSilver_DO", 15);
            armorSnowTalonHelmet.RequiredItems.Add("CoarseThread_DO", 10);
            armorSnowTalonHelmet.RequiredUpgradeItems.Add("LeatherFrosted_DO", 4);
            armorSnowTalonHelmet.RequiredUpgradeItems.Add("FittingsSilver_DO", 5);
            armorSnowTalonHelmet.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(armorSnowTalonHelmet.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // The cape needs only 10 silver fittings (2 Silver) but 12 thread. Its upgrades charge
            // thread and leather and no fittings.
            ItemManager.Item armorSnowTalonCape = new ItemManager.Item("warrior_glory", "ArmorSnowTalonCape_DO");
            armorSnowTalonCape.Crafting.Add("WarriorForge_DO", 1);
            armorSnowTalonCape.RequiredItems.Add("LeatherFrosted_DO", 10);
            armorSnowTalonCape.RequiredItems.Add("CoarseThread_DO", 12);
            armorSnowTalonCape.RequiredItems.Add("FittingsSilver_DO", 10);
            armorSnowTalonCape.RequiredUpgradeItems.Add("LeatherFrosted_DO", 4);
            armorSnowTalonCape.RequiredUpgradeItems.Add("CoarseThread_DO", 4);
            armorSnowTalonCape.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(armorSnowTalonCape.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // BlackJuggernaut armour uses bars directly instead of fittings. The chest takes 50
            // BlackMetal, and each upgrade level takes 20, so reaching quality 3 costs 40 more.
            ItemManager.Item armorBlackJuggernautChest =
                new ItemManager.Item("warrior_glory", "ArmorBlackJuggernautChest_DO");
            armorBlackJuggernautChest.Crafting.Add("WarriorForge_DO", 1);
            armorBlackJuggernautChest.RequiredItems.Add("BlackMetal", 50);
            armorBlackJuggernautChest.RequiredItems.Add("LeatherTarred_DO", 10);
            armorBlackJuggernautChest.RequiredItems.Add("Chain", 5);
            armorBlackJuggernautChest.RequiredItems.Add("LinenThread", 10);
            armorBlackJuggernautChest.RequiredUpgradeItems.Add("BlackMetal", 20);
            armorBlackJuggernautChest.RequiredUpgradeItems.Add("LeatherTarred_DO", 4);
            armorBlackJuggernautChest.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(armorBlackJuggernautChest.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // The legs and helmet both need 35 BlackMetal with 15 per upgrade level. The legs add
            // 10 tarred leather and 5 Chain, while the helmet takes 6 leather and no Chain.
            ItemManager.Item armorBlackJuggernautLegs =
                new ItemManager.Item("warrior_glory", "ArmorBlackJuggernautLegs_DO");
            armorBlackJuggernautLegs.Crafting.Add("WarriorForge_DO", 1);
            armorBlackJuggernautLegs.RequiredItems.Add("BlackMetal", 35);
            armorBlackJuggernautLegs.RequiredItems.Add("LeatherTarred_DO", 10);
            armorBlackJuggernautLegs.RequiredItems.Add("Chain", 5);
            armorBlackJuggernautLegs.RequiredUpgradeItems.Add("BlackMetal", 15);
            armorBlackJuggernautLegs.RequiredUpgradeItems.Add("LeatherTarred_DO", 4);
            armorBlackJuggernautLegs.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(armorBlackJuggernautLegs.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item armorBlackJuggernautHelmet =
                new ItemManager.Item("warrior_glory", "ArmorBlackJuggernautHelmet_DO");
            armorBlackJuggernautHelmet.Crafting.Add("WarriorForge_DO", 1);
            armorBlackJuggernautHelmet.RequiredItems.Add("BlackMetal", 35);
            armorBlackJuggernautHelmet.RequiredItems.Add("LeatherTarred_DO", 6);
            armorBlackJuggernautHelmet.RequiredUpgradeItems.Add("BlackMetal", 15);
            armorBlackJuggernautHelmet.RequiredUpgradeItems.Add("LeatherTarred_DO", 3);
            armorBlackJuggernautHelmet.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(armorBlackJuggernautHelmet.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // The BlackJuggernaut cape is the only piece of its set made from blackmetal fittings:
            // 10 of them, which is 2 crafts and 2 BlackMetal.
            ItemManager.Item armorBlackJuggernautCape =
                new ItemManager.Item("warrior_glory", "ArmorBlackJuggernautCape_DO");
            armorBlackJuggernautCape.Crafting.Add("WarriorForge_DO", 1);
            armorBlackJuggernautCape.RequiredItems.Add("LinenThread", 30);
            armorBlackJuggernautCape.RequiredItems.Add("FittingsBlackmetal_DO", 10);
            armorBlackJuggernautCape.RequiredUpgradeItems.Add("LinenThread", 15);
            armorBlackJuggernautCape.RequiredUpgradeItems.Add("FittingsBlackmetal_DO", 5);
            MaterialReplacer.RegisterGameObjectForShaderSwap(armorBlackJuggernautCape.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // The Shogun chest takes 25 BlackMetal plus 30 blackmetal fittings. The fittings are 6
            // crafts, so 6 more BlackMetal and 31 in total.
            ItemManager.Item armorShogunChest = new ItemManager.Item("warrior_glory", "ArmorShogunChest_DO");
            armorShogunChest.Crafting.Add("WarriorForge_DO", 1);
            armorShogunChest.RequiredItems.Add("BlackMetal", 25);
            armorShogunChest.RequiredItems.Add("LeatherTarred_DO", 20);
            armorShogunChest.RequiredItems.Add("FittingsBlackmetal_DO", 30);
            armorShogunChest.RequiredItems.Add("LinenThread", 25);
            armorShogunChest.RequiredUpgradeItems.Add("BlackMetal", 10);
            armorShogunChest.RequiredUpgradeItems.Add("LeatherTarred_DO", 8);
            armorShogunChest.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(armorShogunChest.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // The legs halve the chest's leather to 10 and need 20 thread. Their per-level upgrade
            // of 10 BlackMetal and 8 leather matches the chest's.
            ItemManager.Item armorShogunLegs = new ItemManager.Item("warrior_glory", "ArmorShogunLegs_DO");
            armorShogunLegs.Crafting.Add("WarriorForge_DO", 1);
            armorShogunLegs.RequiredItems.Add("BlackMetal", 25);
            armorShogunLegs.RequiredItems.Add("LeatherTarred_DO", 10);
            armorShogunLegs.RequiredItems.Add("FittingsBlackmetal_DO", 30);
            armorShogunLegs.RequiredItems.Add("LinenThread", 20);
            armorShogunLegs.RequiredUpgradeItems.Add("BlackMetal", 10);
            armorShogunLegs.RequiredUpgradeItems.Add("LeatherTarred_DO", 8);
            armorShogunLegs.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(armorShogunLegs.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // The helmet replaces the leather with 2 HardAntler. Its upgrades cost 10 fittings per
            // level, which is 2 fittings crafts.
            ItemManager.Item armorShogunHelmet = new ItemManager.Item("warrior_glory", "ArmorShogunHelmet_DO");
            armorShogunHelmet.Crafting.Add("WarriorForge_DO", 1);
            armorShogunHelmet.RequiredItems.Add("BlackMetal", 25);
            armorShogunHelmet.RequiredItems.Add("FittingsBlackmetal_DO", 30);
            armorShogunHelmet.RequiredItems.Add("LinenThread", 15);
            armorShogunHelmet.RequiredItems.Add("HardAntler", 2);
            armorShogunHelmet.RequiredUpgradeItems.Add("BlackMetal", 10);
            armorShogunHelmet.RequiredUpgradeItems.Add("FittingsBlackmetal_DO", 10);
            armorShogunHelmet.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(armorShogunHelmet.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // The Shogun cape keeps the 25 BlackMetal and 30 fittings, and its upgrade costs match
            // the helmet's.
            ItemManager.Item armorShogunCape = new ItemManager.Item("warrior_glory", "ArmorShogunCape_DO");
            armorShogunCape.Crafting.Add("WarriorForge_DO", 1);
            armorShogunCape.RequiredItems.Add("BlackMetal", 25);
            armorShogunCape.RequiredItems.Add("FittingsBlackmetal_DO", 30);
            armorShogunCape.RequiredItems.Add("LinenThread", 10);
            armorShogunCape.RequiredUpgradeItems.Add("BlackMetal", 10);
            armorShogunCape.RequiredUpgradeItems.Add("FittingsBlackmetal_DO", 10);
            MaterialReplacer.RegisterGameObjectForShaderSwap(armorShogunCape.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // The Emir chest takes 30 blackmetal fittings (6 BlackMetal) on top of 10 direct
            // BlackMetal. Its upgrades spend tarred leather and BlackMetal.
            ItemManager.Item armorEmirChest = new ItemManager.Item("warrior_glory", "ArmorEmirChest_DO");
            armorEmirChest.Crafting.Add("WarriorForge_DO", 1);
            armorEmirChest.RequiredItems.Add("LeatherTarred_DO", 16);
            armorEmirChest.RequiredItems.Add("BlackMetal", 10);
            armorEmirChest.RequiredItems.Add("LinenThread", 15);
            armorEmirChest.RequiredItems.Add("FittingsBlackmetal_DO", 30);
            armorEmirChest.RequiredUpgradeItems.Add("LeatherTarred_DO", 6);
            armorEmirChest.RequiredUpgradeItems.Add("BlackMetal", 4);
            armorEmirChest.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(armorEmirChest.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // The Emir legs use no BlackMetal bars. Their 30 fittings (6 BlackMetal) are the only
            // metal cost, and upgrades use thread and leather.
            ItemManager.Item armorEmirLegs = new ItemManager.Item("warrior_glory", "ArmorEmirLegs_DO");
            armorEmirLegs.Crafting.Add("WarriorForge_DO", 1);
            armorEmirLegs.RequiredItems.Add("LinenThread", 30);
            armorEmirLegs.RequiredItems.Add("LeatherTarred_DO", 8);
            armorEmirLegs.RequiredItems.Add("FittingsBlackmetal_DO", 30);
            armorEmirLegs.RequiredUpgradeItems.Add("LinenThread", 10);
            armorEmirLegs.RequiredUpgradeItems.Add("LeatherTarred_DO", 3);
            armorEmirLegs.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(armorEmirLegs.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // The Emir helmet and cape each take 15 fittings (3 BlackMetal), and each upgrade
            // level adds 5 fittings, which is one craft.
            ItemManager.Item armorEmirHelmet = new ItemManager.Item("warrior_glory", "ArmorEmirHelmet_DO");
            armorEmirHelmet.Crafting.Add("WarriorForge_DO", 1);
            armorEmirHelmet.RequiredItems.Add("LinenThread", 20);
            armorEmirHelmet.RequiredItems.Add("FittingsBlackmetal_DO", 15);
            armorEmirHelmet.RequiredItems.Add("LeatherTarred_DO", 6);
            armorEmirHelmet.RequiredUpgradeItems.Add("LinenThread", 7);
            armorEmirHelmet.RequiredUpgradeItems.Add("FittingsBlackmetal_DO", 5);
            armorEmirHelmet.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(armorEmirHelmet.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item armorEmirCape = new ItemManager.Item("warrior_glory", "ArmorEmirCape_DO");
            armorEmirCape.Crafting.Add("WarriorForge_DO", 1);
            armorEmirCape.RequiredItems.Add("LinenThread", 25);
            armorEmirCape.RequiredItems.Add("FittingsBlackmetal_DO", 15);
            armorEmirCape.RequiredItems.Add("LeatherTarred_DO", 6);
            armorEmirCape.RequiredUpgradeItems.Add("LinenThread", 8);
            armorEmirCape.RequiredUpgradeItems.Add("FittingsBlackmetal_DO", 5);
            armorEmirCape.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(armorEmirCape.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // Wukong gear needs forge level 2. The chest uses 18 Carapace and 30 blackmetal
            // fittings (6 BlackMetal).
            ItemManager.Item armorWukongChest = new ItemManager.Item("warrior_glory", "ArmorWukongChest_DO");
            armorWukongChest.Crafting.Add("WarriorForge_DO", 2);
            armorWukongChest.RequiredItems.Add("Carapace", 18);
            armorWukongChest.RequiredItems.Add("LeatherSapped_DO", 8);
            armorWukongChest.RequiredItems.Add("LinenThread", 25);
            armorWukongChest.RequiredItems.Add("FittingsBlackmetal_DO", 30);
            armorWukongChest.RequiredUpgradeItems.Add("Carapace", 8);
            // ScaleHide appears only in the upgrade list. Crafting the chest needs none, and each
            // upgrade level takes 2, so quality 3 costs 4 ScaleHide in total.
            armorWukongChest.RequiredUpgradeItems.Add("ScaleHide", 2);
            armorWukongChest.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(armorWukongChest.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item armorWukongLegs = new ItemManager.Item("warrior_glory", "ArmorWukongLegs_DO");
            armorWukongLegs.Crafting.Add("WarriorForge_DO", 2);
            armorWukongLegs.RequiredItems.Add("Carapace", 18);
            armorWukongLegs.RequiredItems.Add("LeatherSapped_DO", 8);
            armorWukongLegs.RequiredItems.Add("LinenThread", 25);
            armorWukongLegs.RequiredItems.Add("FittingsBlackmetal_DO", 30);
            armorWukongLegs.RequiredUpgradeItems.Add("Carapace", 8);
            armorWukongLegs.RequiredUpgradeItems.Add("ScaleHide", 2);
            armorWukongLegs.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(armorWukongLegs.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // The Wukong helmet swaps the fittings for 2 Feathers but keeps the shared Carapace
            // and ScaleHide upgrade cost.
            ItemManager.Item armorWukongHelmet = new ItemManager.Item("warrior_glory", "ArmorWukongHelmet_DO");
            armorWukongHelmet.Crafting.Add("WarriorForge_DO", 2);
            armorWukongHelmet.RequiredItems.Add("Carapace", 18);
            armorWukongHelmet.RequiredItems.Add("LeatherSapped_DO", 8);
            armorWukongHelmet.RequiredItems.Add("LinenThread", 25);
            armorWukongHelmet.RequiredItems.Add("Feathers", 2);
            armorWukongHelmet.RequiredUpgradeItems.Add("Carapace", 8);
            armorWukongHelmet.RequiredUpgradeItems.Add("ScaleHide", 2);
            armorWukongHelmet.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(armorWukongHelmet.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // The Wukong cape drops Carapace. It uses 30 thread and 15 fittings (3 BlackMetal),
            // and its upgrades cost thread and fittings.
            ItemManager.Item armorWukongCape = new ItemManager.Item("warrior_glory", "ArmorWukongCape_DO");
            armorWukongCape.Crafting.Add("WarriorForge_DO", 2);
            armorWukongCape.RequiredItems.Add("LinenThread", 30);
            armorWukongCape.RequiredItems.Add("FittingsBlackmetal_DO", 15);
            armorWukongCape.RequiredItems.Add("LeatherSapped_DO", 6);
            armorWukongCape.RequiredUpgradeItems.Add("LinenThread", 10);
            armorWukongCape.RequiredUpgradeItems.Add("FittingsBlackmetal_DO", 5);
            armorWukongCape.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(armorWukongCape.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // The NocturneBlade chest, legs and helmet each take 40 iron fittings at forge level
            // 2. That is 8 crafts and 8 Iron per piece, and each upgrade level adds 20 fittings (4
            // Iron).
            ItemManager.Item armorNocturneBladeChest =
                new ItemManager.Item("warrior_glory", "ArmorNocturneBladeChest_DO");
            armorNocturneBladeChest.Crafting.Add("WarriorForge_DO", 2);
            armorNocturneBladeChest.RequiredItems.Add("LeatherSapped_DO", 14);
            armorNocturneBladeChest.RequiredItems.Add("FittingsIron_DO", 40);
            armorNocturneBladeChest.RequiredItems.Add("LinenThread", 12);
            armorNocturneBladeChest.RequiredUpgradeItems.Add("LeatherSapped_DO", 6);
            armorNocturneBladeChest.RequiredUpgradeItems.Add("FittingsIron_DO", 20);
            armorNocturneBladeChest.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(armorNocturneBladeChest.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item armorNocturneBladeLegs = new ItemManager.Item("warrior_glory", "ArmorNocturneBladeLegs_DO");
            armorNocturneBladeLegs.Crafting.Add("WarriorForge_DO", 2);
            armorNocturneBladeLegs.RequiredItems.Add("LeatherSapped_DO", 14);
            armorNocturneBladeLegs.RequiredItems.Add("FittingsIron_DO", 40);
            armorNocturneBladeLegs.RequiredItems.Add("LinenThread", 12);
            armorNocturneBladeLegs.RequiredUpgradeItems.Add("LeatherSapped_DO", 6);
            armorNocturneBladeLegs.RequiredUpgradeItems.Add("FittingsIron_DO", 20);
            armorNocturneBladeLegs.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(armorNocturneBladeLegs.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item armorNocturneBladeHelmet =
                new ItemManager.Item("warrior_glory", "ArmorNocturneBladeHelmet_DO");
            armorNocturneBladeHelmet.Crafting.Add("WarriorForge_DO", 2);
            armorNocturneBladeHelmet.RequiredItems.Add("LeatherSapped_DO", 14);
            armorNocturneBladeHelmet.RequiredItems.Add("FittingsIron_DO", 40);
            armorNocturneBladeHelmet.RequiredItems.Add("LinenThread", 12);
            armorNocturneBladeHelmet.RequiredUpgradeItems.Add("LeatherSapped_DO", 6);
            armorNocturneBladeHelmet.RequiredUpgradeItems.Add("FittingsIron_DO", 20);
            armorNocturneBladeHelmet.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(armorNocturneBladeHelmet.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // The NocturneBlade cape takes 30 iron fittings (6 Iron) and 24 thread. Unlike the
            // other three pieces, its upgrades cost leather and thread instead of fittings.
            ItemManager.Item armorNocturneBladeCape = new ItemManager.Item("warrior_glory", "ArmorNocturneBladeCape_DO");
            armorNocturneBladeCape.Crafting.Add("WarriorForge_DO", 2);
            armorNocturneBladeCape.RequiredItems.Add("LeatherSapped_DO", 10);
            armorNocturneBladeCape.RequiredItems.Add("FittingsIron_DO", 30);
            armorNocturneBladeCape.RequiredItems.Add("LinenThread", 24);
            armorNocturneBladeCape.RequiredUpgradeItems.Add("LeatherSapped_DO", 5);
            armorNocturneBladeCape.RequiredUpgradeItems.Add("LinenThread", 8);
            armorNocturneBladeCape.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(armorNocturneBladeCape.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // CharredWarlord gear needs forge level 3. The chest uses 35 FlametalNew plus 10
            // Charredskull, with 13 FlametalNew per upgrade level.
            ItemManager.Item armorCharredWarlordChest =
                new ItemManager.Item("warrior_glory", "ArmorCharredWarlordChest_DO");
            armorCharredWarlordChest.Crafting.Add("WarriorForge_DO", 3);
            armorCharredWarlordChest.RequiredItems.Add("FlametalNew", 35);
            armorCharredWarlordChest.RequiredItems.Add("LeatherCharred_DO", 6);
            armorCharredWarlordChest.RequiredItems.Add("LinenThread", 25);
            armorCharredWarlordChest.RequiredItems.Add("Charredskull", 10);
            armorCharredWarlordChest.RequiredUpgradeItems.Add("FlametalNew", 13);
            armorCharredWarlordChest.RequiredUpgradeItems.Add("LeatherCharred_DO", 2);
            armorCharredWarlordChest.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(armorCharredWarlordChest.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item armorCharredWarlordLegs =
                new ItemManager.Item("warrior_glory", "ArmorCharredWarlordLegs_DO");
            armorCharredWarlordLegs.Crafting.Add("WarriorForge_DO", 3);
            armorCharredWarlordLegs.RequiredItems.Add("FlametalNew", 25);
            armorCharredWarlordLegs.RequiredItems.Add("LeatherCharred_DO", 6);
            armorCharredWarlordLegs.RequiredItems.Add("LinenThread", 20);
            armorCharredWarlordLegs.RequiredItems.Add("Charredskull", 2);
            armorCharredWarlordLegs.RequiredUpgradeItems.Add("FlametalNew", 10);
            armorCharredWarlordLegs.RequiredUpgradeItems.Add("LeatherCharred_DO", 2);
            armorCharredWarlordLegs.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(armorCharredWarlordLegs.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // The helmet uses Chain and one TrophyCharredMelee instead of leather. Its upgrades
            // take 8 FlametalNew and 2 Chain per level.
            ItemManager.Item armorCharredWarlordHelmet =
                new ItemManager.Item("warrior_glory", "ArmorCharredWarlordHelmet_DO");
            armorCharredWarlordHelmet.Crafting.Add("WarriorForge_DO", 3);
            armorCharredWarlordHelmet.RequiredItems.Add("FlametalNew", 20);
            armorCharredWarlordHelmet.RequiredItems.Add("Chain", 7);
            armorCharredWarlordHelmet.RequiredItems.Add("TrophyCharredMelee", 1);
            armorCharredWarlordHelmet.RequiredUpgradeItems.Add("FlametalNew", 8);
            armorCharredWarlordHelmet.RequiredUpgradeItems.Add("Chain", 2);
            armorCharredWarlordHelmet.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(armorCharredWarlordHelmet.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // The CharredWarlord cape is the set's only user of flametal fittings: 15 of them,
            // which is 3 crafts and 3 FlametalNew.
            ItemManager.Item armorCharredWarlordCape =
                new ItemManager.Item("warrior_glory", "ArmorCharredWarlordCape_DO");
            armorCharredWarlordCape.Crafting.Add("WarriorForge_DO", 3);
            armorCharredWarlordCape.RequiredItems.Add("LeatherCharred_DO", 8);
            armorCharredWarlordCape.RequiredItems.Add("LinenThread", 30);
            armorCharredWarlordCape.RequiredItems.Add("FittingsFlametal_DO", 15);
            armorCharredWarlordCape.RequiredUpgradeItems.Add("LeatherCharred_DO", 3);
            armorCharredWarlordCape.RequiredUpgradeItems.Add("LinenThread", 12);
            armorCharredWarlordCape.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(armorCharredWarlordCape.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // The Oni chest needs 30 flametal fittings (6 FlametalNew) and 40 CharredBone at forge
            // level 3. Each upgrade level adds 10 fittings, which is 2 crafts.
            ItemManager.Item armorOniChest = new ItemManager.Item("warrior_glory", "ArmorOniChest_DO");
            armorOniChest.Crafting.Add("WarriorForge_DO", 3);
            armorOniChest.RequiredItems.Add("LeatherCharred_DO", 10);
            armorOniChest.RequiredItems.Add("FittingsFlametal_DO", 30);
            armorOniChest.RequiredItems.Add("LinenThread", 20);
            armorOniChest.RequiredItems.Add("CharredBone", 40);
            armorOniChest.RequiredUpgradeItems.Add("LeatherCharred_DO", 4);
            armorOniChest.RequiredUpgradeItems.Add("FittingsFlametal_DO", 10);
            armorOniChest.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(armorOniChest.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item armorOniLegs = new ItemManager.Item("warrior_glory", "ArmorOniLegs_DO");
            armorOniLegs.Crafting.Add("WarriorForge_DO", 3);
            armorOniLegs.RequiredItems.Add("LeatherCharred_DO", 12);
            armorOniLegs.RequiredItems.Add("FittingsFlametal_DO", 25);
            armorOniLegs.RequiredItems.Add("LinenThread", 20);
            armorOniLegs.RequiredUpgradeItems.Add("LeatherCharred_DO", 4);
            armorOniLegs.RequiredUpgradeItems.Add("FittingsFlametal_DO", 10);
            armorOniLegs.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(armorOniLegs.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // The Oni helmet uses 20 fittings (4 FlametalNew) and 2 BonemawSerpentTooth. Its
            // upgrade cost matches the chest's.
            ItemManager.Item armorOniHelmet = new ItemManager.Item("warrior_glory", "ArmorOniHelmet_DO");
            armorOniHelmet.Crafting.Add("WarriorForge_DO", 3);
            armorOniHelmet.RequiredItems.Add("LeatherCharred_DO", 8);
            armorOniHelmet.RequiredItems.Add("FittingsFlametal_DO", 20);
            armorOniHelmet.RequiredItems.Add("BonemawSerpentTooth", 2);
            armorOniHelmet.RequiredUpgradeItems.Add("LeatherCharred_DO", 4);
            armorOniHelmet.RequiredUpgradeItems.Add("FittingsFlametal_DO", 10);
            armorOniHelmet.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(armorOniHelmet.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // The stone spear is one of the few items made at the vanilla Workbench, passed as
            // ItemManager's enum. It can therefore be crafted before the forge exists.
            ItemManager.Item spearStone = new ItemManager.Item("warrior_glory", "SpearStone_DO");
            spearStone.Crafting.Add(ItemManager.CraftingTable.Workbench, 1);
            spearStone.RequiredItems.Add("Stone", 10);
            spearStone.RequiredItems.Add("Wood", 10);
            spearStone.RequiredItems.Add("LeatherScraps", 2);
            spearStone.RequiredUpgradeItems.Add("Stone", 5);
            spearStone.RequiredUpgradeItems.Add("Wood", 5);
            spearStone.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(spearStone.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // Bronze-tier weapons, including the spear, chakram, gladius, katana, scythe and
            // dagger, are all made at forge level 1. Most take LeatherResined_DO.
            ItemManager.Item spearBronze = new ItemManager.Item("warrior_glory", "SpearBronze_DO");
            spearBronze.Crafting.Add("WarriorForge_DO", 1);
            spearBronze.RequiredItems.Add("Bronze", 6);
            spearBronze.RequiredItems.Add("Wood", 10);
            spearBronze.RequiredItems.Add("LeatherResined_DO", 4);
            spearBronze.RequiredUpgradeItems.Add("Bronze", 3);
            spearBronze.RequiredUpgradeItems.Add("Wood", 5);
            spearBronze.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(spearBronze.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item spearSilver = new ItemManager.Item("warrior_glory", "SpearSilver_DO");
            spearSilver.Crafting.Add("WarriorForge_DO", 1);
            spearSilver.RequiredItems.Add("Silver", 25);
            spearSilver.RequiredItems.Add("Wood", 10);
            spearSilver.RequiredItems.Add("LeatherFrosted_DO", 6);
            spearSilver.RequiredUpgradeItems.Add("Silver", 10);
            spearSilver.RequiredUpgradeItems.Add("Wood", 5);
            spearSilver.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(spearSilver.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item spearBlackmetal = new ItemManager.Item("warrior_glory", "SpearBlackmetal_DO");
            spearBlackmetal.Crafting.Add("WarriorForge_DO", 1);
            spearBlackmetal.RequiredItems.Add("BlackMetal", 25);
            spearBlackmetal.RequiredItems.Add("FineWood", 10);
            spearBlackmetal.RequiredItems.Add("LinenThread", 5);
            spearBlackmetal.RequiredUpgradeItems.Add("BlackMetal", 10);
            spearBlackmetal.RequiredUpgradeItems.Add("FineWood", 5);
            spearBlackmetal.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(spearBlackmetal.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // The Mist spear needs forge level 2 and has three upgrade materials. Each level costs
            // 10 Iron, 5 Eitr and 1 Wisp, while the Bronze it takes at craft time is never charged
            // again.
            ItemManager.Item spearMist = new ItemManager.Item("warrior_glory", "SpearMist_DO");
            spearMist.Crafting.Add("WarriorForge_DO", 2);
            spearMist.RequiredItems.Add("Iron", 15);
            spearMist.RequiredItems.Add("Bronze", 10);
            spearMist.RequiredItems.Add("Eitr", 10);
            spearMist.RequiredItems.Add("Wisp", 3);
            spearMist.RequiredUpgradeItems.Add("Iron", 10);
            spearMist.RequiredUpgradeItems.Add("Eitr", 5);
            spearMist.RequiredUpgradeItems.Add("Wisp", 1);
            spearMist.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(spearMist.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // Flametal weapons move to forge level 3 and use Blackwood or CharredBone as their
            // second material.
            ItemManager.Item spearFlametal = new ItemManager.Item("warrior_glory", "SpearFlametal_DO");
            spearFlametal.Crafting.Add("WarriorForge_DO", 3);
            spearFlametal.RequiredItems.Add("FlametalNew", 12);
            spearFlametal.RequiredItems.Add("Blackwood", 10);
            spearFlametal.RequiredItems.Add("LeatherCharred_DO", 3);
            spearFlametal.RequiredUpgradeItems.Add("FlametalNew", 6);
            spearFlametal.RequiredUpgradeItems.Add("Blackwood", 5);
            spearFlametal.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(spearFlametal.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // The four chakram tiers (bronze, iron, blackmetal, flametal) each pair their metal
            // with that tier's leather or thread. Their upgrades cost roughly half the craft
            // amounts.
            ItemManager.Item chakramBronze = new ItemManager.Item("warrior_glory", "ChakramBronze_DO");
            chakramBronze.Crafting.Add("WarriorForge_DO", 1);
            chakramBronze.RequiredItems.Add("Bronze", 8);
            chakramBronze.RequiredItems.Add("LeatherResined_DO", 4);
            chakramBronze.RequiredItems.Add("Wood", 2);
            chakramBronze.RequiredUpgradeItems.Add("Bronze", 4);
            chakramBronze.RequiredUpgradeItems.Add("LeatherResined_DO", 2);
            chakramBronze.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(chakramBronze.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item chakramIron = new ItemManager.Item("warrior_glory", "ChakramIron_DO");
            chakramIron.Crafting.Add("WarriorForge_DO", 1);
            chakramIron.RequiredItems.Add("Iron", 20);
            chakramIron.RequiredItems.Add("LeatherGreased_DO", 4);
            chakramIron.RequiredItems.Add("Wood", 2);
            chakramIron.RequiredUpgradeItems.Add("Iron", 8);
            chakramIron.RequiredUpgradeItems.Add("LeatherGreased_DO", 2);
            chakramIron.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(chakramIron.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item chakramBlackmetal = new ItemManager.Item("warrior_glory", "ChakramBlackmetal_DO");
            chakramBlackmetal.Crafting.Add("WarriorForge_DO", 1);
            chakramBlackmetal.RequiredItems.Add("BlackMetal", 25);
            chakramBlackmetal.RequiredItems.Add("LinenThread", 5);
            chakramBlackmetal.RequiredItems.Add("FineWood", 2);
            chakramBlackmetal.RequiredUpgradeItems.Add("BlackMetal", 10);
            chakramBlackmetal.RequiredUpgradeItems.Add("LinenThread", 5);
            chakramBlackmetal.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(chakramBlackmetal.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item chakramFlametal = new ItemManager.Item("warrior_glory", "ChakramFlametal_DO");
            chakramFlametal.Crafting.Add("WarriorForge_DO", 3);
            chakramFlametal.RequiredItems.Add("FlametalNew", 12);
            chakramFlametal.RequiredItems.Add("LeatherCharred_DO", 2);
            chakramFlametal.RequiredItems.Add("Blackwood", 2);
            chakramFlametal.RequiredUpgradeItems.Add("FlametalNew", 6);
            chakramFlametal.RequiredUpgradeItems.Add("LeatherCharred_DO", 2);
            chakramFlametal.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(chakramFlametal.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // The gladius line runs bronze, iron, silver, blackmetal, mist, flametal and
            // bloodgold. Required forge levels go 1, 1, 1, 1, 2, 3, 4.
            ItemManager.Item gladiusBronze = new ItemManager.Item("warrior_glory", "GladiusBronze_DO");
            gladiusBronze.Crafting.Add("WarriorForge_DO", 1);
            gladiusBronze.RequiredItems.Add("Bronze", 8);
            gladiusBronze.RequiredItems.Add("LeatherResined_DO", 4);
            gladiusBronze.RequiredItems.Add("Wood", 4);
            gladiusBronze.RequiredUpgradeItems.Add("Bronze", 4);
            gladiusBronze.RequiredUpgradeItems.Add("LeatherResined_DO", 2);
            gladiusBronze.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(gladiusBronze.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item gladiusIron = new ItemManager.Item("warrior_glory", "GladiusIron_DO");
            gladiusIron.Crafting.Add("WarriorForge_DO", 1);
            gladiusIron.RequiredItems.Add("Iron", 20);
            gladiusIron.RequiredItems.Add("LeatherGreased_DO", 4);
            gladiusIron.RequiredItems.Add("Wood", 4);
            gladiusIron.RequiredUpgradeItems.Add("Iron", 10);
            gladiusIron.RequiredUpgradeItems.Add("LeatherGreased_DO", 2);
            gladiusIron.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(gladiusIron.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item gladiusSilver = new ItemManager.Item("warrior_glory", "GladiusSilver_DO");
            gladiusSilver.Crafting.Add("WarriorForge_DO", 1);
            gladiusSilver.RequiredItems.Add("Silver", 25);
            gladiusSilver.RequiredItems.Add("LeatherFrosted_DO", 6);
            gladiusSilver.RequiredItems.Add("Wood", 4);
            gladiusSilver.RequiredUpgradeItems.Add("Silver", 10);
            gladiusSilver.RequiredUpgradeItems.Add("LeatherFrosted_DO", 3);
            gladiusSilver.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(gladiusSilver.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item gladiusBlackmetal = new ItemManager.Item("warrior_glory", "GladiusBlackmetal_DO");
            gladiusBlackmetal.Crafting.Add("WarriorForge_DO", 1);
            gladiusBlackmetal.RequiredItems.Add("BlackMetal", 25);
            gladiusBlackmetal.RequiredItems.Add("LinenThread", 5);
            gladiusBlackmetal.RequiredItems.Add("FineWood", 4);
            gladiusBlackmetal.RequiredUpgradeItems.Add("BlackMetal", 10);
            gladiusBlackmetal.RequiredUpgradeItems.Add("LinenThread", 5);
            gladiusBlackmetal.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(gladiusBlackmetal.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item gladiusMist = new ItemManager.Item("warrior_glory", "GladiusMist_DO");
            gladiusMist.Crafting.Add("WarriorForge_DO", 2);
            gladiusMist.RequiredItems.Add("Iron", 15);
            gladiusMist.RequiredItems.Add("Bronze", 10);
            gladiusMist.RequiredItems.Add("Eitr", 10);
            gladiusMist.RequiredItems.Add("Wisp", 3);
            gladiusMist.RequiredUpgradeItems.Add("Iron", 10);
            gladiusMist.RequiredUpgradeItems.Add("Eitr", 5);
            gladiusMist.RequiredUpgradeItems.Add("Wisp", 1);
            gladiusMist.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(gladiusMist.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item gladiusFlametal = new ItemManager.Item("warrior_glory", "GladiusFlametal_DO");
            gladiusFlametal.Crafting.Add("WarriorForge_DO", 3);
            gladiusFlametal.RequiredItems.Add("FlametalNew", 12);
            gladiusFlametal.RequiredItems.Add("LeatherCharred_DO", 3);
            gladiusFlametal.RequiredItems.Add("CharredBone", 3);
            gladiusFlametal.RequiredUpgradeItems.Add("FlametalNew", 6);
            gladiusFlametal.RequiredUpgradeItems.Add("LeatherCharred_DO", 1);
            gladiusFlametal.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(gladiusFlametal.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // The bloodgold gladius needs forge level 4 and consumes one MoldSword as an
            // ingredient. Crafting it uses up that item from the player's inventory.
            ItemManager.Item gladiusBloodgold = new ItemManager.Item("warrior_glory", "GladiusBloodgold_DO");
            gladiusBloodgold.Crafting.Add("WarriorForge_DO", 4);
            gladiusBloodgold.RequiredItems.Add("Gold", 20);
            gladiusBloodgold.RequiredItems.Add("Frostwood", 10);
            gladiusBloodgold.RequiredItems.Add("MoldSword", 1);
            gladiusBloodgold.RequiredUpgradeItems.Add("Gold", 10);
            gladiusBloodgold.RequiredUpgradeItems.Add("Frostwood", 5);
            gladiusBloodgold.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(gladiusBloodgold.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // Heavy katanas follow the same metal ladder as the gladius, with slightly higher
            // leather costs at bronze tier: 6 against 4.
            ItemManager.Item katanaHeavyBronze = new ItemManager.Item("warrior_glory", "KatanaHeavyBronze_DO");
            katanaHeavyBronze.Crafting.Add("WarriorForge_DO", 1);
            katanaHeavyBronze.RequiredItems.Add("Bronze", 10);
            katanaHeavyBronze.RequiredItems.Add("LeatherResined_DO", 6);
            katanaHeavyBronze.RequiredItems.Add("Wood", 4);
            katanaHeavyBronze.RequiredUpgradeItems.Add("Bronze", 5);
            katanaHeavyBronze.RequiredUpgradeItems.Add("LeatherResined_DO", 2);
            katanaHeavyBronze.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(katanaHeavyBronze.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item katanaHeavySilver = new ItemManager.Item("warrior_glory", "KatanaHeavySilver_DO");
            katanaHeavySilver.Crafting.Add("WarriorForge_DO", 1);
            katanaHeavySilver.RequiredItems.Add("Silver", 25);
            katanaHeavySilver.RequiredItems.Add("LeatherFrosted_DO", 6);
            katanaHeavySilver.RequiredItems.Add("Wood", 4);
            katanaHeavySilver.RequiredUpgradeItems.Add("Silver", 10);
            katanaHeavySilver.RequiredUpgradeItems.Add("LeatherFrosted_DO", 2);
            katanaHeavySilver.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(katanaHeavySilver.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item katanaHeavyBlackmetal = new ItemManager.Item("warrior_glory", "KatanaHeavyBlackmetal_DO");
            katanaHeavyBlackmetal.Crafting.Add("WarriorForge_DO", 1);
            katanaHeavyBlackmetal.RequiredItems.Add("BlackMetal", 25);
            katanaHeavyBlackmetal.RequiredItems.Add("LinenThread", 5);
            katanaHeavyBlackmetal.RequiredItems.Add("FineWood", 4);
            katanaHeavyBlackmetal.RequiredUpgradeItems.Add("BlackMetal", 10);
            katanaHeavyBlackmetal.RequiredUpgradeItems.Add("LinenThread", 5);
            katanaHeavyBlackmetal.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(katanaHeavyBlackmetal.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // The flametal katana uses AskHide for both crafting and each upgrade level, 5 per
            // level, while its MorgenSinew is only paid once.
            ItemManager.Item katanaHeavyFlametal = new ItemManager.Item("warrior_glory", "KatanaHeavyFlametal_DO");
            katanaHeavyFlametal.Crafting.Add("WarriorForge_DO", 3);
            katanaHeavyFlametal.RequiredItems.Add("FlametalNew", 20);
            katanaHeavyFlametal.RequiredItems.Add("AskHide", 5);
            katanaHeavyFlametal.RequiredItems.Add("MorgenSinew", 3);
            katanaHeavyFlametal.RequiredUpgradeItems.Add("FlametalNew", 10);
            katanaHeavyFlametal.RequiredUpgradeItems.Add("AskHide", 5);
            katanaHeavyFlametal.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(katanaHeavyFlametal.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // The petal katana needs forge level 4 and uses no metal at all: BarkaBranch,
            // Frostwood and NornThread. Its upgrades cost 2 branches and 5 Frostwood per level.
            ItemManager.Item katanaHeavyPetal = new ItemManager.Item("warrior_glory", "KatanaHeavyPetal_DO");
            katanaHeavyPetal.Crafting.Add("WarriorForge_DO", 4);
            katanaHeavyPetal.RequiredItems.Add("BarkaBranch", 4);
            katanaHeavyPetal.RequiredItems.Add("Frostwood", 10);
            katanaHeavyPetal.RequiredItems.Add("NornThread", 5);
            katanaHeavyPetal.RequiredUpgradeItems.Add("BarkaBranch", 2);
            katanaHeavyPetal.RequiredUpgradeItems.Add("Frostwood", 5);
            katanaHeavyPetal.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(katanaHeavyPetal.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // These club prefab names end in "DO" with no underscore, unlike most other prefabs
            // here. The string must match the prefab in the bundle character for character.
            ItemManager.Item clubHeavyBoneDO = new ItemManager.Item("warrior_glory", "ClubHeavyBoneDO");
            clubHeavyBoneDO.Crafting.Add(ItemManager.CraftingTable.Workbench, 1);
            clubHeavyBoneDO.RequiredItems.Add("BoneFragments", 10);
            clubHeavyBoneDO.RequiredItems.Add("Wood", 10);
            clubHeavyBoneDO.RequiredItems.Add("LeatherScraps", 4);
            clubHeavyBoneDO.RequiredUpgradeItems.Add("BoneFragments", 10);
            clubHeavyBoneDO.RequiredUpgradeItems.Add("Wood", 5);
            clubHeavyBoneDO.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(clubHeavyBoneDO.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // The iron club needs 20 Iron with no fittings, and each upgrade level takes 10 Iron
            // and 5 RoundLog.
            ItemManager.Item clubHeavyIronDO = new ItemManager.Item("warrior_glory", "ClubHeavyIronDO");
            clubHeavyIronDO.Crafting.Add("WarriorForge_DO", 1);
            clubHeavyIronDO.RequiredItems.Add("Iron", 20);
            clubHeavyIronDO.RequiredItems.Add("RoundLog", 10);
            clubHeavyIronDO.RequiredItems.Add("Wood", 10);
            clubHeavyIronDO.RequiredUpgradeItems.Add("Iron", 10);
            clubHeavyIronDO.RequiredUpgradeItems.Add("RoundLog", 5);
            clubHeavyIronDO.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(clubHeavyIronDO.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item clubHeavySilverDO = new ItemManager.Item("warrior_glory", "ClubHeavySilverDO");
            clubHeavySilverDO.Crafting.Add("WarriorForge_DO", 1);
            clubHeavySilverDO.RequiredItems.Add("Silver", 30);
            clubHeavySilverDO.RequiredItems.Add("FineWood", 16);
            clubHeavySilverDO.RequiredItems.Add("LeatherFrosted_DO", 8);
            clubHeavySilverDO.RequiredUpgradeItems.Add("Silver", 15);
            clubHeavySilverDO.RequiredUpgradeItems.Add("RoundLog", 5);
            clubHeavySilverDO.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(clubHeavySilverDO.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // The Wukong club needs forge level 2 and YggdrasilWood. Its upgrades charge Iron and
            // YggdrasilWood, but not the Bronze or thread used at craft time.
            ItemManager.Item clubHeavyWukongDO = new ItemManager.Item("warrior_glory", "ClubHeavyWukongDO");
            clubHeavyWukongDO.Crafting.Add("WarriorForge_DO", 2);
            clubHeavyWukongDO.RequiredItems.Add("Iron", 30);
            clubHeavyWukongDO.RequiredItems.Add("Bronze", 15);
            clubHeavyWukongDO.RequiredItems.Add("YggdrasilWood", 10);
            clubHeavyWukongDO.RequiredItems.Add("LinenThread", 10);
            clubHeavyWukongDO.RequiredUpgradeItems.Add("Iron", 15);
            clubHeavyWukongDO.RequiredUpgradeItems.Add("YggdrasilWood", 5);
            clubHeavyWukongDO.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(clubHeavyWukongDO.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // The flametal club takes 2 MoltenCore once at craft time. Its upgrades cost only
            // FlametalNew and CharredBone, 15 and 8 per level.
            ItemManager.Item clubHeavyFlametalDO = new ItemManager.Item("warrior_glory", "ClubHeavyFlametalDO");
            clubHeavyFlametalDO.Crafting.Add("WarriorForge_DO", 3);
            clubHeavyFlametalDO.RequiredItems.Add("FlametalNew", 30);
            clubHeavyFlametalDO.RequiredItems.Add("CharredBone", 16);
            clubHeavyFlametalDO.RequiredItems.Add("MoltenCore", 2);
            clubHeavyFlametalDO.RequiredUpgradeItems.Add("FlametalNew", 15);
            clubHeavyFlametalDO.RequiredUpgradeItems.Add("CharredBone", 8);
            clubHeavyFlametalDO.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(clubHeavyFlametalDO.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // The variable names end in DO, but the scythe prefab names use "_DO". The prefab name
            // string is what has to match the bundle, not the variable name.
            ItemManager.Item scytheHeavyBronzeDO = new ItemManager.Item("warrior_glory", "ScytheHeavyBronze_DO");
            scytheHeavyBronzeDO.Crafting.Add("WarriorForge_DO", 1);
            scytheHeavyBronzeDO.RequiredItems.Add("Bronze", 10);
            scytheHeavyBronzeDO.RequiredItems.Add("Wood", 10);
            scytheHeavyBronzeDO.RequiredItems.Add("LeatherResined_DO", 4);
            scytheHeavyBronzeDO.RequiredUpgradeItems.Add("Bronze", 5);
            scytheHeavyBronzeDO.RequiredUpgradeItems.Add("Wood", 5);
            scytheHeavyBronzeDO.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(scytheHeavyBronzeDO.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item scytheHeavyIronDO = new ItemManager.Item("warrior_glory", "ScytheHeavyIron_DO");
            scytheHeavyIronDO.Crafting.Add("WarriorForge_DO", 1);
            scytheHeavyIronDO.RequiredItems.Add("Iron", 25);
            scytheHeavyIronDO.RequiredItems.Add("Wood", 10);
            scytheHeavyIronDO.RequiredItems.Add("LeatherGreased_DO", 6);
            scytheHeavyIronDO.RequiredUpgradeItems.Add("Iron", 12);
            scytheHeavyIronDO.RequiredUpgradeItems.Add("Wood", 5);
            scytheHeavyIronDO.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(scytheHeavyIronDO.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item scytheHeavyBlackmetalDO = new ItemManager.Item("warrior_glory", "ScytheHeavyBlackmetal_DO");
            scytheHeavyBlackmetalDO.Crafting.Add("WarriorForge_DO", 1);
            scytheHeavyBlackmetalDO.RequiredItems.Add("BlackMetal", 30);
            scytheHeavyBlackmetalDO.RequiredItems.Add("FineWood", 10);
            scytheHeavyBlackmetalDO.RequiredItems.Add("LinenThread", 5);
            scytheHeavyBlackmetalDO.RequiredUpgradeItems.Add("BlackMetal", 15);
            scytheHeavyBlackmetalDO.RequiredUpgradeItems.Add("LinenThread", 5);
            scytheHeavyBlackmetalDO.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(scytheHeavyBlackmetalDO.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // The flametal scythe uses the same metal and bone amounts as the flametal club, with
            // 6 charred leather in place of the MoltenCore.
            ItemManager.Item scytheHeavyFlametalDO = new ItemManager.Item("warrior_glory", "ScytheHeavyFlametal_DO");
            scytheHeavyFlametalDO.Crafting.Add("WarriorForge_DO", 3);
            scytheHeavyFlametalDO.RequiredItems.Add("FlametalNew", 30);
            scytheHeavyFlametalDO.RequiredItems.Add("CharredBone", 16);
            scytheHeavyFlametalDO.RequiredItems.Add("LeatherCharred_DO", 6);
            scytheHeavyFlametalDO.RequiredUpgradeItems.Add("FlametalNew", 15);
            scytheHeavyFlametalDO.RequiredUpgradeItems.Add("CharredBone", 8);
            scytheHeavyFlametalDO.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(scytheHeavyFlametalDO.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // The bone dagger pair is another Workbench item. A quality-2 upgrade costs 4
            // BoneFragments and 1 LeatherScraps.
            ItemManager.Item daggerDualBone = new ItemManager.Item("warrior_glory", "DaggerDualBone_DO");
            daggerDualBone.Crafting.Add(ItemManager.CraftingTable.Workbench, 1);
            daggerDualBone.RequiredItems.Add("BoneFragments", 8);
            daggerDualBone.RequiredItems.Add("LeatherScraps", 2);
            daggerDualBone.RequiredUpgradeItems.Add("BoneFragments", 4);
            daggerDualBone.RequiredUpgradeItems.Add("LeatherScraps", 1);
            daggerDualBone.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(daggerDualBone.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item daggerDualBronze = new ItemManager.Item("warrior_glory", "DaggerDualBronze_DO");
            daggerDualBronze.Crafting.Add("WarriorForge_DO", 1);
            daggerDualBronze.RequiredItems.Add("Bronze", 8);
            daggerDualBronze.RequiredItems.Add("LeatherResined_DO", 4);
            daggerDualBronze.RequiredItems.Add("Wood", 4);
            daggerDualBronze.RequiredUpgradeItems.Add("Bronze", 4);
            daggerDualBronze.RequiredUpgradeItems.Add("LeatherResined_DO", 2);
            daggerDualBronze.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(daggerDualBronze.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // The iron daggers take twice the leather of the iron gladius (8 against 4), and each
            // upgrade level charges 4 leather.
            ItemManager.Item daggerDualIron = new ItemManager.Item("warrior_glory", "DaggerDualIron_DO");
            daggerDualIron.Crafting.Add("WarriorForge_DO", 1);
            daggerDualIron.RequiredItems.Add("Iron", 20);
            daggerDualIron.RequiredItems.Add("LeatherGreased_DO", 8);
            daggerDualIron.RequiredItems.Add("Wood", 4);
            daggerDualIron.RequiredUpgradeItems.Add("Iron", 10);
            daggerDualIron.RequiredUpgradeItems.Add("LeatherGreased_DO", 4);
            daggerDualIron.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(daggerDualIron.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item daggerDualBlackmetal = new ItemManager.Item("warrior_glory", "DaggerDualBlackmetal_DO");
            daggerDualBlackmetal.Crafting.Add("WarriorForge_DO", 1);
            daggerDualBlackmetal.RequiredItems.Add("BlackMetal", 25);
            daggerDualBlackmetal.RequiredItems.Add("LinenThread", 5);
            daggerDualBlackmetal.RequiredItems.Add("FineWood", 6);
            daggerDualBlackmetal.RequiredUpgradeItems.Add("BlackMetal", 10);
            daggerDualBlackmetal.RequiredUpgradeItems.Add("LinenThread", 5);
            daggerDualBlackmetal.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(daggerDualBlackmetal.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item daggerDualFlametal = new ItemManager.Item("warrior_glory", "DaggerDualFlametal_DO");
            daggerDualFlametal.Crafting.Add("WarriorForge_DO", 3);
            daggerDualFlametal.RequiredItems.Add("FlametalNew", 16);
            daggerDualFlametal.RequiredItems.Add("LeatherCharred_DO", 6);
            daggerDualFlametal.RequiredItems.Add("CharredBone", 12);
            daggerDualFlametal.RequiredUpgradeItems.Add("FlametalNew", 8);
            daggerDualFlametal.RequiredUpgradeItems.Add("LeatherCharred_DO", 2);
            daggerDualFlametal.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(daggerDualFlametal.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // The claw prefab names also end in "DO" without an underscore, like the clubs. The
            // bone claws are made at the Workbench.
            ItemManager.Item clawDualBone = new ItemManager.Item("warrior_glory", "ClawDualBoneDO");
            clawDualBone.Crafting.Add(ItemManager.CraftingTable.Workbench, 1);
            clawDualBone.RequiredItems.Add("BoneFragments", 8);
            clawDualBone.RequiredItems.Add("LeatherScraps", 4);
            clawDualBone.RequiredItems.Add("Wood", 4);
            clawDualBone.RequiredUpgradeItems.Add("BoneFragments", 4);
            clawDualBone.RequiredUpgradeItems.Add("LeatherScraps", 2);
            clawDualBone.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(clawDualBone.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item clawDualIron = new ItemManager.Item("warrior_glory", "ClawDualIronDO");
            clawDualIron.Crafting.Add("WarriorForge_DO", 1);
            clawDualIron.RequiredItems.Add("Iron", 20);
            clawDualIron.RequiredItems.Add("LeatherGreased_DO", 4);
            clawDualIron.RequiredItems.Add("Wood", 4);
            clawDualIron.RequiredUpgradeItems.Add("Iron", 10);
            clawDualIron.RequiredUpgradeItems.Add("LeatherGreased_DO", 2);
            clawDualIron.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(clawDualIron.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item clawDualSilver = new ItemManager.Item("warrior_glory", "ClawDualSilverDO");
            clawDualSilver.Crafting.Add("WarriorForge_DO", 1);
            clawDualSilver.RequiredItems.Add("Silver", 25);
            clawDualSilver.RequiredItems.Add("LeatherFrosted_DO", 4);
            clawDualSilver.RequiredItems.Add("FineWood", 4);
            clawDualSilver.RequiredUpgradeItems.Add("Silver", 10);
            clawDualSilver.RequiredUpgradeItems.Add("LeatherFrosted_DO", 2);
            clawDualSilver.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(clawDualSilver.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item clawDualBlackmetal = new ItemManager.Item("warrior_glory", "ClawDualBlackmetalDO");
            clawDualBlackmetal.Crafting.Add("WarriorForge_DO", 1);
            clawDualBlackmetal.RequiredItems.Add("BlackMetal", 25);
            clawDualBlackmetal.RequiredItems.Add("LinenThread", 5);
            clawDualBlackmetal.RequiredItems.Add("FineWood", 4);
            clawDualBlackmetal.RequiredUpgradeItems.Add("BlackMetal", 10);
            clawDualBlackmetal.RequiredUpgradeItems.Add("LinenThread", 5);
            clawDualBlackmetal.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(clawDualBlackmetal.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // The flametal claws need 2 MoltenCore and 4 Blackwood once. Their upgrades charge
            // only FlametalNew and charred leather.
            ItemManager.Item clawDualFlametal = new ItemManager.Item("warrior_glory", "ClawDualFlametalDO");
            clawDualFlametal.Crafting.Add("WarriorForge_DO", 3);
            clawDualFlametal.RequiredItems.Add("FlametalNew", 25);
            clawDualFlametal.RequiredItems.Add("LeatherCharred_DO", 4);
            clawDualFlametal.RequiredItems.Add("MoltenCore", 2);
            clawDualFlametal.RequiredItems.Add("Blackwood", 4);
            clawDualFlametal.RequiredUpgradeItems.Add("FlametalNew", 10);
            clawDualFlametal.RequiredUpgradeItems.Add("LeatherCharred_DO", 2);
            clawDualFlametal.CraftAmount = 1;
            MaterialReplacer.RegisterGameObjectForShaderSwap(clawDualFlametal.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // Throwables are crafted in stacks. One craft turns 6 Flint and 2 LeatherScraps into
            // 100 knives, so a stack of 100 costs 6 Flint. None of the throwables lists upgrade
            // items.
            ItemManager.Item offhandThrowingKnifeFlintDO = new ItemManager.Item("warrior_glory", "OffhandThrowingKnifeFlint_DO");
            offhandThrowingKnifeFlintDO.Crafting.Add(ItemManager.CraftingTable.Workbench, 1);
            offhandThrowingKnifeFlintDO.RequiredItems.Add("Flint", 6);
            offhandThrowingKnifeFlintDO.RequiredItems.Add("LeatherScraps", 2);
            offhandThrowingKnifeFlintDO.CraftAmount = 100;
            MaterialReplacer.RegisterGameObjectForShaderSwap(offhandThrowingKnifeFlintDO.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // Although it is bronze tier, this needs forge level 4, while the bronze melee weapons
            // need only level 1. The same holds for the iron shuriken.
            ItemManager.Item offhandThrowingKnifeBronzeDO =
                new ItemManager.Item("warrior_glory", "OffhandThrowingKnifeBronze_DO");
            offhandThrowingKnifeBronzeDO.Crafting.Add("WarriorForge_DO", 4);
            offhandThrowingKnifeBronzeDO.RequiredItems.Add("Bronze", 2);
            offhandThrowingKnifeBronzeDO.RequiredItems.Add("Wood", 10);
            offhandThrowingKnifeBronzeDO.CraftAmount = 100;
            MaterialReplacer.RegisterGameObjectForShaderSwap(offhandThrowingKnifeBronzeDO.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item offhandThrowingKnifeSilverDO =
                new ItemManager.Item("warrior_glory", "OffhandThrowingKnifeSilver_DO");
            // The silver knives need only 2 Silver for 100, with no wood or leather.
            offhandThrowingKnifeSilverDO.Crafting.Add("WarriorForge_DO", 4);
            offhandThrowingKnifeSilverDO.RequiredItems.Add("Silver", 2);
            offhandThrowingKnifeSilverDO.CraftAmount = 100;
            MaterialReplacer.RegisterGameObjectForShaderSwap(offhandThrowingKnifeSilverDO.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item offhandThrowingShurikenIronDO =
                new ItemManager.Item("warrior_glory", "OffhandThrowingShurikenIron_DO");
            offhandThrowingShurikenIronDO.Crafting.Add("WarriorForge_DO", 4);
            offhandThrowingShurikenIronDO.RequiredItems.Add("Iron", 2);
            offhandThrowingShurikenIronDO.CraftAmount = 100;
            MaterialReplacer.RegisterGameObjectForShaderSwap(offhandThrowingShurikenIronDO.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item offhandThrowingShurikenBlackmetalDO =
                new ItemManager.Item("warrior_glory", "OffhandThrowingShurikenBlackmetal_DO");
            offhandThrowingShurikenBlackmetalDO.Crafting.Add("WarriorForge_DO", 4);
            offhandThrowingShurikenBlackmetalDO.RequiredItems.Add("BlackMetal", 2);
            offhandThrowingShurikenBlackmetalDO.CraftAmount = 100;
            MaterialReplacer.RegisterGameObjectForShaderSwap(offhandThrowingShurikenBlackmetalDO.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item offhandThrowingShurikenFlametalDO =
                new ItemManager.Item("warrior_glory", "OffhandThrowingShurikenFlametal_DO");
            // The flametal shuriken requires forge level 6, the highest minimum among the
            // shuriken.
            offhandThrowingShurikenFlametalDO.Crafting.Add("WarriorForge_DO", 6);
            offhandThrowingShurikenFlametalDO.RequiredItems.Add("FlametalNew", 2);
            offhandThrowingShurikenFlametalDO.CraftAmount = 100;
            MaterialReplacer.RegisterGameObjectForShaderSwap(offhandThrowingShurikenFlametalDO.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            // Javelins come in stacks of 20. The wooden ones cost 20 Wood per stack, which is one
            // Wood per javelin.
            ItemManager.Item offhandThrowingJavelinWoodDO = new ItemManager.Item("warrior_glory", "OffhandThrowingJavelinWood_DO");
            offhandThrowingJavelinWoodDO.Crafting.Add("WarriorForge_DO", 4);
            offhandThrowingJavelinWoodDO.RequiredItems.Add("Wood", 20);
            offhandThrowingJavelinWoodDO.CraftAmount = 20;
            MaterialReplacer.RegisterGameObjectForShaderSwap(offhandThrowingJavelinWoodDO.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item offhandThrowingJavelinIronDO =
                new ItemManager.Item("warrior_glory", "OffhandThrowingJavelinIron_DO");
            offhandThrowingJavelinIronDO.Crafting.Add("WarriorForge_DO", 4);
            offhandThrowingJavelinIronDO.RequiredItems.Add("Iron", 2);
            offhandThrowingJavelinIronDO.RequiredItems.Add("Wood", 20);
            offhandThrowingJavelinIronDO.CraftAmount = 20;
            MaterialReplacer.RegisterGameObjectForShaderSwap(offhandThrowingJavelinIronDO.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item offhandThrowingJavelinSilverDO =
                new ItemManager.Item("warrior_glory", "OffhandThrowingJavelinSilver_DO");
            offhandThrowingJavelinSilverDO.Crafting.Add("WarriorForge_DO", 4);
            offhandThrowingJavelinSilverDO.RequiredItems.Add("Silver", 2);
            // The silver javelin uses RoundLog as its shaft material, the blackmetal one uses
            // FineWood, and the flametal one uses Blackwood, each at 10 or 20 per stack of 20.
            offhandThrowingJavelinSilverDO.RequiredItems.Add("RoundLog", 10);
            offhandThrowingJavelinSilverDO.CraftAmount = 20;
            MaterialReplacer.RegisterGameObjectForShaderSwap(offhandThrowingJavelinSilverDO.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item offhandThrowingJavelinBlackmetalDO =
                new ItemManager.Item("warrior_glory", "OffhandThrowingJavelinBlackmetal_DO");
            offhandThrowingJavelinBlackmetalDO.Crafting.Add("WarriorForge_DO", 4);
            offhandThrowingJavelinBlackmetalDO.RequiredItems.Add("BlackMetal", 2);
            offhandThrowingJavelinBlackmetalDO.RequiredItems.Add("FineWood", 10);
            offhandThrowingJavelinBlackmetalDO.CraftAmount = 20;
            MaterialReplacer.RegisterGameObjectForShaderSwap(offhandThrowingJavelinBlackmetalDO.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item offhandThrowingJavelinFlametalDO =
                new ItemManager.Item("warrior_glory", "OffhandThrowingJavelinFlametal_DO");
            offhandThrowingJavelinFlametalDO.Crafting.Add("WarriorForge_DO", 6);
            offhandThrowingJavelinFlametalDO.RequiredItems.Add("FlametalNew", 2);
            offhandThrowingJavelinFlametalDO.RequiredItems.Add("Blackwood", 20);
            offhandThrowingJavelinFlametalDO.CraftAmount = 20;
            MaterialReplacer.RegisterGameObjectForShaderSwap(offhandThrowingJavelinFlametalDO.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item offhandThrowingJavelinBloodgoldDO =
                new ItemManager.Item("warrior_glory", "OffhandThrowingJavelinBloodgold_DO");
            // At forge level 7, the bloodgold javelin has the highest minimum station level of any
            // recipe in this method.
            offhandThrowingJavelinBloodgoldDO.Crafting.Add("WarriorForge_DO", 7);
            offhandThrowingJavelinBloodgoldDO.RequiredItems.Add("Gold", 2);
            offhandThrowingJavelinBloodgoldDO.RequiredItems.Add("Frostwood", 10);
            offhandThrowingJavelinBloodgoldDO.CraftAmount = 20;
            MaterialReplacer.RegisterGameObjectForShaderSwap(offhandThrowingJavelinBloodgoldDO.Prefab,
                MaterialReplacer.ShaderType.UseUnityShader);

            #endregion

            // PatchAll scans this assembly for Harmony patch classes and applies them under the
            // plugin's Harmony id. It runs only after every system and item above has been set up.
            Assembly assembly = Assembly.GetExecutingAssembly();
            _harmony.PatchAll(assembly);
            // The watcher starts last, so config reloads can only arrive once everything that
            // reads those settings exists.
            SetupWatcher();
        }

        /// <summary>
        /// Writes the current entry values back to the .cfg file when the plugin's GameObject is
        /// destroyed. If the watcher is still running, that write can itself raise a Changed event.
        /// </summary>
        private void OnDestroy()
        {
            Config.Save();
        }

        /// <summary>
        /// Starts watching the plugin's own .cfg file and routes every change, creation or rename
        /// of it to ReadConfigValues.
        /// </summary>
        private void SetupWatcher()
        {
            // The filter is the bare file name rather than a pattern, so edits to other plugins'
            // configs in the same folder raise no events here.
            // Held in a field: a watcher that nothing references can be collected, and then no
            // event is raised any more.
            FileSystemWatcher watcher = _watcher = new FileSystemWatcher(BepInEx.Paths.ConfigPath, ConfigFileName);
            // All three event types go to the same handler. Editors that save through a temporary
            // file and then rename it raise Renamed or Created rather than Changed.
            watcher.Changed += ReadConfigValues;
            watcher.Created += ReadConfigValues;
            watcher.Renamed += ReadConfigValues;
            // With subdirectories included, a file with the same name in a subfolder also triggers
            // ReadConfigValues, which always reloads the file at ConfigFileFullPath.
            watcher.IncludeSubdirectories = true;
            // BepInEx's synchronizing object delivers the watcher's events on Unity's main thread,
            // so Config.Reload and any SettingChanged handlers do not run on a thread-pool thread.
            watcher.SynchronizingObject = ThreadingHelper.SynchronizingObject;
            watcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Called for each watcher event. The event arguments are not used, because the handler
        /// always reloads the whole plugin config file.
        /// </summary>
        private void ReadConfigValues(object sender, FileSystemEventArgs e)
        {
            // Stops when the file has just been removed or renamed away, so Reload never runs
            // against a missing file.
            if (!File.Exists(ConfigFileFullPath)) return;
            try
            {
                Warrior_GloryLogger.LogDebug("ReadConfigValues called");
                // Reload re-reads every entry from disk. Values copied into statics in Awake, such
                // as EnableGeneratedConfigs and UseCustomResources, stay as they were until the
                // next restart.
                Config.Reload();
            }
            catch
            {
                // Any exception from Reload is caught and dropped without its details. Only these
                // two fixed lines reach the log, and the game keeps running.
                Warrior_GloryLogger.LogError($"There was an issue loading your {ConfigFileName}");
                Warrior_GloryLogger.LogError("Please check your config entries for spelling and format!");
            }
        }

        #region ConfigOptions

        /// <summary>
        /// Binds an entry and registers it with ConfigSync in one step. Every synced setting of the
        /// plugin, including those created through ContentDisableSystem's callback, goes through
        /// here. Passing false for synchronizedSetting keeps the value local while still
        /// registering it.
        /// </summary>
        private ConfigEntry<T> config<T>(string group, string name, T value, ConfigDescription description,
            bool synchronizedSetting = true)
        {
            // A new description is built so the tag appears in the file and in config UIs. For
            // example, "Lock Configuration" becomes "If on, the configuration is locked and can be
            // changed by server admins only. [Synced with Server]". Acceptable values and tags are
            // carried over unchanged.
            ConfigDescription extendedDescription =
                new(
                    description.Description +
                    (synchronizedSetting ? " [Synced with Server]" : " [Not Synced with Server]"),
                    description.AcceptableValues, description.Tags);
            // Binding the same group and name a second time returns the existing entry, and the
            // description from the first bind remains the one shown.
            ConfigEntry<T> configEntry = Config.Bind(group, name, value, extendedDescription);

            // Enrols the entry with the plugin's ConfigSync channel. When a client joins a server,
            // the server's value replaces the local one for synced entries.
            SyncedConfigEntry<T> syncedConfigEntry = ConfigSync.AddConfigEntry(configEntry);
            // Set after registering: true makes the server's value win, while false keeps the
            // entry registered but local to each machine.
            syncedConfigEntry.SynchronizedConfig = synchronizedSetting;

            return configEntry;
        }

        /// <summary>
        /// Convenience overload for a plain string description. It wraps the string in a
        /// ConfigDescription with no acceptable-value list and defers to the overload above.
        /// </summary>
        private ConfigEntry<T> config<T>(string group, string name, T value, string description,
            bool synchronizedSetting = true)
        {
            return config(group, name, value, new ConfigDescription(description), synchronizedSetting);
        }

        /// <summary>
        /// A settings object in the form that BepInEx's Configuration Manager reads by field name
        /// from an entry's description tags. A null field leaves that aspect at its default.
        /// </summary>
        private class ConfigurationManagerAttributes
        {
            /// <summary>
            /// Order sorts entries within a section, and Browsable set to false hides an entry from
            /// the manager window.
            /// </summary>
            [UsedImplicitly] public int? Order;
            [UsedImplicitly] public bool? Browsable;
            /// <summary>
            /// Category overrides the section heading shown in the manager, and CustomDrawer
            /// replaces the default editor control for the entry.
            /// </summary>
            [UsedImplicitly] public string? Category;
            [UsedImplicitly] public Action<BepInEx.Configuration.ConfigEntryBase>? CustomDrawer;
        }

        #endregion
    }
}
