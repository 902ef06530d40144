/*
 * Exercises attack timing and weapon visuals: each test builds items and players through the Game
 * helpers, starts an attack with StartAttack, and reads AnimSpeed at the start and SpeedEvent
 * afterwards. Sword ripostes and claw pounces depend on what happened shortly before. Those tests
 * therefore parry or kick first, then move the static Time.time on so that the next attack falls
 * inside or outside its window. Settings are changed for a single block with With. The spear tests
 * read the right-hand model's local rotation and height on players and on armor stands.
 */
using UnityEngine;
using VikingWeapons.Configuration;
using Xunit;
using static VikingWeapons.Tests.Game;
using ItemType = ItemDrop.ItemData.ItemType;
using SkillType = Skills.SkillType;

namespace VikingWeapons.Tests;

public class AttackTests
{
    private static GameObject Sword() => Item("SwordIron", SkillType.Swords, ItemType.OneHandedWeapon, "sword_secondary");

    private static GameObject Claw()
    {
        var claw = Item("FistBjornClaw", SkillType.Unarmed, ItemType.OneHandedWeapon, "kick");
        // The pounce step is registered under this name token and not under Unarmed, so only a
        // claw with this name can pounce.
        Shared(claw).m_name = "$item_fistweapon_bjorn";
        return claw;
    }

    [Fact]
    public void SwordSwingsPlayFasterAtStartAndInTheSpeedEvent()
    {
        var player = Player(Sword());
        Assert.True(player.StartAttack(null, false));
        Assert.Equal(1.1f, AnimSpeed(player), 3);
        Assert.Equal(1.1f, SpeedEvent(player), 3);
    }

    /// <summary>
    /// Each row gives the skill, the item type, the secondary animation, which attack is started,
    /// and the two expected speeds. The two-handed Clubs rows use battleaxe_secondary and expect
    /// 1.4 on the secondary, while the one-handed club_secondary row stays at 1, so the expected
    /// speed follows the weapon's hand count and animation rather than its skill.
    /// </summary>
    [Theory]
    [InlineData(SkillType.Swords, ItemType.OneHandedWeapon, "sword_secondary", true, 1f, 1.1f)]
    [InlineData(SkillType.Axes, ItemType.OneHandedWeapon, "axe_secondary", true, 1.2f, 1.2f)]
    [InlineData(SkillType.Clubs, ItemType.TwoHandedWeapon, "battleaxe_secondary", true, 1.4f, 1.4f)]
    [InlineData(SkillType.Clubs, ItemType.TwoHandedWeapon, "battleaxe_secondary", false, 1f, 1f)]
    [InlineData(SkillType.Clubs, ItemType.OneHandedWeapon, "club_secondary", true, 1f, 1f)]
    [InlineData(SkillType.Spears, ItemType.OneHandedWeapon, "spear_throw", false, 0.45f, 0.675f)]
    [InlineData(SkillType.Unarmed, ItemType.OneHandedWeapon, "kick", false, 1.15f, 1.15f)]
    [InlineData(SkillType.Unarmed, ItemType.OneHandedWeapon, "kick", true, 1.2f, 1.2f)]
    public void AttackSpeedByWeaponAndAttack(SkillType skill, ItemType type, string secondary, bool secondaryAttack, float atStart, float inSpeedEvent)
    {
        // Spears get sword_secondary as their primary, so the spear row starts that thrust at 0.45
        // and expects 0.675 in the event, 1.5 times the start.
        var weapon = Item("Weapon", skill, type, secondary, primary: skill == SkillType.Spears ? "sword_secondary" : "swing");
        var player = Player(weapon);
        Assert.True(player.StartAttack(null, secondaryAttack));
        Assert.Equal(atStart, AnimSpeed(player), 3);
        Assert.Equal(inSpeedEvent, SpeedEvent(player), 3);
    }

    [Fact]
    public void ClubSecondarySpeedAppliesOnlyWhenSwitchedOn()
    {
        var player = Player(Item("MaceIron", SkillType.Clubs, ItemType.OneHandedWeapon, "club_secondary"));
        // The plain club row above expects 1, because club secondary speed is off by default;
        // switched on with a 1.3 multiplier, both readings become 1.3.
        With(ModConfig.ClubSecondarySpeedEnabled, true, () => With(ModConfig.ClubSecondarySpeedMultiplier, 1.3f, () =>
        {
            player.StartAttack(null, true);
            Assert.Equal(1.3f, AnimSpeed(player), 3);
            Assert.Equal(1.3f, SpeedEvent(player), 3);
        }));
    }

    [Fact]
    public void ASecondaryAfterASwordParryIsAFasterRiposte()
    {
        var player = Player(Sword());
        // After a parry against a fresh player, a secondary two seconds later is still inside the
        // riposte window and plays at 1.4 instead of 1.
        Parry(player, Player());
        Time.time += 2f;
        Assert.True(player.StartAttack(null, true));
        Assert.Equal(1.4f, AnimSpeed(player), 3);
        Assert.Equal(1.4f, SpeedEvent(player), 3);
    }

