using JALNERO.Core.Attributes;
using JALNERO.Core.DFScript.Common;

namespace JALNERO.Core.DFScript.Missions.Commands
{
    /// <summary>
    /// Takes no parameters.
    /// </summary>
    [DustFleetEditorDoc("Makes every player ship waiting in hyperspace jump in to the mission.")]
    public class ForcePlayerArrival : BaseCommand
    {
    }
}
