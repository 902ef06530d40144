/*
 * Declares the mod's settings as static BepInEx config entries, grouped by weapon family, and
 * binds each one to a section and key in the supplied ConfigFile. Init must run before any field
 * is read, because every field stays null until its Bind call assigns it. Bind takes a value
 * already saved under that section and key if the file has one, and otherwise records the default
 * given here. After binding, Init subscribes to the file's SettingChanged event so that any edited
 * value re-runs WeaponProfiles.RegisterAll, which lets the profiles be rebuilt from the current
 * entries.
 */
using BepInEx.Configuration;
using VikingWeapons.Legacy.Profiles;

namespace VikingWeapons.Legacy.Configuration
{
    /// <summary>
    /// Reading .Value on any of these entries returns the current setting, so code that reads it
    /// after an edit sees the new value rather than the one loaded at Init.
    /// </summary>
    public static class ModConfig
    {
        /// <summary>
        /// Bound under "0. General" with default true. Init binds every other entry and adds the
        /// callback whatever this holds, so any gating on it happens where it is read.
        /// </summary>
        public static ConfigEntry<bool> ModEnabled;

        // 1. Axes
        public static ConfigEntry<bool> AxeSecondarySpeedEnabled;
        /// <summary>
        /// Only paired with AxeSecondarySpeedEnabled by name here. The default 1.3 plays the
        /// secondary 30% faster, so a 1.0 s swing would take about 0.77 s.
        /// </summary>
        public static ConfigEntry<float> AxeSecondarySpeedMultiplier;

        // 2. Battleaxes
        public static ConfigEntry<bool> BattleaxeOverhaulEnabled;
        /// <summary>
        /// Cleave entries are fractions in which 1.0 is the native 100% that the sword and polearm
        /// descriptions mention. The battleaxe default 0.4 is 40%.
        /// </summary>
        public static ConfigEntry<float> BattleaxePrimaryCleave;
        /// <summary>
        /// At their defaults the finisher step is twice the primary step: 1.1 for the swings
        /// against 2.2 for the finisher.
        /// </summary>
        public static ConfigEntry<float> BattleaxeDamageMultiplier;
        public static ConfigEntry<float> BattleaxeFinisherMultiplier;
        public static ConfigEntry<bool> BattleaxeSecondaryDamageTypeBlunt;
        /// <summary>
        /// Scales the secondary poke, whose type BattleaxeSecondaryDamageTypeBlunt sets. The
        /// default 0.6 turns a 100-damage hit into 60.
        /// </summary>
        public static ConfigEntry<float> BattleaxeSecondaryDamageMultiplier;

        // 3. Swords
        public static ConfigEntry<bool> SwordOverhaulEnabled;
        /// <summary>
        /// Defaults to 0.25, a quarter of the native 1.0. SwordDamageMultiplier and
        /// SwordAttackSpeedMultiplier both default to 1.1 as the compensation their descriptions
        /// name.
        /// </summary>
        public static ConfigEntry<float> SwordPrimaryCleave;
        public static ConfigEntry<float> SwordDamageMultiplier;
        public static ConfigEntry<float> SwordFinisherMultiplier;
        public static ConfigEntry<bool> SwordSecondaryPierce;
        /// <summary>
        /// The default 3.0 triples the thrust, so a 50-damage hit becomes 150. SwordSecondaryPierce
        /// sets its damage type separately.
        /// </summary>
        public static ConfigEntry<float> SwordSecondaryDamageMultiplier;
        public static ConfigEntry<float> SwordSecondaryCleave;
        /// <summary>
        /// With the default 1.1, a 1.0 s attack animation runs in about 0.91 s.
        /// </summary>
        public static ConfigEntry<float> SwordAttackSpeedMultiplier;

        // 4. Clubs
        public static ConfigEntry<bool> ClubSecondarySpeedEnabled;
        /// <summary>
        /// The same 1.3 default as the axe secondary, gated by ClubSecondarySpeedEnabled.
        /// </summary>
        public static ConfigEntry<float> ClubSecondarySpeedMultiplier;

