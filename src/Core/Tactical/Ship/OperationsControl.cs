/*
 * Acts as the central component of a tactical ship: it creates and links the ship's subsystems,
 * runs them once per frame, and handles building, destroying and saving the ship. init must run
 * first; it builds the AI, formation, hangar, bank and jump controllers. createFromStock then
 * attaches the stock record, assembles parts, measures bounds and creates the hull and abilities.
 * Start calls createFromNothing when no stock was supplied. After that, Update drives each
 * subsystem's update, stretches the box collider to match movement, and switches engine glow. Save
 * data is gathered from and returned to the same subsystems, with cross-references stored as
 * reference-name strings.
 */
using UnityEngine;
using System.Collections.Generic;
using JALNERO;
using JALNERO.Export.UnitPrefab;
using JALNERO.Core.Supervisor;
using JALNERO.Core;
using JALNERO.Core.Common;
using JALNERO.Core.Data;
using JALNERO.Core.Data.Ship;
using static JALNERO.Core.Data.GameState.ShipStateData;
using JALNERO.Core.GameState;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Starmap;
using JALNERO.Core.Database;
using JALNERO.Core.Tactical;
using JALNERO.Core.Tactical.Ship;
using JALNERO.Core.Tactical.Drops;
using JALNERO.Core.Tactical.Weapons;
using JALNERO.Core.Tactical.Ship.AI;
using JALNERO.Core.Tactical.Ship.AI.Pathing;
using JALNERO.Core.Tactical.Ship.Movement;
using JALNERO.Core.Tactical.Ship.Formations;
using JALNERO.Core.Tactical.TacticalAI;
using JALNERO.Core.DFScript;
using JALNERO.Core.DFScript.Missions;

namespace JALNERO.Core.Tactical.Ship
{
	/// <summary>
	/// Many subsystems here are plain objects created in init or createFromStock rather than
	/// components, so most public members are only usable after both have run.
	/// </summary>
	public class OperationsControl : MonoBehaviour, IHighlightable, IExplodes, IHasHull, IGameState<ShipTacticalStateData>
	{
		public AnimationOverrides animationOverrides;
		public bool animationOverridesActive = false; //Set this to true to stop rigidbody operation and run off animation, use animationOverride to selectively allow animation or behaviours

		/// <summary>
		/// Holds each collider's original layer while raycasts are switched off, so
		/// affectedByRaycast(true) can put it back.
		/// </summary>
		Dictionary<Collider, int> layerCache = new Dictionary<Collider, int>(); 

		public UnitPrefabInfo unitPrefabInfo;

		public UnitSettings unitSettings;
		/// <summary>
		/// True only when init found a UnitSettings component; each read of unitSettings is guarded
		/// by this flag.
		/// </summary>
		bool unitSettingsLoaded = false;
		/// <summary>
		/// Remembers a demo request made before the stock record exists; Start passes it to
		/// createFromNothing.
		/// </summary>
		bool setAsDemoItemWhenCreated;
		SupervisorService supervisor;

		public Match match;
		Camera viewedFrom = null;
		/// <summary>
		/// Filled lazily by getAllColliders and cleared when a destroyed collider is found, so the
		/// next call re-queries the children.
		/// </summary>
		Collider[] colliderCache;
		[HideInInspector]
		public Vector3 extents = Vector3.zero;
		[HideInInspector]
		public Vector3 bounds = Vector3.zero;
		[HideInInspector]
		public int detectionRange = 2000;
		List<AIControl.SubsystemPriorities> CarrierAIAttackSubsystem = new List<AIControl.SubsystemPriorities>();

		public Assembler assembler;
		public HullFireController hullFireController;

		public WormholeTraffic wormholeTraffic;

		public MissionInfo missionInfo;

		public FlightCharacteristicsCache flightCharacteristicsCache;
		[HideInInspector]
		public WeaponCollisionCheck weaponCollisionCheck;
		[HideInInspector]
		public GunneryControl gunneryControl;

		public Hull hull;
		public ShaderController surface;

		public Mining mining;

		public Hangar hangar;
		public SurfaceDock surfaceDock;
		public Marines marines;

		public Bank bank;

		public ShipControl shipControl;

		public AIControl aiControl;
		public JumpController jumpController;
		public AbilityController abilityController;

		public FormationNode formationNode;

		[HideInInspector]
		public List<Vector3> discardedCells = new List<Vector3>();
		[HideInInspector]
		public TargetPoint[] targetPoints;
		[HideInInspector]
		public float movementPositionBlur;

		[HideInInspector]
		public float radius;
		Vector3 center;
		BoxCollider boxCollider;
		/// <summary>
		/// Original size and centre of the first child box collider, captured in init so Update can
		/// stretch the collider and later restore it.
		/// </summary>
		Vector3 boxColliderSize;
		Vector3 boxColliderPosition;

		/// <summary>
		/// Together with highlightState, lets highlightOn skip redrawing an outline that already
		/// has the requested colour.
		/// </summary>
		Color lastOutlineColor = Color.white;

		[HideInInspector]
		public Renderer r;
		[HideInInspector]
		public Mesh mesh;
		[HideInInspector]
		public GameObject meshGO;
		[HideInInspector]
		public Transform[] extentMarkers;

		[HideInInspector]
		public ShipData shipData;
		[HideInInspector]
		public Transform myTransform;
		[HideInInspector]
		public bool createdFromSavedGame = false; //Set in SaveLoad when generating the object, checked during start to suppress default behaviours that overwrite saved behaviour
		[HideInInspector]
		public AutoDestruct ad;

		Renderer[] rList;
		[HideInInspector]
		public Billboard[] engineBillboards;

		public DatabaseShip databaseShip;
		public IFF iff;
		public IShipWeaponController[] turretControllers;
		private bool highlightState = false;
		[HideInInspector]
		public bool preDestroyComplete = false;

		//This is set if the ship arrives through a jump gate, stored here in case the player hovers over another jump gate on the way and it displays data for that jump gate
		[HideInInspector]
		public OperationsControl launchedFrom;

		public SelectionGroup selectionGroup;

		public StarSystem arrivedFrom;
		[HideInInspector]
		public StarSystem jumpsTo;

