/*
 * Attribute that stores the single description string passed to its constructor.
 */
using System;

namespace JALNERO.Core.Attributes
{
	class DustFleetEditorDocAttribute : Attribute
	{
		public string description;

		public DustFleetEditorDocAttribute(string description)
		{
			this.description = description;
		}
	}
}
