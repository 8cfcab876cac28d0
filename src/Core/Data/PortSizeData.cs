/*
 * Port size definitions kept in two static registries, one keyed by prefab name and one keyed by
 * the PortSizes enum value.
 */
namespace JALNERO.Core.Data
{
    using System;
	using System.Collections.Generic;

    [Serializable]
    public class PortSizeData : GameDataGlobal
    {
        public static Dictionary<string, PortSizeData> list = new Dictionary<string, PortSizeData>();
        public static Dictionary<PortSizes, PortSizeData> listByEnum = new Dictionary<PortSizes, PortSizeData>();

        public int xpValue;

        public PortSizes enumName;

        /// <summary>
        /// Both Add calls throw on a repeat. Afterwards the enum registry should hold one entry per
        /// PortSizes name; if it does not, an error is logged but loading continues.
        /// </summary>
        public static void init()
        {
            foreach (PortSizeData v in loadAll<PortSizeData>())
            {
                list.Add(v.prefabName, v);
                listByEnum.Add(v.enumName, v);
            }
            if (listByEnum.Count != Enum.GetNames(typeof(PortSizes)).Length)
            {
                UnityEngine.Debug.LogError("Not all PortSize types are defined");
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException for a size that init did not load.
        /// </summary>
        public static PortSizeData getFromEnum(PortSizes size)
        {
            return listByEnum[size];
        }
        
    }
}
