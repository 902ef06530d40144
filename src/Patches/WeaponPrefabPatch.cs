/*
 * Rewrites weapon and shield item data in the ObjectDB after Awake and after CopyOtherDB, walking
 * each item prefab and changing attack fields according to config switches. It retunes one-handed
 * spear primaries, polearm secondaries and one-handed club secondaries. It builds a sledge
 * secondary for two-handed clubs. Shields whose timed block bonus is at most 1.01 get a configured
 * movement modifier. Every value is assigned outright rather than scaled, so running the routine
 * again on the same database with the same config gives the same result.
 */
using HarmonyLib;
using VikingWeapons.Configuration;

namespace VikingWeapons.Patches;
[HarmonyPatch]
public static class WeaponPrefabPatch
{
    /// <summary>
    /// Both ObjectDB hooks run the same routine, so data copied in by CopyOtherDB receives the same
    /// changes.
    /// </summary>
    [HarmonyPatch(typeof(ObjectDB), "Awake")]
    [HarmonyPostfix]
    public static void PostfixObjectDBAwake(ObjectDB __instance)
    {
        ApplyPrefabModifications(__instance);
    }

    [HarmonyPatch(typeof(ObjectDB), nameof(ObjectDB.CopyOtherDB))]
    [HarmonyPostfix]
    public static void PostfixObjectDBCopyOtherDB(ObjectDB __instance)
    {
        ApplyPrefabModifications(__instance);
    }

    public static void ApplyPrefabModifications(ObjectDB db)
    {
        // A disabled mod, a null database, or a null or empty item list leaves everything
        // untouched.
        if (!ModConfig.ModEnabled.Value || db == null || db.m_items == null || db.m_items.Count == 0)
            return;

        foreach (var itemGo in db.m_items)
        {
            if (itemGo == null) continue;
            var itemDrop = itemGo.GetComponent<ItemDrop>();
            // Prefabs without an ItemDrop, item data or shared data are skipped. The pattern binds
            // shared data for the checks below.
            if (itemDrop?.m_itemData?.m_shared is not { } shared) continue;

            // One-handed spear primary attack
            if (ModConfig.SpearOverhaulEnabled.Value
                && shared.m_skillType == Skills.SkillType.Spears
                && shared.m_itemType == ItemDrop.ItemData.ItemType.OneHandedWeapon
                && shared.m_attack != null)
            {
                // An empty animation name, or a reach or height at or below zero, leaves the
                // game's own value in place.
                string spearPrimaryAnim = ModConfig.SpearPrimaryAnimation.Value;
                if (!string.IsNullOrEmpty(spearPrimaryAnim))
                    shared.m_attack.m_attackAnimation = spearPrimaryAnim;

                if (ModConfig.SpearPrimaryReach.Value > 0.0f)
                    shared.m_attack.m_attackRange = ModConfig.SpearPrimaryReach.Value;

                if (ModConfig.SpearPrimaryHeight.Value > 0.0f)
                    shared.m_attack.m_attackHeight = ModConfig.SpearPrimaryHeight.Value;
            }

            // Polearm secondary attack
            if (ModConfig.PolearmOverhaulEnabled.Value
                && shared.m_skillType == Skills.SkillType.Polearms
                && shared.m_secondaryAttack != null)
            {
                // Stagger is fixed at 1.0 and knockback is 5 times the configured multiplier, so a
                // multiplier of 1.5 gives a force of 7.5.
                shared.m_secondaryAttack.m_staggerMultiplier = 1.0f;
                shared.m_secondaryAttack.m_forceMultiplier = 5.0f * ModConfig.PolearmSecondaryKnockbackMultiplier.Value;
            }

            // Club secondary attack (one-handed only)
            if (ModConfig.ClubOverhaulEnabled.Value
                && shared.m_skillType == Skills.SkillType.Clubs
                && shared.m_itemType == ItemDrop.ItemData.ItemType.OneHandedWeapon
                && shared.m_secondaryAttack != null)
            {
                shared.m_secondaryAttack.m_staggerMultiplier = ModConfig.ClubSecondaryStaggerMultiplier.Value;
            }
            // Sledge secondary attack
            if (ModConfig.SledgeSecondaryEnabled.Value
                && shared.m_skillType == Skills.SkillType.Clubs
                && shared.m_itemType == ItemDrop.ItemData.ItemType.TwoHandedWeapon)
            {
                // Two-handed clubs without a secondary get a new Attack, and every field the swing
                // needs is then filled in. Damage is the configured ratio. Multi-hit is enabled
                // along with lowered damage per hit.
                shared.m_secondaryAttack ??= new Attack();
                var secondaryAttack = shared.m_secondaryAttack;
                secondaryAttack.m_attackAnimation = "battleaxe_secondary";
                secondaryAttack.m_attackType = Attack.AttackType.Horizontal;
                secondaryAttack.m_hitTerrain = true;
                secondaryAttack.m_attackStamina = 12f;
                secondaryAttack.m_speedFactor = 0.2f;
                secondaryAttack.m_speedFactorRotation = 0.2f;
                secondaryAttack.m_damageMultiplier = ModConfig.SledgeSecondaryDamageRatio.Value;
                secondaryAttack.m_forceMultiplier = 2f;
                secondaryAttack.m_staggerMultiplier = 3f;
                secondaryAttack.m_attackRange = 2.5f;
                secondaryAttack.m_attackHeight = 1f;
                secondaryAttack.m_attackAngle = 30f;
                secondaryAttack.m_attackRayWidth = 0.5f;
                secondaryAttack.m_lowerDamagePerHit = true;
                secondaryAttack.m_multiHit = true;
            }

            // Tower shields: only shields whose timed block bonus is at most 1.0
            if (ModConfig.ShieldOverhaulEnabled.Value
                && shared.m_itemType == ItemDrop.ItemData.ItemType.Shield
                && shared.m_timedBlockBonus <= 1.0f + 0.01f)
                shared.m_movementModifier = ModConfig.TowerShieldMovementModifier.Value;
        }
    }
}
