using BepInEx.Configuration;

namespace WG
{
    /// <summary>
    /// Only the configuration call stands in the sources; the rest of this system is not there.
    /// </summary>
    public static class OffhandAttack
    {
        public static void BindConfig(ConfigFile config)
        {
        }
    }
}