		/// <summary>
		/// Gathers each subsystem's save data into one record. Ships and star systems are saved by
		/// reference name, and an empty string stands for none, which importStateData reads back
		/// the same way. Weapon collision data is written only when that component exists.
		/// </summary>
		public ShipTacticalStateData exportStateData()
		{
			var sd = new ShipTacticalStateData();
			sd.hangarStateData = hangar.exportStateData();
			sd.formationNodeStateData = formationNode.exportStateData();
			sd.shipControlStateData = shipControl.exportStateData();
			sd.hullStateData = hull.exportStateData();
			sd.surfaceDockStateData = surfaceDock.exportStateData();
			sd.marinesStateData = marines.exportStateData();
			sd.bankStateData = bank.exportStateData();
			sd.aiStateData = aiControl.exportStateData();
			sd.jumpControllerStateData = jumpController.exportStateData();
			if (weaponCollisionCheck != null) 
				sd.weaponCollisionCheckStateData = weaponCollisionCheck.exportStateData();
			sd.preDestroyComplete = preDestroyComplete;
			sd.launchedFrom = (launchedFrom != null ? launchedFrom.databaseShip.shipStock.refName : "");
			sd.arrivedFrom = (arrivedFrom != null ? arrivedFrom.refName : "");
			sd.isInDisplayMode = _isInDisplayMode;
			sd.jumpsTo = (jumpsTo != null ? jumpsTo.refName : "");

			sd.damageLogItemData = databaseShip.shipStock.damageLog.exportStateData();

			return sd;
		}
		/// <summary>
		/// Feeds a saved record back into the subsystems. hull is created in createFromStock, so
		/// this must run after it. References are resolved through the stock lookup and the match's
		/// star map, so those ships and systems must already be loaded.
		/// </summary>
		public void importStateData(ShipTacticalStateData stsd)
		{
			hangar.importStateData(stsd.hangarStateData);
			formationNode.importStateData(stsd.formationNodeStateData);
			shipControl.importStateData(stsd.shipControlStateData);
			hull.importStateData(stsd.hullStateData);
			surfaceDock.importStateData(stsd.surfaceDockStateData);
			marines.importStateData(stsd.marinesStateData);
			bank.importStateData(stsd.bankStateData);
			aiControl.importStateData(stsd.aiStateData);
			jumpController.importStateData(stsd.jumpControllerStateData);
			if (stsd.weaponCollisionCheckStateData != null)
			{
				if (weaponCollisionCheck != null)
					weaponCollisionCheck.importStateData(stsd.weaponCollisionCheckStateData);
			}
			preDestroyComplete = stsd.preDestroyComplete;
			// A non-empty name is resolved to that stock item's live OperationsControl through its
			// ops link.
			launchedFrom = (stsd.launchedFrom != "" ? ShipStock.findByRefName(stsd.launchedFrom).ops : null);
			arrivedFrom = (stsd.arrivedFrom != "" ? match.state.starMap.findByRefName(stsd.arrivedFrom) : null);
			// Goes through setDisplayMode rather than the field so turrets are switched off or on
			// to match the saved mode.
			setDisplayMode(stsd.isInDisplayMode);
			jumpsTo = (stsd.jumpsTo != "" ? match.state.starMap.findByRefName(stsd.jumpsTo) : null);

			databaseShip.shipStock.damageLog.importStateData(stsd.damageLogItemData);
		}

		/// <summary>
		/// Switches the ship to animation-driven behaviour. A component passed in is used only when
		/// none is assigned yet; otherwise a new AnimationOverrides is added. An Animator is added
		/// if missing.
		/// </summary>
		public void activateAnimationOverride(AnimationOverrides existingComponent = null)
		{
			if (animationOverrides == null)
			{
				if (existingComponent != null)
					animationOverrides = existingComponent;
				else
					animationOverrides = gameObject.AddComponent<AnimationOverrides>();
				
				//Add an animator in case it's not there already - does nothing otherwise
				if (gameObject.GetComponent<Animator>() == null)
				    gameObject.AddComponent<Animator>();
			}
			setRigidbodyActive(false);
			animationOverridesActive = true;
		}
		/// <summary>
		/// Undoes activateAnimationOverride. The component stays attached, so a later activation
		/// reuses it.
		/// </summary>
		public void deactivateAnimationOverride()
		{
			setRigidbodyActive(true);
			animationOverridesActive = false;
		}

		#region UnitData methods
		public void setRigidbodyActive(bool active)
		{
			var rListRigidBody = gameObject.GetComponentsInChildren<Rigidbody>();
			for (int i = 0; i < rListRigidBody.Length; i++)
			{
			}
		}
		#endregion

		#region SettingsLoad
		/// <summary>
		/// Returns false when the prefab has no UnitSettings component.
		/// </summary>
		public bool hasDebugOutput()
		{
			if (!unitSettingsLoaded)
				return false;

			return unitSettings.debugOutput;
		}
		#endregion

		#region AttackRangeChecks
		/// <summary>
		/// With a ShipData whose flight mode has an entry in the per-type weapon range table, that
		/// entry is returned; otherwise the AI metrics' overall minimum weapons range.
		/// </summary>
		public float getMinWeaponsRange(ShipData sd = null)
		{
			float subRange;
			if (sd != null && aiControl.metrics.weaponRangeByType.TryGetValue(sd.flightMode, out subRange))
				return subRange;
			else
				return aiControl.metrics.minWeaponsRange;
		}
		/// <summary>
		/// Looks up the per-type standoff range for the given ShipData's flight mode, falling back
		/// to the metrics' minimum weapons range when there is no ShipData or no entry.
		/// </summary>
		public float getStandoffWeaponsRange(ShipData sd = null)
		{
			float subRange;
			if (sd != null && aiControl.metrics.standoffWeaponRangeByType.TryGetValue(sd.flightMode, out subRange))
				return subRange;
			else
				return aiControl.metrics.minWeaponsRange;
		}
		/// <summary>
		/// With a ShipData whose flight mode is in the standoff range table, that entry is
		/// returned; otherwise the metrics' overall maximum weapons range.
		/// </summary>
		public float getMaxWeaponsRange(ShipData sd = null)
		{
			float subRange;
			if (sd != null && aiControl.metrics.standoffWeaponRangeByType.TryGetValue(sd.flightMode, out subRange))
				return subRange;
			else
				return aiControl.metrics.maxWeaponsRange;
		}
		public float getMaxEngagementRange()
		{
			return aiControl.metrics.maxEngagementRange;
		}
		/// <summary>
		/// Turns the stock item's passive acquisition setting into a distance. WeaponsRange calls
		/// getMaxWeaponsRange without a ShipData, so it yields the metrics' maximum. Unrecognised
		/// values fall through to unlimited.
		/// </summary>
		public float getTargetAcquisitionRange()
		{
			switch (databaseShip.shipStock.passiveTargetAcquisitionRange)
			{
				case PassiveTargetAcquisitionRange.Unlimited:
					return Mathf.Infinity; 
				case PassiveTargetAcquisitionRange.WeaponsRange:
					return getMaxWeaponsRange(); 
				case PassiveTargetAcquisitionRange.Custom:
					return databaseShip.shipStock.passiveTargetAcquisitionRangeCustomValue;
				default:
					return Mathf.Infinity;
			}
		}
		#endregion

		#region Status

		/// <summary>
		/// Before createFromStock has run there is no stock record, so the flag is stored and
		/// applied in Start. Turning demo on also forces display mode; turning it off leaves
		/// display mode as it is.
		/// </summary>
		public void setDemoItem(bool status)
		{
			if (databaseShip != null)
			{
				databaseShip.shipStock.setDemoItem(status);
				hangar.setDemoItems(status);
			}
			else
				setAsDemoItemWhenCreated = status;

			if (status)
				setDisplayMode(true);
		}

		bool _isInDisplayMode = false;
		/// <summary>
		/// Turrets are toggled only when the mode actually changes, so repeated calls with the same
		/// value do nothing.
		/// </summary>
		public void setDisplayMode(bool status)
		{
			if (status != _isInDisplayMode)
			{
				_isInDisplayMode	= status;
				if (_isInDisplayMode)
					deactivateTurrets();
				else
					activateTurrets();
			}
		}

