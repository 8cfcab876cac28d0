/*
 * Carries no data or behaviour; it declares only a public parameterless constructor.
 */
using UnityEngine;

namespace JALNERO.Core.DFScript.Common.ProxyTypes {
    public class StarSystemAny {
        public StarSystemAny() {}
    }
}
