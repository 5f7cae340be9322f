// Пример хоста: за игру и загрузчик готовит сцену, добавляет плагин и печатает, как действуют баффы.
// Запуск: dotnet run --project example -- <босс> [бафф ...]
using System;
using System.Collections.Generic;
using UnityEngine;
using ValheimRogue;

static class Program
{
    // предметы наград боссов: макс. стак и прочность (0 - без прочности)
    static readonly Dictionary<string, (int Stack, float Durability)> Items = new Dictionary<string, (int, float)>
    {
        { "BronzeNails", (100, 0f) },
        { "IronNails", (100, 0f) },
        { "DeerHide", (50, 0f) },
        { "FineWood", (50, 0f) },
        { "ElderBark", (50, 0f) },
        { "Resin", (50, 0f) },
        { "SurtlingCore", (50, 0f) },
        { "MeadPoisonResist", (10, 0f) },
        { "MeadFrostResist", (10, 0f) },
        { "PickaxeBronze", (1, 200f) },
        { "AxeBronze", (1, 200f) },
        { "PickaxeIron", (1, 200f) },
        { "AxeIron", (1, 200f) },
        { "PickaxeBlackMetal", (1, 200f) },
        { "AxeBlackMetal", (1, 200f) },
        { "Demister", (1, 100f) },
    };

    static void Main(string[] args)
    {
        // The first argument names the boss, with Eikthyr as the default. Each later argument is a
        // buff id applied once, so repeating an id stacks it.
        string boss = args.Length > 0 ? args[0] : "Eikthyr";

        ObjectDB.instance = new ObjectDB();
        foreach (KeyValuePair<string, (int Stack, float Durability)> item in Items)
        {
            ItemDrop drop = new GameObject(item.Key).AddComponent<ItemDrop>();
            drop.m_itemData.m_shared.m_maxStackSize = item.Value.Stack;
            drop.m_itemData.m_shared.m_useDurability = item.Value.Durability > 0f;
            drop.m_itemData.m_shared.m_maxDurability = item.Value.Durability;
            ObjectDB.instance.m_items.Add(drop.gameObject);
        }
        ZNetScene.instance = new ZNetScene();
        GameObject chestPrefab = new GameObject("piece_chest_wood");
        // m_slots is set after AddComponent has already run Awake with 0, so this prefab holds no
        // inventory. Each clone runs Awake again with 10 slots and gets one.
        chestPrefab.AddComponent<Container>().m_slots = 10;
        ZNetScene.instance.m_prefabs.Add(chestPrefab);
        Physics.groundHeight = 0f;

        // как загрузчик: плагин на своём объекте, его Awake ставит патчи
        new GameObject("BepInEx_Manager").AddComponent<Plugin>();

        Player player = new GameObject("Player").AddComponent<Player>();
        Player.m_localPlayer = player;
        // The (Clone) suffix names the creature the way Instantiate names copies, and
        // Utils.GetPrefabName strips it back to the boss argument.
        Character creature = new GameObject(boss + "(Clone)").AddComponent<Character>();
        creature.m_health = 1000f;
        creature.transform.position = new Vector3(4f, 1.5f, 3f);

        // как экран наград мода
        for (int i = 1; i < args.Length; i++) Buffs.Apply(args[i]);

        HitData hit = new HitData();
        hit.m_damage.m_blunt = 10f;
        hit.m_damage.m_slash = 10f;
        hit.m_damage.m_pierce = 10f;
        hit.m_damage.m_fire = 10f;
        hit.SetAttacker(player);
        // DamageTypes is a struct, so before is a copy that keeps the original values even if
        // Damage changes hit.m_damage.
        HitData.DamageTypes before = hit.m_damage;
        creature.Damage(hit);
        Console.WriteLine("Удар игрока по " + boss + ", до -> после:");
        Console.WriteLine("  дробящий " + F(before.m_blunt) + " -> " + F(hit.m_damage.m_blunt));
        Console.WriteLine("  рубящий  " + F(before.m_slash) + " -> " + F(hit.m_damage.m_slash));
        Console.WriteLine("  колющий  " + F(before.m_pierce) + " -> " + F(hit.m_damage.m_pierce));
        Console.WriteLine("  огонь    " + F(before.m_fire) + " -> " + F(hit.m_damage.m_fire));

        HitData back = new HitData();
        back.m_damage.m_blunt = 20f;
        back.SetAttacker(creature);
        float health = player.GetHealth();
        player.Damage(back);
        Console.WriteLine("Удар " + boss + " по игроку (20 дробящего): потеряно " + F(health - player.GetHealth()) + " здоровья");

        SEMan seman = player.GetSEMan();
        // The stub SEMan methods leave these ref values untouched, so any cost printed below 10
        // comes from the plugin's patches.
        float attack = 10f, run = 10f, jump = 10f, dodge = 10f;
        seman.ModifyAttackStaminaUsage(10f, ref attack);
        seman.ModifyRunStaminaDrain(10f, ref run);
        seman.ModifyJumpStaminaUsage(10f, ref jump);
        seman.ModifyDodgeStaminaUsage(10f, ref dodge);
        Console.WriteLine("Выносливость (из 10): атака " + F(attack) + ", бег " + F(run) + ", прыжок " + F(jump) + ", уворот " + F(dodge));

        health = player.GetHealth();
        HitData kill = new HitData();
        // GetTotalDamage adds m_damage to all the other types, so 10000 takes the boss below 0 and
        // OnDeath destroys its GameObject. Health is read again just before, because the boss's
        // hit lowered it.
        kill.m_damage.m_damage = 10000f;
        kill.SetAttacker(player);
        creature.Damage(kill);
        Console.WriteLine("Здоровье игрока: " + F(health) + " до убийства, " + F(player.GetHealth()) + " после");

        // PluginTests finds the chest empty after one frame and filled after the second, so three
        // frames are enough.
        for (int i = 0; i < 3; i++) MonoBehaviour.StepFrame();
        // Find gives the latest live object with this exact name, and null if no such object was
        // made or it has been destroyed.
        GameObject chest = GameObject.Find("piece_chest_wood(Clone)");
        if (chest == null)
        {
            Console.WriteLine("У " + boss + " нет сундука");
            return;
        }
        Console.WriteLine("Сундук стоит в " + chest.transform.position + " и содержит:");
        foreach (ItemDrop.ItemData item in chest.GetComponent<Container>().GetInventory().GetAllItems())
            Console.WriteLine("  " + item.m_dropPrefab.name + " x" + item.m_stack);
    }

    /// <summary>
    /// Prints up to two decimals with the invariant culture, so 12.1f shows as 12.1 and 10f as 10,
    /// with a dot on any locale.
    /// </summary>
    static string F(float v)
    {
        return v.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
    }
}
