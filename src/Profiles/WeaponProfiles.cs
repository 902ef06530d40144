/*
 * Builds an attack profile for each weapon family and hands it to WeaponAttackRegistry. Each block
 * has its own config switch, and all of them sit behind ModEnabled. A profile maps step names such
 * as primary_1 to primary_3 and secondary to an AttackStepModifiers with a damage multiplier and a
 * cleave value, plus optional damage-type overrides, trait text, status effects or pounce
 * settings. Config values are read once, when RegisterAll runs, and copied into the profiles, so
 * later config changes do not reach a profile built earlier unless RegisterAll runs again. Several
 * keys may be given the same profile object.
 */
using VikingLib.Combat.Attacks;
using VikingLib.Combat;
using VikingWeapons.Configuration;

namespace VikingWeapons.Profiles
{
    public static class WeaponProfiles
    {
        public static void RegisterAll()
        {
            // This check runs once at the start; when it is off, no profile of any family is
            // registered.
            if (!ModConfig.ModEnabled.Value) return;

            // 1. Swords Profile
            if (ModConfig.SwordOverhaulEnabled.Value)
            {
                // Each family gets a fresh profile, so steps from one family never end up in
                // another.
                var swordProfile = new WeaponAttackProfile();

                float swordPrimaryCleave = ModConfig.SwordPrimaryCleave.Value;
                // AddStep takes the step name, then the damage multiplier, then the cleave. The
                // first two swings share the base multiplier, and the third uses the finisher
                // multiplier.
                swordProfile.AddStep("primary_1", ModConfig.SwordDamageMultiplier.Value, swordPrimaryCleave);
                swordProfile.AddStep("primary_2", ModConfig.SwordDamageMultiplier.Value, swordPrimaryCleave);
                swordProfile.AddStep("primary_3", ModConfig.SwordFinisherMultiplier.Value, swordPrimaryCleave);

                float swordSecondaryCleave = ModConfig.SwordSecondaryCleave.Value;
                // The secondary is built as its own modifiers object so that the optional
                // damage-type override and trait fields can be set before it is stored.
                var swordSecMods = new AttackStepModifiers(ModConfig.SwordSecondaryDamageMultiplier.Value, swordSecondaryCleave);
                if (ModConfig.SwordSecondaryPierce.Value)
                {
                    swordSecMods.OverrideDamageType = DamageType.Pierce;
                }
                if (ModConfig.SwordRiposteEnabled.Value)
                {
                    swordSecMods.TraitLabel = "Riposte";
                    // The trait text shows the riposte multiplier as a percentage bonus. A
                    // multiplier of 1.5 gives (1.5 - 1.0) * 100 = 50, shown as +50% Pierce, and
                    // 1.2 gives +20% Pierce.
                    swordSecMods.TraitValue = $"+{UnityEngine.Mathf.RoundToInt((ModConfig.SwordRiposteDamageMultiplier.Value - 1.0f) * 100.0f)}% Pierce";
                }
                // The secondary modifiers are stored only after every optional field has been set.
                swordProfile.Steps["secondary"] = swordSecMods;

                WeaponAttackRegistry.Register("category_sword", swordProfile);
            }

            // 2. Battleaxes Profile
            if (ModConfig.BattleaxeOverhaulEnabled.Value)
            {
                var axeProfile = new WeaponAttackProfile();

                float axePrimaryCleave = ModConfig.BattleaxePrimaryCleave.Value;
                axeProfile.AddStep("primary_1", ModConfig.BattleaxeDamageMultiplier.Value, axePrimaryCleave);
                axeProfile.AddStep("primary_2", ModConfig.BattleaxeDamageMultiplier.Value, axePrimaryCleave);
                axeProfile.AddStep("primary_3", ModConfig.BattleaxeFinisherMultiplier.Value, axePrimaryCleave);

                // Unlike the sword, the battleaxe secondary uses a fixed cleave of 0.375 rather
                // than a config value.
                var axeSecMods = new AttackStepModifiers(ModConfig.BattleaxeSecondaryDamageMultiplier.Value, 0.375f);
                if (ModConfig.BattleaxeSecondaryDamageTypeBlunt.Value)
                {
                    axeSecMods.OverrideDamageType = DamageType.Blunt;
                }
                if (ModConfig.BattleaxeHookDragEnabled.Value)
                {
                    axeSecMods.TraitLabel = "Hook & Drag";
                    axeSecMods.TraitValue = "Pulls target";
                }
                axeProfile.Steps["secondary"] = axeSecMods;

                WeaponAttackRegistry.Register("category_battleaxe", axeProfile);
            }

            // 3. Atgeir (Polearms) Profile
            if (ModConfig.PolearmOverhaulEnabled.Value)
            {
                var polearmProfile = new WeaponAttackProfile();

                // Polearm primaries use fixed values, not config: 1.0, 1.0 and 2.0 damage, each
                // with a cleave of 0.375.
                polearmProfile.AddStep("primary_1", 1.0f, 0.375f);
                polearmProfile.AddStep("primary_2", 1.0f, 0.375f);
                polearmProfile.AddStep("primary_3", 2.0f, 0.375f);

                float polearmSecondaryCleave = ModConfig.PolearmSecondaryCleave.Value;
                var polearmSecMods = new AttackStepModifiers(ModConfig.PolearmSecondaryDamageMultiplier.Value, polearmSecondaryCleave);
                if (ModConfig.PolearmSecondarySlashDamage.Value)
                {
                    polearmSecMods.OverrideDamageType = DamageType.Slash;
                }
                polearmProfile.Steps["secondary"] = polearmSecMods;

                // This is registered as the atgeir category. It is a separate object from the
                // Spears profile below.
                WeaponAttackRegistry.Register("category_atgeir", polearmProfile);
            }

            // 4. Spears Profile
            if (ModConfig.SpearOverhaulEnabled.Value)
            {
                var spearProfile = new WeaponAttackProfile();
                // Spears get a single primary step, primary_1, and a secondary with a fixed 1.5
                // damage multiplier and no cleave.
                spearProfile.AddStep("primary_1", 1.0f, 0.375f);

                float spearSecondaryCleave = 0.0f;
                var spearSecMods = new AttackStepModifiers(1.5f, spearSecondaryCleave);
                if (ModConfig.SpearSecondaryHamstringEnabled.Value)
                {
                    // When the hamstring option is on, secondary hits carry the named status
                    // effect with the configured duration and potency. When it is off, these
                    // fields are not assigned here.
                    spearSecMods.OnHitStatusEffect = "SE_Cripple";
                    spearSecMods.StatusEffectDuration = ModConfig.SpearSecondaryHamstringDuration.Value;
                    spearSecMods.StatusEffectValue = ModConfig.SpearSecondaryHamstringPotency.Value;
                }
                spearProfile.Steps["secondary"] = spearSecMods;

                WeaponAttackRegistry.Register("category_spear", spearProfile);
            }

            // 5. Knives Profile
            if (ModConfig.KnifeOverhaulEnabled.Value)
            {
                var knifeProfile = new WeaponAttackProfile();

                float knifePrimaryCleave = ModConfig.KnifePrimaryCleave.Value;
                // Each knife step is a separate modifiers object, because the first two swings may
                // take a slash override and the finisher a pierce override.
                var knifePrimary1Mods = new AttackStepModifiers(ModConfig.KnifeDamageMultiplier.Value, knifePrimaryCleave);
                if (ModConfig.KnifePrimarySlashDamage.Value)
                {
                    knifePrimary1Mods.OverrideDamageType = DamageType.Slash;
                }
                knifeProfile.Steps["primary_1"] = knifePrimary1Mods;

                var knifePrimary2Mods = new AttackStepModifiers(ModConfig.KnifeDamageMultiplier.Value, knifePrimaryCleave);
                if (ModConfig.KnifePrimarySlashDamage.Value)
                {
                    knifePrimary2Mods.OverrideDamageType = DamageType.Slash;
                }
                knifeProfile.Steps["primary_2"] = knifePrimary2Mods;

                // The finisher checks only the pierce flag. With slash on and pierce off,
                // primary_1 and primary_2 switch to slash while primary_3 keeps its default damage
                // type.
                var finisherMods = new AttackStepModifiers(ModConfig.KnifeFinisherMultiplier.Value, knifePrimaryCleave);
                if (ModConfig.KnifeFinisherPierceDamage.Value)
                {
                    finisherMods.OverrideDamageType = DamageType.Pierce;
                }
                knifeProfile.Steps["primary_3"] = finisherMods;

                float knifeSecondaryCleave = ModConfig.KnifeSecondaryCleave.Value;
                var knifeSecMods = new AttackStepModifiers(ModConfig.KnifeSecondaryDamageMultiplier.Value, knifeSecondaryCleave);
                if (ModConfig.KnifeSecondaryPierceDamage.Value)
                {
                    knifeSecMods.OverrideDamageType = DamageType.Pierce;
                }
                knifeProfile.Steps["secondary"] = knifeSecMods;

                WeaponAttackRegistry.Register("category_knife", knifeProfile);
            }

            // 6. Fists Profile
            if (ModConfig.FistOverhaulEnabled.Value)
            {
                // Build the base fist profile
                var fistProfile = new WeaponAttackProfile();

                float fistPrimaryCleave = ModConfig.FistPrimaryCleave.Value;
                // The fist profile has two primary steps and no primary_3.
                fistProfile.AddStep("primary_1", ModConfig.FistDamageMultiplier.Value, fistPrimaryCleave);
                fistProfile.AddStep("primary_2", ModConfig.FistDamageMultiplier.Value, fistPrimaryCleave);

                float fistSecondaryCleave = ModConfig.FistSecondaryCleave.Value;
                var fistSecMods = new AttackStepModifiers(ModConfig.FistSecondaryDamageMultiplier.Value, fistSecondaryCleave);
                if (ModConfig.FistSecondaryBluntDamage.Value)
                {
                    fistSecMods.OverrideDamageType = DamageType.Blunt;
                }
                fistProfile.Steps["secondary"] = fistSecMods;

                // The same object is passed for all three unarmed keys, so they get identical
                // steps.
                WeaponAttackRegistry.Register("category_unarmed", fistProfile);
                WeaponAttackRegistry.Register("PlayerUnarmed", fistProfile);
                WeaponAttackRegistry.Register("Unarmed", fistProfile);

                // Prepare hand claw pounce profile
                var handClawProfile = new WeaponAttackProfile();
                // The claw profile repeats the fist primaries and secondary in a separate object,
                // so the pounce step added below leaves the plain fist profile unchanged.
                handClawProfile.AddStep("primary_1", ModConfig.FistDamageMultiplier.Value, fistPrimaryCleave);
                handClawProfile.AddStep("primary_2", ModConfig.FistDamageMultiplier.Value, fistPrimaryCleave);
                
                var handClawSecMods = new AttackStepModifiers(ModConfig.FistSecondaryDamageMultiplier.Value, fistSecondaryCleave);
                if (ModConfig.FistSecondaryBluntDamage.Value)
                {
                    handClawSecMods.OverrideDamageType = DamageType.Blunt;
                }
                handClawProfile.Steps["secondary"] = handClawSecMods;

                if (ModConfig.ClawEnablePounceFollowup.Value)
                {
                    float pounceDamageMul = ModConfig.FistPounceDamageMultiplier.Value;
                    float pounceStaggerMul = ModConfig.FistPounceStaggerMultiplier.Value;
                    // Pounce is stored under its own step name, secondary_pounce. It forces slash
                    // damage, uses a fixed stamina cost of 16 and a force multiplier of 4, and
                    // takes its trait text from the stagger multiplier formatted with 0.#: 1.5
                    // shows as 1.5x Stagger, and 2.0 as 2x Stagger.
                    var pounceMods = new AttackStepModifiers(pounceDamageMul, fistSecondaryCleave);
                    pounceMods.OverrideDamageType = DamageType.Slash;
                    pounceMods.StaggerMultiplier = pounceStaggerMul;
                    pounceMods.StaminaCost = 16.0f;
                    pounceMods.ForceMultiplier = 4.0f;
                    pounceMods.TraitLabel = "Pounce";
                    pounceMods.TraitValue = $"{pounceStaggerMul:0.#}x Stagger";
                    handClawProfile.Steps["secondary_pounce"] = pounceMods;
                }

                // Each claw item is registered twice, under a prefab-style name and a $-prefixed
                // name, and every key points at the same claw profile object.
                WeaponAttackRegistry.Register("FistBjornClaw", handClawProfile);
                WeaponAttackRegistry.Register("$item_fistweapon_bjorn", handClawProfile);
                WeaponAttackRegistry.Register("FistBjornUndeadClaw", handClawProfile);
                WeaponAttackRegistry.Register("$item_fistweapon_bjorn_undead", handClawProfile);
                WeaponAttackRegistry.Register("FistFenrirClaw", handClawProfile);
                WeaponAttackRegistry.Register("$item_fistweapon_fenris", handClawProfile);
                WeaponAttackRegistry.Register("FistGold", handClawProfile);
                WeaponAttackRegistry.Register("$item_fistweapon_gold", handClawProfile);
                WeaponAttackRegistry.Register("FistGold_BloodLightning", handClawProfile);
                WeaponAttackRegistry.Register("$item_fistweapon_gold_bloodlightning", handClawProfile);
                WeaponAttackRegistry.Register("FistGold_FrostFire", handClawProfile);
                WeaponAttackRegistry.Register("$item_fistweapon_frostfire_gold", handClawProfile);
                WeaponAttackRegistry.Register("FistGoldUncooked", handClawProfile);
                WeaponAttackRegistry.Register("$item_fistweapon_gold_uncooked", handClawProfile);
            }

            // 7. Sledges Profile
            if (ModConfig.SledgeSecondaryEnabled.Value)
            {
                // Sledges are switched on by the secondary option rather than by an overhaul flag.
                // Their primary step keeps 1.0 damage with a full 1.0 cleave.
                var sledgeProfile = new WeaponAttackProfile();

                // Primary attack step
                sledgeProfile.AddStep("primary_1", 1.0f, 1.0f);

                // Secondary attack step (Blunt)
                var sledgeSecMods = new AttackStepModifiers(ModConfig.SledgeSecondaryDamageRatio.Value, 0.375f);
                // The haft jab always deals blunt damage. The trait text formats the same ratio
                // with 0.#, so 1.5 shows as 1.5x Blunt and 2.0 as 2x Blunt.
                sledgeSecMods.OverrideDamageType = DamageType.Blunt;
                sledgeSecMods.TraitLabel = "Haft Jab";
                sledgeSecMods.TraitValue = $"{ModConfig.SledgeSecondaryDamageRatio.Value:0.#}x Blunt";
                sledgeProfile.Steps["secondary"] = sledgeSecMods;

                // Registered under the sledge category and three specific sledge names, all
                // sharing this one object.
                WeaponAttackRegistry.Register("category_sledge", sledgeProfile);
                WeaponAttackRegistry.Register("SledgeStagbreaker", sledgeProfile);
                WeaponAttackRegistry.Register("SledgeIron", sledgeProfile);
                WeaponAttackRegistry.Register("SledgeDemolisher", sledgeProfile);
            }

            // 8. Clubs Profile
            if (ModConfig.ClubOverhaulEnabled.Value)
            {
                var clubProfile = new WeaponAttackProfile();

                float clubPrimaryCleave = ModConfig.ClubPrimaryCleave.Value;
                clubProfile.AddStep("primary_1", ModConfig.ClubDamageMultiplier.Value, clubPrimaryCleave);
                clubProfile.AddStep("primary_2", ModConfig.ClubDamageMultiplier.Value, clubPrimaryCleave);
                clubProfile.AddStep("primary_3", ModConfig.ClubFinisherMultiplier.Value, clubPrimaryCleave);

                float clubSecondaryCleave = ModConfig.ClubSecondaryCleave.Value;
                var clubSecMods = new AttackStepModifiers(ModConfig.ClubSecondaryDamageMultiplier.Value, clubSecondaryCleave);
                float staggerMul = ModConfig.ClubSecondaryStaggerDamageMultiplier.Value;
                // The trait appears only above 1.001, so a multiplier of 1.0, or one a hair above
                // it, shows no label; 1.5 shows as 1.5x.
                if (staggerMul > 1.001f)
                {
                    clubSecMods.TraitLabel = "Stagger damage";
                    clubSecMods.TraitValue = $"{staggerMul:0.#}x";
                }
                clubProfile.Steps["secondary"] = clubSecMods;

                WeaponAttackRegistry.Register("category_mace", clubProfile);
            }

            // 9. Axes Profile
            if (ModConfig.AxeOverhaulEnabled.Value)
            {
                var axeProfile = new WeaponAttackProfile();

                float axePrimaryCleave = ModConfig.AxePrimaryCleave.Value;
                // The first two axe swings keep normal damage, 1.0, and only the finisher
                // multiplier comes from config.
                axeProfile.AddStep("primary_1", 1.0f, axePrimaryCleave);
                axeProfile.AddStep("primary_2", 1.0f, axePrimaryCleave);
                axeProfile.AddStep("primary_3", ModConfig.AxeFinisherMultiplier.Value, axePrimaryCleave);

                float axeSecondaryCleave = ModConfig.AxeSecondaryCleave.Value;
                var axeSecMods = new AttackStepModifiers(ModConfig.AxeSecondaryDamageMultiplier.Value, axeSecondaryCleave);
                // The axe secondary is always slash, with no config switch, unlike the optional
                // overrides of the other families.
                axeSecMods.OverrideDamageType = DamageType.Slash;
                float logChopMul = ModConfig.AxeSecondaryLogChopMultiplier.Value;
                // This uses the same 1.001 threshold as the club: 1.0 shows no trait, and 2.0
                // shows 2x Chop.
                if (logChopMul > 1.001f)
                {
                    axeSecMods.TraitLabel = "Log Splitter";
                    axeSecMods.TraitValue = $"{logChopMul:0.#}x Chop";
                }
                axeProfile.Steps["secondary"] = axeSecMods;

                WeaponAttackRegistry.Register("category_axe", axeProfile);
            }
        }
    }
}
