namespace CharTracker
{
    /// <summary>
    /// Ability score indexes of the engine's score_* members, in the engine's order.
    /// </summary>
    public enum ScoreType
    {
        Strength,
        Constitution,
        Dexterity,
        Intelligence,
        Wisdom,
        Charisma
    }

    /// <summary>
    /// Ability score indexes of the companion's BeastAbilityScore, in the engine's order.
    /// </summary>
    public enum BEAST_SCORE_INDEX
    {
        STR,
        CON,
        DEX,
        INT,
        WIS,
        CHA
    }
}
