/*
 * Tests the warrior technique system end to end: how the three source lists in the config become
 * definitions, how the settings editor's custom drawer writes its rows back, and how hits on a
 * target fill a technique's progress, proc its effect and show in the HUD. Editor tests drive the
 * drawer through GUILayout hooks that decide which buttons are pressed and what text fields and
 * grids return. HUD checks read what OnGUI left in GUI.Drawn. Scene sets up a local player in the
 * Crusader set plus a target and undoes both on Dispose; each test restores the entries it
 * changes.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using BepInEx.Configuration;
using UnityEngine;
using Xunit;
using Defs = Warrior_Glory.WarriorTechniqueSystemConfigs;
using Object = UnityEngine.Object;

namespace Warrior_Glory.Tests;

[Collection("Game")]
public class WarriorTechniqueTests
{
    /// <summary>
    /// Config keys of the activation, progress modifier and on-proc source lists.
    /// </summary>
    private const string ActivationKey = "Technique Sources Editor";
    private const string ModifierKey = "Technique Progress Modifier Sources";
    private const string OnProcKey = "Technique On-Proc Status Effect Sources";
    private readonly GameFixture _game;

    public WarriorTechniqueTests(GameFixture game) => _game = game;

    private ConfigEntryBase Entry(string key) => _game.Plugin.Config.Entries.Single(e => e.Definition.Key == key);

    /// <summary>
    /// The mod's asset bundle, from which the set effect and the HUD sprites are loaded.
    /// </summary>
    private static AssetBundle Bundle => ItemManager.PrefabManager.RegisterAssetBundle("warrior_glory", "assets");

    /// <summary>
    /// The default list without its comment lines, which is the form the editor writes back.
    /// </summary>
    private static string Canonical(ConfigEntryBase entry) =>
        string.Join("\n", ((string)entry.DefaultValue).Split('\n').Where(l => !l.StartsWith("#")));

    /// <summary>
    /// Puts each entry back to its default through BoxedValue.
    /// </summary>
    private static void Restore(params ConfigEntryBase[] entries)
    {
        foreach (ConfigEntryBase entry in entries) entry.BoxedValue = entry.DefaultValue;
    }

    [Fact]
    public void Settings_DefaultListsGiveTheDefinitions_AndAFileEditRebuildsThem()
    {
        // The defaults give 13 activation, 3 progress modifier and 1 on-proc definitions.
        Assert.Equal((13, 3, 1), (Defs.GetActivationSourceDefs().Count, Defs.GetProgressModifierSourceDefs().Count, Defs.GetOnProcStatusEffectSourceDefs().Count));
        ConfigEntryBase entry = Entry(ActivationKey);
        // A verbatim string, so \n stays as two characters until replaced; of its six rows only A
        // is valid, as the duplicate source, the Weapon type, the blank name and the Any and None
        // techniques are all dropped.
        const string list = @"A|Item|Axe_DO|Discipline\nA again|Item|Axe_DO|Discipline\nB|Weapon|Y_DO|Execution\nC|Item| |Execution\nD|Item|Z_DO|Any\nE|StatusEffect|Z_DO|None";
        Defs.WarriorTechniqueActivationSourceDef[]? seen = null;
        void OnChanged()
        {
            // Only the rebuild following this exact value is captured, so an event from another
            // change can't satisfy the wait.
            if ((string)entry.BoxedValue == list.Replace(@"\n", "\n")) seen = Defs.GetActivationSourceDefs().ToArray();
        }
        string original = File.ReadAllText(_game.CfgPath);
        Defs.DefinitionsChanged += OnChanged;
        try
        {
            // Multiline makes ^ and $ match per line, so only the key's own line is replaced.
            _game.SaveCfg(Regex.Replace(original, "^" + ActivationKey + " = .*$", ActivationKey + " = " + list, RegexOptions.Multiline));
            Assert.True(GameFixture.Frames(() => seen != null));
            var def = Assert.Single(seen!);
            // A is kept over "A again", the later row for the same source.
            Assert.Equal(("A", WarriorTechniqueSourceType.Item, "Axe_DO", WarriorTechniqueType.Discipline), (def.DisplayName, def.SourceType, def.SourceName, def.TechniqueType));
        }
        finally
        {
            Defs.DefinitionsChanged -= OnChanged;
            _game.SaveCfg(original);
            // Saving the original back and waiting for the default leaves file and definitions as
            // other tests expect.
            GameFixture.Frames(() => Equals(entry.BoxedValue, entry.DefaultValue));
            }
    }

    [Fact]
    public void Settings_ModifierAndOnProcRowsFollowTheirOwnRules()
    {
        ConfigEntryBase modifiers = Entry(ModifierKey), onProc = Entry(OnProcKey);
        try
        {
            modifiers.BoxedValue = "A|Item|X|Execution|0\nB|Item|X|Any|-1\nC|Item|X|Execution|abc\nD|item|X|Execution| +3 \nD2|Item|X|Execution|-5\nE|Item|X|Discipline|1500";
            // Only D and E survive: zero, a negative with Any, text and D2 are dropped, while the
            // source type is read without case ("item"), " +3 " is trimmed to 3 and 1500 passes.
            Assert.Equal(new[] { ("D", 3), ("E", 1500) }, Defs.GetProgressModifierSourceDefs().Select(d => (d.DisplayName, d.MaxProgressModifier)));

            onProc.BoxedValue = "A|Item|X|None|SE_A\nB|Item|X|Any|SE_B\nC|Item|X|Any|SE_C\nC2|Item|X|Any|SE_C\nD|Item|X|Execution| \nF|Item|X|Suppression|SE_C";
            // None and an empty effect name are dropped, Any is allowed here, C2 repeating C's row
            // is dropped, and F shares C's effect under another technique and stays.
            Assert.Equal(new[] { ("B", WarriorTechniqueType.Any), ("C", WarriorTechniqueType.Any), ("F", WarriorTechniqueType.Suppression) },
                Defs.GetOnProcStatusEffectSourceDefs().Select(d => (d.DisplayName, d.TriggerTechnique)));
        }
        finally
        {
            Restore(modifiers, onProc);
        }
    }

    /// <summary>
    /// Runs the activation entry's custom drawer once with pressed deciding each button; the
    /// modifier and on-proc lists change through the same drawer.
    /// </summary>
    private void Draw(Func<string, bool> pressed)
    {
        var attributes = (ConfigurationManagerAttributes)Entry(ActivationKey).Description.Tags.Single(t => t is ConfigurationManagerAttributes);
        GUILayout.ButtonHandler = pressed;
        attributes.CustomDrawer!(Entry(ActivationKey));
    }

    /// <summary>
    /// seen is raised only when the text matches, so just the first matching button in one pass
    /// gets true, e.g. the first row's X.
    /// </summary>
    private static Func<string, bool> First(string text)
    {
        int seen = 0;
        return t => t == text && seen++ == 0;
    }

    [Fact]
    public void Editor_WritesAnAddedRow_ADeletedRow_AndRestoreBackToTheEntry()
    {
        ConfigEntryBase entry = Entry(ActivationKey);
        string rows = Canonical(entry);
        try
        {
            Draw(t => t == "+ Add Activation Source");
            // Canonical is needed because the written value drops the default's comment lines.
            Assert.Equal(rows + "\nNew Activation Source|StatusEffect|SourceNameHere|Execution", entry.BoxedValue);
            // The added row is valid, so 13 definitions become 14.
            Assert.Equal(14, Defs.GetActivationSourceDefs().Count);

            Draw(First("X"));
            // The first X deletes the first row, leaving the rest plus the added row.
            Assert.Equal(rows.Substring(rows.IndexOf('\n') + 1) + "\nNew Activation Source|StatusEffect|SourceNameHere|Execution", entry.BoxedValue);

            Draw(First("Restore All Defaults"));
            // Restore All Defaults writes the default back exactly, comments included.
            Assert.Equal(entry.DefaultValue, entry.BoxedValue);
            Assert.Equal(13, Defs.GetActivationSourceDefs().Count);
        }
        finally
        {
            GUILayout.ButtonHandler = _ => false;
            Restore(entry);
        }
    }

    [Fact]
    public void Editor_FieldEditsAreWrittenCleaned_AndUntouchedFieldsWriteNothing()
    {
        ConfigEntryBase activation = Entry(ActivationKey), modifiers = Entry(ModifierKey), onProc = Entry(OnProcKey);
        try
        {
            Draw(_ => false);
            // A pass with no presses and unchanged fields writes nothing, so even the comment
            // lines stay.
            Assert.Equal(activation.DefaultValue, activation.BoxedValue);

            // The ▶ press opens the rows' fields, drawn in the next pass.
            Draw(t => t == "▶");
            // Field edits: a name with a | inside, an emptied source, a modifier of -2 turned into
            // a lone minus, and a source of one space; other fields return as given.
            GUILayout.TextFieldHandler = t => t switch { "Silent Thorn Armor" => "Silent|Thorn", "SE_SilentThornArmor_DO" => "", "-2" => "-", "SE_CrusaderTrinket_DO" => " ", _ => t };
            // Every three-option grid picks index 2, written as Suppression in the rows.
            GUILayout.SelectionGridHandler = (selected, options) => options.Length == 3 ? 2 : selected;
            Draw(_ => false);
            // The | is taken out of the name and the empty source is written as an empty field.
            Assert.StartsWith("SilentThorn|StatusEffect||Suppression\nBog Cultist Armor|StatusEffect|SE_BogCultistArmor_DO|Suppression", (string)activation.BoxedValue);
            Assert.Equal("Crusader Belt|Item|ArmorCrusaderBelt_DO|Suppression|-\nCaptain Belt|Item|ArmorCaptainBelt_DO|Suppression|-\nBog Cultist Belt|Item|ArmorBogCultistBelt_DO|Suppression|-", modifiers.BoxedValue);
            // The one-space source is written back empty.
            Assert.Equal("Crusader Trinket|Item|ArmorCrusaderTrinket_DO|Any|", onProc.BoxedValue);
            // Rows with empty or unreadable fields stay in the entries but give no definition: 12
            // activation, none for the others.
            Assert.Equal((12, 0, 0), (Defs.GetActivationSourceDefs().Count, Defs.GetProgressModifierSourceDefs().Count, Defs.GetOnProcStatusEffectSourceDefs().Count));
        }
        finally
        {
            GUILayout.TextFieldHandler = t => t;
            GUILayout.SelectionGridHandler = (selected, _) => selected;
            // Restore All Defaults in the drawer resets all three lists, as the check after
            // finally shows for the modifiers.
            Draw(t => t == "Restore All Defaults");
            GUILayout.ButtonHandler = _ => false;
        }
        Assert.Equal(modifiers.DefaultValue, modifiers.BoxedValue);
    }

    /// <summary>
    /// Hits are made by damaging Target with the player, or a given attacker, set on the hit;
    /// Dispose restores the previous local player, removes both characters from the registries and
    /// clears the draw list.
    /// </summary>
    private sealed class Scene : IDisposable
    {
        private readonly Player _previous = Player.m_localPlayer;
        public readonly Player Player;
        public readonly Character Target = new GameObject("TechniqueTarget").AddComponent<Character>();
        /// <summary>
        /// Single throws unless exactly one HUD object exists.
        /// </summary>
        public readonly WarriorTechniqueSystem.WarriorTechniqueHud Hud = Object.FindObjectsOfType<WarriorTechniqueSystem.WarriorTechniqueHud>().Single();
        /// <summary>The Crusader set as the test gives it: chest, legs and helmet, its set effect with all three worn.</summary>
        public readonly ItemDrop.ItemData[] Set;

        public Scene()
        {
            Player = GameFixture.NewPlayer();
            Player.m_localPlayer = Player;
            StatusEffect armor = Bundle.LoadAsset<StatusEffect>("SE_CrusaderArmor_DO");
            // Prefab names are built from the type, e.g. ArmorCrusaderChest_DO.
            Set = new[] { ItemDrop.ItemData.ItemType.Chest, ItemDrop.ItemData.ItemType.Legs, ItemDrop.ItemData.ItemType.Helmet }.Select(type => new ItemDrop.ItemData
            {
                m_dropPrefab = ObjectDB.instance.GetItemPrefab("ArmorCrusader" + type + "_DO"),
                m_shared = { m_itemType = type, m_setName = "Crusader", m_setSize = 3, m_setStatusEffect = armor }
            }).ToArray();
            foreach (ItemDrop.ItemData piece in Set) Player.EquipItem(piece);
        }

        /// <summary>
        /// Equipped as a utility item, apart from the set pieces.
        /// </summary>
        public ItemDrop.ItemData Equip(string prefab)
        {
            var item = new ItemDrop.ItemData { m_dropPrefab = ObjectDB.instance.GetItemPrefab(prefab) };
            item.m_shared.m_itemType = ItemDrop.ItemData.ItemType.Utility;
            Player.EquipItem(item);
            return item;
        }

        public void Hit(int times, Character? attacker = null)
        {
            for (int i = 0; i < times; i++)
            {
                var hit = new HitData();
                hit.SetAttacker(attacker ?? Player);
                Target.Damage(hit);
            }
        }

        /// <summary>
        /// One OnGUI pass on a cleared draw list; only label texts are returned, i.e. the progress
        /// counters.
        /// </summary>
        public string[] Labels()
        {
            GUI.Drawn.Clear();
            Hud.OnGUI();
            return GUI.Drawn.Where(d => d.Kind == "Label").Select(d => d.Text).ToArray();
        }

        public void Dispose()
        {
            Player.m_localPlayer = _previous;
            Player.s_players.Remove(Player);
            Character.s_characters.Remove(Player);
            Character.s_characters.Remove(Target);
            Object.Destroy(Player.gameObject);
            Object.Destroy(Target.gameObject);
            GUI.Drawn.Clear();
        }
    }

    [Fact]
    public void Techniques_SuppressionReadiesAfterTwelveHits_TheHudShowsIt_AndTheNextHitProcs()
    {
        using var scene = new Scene();
        scene.Equip("ArmorCrusaderTrinket_DO");
        scene.Hit(12);
        GUI.Drawn.Clear();
        scene.Hud.OnGUI();
        Assert.Equal(2, GUI.Drawn.Count);
        Assert.Same(Bundle.LoadAsset<Sprite>("Technique_Suppression_Ready_DO").texture, GUI.Drawn[0].Image);
        // The image sits at (330, 180); the label at the same x and 49 above, in font size 11.
        Assert.Equal((330f, 180f), (GUI.Drawn[0].Position.x, GUI.Drawn[0].Position.y));
        Assert.Equal(("12/12", 330f, 131f, 11), (GUI.Drawn[1].Text, GUI.Drawn[1].Position.x, GUI.Drawn[1].Position.y, GUI.Drawn[1].Style.fontSize));

        Assert.False(scene.Player.GetSEMan().HaveStatusEffect("SE_CrusaderTrinket_DO".GetStableHashCode()));
        // The thirteenth hit procs the trinket's effect and resets the counter to 0/12 with the
        // plain image.
        scene.Hit(1);
        Assert.True(scene.Player.GetSEMan().HaveStatusEffect("SE_CrusaderTrinket_DO".GetStableHashCode()));
        Assert.Equal(new[] { "0/12" }, scene.Labels());
        Assert.Same(Bundle.LoadAsset<Sprite>("Technique_Suppression_DO").texture, GUI.Drawn[0].Image);
    }

    [Fact]
    public void Techniques_ModifiersSwitchesAndSourcesDecideWhatCounts_TakingOffASetPieceEndsTheSetsTechnique()
    {
        var enabled = (ConfigEntry<bool>)Entry("Enable Warrior Technique System");
        var ui = (ConfigEntry<bool>)Entry("Enable Custom UI");
        var baseProgress = (ConfigEntry<int>)Entry("Suppression Base Max Progress");
        var color = (ConfigEntry<string>)Entry("UI Text Color");
        ConfigEntryBase activation = Entry(ActivationKey);
        using var scene = new Scene();
        try
        {
            ItemDrop.ItemData belt = scene.Equip("ArmorCrusaderBelt_DO");
            // The belt lowers the max from 12 to 10; progress runs 9, 10 and back to 0, and no
            // trinket effect follows since none is worn.
            scene.Hit(9);
            Assert.Equal(new[] { "9/10" }, scene.Labels());
            scene.Hit(1);
            Assert.Equal(new[] { "10/10" }, scene.Labels());
            scene.Hit(1);
            Assert.Equal(new[] { "0/10" }, scene.Labels());
            Assert.False(scene.Player.GetSEMan().HaveStatusEffect("SE_CrusaderTrinket_DO".GetStableHashCode()));

            // Hits with the target as its own attacker and hits with the system off don't count:
            // still 0/10 after turning it back on.
            scene.Hit(3, scene.Target);
            enabled.Value = false;
            scene.Hit(3);
            Assert.Empty(scene.Labels());
            enabled.Value = true;
            Assert.Equal(new[] { "0/10" }, scene.Labels());

            color.Value = "#FF000080";
            scene.Labels();
            // #FF000080 gives red with alpha 128/255 on the counter's style.
            Assert.Equal(new Color(1f, 0f, 0f, 128 / 255f), GUI.Drawn[1].Style.normal.textColor);
            ui.Value = false;
            Assert.Empty(scene.Labels());
            ui.Value = true;

            baseProgress.Value = 2;
            scene.Hit(1);
            // Base 2 less the belt's 2 shows as 1/1, so the max stays at 1 or more; taking the
            // belt off gives 1/2 with progress kept.
            Assert.Equal(new[] { "1/1" }, scene.Labels());
            scene.Player.UnequipItem(belt);
            Assert.Equal(new[] { "1/2" }, scene.Labels());

            activation.BoxedValue = "Crusader Armor|StatusEffect|SE_CrusaderArmor_DO|Execution";
            // The Crusader set effect is now the only source, for Execution: 0/12 with the
            // Execution image.
            Assert.Equal(new[] { "0/12" }, scene.Labels());
            Assert.Same(Bundle.LoadAsset<Sprite>("Technique_Execution_DO").texture, GUI.Drawn[0].Image);
            scene.Player.UnequipItem(scene.Set[1]);
            scene.Hit(1);
            // Taking off the legs ends the set effect, so no label is drawn even after a hit.
            Assert.Empty(scene.Labels());
        }
        finally
        {
            enabled.Value = true;
            ui.Value = true;
            baseProgress.Value = 12;
            color.Value = "#FFFFFF";
            Restore(activation);
        }
    }
}
