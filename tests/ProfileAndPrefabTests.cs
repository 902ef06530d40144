/*
 * Checks what the plugin writes into shared data rather than into single hits. That covers the
 * attack profiles it registers in WeaponAttackRegistry and the item prefabs reshaped by ObjectDB's
 * Awake and CopyOtherDB. Profiles are read back by key (a category, a prefab name or an item's
 * name token) and by step name. A switch turned off through With must leave the registered profile
 * as the same object. The prefab tests run built items through an ObjectDB and read the changed
 * attacks, reaches and movement modifiers from each item's shared data.
 */
using VikingLib.Combat;
using VikingLib.Combat.Attacks;
using VikingWeapons.Configuration;
using VikingWeapons.Profiles;
using Xunit;
using static VikingWeapons.Tests.Game;
using ItemType = ItemDrop.ItemData.ItemType;
using SkillType = Skills.SkillType;

namespace VikingWeapons.Tests;

public class ProfileAndPrefabTests
{
    /// <summary>
    /// A missing profile fails here on a null, and a missing step throws KeyNotFoundException, so
    /// the test fails at that lookup.
    /// </summary>
    private static AttackStepModifiers Step(string key, string step) => WeaponAttackRegistry.GetProfile(key).Steps[step];

    [Fact]
    public void RegisterAllRegistersEveryProfileWithItsSettings()
    {
        // Steps are named primary_1 to primary_3 and secondary, plus secondary_pounce for the
        // claw; the values below are the settings' defaults.
        WeaponProfiles.RegisterAll();
        Assert.Equal(2.2f, Step("category_sword", "primary_3").DamageMultiplier);
        Assert.Equal(0.25f, Step("category_sword", "primary_1").Cleave);
        var riposte = Step("category_sword", "secondary");
        // The sword secondary is the riposte: triple damage turned to pierce.
        Assert.Equal((3f, DamageType.Pierce, "Riposte", "+35% Pierce"), (riposte.DamageMultiplier, riposte.OverrideDamageType.Value, riposte.TraitLabel, riposte.TraitValue));
        var hook = Step("category_battleaxe", "secondary");
        Assert.Equal((0.6f, 0.375f, DamageType.Blunt, "Hook & Drag"), (hook.DamageMultiplier, hook.Cleave, hook.OverrideDamageType.Value, hook.TraitLabel));
        var spin = Step("category_atgeir", "secondary");
        Assert.Equal((2f, 0.4f, DamageType.Slash), (spin.DamageMultiplier, spin.Cleave, spin.OverrideDamageType.Value));
        var hamstring = Step("category_spear", "secondary");
        Assert.Equal(("SE_Cripple", 6f, 0.5f), (hamstring.OnHitStatusEffect, hamstring.StatusEffectDuration, hamstring.StatusEffectValue));
        Assert.Equal(DamageType.Slash, Step("category_knife", "primary_2").OverrideDamageType);
        Assert.Equal(DamageType.Pierce, Step("category_knife", "primary_3").OverrideDamageType);
        Assert.Equal(DamageType.Blunt, Step("Unarmed", "secondary").OverrideDamageType);
        // Plain Unarmed has no pounce step; only the claw's name token has it, and FistFenrirClaw
        // shares that very profile object.
        Assert.False(WeaponAttackRegistry.GetProfile("Unarmed").Steps.ContainsKey("secondary_pounce"));
        var pounce = Step("$item_fistweapon_bjorn", "secondary_pounce");
        Assert.Same(WeaponAttackRegistry.GetProfile("FistFenrirClaw"), WeaponAttackRegistry.GetProfile("$item_fistweapon_bjorn"));
        // The pounce doubles damage, triples stagger, costs 16 stamina and quadruples force, which
        // matches the pounce the attack tests expect.
        Assert.Equal((2f, 3f, 16f, 4f, DamageType.Slash, "3x Stagger"),
            (pounce.DamageMultiplier, pounce.StaggerMultiplier, pounce.StaminaCost, pounce.ForceMultiplier, pounce.OverrideDamageType.Value, pounce.TraitValue));
        Assert.Equal("0.6x Blunt", Step("SledgeIron", "secondary").TraitValue);
        Assert.Equal(("Stagger damage", "3x"), (Step("category_mace", "secondary").TraitLabel, Step("category_mace", "secondary").TraitValue));
        Assert.Equal(("Log Splitter", "1.4x Chop"), (Step("category_axe", "secondary").TraitLabel, Step("category_axe", "secondary").TraitValue));
    }

