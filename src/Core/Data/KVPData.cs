/*
 * A string key and value pair, used as one entry of a parameter list.
 */
namespace JALNERO.Core.Data
{
	using JALNERO.Core.Attributes;

	[JSONOutputSkip("displayName", "tradeCost")]
	public class KVPData : GameData
	{
		public string key;

		public string value;

		/// <summary>
		/// Copies only key and value; a null key or value throws NullReferenceException at Clone.
		/// </summary>
		internal KVPData clone()
		{
			return new KVPData()
			{
				key = (string)key.Clone(),
				value = (string)value.Clone()
			};
		}
	}
}
