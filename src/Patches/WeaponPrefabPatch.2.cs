/*
 * Rewrites shared weapon data on ObjectDB's item prefabs after Awake and after CopyOtherDB, so
 * items built from those prefabs carry the configured spear and polearm values. Every change is a
 * plain assignment of the current config value onto m_shared, so running it again writes the same
 * values rather than stacking them.
 */
using HarmonyLib;
using UnityEngine;
using static Skills;
using VikingWeapons.Legacy.Configuration;

namespace VikingWeapons.Legacy.Patches
{
    [HarmonyPatch]
    public static class WeaponPrefabPatch
    {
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
            // A disabled mod, or a null or empty item list, means there is nothing to modify.
            if (!ModConfig.ModEnabled.Value || db == null || db.m_items == null || db.m_items.Count == 0)
                return;

            // Entries that are null or lack ItemDrop shared data are skipped, not treated as
            // errors.
            foreach (var prefab in db.m_items)
            {
                if (prefab == null)
                    continue;

                var itemDrop = prefab.GetComponent<ItemDrop>();
                if (itemDrop?.m_itemData?.m_shared == null)
                    continue;

                var shared = itemDrop.m_itemData.m_shared;

                // 1. Goathorn Spear & Shortspear structural prefab overrides
                if (ModConfig.SpearOverhaulEnabled.Value && 
                    shared.m_skillType == SkillType.Spears && 
                    shared.m_itemType == ItemDrop.ItemData.ItemType.OneHandedWeapon &&
                    shared.m_attack != null)
                {
                    // An empty animation setting keeps the prefab's own primary animation.
                    string primaryAnim = ModConfig.SpearPrimaryAnimation.Value;
                    if (!string.IsNullOrEmpty(primaryAnim))
                    {
                        shared.m_attack.m_attackAnimation = primaryAnim;
                    }

                    // Reach and height are replaced only by positive values. Zero or below keeps
                    // the original.
                    if (ModConfig.SpearPrimaryReach.Value > 0f)
                    {
                        shared.m_attack.m_attackRange = ModConfig.SpearPrimaryReach.Value;
                    }

                    if (ModConfig.SpearPrimaryHeight.Value > 0f)
                    {
                        shared.m_attack.m_attackHeight = ModConfig.SpearPrimaryHeight.Value;
                    }
                }

                // 2. Polearm Secondary Slam Stagger Multiplier structural prefab overrides
                if (ModConfig.PolearmOverhaulEnabled.Value && 
                    shared.m_skillType == SkillType.Polearms && 
                    shared.m_secondaryAttack != null)
                {
                    // Unlike the spear values, this is assigned without a range check to every
                    // Polearms item that has a secondary attack.
                    shared.m_secondaryAttack.m_staggerMultiplier = ModConfig.PolearmSecondaryStaggerMultiplier.Value;
                }
            }
        }
    }
}
