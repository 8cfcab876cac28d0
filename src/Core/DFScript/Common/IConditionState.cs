/*
 * Contract pairing export and import of a condition's state through the same
 * MissionConditionStateData record type.
 */
using static JALNERO.Core.Data.GameState.StateData;

namespace JALNERO.Core.DFScript.Common
{
    public interface IConditionState
    {
        TacticalStateData.MissionStateData.MissionConditionStateData exportStateData();

        void importStateData(TacticalStateData.MissionStateData.MissionConditionStateData data);
    }
}
