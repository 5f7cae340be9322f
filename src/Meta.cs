/*
 * Gives a player the whole requested count of an item, one stack at a time. Each stack is built by
 * BossChests.MakeItem and added to the inventory until nothing is left, an unknown prefab is met,
 * or the inventory is full.
 */
namespace ValheimRogue
{
    public static class Meta
    {
        // выдать предмет игроку: весь count, стаками не больше максимального
        public static void GiveItem(Player player, string prefab, int count)
        {
            Inventory inv = player.GetInventory();
            int left = count;
            do
            {
                ItemDrop.ItemData data = BossChests.MakeItem(prefab, left);
                if (data == null) return; // неизвестный предмет уже в логе
                if (!inv.AddItem(data))
                {
                    UnityEngine.Debug.LogWarning("ValheimRogue: в инвентаре не хватило места для " + prefab);
                    return;
                }
                // Subtracting the size of each built stack splits 120 nails with a limit of 50
                // into 50, 50 and 20.
                left -= data.m_stack;
            }
            while (left > 0);
        }
    }
}
