/*
 * Flips the model of an equipped one-handed spear into an alternate pose and back to its normal
 * pose for throws, by patching equipment and attack methods. When the right-hand item changes, the
 * equip postfix tests the item hash with IsSpear, then attaches a SpearVisualController to the
 * shown model (or reuses the one already there) and initializes it from the configured angle and
 * position offsets, which leaves it flipped. A spear_throw attack unflips it in the Attack.Start
 * prefix, and the Attack.Start postfix (on failure) and the Attack.Stop postfix flip it back. Only
 * models carrying the controller are touched, and IsSpear results are cached per hash in a static
 * dictionary.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using VikingLib.Combat.Attacks;
using VikingWeapons.Configuration;

namespace VikingWeapons.Patches
{
    // Component that handles the runtime visual flipping of the spear model
    public class SpearVisualController : MonoBehaviour
    {
        /// <summary>
        /// Both poses are fixed by Initialize, and SetFlipped only picks one of them, so flipping
        /// back and forth never builds up drift.
        /// </summary>
        private Quaternion _nativeRotation;
        private Quaternion _flippedRotation;
        private Vector3 _nativePosition;
        private Vector3 _flippedPosition;
        private bool _isFlipped;

        public void Initialize(Vector3 rotEulerOffset, Vector3 posOffset)
        {
            _nativeRotation = transform.localRotation;
            // Multiplying on the right applies the Euler offset in the model's own local frame,
            // after the native rotation. Quaternion.Euler applies the Z, X and Y turns in that
            // order.
            _flippedRotation = _nativeRotation * Quaternion.Euler(rotEulerOffset);
            _nativePosition = transform.localPosition;
            // The offset is added in the parent's space: a native position of (0, 0, 0) with an
            // offset of (0, 0.1, 0) gives a flipped position of (0, 0.1, 0).
            _flippedPosition = _nativePosition + posOffset;
            
            // Start in flipped state as standing idle
            SetFlipped(true);
        }

        public void SetFlipped(bool flipped)
        {
            _isFlipped = flipped;
            transform.localRotation = flipped ? _flippedRotation : _nativeRotation;
            transform.localPosition = flipped ? _flippedPosition : _nativePosition;
        }

        public bool IsFlipped => _isFlipped;
    }

    [HarmonyPatch]
    public static class SpearModelPatch
    {
        // Cache FieldRef to access carried prefab instance
        private static readonly AccessTools.FieldRef<VisEquipment, GameObject> RightItemInstanceRef =
            AccessTools.FieldRefAccess<VisEquipment, GameObject>("m_rightItemInstance");

        // Hash cache to avoid repeatedly querying ObjectDB
        private static readonly Dictionary<int, bool> SpearHashCache = new Dictionary<int, bool>();

        [HarmonyPatch(typeof(VisEquipment), "SetRightHandEquipped")]
        [HarmonyPostfix]
        public static void PostfixSetRightHandEquipped(VisEquipment __instance, int hash, bool __result)
        {
            if (!ModConfig.ModEnabled.Value || !ModConfig.SpearModelFlipEnabled.Value) return;
            if (!__result || hash == 0 || __instance == null) return;

            if (__instance.m_isArmorStand && !ModConfig.SpearModelFlipArmorStand.Value) return;

            if (IsSpear(hash))
            {
                GameObject instance = RightItemInstanceRef(__instance);
                if (instance != null)
                {
                    var controller = instance.GetComponent<SpearVisualController>();
                    // A model that already has the controller reuses it, so equipping again does
                    // not stack components.
                    if (controller == null)
                    {
                        controller = instance.AddComponent<SpearVisualController>();
                    }
                    
                    Vector3 rotEulerOffset = new Vector3(
                        ModConfig.SpearModelFlipAngleX.Value,
                        ModConfig.SpearModelFlipAngleY.Value,
                        ModConfig.SpearModelFlipAngleZ.Value
                    );

                    Vector3 posOffset = new Vector3(
                        ModConfig.SpearModelPositionOffsetX.Value,
                        ModConfig.SpearModelPositionOffsetY.Value,
                        ModConfig.SpearModelPositionOffsetZ.Value
                    );

                    controller.Initialize(rotEulerOffset, posOffset);
                }
            }
        }

        [HarmonyPatch(typeof(Attack), nameof(Attack.Start))]
        [HarmonyPrefix]
        public static void PrefixAttackStart(Attack __instance, Humanoid character)
        {
            if (!ModConfig.ModEnabled.Value || !ModConfig.SpearModelFlipEnabled.Value) return;
            if (__instance == null || character == null) return;

            // Only the spear_throw animation changes the pose; any other attack animation keeps
            // the current one.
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
            if (!ModConfig.ModEnabled.Value || !ModConfig.SpearModelFlipEnabled.Value || __result) return;
            if (__instance?.m_attackAnimation == "spear_throw") SetSpearFlipped(character, true);
        }

        [HarmonyPatch(typeof(Attack), nameof(Attack.Stop))]
        [HarmonyPostfix]
        public static void PostfixAttackStop(Attack __instance)
        {
            if (!ModConfig.ModEnabled.Value || !ModConfig.SpearModelFlipEnabled.Value) return;
            if (__instance == null) return;

            if (__instance.m_attackAnimation == "spear_throw")
            {
                // The patch receives only the attack, so the owning character is looked up through
                // HumanoidAttackHelper.
                Humanoid character = HumanoidAttackHelper.GetCharacter(__instance);
                if (character != null)
                {
                    SetSpearFlipped(character, true);
                }
            }
        }

        private static void SetSpearFlipped(Humanoid character, bool flipped)
        {
            if (character == null) return;
            VisEquipment visEquipment = character.GetVisEquipment();
            if (visEquipment == null) return;

            GameObject instance = RightItemInstanceRef(visEquipment);
            if (instance != null)
            {
                var controller = instance.GetComponent<SpearVisualController>();
                // Items without the controller are skipped, and only the equip postfix adds the
                // controller, for spears.
                if (controller != null)
                {
                    controller.SetFlipped(flipped);
                }
            }
        }

        public static bool IsSpear(int hash)
        {
            if (SpearHashCache.TryGetValue(hash, out bool isSpear))
                return isSpear;

            if (ObjectDB.instance == null) return false;
            GameObject prefab = ObjectDB.instance.GetItemPrefab(hash);
            if (prefab == null) return false;

            ItemDrop itemDrop = prefab.GetComponent<ItemDrop>();
            // An item needs both the Spears skill and the one-handed weapon type. A Spears item of
            // another item type, or a one-handed weapon with any other skill, yields false.
            bool result = (itemDrop?.m_itemData?.m_shared != null) &&
                          (itemDrop.m_itemData.m_shared.m_skillType == Skills.SkillType.Spears) &&
                          (itemDrop.m_itemData.m_shared.m_itemType == ItemDrop.ItemData.ItemType.OneHandedWeapon);

            SpearHashCache[hash] = result;
            return result;
        }
    }
}
