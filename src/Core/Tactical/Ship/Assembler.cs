using System.Collections.Generic;
using JALNERO.Core.Database;
using JALNERO.Core.GameState.Stock;
using JALNERO.Export;
using JALNERO.Export.UnitPrefab;
using UnityEngine;

namespace JALNERO.Core.Tactical.Ship
{
    /// <summary>
    /// Builds a ship's fitted parts from its stock. Each turret of the stock is instantiated from
    /// its prefab as a child of the port marker (ReplaceMe) with the turret's port number and
    /// initialised from its TurretStock; the markers stay, so the fitting screens can still find
    /// the ports. Assembly then refreshes what depends on the parts: the ship's weapon list and
    /// fixed parts, the engine billboards, the turret bias and the AI's weapon ranges. Modules have
    /// no scene object.
    /// </summary>
    public class Assembler
    {
        /// <summary>
        /// Per axis, the share of live turrets that sit on the positive side of the ship's origin
        /// (0.5 when there are none): y above 0.5 means most turrets point up, so the pathfinder
        /// prefers targets above.
        /// </summary>
        public Vector3 turretBias = new Vector3(0.5f, 0.5f, 0.5f);

        private OperationsControl ops;
        private JALNERO.Core.GameState.State state;
        private ShipStock stock;

        // Part objects built by this assembler, by port number.
        private Dictionary<int, GameObject> builtParts = new Dictionary<int, GameObject>();

        public Assembler(OperationsControl ops, JALNERO.Core.GameState.State state)
        {
            this.ops = ops;
            this.state = state;
        }

        /// <summary>
        /// Builds the parts of shipStock (or, with null, of the stock assembled last). Parts built
        /// earlier are removed first, unless keepExistingParts is set, in which case only ports
        /// without a built part are filled.
        /// </summary>
        public void assemble(ShipStock shipStock, bool keepExistingParts = false)
        {
            if (shipStock != null)
            {
                stock = shipStock;
            }
            else if (stock == null && ops.databaseShip != null)
            {
                stock = ops.databaseShip.shipStock;
            }

            if (stock == null)
            {
                Debug.LogWarning("Assembler: no stock to assemble " + ops.gameObject.name + " from");
                return;
            }

            // Parts name themselves after the ship's stock (TurretController.initialisePart), so
            // the ship must know its stock before they are built.
            if (ops.databaseShip == null)
            {
                ops.databaseShip = new DatabaseShip(stock);
            }

            if (!keepExistingParts)
            {
                clearParts();
            }

            ReplaceMe[] ports = getPorts();
            foreach (KeyValuePair<int, TurretStock> turret in stock.getAllAttached<TurretStock>())
            {
                GameObject existing;
                if (builtParts.TryGetValue(turret.Key, out existing) && existing != null)
                {
                    continue;
                }

                ReplaceMe port = findPort(ports, turret.Key, SubsystemTypes.Turret);
                if (port == null)
                {
                    Debug.LogWarning("Assembler: " + stock.getPrefabName() + " has no port " + turret.Key + " for " + turret.Value.getPrefabName());
                    continue;
                }

                buildPart(port, turret.Value);
            }

            finishAssembly();
        }

        /// <summary>
        /// Replaces what is shown at one port with the given item (just fitted to toShip).
        /// </summary>
        public void swapAttachable(ReplaceMe port, StockItemAttachable newItem, ShipStock toShip)
        {
            if (toShip != null)
            {
                stock = toShip;
            }

            if (port == null)
            {
                return;
            }

            removePart(port.portNumber);

            TurretStock turret = newItem as TurretStock;
            if (turret != null)
            {
                buildPart(port, turret);
            }

            finishAssembly();
        }

        /// <summary>
        /// Marks the ship's stock (and with it its fitted items) destroyed.
        /// </summary>
        public void destroyStock()
        {
            ShipStock toDestroy = stock;
            if (ops.databaseShip != null && ops.databaseShip.shipStock != null)
            {
                toDestroy = ops.databaseShip.shipStock;
            }

            if (toDestroy != null && !toDestroy.isDestroyed())
            {
                toDestroy.destroy();
            }
        }

        /// <summary>
        /// The ship's turrets that are still in the fight.
        /// </summary>
        public List<ITargettablePart> getTurrets()
        {
            List<ITargettablePart> result = new List<ITargettablePart>();
            TurretController[] turrets = ops.gameObject.GetComponentsInChildren<TurretController>();
            for (int i = 0; i < turrets.Length; i++)
            {
                if (turrets[i].hull != null && !turrets[i].hull.markedForDeath && turrets[i].hull.getHull() > 0f)
                {
                    result.Add(turrets[i]);
                }
            }
            return result;
        }

        /// <summary>
        /// Every part of the ship that can be targeted on its own: turrets, hangar and dock points.
        /// </summary>
        public ITargettablePart[] getTargettableParts()
        {
            return ops.gameObject.GetComponentsInChildren<ITargettablePart>();
        }

        /// <summary>
        /// The part with the given id (as made by the part's getId), or null.
        /// </summary>
        public ITargettablePart getTargettablePart(string id)
        {
            ITargettablePart[] parts = getTargettableParts();
            for (int i = 0; i < parts.Length; i++)
            {
                if (parts[i].getId() == id)
                {
                    return parts[i];
                }
            }
            return null;
        }

