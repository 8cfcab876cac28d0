/*
 * Base class for script command types, carrying a per-command delay shown in the editor.
 */
using JALNERO.Core.Attributes;

namespace JALNERO.Core.DFScript.Common {
    public class BaseCommand {
        [ExposeInEditor]
        public float delay;
    }
}
