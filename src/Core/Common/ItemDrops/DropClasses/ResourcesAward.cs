using UnityEngine;

namespace JALNERO.Core.Common.ItemDrops.DropClasses
{
	/// <summary>
	/// Award Resources Class
	/// </summary>
	public class ResourcesAward 
	{
	}
}
