namespace Warrior_Glory
{
    /// <summary>
    /// The techniques. None and Any are never a technique of their own: Any is only a trigger that
    /// matches every technique.
    /// </summary>
    public enum WarriorTechniqueType
    {
        None,
        Any,
        Execution,
        Discipline,
        Suppression
    }

    /// <summary>
    /// What a source row names: an active status effect, or an equipped item's prefab.
    /// </summary>
    public enum WarriorTechniqueSourceType
    {
        StatusEffect,
        Item
    }
}
