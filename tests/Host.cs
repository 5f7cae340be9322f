/*
 * Shared setup for the tests. It rebuilds the scene, the registered loot prefabs and the local
 * player for each test, and adds the plugin only once per process through the s_plugin guard. It
 * also offers helpers that make creatures, hits and kills and render inventories as text.
 */
using System.Linq;
using UnityEngine;
using ValheimRogue;
using Xunit;

// Тесты делят статическое состояние (Buffs.Active, экземпляры заглушек): без параллельных прогонов.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ValheimRogue.Tests
{
    // Хост в тестах: плагин добавляется один раз, сцена и игрок - заново для каждого теста.
    static class Host
    {
        public const string Chest = "piece_chest_wood(Clone)";
        static Plugin s_plugin;

        public static void LoadPlugin()
        {
            if (s_plugin == null) s_plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
        }

        // предметы наград с максимальным стаком 50, пустая сцена, земля на высоте 0
        public static Player NewWorld()
        {
            GameObject old;
            while ((old = GameObject.Find(Chest)) != null) Object.Destroy(old);
            MonoBehaviour.StepFrame();
            // Buffs.Reset clears the static buff state that every test shares, which is also why
            // parallel test runs are switched off.
            Buffs.Reset();
            Physics.groundHeight = 0f;
            ObjectDB.instance = new ObjectDB();
            foreach (string prefab in BossChests.Loot.Values.SelectMany(l => l.Items).Select(i => i.Prefab).Distinct())
            {
                ItemDrop drop = new GameObject(prefab).AddComponent<ItemDrop>();
                // Every loot item gets a stack limit of 50 and no durability, so the tests expect
                // 80 nails to land as 50 and 30.
                drop.m_itemData.m_shared.m_maxStackSize = 50;
                ObjectDB.instance.m_items.Add(drop.gameObject);
            }
            ZNetScene.instance = new ZNetScene();
            Player player = new GameObject("Player").AddComponent<Player>();
            Player.m_localPlayer = player;
            return player;
        }

        public static void AddChestPrefab(int slots)
        {
            GameObject prefab = new GameObject("piece_chest_wood");
            // m_slots is set after Awake has run on the prefab, so only clones made by Instantiate
            // get an inventory. With 0 slots even the clones get none.
            prefab.AddComponent<Container>().m_slots = slots;
            ZNetScene.instance.m_prefabs.Add(prefab);
        }

        public static Character Creature(string prefab, Vector3 position)
        {
            Character c = new GameObject(prefab + "(Clone)").AddComponent<Character>();
            c.transform.position = position;
            return c;
        }

        public static HitData Hit(Character attacker, float blunt, float slash, float pierce)
        {
            HitData hit = new HitData();
            hit.m_damage.m_blunt = blunt;
            hit.m_damage.m_slash = slash;
            hit.m_damage.m_pierce = pierce;
            hit.SetAttacker(attacker);
            return hit;
        }

        public static void Kill(Character target, Character killer)
        {
            // 10000 blunt is more than any health set in these tests, so OnDeath runs with the
            // killer recorded as the attacker of m_lastHit.
            target.Damage(Hit(killer, 10000f, 0f, 0f));
        }

        public static string[] Items(Inventory inv)
        {
            return inv.GetAllItems().Select(i => i.m_dropPrefab.name + " x" + i.m_stack).ToArray();
        }
    }
}
