/*
 * Holds the static content for a biome-by-biome run and the game hooks that act on it: creature
 * lists, quest pools, food and mead rewards, boss chest loot and stackable buffs. Biome index 0–7
 * picks the same row in every per-biome table, and the accessors bound or clamp that index so
 * callers get an array back instead of an exception. Boss chests take two steps: Spawn places a
 * chest and queues it, and later calls to Tick fill its inventory or hand the loot to the local
 * player. Buff stacks live in one shared dictionary that the Harmony patches read for the local
 * player's damage and stamina costs.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using HarmonyLib;

namespace ValheimRogue
{
    /// <summary>
    /// Награда биома: prefab - имя предмета ObjectDB, label - название на кнопке.
    /// </summary>
    public class ItemReward
    {
        /// <summary>
        /// Prefab name looked up in ObjectDB when the reward is turned into an item.
        /// </summary>
        public string Prefab;
        public string Label;
    }

    /// <summary>
    /// Контент по биомам отделен от игровой логики.
    /// </summary>
    public static class BiomeData
    {
        /// <summary>
        /// Row order in every table below is the same eight biomes, 0 to 7, as marked in the row
        /// comments, so one biome index addresses creatures, quests, rare quests, foods and meads
        /// alike.
        /// </summary>
        public const int StackSize = 3;
        public const int MeadStack = 1;

        /// <summary>
        /// Factory that keeps each reward row in the tables to a single short call.
        /// </summary>
        private static ItemReward R(string prefab, string label)
        {
            return new ItemReward { Prefab = prefab, Label = label };
        }

        // Существа по биомам.
        private static readonly string[][] BiomeCreatures = new string[][]
        {
            new[] { "Boar", "Neck", "Greyling", "Deer", "Eikthyr" }, // луга
            new[] { "Greydwarf", "Troll", "Skeleton", "Bjorn", "Ghost", "gd_king" }, // чёрный лес
            new[] { "Draugr", "Blob", "Leech", "Surtling", "Wraith", "Abomination", "Kvastur", "Skeleton", "Bonemass" }, // болота
            new[] { "Wolf", "Hatchling", "Fenring", "StoneGolem", "Bat", "Ulv", "Dragon" }, // горы
            new[] { "Goblin", "Deathsquito", "Lox", "Vile", "Growth", "Blob" }, // равнины
            new[] { "Seeker", "Tick", "Gjall", "Hare", "Dverger" }, // туманные земли
            new[] { "Asksvin", "Charred", "Morgen", "FallenValkyrie", "Volture", "Bonemaw", "BlobLava", "Fader" }, // пепельные земли
            new[] { "Jotun", "Barka", "Hexen", "Krigen" }, // дальний север
        };

        // совпадение по префиксу имени префаба
        // плюс цели квестов на убийство этого биома (обычных и редких)
        public static bool IsBiomeCreature(int biomeIndex, string prefab)
        {
            // Returns false for a null or empty prefab and for any index outside the creature
            // table, so the quest-pool lookups below never see a bad index. Matching is by prefix
            // and ignores case, so "Skeleton" also covers "Skeleton_Poison" and "Blob" also covers
            // "BlobElite" and "BlobLava".
            if (string.IsNullOrEmpty(prefab) || biomeIndex < 0 || biomeIndex >= BiomeCreatures.Length) return false;
            string[] native = BiomeCreatures[biomeIndex];
            for (int i = 0; i < native.Length; i++)
                if (prefab.StartsWith(native[i], StringComparison.OrdinalIgnoreCase)) return true;
            // Kill targets from both the regular and the rare pool of the same biome also count,
            // so a quest target missing from the creature list still counts as native.
            QuestDef[][] pools = { QuestPool(biomeIndex), RarePool(biomeIndex) };
            for (int p = 0; p < pools.Length; p++)
                for (int q = 0; q < pools[p].Length; q++)
                {
                    QuestDef d = pools[p][q];
                    // Only "kill" entries are checked, which also keeps out kill_any quests: their
                    // Target is "", and StartsWith("") is true for every prefab, so they would
                    // make every creature native.
                    if (d.Kind != "kill") continue;
                    // A target can hold several prefabs separated by '|'; for example
                    // "Draugr|Draugr_Elite|Draugr_Ranged" is tested as three separate prefixes.
                    string[] targets = d.Target.Split('|');
                    for (int t = 0; t < targets.Length; t++)
                        if (prefab.StartsWith(targets[t], StringComparison.OrdinalIgnoreCase)) return true;
                }
            return false;
        }

        /// <summary>
        /// Builds a quest that accepts kills of any creature. Text has a {0} slot for the count,
        /// and Forms holds three '|'-separated word forms for that count; Target stays empty.
        /// </summary>
        static QuestDef Any(int count, string biomeGenitive)
        {
            return new QuestDef
            {
                Kind = "kill_any",
                Target = "",
                Count = count,
                Text = "Убейте {0} " + biomeGenitive,
                Forms = "любое существо|любых существа|любых существ",
            };
        }

        /// <summary>
        /// Builds a quest for kills of one or more named prefabs; Target may list several prefabs
        /// separated by '|', and forms gives the three word forms for the count.
        /// </summary>
        static QuestDef Kill(string target, int count, string forms)
        {
            return new QuestDef
            {
                Kind = "kill",
                Target = target,
                Count = count,
                Text = "Убейте {0}",
                Forms = forms,
            };
        }

        /// <summary>
        /// Collect quests carry the count inside their finished text, with no {0} slot, and leave
        /// Forms unset.
        /// </summary>
        static QuestDef Collect(string target, int count, string text)
        {
            return new QuestDef { Kind = "collect", Target = target, Count = count, Text = text };
        }

        /// <summary>
        /// Rare quests share Kind "kill" with ordinary kill quests, so IsBiomeCreature and target
        /// matching treat them the same; only the Rare flag and the ready-made text tell them
        /// apart.
        /// </summary>
        static QuestDef Rare(string target, int count, string text)
        {
            return new QuestDef { Kind = "kill", Target = target, Count = count, Text = text, Rare = true };
        }

        // ключ задачи: Kind + Target + Text + Count
        public static string KeyOf(QuestDef d)
        {
            // Count is part of the key, so quests that differ only in Count keep their own keys.
            return d.Kind + "|" + d.Target + "|" + d.Text + "|" + d.Count;
        }

        /// <summary>
        /// Linear search over every regular pool first and then every rare pool; the first entry
        /// whose key equals the given one wins, and an unknown key returns null. For example,
        /// Kill("Boar", 2, ...) has the key "kill|Boar|Убейте {0}|2".
        /// </summary>
        public static QuestDef FindQuest(string key)
        {
            // Rare and regular quests on the same target still get different keys because their
            // Text differs, so a key resolves to only one of them.
            for (int i = 0; i < QuestPools.Length; i++)
                for (int j = 0; j < QuestPools[i].Length; j++)
                    if (KeyOf(QuestPools[i][j]) == key) return QuestPools[i][j];
            for (int i = 0; i < RarePools.Length; i++)
                for (int j = 0; j < RarePools[i].Length; j++)
                    if (KeyOf(RarePools[i][j]) == key) return RarePools[i][j];
            return null;
        }

        /// <summary>
        /// Clamps the index instead of rejecting it: -1 gives the Meadows pool (0) and 9 gives the
        /// Deep North pool (7), so the result is never empty. The array returned is the shared
        /// table row, so writing into it changes it for every later caller.
        /// </summary>
        public static QuestDef[] QuestPool(int biomeIndex)
        {
            if (biomeIndex < 0) biomeIndex = 0;
            if (biomeIndex >= QuestPools.Length) biomeIndex = QuestPools.Length - 1;
            return QuestPools[biomeIndex];
        }

        /// <summary>
        /// Unlike QuestPool, an out-of-range index gives the empty NoQuests array, and index 0 is
        /// empty as well, so callers must handle a zero-length result.
        /// </summary>
        public static QuestDef[] RarePool(int biomeIndex)
        {
            if (biomeIndex < 0 || biomeIndex >= RarePools.Length) return NoQuests;
            return RarePools[biomeIndex];
        }

        /// <summary>
        /// Out-of-range indexes and index 0 (Meadows) return the empty NoItems array. Indexes 5, 6
        /// and 7 all return the same FoodPlains array instance.
        /// </summary>
        public static ItemReward[] FoodFor(int biomeIndex)
        {
            if (biomeIndex < 0 || biomeIndex >= Foods.Length) return NoItems;
            return Foods[biomeIndex];
        }

        /// <summary>
        /// Same bounds rule as FoodFor: out-of-range indexes and index 0 give the empty NoItems
        /// array.
        /// </summary>
        public static ItemReward[] MeadFor(int biomeIndex)
        {
            if (biomeIndex < 0 || biomeIndex >= Meads.Length) return NoItems;
            return Meads[biomeIndex];
        }

        /// <summary>
        /// Static readonly fields are set up in the order they appear in the source, so this one
        /// must stay above RarePools, which uses it; moved below, the Meadows row would be null.
        /// </summary>
        private static readonly QuestDef[] NoQuests = new QuestDef[0];

        // редкие задания по биомам
        private static readonly QuestDef[][] RarePools = new QuestDef[][]
        {
            NoQuests, // луга - без редких
            // чёрный лес
            new QuestDef[]
            {
                Rare("Troll", 1, "Редкий монстр: убейте тролля"),
                Rare("Bjorn", 1, "Редкий монстр: убейте медведя"),
            },
            // болота
            new QuestDef[]
            {
                Rare("Abomination", 1, "Редкий монстр: убейте мерзость"),
                Rare("Wraith", 1, "Редкий монстр: убейте призрака"),
            },
            // горы
            new QuestDef[]
            {
                Rare("StoneGolem", 1, "Редкий монстр: убейте каменного голема"),
                Rare("Fenring_Cultist", 1, "Редкий монстр: убейте культиста"),
            },
            // равнины
            new QuestDef[]
            {
                Rare("Vile", 1, "Редкий монстр: убейте гнилолапа"),
                Rare("GoblinBrute", 1, "Редкий монстр: убейте фулинга-берсерка"),
            },
            // туманные земли
            new QuestDef[]
            {
                Rare("Gjall", 1, "Редкий монстр: убейте гьялля"),
                Rare("SeekerBrute", 1, "Редкий монстр: убейте искателя-солдата"),
            },
            // пепельные земли
            new QuestDef[]
            {
                Rare("Morgen", 1, "Редкий монстр: убейте моргена"),
                Rare("FallenValkyrie", 1, "Редкий монстр: убейте падшую валькирию"),
            },
            // дальний север
            new QuestDef[]
            {
                Rare("Barka", 1, "Редкий монстр: убейте барку"),
                Rare("JotunWarrior|JotunWarriorDualWield", 2, "Редкий монстр: убейте 2 кригена"),
                Rare("JotunWitch", 1, "Редкий монстр: убейте хексена"),
            },
        };

        /// <summary>
        /// Row 0 opens with Any(5, ...) and the Deep North row holds only three kill_any quests
        /// with counts 10, 20 and 30. Their keys stay distinct only because Count is part of the
        /// key.
        /// </summary>
        private static readonly QuestDef[][] QuestPools = new QuestDef[][]
        {
            // 0 - луга
            new[]
            {
                Any(5, "Лугов"),
                Kill("Boar", 2, "кабана|кабана|кабанов"),
                Kill("Neck", 3, "никса|никса|никсов"),
                Kill("Greyling", 3, "грейлинга|грейлинга|грейлингов"),
                Kill("Deer", 1, "оленя|оленя|оленей"),
                Collect("Wood", 10, "Соберите 10 единиц дерева"),
                Collect("Stone", 10, "Соберите 10 камней"),
                Collect("Flint", 5, "Соберите 5 кремней"),
                Collect("Raspberry", 6, "Соберите 6 ягод малины"),
                Collect("Mushroom", 4, "Соберите 4 гриба"),
            },
            // 1 - чёрный лес
            new[]
            {
                Any(8, "Чёрного леса"),
                Kill("Greydwarf|Greydwarf_Elite|Greydwarf_Shaman", 6, "грейдворфа|грейдворфа|грейдворфов"),
                Kill("Skeleton|Skeleton_Poison", 3, "скелета|скелета|скелетов"),
                Collect("CopperOre", 8, "Соберите 8 единиц медной руды"),
                Collect("TinOre", 8, "Соберите 8 единиц оловянной руды"),
                Collect("Blueberries", 8, "Соберите 8 ягод черники"),
                Collect("Thistle", 5, "Соберите 5 единиц чертополоха"),
                Collect("Resin", 10, "Соберите 10 единиц смолы"),
                Collect("RoundLog", 10, "Соберите 10 единиц цельной древесины"),
            },
            // 2 - болота
            new[]
            {
                Any(10, "Болот"),
                Kill("Draugr|Draugr_Elite|Draugr_Ranged", 5, "драугра|драугра|драугров"),
                Kill("Blob|BlobElite", 4, "сгусток|сгустка|сгустков"),
                Kill("Leech", 4, "пиявку|пиявки|пиявок"),
                Kill("Surtling", 3, "суртлинга|суртлинга|суртлингов"),
                Collect("Ooze", 8, "Соберите 8 единиц слизи"),
                Collect("Bloodbag", 5, "Соберите 5 мешков с кровью"),
                Collect("Entrails", 6, "Соберите 6 потрохов"),
                Collect("IronScrap", 8, "Соберите 8 единиц железного лома"),
                Collect("WitheredBone", 2, "Соберите 2 иссохшие кости"),
            },
            // 3 - горы
            new[]
            {
                Any(12, "Гор"),
                Kill("Wolf", 4, "волка|волка|волков"),
                Kill("Fenring", 3, "фенринга|фенринга|фенрингов"),
                Kill("Hatchling", 2, "дракончика|дракончика|дракончиков"),
                Kill("Bat", 5, "летучую мышь|летучие мыши|летучих мышей"),
                Collect("SilverOre", 8, "Соберите 8 единиц серебряной руды"),
                Collect("Obsidian", 10, "Соберите 10 единиц обсидиана"),
                Collect("Crystal", 6, "Соберите 6 кристаллов"),
                Collect("FreezeGland", 4, "Соберите 4 ледяные железы"),
                Collect("WolfPelt", 4, "Соберите 4 волчьи шкуры"),
            },
            // 4 - равнины
            new[]
            {
                Any(12, "Равнин"),
                Kill("Goblin|GoblinArcher|GoblinShaman", 6, "фулинга|фулинга|фулингов"),
                Kill("Deathsquito", 3, "смертожала|смертожала|смертожалов"),
                Kill("Lox", 2, "быкоящера|быкоящера|быкоящеров"),
                Collect("Barley", 10, "Соберите 10 единиц ячменя"),
                Collect("Flax", 10, "Соберите 10 единиц льна"),
                Collect("BlackMetalScrap", 8, "Соберите 8 единиц чёрного металлолома"),
                Collect("Needle", 5, "Соберите 5 игл"),
                Collect("LoxMeat", 4, "Соберите 4 куска мяса быкоящера"),
                Collect("LoxPelt", 3, "Соберите 3 шкуры быкоящера"),
            },
            // 5 - туманные земли
            new[]
            {
                Any(15, "Туманных земель"),
                Kill("Seeker", 5, "искателя|искателя|искателей"),
                Kill("Tick", 4, "клеща|клеща|клещей"),
                Collect("Carapace", 8, "Соберите 8 панцирей"),
                Collect("Mandible", 5, "Соберите 5 жвал"),
                Collect("Softtissue", 6, "Соберите 6 единиц мягкой ткани"),
                Collect("Sap", 8, "Соберите 8 единиц сока"),
                Collect("YggdrasilWood", 10, "Соберите 10 единиц древесины Иггдрасиля"),
                Collect("BlackMarble", 10, "Соберите 10 единиц чёрного мрамора"),
            },
            // 6 - пепельные земли
            new[]
            {
                Any(15, "Пепельных земель"),
                Kill("Charred_Melee|Charred_Archer|Charred_Mage|Charred_Twitcher", 6, "обугленного воина|обугленных воина|обугленных воинов"),
                Kill("Asksvin", 3, "асквина|асквина|асквинов"),
                Collect("CharredBone", 8, "Соберите 8 обугленных костей"),
                Collect("FlametalOreNew", 6, "Соберите 6 единиц руды пламенного металла"),
                Collect("SulfurStone", 8, "Соберите 8 единиц серы"),
                Collect("Grausten", 10, "Соберите 10 единиц грауштена"),
                Collect("AskHide", 4, "Соберите 4 шкуры асквина"),
            },
            // 7 - дальний север
            new[]
            {
                Any(10, "Дальнего севера"),
                Any(20, "Дальнего севера"),
                Any(30, "Дальнего севера"),
            },
        };

        /// <summary>
        /// Must be declared before Foods and Meads, which put it in their first row; every Food and
        /// Mead array also has to appear above its table for the same initialization-order reason.
        /// </summary>
        private static readonly ItemReward[] NoItems = new ItemReward[0];

        /// <summary>
        /// Each food array is one biome's reward set; the label is the text shown on the choice
        /// button.
        /// </summary>
        private static readonly ItemReward[] FoodBlackForest = new ItemReward[]
        {
            R("DeerStew", "Рагу из оленины"),
            R("MinceMeatSauce", "Соус с мясным фаршем"),
            R("CarrotSoup", "Морковный суп"),
            R("QueensJam", "Королевский джем"),
        };

        private static readonly ItemReward[] FoodSwamp = new ItemReward[]
        {
            R("Sausages", "Колбаски"),
            R("BlackSoup", "Чёрный суп"),
            R("TurnipStew", "Рагу из репы"),
            R("ShocklateSmoothie", "Немытая Мэри"),
        };

        private static readonly ItemReward[] FoodMountain = new ItemReward[]
        {
            R("WolfMeatSkewer", "Волк на шпажке"),
            R("OnionSoup", "Луковый суп"),
            R("Eyescream", "Глазированное мороженое"),
            R("WolfJerky", "Вяленая волчатина"),
        };

        private static readonly ItemReward[] FoodPlains = new ItemReward[]
        {
            R("FishWraps", "Рыбные рулетики"),
            R("LoxPie", "Пирог из мяса быкоящера"),
            R("BloodPudding", "Кровяная колбаса"),
            R("VikingCupcake", "Сдобная булка с глазурью"),
        };

        // туманные земли/пепельные земли/дальний север -> равнинная еда
        private static readonly ItemReward[][] Foods = new ItemReward[][]
        {
            NoItems,
            FoodBlackForest,
            FoodSwamp,
            FoodMountain,
            FoodPlains,
            FoodPlains,
            FoodPlains,
            FoodPlains,
        };

        /// <summary>
        /// The mead arrays overlap: the same prefab, such as MeadHasty, is listed again in several
        /// biomes, each time as its own ItemReward object.
        /// </summary>
        private static readonly ItemReward[] MeadBlackForest = new ItemReward[]
        {
            R("MeadPoisonResist", "Медовуха-антидот"),
            R("MeadTasty", "Вкусная медовуха"),
            R("MeadHealthMinor", "Малая медовуха лечения"),
        };

        private static readonly ItemReward[] MeadSwamp = new ItemReward[]
        {
            R("MeadHealthMedium", "Средняя медовуха лечения"),
            R("MeadStaminaMedium", "Средняя медовуха выносливости"),
            R("MeadPoisonResist", "Медовуха-антидот"),
            R("MeadFrostResist", "Морозоустойчивая медовуха"),
        };

        private static readonly ItemReward[] MeadMountain = new ItemReward[]
        {
            R("MeadHealthMedium", "Средняя медовуха лечения"),
            R("MeadStaminaMedium", "Средняя медовуха выносливости"),
            R("MeadFrostResist", "Морозоустойчивая медовуха"),
            R("MeadHasty", "Эликсир Рататоска"),
            R("MeadBzerker", "Медовуха берсеркира"),
        };

        private static readonly ItemReward[] MeadPlains = new ItemReward[]
        {
            R("MeadHealthMedium", "Средняя медовуха лечения"),
            R("MeadStaminaMedium", "Средняя медовуха выносливости"),
            R("MeadHasty", "Эликсир Рататоска"),
            R("MeadBzerker", "Медовуха берсеркира"),
            R("BarleyWine", "Огненное ячменное вино"),
        };

        private static readonly ItemReward[] MeadMistlands = new ItemReward[]
        {
            R("MeadHealthMajor", "Большая медовуха лечения"),
            R("MeadStaminaLingering", "Большая медовуха выносливости"),
            R("MeadHasty", "Эликсир Рататоска"),
            R("MeadBzerker", "Медовуха берсеркира"),
            R("MeadEitrMinor", "Малая медовуха Эйтра"),
            R("BarleyWine", "Огненное ячменное вино"),
            R("MeadLightfoot", "Медовуха Легкоступа"),
        };

        private static readonly ItemReward[] MeadAshlands = new ItemReward[]
        {
            R("MeadHealthLingering", "Мощная медовуха лечения"),
            R("MeadStaminaLingering", "Большая медовуха выносливости"),
            R("MeadHasty", "Эликсир Рататоска"),
            R("MeadBzerker", "Медовуха берсеркира"),
            R("MeadEitrLingering", "Мощная медовуха Эйтра"),
            R("BarleyWine", "Огненное ячменное вино"),
            R("MeadLightfoot", "Медовуха Легкоступа"),
        };

        private static readonly ItemReward[] MeadDeepNorth = new ItemReward[]
        {
            R("MeadHealthLingering", "Мощная медовуха лечения"),
            R("MeadStaminaLingering", "Большая медовуха выносливости"),
            R("MeadFrostResist", "Морозоустойчивая медовуха"),
            R("MeadHasty", "Эликсир Рататоска"),
            R("MeadBzerker", "Медовуха берсеркира"),
            R("MeadEitrLingering", "Мощная медовуха Эйтра"),
        };

        /// <summary>
        /// Index 0 (Meadows) has no meads, and every later biome has its own array, unlike Foods,
        /// where biomes 4 to 7 share one.
        /// </summary>
        private static readonly ItemReward[][] Meads = new ItemReward[][]
        {
            NoItems,
            MeadBlackForest,
            MeadSwamp,
            MeadMountain,
            MeadPlains,
            MeadMistlands,
            MeadAshlands,
            MeadDeepNorth,
        };
    }

    /// <summary>
    /// One chest entry: an ObjectDB item prefab and how many to put in, which MakeItem later clamps
    /// to the item's max stack size.
    /// </summary>
    public class LootItem
    {
        public string Prefab;
        public int Count;
    }

    /// <summary>
    /// Локальный лут босса: сундук у точки смерти с фиксированным набором предметов.
    /// </summary>
    public class BossLoot
    {
        /// <summary>
        /// Prefab looked up in ZNetScene when the chest is spawned; if it can't be found, the items
        /// go to the player instead.
        /// </summary>
        public string ChestPrefab;
        public LootItem[] Items;
    }

    /// <summary>
    /// Lookup is by exact boss prefab name with the dictionary's default case-sensitive comparer; a
    /// boss with no entry here gets no chest from Spawn.
    /// </summary>
    public static class BossChests
    {
        // босс -> сундук и его набор предметов
        public static readonly Dictionary<string, BossLoot> Loot = new Dictionary<string, BossLoot>
        {
            {
                "Eikthyr",
                new BossLoot
                {
                    ChestPrefab = "piece_chest_wood",
                    Items = new[]
                    {
                        new LootItem { Prefab = "BronzeNails", Count = 80 },
                        new LootItem { Prefab = "DeerHide", Count = 10 },
                        new LootItem { Prefab = "FineWood", Count = 30 },
                        new LootItem { Prefab = "Resin", Count = 20 },
                        new LootItem { Prefab = "PickaxeBronze", Count = 1 },
                        new LootItem { Prefab = "AxeBronze", Count = 1 },
                    },
                }
            },
            {
                "gd_king",
                new BossLoot
                {
                    ChestPrefab = "piece_chest_wood",
                    Items = new[]
                    {
                        new LootItem { Prefab = "MeadPoisonResist", Count = 1 },
                    },
                }
            },
            {
                "Bonemass",
                new BossLoot
                {
                    ChestPrefab = "piece_chest_wood",
                    Items = new[]
                    {
                        new LootItem { Prefab = "IronNails", Count = 100 },
                        new LootItem { Prefab = "DeerHide", Count = 10 },
                        new LootItem { Prefab = "FineWood", Count = 40 },
                        new LootItem { Prefab = "ElderBark", Count = 40 },
                        new LootItem { Prefab = "AxeIron", Count = 1 },
                        new LootItem { Prefab = "PickaxeIron", Count = 1 },
                        new LootItem { Prefab = "MeadFrostResist", Count = 1 },
                    },
                }
            },
            {
                "Dragon",
                new BossLoot
                {
                    ChestPrefab = "piece_chest_wood",
                    Items = new[]
                    {
                        new LootItem { Prefab = "SurtlingCore", Count = 1 },
                    },
                }
            },
            {
                "GoblinKing",
                new BossLoot
                {
                    ChestPrefab = "piece_chest_wood",
                    Items = new[]
                    {
                        new LootItem { Prefab = "Demister", Count = 1 },
                        new LootItem { Prefab = "PickaxeBlackMetal", Count = 1 },
                        new LootItem { Prefab = "AxeBlackMetal", Count = 1 },
                    },
                }
            },
        };

        /// <summary>
        /// One chest waiting for its fill. FillFrame is the first frame on which filling is tried,
        /// and Tries counts failed attempts after that frame.
        /// </summary>
        private class PendingChest
        {
            public UnityEngine.GameObject Chest;
            public BossLoot Loot;
            public int FillFrame;
            public int Tries;
        }

        /// <summary>
        /// Shared between Spawn, which adds entries, and Tick, which fills or drops them; an entry
        /// stays here until one of those outcomes happens.
        /// </summary>
        static readonly List<PendingChest> _pending
            = new List<PendingChest>();

        /// <summary>
        /// Does nothing for bosses missing from Loot. A missing ZNetScene or chest prefab makes it
        /// give the items to the player at once, with no chest placed.
        /// </summary>
        public static void Spawn(string bossPrefab, UnityEngine.Vector3 position, Player player)
        {
            BossLoot loot;
            if (!Loot.TryGetValue(bossPrefab, out loot)) return;

            UnityEngine.GameObject source = ZNetScene.instance != null
                ? ZNetScene.instance.GetPrefab(loot.ChestPrefab)
                : null;
            if (source == null)
            {
                UnityEngine.Debug.LogWarning("ValheimRogue: сундук не найден: " + loot.ChestPrefab
                    + ", награда выдана игроку");
                GiveDirectly(player, loot);
                return;
            }

            // The chest goes on the ground below the death point, and its yaw faces the player
            // when one is given.
            UnityEngine.Vector3 point = GroundPoint(position);
            UnityEngine.Quaternion rot = UnityEngine.Quaternion.identity;
            if (player != null)
            {
                UnityEngine.Vector3 toPlayer = player.transform.position - point;
                // The vertical part is zeroed so the chest only turns about the up axis instead of
                // tilting toward a player standing higher or lower.
                toPlayer.y = 0f;
                // LookRotation needs a non-zero direction; the 0.01 squared threshold skips
                // players within 0.1 units horizontally and keeps the identity rotation.
                if (toPlayer.sqrMagnitude > 0.01f)
                    rot = UnityEngine.Quaternion.LookRotation(toPlayer.normalized);
            }

            UnityEngine.GameObject chest = UnityEngine.Object.Instantiate(source, point, rot);
            // The inventory is not touched in the spawn frame: with frameCount 100 the fill is
            // first tried on frame 102, and Tick keeps retrying after that while the Container or
            // its inventory is missing.
            _pending.Add(new PendingChest { Chest = chest, Loot = loot, FillFrame = UnityEngine.Time.frameCount + 2 });

            if (player != null)
                player.Message(MessageHud.MessageType.Center, "На месте гибели босса появился сундук с наградой");
        }

        /// <summary>
        /// Walks the list backwards so that RemoveAt on the current entry does not shift the
        /// entries still to be visited.
        /// </summary>
        public static void Tick()
        {
            for (int i = _pending.Count - 1; i >= 0; i--)
            {
                PendingChest p = _pending[i];
                // A chest destroyed before it was filled is dropped from the queue, and its loot
                // is given to no one.
                if (p.Chest == null)
                {
                    _pending.RemoveAt(i);
                    continue;
                }
                // Entries that haven't reached their fill frame neither fill nor count as a failed
                // try.
                if (UnityEngine.Time.frameCount < p.FillFrame) continue;

                Container cont = p.Chest.GetComponent<Container>();
                if (cont != null && cont.GetInventory() != null)
                {
                    Fill(cont.GetInventory(), p.Loot);
                    _pending.RemoveAt(i);
                    continue;
                }

                // Each call that finds no usable inventory counts one try; on the 121st failed try
                // the loot goes to the local player instead.
                p.Tries++;
                if (p.Tries > 120)
                {
                    UnityEngine.Debug.LogWarning("ValheimRogue: сундук не заработал, награда выдана игроку");
                    // The fallback goes to whoever is the local player at that moment, not to the
                    // player passed to Spawn; with no local player, GiveDirectly does nothing and
                    // the loot is dropped.
                    GiveDirectly(Player.m_localPlayer, p.Loot);
                    try
                    {
                        // Any exception from removing the broken chest is swallowed, so the entry
                        // is still taken off the queue below and Tick never retries it.
                        if (ZNetScene.instance != null) ZNetScene.instance.Destroy(p.Chest);
                    }
                    catch { }
                    _pending.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Items are added one by one in table order; a prefab that can't be built is skipped, and
        /// a full inventory only logs, so the remaining items are still tried.
        /// </summary>
        static void Fill(Inventory inv, BossLoot loot)
        {
            for (int i = 0; i < loot.Items.Length; i++)
            {
                LootItem item = loot.Items[i];
                ItemDrop.ItemData data = MakeItem(item.Prefab, item.Count);
                if (data == null) continue;
                if (!inv.AddItem(data))
                    UnityEngine.Debug.LogWarning("ValheimRogue: в сундуке не хватило места для " + item.Prefab);
            }
        }

        /// <summary>
        /// Builds a fresh item from the ObjectDB prefab by cloning its item data. Returns null when
        /// ObjectDB isn't ready, when the prefab is unknown (with a warning), or silently when the
        /// prefab has no ItemDrop.
        /// </summary>
        internal static ItemDrop.ItemData MakeItem(string prefabName, int count)
        {
            if (ObjectDB.instance == null) return null;
            UnityEngine.GameObject prefab = ObjectDB.instance.GetItemPrefab(prefabName);
            if (prefab == null)
            {
                UnityEngine.Debug.LogWarning("ValheimRogue: предмет не найден: " + prefabName);
                return null;
            }
            ItemDrop drop = prefab.GetComponent<ItemDrop>();
            if (drop == null) return null;
            ItemDrop.ItemData data = drop.m_itemData.Clone();
            data.m_dropPrefab = prefab;
            // The stack is clamped to the range 1 to the item's max stack: a count of 0 becomes 1,
            // and a count of 80 for an item whose max stack is 50 becomes 50; the rest is not
            // split into further stacks.
            data.m_stack = UnityEngine.Mathf.Max(1, UnityEngine.Mathf.Min(count, data.m_shared.m_maxStackSize));
            data.m_quality = 1;
            // Quality is fixed at 1, and items that wear down start at full durability for that
            // quality.
            if (data.m_shared.m_useDurability) data.m_durability = data.GetMaxDurability();
            return data;
        }

        /// <summary>
        /// Passes each loot entry with its full table count to Meta.GiveItem; with a null player
        /// nothing is given.
        /// </summary>
        static void GiveDirectly(Player player, BossLoot loot)
        {
            if (player == null) return;
            for (int i = 0; i < loot.Items.Length; i++)
                Meta.GiveItem(player, loot.Items[i].Prefab, loot.Items[i].Count);
        }

        /// <summary>
        /// Casts down from 5 units above the point over 60 units, so it finds ground from 5 above
        /// to 55 below; a hit is lifted 0.1 so the chest rests on the surface, and a miss keeps the
        /// original point.
        /// </summary>
        static UnityEngine.Vector3 GroundPoint(UnityEngine.Vector3 pos)
        {
            UnityEngine.RaycastHit hit;
            // Only these three layers count as ground, so the ray passes through anything on other
            // layers.
            int mask = UnityEngine.LayerMask.GetMask("Default", "static_solid", "terrain");
            if (UnityEngine.Physics.Raycast(pos + UnityEngine.Vector3.up * 5f, UnityEngine.Vector3.down, out hit, 60f, mask))
                return hit.point + UnityEngine.Vector3.up * 0.1f;
            return pos;
        }
    }

    public class BuffDef
    {
        /// <summary>
        /// Buff key used both in Pool and as the key of Buffs.Active; the patches look up stacks by
        /// these same strings.
        /// </summary>
        public string Id;
        public string Name;
        public string Description;
        public string TotalFormat;
        /// <summary>
        /// Multiplier used only by TotalText to turn stacks into the shown total; the damage and
        /// stamina effects use Step and ignore it.
        /// </summary>
        public int PerStack = 1;
    }

    public static class Buffs
    {
        // каждый стак +1%
        public const float Step = 0.01f;

        /// <summary>
        /// The ten buffs the player can be offered; ids not listed here can still be stacked
        /// through Add, but Find returns null for them.
        /// </summary>
        public static readonly BuffDef[] Pool = new BuffDef[]
        {
            new BuffDef { Id = "pierce", Name = "Острие", Description = "+1% колющего урона", TotalFormat = "+{0}% колющего урона" },
            new BuffDef { Id = "slash", Name = "Лезвие", Description = "+1% рубящего урона", TotalFormat = "+{0}% рубящего урона" },
            new BuffDef { Id = "blunt", Name = "Тяжёлый удар", Description = "+1% дробящего урона", TotalFormat = "+{0}% дробящего урона" },
            new BuffDef { Id = "all_dmg", Name = "Ярость", Description = "+1% всего урона", TotalFormat = "+{0}% всего урона" },
            new BuffDef { Id = "armor", Name = "Крепкая кожа", Description = "-1% получаемого урона", TotalFormat = "-{0}% получаемого урона" },
            new BuffDef { Id = "vampire", Name = "Жажда крови", Description = "+2 здоровья за каждое убийство", TotalFormat = "+{0} здоровья за убийство", PerStack = 2 },
            new BuffDef { Id = "stam_attack", Name = "Экономный удар", Description = "-1% расхода выносливости на атаку", TotalFormat = "-{0}% выносливости на атаку" },
            new BuffDef { Id = "stam_run", Name = "Лёгкий бег", Description = "-1% расхода выносливости на бег", TotalFormat = "-{0}% выносливости на бег" },
            new BuffDef { Id = "stam_jump", Name = "Лёгкий прыжок", Description = "-1% расхода выносливости на прыжки", TotalFormat = "-{0}% выносливости на прыжки" },
            new BuffDef { Id = "stam_dodge", Name = "Ловкий уворот", Description = "-1% расхода выносливости на увороты", TotalFormat = "-{0}% выносливости на увороты" },
        };

        /// <summary>
        /// Run-wide stack counts keyed by buff id, read by the damage and stamina patches; Reset
        /// empties it, and it is not tied to any single player object.
        /// </summary>
        public static Dictionary<string, int> Active = new Dictionary<string, int>();

        /// <summary>
        /// An id that was never added reads as 0 stacks, so the patches can ask about any id
        /// without checking first.
        /// </summary>
        public static int Stacks(string id)
        {
            int n;
            return Active.TryGetValue(id, out n) ? n : 0;
        }

        /// <summary>
        /// Adds exactly one stack; the first Add for an id gives 1.
        /// </summary>
        public static void Add(string id)
        {
            Active[id] = Stacks(id) + 1;
        }

        public static void Reset()
        {
            Active.Clear();
        }

        public static BuffDef Find(string id)
        {
            for (int i = 0; i < Pool.Length; i++)
                if (Pool[i].Id == id) return Pool[i];
            return null;
        }

        /// <summary>
        /// Fills the buff's TotalFormat with PerStack times stacks; for example vampire with 3
        /// stacks gives "+6 здоровья за убийство".
        /// </summary>
        public static string TotalText(BuffDef b, int stacks)
        {
            return string.Format(b.TotalFormat, b.PerStack * stacks);
        }

        /// <summary>
        /// Sums the stacks of every active buff, for example pierce 2 and armor 3 give 5.
        /// </summary>
        public static int TotalStacks()
        {
            int total = 0;
            foreach (KeyValuePair<string, int> pair in Active) total += pair.Value;
            return total;
        }

        /// <summary>
        /// Draws without replacement from a copy of Pool, so no buff repeats and Pool itself is
        /// untouched; the result has count entries, at most all ten, and is empty for a count of 0
        /// or less.
        /// </summary>
        public static List<BuffDef> RollChoices(int count)
        {
            List<BuffDef> pool = new List<BuffDef>(Pool);
            List<BuffDef> result = new List<BuffDef>();
            while (result.Count < count && pool.Count > 0)
            {
                // The integer Range excludes its upper bound, so i is always a valid index into
                // what is left of the pool.
                int i = UnityEngine.Random.Range(0, pool.Count);
                result.Add(pool[i]);
                pool.RemoveAt(i);
            }
            return result;
        }

        /// <summary>
        /// Picking a buff goes through Add, so each pick adds exactly one stack.
        /// </summary>
        public static void Apply(string id)
        {
            Add(id);
        }

        /// <summary>
        /// Scales eleven damage fields of the hit in place, elemental and tool types included, by
        /// the same factor.
        /// </summary>
        public static void MultiplyAll(HitData hit, float m)
        {
            hit.m_damage.m_damage *= m;
            hit.m_damage.m_blunt *= m;
            hit.m_damage.m_slash *= m;
            hit.m_damage.m_pierce *= m;
            hit.m_damage.m_chop *= m;
            hit.m_damage.m_pickaxe *= m;
            hit.m_damage.m_fire *= m;
            hit.m_damage.m_frost *= m;
            hit.m_damage.m_lightning *= m;
            hit.m_damage.m_poison *= m;
            hit.m_damage.m_spirit *= m;
        }
    }

    // Урон: колющее/рубящее/дробящее, плюс ярость и броня.
    [HarmonyPatch(typeof(Character), "Damage")]
    public static class DamagePatch
    {
        /// <summary>
        /// Runs before Character.Damage on every hit and returns void, so the original always runs
        /// with the hit as changed here. Only hits in which the local player is the attacker or the
        /// target are touched.
        /// </summary>
        static void Prefix(Character __instance, HitData hit)
        {
            Player player = Player.m_localPlayer;
            if (player == null || hit == null) return;

            // урон локального игрока по другим
            if (hit.GetAttacker() == player && __instance != player)
            {
                // Each per-type bonus is additive in stacks: 10 pierce stacks give 1 + 0.01 * 10 =
                // 1.10.
                float pierceMul = 1f + Buffs.Step * Buffs.Stacks("pierce");
                float slashMul = 1f + Buffs.Step * Buffs.Stacks("slash");
                float bluntMul = 1f + Buffs.Step * Buffs.Stacks("blunt");
                float all = 1f + Buffs.Step * Buffs.Stacks("all_dmg");

                hit.m_damage.m_pierce *= pierceMul;
                hit.m_damage.m_slash *= slashMul;
                hit.m_damage.m_blunt *= bluntMul;
                // The general bonus multiplies on top of the per-type one, so 3 pierce and 2
                // all_dmg stacks give pierce damage times 1.03 * 1.02, about 1.0506.
                if (all != 1f) Buffs.MultiplyAll(hit, all);
            }

            // A hit the local player deals to itself skips the outgoing block above but still gets
            // the armor reduction here.
            if (__instance == player)
            {
                // броня уменьшает весь входящий урон
                // множители перемножаются за стак 0.99 это -1% каждый стак
                int n = Buffs.Stacks("armor");
                if (n > 0)
                {
                    // Armor is compounded rather than added, so it never reaches zero: 10 stacks
                    // give 0.99^10, about 0.904, meaning roughly 9.6% less damage.
                    float armorMul = UnityEngine.Mathf.Pow(1f - Buffs.Step, n);
                    Buffs.MultiplyAll(hit, armorMul);
                }
            }
        }
    }

    // выносливость -1% за стак, только для локального игрока
    public static class StaminaBuffs
    {
        /// <summary>
        /// Reads SEMan's non-public m_character field by reflection; if the field can't be found,
        /// this stays null and Reduce changes nothing.
        /// </summary>
        static readonly System.Reflection.FieldInfo CharField = AccessTools.Field(typeof(SEMan), "m_character");

        /// <summary>
        /// Scales the cost linearly by 1 - 0.01 * stacks: 25 stacks cut it to 75%, and at 100 or
        /// more stacks the Max clamp keeps it at zero instead of going negative.
        /// </summary>
        public static void Reduce(SEMan sm, ref float value, string id)
        {
            int n = Buffs.Stacks(id);
            if (n <= 0 || sm == null || CharField == null) return;
            Player player = Player.m_localPlayer;
            if (player == null) return;
            // Every character's status-effect manager calls into these hooks, so only the manager
            // whose owner is the local player gets the reduction.
            if (CharField.GetValue(sm) != player) return; // не локальный игрок

            value *= UnityEngine.Mathf.Max(0f, 1f - Buffs.Step * n);
        }
    }

    [HarmonyPatch(typeof(SEMan), "ModifyAttackStaminaUsage")]
    public static class StaminaAttackPatch
    {
        /// <summary>
        /// Runs after the original method and scales its second argument, reached through Harmony's
        /// by-index name __1, with the stam_attack stacks.
        /// </summary>
        static void Postfix(SEMan __instance, ref float __1) { StaminaBuffs.Reduce(__instance, ref __1, "stam_attack"); }
    }

    [HarmonyPatch(typeof(SEMan), "ModifyRunStaminaDrain")]
    public static class StaminaRunPatch
    {
        /// <summary>
        /// Same hook as the attack one, applied to the run drain with the stam_run stacks.
        /// </summary>
        static void Postfix(SEMan __instance, ref float __1) { StaminaBuffs.Reduce(__instance, ref __1, "stam_run"); }
    }

    [HarmonyPatch(typeof(SEMan), "ModifyJumpStaminaUsage")]
    public static class StaminaJumpPatch
    {
        /// <summary>
        /// Same hook, applied to the jump cost with the stam_jump stacks.
        /// </summary>
        static void Postfix(SEMan __instance, ref float __1) { StaminaBuffs.Reduce(__instance, ref __1, "stam_jump"); }
    }

    [HarmonyPatch(typeof(SEMan), "ModifyDodgeStaminaUsage")]
    public static class StaminaDodgePatch
    {
        /// <summary>
        /// Same hook, applied to the dodge cost with the stam_dodge stacks.
        /// </summary>
        static void Postfix(SEMan __instance, ref float __1) { StaminaBuffs.Reduce(__instance, ref __1, "stam_dodge"); }
    }

    public class ChoiceOption
    {
        public string Name;
        public string Description;
        /// <summary>
        /// Extra text is built on demand by calling this delegate rather than stored, so it can
        /// show values as they are when it is read.
        /// </summary>
        public Func<string> Details;
        /// <summary>
        /// Callback run for the option that is picked.
        /// </summary>
        public Action OnPick;
        public bool IsVigor;
        public bool IsRepair;
    }

    public class ChoiceSet
    {
        public string Title;
        public string Message;
        /// <summary>
        /// Starts as an empty list, so a new set never has a null Options.
        /// </summary>
        public List<ChoiceOption> Options = new List<ChoiceOption>();
    }
}
