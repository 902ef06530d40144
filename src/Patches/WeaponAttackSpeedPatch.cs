/*
 * Changes how melee attacks play out for several weapon skills, using three hooks that run in
 * order during a strike. A prefix on Attack.Start can turn an eligible unarmed secondary into a
 * pounce or record a kick, and it can consume a sword riposte. A postfix on Attack.Start scales
 * the animator speed once the start has succeeded. A prefix on CharacterAnimEvent's Speed rescales
 * the speed value passed to it. Riposte state set in the first prefix is read by the later hooks
 * through WeaponSecondaryStateManager and is cleared when Attack.Stop runs. Every hook except the
 * Stop postfix returns early when the mod is disabled.
 */
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using VikingWeapons.Combat;
using VikingWeapons.Configuration;
using VikingLib.Combat.Attacks;

namespace VikingWeapons.Patches;
[HarmonyPatch]
public static class WeaponAttackSpeedPatch
{
    [HarmonyPatch(typeof(Attack), nameof(Attack.Start))]
    [HarmonyPrefix]
    public static void PrefixAttackStart(Attack __instance, Humanoid character, ItemDrop.ItemData weapon)
    {
        // A missing character, weapon or shared item data leaves the attack as the game built it.
        if (!ModConfig.ModEnabled.Value || character == null || weapon?.m_shared == null)
            return;

        // A strike counts as secondary only when its animation name equals the weapon's own
        // secondary animation. This prefix runs before the name can be rewritten below.
        var isSecondaryAttack = weapon.m_shared.m_secondaryAttack != null
                             && __instance.m_attackAnimation == weapon.m_shared.m_secondaryAttack.m_attackAnimation;

        if (isSecondaryAttack)
        {
            // Fist secondary: a pounce follow-up when eligible, otherwise record the kick.
            if (weapon.m_shared.m_skillType == Skills.SkillType.Unarmed
                && ModConfig.FistOverhaulEnabled.Value
                && ModConfig.ClawEnablePounceFollowup.Value
                && WeaponSecondaryStateManager.IsEquippedFistWeapon(weapon))
            {
                // When the pounce is not eligible, the strike stays a normal kick, and its use is
                // recorded for later eligibility checks.
                if (WeaponSecondaryStateManager.IsPounceEligible(character))
                {
                    // The pounce is consumed, and then the fields of the Attack being started are
                    // rewritten. The new knife animation and the fixed reach, angle, stamina and
                    // force values apply to this strike, while damage and stagger come from
                    // config.
                    WeaponSecondaryStateManager.ConsumePounce(character);
                    __instance.m_attackAnimation = "knife_secondary";
                    __instance.m_attackRange = 2.0f;
                    __instance.m_attackHeight = 0.5f;
                    __instance.m_attackAngle = 45f;
                    __instance.m_attackRayWidth = 0.3f;
                    __instance.m_attackStamina = 16f;
                    __instance.m_damageMultiplier = ModConfig.FistPounceDamageMultiplier.Value;
                    __instance.m_forceMultiplier = 4f;
                    __instance.m_staggerMultiplier = ModConfig.FistPounceStaggerMultiplier.Value;
                    __instance.m_speedFactor = 0.2f;
                    __instance.m_speedFactorRotation = 0.2f;
                }
                else
                {
                    WeaponSecondaryStateManager.RecordKick(character);
                }
            }
            // Sword secondary: riposte when eligible.
            else if (weapon.m_shared.m_skillType == Skills.SkillType.Swords
                && ModConfig.SwordOverhaulEnabled.Value
                && ModConfig.SwordRiposteEnabled.Value
                && WeaponSecondaryStateManager.IsRiposteEligible(character))
            {
                // The manager receives this Attack instance, so the later hooks can test whether a
                // given attack is the riposte.
                WeaponSecondaryStateManager.ConsumeRiposte(character, __instance);
            }
        }
    }