		public bool isInDisplayMode()
		{
			return _isInDisplayMode;
		}

		public bool isDemoItem()
		{
			return databaseShip.shipStock.isDemoItem();
		}
		/// <summary>
		/// Re-queries child weapon controllers on each call instead of using turretControllers, so
		/// controllers added later are included.
		/// </summary>
		public void deactivateTurrets()
		{
			var turretList = gameObject.GetComponentsInChildren<IShipWeaponController>();
			foreach (var turret in turretList)
			{
				turret.setOn(false);
			}
		}
		public void activateTurrets()
		{
			var turretList = gameObject.GetComponentsInChildren<IShipWeaponController>();
			foreach (var turret in turretList)
			{
				turret.setOn(true);
			}
		}

		/// <summary>
		/// Each turret's hull takes a hit of twice its maximum, which is enough to destroy it even
		/// if the hull is not full.
		/// </summary>
		public void destroyTurrets()
		{
			var turretList = gameObject.GetComponentsInChildren<TurretController>();
			for (int i = 0; i < turretList.Length; i++)
			{
				turretList[i].getHullObject().takeHit(turretList[i].getHullObject().getMaxHull() * 2.0f, new Modifier(), turretList[i].transform.position, null);
			}
		}	

		#endregion

		#region Highlighting
		/// <summary>
		/// Skips the shader call when the outline is already on with the same colour, so it is
		/// cheap to call every frame.
		/// </summary>
		public void highlightOn(Color c)
		{
			if (!highlightState || lastOutlineColor != c)
			{
				surface.outline(c);
				lastOutlineColor = c;
				highlightState = true;
			}
		}
		/// <summary>
		/// Always reapplies the pulse, unlike highlightOn; lastOutlineColor records only the first
		/// colour.
		/// </summary>
		public void highlightOnPulse(Color c, Color c2, float rate)
		{
			surface.outlinePulse(c,c2,rate);
			lastOutlineColor = c;
			highlightState = true;
		}
		public void highlightOff()
		{
			surface.normal();
			highlightState = false;
		}
		public bool isHighlighted()
		{
			return highlightState;
		}
		#endregion 

		#region Properties

		//This doesn't quite cater for starbases - but will cater for drydocks on those which is close enough
		public bool isCarrier()
		{
			// Any dock point counts, so ships with drydocks are treated as carriers as well.
			return hangar.dockPoints.Count > 0;
		}
		public bool isDockable() {
			// Only ships with the fighter flight mode can dock.
			return shipData.flightMode == FlightModes.Fighter;
		}

		/// <summary>
		/// Falls back to Camera.main on first use and passes it to every billboard through
		/// setCamera.
		/// </summary>
		public Camera getCamera()
		{
			if (viewedFrom == null)
			{
				setCamera(Camera.main);
			}
			return viewedFrom;
		}
		/// <summary>
		/// Every child billboard is pointed at the new camera so engine glows and similar sprites
		/// face it.
		/// </summary>
		public void setCamera(Camera c)
		{
			viewedFrom = c;
			var billboards = gameObject.GetComponentsInChildren<Billboard>();
			foreach (var bb in billboards)
			{
				bb.setCamera(c);
			}
		}
		#endregion

		#region Initialisation
		/// <summary>
		/// Reads UnitSettings first so the animation-override and faction-override options apply
		/// before the subsystems are built. The ShipData is looked up by prefab name. hull,
		/// hullFireController and abilityController are not created here but in createFromStock. In
		/// dumb mode the box collider is not captured and no extent markers are made.
		/// </summary>
		public void init(UnitPrefabInfo unitPrefabInfo, bool dumbMode = false)
		{
			this.unitPrefabInfo = unitPrefabInfo;
			
			unitSettings = gameObject.GetComponent<UnitSettings>();
			if (unitSettings != null)
			{
				unitSettingsLoaded = true;
			}

            if (unitSettingsLoaded && unitSettings.startWithAnimationOverrides)
            {
                activateAnimationOverride(unitSettings.getAnimationOverridesObject());
            }

			myTransform = transform;
			// The supervisor's match supplies the game state that the assembler, marines and stock
			// lookups depend on.
			supervisor = Service<SupervisorService>.GetInstance();
			match = supervisor.match;

			shipData = GameDataGlobal.find<ShipData>(unitPrefabInfo.prefabName);

			assembler = new Assembler(this, match.state);
			flightCharacteristicsCache = new FlightCharacteristicsCache(shipData);
			shipControl = new ShipControl(this);
			targetPoints = gameObject.GetComponentsInChildren<TargetPoint>();
			aiControl = new AIControl(this, Service<SupervisorService>.GetInstance().events);

			iff = new IFF(this);

			// The inspector faction is applied straight after IFF is created, so it is in place
			// before anything else reads the faction.
			if (unitSettingsLoaded && unitSettings.useInspectorFaction)
			{
				Debug.LogWarning("Using inspector faction id for " + unitPrefabInfo.prefabName);
				iff.setFaction(unitSettings.overrideFactionId, true, false, false);
			}

			surface = new ShaderController(unitPrefabInfo.shipModel, this);
			formationNode = new FormationNode(this);
			formationNode.init();
			hangar = new Hangar(this);
			surfaceDock = new SurfaceDock(this);
			marines = new Marines(this, match.state.factionStates.factionDataCollection);
			mining = new Mining(this);
			bank = new Bank(this);
			jumpController = new JumpController(this);

			aiControl.setToIdle();

			// Only jump gates get wormhole traffic handling; Update checks for null before using
			// it.
			if (shipData.isJumpGate)
				wormholeTraffic = new WormholeTraffic(this);
			

			// Gunnery is added as a component on every init and given this controller as its
			// owner.
			gunneryControl = gameObject.AddComponent<GunneryControl>();
			gunneryControl.ops = this;
			weaponCollisionCheck = gameObject.GetComponent<WeaponCollisionCheck>();

			// Keeps the largest extents magnitude across child meshes. Example: extents (3,4,0)
			// give radius 5. The renderer on that same mesh becomes r, which Update uses for the
			// bounds centre.
			radius = 0;
			var meshFilters = gameObject.GetComponentsInChildren<MeshFilter>();
			foreach (var filter in meshFilters)
			{
				if (filter.sharedMesh != null)
				{
					if (filter.sharedMesh.bounds.extents.magnitude > radius)
					{
						radius = filter.sharedMesh.bounds.extents.magnitude;

						var renderer = filter.GetComponent<Renderer>();
						if (renderer != null)
						{
							r = renderer;
						}
					}
				}
			}

			if (!dumbMode)
			{
				var boxColliders = gameObject.GetComponentsInChildren<BoxCollider>();
				if (boxColliders.Length > 0)
				{
					boxCollider = boxColliders[0];
					boxColliderSize = boxCollider.size;
					boxColliderPosition = boxCollider.center;
				}
			}

			if (!dumbMode)
			{
				extentMarkers = new Transform[8];
				for (int i = 0; i < 8; i++)
				{
					var o = new GameObject("Extent marker");
					extentMarkers[i] = o.transform;
					extentMarkers[i].position = myTransform.position;
					extentMarkers[i].rotation = myTransform.rotation;
					extentMarkers[i].parent = myTransform;
				}
			}
			else
			{
				// An empty array lets updateBounds run its marker loop safely without making any
				// markers.
				extentMarkers = new Transform[0];
			}
		}

