namespace JALNERO.Core.Tactical
{
    /// <summary>
    /// One of the player's selection groups. Index 0 is the group of ships in no numbered group;
    /// 1 to 10 are the numbered groups (their members are kept by ShipSelection).
    /// </summary>
    public class SelectionGroup
    {
        public int index;

        public SelectionGroup(int index)
        {
            this.index = index;
        }
    }
}
