/*
 * Tests the plugin as the loader attaches it, through Host.LoadPlugin, in a world the constructor
 * rebuilds for each test. xUnit makes a new instance per test, so every test starts with no buffs,
 * an empty scene and a player at 100 health. The tests drive combat through Character.Damage and
 * SEMan calls, and step frames by hand to watch boss chests being placed, filled or given up on.
 */
using System;
using UnityEngine;
using Xunit;

namespace ValheimRogue.Tests
{
    // Задачи через плагин, как его подключает загрузчик: урон, броня, выносливость, сундуки, вампиризм.
    public class PluginTests
    {
        readonly Player _player;

        public PluginTests()
        {
            Host.LoadPlugin();
            _player = Host.NewWorld();
        }

        [Fact]
        public void LocalPlayerHitIsScaledPerTypeAndByAllDamage()
        {
            // Ten pierce stacks and ten all_dmg stacks each add 1 percent per stack and multiply
            // together: pierce becomes 10 x 1.1 x 1.1 = 12.1, and the other types 10 x 1.1 = 11.
            for (int i = 0; i < 10; i++)
            {
                Buffs.Apply("pierce");
                Buffs.Apply("all_dmg");
            }
            Character wolf = Host.Creature("Wolf", new Vector3(0f, 0f, 0f));
            Character boar = Host.Creature("Boar", new Vector3(0f, 0f, 0f));

            HitData mine = Host.Hit(_player, 10f, 10f, 10f);
            wolf.Damage(mine);
            Assert.Equal(12.1f, mine.m_damage.m_pierce, 3);
            Assert.Equal(11f, mine.m_damage.m_slash, 3);
            Assert.Equal(11f, mine.m_damage.m_blunt, 3);

            // A hit from the wolf is left as it is, so its total of 30 takes the boar from 100 to
            // 70.
            HitData theirs = Host.Hit(wolf, 10f, 10f, 10f);
            boar.Damage(theirs);
            Assert.Equal(10f, theirs.m_damage.m_pierce);
            Assert.Equal(70f, boar.GetHealth());
        }

        [Fact]
        public void ArmorShrinksHitsOnLocalPlayer()
        {
            for (int i = 0; i < 10; i++) Buffs.Apply("armor");
            Character wolf = Host.Creature("Wolf", new Vector3(0f, 0f, 0f));
            _player.Damage(Host.Hit(wolf, 20f, 0f, 0f));
            // Ten armor stacks multiply incoming damage by 0.99^10, about 0.904, so 20 blunt costs
            // about 18.09 health.
            Assert.Equal(100f - 20f * MathF.Pow(0.99f, 10), _player.GetHealth(), 3);
        }

        [Theory]
        [InlineData("stam_attack")]
        [InlineData("stam_run")]
        [InlineData("stam_jump")]
        [InlineData("stam_dodge")]
        public void StaminaCostFallsOnePercentAStack(string id)
        {
            Character wolf = Host.Creature("Wolf", new Vector3(0f, 0f, 0f));
            // 30 stacks cut the cost by 30 percent, from 10 to 7, while the wolf's SEMan stays at
            // 10. After 100 stacks in all, the cost is exactly 0.
            for (int i = 0; i < 30; i++) Buffs.Apply(id);
            Assert.Equal(7f, Cost(_player.GetSEMan(), id), 3);
            Assert.Equal(10f, Cost(wolf.GetSEMan(), id));
            for (int i = 0; i < 70; i++) Buffs.Apply(id);
            Assert.Equal(0f, Cost(_player.GetSEMan(), id));
        }

        static float Cost(SEMan sm, string id)
        {
            float cost = 10f;
            if (id == "stam_attack") sm.ModifyAttackStaminaUsage(10f, ref cost);
            if (id == "stam_run") sm.ModifyRunStaminaDrain(10f, ref cost);
            if (id == "stam_jump") sm.ModifyJumpStaminaUsage(10f, ref cost);
            if (id == "stam_dodge") sm.ModifyDodgeStaminaUsage(10f, ref cost);
            return cost;
        }

        [Fact]
        public void BossChestStandsOnGroundFacingPlayerAndFillsTwoFramesLater()
        {
            Host.AddChestPrefab(10);
            // The player stands 5 along +X from the boss, which floats 3 above the ground at 0.
            // The chest is expected at height 0.1, at the boss's x.
            _player.transform.position = new Vector3(5f, 0f, 2f);
            Host.Kill(Host.Creature("Eikthyr", new Vector3(0f, 3f, 2f)), _player);

            GameObject chest = GameObject.Find(Host.Chest);
            Assert.Equal(0.1f, chest.transform.position.y, 3);
            Assert.Equal(0f, chest.transform.position.x);
            // лицом к игроку вдоль +X: поворот на 90 градусов вокруг Y
            Assert.Equal(MathF.Sqrt(0.5f), chest.transform.rotation.y, 3);
            Assert.Equal(MathF.Sqrt(0.5f), chest.transform.rotation.w, 3);

            // The inventory exists right after the kill because the clone's Awake created it. It
            // is still empty after one frame and gets the loot on the second.
            Inventory inv = chest.GetComponent<Container>().GetInventory();
            MonoBehaviour.StepFrame();
            Assert.Empty(inv.GetAllItems());
            MonoBehaviour.StepFrame();
            Assert.Equal(new[] { "BronzeNails x50", "DeerHide x10", "FineWood x30", "Resin x20", "PickaxeBronze x1", "AxeBronze x1" },
                Host.Items(inv));
        }

