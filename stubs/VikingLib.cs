// Stand-in for VikingLib (com.vallerex.vikinglib), the plugin this one depends on, served by no
// registry: the attack profiles, their registry and the helper that reads a Humanoid's attack.
using System.Collections.Generic;

namespace VikingLib.Combat
{
    public enum DamageType { Blunt, Slash, Pierce }
}

namespace VikingLib.Combat.Attacks
{
    public class AttackStepModifiers
    {
        public AttackStepModifiers(float damageMultiplier, float cleave)
        {
            DamageMultiplier = damageMultiplier;
            Cleave = cleave;
        }

        public float DamageMultiplier { get; }
        public float Cleave { get; }
        public DamageType? OverrideDamageType { get; set; }
        public string TraitLabel { get; set; }
        public string TraitValue { get; set; }
        public string OnHitStatusEffect { get; set; }
        public float StatusEffectDuration { get; set; }
        public float StatusEffectValue { get; set; }
        public float StaggerMultiplier { get; set; } = 1f;
        public float StaminaCost { get; set; }
        public float ForceMultiplier { get; set; } = 1f;
    }

    public class WeaponAttackProfile
    {
        public Dictionary<string, AttackStepModifiers> Steps { get; } = new Dictionary<string, AttackStepModifiers>();

        public void AddStep(string stepName, float damageMultiplier, float cleave) =>
            Steps[stepName] = new AttackStepModifiers(damageMultiplier, cleave);
    }

    /// <summary>Profiles by key: a category, a prefab name or an item's $name token.</summary>
    public static class WeaponAttackRegistry
    {
        private static readonly Dictionary<string, WeaponAttackProfile> s_profiles = new Dictionary<string, WeaponAttackProfile>();

        public static void Register(string key, WeaponAttackProfile profile) => s_profiles[key] = profile;

        public static WeaponAttackProfile GetProfile(string key) => s_profiles.TryGetValue(key, out var profile) ? profile : null;
    }

    public static class HumanoidAttackHelper
    {
        public static Attack GetCurrentAttack(Humanoid humanoid) => humanoid?.m_currentAttack;

        public static bool IsCurrentAttackSecondary(Humanoid humanoid) => humanoid?.m_currentAttack != null && humanoid.m_currentAttackIsSecondary;

        public static Humanoid GetCharacter(Attack attack) => attack?.m_character;
    }
}