        private ReplaceMe[] getPorts()
        {
            List<ReplaceMe> result = new List<ReplaceMe>();
            ReplaceMe[] all = ops.gameObject.GetComponentsInChildren<ReplaceMe>(true);
            for (int i = 0; i < all.Length; i++)
            {
                // Markers inside a built part belong to that part, not to the hull.
                if (all[i].GetComponentInParent<TurretController>() == null)
                {
                    result.Add(all[i]);
                }
            }
            return result.ToArray();
        }

        private static ReplaceMe findPort(ReplaceMe[] ports, int portNumber, SubsystemTypes subsystemType)
        {
            ReplaceMe anyKind = null;
            for (int i = 0; i < ports.Length; i++)
            {
                if (ports[i].portNumber == portNumber)
                {
                    if (ports[i].subsystemType == subsystemType)
                    {
                        return ports[i];
                    }
                    if (anyKind == null)
                    {
                        anyKind = ports[i];
                    }
                }
            }
            return anyKind;
        }

        private void buildPart(ReplaceMe port, TurretStock turret)
        {
            UnityEngine.Object prefab = Resources.Load(turret.getPrefabName());
            if (prefab == null)
            {
                Debug.LogError("Assembler: no turret prefab at Resources path '" + turret.getPrefabName() + "'");
                return;
            }

            GameObject part = UnityEngine.Object.Instantiate(prefab, port.transform.position, port.transform.rotation) as GameObject;
            if (part == null)
            {
                return;
            }

            part.transform.SetParent(port.transform, true);
            part.transform.localPosition = Vector3.zero;
            part.transform.localRotation = Quaternion.identity;

            turret.createdGameObject = part;
            turret.setPosition(part.transform.position, part.transform.rotation);
            builtParts[turret.getAttachedShipPort() >= 0 ? turret.getAttachedShipPort() : port.portNumber] = part;

            TurretController controller = part.GetComponent<TurretController>();
            if (controller == null)
            {
                controller = part.GetComponentInChildren<TurretController>();
            }

            if (controller != null)
            {
                controller.initialisePart(turret);
            }
            else
            {
                Debug.LogWarning("Assembler: turret prefab '" + turret.getPrefabName() + "' has no TurretController");
            }
        }

        private void removePart(int portNumber)
        {
            GameObject part;
            if (builtParts.TryGetValue(portNumber, out part))
            {
                builtParts.Remove(portNumber);
                discard(part);
            }
        }

        private void clearParts()
        {
            foreach (KeyValuePair<int, GameObject> part in builtParts)
            {
                discard(part.Value);
            }
            builtParts.Clear();
        }

        private void discard(GameObject part)
        {
            if (part == null)
            {
                return;
            }

            // Destroy takes effect at the end of the frame; taking the part out of the hierarchy
            // now keeps it out of the lists rebuilt below.
            part.transform.SetParent(null);
            part.SetActive(false);
            UnityEngine.Object.Destroy(part);
        }

        private void finishAssembly()
        {
            ops.turretListInit();
            ops.fixedPartInit();
            initEngineBillboards();
            updateTurretBias();

            if (ops.aiControl != null && ops.aiControl.metrics != null)
            {
                ops.aiControl.metrics.calculateWeaponRange();
            }
        }

        /// <summary>
        /// One camera-facing billboard per engine point of the prefab, as a child of the point and
        /// set up from its EngineInfo, with a flicker when the prefab asks for one.
        /// </summary>
        private void initEngineBillboards()
        {
            List<Billboard> billboards = new List<Billboard>();
            UnitPrefabInfo upi = ops.unitPrefabInfo;

            if (upi != null && upi.engines != null)
            {
                for (int i = 0; i < upi.engines.Length; i++)
                {
                    EngineInfo engine = upi.engines[i];
                    if (engine == null)
                    {
                        continue;
                    }

                    Billboard billboard = engine.gameObject.GetComponentInChildren<Billboard>();
                    if (billboard == null)
                    {
                        GameObject billboardObject = new GameObject("Engine billboard");
                        billboardObject.transform.SetParent(engine.transform, false);
                        billboardObject.transform.localPosition = Vector3.zero;
                        billboardObject.transform.localRotation = Quaternion.identity;

                        billboard = billboardObject.AddComponent<Billboard>();
                        billboard.billboardInfo = engine.billboardInfo ?? new BillboardInfo();

                        if (upi.enableEngineFlicker)
                        {
                            Flicker flicker = billboardObject.AddComponent<Flicker>();
                            flicker.flickerInfo = upi.engineFlickerInfo ?? new FlickerInfo();
                            flicker.flickerValue = flicker.flickerInfo.flickerStart;
                            billboard.flicker = flicker;
                        }
                    }

                    billboards.Add(billboard);
                }
            }

            ops.engineBillboards = billboards.ToArray();
        }

        private void updateTurretBias()
        {
            List<ITargettablePart> turrets = getTurrets();
            if (turrets.Count == 0)
            {
                turretBias = new Vector3(0.5f, 0.5f, 0.5f);
                return;
            }

            Vector3 positive = Vector3.zero;
            for (int i = 0; i < turrets.Count; i++)
            {
                Vector3 local = ops.transform.InverseTransformPoint(turrets[i].getGameObject().transform.position);
                if (local.x > 0f) positive.x += 1f;
                if (local.y > 0f) positive.y += 1f;
                if (local.z > 0f) positive.z += 1f;
            }
            turretBias = positive / turrets.Count;
        }
    }
}
