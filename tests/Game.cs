using System;
using System.IO;
using System.Runtime.CompilerServices;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using VikingLib.Combat.Attacks;
using Xunit;
using ItemType = ItemDrop.ItemData.ItemType;

// The plugin, ModConfig and the game's clock are shared, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VikingWeapons.Tests;

/// <summary>
/// Starts the plugin once for the run, as the loader (and the example) does, and makes the game's
/// objects the tests play with.
/// </summary>
internal static class Game
{
    public static readonly string ConfigFolder = NewFolder();
    public static readonly StringWriter Log = new StringWriter();
    public static VikingWeaponsPlugin Plugin { get; private set; }

    [ModuleInitializer]
    internal static void StartOnce()
    {
        Console.SetOut(Log);
        Start(ConfigFolder);
    }

    public static string ConfigPath => Plugin.Config.ConfigFilePath;

    public static string NewFolder() => Directory.CreateTempSubdirectory("vikingweapons-").FullName;

    public static void Start(string folder)
    {
        BepInEx.Paths.ConfigPath = folder;
        Plugin = new GameObject("BepInEx_Manager").AddComponent<VikingWeaponsPlugin>();
    }

    public static void Stop() => UnityEngine.Object.Destroy(Plugin);

    public static void Restart(string folder)
    {
        Stop();
        Start(folder);
    }

    /// <summary>A config folder holding this settings file.</summary>
    public static string FolderWith(string cfg)
    {
        var folder = NewFolder();
        File.WriteAllText(Path.Combine(folder, VikingWeaponsPlugin.ModGUID + ".cfg"), cfg);
        return folder;
    }

    /// <summary>Runs the body with the setting changed, then puts it back.</summary>
    public static void With<T>(ConfigEntry<T> entry, T value, Action body)
    {
        var old = entry.Value;
        entry.Value = value;
        try { body(); }
        finally { entry.Value = old; }
    }

    public static GameObject Item(string name, Skills.SkillType skill, ItemType type, string secondary = "secondary", string primary = "swing")
    {
        var prefab = new GameObject(name);
        var shared = prefab.AddComponent<ItemDrop>().m_itemData.m_shared;
        shared.m_name = "$item_" + name.ToLowerInvariant();
        shared.m_skillType = skill;
        shared.m_itemType = type;
        shared.m_attack.m_attackAnimation = primary;
        shared.m_secondaryAttack.m_attackAnimation = secondary;
        return prefab;
    }

    public static ItemDrop.ItemData.SharedData Shared(GameObject prefab) => prefab.GetComponent<ItemDrop>().m_itemData.m_shared;

    /// <summary>An ObjectDB that wakes with these items in it, as the game's does.</summary>
    public static ObjectDB AwakeObjectDB(params GameObject[] items)
    {
        var go = new GameObject("_GameMain");
        go.SetActive(false);
        var db = go.AddComponent<ObjectDB>();
        db.m_items.AddRange(items);
        go.SetActive(true);
        return db;
    }

    public static Humanoid Player(params GameObject[] items)
    {
        var go = new GameObject("Player");
        go.AddComponent<Animator>();
        go.AddComponent<ZSyncAnimation>();
        go.AddComponent<VisEquipment>();
        var player = go.AddComponent<Humanoid>();
        go.AddComponent<CharacterAnimEvent>();
        foreach (var item in items) player.EquipItem(item.GetComponent<ItemDrop>().m_itemData);
        return player;
    }

    public static Attack CurrentAttack(Humanoid player) => HumanoidAttackHelper.GetCurrentAttack(player);

    public static float AnimSpeed(Humanoid player) => player.GetComponent<Animator>().speed;

    /// <summary>The animation's Speed event, as the animation sends it; returns the speed it leaves.</summary>
    public static float SpeedEvent(Humanoid player, float speedScale = 1f)
    {
        player.gameObject.SendMessage("Speed", speedScale);
        return AnimSpeed(player);
    }

    public static HitData Hit(Character attacker, float pierce = 0f, float blunt = 0f, float chop = 0f)
    {
        var hit = new HitData
        {
            m_damage = new HitData.DamageTypes { m_pierce = pierce, m_blunt = blunt, m_chop = chop },
            m_pushForce = 1f,
            m_dir = new Vector3(0f, 0f, 1f)
        };
        hit.SetAttacker(attacker);
        return hit;
    }

    /// <summary>A parry: the hit lands inside the timed-block window.</summary>
    public static void Parry(Humanoid defender, Character attacker)
    {
        defender.m_blockTimer = 0.1f;
        defender.Damage(Hit(attacker, blunt: 10f));
        defender.m_blockTimer = -1f;
    }

    public static GameObject RightItemModel(VisEquipment vis) =>
        AccessTools.FieldRefAccess<VisEquipment, GameObject>("m_rightItemInstance")(vis);

    public static void AssertRotation(Vector3 euler, Quaternion actual)
    {
        var expected = Quaternion.Euler(euler);
        float dot = expected.x * actual.x + expected.y * actual.y + expected.z * actual.z + expected.w * actual.w;
        Assert.Equal(1f, Math.Abs(dot), 4);
    }
}
