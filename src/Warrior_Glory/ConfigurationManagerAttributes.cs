using System;
using JetBrains.Annotations;

namespace Warrior_Glory
{
    /// <summary>
    /// Tag object read by the configuration manager by reflection; the field names are the ones it
    /// looks for.
    /// </summary>
    internal sealed class ConfigurationManagerAttributes
    {
        [UsedImplicitly] public string? DispName;
        [UsedImplicitly] public bool? HideSettingName;
        [UsedImplicitly] public bool? HideDefaultButton;
        [UsedImplicitly] public bool? Browsable;
        [UsedImplicitly] public Action<BepInEx.Configuration.ConfigEntryBase>? CustomDrawer;
    }
}
