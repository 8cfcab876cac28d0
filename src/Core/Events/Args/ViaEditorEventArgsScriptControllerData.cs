/*
 * Event payload carrying a script controller and one command data entry of its nested type.
 */
using JALNERO.Core.Data.DFScript;

namespace JALNERO.Core.Events.Args
{
    public class ViaEditorEventArgsScriptControllerData : System.EventArgs
    {
        public DFScriptController scriptController { get; set; }
        public DFScriptController.CommandData commandData { get; set; }
    }
}
