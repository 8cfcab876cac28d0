/*
 * Generic contract to export and import state as a GameData subtype T.
 */
using JALNERO.Core.Data;

namespace JALNERO.Core.GameState
{
    public interface IGameState<T>
        where T : GameData
    {
        T exportStateData();

        void importStateData(T data);
    }
}
