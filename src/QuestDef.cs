namespace ValheimRogue
{
    /// <summary>
    /// Задание биома: kind - kill, kill_any или collect; target - префабы через '|'.
    /// </summary>
    public class QuestDef
    {
        public string Kind;
        public string Target;
        public int Count;
        public string Text;
        public string Forms;
        public bool Rare;
    }
}
