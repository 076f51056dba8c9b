/*
 * Registers the mod's scythes, chakrams, throwing knives, shurikens and javelins with the PoV API
 * as custom weapon types and biome-tagged item bases, but only when that plugin is loaded.
 * Initialize checks a one-time flag and the BepInEx chainloader for the plugin GUID, then calls
 * into the nested PoVBridge, whose methods hold every use of the API types. Any exception from the
 * bridge is caught and logged as a warning. The bridge checks for two API features, registers each
 * type with its translations, then registers item prefabs under the key returned for that type,
 * counting successes for a summary log.
 */
using BepInEx.Bootstrap;
using BepInEx.Logging;
using DistantOrigins;
using System;
using System.Runtime.CompilerServices;
using Valheiman.Api;

namespace Warrior_Glory
{
    internal static class PoVCompatibility
    {
        internal const string PluginGUID = "treextr.pathofvalheiman";

        /// <summary>
        /// Set before the bridge call, so a failed initialization is not retried on later calls.
        /// </summary>
        private static bool _initialized;

        internal static void Initialize(ManualLogSource logger)
        {
            // Without the GUID in Chainloader.PluginInfos, this returns and no PoVBridge code
            // runs.
            if (_initialized || !Chainloader.PluginInfos.ContainsKey(PluginGUID))
                return;
            _initialized = true;

            // An exception thrown part-way through RegisterWeapons ends registration at that point
            // and is only logged.
            try
            {
                PoVBridge.Initialize(logger);
            }
            catch (Exception ex)
            {
                logger.LogWarning($"[PoV] Compatibility initialization failed: {ex}");
            }
        }

