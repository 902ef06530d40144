// Does the loader's part: starts VikingWeapons on a GameObject as BepInEx does, lets the game
// awake its ObjectDB, prints what the plugin changed on the items, and stops the plugin.
using System;
using System.IO;
using UnityEngine;
using VikingWeapons;
using ItemType = ItemDrop.ItemData.ItemType;

// The settings folder comes from the first argument, or else BepInEx/config under the working
// directory, and is set before the plugin component is created.
BepInEx.Paths.ConfigPath = args.Length > 0 ? args[0] : Path.Combine("BepInEx", "config");
var plugin = new GameObject("BepInEx_Manager").AddComponent<VikingWeaponsPlugin>();

var spear = Item("SpearFlint", Skills.SkillType.Spears, ItemType.OneHandedWeapon);
var atgeir = Item("AtgeirBronze", Skills.SkillType.Polearms, ItemType.TwoHandedWeapon);
var sledge = Item("SledgeStagbreaker", Skills.SkillType.Clubs, ItemType.TwoHandedWeapon);
var tower = Item("ShieldBronzeTower", Skills.SkillType.Clubs, ItemType.Shield);
// The sledge starts with no secondary attack. The tower shield gets a timed block bonus of 1, and
// IsTimedBlock needs more than 1, so its blocks never count as parries.
Shared(sledge).m_secondaryAttack = null;
Shared(tower).m_timedBlockBonus = 1f;

// The game's ObjectDB wakes with its items already in place.
var game = new GameObject("_GameMain");
// Keeping the object inactive defers ObjectDB.Awake until the items are in the list;
// SetActive(true) then wakes it and sets ObjectDB.instance.
game.SetActive(false);
game.AddComponent<ObjectDB>().m_items.AddRange(new[] { spear, atgeir, sledge, tower });
game.SetActive(true);

Console.WriteLine($"SpearFlint primary: {Shared(spear).m_attack.m_attackAnimation}, reach {Shared(spear).m_attack.m_attackRange}, height {Shared(spear).m_attack.m_attackHeight}");
Console.WriteLine($"AtgeirBronze secondary: stagger {Shared(atgeir).m_secondaryAttack.m_staggerMultiplier}, force {Shared(atgeir).m_secondaryAttack.m_forceMultiplier}");
Console.WriteLine($"SledgeStagbreaker secondary: {Shared(sledge).m_secondaryAttack.m_attackAnimation}, damage {Shared(sledge).m_secondaryAttack.m_damageMultiplier}");
Console.WriteLine($"ShieldBronzeTower movement: {Shared(tower).m_movementModifier}");
Console.WriteLine($"Settings: {Path.GetFullPath(plugin.Config.ConfigFilePath)}");

UnityEngine.Object.Destroy(plugin);

// Builds a prefab whose name is the one GetItemPrefab hashes; every other SharedData field keeps
// its default, including an empty m_name.
static GameObject Item(string name, Skills.SkillType skill, ItemType type)
{
    var prefab = new GameObject(name);
    var shared = prefab.AddComponent<ItemDrop>().m_itemData.m_shared;
    shared.m_skillType = skill;
    shared.m_itemType = type;
    return prefab;
}

// SharedData is a class, so writes through this reference change the prefab's own item.
static ItemDrop.ItemData.SharedData Shared(GameObject prefab) => prefab.GetComponent<ItemDrop>().m_itemData.m_shared;