    /// <summary>
    /// Low priority makes this postfix run after postfixes of normal priority on Attack.Start.
    /// </summary>
    [HarmonyPatch(typeof(Attack), nameof(Attack.Start))]
    [HarmonyPostfix]
    [HarmonyPriority(Priority.Low)]
    public static void PostfixAttackStart(Attack __instance, bool __result, Humanoid character, ZSyncAnimation zanim)
    {
        // A false __result means Start did not begin an attack, so no speed change is made.
        if (!ModConfig.ModEnabled.Value || !__result || character == null || zanim == null)
            return;

        // Falls back to the character's current weapon when the attack reports none.
        var weapon = __instance.GetWeapon() ?? character.GetCurrentWeapon();
        if (weapon?.m_shared == null)
            return;

        // After a pounce, the animation is "knife_secondary", which no longer matches the weapon's
        // secondary. The extra unarmed test keeps the pounce counted as a secondary.
        bool isSecondaryAttack = (weapon.m_shared.m_secondaryAttack != null
                                  && __instance.m_attackAnimation == weapon.m_shared.m_secondaryAttack.m_attackAnimation)
                                 || __instance.m_attackAnimation == "knife_secondary" && weapon.m_shared.m_skillType == Skills.SkillType.Unarmed;

        if (isSecondaryAttack)
        {
            if (weapon.m_shared.m_skillType == Skills.SkillType.Axes && ModConfig.AxeSecondarySpeedEnabled.Value)
                MultiplyAnimSpeed(zanim, ModConfig.AxeSecondarySpeedMultiplier.Value);
            else if (weapon.m_shared.m_skillType == Skills.SkillType.Clubs)
            {
                // Two-handed clubs with the sledge secondary get a fixed 1.4 factor, the same
                // factor the Speed prefix applies.
                if (weapon.m_shared.m_itemType == ItemDrop.ItemData.ItemType.TwoHandedWeapon && ModConfig.SledgeSecondaryEnabled.Value)
                    MultiplyAnimSpeed(zanim, 1.4f);
                else if (ModConfig.ClubSecondarySpeedEnabled.Value)
                    MultiplyAnimSpeed(zanim, ModConfig.ClubSecondarySpeedMultiplier.Value);
            }
            else if (weapon.m_shared.m_skillType == Skills.SkillType.Swords && ModConfig.SwordRiposteEnabled.Value)
            {
                // Sword secondaries speed up only when this exact attack is the riposte recorded
                // for the character.
                if (WeaponSecondaryStateManager.IsActiveRiposteAttack(character, __instance))
                    MultiplyAnimSpeed(zanim, ModConfig.SwordRiposteSpeedMultiplier.Value);
            }
            else if (weapon.m_shared.m_skillType == Skills.SkillType.Unarmed && ModConfig.FistOverhaulEnabled.Value)
                MultiplyAnimSpeed(zanim, ModConfig.FistSecondaryAttackSpeedMultiplier.Value);
        }
        else
        {
            // This is a separate if statement, not part of the chain below, so the spear/unarmed
            // chain is still tested for sword users, though it cannot match.
            if (weapon.m_shared.m_skillType == Skills.SkillType.Swords && ModConfig.SwordOverhaulEnabled.Value)
                MultiplyAnimSpeed(zanim, ModConfig.SwordAttackSpeedMultiplier.Value);

            if (weapon.m_shared.m_skillType == Skills.SkillType.Spears && ModConfig.SpearOverhaulEnabled.Value)
            {
                // The poke factor applies only when spears are configured to use "sword_secondary"
                // and the multiplier is positive.
                if (ModConfig.SpearPrimaryAnimation.Value == "sword_secondary" && ModConfig.SpearPokeSpeedMultiplier.Value > 0.0f)
                    MultiplyAnimSpeed(zanim, ModConfig.SpearPokeSpeedMultiplier.Value);
            }
            else if (weapon.m_shared.m_skillType == Skills.SkillType.Unarmed && ModConfig.FistOverhaulEnabled.Value)
                MultiplyAnimSpeed(zanim, ModConfig.FistPrimaryAttackSpeedMultiplier.Value);
        }
    }

    /// <summary>
    /// Multiplies the animator's current speed rather than setting an absolute value, so repeated
    /// calls compound. For example, a speed of 1.0 with factor 1.25 becomes 1.25, and a second call
    /// makes it 1.5625.
    /// </summary>
    private static void MultiplyAnimSpeed(ZSyncAnimation zanim, float factor)
    {
        // Factors approximately equal to 1 are skipped, since they would change nothing.
        if (zanim == null || Mathf.Approximately(factor, 1.0f))
            return;

        var animator = AnimatorRef(zanim);
        if (animator == null)
            return;

        zanim.SetSpeed(animator.speed * factor);
    }