		/// <summary>
		/// Picks the largest child mesh by bounds volume for explode and meshGO, and builds an
		/// axis-aligned box around all meshes. For each mesh and axis it takes bounds size, plus
		/// twice the mesh's distance from the root, plus the bounds centre, and keeps the biggest
		/// value. Example: size x 4, offset 1, centre 0 gives 4 + 2 + 0 = 6.
		/// </summary>
		public void updateBounds()
		{
			Mesh largestMesh = null;

			var meshes = gameObject.GetComponentsInChildren<MeshFilter>();

			float biggestX = 0;
			float biggestY = 0;
			float biggestZ = 0;

			Vector3 ex = Vector3.zero;

			foreach (var meshFilter in meshes)
			{
				//loop through all the meshes retrieved before, if the mesh is larger than our current
				//biggest mesh, assign largestMesh as this mesh
				if ((largestMesh != null) && (meshFilter.sharedMesh != null)
				    && (meshFilter.sharedMesh.bounds.size.x
				        * meshFilter.sharedMesh.bounds.size.y
				        * meshFilter.sharedMesh.bounds.size.z >
				        largestMesh.bounds.size.x * largestMesh.bounds.size.y * largestMesh.bounds.size.z))
				{
					largestMesh = meshFilter.sharedMesh;
					meshGO = meshFilter.gameObject;
				}
				else
				{
					//assign the first mesh
					if (!largestMesh && meshFilter.sharedMesh != null)
					{
						largestMesh = meshFilter.sharedMesh;
						meshGO = meshFilter.gameObject;
					}
				}

				if (meshFilter.sharedMesh != null)
				{
					ex = new Vector3(
						meshFilter.sharedMesh.bounds.size.x + Mathf.Abs(meshFilter.transform.position.x - myTransform.position.x) * 2 + meshFilter.sharedMesh.bounds.center.x,
						meshFilter.sharedMesh.bounds.size.y + Mathf.Abs(meshFilter.transform.position.y - myTransform.position.y) * 2 + meshFilter.sharedMesh.bounds.center.y,
						meshFilter.sharedMesh.bounds.size.z + Mathf.Abs(meshFilter.transform.position.z - myTransform.position.z) * 2 + meshFilter.sharedMesh.bounds.center.z);
					if (biggestX < ex.x)
						biggestX = ex.x;
					if (biggestY < ex.y)
						biggestY = ex.y;
					if (biggestZ < ex.z)
						biggestZ = ex.z;
				}
			}

			// The ship model's own mesh centre is added to each axis, and the pathfinding box
			// collider is then centred on that mesh and sized to the totals.
			MeshFilter mf = null;
			if (unitPrefabInfo.shipModel != null)
			{
				mf = unitPrefabInfo.shipModel.GetComponent<MeshFilter>();
				if (mf != null)
				{
					biggestX += mf.sharedMesh.bounds.center.x;
					biggestY += mf.sharedMesh.bounds.center.y;
					biggestZ += mf.sharedMesh.bounds.center.z;
				}
			}

			BoxCollider bc = null;
			if (unitPrefabInfo.pathfindingCollider != null && mf != null)
			{
				bc = unitPrefabInfo.pathfindingCollider.GetComponent<BoxCollider>();
				if (bc != null)
				{
					bc.center = mf.sharedMesh.bounds.center;
					bc.size = new Vector3(biggestX, biggestY, biggestZ);
				}
			}

			// extents is half of the full box size in bounds; the marker positions below are taken
			// from it.
			extents = new Vector3(biggestX / 2, biggestY / 2, biggestZ / 2);
			bounds = new Vector3(biggestX, biggestY, biggestZ);

			// Places the eight markers at the box corners in local space. Indices 0 to 3 sit at
			// minus z and 4 to 7 at plus z; even indices take plus x; indices 0, 1, 4 and 5 take
			// plus y.
			for (int i = 0; i < extentMarkers.Length; i++)
			{
				Vector3 mod = Vector3.zero;
				switch (i)
				{
					case 0:
						mod.x += extents.x;
						mod.y += extents.y;
						mod.z -= extents.z;
						break;
					case 1:
						mod.x -= extents.x;
						mod.y += extents.y;
						mod.z -= extents.z;
						break;
					case 2:
						mod.x += extents.x;
						mod.y -= extents.y;
						mod.z -= extents.z;
						break;
					case 3:
						mod.x -= extents.x;
						mod.y -= extents.y;
						mod.z -= extents.z;
						break;
					case 4:
						mod.x += extents.x;
						mod.y += extents.y;
						mod.z += extents.z;
						break;
					case 5:
						mod.x -= extents.x;
						mod.y += extents.y;
						mod.z += extents.z;
						break;
					case 6:
						mod.x += extents.x;
						mod.y -= extents.y;
						mod.z += extents.z;
						break;
					case 7:
						mod.x -= extents.x;
						mod.y -= extents.y;
						mod.z += extents.z;
						break;
				}
				extentMarkers[i].localPosition = mod;
			}

			mesh = largestMesh;
		}


		public void fixedPartInit()
		{
			foreach (var part in gameObject.GetComponentsInChildren<IFixedPart>())
			{
				part.initialiseFixedPart();
			}
		}
		/// <summary>
		/// Caches the child weapon controllers. createFromStock and ammoExhausted read this array,
		/// and this method is the only place in the class that fills it.
		/// </summary>
		public void turretListInit()
		{
			turretControllers = gameObject.GetComponentsInChildren<IShipWeaponController>();
		}
		/// <summary>
		/// A ship with no weapon controllers is never exhausted. Otherwise it is exhausted only
		/// when every non-null controller has an empty magazine and cannot reload; one controller
		/// with ammo or reload permission makes it false.
		/// </summary>
		public bool ammoExhausted()
		{
			bool exhausted = true;
			if (turretControllers.Length > 0)
			{
				for (int i = 0; i < turretControllers.Length; i++)
				{
					if (turretControllers[i] != null)
					{
						if (turretControllers[i].getGunner().leftInMagazine > 0 || turretControllers[i].getGunner().reloadAllowed)
						{
							exhausted = false;
						}
					} 
				}
			}
			else
			{
				exhausted = false;
			}

			return exhausted;
		}
		/// <summary>
		/// Returns the target point nearest the given position, keeping the first one on a tie.
		/// With no target points it falls back to the ship model.
		/// </summary>
		public GameObject GetClosestTargetPoint(Vector3 toPosition)
		{
			if (targetPoints.Length > 0)
			{
				float dist2 = 0;
				float dist = 0;
				TargetPoint closest = null;

				for (int i = 0; i < targetPoints.Length; i++)
				{
					// take first x as the closest
					if (closest == null)
					{
						closest = targetPoints[i];
						dist = Vector3.Distance (targetPoints[i].transform.position, toPosition);
						continue;
					}
					
					// now compare the distances and return which one is the smallest
					dist2 = Vector3.Distance(targetPoints[i].transform.position, toPosition);
					if (dist2 < dist) 
					{
						dist = dist2;
						closest = targetPoints[i];
					}
				}
				return closest.gameObject;
			} 
			else
			{
				return unitPrefabInfo.shipModel;
			} 
		}

