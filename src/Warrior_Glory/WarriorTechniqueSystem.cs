using UnityEngine;

namespace Warrior_Glory
{
    public static class WarriorTechniqueSystem
    {
        public static void Initialize(AssetBundle bundle)
        {
        }
    }
}