    /// <summary>
    /// speedScale is passed by ref, so assignments here change the value the game's Speed method
    /// goes on to use.
    /// </summary>
    [HarmonyPatch(typeof(CharacterAnimEvent), "Speed")]
    [HarmonyPrefix]
    public static void PrefixCharacterAnimEventSpeed(CharacterAnimEvent __instance, ref float speedScale)
    {
        if (!ModConfig.ModEnabled.Value || __instance == null)
            return;

        // Only humanoids carry weapons, so other characters are ignored.
        if (CharacterAnimRef(__instance) is not Humanoid character)
            return;

        var weapon = character.GetCurrentWeapon();
        if (weapon?.m_shared == null)
            return;

        // The current attack may be null. The branches below then fall back to animation names
        // from the weapon's own attack data.
        var attack = HumanoidAttackHelper.GetCurrentAttack(character);

        if (weapon.m_shared.m_skillType == Skills.SkillType.Spears && ModConfig.SpearOverhaulEnabled.Value)
        {
            // An empty fallback name makes the comparison below fail, so the scale stays
            // unchanged.
            string animName = attack?.m_attackAnimation ?? weapon.m_shared.m_attack?.m_attackAnimation ?? "";
            if (animName == "sword_secondary")
            {
                // The scale is replaced, not multiplied. Incoming values at or below 0.25 use a
                // baseline of 1.0, and anything else uses 1.5. With a multiplier of 1.2, an
                // incoming 0.2 becomes 1.2 and an incoming 1.0 becomes 1.8.
                float baseline = speedScale <= 0.25f ? 1.0f : 1.5f;
                speedScale = baseline * ModConfig.SpearPokeSpeedMultiplier.Value;
            }
        }
        else if (weapon.m_shared.m_skillType == Skills.SkillType.Axes && ModConfig.AxeSecondarySpeedEnabled.Value)
        {
            string animName = attack?.m_attackAnimation ?? weapon.m_shared.m_secondaryAttack?.m_attackAnimation ?? "";
            if (animName == "axe_secondary")
                speedScale *= ModConfig.AxeSecondarySpeedMultiplier.Value;
        }
        else if (weapon.m_shared.m_skillType == Skills.SkillType.Clubs)
        {
            if (weapon.m_shared.m_itemType == ItemDrop.ItemData.ItemType.TwoHandedWeapon && ModConfig.SledgeSecondaryEnabled.Value)
            {
                // The sledge secondary is detected as secondary through the helper rather than by
                // animation name.
                if (HumanoidAttackHelper.IsCurrentAttackSecondary(character))
                    speedScale *= 1.4f;
            }
            else if (ModConfig.ClubSecondarySpeedEnabled.Value)
            {
                string animName = attack?.m_attackAnimation ?? weapon.m_shared.m_secondaryAttack?.m_attackAnimation ?? "";
                if (animName == "club_secondary")
                    speedScale *= ModConfig.ClubSecondarySpeedMultiplier.Value;
            }
        }
        else if (weapon.m_shared.m_skillType == Skills.SkillType.Swords && ModConfig.SwordOverhaulEnabled.Value)
        {
            // Only the active riposte gets the riposte multiplier. All other sword attacks, plain
            // secondaries included, get the general sword multiplier.
            if (HumanoidAttackHelper.IsCurrentAttackSecondary(character)
                && ModConfig.SwordRiposteEnabled.Value && WeaponSecondaryStateManager.IsActiveRiposteAttack(character, attack))
                speedScale *= ModConfig.SwordRiposteSpeedMultiplier.Value;
            else
                speedScale *= ModConfig.SwordAttackSpeedMultiplier.Value;
        }
        else if (weapon.m_shared.m_skillType == Skills.SkillType.Unarmed && ModConfig.FistOverhaulEnabled.Value)
        {
            var speedFactor = HumanoidAttackHelper.IsCurrentAttackSecondary(character)
                ? ModConfig.FistSecondaryAttackSpeedMultiplier.Value
                : ModConfig.FistPrimaryAttackSpeedMultiplier.Value;
            // Factors within 0.001 of 1 are skipped.
            if (Mathf.Abs(speedFactor - 1.0f) > 0.001f)
                speedScale *= speedFactor;
        }
    }

    // =========================================================================
    // Attack.Stop — drop sword riposte context when the strike ends.
    // =========================================================================

    [HarmonyPatch(typeof(Attack), nameof(Attack.Stop))]
    [HarmonyPostfix]
    public static void PostfixAttackStop(Attack __instance)
    {
        // Runs even when the mod is disabled, so riposte context for this attack is always
        // released at Stop.
        WeaponSecondaryStateManager.ClearRiposteAttack(__instance);
    }

    // =========================================================================
    // FieldRef accessors
    // =========================================================================

    private static readonly AccessTools.FieldRef<ZSyncAnimation, Animator> AnimatorRef =
        AccessTools.FieldRefAccess<ZSyncAnimation, Animator>("m_animator");

    /// <summary>
    /// Both accessors are built once, by field name, when the class initializes. The character read
    /// here may not be a Humanoid, which the Speed prefix filters out.
    /// </summary>
    private static readonly AccessTools.FieldRef<CharacterAnimEvent, Character> CharacterAnimRef =
        AccessTools.FieldRefAccess<CharacterAnimEvent, Character>("m_character");
}
