using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using VikingWeapons.Configuration;

namespace VikingWeapons.Combat;
/// <summary>
/// Per-character state of the two chained secondaries: the claw kick that opens a pounce, and the
/// sword parry that opens a riposte. Windows are measured on Time.time.
/// </summary>
public static class WeaponSecondaryStateManager
{
    /// <summary>
    /// The pounce window named in ClawEnablePounceFollowup's description.
    /// </summary>
    private const float PounceWindowSeconds = 1.5f;

    private static readonly Dictionary<Humanoid, float> s_kickTimes = new Dictionary<Humanoid, float>();
    private static readonly Dictionary<Humanoid, float> s_parryTimes = new Dictionary<Humanoid, float>();
    private static readonly Dictionary<Humanoid, Attack> s_riposteAttacks = new Dictionary<Humanoid, Attack>();

    /// <summary>
    /// Claw and fist weapons are the items named "$item_fistweapon...", the tokens the claw
    /// profile is registered under. Bare hands carry no such name.
    /// </summary>
    public static bool IsEquippedFistWeapon(ItemDrop.ItemData weapon)
    {
        return weapon?.m_shared?.m_name?.StartsWith("$item_fistweapon") == true;
    }

    public static void RecordKick(Humanoid character)
    {
        s_kickTimes[character] = Time.time;
    }

    public static bool IsPounceEligible(Humanoid character)
    {
        return s_kickTimes.TryGetValue(character, out float kickTime) && Time.time - kickTime <= PounceWindowSeconds;
    }

    public static void ConsumePounce(Humanoid character)
    {
        s_kickTimes.Remove(character);
    }

    /// <summary>
    /// Opens the riposte window; the combat handlers call it when a character holding a sword
    /// parries.
    /// </summary>
    public static void RecordParry(Humanoid character)
    {
        s_parryTimes[character] = Time.time;
    }

    public static bool IsRiposteEligible(Humanoid character)
    {
        return s_parryTimes.TryGetValue(character, out float parryTime)
               && Time.time - parryTime <= ModConfig.SwordRiposteWindowSeconds.Value;
    }

    /// <summary>
    /// Closes the window and makes this attack the character's riposte until Attack.Stop.
    /// </summary>
    public static void ConsumeRiposte(Humanoid character, Attack attack)
    {
        s_parryTimes.Remove(character);
        s_riposteAttacks[character] = attack;
    }

    public static bool IsActiveRiposteAttack(Humanoid character, Attack attack)
    {
        return attack != null && character != null
               && s_riposteAttacks.TryGetValue(character, out var riposte) && riposte == attack;
    }

    public static void ClearRiposteAttack(Attack attack)
    {
        foreach (var character in s_riposteAttacks.Where(kvp => kvp.Value == attack).Select(kvp => kvp.Key).ToList())
        {
            s_riposteAttacks.Remove(character);
        }
    }
}
