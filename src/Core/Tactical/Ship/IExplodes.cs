namespace JALNERO.Core.Tactical.Ship
{
    /// <summary>
    /// Things that explode when destroyed, should implement this.  Objects in the scene that don't explode, but should 
    /// still be taken out of the scene gently should just remove the object gently.  Things that should not not appear
    /// to be deployed normally should just have the game object removed from the scene or de-activated.
    /// </summary>
    public interface IExplodes
    {
        /// <summary>
        /// There are various ways they can explode.  This is an immediate end, there is no way out, like a missile hitting a trigger.
        /// 
        /// This may be immediate, or a time delay until the object is removed from the scene.  Subclasses are free to decide
        /// how they handle this.
        /// </summary>
        void explode(bool subExplosion = false);

        /// <summary>
        /// Indicates whether the gameobject that this is attached to has a 'suicide' component on it in the 'disintegration state.
        /// </summary>
        /// <returns></returns>
        bool hasSubExplosions();

        /// <summary>
        /// Indicates where this is a ship or not.  If ships are going to disintegrate, then instead they should disintegrate.
        /// If this class is used for other stuff, that doesn't fit the disintegration model, then there is a disintegrate to a subclass for that.
        /// </summary>
        /// <returns></returns>
        bool hasDisintegrate();
    }
}
