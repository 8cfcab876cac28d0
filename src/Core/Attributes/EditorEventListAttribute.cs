/*
 * Public attribute with no members, so it carries no data beyond its presence.
 */
using System;
using UnityEngine.Serialization;

namespace JALNERO.Core.Attributes
{
    public class EditorEventListAttribute : Attribute
    {
    }
}
