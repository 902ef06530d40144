/*
 * Defines and binds every VikingWeapons setting to a BepInEx ConfigFile, grouped by weapon family,
 * and keeps the file in step with the current set of keys. Init binds each entry through Bind,
 * which first pulls any value stored under an older "N. Name" section into the entry's default. It
 * also records every definition it binds in s_boundDefinitions. Once all entries exist,
 * PurgeHistoricalKeys uses that set to drop live entries that were not bound here, and orphaned
 * file entries from the old numbered sections. Init then hooks SettingChanged so any later value
 * change rebuilds weapon profiles and, when an ObjectDB exists, the item prefabs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using System.Reflection;

namespace VikingWeapons.Configuration
{
    public static class ModConfig
    {
        /// <summary>
        /// Section names also serve as the ConfigurationManager category, and their two-digit
        /// prefix fixes the sort order. The "NN - " form differs from the legacy "N. " form that
        /// PurgeHistoricalKeys deletes from orphaned entries: "01 - General" starts with "01" and
        /// not "0. ", so it is never matched. A new section name must not start with a digit, a dot
        /// and a space, or its keys would be purged whenever they are orphaned.
        /// </summary>
        public const string SectionGeneral      = "01 - General";
        public const string SectionSwords       = "02 - Swords";
        public const string SectionAxes         = "03 - Axes (1H)";
        public const string SectionBattleaxes   = "04 - Battleaxes (2H)";
        public const string SectionClubs        = "05 - Clubs & Maces";
        public const string SectionSledges      = "06 - Sledges (2H)";
        public const string SectionPolearms     = "07 - Polearms (Atgeir)";
        public const string SectionSpears       = "08 - Spears";
        public const string SectionKnives       = "09 - Knives & Daggers";
        public const string SectionFists        = "10 - Fists & Claws";
        public const string SectionShields      = "11 - Shields";
        public const string SectionBows         = "12 - Bows & Crossbows";

        // ── Entries ──────────────────────────────────────────────────────────
        public static ConfigEntry<bool> ModEnabled = null;

        /// <summary>
        /// Every entry field stays null until Init assigns it, so reading .Value from any of them
        /// before Init has run throws a NullReferenceException.
        /// </summary>
        public static ConfigEntry<bool> SwordOverhaulEnabled = null;
        public static ConfigEntry<bool> SwordRiposteEnabled = null;
        public static ConfigEntry<bool> SwordSecondaryPierce = null;
        public static ConfigEntry<float> SwordRiposteWindowSeconds = null;
        public static ConfigEntry<float> SwordRiposteSpeedMultiplier = null;
        public static ConfigEntry<float> SwordRiposteDamageMultiplier = null;
        public static ConfigEntry<float> SwordPrimaryCleave = null;
        public static ConfigEntry<float> SwordDamageMultiplier = null;
        public static ConfigEntry<float> SwordFinisherMultiplier = null;
        public static ConfigEntry<float> SwordSecondaryDamageMultiplier = null;
        public static ConfigEntry<float> SwordSecondaryCleave = null;
        public static ConfigEntry<float> SwordAttackSpeedMultiplier = null;

        /// <summary>
        /// One-handed axe settings; all of them migrate from the legacy "1. Axes" section.
        /// </summary>
        public static ConfigEntry<bool> AxeOverhaulEnabled = null;
        public static ConfigEntry<bool> AxeSecondarySpeedEnabled = null;
        public static ConfigEntry<float> AxePrimaryCleave = null;
        public static ConfigEntry<float> AxeFinisherMultiplier = null;
        public static ConfigEntry<float> AxeSecondaryDamageMultiplier = null;
        public static ConfigEntry<float> AxeSecondaryCleave = null;
        public static ConfigEntry<float> AxeSecondarySpeedMultiplier = null;
        public static ConfigEntry<float> AxeSecondaryLogChopMultiplier = null;

        /// <summary>
        /// Battleaxe settings. BattleaxeHookDragEnabled is the only entry that checks two legacy
        /// sections.
        /// </summary>
        public static ConfigEntry<bool> BattleaxeOverhaulEnabled = null;
        public static ConfigEntry<bool> BattleaxeHookDragEnabled = null;
        public static ConfigEntry<bool> BattleaxeSecondaryDamageTypeBlunt = null;
        public static ConfigEntry<float> BattleaxePrimaryCleave = null;
        public static ConfigEntry<float> BattleaxeDamageMultiplier = null;
        public static ConfigEntry<float> BattleaxeFinisherMultiplier = null;
        public static ConfigEntry<float> BattleaxeSecondaryDamageMultiplier = null;

        /// <summary>
        /// Club and mace settings. ClubSecondarySpeedEnabled is one of only two toggles in the file
        /// that default to false.
        /// </summary>
        public static ConfigEntry<bool> ClubOverhaulEnabled = null;
        public static ConfigEntry<bool> ClubSecondarySpeedEnabled = null;
        public static ConfigEntry<float> ClubPrimaryCleave = null;
        public static ConfigEntry<float> ClubDamageMultiplier = null;
        public static ConfigEntry<float> ClubFinisherMultiplier = null;
        public static ConfigEntry<float> ClubSecondaryDamageMultiplier = null;
        public static ConfigEntry<float> ClubSecondaryCleave = null;
        public static ConfigEntry<float> ClubSecondaryStaggerMultiplier = null;
        public static ConfigEntry<float> ClubSecondaryStaggerDamageMultiplier = null;
        public static ConfigEntry<float> ClubSecondarySpeedMultiplier = null;

        /// <summary>
        /// Sledge settings have no overhaul toggle of their own; SledgeSecondaryEnabled is the only
        /// switch in this section.
        /// </summary>
        public static ConfigEntry<bool> SledgeSecondaryEnabled = null;
        public static ConfigEntry<float> SledgeSecondaryDamageRatio = null;

        /// <summary>
        /// The polearm, spear, knife, fist and shield groups below follow the same pattern: a bool
        /// gate at order 100, then feature toggles, then tuning numbers.
        /// </summary>
        public static ConfigEntry<bool> PolearmOverhaulEnabled = null;
        public static ConfigEntry<bool> PolearmSecondarySlashDamage = null;
        public static ConfigEntry<float> PolearmSecondaryKnockbackMultiplier = null;
        public static ConfigEntry<float> PolearmSecondaryDamageMultiplier = null;
        public static ConfigEntry<float> PolearmSecondaryCleave = null;

        public static ConfigEntry<bool> SpearOverhaulEnabled = null;
        public static ConfigEntry<bool> SpearSecondaryHamstringEnabled = null;
        /// <summary>
        /// The model-flip group (toggle, armor-stand toggle, three Euler angles and three local
        /// offsets) is bound as separate entries, so each axis can be changed on its own at
        /// runtime.
        /// </summary>
        public static ConfigEntry<bool> SpearModelFlipEnabled = null;
        public static ConfigEntry<bool> SpearModelFlipArmorStand = null;
        public static ConfigEntry<string> SpearPrimaryAnimation = null;
        public static ConfigEntry<float> SpearPokeSpeedMultiplier = null;
        public static ConfigEntry<float> SpearPrimaryReach = null;
        public static ConfigEntry<float> SpearPrimaryHeight = null;
        public static ConfigEntry<float> SpearSecondaryHamstringDuration = null;
        public static ConfigEntry<float> SpearSecondaryHamstringPotency = null;
        public static ConfigEntry<float> SpearModelFlipAngleX = null;
        public static ConfigEntry<float> SpearModelFlipAngleY = null;
        public static ConfigEntry<float> SpearModelFlipAngleZ = null;
        public static ConfigEntry<float> SpearModelPositionOffsetX = null;
        public static ConfigEntry<float> SpearModelPositionOffsetY = null;
        public static ConfigEntry<float> SpearModelPositionOffsetZ = null;

        public static ConfigEntry<bool> KnifeOverhaulEnabled = null;
        public static ConfigEntry<bool> KnifePrimarySlashDamage = null;
        public static ConfigEntry<bool> KnifeFinisherPierceDamage = null;
        public static ConfigEntry<bool> KnifeSecondaryPierceDamage = null;
        public static ConfigEntry<float> KnifePrimaryCleave = null;
        public static ConfigEntry<float> KnifeDamageMultiplier = null;
        public static ConfigEntry<float> KnifeFinisherMultiplier = null;
        public static ConfigEntry<float> KnifeSecondaryDamageMultiplier = null;
        public static ConfigEntry<float> KnifeSecondaryCleave = null;

        /// <summary>
        /// ClawEnablePounceFollowup shares the Fists section even though its name begins with
        /// "Claw".
        /// </summary>
        public static ConfigEntry<bool> FistOverhaulEnabled = null;
        public static ConfigEntry<bool> ClawEnablePounceFollowup = null;
        public static ConfigEntry<bool> FistSecondaryBluntDamage = null;
        public static ConfigEntry<float> FistPounceStaggerMultiplier = null;
        public static ConfigEntry<float> FistPounceDamageMultiplier = null;
        public static ConfigEntry<float> FistPrimaryAttackSpeedMultiplier = null;
        public static ConfigEntry<float> FistSecondaryAttackSpeedMultiplier = null;
        public static ConfigEntry<float> FistPrimaryCleave = null;
        public static ConfigEntry<float> FistDamageMultiplier = null;
        public static ConfigEntry<float> FistSecondaryDamageMultiplier = null;
        public static ConfigEntry<float> FistSecondaryCleave = null;

        /// <summary>
        /// TowerShieldMovementModifier is the only entry here with a negative default.
        /// </summary>
        public static ConfigEntry<bool> ShieldOverhaulEnabled = null;
        public static ConfigEntry<bool> ShieldPoiseRetaliationEnabled = null;
        public static ConfigEntry<float> TowerShieldMovementModifier = null;
        public static ConfigEntry<float> ShieldBlockPoiseRatio = null;
        public static ConfigEntry<float> ShieldParryPoiseMultiplier = null;


        // ── Init ─────────────────────────────────────────────────────────────
        public static void Init(ConfigFile config)
        {
            // Clearing first means a second Init call records only the definitions bound in that
            // call, so PurgeHistoricalKeys judges the file against the current schema and not
            // against the union of earlier calls.
            s_boundDefinitions.Clear();





            // Every Bind call passes isAdminOnly: true and a legacySection. Order values fall from
            // 100 within each section, so the master toggle of a section always carries the
            // highest order.
            ModEnabled = Bind(config, SectionGeneral, "ModEnabled", true,
                "Master toggle for VikingWeapons.", order: 100, isAdminOnly: true, legacySection: "0. General");

            // ── Swords ───────────────────────────────────────────────────────
            SwordOverhaulEnabled = Bind(config, SectionSwords, "SwordOverhaulEnabled", true,
                "Enables the Sword archetype overhaul.", order: 100, isAdminOnly: true, legacySection: "3. Swords");

            // Riposte settings come as a toggle plus a window length, a speed factor and a damage
            // factor. All are read independently, so changing the window does not touch the two
            // multipliers.
            SwordRiposteEnabled = Bind(config, SectionSwords, "SwordRiposteEnabled", true,
                "Enables the Duelist Riposte counter-thrust for 1H Swords after executing a successful parry.", order: 90, isAdminOnly: true, legacySection: "3. Swords");

            SwordSecondaryPierce = Bind(config, SectionSwords, "SwordSecondaryPierce", true,
                "Converts Sword secondary thrust attack damage to Pierce.", order: 85, isAdminOnly: true, legacySection: "3. Swords");

            // A plain float in seconds. No acceptable-value range is passed here or anywhere else
            // in Init, so zero or negative values in the file are stored as they are.
            SwordRiposteWindowSeconds = Bind(config, SectionSwords, "SwordRiposteWindowSeconds", 2.5f,
                "Duration in seconds of the riposte window following a successful parry.", order: 70, isAdminOnly: true, legacySection: "3. Swords");
            SwordRiposteSpeedMultiplier = Bind(config, SectionSwords, "SwordRiposteSpeedMultiplier", 1.4f,
                "Playback speed multiplier for the Sword secondary thrust when executed during a riposte window (1.4x = 40% faster).", order: 65, isAdminOnly: true, legacySection: "3. Swords");
            SwordRiposteDamageMultiplier = Bind(config, SectionSwords, "SwordRiposteDamageMultiplier", 1.35f,
                "Pierce damage multiplier applied to the Sword secondary thrust during a riposte window (1.35x = +35% Pierce damage).", order: 60, isAdminOnly: true, legacySection: "3. Swords");
            // Cleave entries are fractions where 1.0 stands for the native 100%. The default of
            // 0.25 therefore keeps a quarter of the native cleave, as the description's own
            // numbers state.
            SwordPrimaryCleave = Bind(config, SectionSwords, "SwordPrimaryCleave", 0.25f,
                "Cleave efficiency factor for Sword primary attacks (reduced from native 100% to 25%).", order: 50, isAdminOnly: true, legacySection: "3. Swords");
            SwordDamageMultiplier = Bind(config, SectionSwords, "SwordDamageMultiplier", 1.10f,
                "Compensatory base damage step multiplier for Sword primary swings (1.10x).", order: 40, isAdminOnly: true, legacySection: "3. Swords");
            SwordFinisherMultiplier = Bind(config, SectionSwords, "SwordFinisherMultiplier", 2.20f,
                "Compensatory base damage step multiplier for Sword combo finisher (2.20x).", order: 30, isAdminOnly: true, legacySection: "3. Swords");
            SwordSecondaryDamageMultiplier = Bind(config, SectionSwords, "SwordSecondaryDamageMultiplier", 3.00f,
                "Damage multiplier for Sword secondary thrust attack (3.0x).", order: 20, isAdminOnly: true, legacySection: "3. Swords");
            SwordSecondaryCleave = Bind(config, SectionSwords, "SwordSecondaryCleave", 0.25f,
                "Cleave efficiency factor for Sword secondary thrust attack.", order: 15, isAdminOnly: true, legacySection: "3. Swords");
            SwordAttackSpeedMultiplier = Bind(config, SectionSwords, "SwordAttackSpeedMultiplier", 1.10f,
                "Compensatory attack animation speed multiplier for swords.", order: 10, isAdminOnly: true, legacySection: "3. Swords");

            // ── 1H Axes ──────────────────────────────────────────────────────
            AxeOverhaulEnabled = Bind(config, SectionAxes, "AxeOverhaulEnabled", true,
                "Enables the 1H Axe archetype overhaul.", order: 100, isAdminOnly: true, legacySection: "1. Axes");
            // Axe speed works as a pair: the bool enables the change, and
            // AxeSecondarySpeedMultiplier below supplies the factor.
            AxeSecondarySpeedEnabled = Bind(config, SectionAxes, "AxeSecondarySpeedEnabled", true,
                "Speeds up the 1H Axe secondary uppercut attack.", order: 90, isAdminOnly: true, legacySection: "1. Axes");
            AxePrimaryCleave = Bind(config, SectionAxes, "AxePrimaryCleave", 0.35f,
                "Cleave efficiency factor for 1H Axe primary attacks (default 35%).", order: 70, isAdminOnly: true, legacySection: "1. Axes");
            AxeFinisherMultiplier = Bind(config, SectionAxes, "AxeFinisherMultiplier", 2.0f,
                "Base damage step multiplier for 1H Axe combo finisher (2.0x).", order: 60, isAdminOnly: true, legacySection: "1. Axes");
            AxeSecondaryDamageMultiplier = Bind(config, SectionAxes, "AxeSecondaryDamageMultiplier", 1.6f,
                "Base damage step multiplier for 1H Axe secondary uppercut (1.75x).", order: 50, isAdminOnly: true, legacySection: "1. Axes");
            AxeSecondaryCleave = Bind(config, SectionAxes, "AxeSecondaryCleave", 0.20f,
                "Cleave efficiency factor for 1H Axe secondary attack (default 20%).", order: 40, isAdminOnly: true, legacySection: "1. Axes");
            AxeSecondarySpeedMultiplier = Bind(config, SectionAxes, "AxeSecondarySpeedMultiplier", 1.20f,
                "Playback speed multiplier for Axe secondary attack.", order: 30, isAdminOnly: true, legacySection: "1. Axes");
            AxeSecondaryLogChopMultiplier = Bind(config, SectionAxes, "AxeSecondaryLogChopMultiplier", 1.40f,
                "Chop damage multiplier applied to 1H Axe secondary overhead chop against felled trees and fallen logs (default 1.5x).", order: 20, isAdminOnly: true, legacySection: "1. Axes");

            // ── 2H Battleaxes ────────────────────────────────────────────────
            BattleaxeOverhaulEnabled = Bind(config, SectionBattleaxes, "BattleaxeOverhaulEnabled", true,
                "Enables the Battleaxe archetype overhaul.", order: 100, isAdminOnly: true, legacySection: "2. Battleaxes");
            // Two legacy sections are checked in order. A value found under "5. Battleaxes" is
            // applied first, then one found under "2. Battleaxes" overwrites it, so the latter
            // wins when both exist in the file.
            BattleaxeHookDragEnabled = Bind(config, SectionBattleaxes, "BattleaxeHookDragEnabled", true,
                "On 2H Battleaxe secondary attack hit, pulls target toward the player and applies a brief slow.", order: 90, isAdminOnly: true, legacySection: "5. Battleaxes", legacySection2: "2. Battleaxes");
            BattleaxeSecondaryDamageTypeBlunt = Bind(config, SectionBattleaxes, "BattleaxeSecondaryDamageTypeBlunt", true,
                "Converts Battleaxe secondary attack damage to Blunt.", order: 85, isAdminOnly: true, legacySection: "2. Battleaxes");
            BattleaxePrimaryCleave = Bind(config, SectionBattleaxes, "BattleaxePrimaryCleave", 0.40f,
                "Cleave efficiency factor for Battleaxe primary attacks (default 40%).", order: 60, isAdminOnly: true, legacySection: "2. Battleaxes");
            BattleaxeDamageMultiplier = Bind(config, SectionBattleaxes, "BattleaxeDamageMultiplier", 1.10f,
                "Base damage step multiplier for Battleaxe primary swings (1.10x).", order: 50, isAdminOnly: true, legacySection: "2. Battleaxes");
            BattleaxeFinisherMultiplier = Bind(config, SectionBattleaxes, "BattleaxeFinisherMultiplier", 2.20f,
                "Base damage step multiplier for Battleaxe combo finisher (2.20x).", order: 40, isAdminOnly: true, legacySection: "2. Battleaxes");
            BattleaxeSecondaryDamageMultiplier = Bind(config, SectionBattleaxes, "BattleaxeSecondaryDamageMultiplier", 0.6f,
                "Damage multiplier for Battleaxe secondary attack poke.", order: 30, isAdminOnly: true, legacySection: "2. Battleaxes");

            // ── 1H Clubs & Maces ─────────────────────────────────────────────
            ClubOverhaulEnabled = Bind(config, SectionClubs, "ClubOverhaulEnabled", true,
                "Enables the 1H Club/Mace archetype overhaul.", order: 100, isAdminOnly: true, legacySection: "4. Clubs");
            // Defaults to false, unlike almost every other toggle. A fresh file therefore leaves
            // this feature off until the user enables it.
            ClubSecondarySpeedEnabled = Bind(config, SectionClubs, "ClubSecondarySpeedEnabled", false,
                "Speeds up Club/Mace secondary attack to reduce enemy interruption (default false to keep vanilla uppercut timing).", order: 90, isAdminOnly: true, legacySection: "4. Clubs");
            ClubPrimaryCleave = Bind(config, SectionClubs, "ClubPrimaryCleave", 0.375f,
                "Cleave efficiency factor for Club/Mace primary attacks.", order: 70, isAdminOnly: true, legacySection: "4. Clubs");
            ClubDamageMultiplier = Bind(config, SectionClubs, "ClubDamageMultiplier", 1.00f,
                "Base damage step multiplier for Club/Mace primary swings 1 and 2 (1.0x).", order: 60, isAdminOnly: true, legacySection: "4. Clubs");
            ClubFinisherMultiplier = Bind(config, SectionClubs, "ClubFinisherMultiplier", 2.00f,
                "Base damage step multiplier for Club/Mace combo finisher (2.0x).", order: 50, isAdminOnly: true, legacySection: "4. Clubs");
            ClubSecondaryDamageMultiplier = Bind(config, SectionClubs, "ClubSecondaryDamageMultiplier", 1.5f,
                "Base damage multiplier for Club/Mace secondary uppercut (rebalanced from 2.5x to 1.5x).", order: 40, isAdminOnly: true, legacySection: "4. Clubs");
            ClubSecondaryCleave = Bind(config, SectionClubs, "ClubSecondaryCleave", 0.375f,
                "Cleave efficiency factor for Club/Mace secondary uppercut.", order: 30, isAdminOnly: true, legacySection: "4. Clubs");
            // Stagger and stagger-damage multipliers are stored independently of
            // ClubSecondaryDamageMultiplier. Any combined total comes from how the weapon code
            // multiplies them, not from this file.
            ClubSecondaryStaggerMultiplier = Bind(config, SectionClubs, "ClubSecondaryStaggerMultiplier", 2f,
                "Stagger multiplier for Club/Mace secondary uppercut (2.0x). Combined with 1.5x damage, deals 3.0x stagger poise.", order: 20, isAdminOnly: true, legacySection: "4. Clubs");
            ClubSecondaryStaggerDamageMultiplier = Bind(config, SectionClubs, "ClubSecondaryStaggerDamageMultiplier", 3f,
                "Conditional damage multiplier for Club/Mace secondary attack against staggered targets (4.0x * 1.5x base = 6.0x total damage).", order: 15, isAdminOnly: true, legacySection: "4. Clubs");
            ClubSecondarySpeedMultiplier = Bind(config, SectionClubs, "ClubSecondarySpeedMultiplier", 1.00f,
                "Playback speed multiplier for Club/Mace secondary attack.", order: 10, isAdminOnly: true, legacySection: "4. Clubs");

            // ── 2H Sledges ───────────────────────────────────────────────────
            SledgeSecondaryEnabled = Bind(config, SectionSledges, "SledgeSecondaryEnabled", true,
                "Enables the fast defensive Haft Jab secondary attack for 2H Sledgehammers.", order: 100, isAdminOnly: true, legacySection: "7. Sledges");
            // The only entry in this group with a "Ratio" name; it is still a plain multiplier of
            // base damage, 0.6 by default.
            SledgeSecondaryDamageRatio = Bind(config, SectionSledges, "SledgeSecondaryDamageRatio", 0.6f,
                "Damage multiplier for the Sledgehammer secondary haft jab (0.6x base damage).", order: 90, isAdminOnly: true, legacySection: "7. Sledges");

            // ── Atgeirs (Polearms) ───────────────────────────────────────────
            PolearmOverhaulEnabled = Bind(config, SectionPolearms, "PolearmOverhaulEnabled", true,
                "Enables the Polearm (Atgeir) archetype overhaul.", order: 100, isAdminOnly: true, legacySection: "6. Polearms");
            PolearmSecondarySlashDamage = Bind(config, SectionPolearms, "PolearmSecondarySlashDamage", true,
                "Converts Atgeir secondary spin attack damage to Slash.", order: 90, isAdminOnly: true, legacySection: "6. Polearms");
            // The stored default here is 1, and that literal is what a fresh file receives,
            // whatever figures the description text cites.
            PolearmSecondaryKnockbackMultiplier = Bind(config, SectionPolearms, "PolearmSecondaryKnockbackMultiplier", 1f,
                "Knockback multiplier applied to the Atgeir secondary 360-spin attack relative to vanilla spin knockback (default 2.0x scales vanilla's 5x spin force to 10x, delivering 300 push force).", order: 70, isAdminOnly: true, legacySection: "6. Polearms");
            PolearmSecondaryDamageMultiplier = Bind(config, SectionPolearms, "PolearmSecondaryDamageMultiplier", 2f,
                "Base damage step multiplier for Atgeir secondary 360-spin (2.0x base damage).", order: 60, isAdminOnly: true, legacySection: "6. Polearms");
            PolearmSecondaryCleave = Bind(config, SectionPolearms, "PolearmSecondaryCleave", 0.40f,
                "Cleave efficiency factor for Atgeir secondary 360-spin (reduced from native 100% to 40%).", order: 50, isAdminOnly: true, legacySection: "6. Polearms");

            // ── Spears ───────────────────────────────────────────────────────
            SpearOverhaulEnabled = Bind(config, SectionSpears, "SpearOverhaulEnabled", true,
                "Enables the Spear archetype overhaul.", order: 100, isAdminOnly: true, legacySection: "5. Spears");
            SpearSecondaryHamstringEnabled = Bind(config, SectionSpears, "SpearSecondaryHamstringEnabled", true,
                "Thrown spears inflict Hamstring/Cripple on struck targets.", order: 90, isAdminOnly: true, legacySection: "5. Spears");
            SpearModelFlipEnabled = Bind(config, SectionSpears, "SpearModelFlipEnabled", true,
                "Flips equipped 1H spears 180 degrees in the hand so the spearhead points forward during thrusts.", order: 85, isAdminOnly: true, legacySection: "5. Spears");
            SpearModelFlipArmorStand = Bind(config, SectionSpears, "SpearModelFlipArmorStand", false,
                "Whether to apply the spear flip to armor stands (default false keeps spears upright on stands).", order: 80, isAdminOnly: true, legacySection: "5. Spears");

            // A string entry, the only one in the file. With no acceptable-value list, any text is
            // stored, including misspelled triggers; the description names the three values it
            // lists.
            SpearPrimaryAnimation = Bind(config, SectionSpears, "SpearPrimaryAnimation", "sword_secondary",
                "Primary attack animation trigger ('sword_secondary' for forward poke, 'knife_stab', or 'spear_poke').", order: 70, isAdminOnly: true, legacySection: "5. Spears");
            // Speed factors below 1 slow playback: the default of 0.45 makes the poke run at 45%
            // of its normal rate.
            SpearPokeSpeedMultiplier = Bind(config, SectionSpears, "SpearPokeSpeedMultiplier", 0.45f,
                "Playback speed multiplier for the forward spear poke animation (default 0.45x provides a balanced, natural thrust cadence).", order: 65, isAdminOnly: true, legacySection: "5. Spears");
            SpearPrimaryReach = Bind(config, SectionSpears, "SpearPrimaryReach", 1.9f,
                "Attack range (reach in meters) for spear primary poke (native spear reach is 1.9m).", order: 60, isAdminOnly: true, legacySection: "5. Spears");
            SpearPrimaryHeight = Bind(config, SectionSpears, "SpearPrimaryHeight", 1.0f,
                "Vertical attack height in meters for spear primary poke (1.0m matches waist/chest underhand thrust; native overhand was 1.5m).", order: 55, isAdminOnly: true, legacySection: "5. Spears");

            // Duration is in seconds and potency is a separate slice value. The description maps
            // 0.50 to a 33% slow, so potency is not itself a slow percentage.
            SpearSecondaryHamstringDuration = Bind(config, SectionSpears, "SpearSecondaryHamstringDuration", 6f,
                "Duration in seconds for the spear hamstring/cripple effect.", order: 50, isAdminOnly: true, legacySection: "5. Spears");
            SpearSecondaryHamstringPotency = Bind(config, SectionSpears, "SpearSecondaryHamstringPotency", 0.50f,
                "Potency slice value for the cripple slow (0.50 = 33% slow).", order: 45, isAdminOnly: true, legacySection: "5. Spears");

            // Euler angles in degrees. The defaults of X = 180, Y = 0 and Z = 0 give the half-turn
            // about X that the flip toggle describes, and the position offsets below default to
            // zero.
            SpearModelFlipAngleX = Bind(config, SectionSpears, "SpearModelFlipAngleX", 180f,
                "Euler X rotation offset applied to equipped spears.", order: 40, isAdminOnly: true, legacySection: "5. Spears");
            SpearModelFlipAngleY = Bind(config, SectionSpears, "SpearModelFlipAngleY", 0f,
                "Euler Y rotation offset applied to equipped spears.", order: 35, isAdminOnly: true, legacySection: "5. Spears");
            SpearModelFlipAngleZ = Bind(config, SectionSpears, "SpearModelFlipAngleZ", 0f,
                "Euler Z rotation offset applied to equipped spears.", order: 30, isAdminOnly: true, legacySection: "5. Spears");
            SpearModelPositionOffsetX = Bind(config, SectionSpears, "SpearModelPositionOffsetX", 0f,
                "Local X position offset applied to equipped spears.", order: 25, isAdminOnly: true, legacySection: "5. Spears");
            SpearModelPositionOffsetY = Bind(config, SectionSpears, "SpearModelPositionOffsetY", 0f,
                "Local Y position offset applied to equipped spears.", order: 20, isAdminOnly: true, legacySection: "5. Spears");
            SpearModelPositionOffsetZ = Bind(config, SectionSpears, "SpearModelPositionOffsetZ", 0f,
                "Local Z position offset applied to equipped spears.", order: 15, isAdminOnly: true, legacySection: "5. Spears");

            // ── Knives (Daggers) ─────────────────────────────────────────────
            KnifeOverhaulEnabled = Bind(config, SectionKnives, "KnifeOverhaulEnabled", true,
                "Enables the Knife archetype overhaul.", order: 100, isAdminOnly: true, legacySection: "7. Knives");
            // The three knife damage-type toggles apply to separate attacks: swings 1 and 2,
            // finisher 3, and the secondary leap. Each can be turned off without affecting the
            // others.
            KnifePrimarySlashDamage = Bind(config, SectionKnives, "KnifePrimarySlashDamage", true,
                "Converts Knife primary swings 1 and 2 entirely to Slash damage to match slashing animations.", order: 90, isAdminOnly: true, legacySection: "7. Knives");
            KnifeFinisherPierceDamage = Bind(config, SectionKnives, "KnifeFinisherPierceDamage", true,
                "Converts Knife combo finisher 3 entirely to Pierce damage to match thrust animation.", order: 85, isAdminOnly: true, legacySection: "7. Knives");
            KnifeSecondaryPierceDamage = Bind(config, SectionKnives, "KnifeSecondaryPierceDamage", true,
                "Converts Knife secondary leap attack entirely to Pierce damage to match downward stab animation.", order: 80, isAdminOnly: true, legacySection: "7. Knives");
            KnifePrimaryCleave = Bind(config, SectionKnives, "KnifePrimaryCleave", 0.375f,
                "Cleave efficiency factor for Knife primary attacks (default 37.5%).", order: 60, isAdminOnly: true, legacySection: "7. Knives");
            KnifeDamageMultiplier = Bind(config, SectionKnives, "KnifeDamageMultiplier", 1.00f,
                "Base damage step multiplier for Knife primary swings 1 and 2 (1.0x).", order: 50, isAdminOnly: true, legacySection: "7. Knives");
            KnifeFinisherMultiplier = Bind(config, SectionKnives, "KnifeFinisherMultiplier", 2.00f,
                "Base damage step multiplier for Knife combo finisher thrust 3 (2.0x).", order: 40, isAdminOnly: true, legacySection: "7. Knives");
            KnifeSecondaryDamageMultiplier = Bind(config, SectionKnives, "KnifeSecondaryDamageMultiplier", 3.00f,
                "Damage multiplier for Knife secondary leap attack (3.0x).", order: 30, isAdminOnly: true, legacySection: "7. Knives");
            KnifeSecondaryCleave = Bind(config, SectionKnives, "KnifeSecondaryCleave", 0.375f,
                "Cleave efficiency factor for Knife secondary leap attack.", order: 20, isAdminOnly: true, legacySection: "7. Knives");

            // ── Fists & Claws ────────────────────────────────────────────────
            FistOverhaulEnabled = Bind(config, SectionFists, "FistOverhaulEnabled", true,
                "Enables the Fist/Claw weapon profile overhaul.", order: 100, isAdminOnly: true, legacySection: "8. Fists & Claws");
            // The 1.5 s chaining window is stated only in the description text; no entry here
            // stores it, so it cannot be tuned from this file.
            ClawEnablePounceFollowup = Bind(config, SectionFists, "ClawEnablePounceFollowup", true,
                "For claw/fist weapons, pressing secondary attack within 1.5s after an unarmed kick chains into a lunging pounce leap with savage double-claw slash damage.", order: 90, isAdminOnly: true, legacySection: "8. Fists & Claws");
            FistSecondaryBluntDamage = Bind(config, SectionFists, "FistSecondaryBluntDamage", true,
                "Converts Fist secondary kick damage to Blunt.", order: 85, isAdminOnly: true, legacySection: "8. Fists & Claws");
            FistPounceStaggerMultiplier = Bind(config, SectionFists, "FistPounceStaggerMultiplier", 3f,
                "Stagger and poise damage multiplier applied to the Fist/Claw 2nd secondary pounce leap attack (e.g. 3.0x).", order: 75, isAdminOnly: true, legacySection: "8. Fists & Claws");
            FistPounceDamageMultiplier = Bind(config, SectionFists, "FistPounceDamageMultiplier", 2f,
                "Baseline damage multiplier applied to the Fist/Claw 2nd secondary pounce leap attack against unstaggered targets.", order: 70, isAdminOnly: true, legacySection: "8. Fists & Claws");
            FistPrimaryAttackSpeedMultiplier = Bind(config, SectionFists, "FistPrimaryAttackSpeedMultiplier", 1.15f,
                "Attack animation playback speed multiplier for Fist/Claw primary combo attacks (1.15x = 15% faster).", order: 60, isAdminOnly: true, legacySection: "8. Fists & Claws");
            FistSecondaryAttackSpeedMultiplier = Bind(config, SectionFists, "FistSecondaryAttackSpeedMultiplier", 1.20f,
                "Attack animation playback speed multiplier for Fist/Claw secondary kick attack.", order: 50, isAdminOnly: true, legacySection: "8. Fists & Claws");
            FistPrimaryCleave = Bind(config, SectionFists, "FistPrimaryCleave", 0.375f,
                "Cleave efficiency factor for Fist weapon primary attacks (default 37.5%).", order: 40, isAdminOnly: true, legacySection: "8. Fists & Claws");
            FistDamageMultiplier = Bind(config, SectionFists, "FistDamageMultiplier", 1.00f,
                "Base damage step multiplier for Fist primary swings 1 and 2 (1.0x).", order: 30, isAdminOnly: true, legacySection: "8. Fists & Claws");
            FistSecondaryDamageMultiplier = Bind(config, SectionFists, "FistSecondaryDamageMultiplier", 2.00f,
                "Base damage multiplier for Fist/Claw secondary kick attack (2.0x to deliver 2x primary hit damage).", order: 20, isAdminOnly: true, legacySection: "8. Fists & Claws");
            FistSecondaryCleave = Bind(config, SectionFists, "FistSecondaryCleave", 0.375f,
                "Cleave efficiency factor for Fist secondary kick attack.", order: 10, isAdminOnly: true, legacySection: "8. Fists & Claws");

            // ── Shields ──────────────────────────────────────────────────────
            ShieldOverhaulEnabled = Bind(config, SectionShields, "ShieldOverhaulEnabled", true,
                "Enables shield adjustments, including movement speed penalty calibrations for Tower Shields and retaliatory poise mechanics.", order: 100, isAdminOnly: true, legacySection: "9. Shields");
            // One toggle covers both block and parry retaliation. ShieldBlockPoiseRatio and
            // ShieldParryPoiseMultiplier below only tune the amounts.
            ShieldPoiseRetaliationEnabled = Bind(config, SectionShields, "ShieldPoiseRetaliationEnabled", true,
                "If true, blocking attacks with any shield retaliates with poise damage against the attacker (tower shields build up poise steadily over repeated blocks; non-tower shields retaliate modestly on block and burst heavily on timed parry).", order: 90, isAdminOnly: true, legacySection: "9. Shields");
            TowerShieldMovementModifier = Bind(config, SectionShields, "TowerShieldMovementModifier", -0.25f,
                "Movement speed modifier applied while carrying a Tower Shield (default -0.25 = -25% speed, compensating for steady block poise retaliation and massive defense).", order: 70, isAdminOnly: true, legacySection: "9. Shields");
            // Default 0.15 means 15% of block power becomes poise damage; the 0.5 in the
            // description is only an illustration of the scale.
            ShieldBlockPoiseRatio = Bind(config, SectionShields, "ShieldBlockPoiseRatio", 0.15f,
                "Ratio of shield block power converted to retaliatory poise damage when successfully blocking an attack with any shield (0.5 = 50% of block power).", order: 60, isAdminOnly: true, legacySection: "9. Shields");
            ShieldParryPoiseMultiplier = Bind(config, SectionShields, "ShieldParryPoiseMultiplier", 2.5f,
                "Multiplier applied to shield block power when executing a timed parry with parry-capable shields (amplified further by the shield's timed block bonus and parry poise stat).", order: 50, isAdminOnly: true, legacySection: "9. Shields");

            // This must run after the last Bind call. Any entry on this ConfigFile that was not
            // bound through Bind in this Init, including entries another caller bound earlier on
            // the same file, is removed here.
            PurgeHistoricalKeys(config);

            // The handler fires for every value change of any entry in this file, so a single edit
            // re-registers all profiles. It is added on each Init call.
            config.SettingChanged += delegate
            {
                VikingWeapons.Profiles.WeaponProfiles.RegisterAll();
                // ObjectDB.instance is the game's item database singleton. When it is null, only
                // the profile rebuild happens, and prefabs keep whatever modifications they last
                // received.
                var db = ObjectDB.instance;
                if (db != null)
                {
                    VikingWeapons.Patches.WeaponPrefabPatch.ApplyPrefabModifications(db);
                }
            };
        }



        // ── Bind helper ──────────────────────────────────────────────────────
        private static readonly HashSet<ConfigDefinition> s_boundDefinitions = new HashSet<ConfigDefinition>();

        /// <summary>
        /// Wraps ConfigFile.Bind so that each entry gets a legacy migration, ConfigurationManager
        /// metadata and a record in s_boundDefinitions. A migrated value replaces defaultValue, so
        /// it becomes both the value for a key missing from the file and the entry's DefaultValue
        /// that a reset returns to. BepInEx uses a value already stored under the new section and
        /// key if one exists, so migration only matters when the new key is absent.
        /// </summary>
        private static ConfigEntry<T> Bind<T>(
            ConfigFile config, string section, string key, T defaultValue,
            string description, int order = 0, AcceptableValueBase acceptableValues = null, bool isAdminOnly = true,
            string legacySection = null, string legacySection2 = null)
        {
            // 1. Migrate old sections if specified
            if (!string.IsNullOrEmpty(legacySection))
            {
                // defaultValue is passed by ref. If a legacy value is found and converts, it
                // overwrites the code default before config.Bind sees it; otherwise the default is
                // left unchanged.
                MigrateValue(config, legacySection, key, ref defaultValue);
            }
            if (!string.IsNullOrEmpty(legacySection2))
            {
                // Runs after the first migration, so a hit here overrides a value taken from
                // legacySection.
                MigrateValue(config, legacySection2, key, ref defaultValue);
            }

            // Category mirrors the section name, so ConfigurationManager groups entries exactly as
            // the file does. Order sorts entries within that category.
            var attrs = new ConfigurationManagerAttributes
            {
                Order      = order,
                Category   = section,
                IsAdminOnly = isAdminOnly
            };
            // acceptableValues is null for every entry bound in Init, so ConfigDescription applies
            // no clamp or list check.
            var desc = new ConfigDescription(description, acceptableValues, attrs);
            var entry = config.Bind(section, key, defaultValue, desc);
            // ConfigDefinition compares by section and key, so rebinding the same key in another
            // Init call adds no duplicate to the set.
            s_boundDefinitions.Add(entry.Definition);
            return entry;
        }

        // ── Legacy Migration & Cleanup ───────────────────────────────────────
        private static readonly PropertyInfo s_orphanedEntriesProp = typeof(ConfigFile).GetProperty(
            "OrphanedEntries",
            BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

        /// <summary>
        /// Reads ConfigFile.OrphanedEntries through reflection, with both public and non-public
        /// flags, into a cached PropertyInfo. Orphans are raw string values read from the file for
        /// keys that have not been bound. Returns null if the property is missing or is not a
        /// Dictionary&lt;ConfigDefinition, string&gt;, and both callers treat null as having no
        /// orphans to read or remove.
        /// </summary>
        private static Dictionary<ConfigDefinition, string> GetOrphanedEntries(ConfigFile config)
        {
            return s_orphanedEntriesProp?.GetValue(config) as Dictionary<ConfigDefinition, string>;
        }

        /// <summary>
        /// Looks up one legacy key in two places, a live bound entry first and then the raw orphan
        /// strings. If found, it moves the value into value and removes the legacy key so that it
        /// is neither saved nor migrated again.
        /// </summary>
        private static void MigrateValue<T>(ConfigFile config, string legacySection, string key, ref T value)
        {
            var legacyDef = new ConfigDefinition(legacySection, key);

            // Check live configuration entries bound under the legacy section
            if (config.TryGetEntry(legacyDef, out ConfigEntry<T> legacyEntry))
            {
                // A live entry already holds a typed value, so it is copied without conversion.
                // Removing it also keeps it from surviving PurgeHistoricalKeys as a bound key.
                value = legacyEntry.Value;
                config.Remove(legacyDef);
                return;
            }

            // Check orphaned file entries
            var orphaned = GetOrphanedEntries(config);
            // Example: the file has [3. Swords] SwordPrimaryCleave = 0.3 and no [02 - Swords] key.
            // The orphan string "0.3" converts to 0.3f, which becomes the default that Bind stores
            // under "02 - Swords".
            if (orphaned != null && orphaned.TryGetValue(legacyDef, out string strVal))
            {
                try
                {
                    // TomlTypeConverter parses the raw file text into T. Unparsable text throws
                    // and is caught below, leaving value at the code default.
                    var convertedObj = TomlTypeConverter.ConvertToValue(strVal, typeof(T));
                    // A successful conversion of another type, or a null result, fails this
                    // pattern test, so value stays unchanged in those cases too.
                    if (convertedObj is T convertedVal)
                    {
                        value = convertedVal;
                    }
                }
                catch
                {
                    // Skip malformed file values
                }
                // Runs whether or not the conversion succeeded, so a malformed legacy value is
                // discarded rather than retried on every start.
                orphaned.Remove(legacyDef);
            }
        }

        /// <summary>
        /// Removes live entries that are not in the current schema and orphaned file entries from
        /// the numbered legacy sections. It saves and logs only when at least one of the two passes
        /// removed something.
        /// </summary>
        private static void PurgeHistoricalKeys(ConfigFile config)
        {
            // 1. Clean live active entries that were not bound in this schema
            var keysToRemove = new List<ConfigDefinition>();
            // Keys are collected into a list first, so config.Remove is not called while
            // config.Keys is being enumerated.
            foreach (var key in config.Keys)
            {
                if (!s_boundDefinitions.Contains(key))
                {
                    keysToRemove.Add(key);
                }
            }

            foreach (var key in keysToRemove)
            {
                config.Remove(key);
            }

            // 2. Clean orphaned historical sections loaded from the file
            var orphaned = GetOrphanedEntries(config);
            // Orphans under other section names, such as "02 - Swords" keys left over after a key
            // is renamed, are not touched by this pass and stay in the dictionary.
            int removedOrphanedCount = 0;
            if (orphaned != null)
            {
                var orphanedToRemove = new List<ConfigDefinition>();
                foreach (var kvp in orphaned)
                {
                    // Matches a single digit, a dot and a space, so it catches "5. Spears" or "9.
                    // Shields" but not the current "05 - Clubs & Maces" form. Any other text that
                    // happens to start this way is removed as well.
                    if (kvp.Key.Section.StartsWith("0. ") ||
                        kvp.Key.Section.StartsWith("1. ") ||
                        kvp.Key.Section.StartsWith("2. ") ||
                        kvp.Key.Section.StartsWith("3. ") ||
                        kvp.Key.Section.StartsWith("4. ") ||
                        kvp.Key.Section.StartsWith("5. ") ||
                        kvp.Key.Section.StartsWith("6. ") ||
                        kvp.Key.Section.StartsWith("7. ") ||
                        kvp.Key.Section.StartsWith("8. ") ||
                        kvp.Key.Section.StartsWith("9. "))
                    {
                        orphanedToRemove.Add(kvp.Key);
                    }
                }

                // Removal again happens after the foreach over orphaned has finished, so the
                // dictionary is not changed during enumeration.
                foreach (var key in orphanedToRemove)
                {
                    orphaned.Remove(key);
                    removedOrphanedCount++;
                }
            }

            // Skipping Save when nothing was removed leaves the file untouched on a normal start
            // with an already-clean config.
            if (keysToRemove.Count > 0 || removedOrphanedCount > 0)
            {
                config.Save();
                VikingWeaponsPlugin.Log.LogInfo($"[ModConfig] Cleaned {keysToRemove.Count} obsolete config entries and {removedOrphanedCount} orphaned keys from previous schema.");
            }
        }
    }
}