        // 5. Spears
        public static ConfigEntry<bool> SpearOverhaulEnabled;
        /// <summary>
        /// Holds an animation trigger name as free text rather than a fixed set of choices.
        /// </summary>
        public static ConfigEntry<string> SpearPrimaryAnimation;
        /// <summary>
        /// Values below 1 slow the poke. At the default 0.45, a 1.0 s animation stretches to about
        /// 2.2 s.
        /// </summary>
        public static ConfigEntry<float> SpearPokeSpeedMultiplier;
        /// <summary>
        /// The default equals the 1.9 m native reach quoted in its description, so only
        /// SpearPrimaryHeight departs from native at default values.
        /// </summary>
        public static ConfigEntry<float> SpearPrimaryReach;
        public static ConfigEntry<float> SpearPrimaryHeight;

        /// <summary>
        /// Enables the rotation and position offsets that follow, which are Euler angles in degrees
        /// and local position values.
        /// </summary>
        public static ConfigEntry<bool> SpearModelFlipEnabled;
        /// <summary>
        /// Only this angle is nonzero by default. At 180 it turns the spear a half turn about X,
        /// and all three position offsets default to 0.
        /// </summary>
        public static ConfigEntry<float> SpearModelFlipAngleX;
        public static ConfigEntry<float> SpearModelFlipAngleY;
        public static ConfigEntry<float> SpearModelFlipAngleZ;
        public static ConfigEntry<float> SpearModelPositionOffsetX;
        public static ConfigEntry<float> SpearModelPositionOffsetY;
        public static ConfigEntry<float> SpearModelPositionOffsetZ;
        /// <summary>
        /// Defaults to false, so armor stands are left out of the flip unless a user turns this on.
        /// </summary>
        public static ConfigEntry<bool> SpearModelFlipArmorStand;
        /// <summary>
        /// Governs thrown spears, and is used together with the duration and potency entries below
        /// it.
        /// </summary>
        public static ConfigEntry<bool> SpearSecondaryHamstringEnabled;
        /// <summary>
        /// Measured in seconds, with a default of 6.
        /// </summary>
        public static ConfigEntry<float> SpearSecondaryHamstringDuration;
        /// <summary>
        /// The description gives 0.50 as a 33% slow. This entry stores only the potency value, not
        /// the slow itself.
        /// </summary>
        public static ConfigEntry<float> SpearSecondaryHamstringPotency;

        // 6. Polearms
        public static ConfigEntry<bool> PolearmOverhaulEnabled;
        /// <summary>
        /// Defaults to 0.4, which is 40% of the native full cleave on the 360-degree spin.
        /// </summary>
        public static ConfigEntry<float> PolearmSecondaryCleave;
        public static ConfigEntry<bool> PolearmSecondarySlashDamage;
        /// <summary>
        /// The default 1.0 stands against a native 6.0 per its description, so the spin's stagger
        /// drops to one sixth.
        /// </summary>
        public static ConfigEntry<float> PolearmSecondaryStaggerMultiplier;

        // 7. Knives
        public static ConfigEntry<bool> KnifeOverhaulEnabled;
        /// <summary>
        /// Knife primary and secondary cleave share the default 0.375, which is 37.5%.
        /// </summary>
        public static ConfigEntry<float> KnifePrimaryCleave;
        /// <summary>
        /// Covers swings 1 and 2 only. Its 1.0 default leaves them unscaled, while
        /// KnifeFinisherMultiplier doubles thrust 3 at 2.0.
        /// </summary>
        public static ConfigEntry<float> KnifeDamageMultiplier;
        public static ConfigEntry<float> KnifeFinisherMultiplier;
        /// <summary>
        /// The default 3.0 triples the leap, so a 20-damage hit becomes 60.
        /// </summary>
        public static ConfigEntry<float> KnifeSecondaryDamageMultiplier;
        public static ConfigEntry<float> KnifeSecondaryCleave;
        /// <summary>
        /// Each of the three knife conversion toggles picks one damage type for one stage: Slash
        /// for swings 1 and 2, and Pierce for the finisher and for the leap.
        /// </summary>
        public static ConfigEntry<bool> KnifePrimarySlashDamage;
        public static ConfigEntry<bool> KnifeFinisherPierceDamage;
        public static ConfigEntry<bool> KnifeSecondaryPierceDamage;

