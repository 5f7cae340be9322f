using BepInEx;
using HarmonyLib;

namespace ValheimRogue
{
    /// <summary>
    /// Плагин, который вызывает загрузчик: ставит патчи мода и раз в кадр проверяет сундуки.
    /// </summary>
    [BepInPlugin(Guid, "ValheimRogue", "1.0.0")]
    public class Plugin : BaseUnityPlugin
    {
        public const string Guid = "valheimrogue";

        void Awake()
        {
            new Harmony(Guid).PatchAll();
        }

        void Update()
        {
            BossChests.Tick();
        }
    }

    // Смерть: сундук босса и лечение за убийство (вампиризм).
    [HarmonyPatch(typeof(Character), "OnDeath")]
    public static class DeathPatch
    {
        static void Prefix(Character __instance, HitData ___m_lastHit)
        {
            Player player = Player.m_localPlayer;
            BossChests.Spawn(Utils.GetPrefabName(__instance.gameObject), __instance.transform.position, player);
            // убил локальный игрок
            if (player != null && ___m_lastHit != null && ___m_lastHit.GetAttacker() == player)
                player.Heal(Buffs.Find("vampire").PerStack * Buffs.Stacks("vampire"));
        }
    }
}
