using JALNERO.Core.Data.GameState;

namespace JALNERO.Core.GameState {
	/// <summary>
	/// Stores data on how many turns are taken in a playthrough of the game.
	/// </summary>
	public class TurnState : IGameState<StateData.TurnStateData> {
		/// <summary>
		/// Only this counter is saved and restored.
		/// </summary>
		public int movesMade;

		public StateData.TurnStateData exportStateData() {
			return new StateData.TurnStateData() {
				movesMade = movesMade
			};
		}

		public void importStateData(StateData.TurnStateData data) {
			movesMade = data.movesMade;
		}
	}
}