    [Fact]
    public void MasterAndWeaponSwitchesKeepTheirProfilesOut()
    {
        var sword = WeaponAttackRegistry.GetProfile("category_sword");
        With(ModConfig.SwordOverhaulEnabled, false, () =>
        {
            // With the sword switched off, changing its damage multiplier must not register a new
            // sword profile.
            With(ModConfig.SwordDamageMultiplier, 5f, () => Assert.Same(sword, WeaponAttackRegistry.GetProfile("category_sword")));
            Assert.NotSame(sword, WeaponAttackRegistry.GetProfile("category_axe"));
        });
        var axe = WeaponAttackRegistry.GetProfile("category_axe");
        // With the master switch off, an axe setting change likewise leaves the axe profile
        // untouched.
        With(ModConfig.ModEnabled, false, () =>
            With(ModConfig.AxeFinisherMultiplier, 5f, () => Assert.Same(axe, WeaponAttackRegistry.GetProfile("category_axe"))));
    }

    [Fact]
    public void ObjectDBAwakeAndCopyOtherDBReshapeTheItems()
    {
        var spear = Item("SpearBronze", SkillType.Spears, ItemType.OneHandedWeapon, primary: "spear_poke");
        var atgeir = Item("AtgeirBronze", SkillType.Polearms, ItemType.TwoHandedWeapon);
        var club = Item("Club", SkillType.Clubs, ItemType.OneHandedWeapon);
        var sledge = Item("SledgeStagbreaker", SkillType.Clubs, ItemType.TwoHandedWeapon);
        // The sledge has no secondary, so the one checked after Awake is the 0.6x blunt jab the
        // plugin builds for it.
        Shared(sledge).m_secondaryAttack = null;
        var tower = Item("ShieldWoodTower", SkillType.Clubs, ItemType.Shield);
        Shared(tower).m_timedBlockBonus = 1f;
        var db = AwakeObjectDB(spear, atgeir, club, sledge, tower);

        var poke = Shared(spear).m_attack;
        // The spear primary becomes a sword_secondary thrust with reach 1.9 and height 1.
        Assert.Equal(("sword_secondary", 1.9f, 1f), (poke.m_attackAnimation, poke.m_attackRange, poke.m_attackHeight));
        Assert.Equal((1f, 5f), (Shared(atgeir).m_secondaryAttack.m_staggerMultiplier, Shared(atgeir).m_secondaryAttack.m_forceMultiplier));
        Assert.Equal(2f, Shared(club).m_secondaryAttack.m_staggerMultiplier);
        var jab = Shared(sledge).m_secondaryAttack;
        Assert.Equal(("battleaxe_secondary", 0.6f, 3f, 2.5f), (jab.m_attackAnimation, jab.m_damageMultiplier, jab.m_staggerMultiplier, jab.m_attackRange));
        // The tower shield, with a timed block bonus of 1, gets a -0.25 movement modifier.
        Assert.Equal(-0.25f, Shared(tower).m_movementModifier);

        var copied = Item("SpearChitin", SkillType.Spears, ItemType.OneHandedWeapon, primary: "spear_poke");
        var source = new UnityEngine.GameObject("source");
        // AddComponent holds Awake back on an inactive GameObject, so this ObjectDB never reshapes
        // its own items; the copied spear is reshaped only by CopyOtherDB.
        source.SetActive(false);
        var other = source.AddComponent<ObjectDB>();
        other.m_items.Add(copied);
        db.CopyOtherDB(other);
        Assert.Equal("sword_secondary", Shared(copied).m_attack.m_attackAnimation);
    }

    [Fact]
    public void SpearReachOrHeightOfZeroKeepsThePrefabsValue()
    {
        var spear = Item("SpearFlint", SkillType.Spears, ItemType.OneHandedWeapon);
        // A reach or height of zero means keep the prefab's own 1.5 and 0.6.
        With(ModConfig.SpearPrimaryReach, 0f, () => With(ModConfig.SpearPrimaryHeight, 0f, () =>
        {
            AwakeObjectDB(spear);
            Assert.Equal((1.5f, 0.6f), (Shared(spear).m_attack.m_attackRange, Shared(spear).m_attack.m_attackHeight));
        }));
    }

    [Fact]
    public void OnlyShieldsThatCannotParryGetTheTowerShieldPenalty()
    {
        var tower = Item("ShieldIronTower", SkillType.Clubs, ItemType.Shield);
        // A bonus of 1.01 is still counted as unable to parry and gets -0.25, while the buckler's
        // 1.5 gets no penalty.
        Shared(tower).m_timedBlockBonus = 1.01f;
        var round = Item("ShieldBronzeBuckler", SkillType.Clubs, ItemType.Shield);
        Shared(round).m_timedBlockBonus = 1.5f;
        AwakeObjectDB(tower, round);
        Assert.Equal((-0.25f, 0f), (Shared(tower).m_movementModifier, Shared(round).m_movementModifier));
    }
}
