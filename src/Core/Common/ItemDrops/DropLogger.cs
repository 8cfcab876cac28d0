using System.Collections.Generic;

namespace JALNERO.Core.Common.ItemDrops
{
    /// <summary>
    /// The drops collected during one battle, in the order they fell; shown on the salvage page of
    /// the battle report.
    /// </summary>
    public class DropLogger
    {
        private List<IDrop> drops = new List<IDrop>();

        public void add(IDrop drop)
        {
            if (drop != null)
            {
                drops.Add(drop);
            }
        }

        public List<IDrop> getList()
        {
            return drops;
        }
    }
}