        [Fact]
        public void BossNotInLootGivesNothing()
        {
            Host.AddChestPrefab(10);
            // Troll has no loot entry, so after two frames there is no chest and the player has
            // received nothing.
            Host.Kill(Host.Creature("Troll", new Vector3(0f, 0f, 0f)), _player);
            MonoBehaviour.StepFrame();
            MonoBehaviour.StepFrame();
            Assert.Null(GameObject.Find(Host.Chest));
            Assert.Empty(_player.GetInventory().GetAllItems());
        }

        [Fact]
        public void WithoutChestPrefabLootGoesToPlayer()
        {
            // With no chest prefab in the new ZNetScene, the gd_king reward lands straight in the
            // player's inventory without any frame being stepped.
            Host.Kill(Host.Creature("gd_king", new Vector3(0f, 0f, 0f)), _player);
            Assert.Null(GameObject.Find(Host.Chest));
            Assert.Equal(new[] { "MeadPoisonResist x1" }, Host.Items(_player.GetInventory()));
        }

        [Fact]
        public void ChestWithoutInventoryGivesLootToPlayerOn121stTick()
        {
            // A 0-slot prefab yields a chest without an inventory. The 122nd frame removes it and
            // hands the loot to the player, with the 80 nails split by the limit of 50 into 50 and
            // 30.
            Host.AddChestPrefab(0);
            Host.Kill(Host.Creature("Eikthyr", new Vector3(0f, 0f, 0f)), _player);
            // попытки идут с кадра заполнения (второго): 120 попыток сундук ещё ждёт
            for (int i = 0; i < 1 + 120; i++) MonoBehaviour.StepFrame();
            Assert.NotNull(GameObject.Find(Host.Chest));
            Assert.Empty(_player.GetInventory().GetAllItems());

            MonoBehaviour.StepFrame();
            Assert.Null(GameObject.Find(Host.Chest));
            Assert.Equal(new[] { "BronzeNails x50", "BronzeNails x30", "DeerHide x10", "FineWood x30", "Resin x20", "PickaxeBronze x1", "AxeBronze x1" },
                Host.Items(_player.GetInventory()));
        }

        [Fact]
        public void ChestDestroyedBeforeFillIsDropped()
        {
            Host.AddChestPrefab(10);
            Host.Kill(Host.Creature("Eikthyr", new Vector3(0f, 0f, 0f)), _player);
            GameObject chest = GameObject.Find(Host.Chest);
            Inventory inv = chest.GetComponent<Container>().GetInventory();
            // The chest is destroyed before its fill frame. After 123 frames neither the old
            // inventory nor the player holds anything, so that chest's loot is dropped, not
            // redirected.
            UnityEngine.Object.Destroy(chest);
            for (int i = 0; i < 2 + 121; i++) MonoBehaviour.StepFrame();
            Assert.Empty(inv.GetAllItems());
            Assert.Empty(_player.GetInventory().GetAllItems());
        }

        [Fact]
        public void SmallChestHoldsWhatFits()
        {
            // With 2 slots only the first two loot entries end up in the chest.
            Host.AddChestPrefab(2);
            Host.Kill(Host.Creature("Eikthyr", new Vector3(0f, 0f, 0f)), _player);
            Inventory inv = GameObject.Find(Host.Chest).GetComponent<Container>().GetInventory();
            MonoBehaviour.StepFrame();
            MonoBehaviour.StepFrame();
            Assert.Equal(new[] { "BronzeNails x50", "DeerHide x10" }, Host.Items(inv));
        }

        [Fact]
        public void VampireHealsOnlyForLocalPlayerKills()
        {
            // Three vampire stacks heal 6 per kill, but only for kills by the local player: the
            // boar killed by the wolf leaves the player's health at 50.
            for (int i = 0; i < 3; i++) Buffs.Apply("vampire");
            _player.m_health = 50f;
            Character wolf = Host.Creature("Wolf", new Vector3(0f, 0f, 0f));
            Host.Kill(Host.Creature("Boar", new Vector3(0f, 0f, 0f)), wolf);
            Assert.Equal(50f, _player.GetHealth());
            Host.Kill(wolf, _player);
            Assert.Equal(56f, _player.GetHealth());
        }
    }
}
