/*
 * An ordered list of string key and value pairs, searched linearly; lookups and updates act on the
 * first entry whose key matches.
 */
namespace JALNERO.Core.Data
{
	using JALNERO.Core.Attributes;
	using System.Collections.Generic;

	[JSONOutputSkip("displayName", "tradeCost")]
	public class ParameterData : GameData
	{
		public List<KVPData> parameters = new List<KVPData>();

		/// <summary>
		/// Returns null when no key matches.
		/// </summary>
		public string getValue(string name)
		{
			for (int i = 0; i < parameters.Count; i++)
			{
				if (parameters[i].key == name)
				{
					return parameters[i].value;
				}
			}

			return null;
		}

		/// <summary>
		/// Each pair is copied through KVPData.clone, so edits to the clone leave the source list
		/// untouched.
		/// </summary>
		public ParameterData clone()
		{
			ParameterData clone = new ParameterData();
			for (int i = 0; i < parameters.Count; i++)
			{
				clone.parameters.Add(parameters[i].clone());
			}
			return clone;
		}

		/// <summary>
		/// Updates only the first match; with no match a new pair is appended, so a key set only
		/// through here stays unique.
		/// </summary>
		public void setValue(string name, string newValue)
		{
			for (int i = 0; i < parameters.Count; i++)
			{
				if (parameters[i].key == name)
				{
					parameters[i].value = newValue;
					return;
				}
			}

			parameters.Add(new KVPData()
			{
				key = name,
				value = newValue
			});
		}

		/// <summary>
		/// A missing key counts as empty, so this returns true.
		/// </summary>
		public bool IsNullOrEmpty(string name)
		{
			for (int i = 0; i < parameters.Count; i++)
			{
				if (parameters[i].key == name)
				{
					return string.IsNullOrEmpty(parameters[i].value);
				}
			}
			return true;
		}

	}
}
