/*
 * Declares an empty attribute type that holds no data and only marks the code elements it is
 * applied to.
 */
using System;

namespace Assets.Script.Fleet.Attributes
{
    public class IsUniqueConditionAttribute : Attribute
    {        
    }
}