		#endregion

		/// <summary>
		/// A ship placed without a stock record builds its own here, using the remembered demo
		/// flag. Flight characteristics are then refreshed with the full assembled data before the
		/// mission info, movement blur and hangar setup that depend on them.
		/// </summary>
		public void Start()
		{
			if (databaseShip == null)
			{
				createFromNothing(false, setAsDemoItemWhenCreated);
			}

			flightCharacteristicsCache.updateWithFullInfo(this);

			missionInfo = new MissionInfo(this);

			movementPositionBlur = flightCharacteristicsCache.getMovementInertia() / 4;

			hangar.init();

			// IManualStart components are started last, after the ship is fully built.
			foreach (var manualComponent in gameObject.GetComponentsInChildren<IManualStart>())
			{
				manualComponent.manualStart();
			}
		}

		/// <summary>
		/// Collects the distinct AI subsystem priorities of the fighters this carrier has launched,
		/// without duplicates.
		/// </summary>
		public void carrierFighterModes()
		{
			List<AIControl.SubsystemPriorities> l = new List<AIControl.SubsystemPriorities>();
			 
			foreach (OperationsControl o in hangar.hangarGroupLaunched)
			{
				if (!l.Contains(o.aiControl.AISubsystemPriority))
				{
					l.Add(o.aiControl.AISubsystemPriority);
				}
			}
			CarrierAIAttackSubsystem = l;
		}
		 
		#region DebugDraw  
		/// <summary>
		/// Draws the sphere and box using the pathfinding collider's bounds when it exists, and the
		/// computed bounds otherwise. After that come the flow boxes under consideration and the
		/// flow, movement and target vectors, each drawn at ten times scale.
		/// </summary>
		public void OnDrawGizmosSelected()
		{
			if (r != null)
			{
				if (unitPrefabInfo.pathfindingCollider != null)
				{
					center = unitPrefabInfo.pathfindingCollider.bounds.center;
					

					Gizmos.color = Color.white;
					Gizmos.DrawWireSphere(center, radius);

					Gizmos.color = Color.red;
					Gizmos.DrawWireCube(center, unitPrefabInfo.pathfindingCollider.bounds.size);
				}
				else
				{
					center = r.bounds.center;

					Gizmos.color = Color.white;
					Gizmos.DrawWireSphere(center, radius);

					Gizmos.color = Color.red;
					Gizmos.DrawWireCube(center, bounds);
				}
				
			}

			for (int i = 0; i < aiControl.pather.flowBoxShortlist.Count; i++)
			{
				DebugDisplay.DrawBoxCollider(Color.cyan, aiControl.pather.flowBoxShortlist[i].flowBoxCollider, 0.3f);
			}

			Gizmos.color = Color.cyan;
			Gizmos.DrawRay(transform.position, shipControl.currentFlow * 10);

			Gizmos.color = Color.yellow;
			Gizmos.DrawRay(transform.position, shipControl.movementRateVector * 10);

			Gizmos.color = Color.green;
			Gizmos.DrawRay(transform.position, shipControl.targetMotionVector * 10);
		}
		#endregion

		#region Update
		/// <summary>
		/// Runs the per-frame order: bounds centre, weapon collision check, movement, then each
		/// subsystem, then syncing the stock position, collider stretch and engine glow.
		/// </summary>
		void Update() {
			if (r != null)
			{
				center = r.bounds.center;
			} 
			else
			{
				center = myTransform.position;
			}

			if (weaponCollisionCheck)
			{
				// Checks slightly past the distance moved last frame, adding a 10 percent margin.
				weaponCollisionCheck.check(shipControl.lastDistanceMoved * 1.1f);
			}

			// Movement is skipped only when an override is active and it claims movement.
			if (!animationOverridesActive || !animationOverrides.animationOverrideMovement)
			{
				shipControl.ManualUpdate();
			}

			bank.update();
			hangar.update();
			marines.update();
			mining.update();
			jumpController.update();

			surface.update();
			hull.update();
			hullFireController.update();
			
			databaseShip.shipStock.GetSystems().tacticalUpdate();

			abilityController.update();


			if (unitPrefabInfo.pathfindingDestinationCollider != null)
				unitPrefabInfo.pathfindingDestinationCollider.transform.position = aiControl.getDestinationPoint();

			// Keeps the stock record's position and rotation in step with the scene object.
			databaseShip.shipStock.setPosition(myTransform.position, myTransform.rotation);

			if (wormholeTraffic != null)
				wormholeTraffic.update();
			
			// A ship that moved further last frame than its box collider is deep has the collider
			// lengthened along z by three times the excess. Example: depth 10 and a move of 14
			// give pad 4 and depth 22. Otherwise the original size is restored.
			if (boxCollider)
			{
				if (shipControl.lastDistanceMoved > boxColliderSize.z)
				{
					var pad = shipControl.lastDistanceMoved - (boxColliderSize.z);

					boxCollider.size = boxColliderSize + new Vector3(0, 0, pad * 3);
				} else {
					if (boxColliderSize != boxCollider.size)
						boxCollider.size = boxColliderSize;
				}
			}
			

			surface.updateDisintegrate(ad);
			updateEngines();
		}

		/// <summary>
		/// Under animation override the override's engine flag decides. Otherwise engines glow when
		/// normalised helm speed is at least 0.4 and the marker angle is under 140 degrees.
		/// Non-fighters also stay dark while surface-docked.
		/// </summary>
		public void updateEngines()
		{
			if (animationOverridesActive)
			{
				if (animationOverrides.engines)
				{
					enginesOn();
				}
				else
				{
					enginesOff();
				}
			}
			else
			{
				if (shipData.flightMode == FlightModes.Fighter) //Very basic for engines, but makes larger ships stutter go
				{
					if (aiControl.state.GetMoveAction() == MoveActions.Formation)
					{
						// A fighter following another ship's formation may also light its engines
						// when close to target (within four radii) and nearly stopped (below 0.2),
						// as long as the formation owner is moving at half speed or more.
						if (!formationNode.isAssignedToOwnForAll())
						{
							Formation lowestAssignment = formationNode.getLowestFormationAssignment();
							if ((aiControl.metrics.distanceToTarget < radius * 4 && shipControl.getHelmSpeedNormalised() < 0.2f && lowestAssignment.GetOwner().shipControl.getHelmSpeedNormalised() >= 0.5f)
								|| shipControl.getHelmSpeedNormalised() >= 0.4f)
							{
								if (shipControl.angleToMarker < 140f)
								{
									enginesOn();
								}
								else
								{
									enginesOff();
								}	
							}
							else
							{
								enginesOff();
							}
						}
						else
						{
							if (shipControl.getHelmSpeedNormalised() >= 0.4f && shipControl.angleToMarker < 140f)
							{
								enginesOn();
							}
							else
							{
								enginesOff();
							}		
						}
					}
					else
					{
						if (shipControl.getHelmSpeedNormalised() >= 0.4f && shipControl.angleToMarker < 140f)
						{
							enginesOn();
						}
						else
						{
							enginesOff();
						}
					}
				}
				else
				{
					if (shipControl.getHelmSpeedNormalised() >= 0.4f && shipControl.angleToMarker < 140f && aiControl.state.GetMoveAction() != MoveActions.DockedSurface)
					{
						enginesOn();
					}
					else
					{
						enginesOff();
					}	
				}
			}
		}
		#endregion

