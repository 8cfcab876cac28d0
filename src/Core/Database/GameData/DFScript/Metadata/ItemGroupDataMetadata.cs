/*
 * Holds an item group's display name, empty by default, marked for editor exposure as localized
 * text.
 */
using UnityEngine;
using UnityEngine.Localization.Metadata;
using UnityEngine.Localization.Tables;

using JALNERO.Core.Attributes;

namespace JALNERO.Core.Database.GameData.DFScript.Metadata {
	class ItemGroupDataMetadata {

		[ExposeInEditor, LocalizedTextField]
		public string displayName = "";
	}
}
