/*
 * These tests cover the plugin's startup and settings life cycle on one shared, already started
 * test game. They check that Harmony patches are added and removed by owner, the layout of a first
 * written config file, how values move over from old section names, that unbound entries are
 * removed, that an unchanged file is left alone, and that edited settings are applied live. Every
 * test that restarts into another folder restarts into ConfigFolder in its finally block. Later
 * tests read ConfigPath, Log and ModConfig values from that shared state.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using HarmonyLib;
using VikingLib.Combat.Attacks;
using VikingWeapons.Configuration;
using Xunit;
using static VikingWeapons.Tests.Game;

namespace VikingWeapons.Tests;

public class StartAndSettingsTests
{
    /// <summary>
    /// Empty postfix, so Attack.Start gets a second Harmony owner that Stop must leave in place.
    /// </summary>
    private static void Noop() { }

    [Fact]
    public void StartPatchesRegistersAndLogs_StopRemovesOnlyItsOwnPatches()
    {
        var attackStart = AccessTools.Method(typeof(Attack), nameof(Attack.Start));
        var blockAttack = AccessTools.Method(typeof(Humanoid), nameof(Humanoid.BlockAttack));
        Assert.Contains("VikingWeapons v0.3.0 initialized successfully.", Log.ToString());
        Assert.NotNull(WeaponAttackRegistry.GetProfile("category_sword"));
        Assert.Contains(VikingWeaponsPlugin.ModGUID, Harmony.GetPatchInfo(attackStart).Owners);
        Assert.Contains(VikingWeaponsPlugin.ModGUID, Harmony.GetPatchInfo(blockAttack).Owners);

        var other = new Harmony("tests.other");
        other.Patch(attackStart, postfix: new HarmonyMethod(typeof(StartAndSettingsTests), nameof(Noop)));
        try
        {
            Stop();
            // Only the foreign owner remains, so Stop removes patches by the mod's own GUID and
            // not every patch on the method.
            Assert.Equal(new[] { "tests.other" }, Harmony.GetPatchInfo(attackStart).Owners);
            Assert.DoesNotContain(Harmony.GetAllPatchedMethods(),
                m => Harmony.GetPatchInfo(m).Owners.Contains(VikingWeaponsPlugin.ModGUID));
        }
        finally
        {
            other.UnpatchAll("tests.other");
            // Removes the foreign patch and starts the plugin again, so later tests find the mod's
            // patches in place.
            Start(ConfigFolder);
        }
    }

    [Fact]
    public void FirstStartWritesEverySettingUnderItsSectionWithDefaultDescriptionAndTags()
    {
        Restart(NewFolder());
        try
        {
            var text = File.ReadAllText(ConfigPath);
            // Reflection gathers every public static config entry of ModConfig, so a setting added
            // there but left out of this list still changes the count checked next.
            var entries = typeof(ModConfig).GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(f => typeof(ConfigEntryBase).IsAssignableFrom(f.FieldType))
                .Select(f => (ConfigEntryBase)f.GetValue(null)).ToList();
            Assert.Equal(86, entries.Count);
            foreach (var entry in entries)
            {
                var section = entry.Definition.Section;
                Assert.Matches(@"^\d\d - ", section);
                var attributes = Assert.Single(entry.Description.Tags.OfType<ConfigurationManagerAttributes>());
                Assert.Equal(section, attributes.Category);
                Assert.True(attributes.IsAdminOnly);
                Assert.True(attributes.Order > 0);
                // The expected block is built with the same TOML converter used to write the file.
                // The search starts at the entry's own section header, so each key must appear
                // under its own section with its description, type and default.
                var defaultText = TomlTypeConverter.ConvertToString(entry.DefaultValue, entry.SettingType);
                Assert.Contains($"## {entry.Description.Description}\n# Setting type: {entry.SettingType.Name}\n" +
                                $"# Default value: {defaultText}\n{entry.Definition.Key} = {defaultText}\n",
                                text.Substring(text.IndexOf($"[{section}]")));
            }
        }
        finally
        {
            Restart(ConfigFolder);
        }
    }

    [Fact]
    public void OldSectionValuesCarryOverAndOldSectionsArePurged()
    {
        // The "[3. Swords]" value should land in "[02 - Swords]". "[9. Shields]" has no current
        // section, so its one key is counted as an orphan.
        Restart(FolderWith("[3. Swords]\nSwordDamageMultiplier = 1.5\n\n[9. Shields]\nRetiredSetting = true\n"));
        try
        {
            Assert.Equal(1.5f, ModConfig.SwordDamageMultiplier.Value);
            // The migrated value must also reach the registered profile, here the sword's
            // primary_1 step.
            Assert.Equal(1.5f, WeaponAttackRegistry.GetProfile("category_sword").Steps["primary_1"].DamageMultiplier);
            var text = File.ReadAllText(ConfigPath);
            Assert.Contains("[02 - Swords]", text);
            Assert.Contains("SwordDamageMultiplier = 1.5\n", text);
            Assert.DoesNotContain("[3. Swords]", text);
            Assert.DoesNotContain("RetiredSetting", text);
            Assert.Contains("[ModConfig] Cleaned 0 obsolete config entries and 1 orphaned keys from previous schema.", Log.ToString());
        }
        finally
        {
            Restart(ConfigFolder);
        }
    }

    [Fact]
    public void MigrationPrecedence_MalformedValues_AndNewSectionValues()
    {
        // The expected results trace the rules. The "[2. Battleaxes]" false beats the "[5.
        // Battleaxes]" true. "plenty" cannot be parsed, so the 2.2 default stands. The old 0.9
        // loses to the 0.3 already in the new section.
        Restart(FolderWith(
            "[5. Battleaxes]\nBattleaxeHookDragEnabled = true\n" +
            "[2. Battleaxes]\nBattleaxeHookDragEnabled = false\n" +
            "[3. Swords]\nSwordFinisherMultiplier = plenty\nSwordPrimaryCleave = 0.9\n" +
            "[02 - Swords]\nSwordPrimaryCleave = 0.3\nUnknownSetting = 1\n"));
        try
        {
            Assert.False(ModConfig.BattleaxeHookDragEnabled.Value);
            Assert.Equal(2.2f, ModConfig.SwordFinisherMultiplier.Value);
            Assert.Equal(0.3f, ModConfig.SwordPrimaryCleave.Value);
            var text = File.ReadAllText(ConfigPath);
            Assert.DoesNotContain("plenty", text);
            Assert.DoesNotContain("[2. Battleaxes]", text);
            Assert.DoesNotContain("[5. Battleaxes]", text);
            // An unknown key under a current section is no legacy orphan, so it stays.
            Assert.Contains("UnknownSetting = 1", text);
        }
        finally
        {
            Restart(ConfigFolder);
        }
    }

    [Fact]
    public void InitRemovesLiveEntriesItDidNotBind()
    {
        var config = Plugin.Config;
        // This entry is bound outside ModConfig, so Init must drop it from both the live
        // ConfigFile and the saved file. It counts as an obsolete entry, not an orphaned key.
        var retired = config.Bind(ModConfig.SectionSwords, "RetiredSetting", 1f, new ConfigDescription("Gone in 0.3.0."));
        ModConfig.Init(config);
        Assert.False(config.TryGetEntry<float>(retired.Definition, out _));
        Assert.DoesNotContain("RetiredSetting", File.ReadAllText(ConfigPath));
        Assert.Contains("[ModConfig] Cleaned 1 obsolete config entries and 0 orphaned keys from previous schema.", Log.ToString());
    }

    [Fact]
    public void StartWithNothingToCleanLeavesTheFileUntouched()
    {
        // Bytes, write time and the log length before the restart are kept. This proves the
        // restart neither rewrites the file nor logs a cleanup.
        var before = File.ReadAllBytes(ConfigPath);
        var written = File.GetLastWriteTimeUtc(ConfigPath);
        int logged = Log.ToString().Length;
        Restart(ConfigFolder);
        Assert.Equal(before, File.ReadAllBytes(ConfigPath));
        Assert.Equal(written, File.GetLastWriteTimeUtc(ConfigPath));
        Assert.DoesNotContain("Cleaned", Log.ToString().Substring(logged));
    }

    [Fact]
    public void ChangingASettingReregistersProfilesAndReappliesPrefabChanges()
    {
        var spear = Item("SpearElderbark", Skills.SkillType.Spears, ItemDrop.ItemData.ItemType.OneHandedWeapon);
        AwakeObjectDB(spear);
        // Changing the reach must reach the spear prefab that is already registered, not only new
        // items.
        With(ModConfig.SpearPrimaryReach, 2.5f, () => Assert.Equal(2.5f, Shared(spear).m_attack.m_attackRange));
        With(ModConfig.AxeFinisherMultiplier, 3f,
            () => Assert.Equal(3f, WeaponAttackRegistry.GetProfile("category_axe").Steps["primary_3"].DamageMultiplier));
        // After With returns, the reach reads 1.9 again, so the earlier value was applied back to
        // the prefab.
        Assert.Equal(1.9f, Shared(spear).m_attack.m_attackRange);
    }
}