    [Fact]
    public void RiposteNeedsAParryWithinTheWindowAndEndsAtStop()
    {
        var enemy = Player();
        var late = Player(Sword());
        Parry(late, enemy);
        // 2.6 seconds after the parry is past the window (2 seconds was inside), so the secondary
        // plays at the plain 1.
        Time.time += 2.6f;
        late.StartAttack(null, true);
        Assert.Equal(1f, AnimSpeed(late), 3);

        var blocked = Player(Sword());
        // A block timer of 1 makes this hit a plain block rather than a parry, and a plain block
        // earns no riposte.
        blocked.m_blockTimer = 1f;
        blocked.Damage(Hit(enemy, blunt: 10f));
        blocked.m_blockTimer = -1f;
        blocked.StartAttack(null, true);
        Assert.Equal(1f, AnimSpeed(blocked), 3);

        var player = Player(Sword());
        Parry(player, enemy);
        player.StartAttack(null, true);
        // Stopping the riposte ends it: the event no longer gives 1.4, and the next secondary is
        // back to 1, so one parry buys one riposte.
        CurrentAttack(player).Stop();
        Assert.Equal(1.1f, SpeedEvent(player), 3);
        player.StartAttack(null, true);
        Assert.Equal(1f, AnimSpeed(player), 3);
    }

    [Fact]
    public void AClawSecondarySoonAfterItsKickIsThePounce()
    {
        var claw = Claw();
        var player = Player(claw);
        player.StartAttack(null, true);
        // The first secondary is the claw's ordinary kick, which opens the pounce window.
        Assert.Equal("kick", CurrentAttack(player).m_attackAnimation);
        Time.time += 1.4f;
        // 1.4 seconds after the kick is inside the window, so this secondary is the pounce:
        // knife_secondary, range 2, 16 stamina, double damage and triple stagger, played at 1.2.
        player.StartAttack(null, true);
        var pounce = CurrentAttack(player);
        Assert.Equal(("knife_secondary", 2f, 16f, 2f, 3f),
            (pounce.m_attackAnimation, pounce.m_attackRange, pounce.m_attackStamina, pounce.m_damageMultiplier, pounce.m_staggerMultiplier));
        Assert.Equal(1.2f, AnimSpeed(player), 3);
        Assert.Equal(1.2f, SpeedEvent(player), 3);
        // The item's shared secondary is still the kick afterwards, so the pounce does not
        // overwrite the item data.
        Assert.Equal("kick", Shared(claw).m_secondaryAttack.m_attackAnimation);
    }

    [Fact]
    public void PounceNeedsAClawAndAKickWithinTheWindowAndIsUsedOnce()
    {
        var player = Player(Claw());
        player.StartAttack(null, true);
        // 1.6 seconds is past the window (1.4 was inside), so this secondary is another kick.
        Time.time += 1.6f;
        player.StartAttack(null, true);
        Assert.Equal("kick", CurrentAttack(player).m_attackAnimation);
        // Two more secondaries in a row still end on a kick, so a pounce is not repeated on each
        // following secondary.
        player.StartAttack(null, true);
        player.StartAttack(null, true);
        Assert.Equal("kick", CurrentAttack(player).m_attackAnimation);

        // Same skill, type and animation but without the claw's name token, so bare hands never
        // pounce.
        var bareHands = Player(Item("Unarmed", SkillType.Unarmed, ItemType.OneHandedWeapon, "kick"));
        bareHands.StartAttack(null, true);
        bareHands.StartAttack(null, true);
        Assert.Equal("kick", CurrentAttack(bareHands).m_attackAnimation);
    }

    [Fact]
    public void EquippingASpearTurnsItsModelAndAThrowTurnsItBack()
    {
        var spear = Item("SpearFlint", SkillType.Spears, ItemType.OneHandedWeapon, "spear_throw");
        // The spear goes through ObjectDB's Awake before the player equips it, and the 0.2 offset
        // is set before equipping.
        AwakeObjectDB(spear);
        With(ModConfig.SpearModelPositionOffsetY, 0.2f, () =>
        {
            var player = Player(spear);
            var model = RightItemModel(player.GetVisEquipment()).transform;
            // Equipping turns the model 180 degrees about x and lifts it by the configured 0.2;
            // the throw resets both to 0, and Stop turns it back.
            AssertRotation(new Vector3(180f, 0f, 0f), model.localRotation);
            Assert.Equal(0.2f, model.localPosition.y, 3);
            player.StartAttack(null, true);
            AssertRotation(new Vector3(0f, 0f, 0f), model.localRotation);
            Assert.Equal(0f, model.localPosition.y, 3);
            CurrentAttack(player).Stop();
            AssertRotation(new Vector3(180f, 0f, 0f), model.localRotation);
        });
    }

    [Fact]
    public void ArmorStandsTurnTheSpearOnlyWhenSwitchedOn()
    {
        AwakeObjectDB(Item("SpearFlint", SkillType.Spears, ItemType.OneHandedWeapon));
        var stand = new GameObject("ArmorStand").AddComponent<VisEquipment>();
        stand.m_isArmorStand = true;
        stand.SetRightItem("SpearFlint");
        // By default an armor stand shows the spear unturned; with SpearModelFlipArmorStand on,
        // setting the spear again shows it turned 180 degrees.
        AssertRotation(new Vector3(0f, 0f, 0f), RightItemModel(stand).transform.localRotation);
        stand.SetRightItem(null);
        With(ModConfig.SpearModelFlipArmorStand, true, () => stand.SetRightItem("SpearFlint"));
        AssertRotation(new Vector3(180f, 0f, 0f), RightItemModel(stand).transform.localRotation);
    }
}
