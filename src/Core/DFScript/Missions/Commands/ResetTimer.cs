/*
 * Points at one MissionTimerData, reached through the static using of MissionData, as the required
 * parameter 0 naming the timer to set back to its start.
 */
using JALNERO.Core.DFScript.Common;
using static JALNERO.Core.Data.MissionData;
using JALNERO.Core.Attributes;

namespace JALNERO.Core.DFScript.Missions.Commands
{
    [DustFleetEditorDoc("Resets a time to it's starting value.")]
    public class ResetTimer : BaseCommand
    {
        [ExposeInEditor]
        [DustFleetEditorDoc("The timer to reset")]
        [MapsToParameter(0)]
        [ValidationIsRequiredField]
        [EditorFieldName("Timer")]
        public MissionTimerData missionTimer;
    }
}