		/// <summary>
		/// Converts used ops to stock
		/// </summary>
		public void convertToStock()
		{
			//Called at jump - sets the prefab as eligible for hyperspacing on save game
			if (databaseShip.shipStock != null)
			{
				// The stock item is moved to hyperspace status and its pending jump cleared before
				// listeners hear the ship has left.
				databaseShip.shipStock.setStatus(StockItemStatus.Hyperspace);
				databaseShip.shipStock.jumpQueued = false;
			}

			Service<SupervisorService>.GetInstance().events.FireShipLeave(this);
		}

		/// <summary>
		/// Builds operations control from nothing - used for QuickInit, mainly, as the Unity editor adds a script and expects it to take care of it's own business
		/// </summary>
		public void createFromNothing(bool dontAssemble = false, bool asDemoItem = false)
		{
			ShipStock ss = null;
			
			bool useInspector = false;

			if (unitSettingsLoaded)
			{
				if (unitSettings.loadoutMode == UnitSettings.LoadoutMode.UseInspector || unitSettings.loadoutMode == UnitSettings.LoadoutMode.UseInspectorAsOverlay)
				{
					useInspector = true;

					if (unitSettings.loadoutMode == UnitSettings.LoadoutMode.UseInspector)
						ss = new ShipStock(unitPrefabInfo.prefabName, iff.getFaction(), match.state.getTacticalSystem(), match.state, "", asDemoItem);
					else if (unitSettings.loadoutMode == UnitSettings.LoadoutMode.UseInspectorAsOverlay)
						ss = new ShipStock(match.state.loadoutManager.GetDefaultLoadout(shipData.getPrefabName(), iff.getFaction()), iff.getFaction(), match.state.getTacticalSystem(), match.state, "", asDemoItem);

					// Each named module or turret goes into the first suitable port found; empty
					// names, unknown data and items with no free port are skipped.
					for (int m = 0; m < unitSettings.modules.Length; m++)
					{
						if (unitSettings.modules[m] != "")
						{
							var moduleData = GameDataGlobal.find<ModuleData>(unitSettings.modules[m]);
							var modulePorts = ss.getSuitablePorts(moduleData, false);
							if (moduleData != null && modulePorts.Count > 0)
							{
								var moduleStock = new ModuleStock(moduleData.prefabName, iff.getFaction(), match.state);
								ss.attachItem(moduleStock, modulePorts[0]);
							}
						}
					}

					for (int t = 0; t < unitSettings.turrets.Length; t++)
					{
						if (unitSettings.turrets[t] != "")
						{
							var turretData = GameDataGlobal.find<TurretData>(unitSettings.turrets[t]);
							var turretPorts = ss.getSuitablePorts(turretData, false);
							if (turretData != null && turretPorts.Count > 0)
							{
								var turretStock = new TurretStock(turretData.prefabName, iff.getFaction(), match.state);
								ss.attachItem(turretStock, turretPorts[0]);
							}
						}
					}
				}
			}

			if (!useInspector)
			{
				var sd = GameDataGlobal.find<ShipData>(unitPrefabInfo.prefabName);
				ss = new ShipStock(match.state.loadoutManager.GetDefaultLoadout(sd.getPrefabName(), iff.getFaction()), iff.getFaction(), match.state.getTacticalSystem(), match.state, "", asDemoItem);

				LoadoutData lod = match.state.loadoutManager.GetDefaultLoadout(sd.getPrefabName(), iff.getFaction());
				if (sd.weightClass == WeightClass.Cruiser)
				{
					for (int g = 0; g < lod.shipPresetData.turrets.Count; g ++)
					{
						Debug.Log(lod.shipPresetData.turrets[g].getTurretData().getPrefabName());
					}
				}
			}

			if (unitSettingsLoaded && unitSettings.useInspectorXp)
			{
				ss.SetXp(unitSettings.startingXp);
			}

			if (unitSettingsLoaded)
				ss.hangarLaunchMode = unitSettings.hangarLaunchMode;

			// Linking both ways lets other code reach this controller from the stock item, as
			// importStateData does through ops.
			ss.createdGameObject = gameObject;
			ss.ops = this;

			createFromStock(ss, dontAssemble);
		}

		/// <summary>
		/// Builds operations control from database loadout
		/// </summary>
		/// <param name="item"></param>
		public void createFromStock(ShipStock item, bool dontAssemble = false)
		{
			databaseShip = new DatabaseShip(item);

			iff.setFaction(item.getFaction(), true, false, false);

			if (!dontAssemble)
			{
				assembler.assemble(item, false);
			}

			updateBounds();
			aiControl.pather.flowProvider = new FlowProvider(this);
			gameObject.AddComponent<FlowHandler>().init(this);

			unitPrefabInfo.prefabName = item.getPrefabName();
			hull = new Hull(this, databaseShip.shipStock, gameObject, this);

			hullFireController = new HullFireController(this);
			databaseShip.shipStock.GetSystems().updateModuleList();
			abilityController = new AbilityController(this);

			if (isDemoItem())
			{ 
				setDemoItem(true);
				hangar.setDemoItems(true);
			}

			// If any turret's data defaults to hold fire, the whole ship is set to hold fire.
			for (int weaponControllerCounter = 0; weaponControllerCounter < turretControllers.Length; weaponControllerCounter++)
			{
				if (turretControllers[weaponControllerCounter].getTurretData().holdFireDefault)
				{
					databaseShip.shipStock.setWeaponBehaviour(WeaponBehaviours.HoldFire);
				}
			}
		}

		#region Pathfinding
		/// <summary>
		/// Duplicate routed vectors from the starting point, tests the radius, and adds all new paths to scratchpad. Selects closest viable path to target, adds new origin to path and calls again until after the final waypoint.
		/// </summary>
		/// <param name="from">Starting position</param>
		/// <param name="finalTarget">End position after all pathing is complete</param>
		public Vector3 findBestDirection(Vector3 from, Vector3 finalTarget)
		{
			var v = PathCell.getSurroundingVectors();
			Dictionary<Vector3, int> directionWithDistance = new Dictionary<Vector3, int>();

			for (int i = 0; i < v.Count; i++)
			{
				RaycastHit hit;
				if (!Physics.SphereCast(from, radius, v[i], out hit, radius * 3))
				{
					
					if (!discardedCells.Contains(from + v[i] * (radius * 2)))
					{
						directionWithDistance.Add(v[i], Mathf.RoundToInt(Vector3.Distance(from + (radius * v[i] * 2), finalTarget)));
						discardedCells.Add(from + v[i] * (radius * 2));
					}		
				}
			}

			int nearestDist = -1;
			Vector3 nearestVect = Vector3.zero;

			// When exactly eight directions were recorded, the zero vector is returned without
			// choosing among them.
			if (directionWithDistance.Count == 8)
			{
				return nearestVect;
			}

			foreach (KeyValuePair<Vector3, int> entry in directionWithDistance)
			{
			    if (nearestDist == -1 || entry.Value < nearestDist)
				{
					nearestDist = entry.Value;
					nearestVect = entry.Key;
				}
			}

			return nearestVect;
		}

