/*
 * Holds a location in slot 0 and an accessibility flag in slot 1 for a command that controls
 * whether that location can be travelled to.
 */
using JALNERO.Core.Attributes;
using JALNERO.Core.DFScript.Common;
using JALNERO.Core.DFScript.Common.ProxyTypes;

namespace JALNERO.Core.DFScript.Campaigns.Commands
{
    [DustFleetEditorDoc("Set all ships at a location to specified faction")]
    [HideEditorFields("delay")]
    public class SetLocationAccessible : BaseCommand
    {
        [ExposeInEditor]
        [DustFleetEditorDoc("The hub to select.")]
        [MapsToParameter(0)]
        [ValidationIsRequiredField]
        [EditorFieldName("Hub")]
        public StarSystemAny location;

        /// <summary>
        /// Unlike the location, this bool is not marked required, so it keeps its default of false
        /// when left untouched.
        /// </summary>
        [ExposeInEditor]
        [DustFleetEditorDoc("Sets whether this location can be travelled to")]
        [MapsToParameter(1)]
        [EditorFieldName("Accessible")]
        public bool accessible;
    }
}
