/*
 * Holds a location in slot 0 and a visibility flag in slot 1 for a command that shows or hides
 * that location on the starmap.
 */
using JALNERO.Core.Attributes;
using JALNERO.Core.DFScript.Common;
using JALNERO.Core.DFScript.Common.ProxyTypes;
using UnityEngine;

namespace JALNERO.Core.DFScript.Campaigns.Commands
{
    [DustFleetEditorDoc("Set all ships at a location to specified faction")]
    [HideEditorFields("delay")]
    public class SetLocationVisible : BaseCommand
    {
        [ExposeInEditor]
        [DustFleetEditorDoc("The hub to select.")]
        [MapsToParameter(0)]
        [ValidationIsRequiredField]
        [EditorFieldName("Hub")]
        public StarSystemAny location;

        /// <summary>
        /// Not marked required, so a new instance starts with false, meaning the location is set to
        /// not visible unless changed.
        /// </summary>
        [ExposeInEditor]
        [DustFleetEditorDoc("Sets whether this location is visible on the starmap")]
        [MapsToParameter(1)]
        [EditorFieldName("Visible")]
        public bool visible;
    }
}
