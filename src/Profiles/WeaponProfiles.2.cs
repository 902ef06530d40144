/*
 * Builds attack profiles per weapon category from config and registers them with
 * WeaponAttackRegistry under keys such as "category_sword". Each profile maps step names
 * "primary_1" to "primary_3" and "secondary" to modifiers made of a damage multiplier and a second
 * float, fed from the cleave settings where those exist. Modifiers can also carry an optional
 * damage-type override or on-hit status effect. The float settings are copied when RegisterAll
 * runs.
 */
using VikingWeapons.Legacy.Configuration;
using VikingLib.Combat;
using VikingLib.Combat.Attacks;

namespace VikingWeapons.Legacy.Profiles
{
    public static class WeaponProfiles
    {
        /// <summary>Registers all baseline weapon overhauls.</summary>
        public static void RegisterAll()
        {
            // The master switch is checked once. When it is off, no category is registered.
            if (!ModConfig.ModEnabled.Value) return;

            // 1. Sword Overhaul
            if (ModConfig.SwordOverhaulEnabled.Value)
            {
                var swordProfile = new WeaponAttackProfile();

                // All three primary steps share one cleave value, and the third step takes the
                // finisher multiplier.
                float cleave = ModConfig.SwordPrimaryCleave.Value;
                swordProfile.AddStep("primary_1", ModConfig.SwordDamageMultiplier.Value, cleave);
                swordProfile.AddStep("primary_2", ModConfig.SwordDamageMultiplier.Value, cleave);
                swordProfile.AddStep("primary_3", ModConfig.SwordFinisherMultiplier.Value, cleave);

                float secCleave = ModConfig.SwordSecondaryCleave.Value;
                var secondaryMods = new AttackStepModifiers(
                    ModConfig.SwordSecondaryDamageMultiplier.Value,
                    secCleave
                );
                if (ModConfig.SwordSecondaryPierce.Value)
                {
                    secondaryMods.OverrideDamageType = DamageType.Pierce;
                }
                swordProfile.Steps["secondary"] = secondaryMods;

                WeaponAttackRegistry.Register("category_sword", swordProfile);
            }

            // 2. War Axe (Battleaxe) Overhaul
            if (ModConfig.BattleaxeOverhaulEnabled.Value)
            {
                var axeProfile = new WeaponAttackProfile();

                float cleave = ModConfig.BattleaxePrimaryCleave.Value;
                axeProfile.AddStep("primary_1", ModConfig.BattleaxeDamageMultiplier.Value, cleave);
                axeProfile.AddStep("primary_2", ModConfig.BattleaxeDamageMultiplier.Value, cleave);
                axeProfile.AddStep("primary_3", ModConfig.BattleaxeFinisherMultiplier.Value, cleave);

                // The battleaxe secondary uses a fixed 0.375 in place of a cleave setting.
                var secondaryMods = new AttackStepModifiers(
                    ModConfig.BattleaxeSecondaryDamageMultiplier.Value,
                    0.375f
                );
                if (ModConfig.BattleaxeSecondaryDamageTypeBlunt.Value)
                {
                    secondaryMods.OverrideDamageType = DamageType.Blunt;
                }
                axeProfile.Steps["secondary"] = secondaryMods;

                WeaponAttackRegistry.Register("category_battleaxe", axeProfile);
            }

            // 3. Polearm Overhaul
            if (ModConfig.PolearmOverhaulEnabled.Value)
            {
                var polearmProfile = new WeaponAttackProfile();

                // Polearm primaries are fixed at 1.0, 1.0 and 2.0 with 0.375. Only the secondary
                // cleave and damage type come from config.
                polearmProfile.AddStep("primary_1", 1.0f, 0.375f);
                polearmProfile.AddStep("primary_2", 1.0f, 0.375f);
                polearmProfile.AddStep("primary_3", 2.0f, 0.375f);

                float cleave = ModConfig.PolearmSecondaryCleave.Value;
                var secondaryMods = new AttackStepModifiers(
                    1.0f, // multiplier is driven by base config (Polearm Secondary Stagger Multiplier)
                    cleave
                );
                if (ModConfig.PolearmSecondarySlashDamage.Value)
                {
                    secondaryMods.OverrideDamageType = DamageType.Slash;
                }
                polearmProfile.Steps["secondary"] = secondaryMods;

                WeaponAttackRegistry.Register("category_atgeir", polearmProfile);
            }

            // 4. Goathorn Spear / Shortspear Overhaul
            if (ModConfig.SpearOverhaulEnabled.Value)
            {
                var spearProfile = new WeaponAttackProfile();

                // The spear profile has a single primary step, and its secondary uses fixed values
                // of 1.5 and 0.0.
                spearProfile.AddStep("primary_1", 1.0f, 0.375f);

                var secondaryMods = new AttackStepModifiers(
                    1.5f,
                    0.0f
                );

                if (ModConfig.SpearSecondaryHamstringEnabled.Value)
                {
                    // Without the hamstring switch, the secondary has no status effect, duration
                    // or potency set.
                    secondaryMods.OnHitStatusEffect = "SE_Cripple";
                    secondaryMods.StatusEffectDuration = ModConfig.SpearSecondaryHamstringDuration.Value;
                    secondaryMods.StatusEffectValue = ModConfig.SpearSecondaryHamstringPotency.Value;
                }

                spearProfile.Steps["secondary"] = secondaryMods;

                WeaponAttackRegistry.Register("category_spear", spearProfile);
            }

            // 5. Knife Overhaul
            if (ModConfig.KnifeOverhaulEnabled.Value)
            {
                var knifeProfile = new WeaponAttackProfile();

                float cleave = ModConfig.KnifePrimaryCleave.Value;

                // Each step gets its own modifier object, so the first two steps can take the
                // slash override while the finisher takes pierce.
                var p1 = new AttackStepModifiers(ModConfig.KnifeDamageMultiplier.Value, cleave);
                if (ModConfig.KnifePrimarySlashDamage.Value) p1.OverrideDamageType = DamageType.Slash;
                knifeProfile.Steps["primary_1"] = p1;

                var p2 = new AttackStepModifiers(ModConfig.KnifeDamageMultiplier.Value, cleave);
                if (ModConfig.KnifePrimarySlashDamage.Value) p2.OverrideDamageType = DamageType.Slash;
                knifeProfile.Steps["primary_2"] = p2;

                var p3 = new AttackStepModifiers(ModConfig.KnifeFinisherMultiplier.Value, cleave);
                if (ModConfig.KnifeFinisherPierceDamage.Value) p3.OverrideDamageType = DamageType.Pierce;
                knifeProfile.Steps["primary_3"] = p3;

                float secCleave = ModConfig.KnifeSecondaryCleave.Value;
                var sec = new AttackStepModifiers(ModConfig.KnifeSecondaryDamageMultiplier.Value, secCleave);
                if (ModConfig.KnifeSecondaryPierceDamage.Value) sec.OverrideDamageType = DamageType.Pierce;
                knifeProfile.Steps["secondary"] = sec;

                WeaponAttackRegistry.Register("category_knife", knifeProfile);
            }
        }
    }
}
