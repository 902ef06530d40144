// Stand-in for the host game's own classes (not the game): the fields that the plugin reads and
// writes, the methods that it patches, with the parameter names that the patches bind, and the
// game's own ways into them. Patched methods are not inlined, so that Harmony reaches every call.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public static class Skills
{
    public enum SkillType { Swords, Clubs, Polearms, Spears, Axes, Unarmed }
}

public static class StringExtensionMethods
{
    /// <summary>A hash of the text that is the same in every run (FNV-1a).</summary>
    public static int GetStableHashCode(this string str)
    {
        unchecked
        {
            uint hash = 2166136261;
            foreach (char c in str) hash = (hash ^ c) * 16777619;
            return (int)hash;
        }
    }
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    protected virtual void Awake() => m_itemData.m_dropPrefab = gameObject;

    public class ItemData
    {
        public SharedData m_shared = new SharedData();
        public GameObject m_dropPrefab;

        public enum ItemType { OneHandedWeapon, Shield, TwoHandedWeapon }

        public class SharedData
        {
            public string m_name = "";
            public ItemType m_itemType;
            public Skills.SkillType m_skillType;
            public Attack m_attack = new Attack();
            public Attack m_secondaryAttack = new Attack();
            public float m_blockPower = 10f;
            public float m_timedBlockBonus = 1.5f;
            public float m_movementModifier;
        }
    }
}

public class Attack
{
    public enum AttackType { Horizontal }

    public string m_attackAnimation = "";
    public AttackType m_attackType;
    public float m_attackRange = 1.5f;
    public float m_attackHeight = 0.6f;
    public float m_attackAngle = 90f;
    public float m_attackRayWidth;
    public float m_attackStamina = 20f;
    public float m_damageMultiplier = 1f;
    public float m_forceMultiplier = 1f;
    public float m_staggerMultiplier = 1f;
    public float m_speedFactor = 0.2f;
    public float m_speedFactorRotation = 0.2f;
    public bool m_hitTerrain = true;
    public bool m_lowerDamagePerHit = true;
    public bool m_multiHit = true;

    internal Humanoid m_character;
    internal ItemDrop.ItemData m_weapon;

    /// <summary>Begins the attack's animation at normal speed; false without a weapon.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Start(Humanoid character, ZSyncAnimation zanim, ItemDrop.ItemData weapon)
    {
        if (weapon == null) return false;
        m_character = character;
        m_weapon = weapon;
        zanim.SetSpeed(1f);
        return true;
    }

    /// <summary>The end of the attack's animation.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Stop() { }

    public ItemDrop.ItemData GetWeapon() => m_weapon;

    internal Attack Clone() => (Attack)MemberwiseClone();
}

public class ZSyncAnimation : MonoBehaviour
{
    private Animator m_animator;

    protected virtual void Awake() => m_animator = GetComponent<Animator>();

    public void SetSpeed(float speed) => m_animator.speed = speed;
}

/// <summary>Receives the animation's events on a character's model.</summary>
public class CharacterAnimEvent : MonoBehaviour
{
    private Character m_character;
    private Animator m_animator;

    protected virtual void Awake()
    {
        m_character = GetComponent<Character>();
        m_animator = GetComponent<Animator>();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Speed(float speedScale) => m_animator.speed = speedScale;
}

public class StatusEffect
{
    public string m_name;
    public float m_ttl;
    public float m_speedModifier;
}

public class SEMan
{
    public readonly List<StatusEffect> m_statusEffects = new List<StatusEffect>();

    public void AddStatusEffect(StatusEffect statusEffect) => m_statusEffects.Add(statusEffect);
}

public class HitData
{
    public DamageTypes m_damage;
    public float m_pushForce;
    public Vector3 m_dir;
    private Character m_attacker;

    public void SetAttacker(Character attacker) => m_attacker = attacker;
    public Character GetAttacker() => m_attacker;

    public struct DamageTypes
    {
        public float m_blunt;
        public float m_slash;
        public float m_pierce;
        public float m_chop;

        /// <summary>What a character takes; chop only hurts trees.</summary>
        public float GetTotalDamage() => m_blunt + m_slash + m_pierce;

        public void Modify(float multiplier)
        {
            m_blunt *= multiplier;
            m_slash *= multiplier;
            m_pierce *= multiplier;
            m_chop *= multiplier;
        }
    }
}

public class Character : MonoBehaviour
{
    public float m_health = 100f;
    public float m_staggerDamage;
    /// <summary>The stagger damage at which the character staggers.</summary>
    public float m_staggerLimit = 50f;
    private bool m_staggering;
    private readonly SEMan m_seman = new SEMan();

