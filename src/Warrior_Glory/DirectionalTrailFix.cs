using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Warrior_Glory
{
    /// <summary>
    /// Keeps the weapon visuals whose trails are tracked, with the prefab name each came from.
    /// </summary>
    public static class DirectionalTrailFix
    {
        private static readonly Dictionary<GameObject, string> Visuals = new();

        public static void RegisterVisual(GameObject visual, string prefabName)
        {
            if (visual == null || string.IsNullOrEmpty(prefabName)) return;
            // Right-hand copies are destroyed by the game without an unregister call, so visuals
            // that are gone are dropped here.
            foreach (GameObject gone in Visuals.Keys.Where(v => v == null).ToList()) Visuals.Remove(gone);
            Visuals[visual] = prefabName;
        }

        public static void UnregisterVisual(GameObject visual)
        {
            if (visual is not null) Visuals.Remove(visual);
        }
    }
}
