/*
 * Declares an empty Upgrade class in the drop classes namespace.
 */
using UnityEngine;

namespace JALNERO.Core.Common.ItemDrops.DropClasses
{
	public class Upgrade 
	{
	}
}