    public SEMan GetSEMan() => m_seman;

    public bool IsStaggering() => m_staggering;

    public void AddStaggerDamage(float damage)
    {
        m_staggerDamage += damage;
        if (m_staggerDamage < m_staggerLimit) return;
        m_staggerDamage = 0f;
        m_staggering = true;
    }

    /// <summary>A blocking Humanoid blocks first; otherwise the hit hurts and pushes.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Damage(HitData hit)
    {
        if (this is Humanoid humanoid && humanoid.BlockAttack(hit, hit.GetAttacker())) return;
        m_health -= hit.m_damage.GetTotalDamage();
        transform.position += hit.m_dir * hit.m_pushForce;
    }
}

public class Humanoid : Character
{
    /// <summary>How long after raising the blocker a block is a timed block (a parry).</summary>
    public const float m_timedBlockWindow = 0.25f;

    /// <summary>Seconds the block has been held; below 0 while not blocking.</summary>
    public float m_blockTimer = -1f;

    internal Attack m_currentAttack;
    internal bool m_currentAttackIsSecondary;
    private ItemDrop.ItemData m_rightItem;
    private ItemDrop.ItemData m_leftItem;
    private ZSyncAnimation m_zanim;
    private VisEquipment m_visEquipment;

    protected virtual void Awake()
    {
        m_zanim = GetComponent<ZSyncAnimation>();
        m_visEquipment = GetComponent<VisEquipment>();
    }

    /// <summary>A shield goes to the left hand, anything else to the right, where it is shown.</summary>
    public void EquipItem(ItemDrop.ItemData item)
    {
        if (item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Shield)
        {
            m_leftItem = item;
            return;
        }
        m_rightItem = item;
        m_visEquipment?.SetRightItem(item.m_dropPrefab?.name);
    }

    public ItemDrop.ItemData GetCurrentWeapon() => m_rightItem;

    public ItemDrop.ItemData GetCurrentBlocker() => m_leftItem ?? m_rightItem;

    public VisEquipment GetVisEquipment() => m_visEquipment;

    public bool IsTimedBlock() =>
        m_blockTimer >= 0f && m_blockTimer < m_timedBlockWindow && GetCurrentBlocker()?.m_shared.m_timedBlockBonus > 1f;

    /// <summary>
    /// Starts a copy of the weapon's primary or secondary attack, so that the item's own stays as
    /// it is, and keeps it as the current attack.
    /// </summary>
    public bool StartAttack(Character target, bool secondaryAttack)
    {
        var weapon = GetCurrentWeapon();
        var attack = (secondaryAttack ? weapon?.m_shared.m_secondaryAttack : weapon?.m_shared.m_attack)?.Clone();
        if (attack == null || !attack.Start(this, m_zanim, weapon)) return false;
        m_currentAttack = attack;
        m_currentAttackIsSecondary = secondaryAttack;
        return true;
    }

    /// <summary>True when the hit is blocked, with the shield or else the weapon.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool BlockAttack(HitData hit, Character attacker) => m_blockTimer >= 0f && GetCurrentBlocker() != null;
}

public class VisEquipment : MonoBehaviour
{
    public bool m_isArmorStand;
    private GameObject m_rightItemInstance;
    private int m_currentRightItemHash;

    public void SetRightItem(string name) => SetRightHandEquipped(string.IsNullOrEmpty(name) ? 0 : name.GetStableHashCode());

    /// <summary>Shows the item's model in the right hand; false when it is there already.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool SetRightHandEquipped(int hash)
    {
        if (m_currentRightItemHash == hash) return false;
        m_currentRightItemHash = hash;
        if (m_rightItemInstance != null) Destroy(m_rightItemInstance);
        var prefab = hash == 0 ? null : ObjectDB.instance?.GetItemPrefab(hash);
        m_rightItemInstance = prefab == null ? null : new GameObject(prefab.name);
        return true;
    }
}

public class TreeLog : MonoBehaviour
{
    public float m_health = 60f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Damage(HitData hit) => m_health -= hit.m_damage.m_chop;
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake() => instance = this;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CopyOtherDB(ObjectDB other) => m_items = new List<GameObject>(other.m_items);

    public GameObject GetItemPrefab(int hash) => m_items.Find(item => item.name.GetStableHashCode() == hash);
}
