namespace JALNERO.Core
{
    /// <summary>
    /// The seven types of game this instance of DF can run in. 
    /// Not to be confused with GameContext, which handles loading of the regular game versus demos. 
    /// </summary>
    public enum GameType
    {
        /// <summary>
        /// Campaign is the zero value, so a default GameType is Campaign.
        /// </summary>
        Campaign,
        Skirmish,
        ScenarioTest,
        UnitTestRandomMap,
        UnitTestHub,
        TitleScreen,
        Manager
    }
}
