/*
 * Adjusts how a one-handed spear is held. When the right-hand item finishes equipping and is a
 * spear, a SpearVisualController is attached to the spawned model (or the existing one reused) and
 * initialised with the configured rotation and position offsets, which puts the model in its
 * flipped pose. Around Attack.Start and Attack.Stop, attacks whose animation is "spear_throw" get
 * the native pose for the throw and the flipped pose again afterwards. The toggling patches act
 * only on models that already carry a controller. IsSpear resolves item hashes through ObjectDB
 * and memoizes the answers in one static dictionary shared by all characters.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using static Skills;
using VikingLib.Combat.Attacks;
using VikingWeapons.Legacy.Configuration;

namespace VikingWeapons.Legacy.Patches
{
    [HarmonyPatch]
    public static class SpearModelPatch
    {
        /// <summary>
        /// Reads VisEquipment's non-public m_rightItemInstance, the GameObject spawned for the
        /// right-hand item; both the equip postfix and SetSpearFlipped read it.
        /// </summary>
        private static readonly AccessTools.FieldRef<VisEquipment, GameObject> RightItemInstanceRef =
            AccessTools.FieldRefAccess<VisEquipment, GameObject>("m_rightItemInstance");

        /// <summary>
        /// Entries are only added, one per distinct hash. Lookups that fail because ObjectDB or the
        /// prefab is missing are not stored, so they are retried later.
        /// </summary>
        private static readonly Dictionary<int, bool> SpearHashCache = new Dictionary<int, bool>();

        [HarmonyPatch(typeof(VisEquipment), "SetRightHandEquipped")]
        [HarmonyPostfix]
        public static void PostfixSetRightHandEquipped(VisEquipment __instance, int hash, bool __result)
        {
            // The switches are read on every call, so changing them at runtime affects the next
            // equip.
            if (!ModConfig.ModEnabled.Value || !ModConfig.SpearModelFlipEnabled.Value)
                return;

            // Stops when the original call returned false or when hash is 0, which is treated as
            // no item.
            if (!__result || hash == 0 || __instance == null)
                return;

            // Armor stands are skipped unless their own switch is on.
            if (__instance.m_isArmorStand && !ModConfig.SpearModelFlipArmorStand.Value)
                return;

            if (IsSpear(hash))
            {
                var rightHandModel = RightItemInstanceRef(__instance);
                if (rightHandModel != null)
                {
                    // An existing controller is reused, so equipping the same model twice does not
                    // stack components.
                    var controller = rightHandModel.GetComponent<SpearVisualController>();
                    if (controller == null)
                    {
                        controller = rightHandModel.AddComponent<SpearVisualController>();
                    }

                    // The angles are Euler degrees that Initialize multiplies onto the model's
                    // current local rotation.
                    Vector3 rotOffset = new Vector3(
                        ModConfig.SpearModelFlipAngleX.Value,
                        ModConfig.SpearModelFlipAngleY.Value,
                        ModConfig.SpearModelFlipAngleZ.Value
                    );
                    Vector3 posOffset = new Vector3(
                        ModConfig.SpearModelPositionOffsetX.Value,
                        ModConfig.SpearModelPositionOffsetY.Value,
                        ModConfig.SpearModelPositionOffsetZ.Value
                    );

                    // Initialize captures the model's present local pose as native and applies the
                    // flipped pose at once.
                    controller.Initialize(rotOffset, posOffset);
                }
            }
        }

        /// <summary>
        /// As a prefix this runs before Start, so the throw animation begins with the native grip.
        /// </summary>
        [HarmonyPatch(typeof(Attack), nameof(Attack.Start))]
        [HarmonyPrefix]
        public static void PrefixAttackStart(Attack __instance, Humanoid character)
        {
            if (!ModConfig.ModEnabled.Value || !ModConfig.SpearModelFlipEnabled.Value)
                return;

            if (__instance == null || character == null)
                return;

            // If it is a throw, restore the native model immediately
            if (__instance.m_attackAnimation == "spear_throw")
            {
                SetSpearFlipped(character, false);
            }
        }

        // A throw that fails to start gets no Stop, so its grip is turned back here.
        [HarmonyPatch(typeof(Attack), nameof(Attack.Start))]
        [HarmonyPostfix]
        public static void PostfixAttackStart(Attack __instance, Humanoid character, bool __result)
        {
            // A successful start returns here, because the Stop postfix restores that throw. Only
            // failed starts continue.
            if (!ModConfig.ModEnabled.Value || !ModConfig.SpearModelFlipEnabled.Value || __result)
                return;

            if (__instance?.m_attackAnimation == "spear_throw" && character != null)
                SetSpearFlipped(character, true);
        }

        [HarmonyPatch(typeof(Attack), nameof(Attack.Stop))]
        [HarmonyPostfix]
        public static void PostfixAttackStop(Attack __instance)
        {
            if (!ModConfig.ModEnabled.Value || !ModConfig.SpearModelFlipEnabled.Value)
                return;

            if (__instance == null)
                return;

            // If a throw attack finished, restore the flipped model for idle/melee
            if (__instance.m_attackAnimation == "spear_throw")
            {
                // Stop has no character parameter, so the character is taken from the attack
                // through the helper.
                var character = HumanoidAttackHelper.GetCharacter(__instance);
                if (character != null)
                {
                    SetSpearFlipped(character, true);
                }
            }
        }

        /// <summary>
        /// Finds the current right-hand model and toggles its controller. It does nothing if the
        /// VisEquipment, the model or the controller is null, and it does not check that the item
        /// is a spear.
        /// </summary>
        private static void SetSpearFlipped(Humanoid character, bool flipped)
        {
            var visEquipment = character.GetVisEquipment();
            if (visEquipment == null)
                return;

            var rightHandModel = RightItemInstanceRef(visEquipment);
            if (rightHandModel != null)
            {
                var controller = rightHandModel.GetComponent<SpearVisualController>();
                if (controller != null)
                {
                    controller.SetFlipped(flipped);
                }
            }
        }

        /// <summary>
        /// For example, an item whose shared data has skill Spears and type OneHandedWeapon yields
        /// true. A Spears item of another item type yields false. Both answers are cached.
        /// </summary>
        public static bool IsSpear(int hash)
        {
            if (SpearHashCache.TryGetValue(hash, out bool isSpear))
            {
                return isSpear;
            }

            if (ObjectDB.instance == null)
                return false;

            var prefab = ObjectDB.instance.GetItemPrefab(hash);
            if (prefab == null)
                return false;

            var itemDrop = prefab.GetComponent<ItemDrop>();
            // If the prefab has no ItemDrop or its shared data is missing, the result is false,
            // and that false is cached as well.
            isSpear = itemDrop?.m_itemData?.m_shared != null
                   && itemDrop.m_itemData.m_shared.m_skillType == SkillType.Spears
                   && itemDrop.m_itemData.m_shared.m_itemType == ItemDrop.ItemData.ItemType.OneHandedWeapon;
            
            SpearHashCache[hash] = isSpear;
            return isSpear;
        }
    }
}
