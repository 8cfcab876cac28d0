/*
 * A button for one turret: init sets its localized name, stores td and shows the given status, and
 * a click writes the toggle's current on/off value back to ShipSelection for td.
 */
using JALNERO.Core.Data;
using JALNERO.UI.Widgets.Toggle;
using JALNERO.Core.Database.Localization;
using UnityEngine.EventSystems;
using JALNERO.Core;

namespace JALNERO.UI.Tactical.CommandPalette
{
	class WeaponButton : Button, IPointerClickHandler
	{
		public TurretData td;

		public void init(TurretData td, ShipSelection.ButtonStatus status)
		{
			this.nameText.text = Localize.GetText(td.getTranslationKey("displayName"), td.displayName);
			this.td = td;
			this.setStatus(status);
		}

		public void OnPointerClick(PointerEventData data)
		{
			ShipSelection.setTurretStatus(this.td, this.toggle.isOn);
		}
	}
}