		private void clearPathfindingList()
		{
			discardedCells.Clear();
		}
		#endregion
		/// <summary>
		/// Draws the AI path as a chain of red rays from the ship through each waypoint in order.
		/// </summary>
		private void OnDrawGizmos()
		{
			if (aiControl.pather != null)
			{
				Gizmos.color = Color.red;

				for (int i = 0; i < aiControl.pather.waypoints.Count; i++)
				{
					if (i == 0)
					{
						Gizmos.DrawRay(myTransform.position, aiControl.pather.waypoints[i].getPosition() - myTransform.position);
					} else {
						Gizmos.DrawRay(aiControl.pather.waypoints[i-1].getPosition(), aiControl.pather.waypoints[i].getPosition() - aiControl.pather.waypoints[i-1].getPosition());

					}

				}
			}
		}
		#region Battle checks
		/// <summary>
		/// Clears the target of every child weapon controller, found fresh on each call.
		/// </summary>
		public void clearTurretTargets()
		{
			if (gameObject != null)
			{ 
				var vc = gameObject.GetComponentsInChildren<IShipWeaponController>();
				foreach (var vci in vc)
				{
					vci.clearTarget();
				}
			}
		}
		#endregion

		#region Clear Actions		
		/// <summary>
		/// Preps this ship for destruction
		/// </summary>
		public void removeFromSquadrons()
		{
			if (databaseShip.shipStock != null)
			{
				if (databaseShip.shipStock.squadron != null)
				{
					if (!databaseShip.shipStock.squadron.isDocked())
					{
						databaseShip.shipStock.squadron.removeShip(databaseShip.shipStock);
					}
				}
			}
		}
		/// <summary>
		/// Removes this ship from the game.
		/// </summary>
		public void preDestroy(bool removeFromStock = false)
		{
			if (removeFromStock)
			{
				assembler.destroyStock();
			}
	
			removeFromSquadrons();
			Squadron.deactivateDockedSquadrons(this);

			if (removeFromStock)
			{
				Service<SupervisorService>.GetInstance().events.FireShipDestroyed(this);
			}

			hangar.ClearLaunchQueue();

			preDestroyComplete = true;
		}

		/// <summary>
		/// Makes sure pre-destruction has run with stock removal, then stops hull fires, detaches
		/// the ship from selection, formations, AI and hangars, and spawns its drop box.
		/// </summary>
		public void doDestroy()
		{
			if (!preDestroyComplete)
			{
				preDestroy(true);
			}

			hullFireController.destroy();
			leaveGameArea();
			Service<ItemDropBoxSpawn>.GetInstance().spawn(this);
		}
	
		void OnDestroy()
		{
			surface.destroy();
		}

		#endregion

		#region Perspective Functions

		//Checks if the Vector3 is visible to the camera, we use the x and y viewport parameters to check if it's within the view, and
		//the z field to check if it's behind the camera
		//Gets the visibility of the ship
		public bool amVisibleOnCamera(Camera camera)
		{
			Vector3 viewPortLocation = camera.WorldToViewportPoint(myTransform.position);
			if ((viewPortLocation.x > 0) && (viewPortLocation.y > 0) && (viewPortLocation.x < 1) && (viewPortLocation.y < 1) && (viewPortLocation.z > 0))
			{
				return true;
			}
			else return false;
		}

		//Gets the selection rectangle of this ships visual projection in the world, rather than it's selection and hit data
		public Rect getSelectionRectangle(GameObject mainCamera)
		{
			Vector2 screenPos = Camera.main.WorldToScreenPoint(myTransform.position);
			float r = Mathf.Max(32 - Vector2.Distance(myTransform.position, Camera.main.gameObject.transform.position) / 6,10);
			return new Rect(screenPos.x - r, Screen.height - (screenPos.y + r), r * 2, r * 2);
		}

		/// <summary>
		/// Tests the renderer's world bounds against the camera frustum, so it can return true for
		/// a renderer hidden behind other geometry.
		/// </summary>
		public bool IsRenderedFrom(Renderer renderer, Camera camera)
		{
			var planes = GeometryUtility.CalculateFrustumPlanes(camera);
			return GeometryUtility.TestPlanesAABB(planes, renderer.bounds);
		}
		#endregion
		
		/// <summary>
		/// When the ship leaves for docking it stays in its carrier's hangar groups. Fighters this
		/// ship launched lose their launchedFrom link and the launched list is emptied.
		/// </summary>
		public void leaveGameArea(bool forDocking = false)
		{
			if (databaseShip.shipStock.squadron != null)
			{
				ShipSelection.deselectSquadron(databaseShip.shipStock.squadron);
			}

			formationNode.unregister();
			
			aiControl.reset();
			iff.destroy();

			if (launchedFrom != null && !forDocking)
				launchedFrom.hangar.removeFromHangarGroups(this);

			if (hangar.hangarGroupLaunched.Count > 0)
			{
				for (int i = 0; i < hangar.hangarGroupLaunched.Count; i++)
				{
					hangar.hangarGroupLaunched[i].launchedFrom = null;
				}
				hangar.hangarGroupLaunched.Clear();
			}
		}

		public bool hasSubExplosions() {
			return databaseShip.shipData.subExplosions;
		}

		public bool hasDisintegrate() {
			return databaseShip.shipData.disintegrateExplosion;
		}

