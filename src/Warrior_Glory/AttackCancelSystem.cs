namespace WG
{
    /// <summary>
    /// Only the start-up call stands in the sources; the rest of this system is not there.
    /// </summary>
    public static class AttackCancelSystem
    {
        public static void Initialize()
        {
        }
    }
}
