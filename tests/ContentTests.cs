/*
 * Tests the static data and bookkeeping that work without the plugin: biome creatures, clamped
 * quest lookups, food and mead lists, buff rolls and stack counts, and splitting items into
 * stacks. BuffStacksAreCountedAndReset resets the static buff state at both ends, and the last
 * test builds a fresh world through Host.NewWorld.
 */
using System.Linq;
using Xunit;

namespace ValheimRogue.Tests
{
    // Задачи, которым плагин не нужен: данные биомов, учёт баффов, выдача предметов.
    public class ContentTests
    {
        [Fact]
        public void IsBiomeCreatureMatchesNativesByPrefixAndCase()
        {
            // skeleton_poison is accepted for biome 1 while Lox is not. An empty name gives false,
            // and so do the out-of-range biomes 8 and -1.
            Assert.True(BiomeData.IsBiomeCreature(1, "skeleton_poison"));
            Assert.False(BiomeData.IsBiomeCreature(1, "Lox"));
            Assert.False(BiomeData.IsBiomeCreature(1, ""));
            Assert.False(BiomeData.IsBiomeCreature(8, "Jotun"));
            Assert.False(BiomeData.IsBiomeCreature(-1, "Boar"));
        }

        [Fact]
        public void QuestLookupClampsAndFindsByKey()
        {
            // QuestPool clamps its index: -3 returns the same list instance as 0, and 99 the same
            // as 7. RarePool gives an empty list for 0 and for 8.
            Assert.Same(BiomeData.QuestPool(0), BiomeData.QuestPool(-3));
            Assert.Same(BiomeData.QuestPool(7), BiomeData.QuestPool(99));
            Assert.Empty(BiomeData.RarePool(0));
            Assert.Empty(BiomeData.RarePool(8));

            QuestDef normal = BiomeData.QuestPool(1)[2];
            QuestDef rare = BiomeData.RarePool(7)[1];
            // KeyOf and FindQuest must round-trip to the very same QuestDef object, for a normal
            // quest, a rare one and every quest in pool 7.
            Assert.Same(normal, BiomeData.FindQuest(BiomeData.KeyOf(normal)));
            Assert.Same(rare, BiomeData.FindQuest(BiomeData.KeyOf(rare)));
            foreach (QuestDef far in BiomeData.QuestPool(7))
                Assert.Same(far, BiomeData.FindQuest(BiomeData.KeyOf(far)));
            Assert.True(rare.Rare);
            Assert.Null(BiomeData.FindQuest("kill|Nobody|Убейте {0}|3"));
        }

        [Fact]
        public void FoodAndMeadAreEmptyForMeadowsAndOutOfRange()
        {
            Assert.Equal("DeerStew", BiomeData.FoodFor(1)[0].Prefab);
            Assert.Equal("MeadHealthMajor", BiomeData.MeadFor(5)[0].Prefab);
            Assert.Empty(BiomeData.FoodFor(0));
            Assert.Empty(BiomeData.FoodFor(8));
            Assert.Empty(BiomeData.MeadFor(0));
            Assert.Empty(BiomeData.MeadFor(-1));
        }

        [Fact]
        public void RollChoicesDrawsWithoutRepeats()
        {
            // Draws never repeat: asking for more than Buffs.Pool holds returns each entry once,
            // and asking for 0 returns an empty result.
            Assert.Equal(3, Buffs.RollChoices(3).Distinct().Count());
            Assert.Equal(Buffs.Pool.Length, Buffs.RollChoices(Buffs.Pool.Length + 5).Distinct().Count());
            Assert.Empty(Buffs.RollChoices(0));
        }

        [Fact]
        public void BuffStacksAreCountedAndReset()
        {
            Buffs.Reset();
            Buffs.Apply("vampire");
            Buffs.Apply("vampire");
            Buffs.Apply("vampire");
            Buffs.Apply("pierce");
            Assert.Equal(3, Buffs.Stacks("vampire"));
            Assert.Equal(0, Buffs.Stacks("slash"));
            Assert.Equal(4, Buffs.TotalStacks());
            // Three vampire stacks are expected to read back as a total of 6 health per kill.
            Assert.Equal("+6 здоровья за убийство", Buffs.TotalText(Buffs.Find("vampire"), Buffs.Stacks("vampire")));
            Buffs.Reset();
            Assert.Equal(0, Buffs.TotalStacks());
        }

        [Fact]
        public void GiveItemSplitsTheWholeCountIntoStacks()
        {
            Player player = Host.NewWorld();
            Meta.GiveItem(player, "BronzeNails", 120);
            Meta.GiveItem(player, "NoSuchItem", 5);
            // With the stack limit of 50 set by NewWorld, 120 nails split into 50, 50 and 20. The
            // unknown item adds nothing and does not throw.
            Assert.Equal(new[] { "BronzeNails x50", "BronzeNails x50", "BronzeNails x20" }, Host.Items(player.GetInventory()));
        }
    }
}