		/// <summary>
		/// A sub-explosion spawns one effect at a random mesh vertex and returns. Otherwise the
		/// count is 1 percent of the vertices, capped at 240. Example: 1000 vertices give 10; 30000
		/// give percent 0.8 and so 240. With no mesh, the single origin point rounds to zero extra
		/// explosions.
		/// </summary>
		public void explode(bool subExplosion = false)
		{
			var pool = Service<ObjectPool>.GetInstance(); 

			List<Vector3> meshVectorsCache = new List<Vector3>();

			if (mesh)
			{
				meshVectorsCache.AddRange(mesh.vertices);
			}
			else
			{
				meshVectorsCache.Add(new Vector3(0,0,0));
			}

			int maxExplosion = 240; // maximum additional explosions
			float percent = 1;
			if (meshVectorsCache.Count * (percent/100) > maxExplosion)
			{
				percent = (float)maxExplosion / (float)meshVectorsCache.Count * 100;
			}

			int explosionCount = Mathf.RoundToInt(meshVectorsCache.Count * (percent / 100));

			if (subExplosion)
			{
				Vector3 explodeVect = meshVectorsCache[UnityEngine.Random.Range(0, meshVectorsCache.Count)];
				// The integer form of Random.Range returns 0 to 99, so each effect is picked about
				// half the time.
				float subExpl = UnityEngine.Random.Range(0, 100);
				if (subExpl < 50f)
					pool.get("Prefabs/Explosions/Ship Explode", myTransform.TransformPoint(explodeVect), myTransform.rotation);
				else if (subExpl < 100f)
					pool.get("Prefabs/Explosions/Subsystem Explode", myTransform.TransformPoint(explodeVect), myTransform.rotation);
				return;
			}
			TacticalSceneService tss = Service<TacticalSceneService>.GetInstance();
			if (databaseShip.shipData.explodeType == ShipData.ExplodeTypes.Capital)
			{
				// Vertices are drawn without replacement, so no point explodes twice.
				var vList = new List<Vector3>();
				for (int i = 0; i < explosionCount; i++)
				{
					var index = UnityEngine.Random.Range(0, meshVectorsCache.Count);
					vList.Add(meshVectorsCache[index]);
					meshVectorsCache.RemoveAt(index);
				}

				var start = UnityEngine.Time.time;
				var rot = myTransform.rotation;
				for (int i = 0; i < vList.Count; i++)
				{
					// Disintegrating ships have their blasts staggered over a random delay of up
					// to half the shipExplosionOverlap game variable. Other ships explode at every
					// point at once.
					if (hasDisintegrate())
					{
						tss.delayedSpawner.add(start + UnityEngine.Random.Range(0, Service<SupervisorService>.GetInstance().gameVars.getFloat("shipExplosionOverlap") * 0.5f),
											"Prefabs/Explosions/Ship Explode No Sound", transform.TransformPoint(vList[i]), rot);
					} else
						pool.get("Prefabs/Explosions/Ship Explode No Sound", myTransform.TransformPoint(vList[i]), rot);

				}
				pool.get("Prefabs/Explosions/Ship Explode Center", myTransform.position, rot);

				if (databaseShip.shipData.blastRadius > 0.1f)
				{
					pool = Service<ObjectPool>.GetInstance();
					pool.get ("Prefabs/MiscFX/BlastRadius", myTransform.position, myTransform.rotation).GetComponent<BlastRadius>().init(databaseShip.shipData, databaseShip.shipData.blastRadiusModifier, databaseShip.shipStock);
				}
			}
			else if (databaseShip.shipData.explodeType == ShipData.ExplodeTypes.Small)
			{
				float subExpl = UnityEngine.Random.Range(0, 100);
				if (subExpl < 50f)
					pool.get("Prefabs/Explosions/Ship Explode", myTransform.position, myTransform.rotation);
				else if (subExpl < 100f)
					pool.get("Prefabs/Explosions/Subsystem Explode", myTransform.position, myTransform.rotation);
			}
		}

		/// <summary>
		/// Re-queries the child renderers on each call and stores them in rList.
		/// </summary>
		public Renderer[] getRendererList(bool refresh = false)
		{
			rList = gameObject.GetComponentsInChildren<Renderer>();
			return rList;
		}

		#region Orders
		/// <summary>
		/// Only an idle ship with no active goal is moved. It gets a new position order ahead of
		/// it, 1.1 times the combined radii plus one unit along local forward. Example: radii 20
		/// and 10 give a local z of 34.
		/// </summary>
		public void clearSpawnPoint(GameObject spawnPoint, float radius)
		{
			if (aiControl.isIdle() && !aiControl.HasActiveGoal())
			{
				var id = new List<OperationsControl>();
				id.Add(this);
	
				Orders.givePositionOrders(id, myTransform.TransformPoint(Vector3.forward + new Vector3(0, 0, (radius + this.radius) * 1.1f)), Vector3.zero, Orders.QueueMethod.New, false);
			}
		}

		#endregion

		#region Graphical distributed method callbacks

		/// <summary>
		/// Turn on visible engines
		/// </summary>
		public void enginesOn()
		{
			// Sets the target alpha only, so the billboards fade rather than switch; flicker
			// effects get the same target.
			for (int j = 0; j < engineBillboards.Length; j++)
			{
				engineBillboards[j].alphaTarget = 1.0f;
				if (engineBillboards[j].flicker != null)
				{
					engineBillboards[j].flicker.sharedAlphaTarget = 1.0f;
				}
			}
		}

		public void enginesOff()
		{
			for (int j = 0; j < engineBillboards.Length; j++)
			{
				engineBillboards[j].alphaTarget = 0.0f;
				if (engineBillboards[j].flicker != null)
				{
					engineBillboards[j].flicker.sharedAlphaTarget = 0.0f;
				}
			}
		}

		#endregion

		#region Collision functions
		/// <summary>
		/// Stops the colliders of this ship from colliding with each other
		/// </summary>
		public void stopInternalCollision()
		{
			// Every pair of colliders under the root is ignored in both orders, so cost grows with
			// the square of the collider count.
			var colliders = myTransform.root.GetComponentsInChildren<Collider>();
			for (int i = 0; i < colliders.Length; i++)
			{
				for (int j = 0; j < colliders.Length; j++)
				{
					if (colliders[j] != colliders[i])
					Physics.IgnoreCollision(colliders[j], colliders[i]);
				}
			}
		}

		/// <summary>
		/// Layer 2 is Unity's built-in Ignore Raycast layer. Turning raycasts off saves each
		/// collider's layer before moving it there. Turning them on restores only colliders still
		/// on layer 2, and any collider with no saved entry goes to layer 0. A destroyed collider
		/// clears colliderCache.
		/// </summary>
		public void affectedByRaycast(bool affected)
		{
			var cl = getAllColliders();
			bool hasNull = false;

			if (affected)
			{
				int layer = 0;
				foreach (var collider in cl)
				{
	
						if (collider != null)
						{
							var colliderObject = collider.gameObject;
							
							if (colliderObject.layer == 2)
							{
								layerCache.TryGetValue(collider, out layer);
								colliderObject.layer = layer;
							}
						}
						else
							hasNull = true;
					
				}
			}
			else
			{
				layerCache.Clear();
				foreach (var collider in cl)
				{
					if (collider != null)
					{
						var colliderObject = collider.gameObject;
						layerCache.Add(collider, colliderObject.layer);
						colliderObject.layer = 2; // Ignore raycast.
					}
					else
						hasNull = true;
					
				}
			}

			if (hasNull)
				colliderCache = null;
			
		}

		/// <summary>
		/// A null or empty cache is refilled from the children; otherwise the same array is
		/// returned.
		/// </summary>
		public Collider[] getAllColliders()
		{
			if (colliderCache == null || colliderCache.Length == 0)
				colliderCache = gameObject.GetComponentsInChildren<Collider>();
			return colliderCache;
		}

		public Hull getHullObject()
		{
			return hull;
		}

		/// <summary>
		/// Covers every collider pair between the two ships. Passing false turns those collisions
		/// back on.
		/// </summary>
		public void ignoreCollisionsWith(OperationsControl otherShip, bool ignore = true)
		{
			var objectList = getAllColliders();
			var otherObjectList = otherShip.getAllColliders();
			for (int i = 0; i < objectList.Length; i ++)
			{
				for (int j = 0; j < otherObjectList.Length; j ++)
				{
					Physics.IgnoreCollision(objectList[i], otherObjectList[j], ignore);
				}
			}
		}
		#endregion
	}
}