        /// <summary>
        /// Binds the entries in file order and then adds one SettingChanged handler. Each call to
        /// Init adds another handler, so RegisterAll would run once per call on every later change.
        /// </summary>
        public static void Init(ConfigFile config)
        {
            // Category 0: General
            ModEnabled = config.Bind("0. General", "ModEnabled", true, "Master toggle for VikingWeapons.");

            // Category 1: Axes
            AxeSecondarySpeedEnabled = config.Bind(
                "1. Axes", "AxeSecondarySpeedEnabled", true,
                "Speeds up the 1H Axe secondary uppercut attack.");

            // Each entry is looked up by its section and key strings. Changing either string makes
            // Bind create a fresh entry at its default instead of reading the user's saved value.
            AxeSecondarySpeedMultiplier = config.Bind(
                "1. Axes", "AxeSecondarySpeedMultiplier", 1.3f,
                "Playback speed multiplier for Axe secondary attack.");

            // Category 2: Battleaxes
            BattleaxeOverhaulEnabled = config.Bind(
                "2. Battleaxes", "BattleaxeOverhaulEnabled", true,
                "Enables the Battleaxe archetype overhaul.");

            BattleaxePrimaryCleave = config.Bind(
                "2. Battleaxes", "BattleaxePrimaryCleave", 0.4f,
                "Cleave efficiency factor for Battleaxe primary attacks (default 40%).");

            BattleaxeDamageMultiplier = config.Bind(
                "2. Battleaxes", "BattleaxeDamageMultiplier", 1.1f,
                "Base damage step multiplier for Battleaxe primary swings (1.10x).");

            BattleaxeFinisherMultiplier = config.Bind(
                "2. Battleaxes", "BattleaxeFinisherMultiplier", 2.2f,
                "Base damage step multiplier for Battleaxe combo finisher (2.20x).");

            BattleaxeSecondaryDamageTypeBlunt = config.Bind(
                "2. Battleaxes", "BattleaxeSecondaryDamageTypeBlunt", true,
                "Converts Battleaxe secondary attack damage to Blunt.");

            BattleaxeSecondaryDamageMultiplier = config.Bind(
                "2. Battleaxes", "BattleaxeSecondaryDamageMultiplier", 0.6f,
                "Damage multiplier for Battleaxe secondary attack poke.");

            // Category 3: Swords
            SwordOverhaulEnabled = config.Bind(
                "3. Swords", "SwordOverhaulEnabled", true,
                "Enables the Sword archetype overhaul.");

            SwordPrimaryCleave = config.Bind(
                "3. Swords", "SwordPrimaryCleave", 0.25f,
                "Cleave efficiency factor for Sword primary attacks (reduced from native 100% to 25%).");

            SwordDamageMultiplier = config.Bind(
                "3. Swords", "SwordDamageMultiplier", 1.1f,
                "Compensatory base damage step multiplier for Sword primary swings (1.10x).");

            SwordFinisherMultiplier = config.Bind(
                "3. Swords", "SwordFinisherMultiplier", 2.2f,
                "Compensatory base damage step multiplier for Sword combo finisher (2.20x).");

            SwordSecondaryPierce = config.Bind(
                "3. Swords", "SwordSecondaryPierce", true,
                "Converts Sword secondary thrust attack damage to Pierce.");

            SwordSecondaryDamageMultiplier = config.Bind(
                "3. Swords", "SwordSecondaryDamageMultiplier", 3.0f,
                "Damage multiplier for Sword secondary thrust attack (3.0x).");

            SwordSecondaryCleave = config.Bind(
                "3. Swords", "SwordSecondaryCleave", 0.25f,
                "Cleave efficiency factor for Sword secondary thrust attack.");

            SwordAttackSpeedMultiplier = config.Bind(
                "3. Swords", "SwordAttackSpeedMultiplier", 1.1f,
                "Compensatory attack animation speed multiplier for swords.");

            // Category 4: Clubs
            ClubSecondarySpeedEnabled = config.Bind(
                "4. Clubs", "ClubSecondarySpeedEnabled", true,
                "Speeds up Club/Mace secondary attack to reduce enemy interruption.");

            ClubSecondarySpeedMultiplier = config.Bind(
                "4. Clubs", "ClubSecondarySpeedMultiplier", 1.3f,
                "Playback speed multiplier for Club/Mace secondary attack.");

            // Category 5: Spears
            SpearOverhaulEnabled = config.Bind(
                "5. Spears", "SpearOverhaulEnabled", true,
                "Enables the Spear archetype overhaul.");

            // Bind accepts any string for this entry, and nothing in Init limits it to the three
            // triggers listed in its description.
            SpearPrimaryAnimation = config.Bind(
                "5. Spears", "SpearPrimaryAnimation", "sword_secondary",
                "Primary attack animation trigger ('sword_secondary' for forward poke, 'knife_stab', or 'spear_poke').");

            // A float default has to carry the f suffix, as here, for Bind to infer
            // ConfigEntry<float> and match the field's type.
            SpearPokeSpeedMultiplier = config.Bind(
                "5. Spears", "SpearPokeSpeedMultiplier", 0.45f,
                "Playback speed multiplier for the forward spear poke animation (default 0.45x provides a balanced, natural thrust cadence).");

            SpearPrimaryReach = config.Bind(
                "5. Spears", "SpearPrimaryReach", 1.9f,
                "Attack range (reach in meters) for spear primary poke (native spear reach is 1.9m).");

            SpearPrimaryHeight = config.Bind(
                "5. Spears", "SpearPrimaryHeight", 1.0f,
                "Vertical attack height in meters for spear primary poke (1.0m matches waist/chest underhand thrust; native overhand was 1.5m).");

            // The angle and offset entries below are bound whether or not this toggle is on, so
            // their values stay in the file even while the flip is disabled.
            SpearModelFlipEnabled = config.Bind(
                "5. Spears", "SpearModelFlipEnabled", true,
                "Flips equipped 1H spears 180 degrees in the hand so the spearhead points forward during thrusts.");

            SpearModelFlipAngleX = config.Bind(
                "5. Spears", "SpearModelFlipAngleX", 180f,
                "Euler X rotation offset applied to equipped spears.");

            SpearModelFlipAngleY = config.Bind(
                "5. Spears", "SpearModelFlipAngleY", 0f,
                "Euler Y rotation offset applied to equipped spears.");

            SpearModelFlipAngleZ = config.Bind(
                "5. Spears", "SpearModelFlipAngleZ", 0f,
                "Euler Z rotation offset applied to equipped spears.");

            SpearModelPositionOffsetX = config.Bind(
                "5. Spears", "SpearModelPositionOffsetX", 0f,
                "Local X position offset applied to equipped spears.");

            SpearModelPositionOffsetY = config.Bind(
                "5. Spears", "SpearModelPositionOffsetY", 0f,
                "Local Y position offset applied to equipped spears.");

            SpearModelPositionOffsetZ = config.Bind(
                "5. Spears", "SpearModelPositionOffsetZ", 0f,
                "Local Z position offset applied to equipped spears.");

            // Bound with false, unlike the other spear toggles in this section, which all default
            // to true.
            SpearModelFlipArmorStand = config.Bind(
                "5. Spears", "SpearModelFlipArmorStand", false,
                "Whether to apply the spear flip to armor stands (default false keeps spears upright on stands).");

            SpearSecondaryHamstringEnabled = config.Bind(
                "5. Spears", "SpearSecondaryHamstringEnabled", true,
                "Thrown spears inflict Hamstring/Cripple on struck targets.");

            SpearSecondaryHamstringDuration = config.Bind(
                "5. Spears", "SpearSecondaryHamstringDuration", 6f,
                "Duration in seconds for the spear hamstring/cripple effect.");

            SpearSecondaryHamstringPotency = config.Bind(
                "5. Spears", "SpearSecondaryHamstringPotency", 0.5f,
                "Potency slice value for the cripple slow (0.50 = 33% slow).");

            // Category 6: Polearms
            PolearmOverhaulEnabled = config.Bind(
                "6. Polearms", "PolearmOverhaulEnabled", true,
                "Enables the Polearm (Atgeir) archetype overhaul.");

            PolearmSecondaryCleave = config.Bind(
                "6. Polearms", "PolearmSecondaryCleave", 0.4f,
                "Cleave efficiency factor for Atgeir secondary 360-spin (reduced from native 100% to 40%).");

            PolearmSecondarySlashDamage = config.Bind(
                "6. Polearms", "PolearmSecondarySlashDamage", true,
                "Converts Atgeir secondary spin attack damage to Slash.");

            // Written as 1f so that it binds as a float, like the field it is assigned to.
            PolearmSecondaryStaggerMultiplier = config.Bind(
                "6. Polearms", "PolearmSecondaryStaggerMultiplier", 1f,
                "Secondary spin stagger multiplier (down from native 6.0x, relies on 5.0x knockback).");

            // Category 7: Knives
            KnifeOverhaulEnabled = config.Bind(
                "7. Knives", "KnifeOverhaulEnabled", true,
                "Enables the Knife archetype overhaul.");

            KnifePrimaryCleave = config.Bind(
                "7. Knives", "KnifePrimaryCleave", 0.375f,
                "Cleave efficiency factor for Knife primary attacks (default 37.5%).");

            KnifeDamageMultiplier = config.Bind(
                "7. Knives", "KnifeDamageMultiplier", 1f,
                "Base damage step multiplier for Knife primary swings 1 and 2 (1.0x).");

            KnifeFinisherMultiplier = config.Bind(
                "7. Knives", "KnifeFinisherMultiplier", 2f,
                "Base damage step multiplier for Knife combo finisher thrust 3 (2.0x).");

            KnifeSecondaryDamageMultiplier = config.Bind(
                "7. Knives", "KnifeSecondaryDamageMultiplier", 3f,
                "Damage multiplier for Knife secondary leap attack (3.0x).");

            KnifeSecondaryCleave = config.Bind(
                "7. Knives", "KnifeSecondaryCleave", 0.375f,
                "Cleave efficiency factor for Knife secondary leap attack.");

            KnifePrimarySlashDamage = config.Bind(
                "7. Knives", "KnifePrimarySlashDamage", true,
                "Converts Knife primary swings 1 and 2 entirely to Slash damage to match slashing animations.");

            KnifeFinisherPierceDamage = config.Bind(
                "7. Knives", "KnifeFinisherPierceDamage", true,
                "Converts Knife combo finisher 3 entirely to Pierce damage to match thrust animation.");

            // This is the final Bind. The SettingChanged subscription comes after it, so the
            // handler is attached only once all the entries above have been assigned.
            KnifeSecondaryPierceDamage = config.Bind(
                "7. Knives", "KnifeSecondaryPierceDamage", true,
                "Converts Knife secondary leap attack entirely to Pierce damage to match downward stab animation.");

            // Register callback for reactive configuration
            config.SettingChanged += (_, _) => WeaponProfiles.RegisterAll();
        }
    }
}
