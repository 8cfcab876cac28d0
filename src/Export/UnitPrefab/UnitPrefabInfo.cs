/*
 * Ship prefab component that, on Awake, turns the prefab into a game unit by attaching and
 * initializing OperationsControl when a match exists. With no match loaded it instead strips
 * rigidbodies and audio sources and switches weapon controllers off, leaving only the visual
 * model.
 */
using JALNERO.Core;
using JALNERO.Core.DFScript;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Tactical.Ship;
using UnityEngine;

namespace JALNERO.Export.UnitPrefab
{
    public class UnitPrefabInfo : MonoBehaviour
    {
        public string prefabName = "";
        public GameObject shipModel;
        public GameObject bankPart;
        public GameObject turretFollower;

        public bool enableEngineFlicker = true;
        public FlickerInfo engineFlickerInfo = new FlickerInfo();
        public bool activate = true;
        public bool autoFlowbox = true;

        public Collider pathfindingCollider;
        public Collider pathfindingDestinationCollider;

        [Header("Update via 'populate' button")]
        public GameObject engineContainer;
        public EngineInfo[] engines;

        /// <summary>
        /// Only assigned when a match existed during Awake; getOps returns null otherwise.
        /// </summary>
        OperationsControl ops;

        void Awake()
        {
            if(Service<SupervisorService>.GetInstance().match != null)
            {
                ops = gameObject.AddComponent<OperationsControl>();
                // When activate is false, init is told the unit starts inactive.
                ops.init(this, !activate);

                if(!activate)
                {
                    ops.enabled = false;
                    // A disabled component does not get Unity's Start call, so Start is called
                    // directly to finish setup before the turrets are shut off.
                    ops.Start();
                    ops.deactivateTurrets();
                }
            } 
            else
            {
                var rigidbodies = gameObject.GetComponentsInChildren<Rigidbody>(true);

                foreach (var rb in rigidbodies)
                    Destroy(rb);

                var sources = gameObject.GetComponentsInChildren<AudioSource>(true);

                foreach (var s in sources)
                    Destroy(s);

                // Without includeInactive, only weapon controllers on active objects are found and
                // switched off.
                var weaponControllers = GetComponentsInChildren<IShipWeaponController>();

                foreach (var wc in weaponControllers)
                    wc.setOn(false);
            }            
        }

        public OperationsControl getOps()
        {
            return ops;
        }
    }
}
