// Заглушка типов самой игры (глобальное пространство имён, как их зовёт мод): только вызываемые члены.
// Персонажи, предметы, сундуки и сцена здесь простые; эффектов статуса и сети нет.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Character : MonoBehaviour
{
    public float m_health = 100f;
    // последний удар: патч смерти берёт из него убийцу
    protected HitData m_lastHit;
    SEMan m_seman;

    // цель DamagePatch: имя параметра hit должно остаться
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Damage(HitData hit)
    {
        m_lastHit = hit;
        // The game's Character applies armor and resistances through its own damage handling, but
        // this stub subtracts the plain sum of every damage type at once and dies at 0 or below.
        m_health -= hit.GetTotalDamage();
        if (m_health <= 0f) OnDeath();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected virtual void OnDeath()
    {
        Destroy(gameObject);
    }

    // без верхнего предела здоровья
    public void Heal(float hp)
    {
        m_health += hp;
    }

    public float GetHealth()
    {
        return m_health;
    }

    public SEMan GetSEMan()
    {
        if (m_seman == null) m_seman = new SEMan(this);
        return m_seman;
    }
}

public class Player : Character
{
    public static Player m_localPlayer;

    // 8 x 4 ячейки
    readonly Inventory m_inventory = new Inventory(32);

    public void Message(MessageHud.MessageType type, string msg)
    {
        // The game shows this message on the HUD, but this stub only writes it to the console with
        // its type in brackets.
        Console.WriteLine("[" + type + "] " + msg);
    }

    public Inventory GetInventory()
    {
        return m_inventory;
    }
}

public class MessageHud
{
    public enum MessageType
    {
        Center,
    }
}

public class HitData
{
    public struct DamageTypes
    {
        public float m_damage;
        public float m_blunt;
        public float m_slash;
        public float m_pierce;
        public float m_chop;
        public float m_pickaxe;
        public float m_fire;
        public float m_frost;
        public float m_lightning;
        public float m_poison;
        public float m_spirit;
    }

    public DamageTypes m_damage;
    Character m_attacker;

    public float GetTotalDamage()
    {
        DamageTypes d = m_damage;
        return d.m_damage + d.m_blunt + d.m_slash + d.m_pierce + d.m_chop + d.m_pickaxe
            + d.m_fire + d.m_frost + d.m_lightning + d.m_poison + d.m_spirit;
    }

    public Character GetAttacker()
    {
        return m_attacker;
    }

    public void SetAttacker(Character attacker)
    {
        m_attacker = attacker;
    }
}

// Эффектов статуса нет: стоимость выносливости остаётся как есть, её меняют только патчи.
public class SEMan
{
    // StaminaBuffs читает это поле по имени через отражение
    private readonly Character m_character;

    public SEMan(Character character)
    {
        m_character = character;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ModifyAttackStaminaUsage(float baseStaminaUse, ref float staminaUse)
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ModifyRunStaminaDrain(float baseDrain, ref float drain)
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ModifyJumpStaminaUsage(float baseStaminaUse, ref float staminaUse)
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ModifyDodgeStaminaUsage(float baseStaminaUse, ref float staminaUse)
    {
    }
}

public class ZNetScene
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();

    public GameObject GetPrefab(string name)
    {
        return m_prefabs.Find(p => p.name == name);
    }

    public void Destroy(GameObject go)
    {
        UnityEngine.Object.Destroy(go);
    }
}

public class ObjectDB
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();

    public GameObject GetItemPrefab(string name)
    {
        return m_items.Find(p => p.name == name);
    }
}

public class ItemDrop : MonoBehaviour
{
    public class ItemData
    {
        public class SharedData
        {
            public int m_maxStackSize = 1;
            public bool m_useDurability;
            public float m_maxDurability;
        }

        public GameObject m_dropPrefab;
        public int m_stack = 1;
        public int m_quality = 1;
        public float m_durability;
        // общие данные одни на все копии предмета
        public SharedData m_shared = new SharedData();

        public ItemData Clone()
        {
            return (ItemData)MemberwiseClone();
        }

        public float GetMaxDurability()
        {
            return m_shared.m_maxDurability;
        }
    }

    public ItemData m_itemData = new ItemData();
}

public class Container : MonoBehaviour
{
    // число ячеек; у сундука без ячеек инвентаря нет
    public int m_slots;
    Inventory m_inventory;

    void Awake()
    {
        if (m_slots > 0) m_inventory = new Inventory(m_slots);
    }

    public Inventory GetInventory()
    {
        return m_inventory;
    }
}

// Каждый предмет занимает свою ячейку.
public class Inventory
{
    readonly int m_slots;
    readonly List<ItemDrop.ItemData> m_items = new List<ItemDrop.ItemData>();

    public Inventory(int slots)
    {
        m_slots = slots;
    }

    public bool AddItem(ItemDrop.ItemData item)
    {
        if (m_items.Count >= m_slots) return false;
        m_items.Add(item);
        return true;
    }

    public List<ItemDrop.ItemData> GetAllItems()
    {
        return m_items;
    }
}

public static class Utils
{
    public static string GetPrefabName(GameObject gameObject)
    {
        string name = gameObject.name;
        return name.EndsWith("(Clone)") ? name.Substring(0, name.Length - "(Clone)".Length) : name;
    }
}