        /// <summary>
        /// NoInlining on its entry points keeps these calls from being inlined into the guarded
        /// caller, so the PoV API types are resolved only when these methods actually run.
        /// </summary>
        private static class PoVBridge
        {
            /// <summary>
            /// Incremented on each successful registration and read only by the summary log in
            /// Initialize.
            /// </summary>
            private static int _registeredTypes;
            private static int _registeredItems;

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void Initialize(ManualLogSource logger)
            {
                // Both features are required. If either is missing, nothing is registered and the
                // counters stay at zero.
                if (!Pov.Has("items.weapon-types") || !Pov.Has("items.bases"))
                {
                    logger.LogInfo("[PoV] Installed version does not support custom weapon types and item bases.");
                    return;
                }

                RegisterWeapons(logger);
                logger.LogInfo($"[PoV] Compatibility initialized: {_registeredTypes} weapon types, {_registeredItems} item bases.");
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private static void RegisterWeapons(ManualLogSource logger)
            {
                // RegisterType returns the key the API assigned, or an empty string on failure.
                // Passing that to RegisterBase turns every base of a failed type into a silent
                // no-op.
                var scytheType = RegisterType(logger, new WeaponType
                {
                    Key = "scythes",
                    Attributes = WeaponAttributes.Intelligence,
                    Grip = WeaponGrip.TwoHanded,
                    Fight = WeaponFight.Melee,
                    Style = WeaponStyle.Slashing,
                    SkillsFrom = PovWeapon.Unarmed,
                    BonusesFrom = PovWeapon.Unarmed
                }, PoVLocalization.Scythes);
                RegisterBase(logger, scytheType, "ScytheHeavyBronze_DO", "BlackForest");
                RegisterBase(logger, scytheType, "ScytheHeavyIron_DO", "Swamp");
                RegisterBase(logger, scytheType, "ScytheHeavyBlackmetal_DO", "Plains");
                RegisterBase(logger, scytheType, "ScytheHeavyFlametal_DO", "Ashlands");

                var chakramType = RegisterType(logger, new WeaponType
                {
                    Key = "chakrams",
                    Attributes = WeaponAttributes.Dexterity,
                    Grip = WeaponGrip.OneHanded,
                    Fight = WeaponFight.Melee,
                    Style = WeaponStyle.Circular,
                    SkillsFrom = PovWeapon.TwoHandedSword,
                    BonusesFrom = PovWeapon.TwoHandedSword
                }, PoVLocalization.Chakrams);
                RegisterBase(logger, chakramType, "ChakramBronze_DO", "BlackForest");
                RegisterBase(logger, chakramType, "ChakramIron_DO", "Swamp");
                RegisterBase(logger, chakramType, "ChakramBlackmetal_DO", "Plains");
                RegisterBase(logger, chakramType, "ChakramFlametal_DO", "Ashlands");

                // Unlike scythes and chakrams, the three ranged types set only BonusesFrom and
                // leave SkillsFrom at its default.
                var throwingKnifeType = RegisterType(logger, new WeaponType
                {
                    Key = "throwing-knives",
                    Attributes = WeaponAttributes.Dexterity,
                    Grip = WeaponGrip.OneHanded,
                    Fight = WeaponFight.Ranged,
                    Style = WeaponStyle.Circular,
                    BonusesFrom = PovWeapon.TwoHandedSword
                }, PoVLocalization.ThrowingKnives);
                RegisterBase(logger, throwingKnifeType, "OffhandThrowingKnifeFlint_DO", "Meadows");
                RegisterBase(logger, throwingKnifeType, "OffhandThrowingKnifeBronze_DO", "BlackForest");
                RegisterBase(logger, throwingKnifeType, "OffhandThrowingKnifeSilver_DO", "Mountain");

                var shurikenType = RegisterType(logger, new WeaponType
                {
                    Key = "shurikens",
                    Attributes = WeaponAttributes.Dexterity,
                    Grip = WeaponGrip.OneHanded,
                    Fight = WeaponFight.Ranged,
                    Style = WeaponStyle.Circular,
                    BonusesFrom = PovWeapon.TwoHandedSword
                }, PoVLocalization.Shurikens);
                RegisterBase(logger, shurikenType, "OffhandThrowingShurikenIron_DO", "Swamp");
                RegisterBase(logger, shurikenType, "OffhandThrowingShurikenBlackmetal_DO", "Plains");
                RegisterBase(logger, shurikenType, "OffhandThrowingShurikenFlametal_DO", "Ashlands");

                var javelinType = RegisterType(logger, new WeaponType
                {
                    Key = "javelins",
                    Attributes = WeaponAttributes.Intelligence,
                    Grip = WeaponGrip.OneHanded,
                    Fight = WeaponFight.Ranged,
                    Style = WeaponStyle.Circular,
                    BonusesFrom = PovWeapon.TwoHandedSpear
                }, PoVLocalization.Javelins);
                RegisterBase(logger, javelinType, "OffhandThrowingJavelinWood_DO", "Meadows");
                RegisterBase(logger, javelinType, "OffhandThrowingJavelinIron_DO", "Swamp");
                RegisterBase(logger, javelinType, "OffhandThrowingJavelinSilver_DO", "Mountain");
                RegisterBase(logger, javelinType, "OffhandThrowingJavelinBlackmetal_DO", "Plains");
                RegisterBase(logger, javelinType, "OffhandThrowingJavelinFlametal_DO", "Ashlands");
                RegisterBase(logger, javelinType, "OffhandThrowingJavelinBloodgold_DO", "DeepNorth");
            }

            /// <summary>
            /// The English entry fills the definition's own Name, Single, Adjective and With and is
            /// not added to Languages. Every other entry becomes a WeaponTypeWords keyed by its
            /// language name. Of is copied only when non-empty. A list without an English entry
            /// leaves the base fields unset.
            /// </summary>
            private static string RegisterType(ManualLogSource logger, WeaponType definition, PoVLocalization.Words[] translations)
            {
                foreach (var translation in translations)
                {
                    if (translation.Language == "English")
                    {
                        definition.Name = translation.Name;
                        definition.Single = translation.Single;
                        definition.Adjective = translation.Adjective;
                        definition.With = translation.With;
                        continue;
                    }

                    var words = new WeaponTypeWords
                    {
                        Name = translation.Name,
                        Single = translation.Single,
                        Adjective = translation.Adjective,
                        With = translation.With
                    };
                    if (!string.IsNullOrEmpty(translation.Of))
                        words.Of = translation.Of;
                    definition.Languages.Add(translation.Language, words);
                }

                // A null or empty key signals failure; the type counter rises only on success.
                var key = WeaponTypes.Register(definition);
                if (string.IsNullOrEmpty(key))
                {
                    logger.LogWarning($"[PoV] Failed to register weapon type: {definition.Key}");
                    return string.Empty;
                }

                _registeredTypes++;
                logger.LogInfo($"[PoV] Registered weapon type: {key}");
                return key;
            }

            /// <summary>
            /// Does nothing for an empty weaponType. Otherwise it registers the prefab under that
            /// type with its biome string and counts it only when Items.Register returns true.
            /// </summary>
            private static void RegisterBase(ManualLogSource logger, string weaponType, string prefab, string biome)
            {
                if (string.IsNullOrEmpty(weaponType))
                    return;

                var registered = Items.Register(new ItemBase
                {
                    Item = prefab,
                    WeaponType = weaponType,
                    Biome = biome
                });
                if (!registered)
                {
                    logger.LogWarning($"[PoV] Failed to register item base: {prefab}");
                    return;
                }

                _registeredItems++;
            }
        }
    }
}
