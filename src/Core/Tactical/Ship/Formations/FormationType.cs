namespace JALNERO.Core.Tactical.Ship.Formations
{
    public enum FormationType
    {
        /// <summary>
        /// 
        /// This is just the leader ship, who is not within the formation, but is the one the formation follow
        /// 
        /// </summary>
        Squadron,
        /// <summary>
        /// 
        /// The ships within the squadron formation, i.e., everything but the ship in the leader role.
        /// 
        /// </summary>
        Formation,
        /// <summary>
        /// GroupFormation has the value 2. Squadron, the leader role, is the default.
        /// </summary>
        GroupFormation
    }
}
