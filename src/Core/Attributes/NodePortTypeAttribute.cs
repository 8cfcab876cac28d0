/*
 * Attribute that records one DFScriptController.PortType value, supplied through its constructor
 * and kept in a public field.
 */
using JALNERO.Core.Data.DFScript;

namespace JALNERO.Core.Attributes
{
    internal class NodePortTypeAttribute : System.Attribute
    {
        public DFScriptController.PortType portType;

        public NodePortTypeAttribute(DFScriptController.PortType portType)
        {
            this.portType = portType;
        }
    }
}
