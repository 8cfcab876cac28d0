/*
 * Marker attribute with no fields or arguments; only its presence matters.
 */
using System;

namespace JALNERO.Core.Attributes
{
    class CampaignCommandRequiresManagerAttribute : Attribute
    {
        public CampaignCommandRequiresManagerAttribute()
        {
        }
    }
}
