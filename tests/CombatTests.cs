/*
 * Checks the damage, knockback, stagger and status effects the plugin adds to hits. The Game
 * helpers build armed players, Attacking starts a secondary, and a Hit is fed into Damage on a
 * target. Target players start at 100 health, as the unmodded 20-point hit leaving 80 shows, and
 * tree logs start at 60. Each feature is also checked with its setting switched off through With.
 * The last test turns the master switch off and expects the unmodded numbers everywhere.
 */
using UnityEngine;
using VikingLib.Combat.Attacks;
using VikingWeapons.Configuration;
using Xunit;
using static VikingWeapons.Tests.Game;
using ItemType = ItemDrop.ItemData.ItemType;
using SkillType = Skills.SkillType;

namespace VikingWeapons.Tests;

public class CombatTests
{
    /// <summary>
    /// Starts the secondary before returning, so the hits built from this attacker are judged as
    /// that secondary attack.
    /// </summary>
    private static Humanoid Attacking(GameObject weapon)
    {
        var attacker = Player(weapon);
        attacker.StartAttack(null, true);
        return attacker;
    }

    private static GameObject Shield(float blockPower, float timedBlockBonus)
    {
        var shield = Item("Shield", SkillType.Clubs, ItemType.Shield);
        Shared(shield).m_blockPower = blockPower;
        Shared(shield).m_timedBlockBonus = timedBlockBonus;
        return shield;
    }

    [Fact]
    public void TheRiposteDealsMorePierce()
    {
        var player = Player(Item("SwordIron", SkillType.Swords, ItemType.OneHandedWeapon, "sword_secondary"));
        Parry(player, Player());
        player.StartAttack(null, true);
        var target = Player();
        target.Damage(Hit(player, pierce: 20f));
        // 20 pierce raised by the riposte's +35% is 27, and 100 - 27 leaves 73; without the mod
        // the same hit leaves 80.
        Assert.Equal(73f, target.m_health, 3);
    }

    [Fact]
    public void HookAndDragPullsTheTargetAndSlowsIt()
    {
        (float z, int effects) Hook(GameObject axe)
        {
            var target = Player();
            // The target stands at 2 along z. A plain hit pushes it out to 3, while the battleaxe
            // hook pulls it in to 1 and adds one status effect.
            target.transform.position = new Vector3(0f, 0f, 2f);
            target.Damage(Hit(Attacking(axe), blunt: 10f));
            return (target.transform.position.z, target.GetSEMan().m_statusEffects.Count);
        }

        var battleaxe = Item("Battleaxe", SkillType.Axes, ItemType.TwoHandedWeapon, "battleaxe_secondary");
        Assert.Equal((1f, 1), Hook(battleaxe));
        // The one-handed axe secondary, and the battleaxe with hooking switched off, give the
        // plain push to 3 and no effect.
        Assert.Equal((3f, 0), Hook(Item("AxeIron", SkillType.Axes, ItemType.OneHandedWeapon, "axe_secondary")));
        With(ModConfig.BattleaxeHookDragEnabled, false, () => Assert.Equal((3f, 0), Hook(battleaxe)));
    }

    [Fact]
    public void LogSplitterChopsLogsHarderWithA1HAxeSecondary()
    {
        float Chop(GameObject axe)
        {
            var log = new GameObject("TreeLog").AddComponent<TreeLog>();
            log.Damage(Hit(Attacking(axe), chop: 10f));
            return log.m_health;
        }

        var axe = Item("AxeIron", SkillType.Axes, ItemType.OneHandedWeapon, "axe_secondary");
        // A 60-health log takes a plain 10 chop from the battleaxe (50 left) but 14 from the 1H
        // axe secondary, the Log Splitter's 1.4x, leaving 46; with the axe overhaul off, the 1H
        // axe chops at the plain rate.
        Assert.Equal(46f, Chop(axe), 3);
        Assert.Equal(50f, Chop(Item("Battleaxe", SkillType.Axes, ItemType.TwoHandedWeapon)), 3);
        With(ModConfig.AxeOverhaulEnabled, false, () => Assert.Equal(50f, Chop(axe), 3));
    }

