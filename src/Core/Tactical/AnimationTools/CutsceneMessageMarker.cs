/*
 * Timeline marker raised as a notification that carries a message id string; its notification id
 * is always a default PropertyName.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline; 

using JALNERO.Core.Data;
 

namespace JALNERO.Core.Tactical.AnimationTools
{ 
    public class CutsceneMessageMarker : Marker, INotification
    {
        public PropertyName id { get { return new PropertyName(); } }
        public string messageId = "";  
    }

}
