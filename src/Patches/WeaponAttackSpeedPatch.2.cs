/*
 * Scales attack animation speed by weapon category from config along two paths. The Attack.Start
 * postfix has low priority, so it runs after postfixes of default priority. It multiplies the
 * animator's current speed once, through ZSyncAnimation.SetSpeed, when an attack starts. The
 * CharacterAnimEvent.Speed prefix rewrites the speedScale argument of each speed event. Here spear
 * stabs get an absolute value rather than a multiple. The two paths check categories in different
 * orders.
 */
using HarmonyLib;
using UnityEngine;
using static Skills;
using VikingLib.Combat.Attacks;
using VikingWeapons.Legacy.Configuration;

namespace VikingWeapons.Legacy.Patches
{
    [HarmonyPatch]
    public static class WeaponAttackSpeedPatch
    {
        /// <summary>
        /// The non-public animator is read so its current speed can be multiplied instead of
        /// replaced.
        /// </summary>
        private static readonly AccessTools.FieldRef<ZSyncAnimation, Animator> AnimatorRef =
            AccessTools.FieldRefAccess<ZSyncAnimation, Animator>("m_animator");

        /// <summary>
        /// The character field is cast to Humanoid later, so events from non-humanoid characters
        /// are ignored.
        /// </summary>
        private static readonly AccessTools.FieldRef<CharacterAnimEvent, Character> CharacterAnimRef =
            AccessTools.FieldRefAccess<CharacterAnimEvent, Character>("m_character");

        [HarmonyPatch(typeof(Attack), nameof(Attack.Start))]
        [HarmonyPostfix]
        [HarmonyPriority(Priority.Low)]
        public static void PostfixAttackStart(Attack __instance, bool __result, Humanoid character, ZSyncAnimation zanim)
        {
            if (!ModConfig.ModEnabled.Value || !__result || character == null || zanim == null)
                return;

            // Falls back to the character's current weapon when the attack carries none.
            var weapon = __instance.GetWeapon() ?? character.GetCurrentWeapon();
            if (weapon?.m_shared == null)
                return;

            // Check if secondary attack
            if (weapon.m_shared.m_secondaryAttack != null && __instance.m_attackAnimation == weapon.m_shared.m_secondaryAttack.m_attackAnimation)
            {
                // The first matching category applies and returns. Secondaries of other categories
                // pass through unchanged.
                if (weapon.m_shared.m_skillType == SkillType.Axes && ModConfig.AxeSecondarySpeedEnabled.Value)
                {
                    MultiplyAnimSpeed(zanim, ModConfig.AxeSecondarySpeedMultiplier.Value);
                    return;
                }

                if (weapon.m_shared.m_skillType == SkillType.Clubs && ModConfig.ClubSecondarySpeedEnabled.Value)
                {
                    MultiplyAnimSpeed(zanim, ModConfig.ClubSecondarySpeedMultiplier.Value);
                    return;
                }
            }
            else
            {
                // Primary attack speed checks
                if (weapon.m_shared.m_skillType == SkillType.Swords && ModConfig.SwordOverhaulEnabled.Value)
                {
                    MultiplyAnimSpeed(zanim, ModConfig.SwordAttackSpeedMultiplier.Value);
                    return;
                }

                if (weapon.m_shared.m_skillType == SkillType.Spears && ModConfig.SpearOverhaulEnabled.Value)
                {
                    // If we are using continuous "sword_secondary" animation for the Spear primary
                    if (ModConfig.SpearPrimaryAnimation.Value == "sword_secondary" && ModConfig.SpearPokeSpeedMultiplier.Value > 0f)
                    {
                        MultiplyAnimSpeed(zanim, ModConfig.SpearPokeSpeedMultiplier.Value);
                        return;
                    }
                }
            }
        }

        [HarmonyPatch(typeof(CharacterAnimEvent), "Speed")]
        [HarmonyPrefix]
        public static void PrefixCharacterAnimEventSpeed(CharacterAnimEvent __instance, ref float speedScale)
        {
            if (!ModConfig.ModEnabled.Value || __instance == null)
                return;

            var character = CharacterAnimRef(__instance) as Humanoid;
            if (character == null)
                return;

            var weapon = character.GetCurrentWeapon();
            if (weapon?.m_shared == null)
                return;

            var currentAttack = HumanoidAttackHelper.GetCurrentAttack(character);

            if (weapon.m_shared.m_skillType == SkillType.Spears && ModConfig.SpearOverhaulEnabled.Value)
            {
                // The name comes from the current attack, else from the weapon's primary. An empty
                // fallback matches no case.
                string animName = currentAttack?.m_attackAnimation ?? weapon.m_shared.m_attack?.m_attackAnimation ?? "";
                if (animName == "sword_secondary")
                {
                    // Normalize the base speed for the spear stab, then apply the user's slider.
                    float nativeBase = (speedScale <= 0.25f) ? 1.0f : 1.5f;
                    speedScale = nativeBase * ModConfig.SpearPokeSpeedMultiplier.Value;
                    return;
                }
            }

            if (weapon.m_shared.m_skillType == SkillType.Axes && ModConfig.AxeSecondarySpeedEnabled.Value)
            {
                // Axes and clubs fall back to the secondary animation name, because only
                // secondaries are scaled for them.
                string animName = currentAttack?.m_attackAnimation ?? weapon.m_shared.m_secondaryAttack?.m_attackAnimation ?? "";
                if (animName == "axe_secondary")
                {
                    speedScale *= ModConfig.AxeSecondarySpeedMultiplier.Value;
                    return;
                }
            }

            if (weapon.m_shared.m_skillType == SkillType.Clubs && ModConfig.ClubSecondarySpeedEnabled.Value)
            {
                string animName = currentAttack?.m_attackAnimation ?? weapon.m_shared.m_secondaryAttack?.m_attackAnimation ?? "";
                if (animName == "club_secondary")
                {
                    speedScale *= ModConfig.ClubSecondarySpeedMultiplier.Value;
                    return;
                }
            }

            // Swords are scaled on every speed event, whichever attack is playing.
            if (weapon.m_shared.m_skillType == SkillType.Swords && ModConfig.SwordOverhaulEnabled.Value)
            {
                speedScale *= ModConfig.SwordAttackSpeedMultiplier.Value;
                return;
            }
        }

        /// <summary>
        /// A factor of about 1 is skipped. Otherwise the speed compounds with any speed already
        /// set: a current 1.0 with factor 1.25 becomes SetSpeed(1.25).
        /// </summary>
        private static void MultiplyAnimSpeed(ZSyncAnimation zanim, float factor)
        {
            if (zanim == null || Mathf.Approximately(factor, 1.0f))
                return;

            var animator = AnimatorRef(zanim);
            if (animator == null)
                return;

            float currentSpeed = animator.speed;
            zanim.SetSpeed(currentSpeed * factor);
        }
    }
}