    [Fact]
    public void AClubSecondaryHitsAStaggeredTargetHarder()
    {
        var club = Item("MaceIron", SkillType.Clubs, ItemType.OneHandedWeapon, "club_secondary");
        float Strike(bool staggered)
        {
            var target = Player();
            // Fills the target's stagger up to its limit before the club hit lands.
            if (staggered) target.AddStaggerDamage(target.m_staggerLimit);
            target.Damage(Hit(Attacking(club), blunt: 10f));
            return target.m_health;
        }

        // 10 blunt on a staggered target counts three times, the mace trait's 3x, so 30 comes off
        // 100. Unstaggered, or with the club overhaul off, the hit does the plain 10.
        Assert.Equal(70f, Strike(staggered: true), 3);
        Assert.Equal(90f, Strike(staggered: false), 3);
        With(ModConfig.ClubOverhaulEnabled, false, () => Assert.Equal(90f, Strike(staggered: true), 3));
    }

    [Fact]
    public void ShieldBlocksAndParriesStaggerTheAttacker()
    {
        var attacker = Player();
        var defender = Player(Shield(blockPower: 20f, timedBlockBonus: 1.5f));
        defender.m_blockTimer = 1f;
        // A plain block (block timer 1) of a 10-blunt hit with 20 block power puts 3 stagger
        // damage on the attacker, and the parry that follows then staggers it.
        defender.Damage(Hit(attacker, blunt: 10f));
        Assert.Equal(3f, attacker.m_staggerDamage, 3);
        Parry(defender, attacker);
        Assert.True(attacker.IsStaggering());

        // A tower shield cannot parry: a hit inside the timed window is a plain block.
        var towerAttacker = Player();
        // With a timed block bonus of 1, it takes exactly 9 hits inside the parry window to
        // stagger the attacker; the cap of 20 only stops the loop from running forever.
        var tower = Player(Shield(blockPower: 40f, timedBlockBonus: 1f));
        int blocks = 0;
        while (!towerAttacker.IsStaggering() && blocks < 20)
        {
            Parry(tower, towerAttacker);
            blocks++;
        }
        Assert.Equal(9, blocks);

        var unmoved = Player();
        // With retaliation off, the shield's parry leaves the attacker with no stagger damage at
        // all.
        With(ModConfig.ShieldPoiseRetaliationEnabled, false, () => Parry(defender, unmoved));
        Assert.Equal(0f, unmoved.m_staggerDamage);
    }

    [Fact]
    public void WithTheModOffNothingChanges()
    {
        var sword = Item("SwordBronze", SkillType.Swords, ItemType.OneHandedWeapon, "sword_secondary");
        var spear = Item("SpearFlint", SkillType.Spears, ItemType.OneHandedWeapon, "spear_throw", primary: "spear_poke");
        var claw = Item("FistBjornClaw", SkillType.Unarmed, ItemType.OneHandedWeapon, "kick");
        Shared(claw).m_name = "$item_fistweapon_bjorn";
        var profile = WeaponAttackRegistry.GetProfile("category_sword");
        With(ModConfig.ModEnabled, false, () =>
        {
            // A sword setting changed while the mod is off leaves the registered sword profile as
            // the same object.
            With(ModConfig.SwordDamageMultiplier, 3f, () => Assert.Same(profile, WeaponAttackRegistry.GetProfile("category_sword")));
            AwakeObjectDB(spear, sword);
            // The spear keeps its spear_poke primary and 1.5 reach, and a reach changed while the
            // mod is off is not applied.
            Assert.Equal(("spear_poke", 1.5f), (Shared(spear).m_attack.m_attackAnimation, Shared(spear).m_attack.m_attackRange));
            With(ModConfig.SpearPrimaryReach, 2.5f, () => Assert.Equal(1.5f, Shared(spear).m_attack.m_attackRange));

            var swordsman = Player(sword);
            swordsman.StartAttack(null, false);
            Assert.Equal(1f, AnimSpeed(swordsman));
            Assert.Equal(1f, SpeedEvent(swordsman));
            Parry(swordsman, Player());
            swordsman.StartAttack(null, true);
            Assert.Equal(1f, AnimSpeed(swordsman));
            var target = Player();
            target.Damage(Hit(swordsman, pierce: 20f));
            Assert.Equal(80f, target.m_health);

            var brawler = Player(claw);
            brawler.StartAttack(null, true);
            brawler.StartAttack(null, true);
            Assert.Equal("kick", CurrentAttack(brawler).m_attackAnimation);

            AssertRotation(new Vector3(0f, 0f, 0f), RightItemModel(Player(spear).GetVisEquipment()).transform.localRotation);

            // The unmodded battleaxe hit pushes a target at 0 out to 1 instead of pulling it.
            var hooked = Player();
            hooked.Damage(Hit(Attacking(Item("Battleaxe", SkillType.Axes, ItemType.TwoHandedWeapon)), blunt: 10f));
            Assert.Equal(1f, hooked.transform.position.z);
        });
    }
}
