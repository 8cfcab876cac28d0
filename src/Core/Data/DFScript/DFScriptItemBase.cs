namespace JALNERO.Core.Data.DFScript
{
    /// <summary>
    /// Base of every node of a mission or campaign script (commands, objectives, triggers, mission
    /// timers). Nodes find one another by refName, which must be unique within one script; outputs
    /// name their target node by it.
    /// </summary>
    public class DFScriptItemBase : GameData
    {
        // Each new node gets a fresh GUID, unless loaded data overwrites it.
        public string refName = System.Guid.NewGuid().ToString();
    }
}
