using HarmonyLib;
using VikingLib.Combat.Attacks;
using VikingWeapons.Configuration;

namespace VikingWeapons.Combat;
/// <summary>
/// Hit and block rules: the sword parry that opens a riposte, the riposte's Pierce, Hook & Drag,
/// Log Splitter, club stagger damage and shield poise retaliation. Each handler returns at once
/// while the mod or its own switch is off.
/// </summary>
public static class WeaponCombatHandlers
{
    /// <summary>
    /// The Hook & Drag slow is brief and fixed; only its switch is a setting.
    /// </summary>
    private const float HookDragSlowSeconds = 2f;
    private const float HookDragSlowModifier = -0.3f;

    /// <summary>
    /// Patches under the plugin's GUID, so the plugin's OnDestroy removes these with the rest.
    /// The class has no [HarmonyPatch] attribute, so PatchAll does not apply them a second time.
    /// </summary>
    public static void Init()
    {
        var harmony = new Harmony(VikingWeaponsPlugin.ModGUID);
        var blockAttack = AccessTools.Method(typeof(Humanoid), nameof(Humanoid.BlockAttack));
        var characterDamage = AccessTools.Method(typeof(Character), nameof(Character.Damage));

        harmony.Patch(blockAttack, postfix: new HarmonyMethod(typeof(WeaponCombatHandlers), nameof(PostfixBlockAttackParry)));
        harmony.Patch(blockAttack, postfix: new HarmonyMethod(typeof(WeaponCombatHandlers), nameof(PostfixBlockAttackShieldPoise)));
        harmony.Patch(characterDamage, prefix: new HarmonyMethod(typeof(WeaponCombatHandlers), nameof(PrefixDamageRiposte)));
        harmony.Patch(characterDamage, prefix: new HarmonyMethod(typeof(WeaponCombatHandlers), nameof(PrefixDamageHookDrag)));
        harmony.Patch(characterDamage, prefix: new HarmonyMethod(typeof(WeaponCombatHandlers), nameof(PrefixDamageStagger)));
        harmony.Patch(AccessTools.Method(typeof(TreeLog), nameof(TreeLog.Damage)),
            prefix: new HarmonyMethod(typeof(WeaponCombatHandlers), nameof(PrefixTreeLogDamage)));
    }

    /// <summary>
    /// A parry while holding a sword opens the riposte window.
    /// </summary>
    public static void PostfixBlockAttackParry(Humanoid __instance, bool __result)
    {
        if (!ModConfig.ModEnabled.Value || !ModConfig.SwordOverhaulEnabled.Value || !ModConfig.SwordRiposteEnabled.Value)
            return;

        if (__result && __instance.IsTimedBlock()
            && __instance.GetCurrentWeapon()?.m_shared?.m_skillType == Skills.SkillType.Swords)
            WeaponSecondaryStateManager.RecordParry(__instance);
    }

    /// <summary>
    /// A shield block staggers the attacker by a share of the block power; a parry by its block
    /// power times the parry multiplier and the shield's timed block bonus. A tower shield cannot
    /// parry, so its blocks add up until the attacker staggers.
    /// </summary>
    public static void PostfixBlockAttackShieldPoise(Humanoid __instance, bool __result, Character attacker)
    {
        if (!ModConfig.ModEnabled.Value || !ModConfig.ShieldOverhaulEnabled.Value || !ModConfig.ShieldPoiseRetaliationEnabled.Value)
            return;

        var shield = __instance.GetCurrentBlocker()?.m_shared;
        if (!__result || attacker == null || shield?.m_itemType != ItemDrop.ItemData.ItemType.Shield)
            return;

        float poise = __instance.IsTimedBlock()
            ? shield.m_blockPower * ModConfig.ShieldParryPoiseMultiplier.Value * shield.m_timedBlockBonus
            : shield.m_blockPower * ModConfig.ShieldBlockPoiseRatio.Value;
        attacker.AddStaggerDamage(poise);
    }

    /// <summary>
    /// The active riposte attack hits with more Pierce.
    /// </summary>
    public static void PrefixDamageRiposte(HitData hit)
    {
        if (!ModConfig.ModEnabled.Value || !ModConfig.SwordOverhaulEnabled.Value || !ModConfig.SwordRiposteEnabled.Value)
            return;

        if (hit?.GetAttacker() is Humanoid attacker
            && WeaponSecondaryStateManager.IsActiveRiposteAttack(attacker, HumanoidAttackHelper.GetCurrentAttack(attacker)))
            hit.m_damage.m_pierce *= ModConfig.SwordRiposteDamageMultiplier.Value;
    }

    /// <summary>
    /// A 2H axe secondary pushes the target toward the attacker instead of away, and slows it.
    /// </summary>
    public static void PrefixDamageHookDrag(Character __instance, HitData hit)
    {
        if (!ModConfig.ModEnabled.Value || !ModConfig.BattleaxeOverhaulEnabled.Value || !ModConfig.BattleaxeHookDragEnabled.Value)
            return;

        if (!IsSecondaryHit(hit, Skills.SkillType.Axes, ItemDrop.ItemData.ItemType.TwoHandedWeapon))
            return;

        hit.m_dir = -hit.m_dir;
        __instance.GetSEMan().AddStatusEffect(new StatusEffect
        {
            m_name = "HookDrag",
            m_ttl = HookDragSlowSeconds,
            m_speedModifier = HookDragSlowModifier
        });
    }

    /// <summary>
    /// A 1H club secondary deals more damage to a staggered target.
    /// </summary>
    public static void PrefixDamageStagger(Character __instance, HitData hit)
    {
        if (!ModConfig.ModEnabled.Value || !ModConfig.ClubOverhaulEnabled.Value)
            return;

        if (__instance.IsStaggering() && IsSecondaryHit(hit, Skills.SkillType.Clubs, ItemDrop.ItemData.ItemType.OneHandedWeapon))
            hit.m_damage.Modify(ModConfig.ClubSecondaryStaggerDamageMultiplier.Value);
    }

    /// <summary>
    /// Log Splitter: a 1H axe secondary chops fallen logs harder.
    /// </summary>
    public static void PrefixTreeLogDamage(HitData hit)
    {
        if (!ModConfig.ModEnabled.Value || !ModConfig.AxeOverhaulEnabled.Value)
            return;

        if (IsSecondaryHit(hit, Skills.SkillType.Axes, ItemDrop.ItemData.ItemType.OneHandedWeapon))
            hit.m_damage.m_chop *= ModConfig.AxeSecondaryLogChopMultiplier.Value;
    }

    /// <summary>
    /// True when the hit comes from a Humanoid's secondary attack with a weapon of this skill and
    /// type.
    /// </summary>
    private static bool IsSecondaryHit(HitData hit, Skills.SkillType skill, ItemDrop.ItemData.ItemType itemType)
    {
        if (hit?.GetAttacker() is not Humanoid attacker || !HumanoidAttackHelper.IsCurrentAttackSecondary(attacker))
            return false;

        var weapon = HumanoidAttackHelper.GetCurrentAttack(attacker).GetWeapon() ?? attacker.GetCurrentWeapon();
        return weapon?.m_shared?.m_skillType == skill && weapon.m_shared.m_itemType == itemType;
    }
}
