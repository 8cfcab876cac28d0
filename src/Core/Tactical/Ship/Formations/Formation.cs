/*
 * Keeps a group of ships led by an owner, gives each member a local slot offset for the chosen
 * shape, and turns those offsets into world positions and destinations. World positions use the
 * first ship's transform; destinations use the leader's goal target. Members are stored in slot
 * order in ships and also grouped by weight class. Adding or removing a ship clears the per-ship
 * slot cache, which RecalculateFormationLocalPositions rebuilds when GetFormationLocalPosition
 * next misses it. Lock-in checks, greedy slot reassignment, leader replacement through
 * FormationNode with hand-over of AI goal and action-team state, and save/load by ship refName
 * build on these slots.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JALNERO.Core.Tactical.Ship.AI;
using UnityEngine;
using Utility;
namespace JALNERO.Core.Tactical.Ship.Formations {
	[Serializable()]
	public class Formation {
		/// <summary>
		/// Order matters: a ship's index is its slot number in calculatePositionInFormation, and
		/// the first entry is both the reference transform for world positions and the ship
		/// shipLockedIn always accepts.
		/// </summary>
		public List<OperationsControl> ships = new List<OperationsControl>();
		/// <summary>
		/// Frame stamp for lockedInShips; GetLockedInShips rebuilds the list whenever this differs
		/// from Time.frameCount.
		/// </summary>
		private int lockedInShipsFromFrame;
		private List<OperationsControl> lockedInShips = new List<OperationsControl>();
		public OperationsControl owner;
		public FormationShapes shape;
		public FormationType formationType;
		public float shipSize;
		public Vector3 squadronExtents = Vector3.zero;
		public Vector3 formationCenter = Vector3.zero;
		/// <summary>
		/// One list per weight class present, in insertion order; the Line shape lays out one row
		/// per class from these lists.
		/// </summary>
		public Dictionary<WeightClass, List<OperationsControl>> shipsByWeight;
		/// <summary>
		/// calculatePositionInFormation only ever raises radius to the farthest slot distance it
		/// has computed; nothing in this class lowers it.
		/// </summary>
		public float squadronRadius, radius;
		/// <summary>
		/// Maximum member count per shape; shapes missing from this map report 0 through
		/// getFormationMaxCount.
		/// </summary>
		private static Dictionary<FormationShapes, int> formationSizes = new Dictionary<FormationShapes, int> { { FormationShapes.Claw, 13 }, { FormationShapes.Cross, 9 }, { FormationShapes.Delta, 5 }, { FormationShapes.Line, 10 }, { FormationShapes.Wall, 10 } };
		public bool collidersDirty;
		/// <summary>
		/// Throttles lockedIn: the full member scan runs only when this ticks, and between ticks
		/// the last result held in locked is returned.
		/// </summary>
		private Ticker lockCheck;
		private bool locked;
		/// <summary>
		/// Cache of each member's raw local slot offset, without the centre offset; it is cleared
		/// by clearCache and always rebuilt for all members at once.
		/// </summary>
		private Dictionary<OperationsControl, Vector3> positionsInFormation;
		private List<Collider> colliderCache = new List<Collider>();
		/// <summary>
		/// Weight classes in the order Enum.GetValues returns them; this order decides which row of
		/// the Line shape comes first.
		/// </summary>
		private List<WeightClass> weightClassValues;
		private bool dirty;
		/// <summary>
		/// One candidate assignment of ship index to destination slot, with their distance, used by
		/// the greedy matching in FigureOutBestPositions.
		/// </summary>
		public class PositionPair {
			public int shipIndex;
			public int destinationIndex;
			public float distance;
		}
		private List<PositionPair> positionPairs = new List<PositionPair>();
		private List<PositionPair> positionPairsCopy = new List<PositionPair>();
		/// <summary>
		/// Destination slot index mapped to the ship chosen for it during matching.
		/// </summary>
		private Dictionary<int, OperationsControl> shipsAndPositionIndexes = new Dictionary<int, OperationsControl>();
		private List<OperationsControl> shipsInPositionOrder = new List<OperationsControl>();
		private List<Vector3> temporaryDestinationPositions = new List<Vector3>();
		private List<Vector3> temporaryCurrentPositions = new List<Vector3>();
		private List<Vector3> temporaryCurrentPositionsLocal = new List<Vector3>();
		public Formation() {
			this.positionsInFormation = new Dictionary<OperationsControl, Vector3>();
			this.shipsByWeight = new Dictionary<WeightClass, List<OperationsControl>>();
			this.lockCheck = new Ticker(0.2f);
			this.weightClassValues = (from WeightClass wc in Enum.GetValues(typeof(WeightClass)) select wc).ToList();
		}
		public void SetAsDirty(bool newDirty) {
			this.dirty = newDirty;
		}
		public bool IsDirty() {
			return this.dirty;
		}
		/// <summary>
		/// Rebuilds the cache from every member's child colliders only when collidersDirty is set;
		/// otherwise it relies on the incremental updates in addShip and removeShip. Destroyed
		/// colliders compare equal to null in Unity, so they are stripped on every call. The
		/// internal list itself is returned, so callers share it.
		/// </summary>
		public List<Collider> getColliders() {
			if (this.collidersDirty == true) {
				this.colliderCache = new List<Collider>();
				for (int i = 0; i < this.ships.Count; i++) {
					this.colliderCache.AddRange(this.ships[i].gameObject.GetComponentsInChildren<Collider>());
				}
				this.collidersDirty = false;
			}
			this.colliderCache.RemoveAll(delegate (Collider item) {
				return item == null;
			});
			return this.colliderCache;
		}
		/// <summary>
		/// Only FormationType.Formation gets a non-zero centre, the average of all cached slot
		/// offsets; every other type uses zero, so the centre offset in GetFormationLocalPosition
		/// changes nothing for them.
		/// </summary>
		private void calculateFormationCenter() {
			if (this.ships.Count > 0 && this.formationType == FormationType.Formation) {
				var positions = new List<Vector3>(this.positionsInFormation.Values);
				this.formationCenter = VectorAverage.get(positions);
			} else {
				this.formationCenter = Vector3.zero;
			}
		}
		public Vector3 getFormationCenter() {
			return this.formationCenter;
		}
		/// <summary>
		/// The owner is added through addShip, so it lands at the end of ships; if ships was empty
		/// it becomes the first ship and slot 0.
		/// </summary>
		public void init(OperationsControl owner, FormationType formationType) {
			this.formationType = formationType;
			this.owner = owner;
			this.addShip(owner);
			this.register();
		}
		/// <summary>
		/// Distance of the last ship's slot from the origin plus the owner's data radius. Last()
		/// throws on an empty list, so at least one member is required; for squadrons the centre is
		/// zero, so the centre offset has no effect.
		/// </summary>
		private void calculateSquadronRadius() {
			if (this.formationType == FormationType.Squadron) {
				this.squadronRadius = Vector3.Distance(Vector3.zero, this.GetFormationLocalPosition(this.ships.Last(), true)) + this.owner.shipData.radius;
			}
		}
		/// <summary>
		/// Finds the largest absolute slot offset per axis, including the origin because min and
		/// max start at zero, pads it by the first ship's extents and doubles it into a full size.
		/// Example: x slots from -30 to 50 with extents.x 10 give max 50 and (50 + 10) * 2 = 120.
		/// </summary>
		private void calculateSquadronExtents() {
			if (this.formationType == FormationType.Squadron) {
				if (this.ships.Count > 0) {
					Vector3 minPos = Vector3.zero;
					Vector3 maxPos = Vector3.zero;
					for (int i = 0; i < this.ships.Count; i++) {
						minPos = Vector3.Min(minPos, this.GetFormationLocalPosition(this.ships[i], true));
						maxPos = Vector3.Max(maxPos, this.GetFormationLocalPosition(this.ships[i], true));
					}
					minPos = new Vector3(Mathf.Abs(minPos.x), Mathf.Abs(minPos.y), Mathf.Abs(minPos.z));
					maxPos = new Vector3(Mathf.Abs(maxPos.x), Mathf.Abs(maxPos.y), Mathf.Abs(maxPos.z));
					Vector3 maxDist = Vector3.Max(minPos, maxPos);
					this.squadronExtents = (maxDist + this.ships[0].extents) * 2.0f;
				}
			}
		}
		public Vector3 getSquadronExtents() {
			return this.squadronExtents;
		}
		/// <summary>
		/// Drops the cached slots and resets the frame stamp that GetLockedInShips compares
		/// against.
		/// </summary>
		private void clearCache() {
			if (this.positionsInFormation.Count > 0) {
				this.positionsInFormation.Clear();
			}
			this.lockedInShips.Clear();
			this.lockedInShipsFromFrame = 0;
		}
		/// <summary>
		/// True only when every member passed shipLockedIn at the last tick; one ship out of
		/// tolerance makes the whole formation unlocked.
		/// </summary>
		public bool lockedIn() {
			if (this.lockCheck.tick()) {
				this.locked = true;
				for (int i = 0; i < this.ships.Count; i++) {
					if (this.shipLockedIn(this.ships[i]) == false) {
						this.locked = false;
						break;
					}
				}
			}
			return this.locked;
		}
		/// <summary>
		/// The first ship is always locked in. Any other ship must be within min(40, 2.5 * radius)
		/// of its world slot: radius 10 allows 25, and radius 20 would allow 50 but is capped at
		/// 40.
		/// </summary>
		public bool shipLockedIn(OperationsControl ship) {
			if (ship != this.ships.First()) {
				if (Vector3.Distance(this.getWorldPositionInFormation(ship), ship.transform.position) > Mathf.Min(40f, ship.radius * 2.5f)) {
					return false;
				}
			}
			return true;
		}
		/// <summary>
		/// Recomputed at most once per frame and returned as the shared internal list.
		/// </summary>
		public List<OperationsControl> GetLockedInShips() {
			if (this.lockedInShipsFromFrame != Time.frameCount) {
				this.lockedInShips.Clear();
				for (int i = 0; i < this.ships.Count; i++) {
					if (this.shipLockedIn(this.ships[i])) {
						this.lockedInShips.Add(this.ships[i]);
					}
				}
				this.lockedInShipsFromFrame = Time.frameCount;
			}
			return this.lockedInShips;
		}
		public static int getFormationMaxCount(FormationShapes fs) {
			int size = 0;
			if (formationSizes.ContainsKey(fs)) {
				size = formationSizes[fs];
			}
			return size;
		}
		public void register() {
		}
		/// <summary>
		/// A formation of only its owner is simply dropped; larger ones are rebuilt without the
		/// owner.
		/// </summary>
		public void unRegister() {
			if (this.ships.Count > 1) {
				this.recreateWithNewLeader();
			}
		}
		/// <summary>
		/// Builds a new formation from every ship except the owner, with the same shape and type.
		/// FormationNode.putInFormation decides who leads it. The new leader then inherits the old
		/// owner's higher-level assignments and AI status. If the new leader's active job has an
		/// action team, a non-squadron team has its members replaced by the new formation's ships,
		/// with the new leader set and every member with a goal pointed at that team. For a
		/// squadron, the new leader joins the team and the old owner is removed from its own team.
		/// </summary>
		public void recreateWithNewLeader() {
			var shipCopy = new List<OperationsControl>();
			for (int i = 0; i < this.ships.Count; i++) {
				if (this.ships[i] != this.owner) {
					shipCopy.Add(this.ships[i]);
				}
			}
			Debug.Log("Request new formation of: " + shipCopy.Count);
			Formation newFormation = FormationNode.putInFormation(shipCopy, this.shape, this.formationType);
			if (newFormation != null) {
				if (newFormation.formationType == FormationType.Squadron) {
					// For squadrons the persistent stock record is updated as well, so the
					// squadron's saved leader is the new leader.
					newFormation.GetOwner().databaseShip.shipStock.squadron.leader = newFormation.GetOwner().databaseShip.shipStock;
				}
				Debug.Log("New formation has: " + newFormation.ships.Count);
				newFormation.owner.formationNode.inheritHigherFormationAssignmentsFrom(this.owner, this.formationType);
				newFormation.owner.aiControl.inheritStatus(this.owner, this.formationType);
				if (newFormation.owner.aiControl.HasActiveGoal() && newFormation.owner.aiControl.GetActiveGoal().activeJob.jobQueueItem.actionTeam != null) {
					if (this.formationType != FormationType.Squadron) {
						newFormation.owner.aiControl.GetActiveGoal().activeJob.jobQueueItem.actionTeam.members.Clear();
						newFormation.owner.aiControl.GetActiveGoal().activeJob.jobQueueItem.actionTeam.members.AddRange(newFormation.ships);
						newFormation.owner.aiControl.GetActiveGoal().activeJob.jobQueueItem.actionTeam.SetLeader(newFormation.owner);
						for (int i = 0; i < newFormation.ships.Count; i++) {
							if (newFormation.ships[i] != newFormation.owner && newFormation.ships[i].aiControl.HasActiveGoal()) {
								newFormation.ships[i].aiControl.GetActiveGoal().activeJob.jobQueueItem.actionTeam = newFormation.owner.aiControl.GetActiveGoal().activeJob.jobQueueItem.actionTeam;
							}
						}
					} else {
						newFormation.owner.aiControl.GetActiveGoal().activeJob.jobQueueItem.actionTeam.members.Add(newFormation.owner);
						this.owner.aiControl.GetActiveGoal().activeJob.jobQueueItem.actionTeam.members.Remove(this.owner);
					}
				}
			}
		}
		/// <summary>
		/// Puts the team leader first in the list handed to putInFormation. It is meant to be
		/// called on the formation owned by that leader; a mismatch is logged as an error but the
		/// method carries on. The leader's active job is then given this action team, and each
		/// other member with a goal shares it.
		/// </summary>
		public void CreateFormationForActionTeam(AI.ActionTeam at, OperationsControl inheritFrom) {
			Debug.Log("Creating new formation for action team");
			List<OperationsControl> opsCollection = at.members.ToList();
			opsCollection.Remove(at.getLeader());
			opsCollection.Insert(0, at.getLeader());
			if (opsCollection[0] != this.owner) {
				Debug.LogError("Should only call this function on the object that is going to be leading the formation");
			}
			Formation newFormation = FormationNode.putInFormation(opsCollection, this.shape, this.formationType);
			newFormation.owner.formationNode.inheritHigherFormationAssignmentsFrom(inheritFrom, this.formationType);
			newFormation.owner.aiControl.inheritStatus(inheritFrom, newFormation.formationType);
			if (newFormation.owner.aiControl.HasActiveGoal() && newFormation.owner.aiControl.GetActiveGoal().activeJob.jobQueueItem.actionTeam != null) {
				newFormation.owner.aiControl.GetActiveGoal().activeJob.jobQueueItem.actionTeam = at;
				for (int i = 0; i < newFormation.ships.Count; i++) {
					if (newFormation.ships[i] != newFormation.owner && newFormation.ships[i].aiControl.HasActiveGoal()) {
						newFormation.ships[i].aiControl.GetActiveGoal().activeJob.jobQueueItem.actionTeam = newFormation.owner.aiControl.GetActiveGoal().activeJob.jobQueueItem.actionTeam;
					}
				}
			}
		}
		/// <summary>
		/// Returns the first member, in slot order, whose prefab name matches, or null if none
		/// does.
		/// </summary>
		public OperationsControl getMemberOfType(JALNERO.Core.Data.Ship.ShipData shipData) {
			for (int i = 0; i < this.ships.Count; i++) {
				if (this.ships[i].shipData.prefabName == shipData.prefabName) {
					return this.ships[i];
				}
			}

			return null;
		}
		/// <summary>
		/// Returns the first member, in slot order, with the given weight class, or null if none
		/// has it.
		/// </summary>
		public OperationsControl getMemberOfWeightClass(WeightClass weightClass) {
			for (int i = 0; i < this.ships.Count; i++) {
				if (this.ships[i].shipData.weightClass == weightClass) {
					return this.ships[i];
				}
			}

			return null;
		}
		/// <summary>
		/// Gathers the members not in the action team into a new formation of the same shape and
		/// type. When that formation's leader is not this owner, it copies this owner's AI state so
		/// it keeps the same orders. Returns null when every member belongs to the team.
		/// </summary>
		public Formation ExtractUnusedActionTeamMembers(AI.ActionTeam at) {
			var leftovers = new List<OperationsControl>();
			for (int i = 0; i < this.ships.Count; i++) {
				if (at.contains(this.ships[i]) == false) {
					leftovers.Add(this.ships[i]);
				}
			}
			if (leftovers.Count > 0) {
				Formation newFormation = FormationNode.putInFormation(leftovers, this.shape, this.formationType);
				if (newFormation.owner != this.owner) {
					Debug.Log("Copying..." + this.owner.aiControl.state.GetMoveAction(), newFormation.owner);
					newFormation.owner.aiControl.state.CopyFrom(this.owner.aiControl.state);
				}
				return newFormation;
			}
			return null;
		}
		/// <summary>
		/// Order matters: the cache is cleared and slots and centre are recomputed before radius
		/// and extents, because both of those read the fresh slots.
		/// </summary>
		public void setShape(FormationShapes shape) {
			this.shape = shape;
			this.clearCache();
			RecalculateFormationLocalPositions();
			this.calculateSquadronRadius();
			this.calculateSquadronExtents();
		}
		public FormationShapes getShape() {
			return this.shape;
		}
		/// <summary>
		/// A duplicate is only logged and is still added. insertIndex -1, or any index past the
		/// last element, appends. The new ship's colliders go straight into the cache instead of
		/// marking it dirty, and shipSize is refreshed because the spacing depends on the largest
		/// member.
		/// </summary>
		public void addShip(OperationsControl newShip, int insertIndex = -1) {
			if (this.ships.Contains(newShip)) {
				Debug.Log("Adding ship twice", newShip);
			}

			if (insertIndex == -1 || insertIndex > this.ships.Count - 1) {
				this.ships.Add(newShip);
			} else {
				this.ships.Insert(insertIndex, newShip);
			}
			if (!this.shipsByWeight.ContainsKey(newShip.shipData.weightClass)) {
				this.shipsByWeight.Add(newShip.shipData.weightClass, new List<OperationsControl>());
			}
			this.shipsByWeight[newShip.shipData.weightClass].Add(newShip);
			this.shipSize = this.getSize();
			this.clearCache();
			this.colliderCache.AddRange(newShip.gameObject.GetComponentsInChildren<Collider>());
			this.SetAsDirty(true);
		}
		/// <summary>
		/// Expects the ship's weight class to have an entry in shipsByWeight, since the indexer is
		/// used directly; the ship's colliders are removed from the cache one by one.
		/// </summary>
		public void removeShip(OperationsControl ops) {
			this.ships.Remove(ops);
			this.shipsByWeight[ops.shipData.weightClass].Remove(ops);
			this.shipSize = this.getSize();
			this.clearCache();

			var colliders = ops.gameObject.GetComponentsInChildren<Collider>();
			for (int i = 0; i < colliders.Length; i++) {
				this.colliderCache.Remove(colliders[i]);
			}
			this.SetAsDirty(true);
		}
		/// <summary>
		/// Spacing unit for the index-based shapes. It is the largest of 3.5 * each member's data
		/// radius, 2.5 * squadronRadius of any member owning a squadron (Formation type), and the
		/// radius of any member's own Formation (GroupFormation type). Example: data radii 4 and 6
		/// give 21, but a member whose squadronRadius is 10 raises it to 25.
		/// </summary>
		public float getSize() {
			float size = 0.0f;
			float specialSizeScale = 3.5f;
			for (int i = 0; i < this.ships.Count; i++) {
				if (this.formationType == FormationType.Formation && ships[i].formationNode.isAssignedToOwn(FormationType.Squadron)) {
					if (size < ships[i].formationNode.getMyFormation(FormationType.Squadron).squadronRadius * 2.5f) {
						size = ships[i].formationNode.getMyFormation(FormationType.Squadron).squadronRadius * 2.5f;
					}
				}
				if (this.formationType == FormationType.GroupFormation && ships[i].formationNode.isAssignedToOwn(FormationType.Formation)) {
					if (size < ships[i].formationNode.getMyFormation(FormationType.Formation).radius) {
						size = ships[i].formationNode.getMyFormation(FormationType.Formation).radius;
					}
				}
				if (size < ships[i].shipData.radius * specialSizeScale) {
					size = ships[i].shipData.radius * specialSizeScale;
				}

			}
			return size;
		}
		public float getCount() {
			return this.ships.Count;
		}
		public List<GameObject> getGameObjects() {
			var ret = new List<GameObject>();
			for (int i = 0; i < this.ships.Count; i++) {
				ret.Add(this.ships[i].gameObject);
			}
			return ret;
		}
		public List<OperationsControl> getOpsMembers() {
			return new List<OperationsControl>(this.ships);
		}
		/// <summary>
		/// Reassigns ships to slots so each moves a short way. It takes the destinations for the
		/// current order, shifts them so their average matches the ships' current average, and
		/// scores every ship-slot pair. Sorted by distance, it takes the closest pair and discards
		/// all pairs sharing its ship or slot, repeating until none remain. Example: A-s1 2, B-s0
		/// 3, B-s1 4, A-s0 5 assign A to s1 and B to s0. Ships are then reordered by slot, so
		/// whoever took slot 0 becomes ships.First().
		/// </summary>
		public void FigureOutBestPositions() {
			this.temporaryDestinationPositions.Clear();
			this.temporaryCurrentPositionsLocal.Clear();
			this.temporaryCurrentPositions.Clear();
			this.RecalculateFormationLocalPositions();
			for (int i = 0; i < this.ships.Count; i++) {
				this.temporaryDestinationPositions.Add(this.getWorldDestinationInFormation(this.ships[i]));
				this.temporaryCurrentPositions.Add(this.ships[i].myTransform.position);
			}
			var currentAverage = VectorAverage.get(this.temporaryCurrentPositions);
			var desAverage = VectorAverage.get(this.temporaryDestinationPositions);
			for (var j = 0; j < this.ships.Count; j++) {
				// Subtracting the average offset keeps the destinations' shape but moves it onto
				// the ships, so the matching reflects formation layout rather than how far away
				// the target is.
				this.temporaryDestinationPositions[j] = this.temporaryDestinationPositions[j] - (desAverage - currentAverage);
			}
			this.positionPairs.Clear();
			for (int i = 0; i < this.ships.Count; i++) {
				for (int j = 0; j < this.temporaryDestinationPositions.Count; j++) {
					this.positionPairs.Add(new PositionPair() { shipIndex = i, destinationIndex = j, distance = Vector3.Distance(this.ships[i].transform.position, this.temporaryDestinationPositions[j]) });
				}
			}
			this.positionPairs = this.positionPairs.OrderBy(delegate (PositionPair x) { return x.distance; }).ToList();
			this.positionPairsCopy = new List<PositionPair>(this.positionPairs);
			this.shipsAndPositionIndexes.Clear();
			while (this.positionPairs.Count > 0) {
				var first = this.positionPairs[0];
				// Each slot index is added once, because every pair using that slot is removed in
				// the next step.
				this.shipsAndPositionIndexes.Add(first.destinationIndex, this.ships[first.shipIndex]);
				this.positionPairs.RemoveAll(delegate (PositionPair x) {
					return x.shipIndex == first.shipIndex || x.destinationIndex == first.destinationIndex;
				});
			}
			this.shipsInPositionOrder = this.shipsAndPositionIndexes.OrderBy(delegate (KeyValuePair<int, OperationsControl> x) { return x.Key; }).Select(delegate (KeyValuePair<int, OperationsControl> x) { return x.Value; }).ToList();
			this.ships.Clear();
			for (int i = 0; i < this.shipsInPositionOrder.Count; i++) {
				this.ships.Add(this.shipsInPositionOrder[i]);
			}
			this.clearCache();
			// Slots are rebuilt because each ship's index, and so its slot, has changed.
			this.RecalculateFormationLocalPositions();
		}
		/// <summary>
		/// Recomputes every member's slot in list order and then the centre, which averages those
		/// slots.
		/// </summary>
		public void RecalculateFormationLocalPositions() {
			this.positionsInFormation.Clear();
			for (int i = 0; i < this.ships.Count; i++) {
				this.positionsInFormation.Add(this.ships[i], this.calculatePositionInFormation(i));
			}
			this.calculateFormationCenter();
		}
		/// <summary>
		/// Scratch value written by GetFormationLocalPosition's TryGetValue.
		/// </summary>
		private Vector3 retrievedLocalPosition;
		/// <summary>
		/// On a cache miss, all slots are rebuilt, not just this one; a ship that is not a member
		/// still misses afterwards, and the indexer then throws. withCenterOffset subtracts
		/// formationCenter, which is non-zero only for the Formation type.
		/// </summary>
		public Vector3 GetFormationLocalPosition(OperationsControl forOps, bool withCenterOffset = true) {
			if (!this.positionsInFormation.TryGetValue(forOps, out retrievedLocalPosition)) {
				this.RecalculateFormationLocalPositions();
				retrievedLocalPosition = this.positionsInFormation[forOps];
			}

			if (withCenterOffset) {
				return retrievedLocalPosition - this.getFormationCenter();
			}

			return retrievedLocalPosition;
		}
		/// <summary>
		/// For the Formation type, a member that owns a squadron with more than one ship counts as
		/// a cube of 2.5 * squadronRadius per side; any other member uses its bounds.
		/// </summary>
		public Vector3 getFormationMemberSize(OperationsControl memberOps) {
			Vector3 memberSize = Vector3.zero;
			if (this.formationType == FormationType.Formation && memberOps.formationNode.isAssignedToOwn(FormationType.Squadron) && memberOps.formationNode.getMyFormation(FormationType.Squadron).ships.Count > 1) {
				if (this.owner.aiControl.outputStateInfo) {
					Debug.Log("Squadron radius: " + memberOps.formationNode.getMyFormation(FormationType.Squadron).squadronRadius);
				}
				float sqSize = memberOps.formationNode.getMyFormation(FormationType.Squadron).squadronRadius;
				memberSize = new Vector3(sqSize * 2.5f, sqSize * 2.5f, sqSize * 2.5f);
			} else {
				memberSize = memberOps.bounds * 1f;
			}
			return memberSize;
		}
		/// <summary>
		/// Returns a local offset for slot index. Index -1 gives zero with a warning, an index past
		/// the end throws inside the try, and any exception is logged with owner, index, shape and
		/// count before zero is returned. Shapes without a case also give zero. Every computed slot
		/// can raise radius.
		/// </summary>
		public Vector3 calculatePositionInFormation(int index, bool includeOffsetFromLeader = true) {
			Vector3 ownPosition = Vector3.zero;
			try {
				Vector3 lastLocalPosition = Vector3.zero;
				OperationsControl ownOps = null;
				if (index != -1) {
					ownOps = this.ships[index];
				}
				float newShipZ = 0.0f;
				if (index != -1 && this.ships.Count - 1 >= index) {
					float radialPos;
					Vector3 direction = Vector3.zero;
					int xPos;
					switch (this.shape) {
						// Row per weight class. Only the ship's own class adds to x: 1.75 * width
						// for each ship before it plus half its own, so x is its slot centre.
						// Example: widths 10, 20, own 10 give 17.5 + 35 + 8.75 = 61.25. Classes
						// before its own add their full row depth to z; its own class adds half,
						// except for the first enum value.
						case FormationShapes.Line:
							float curIndex = 0;
							float lastZ;
							bool lastWCWasOnCurrentWc = false;
							bool onMyShipYet = false;
							for (int j = 0; j < this.weightClassValues.Count; j++) {
								if (this.shipsByWeight.ContainsKey(this.weightClassValues[j])) {
									if (this.weightClassValues[j] == ownOps.shipData.weightClass) {
										lastWCWasOnCurrentWc = true;
										for (int i = 0; i < this.shipsByWeight[this.weightClassValues[j]].Count; i++) {
											if (onMyShipYet == false) {
												float shipSizeX = this.getFormationMemberSize(this.shipsByWeight[this.weightClassValues[j]][i]).x;
												if (this.shipsByWeight[this.weightClassValues[j]][i] == ownOps) {
													onMyShipYet = true;
													curIndex = curIndex + ((shipSizeX * 1.75f) / 2);
												} else {
													curIndex = curIndex + (shipSizeX * 1.75f);
												}
											}
										}
										if (j != 0) {
											lastZ = this.getRowSize(this.weightClassValues[j]).z / 2;
											lastLocalPosition.z = lastLocalPosition.z + lastZ;
										}
									} else {
										if (lastWCWasOnCurrentWc == false) {
											lastZ = this.getRowSize(this.weightClassValues[j]).z;
											lastLocalPosition.z = lastLocalPosition.z + lastZ;
										}
									}
								}
							}
							ownPosition = new Vector3(curIndex, 0.0f, lastLocalPosition.z);
							if (includeOffsetFromLeader) {
								// The recursive call passes false, which stops further recursion;
								// subtracting the owner's raw slot puts the owner at the origin.
								// An owner missing from ships gives index -1 and a zero offset.
								ownPosition -= this.calculatePositionInFormation(this.ships.IndexOf(this.GetOwner()), false);
								// Rows of other weight classes are shifted by half the width
								// difference between the owner's row and their own, keeping the
								// rows centred on each other.
								if (ownOps.shipData.weightClass != this.GetOwner().shipData.weightClass) {
									float ownerRowWidth = this.getRowSize(this.GetOwner().shipData.weightClass).x;
									float ownRowWidth = this.getRowSize(ownOps.shipData.weightClass).x;
									ownPosition = new Vector3(ownPosition.x + (ownerRowWidth - ownRowWidth) / 2, ownPosition.y, ownPosition.z);
								}
							}
							break;
						case FormationShapes.Crocodile:
							// A single file behind the origin, each index one shipSize further
							// back along -z.
							ownPosition = new Vector3(0.0f, 0.0f, -index * shipSize);
							break;
						case FormationShapes.Delta:
							if (index == 0) {
								ownPosition = new Vector3(0.0f, 0.0f, 0.0f);
							} else {
								// Ships pair up at depth step k = ceil(index / 2): odd indices to
								// +x, even to -x. Example: shipSize 10 and index 3 give k = 2 and
								// (14, -3, -9); index 4 gives (-14, -3, -9).
								newShipZ = -(Mathf.Ceil(index / 2.0f) * shipSize);
								radialPos = newShipZ;
								float breakAnArray = 1;
								if (index % 2 == 0) {
									breakAnArray = -1;
								}
								newShipZ = (Mathf.Ceil(index / 2.0f) * shipSize) * breakAnArray;
								ownPosition = new Vector3(newShipZ * 0.7f, radialPos * 0.15f, radialPos * 0.45f);
							}
							break;
						case FormationShapes.Cross:
							if (index == 0) {
								ownPosition = new Vector3(0.0f, 0.0f, 0.0f);
							} else {
								// Each group of four indices fills the four diagonals in turn, at
								// distance ceil(index / 4) * shipSize. Example: shipSize 10 and
								// index 6 use (1, 1, 0) * 20 = (20, 20, 0).
								xPos = (index - 1) % 4;
								switch (xPos) {
									case 0:
										direction = new Vector3(-1.0f, 1.0f, 0.0f);
										break;
									case 1:
										direction = new Vector3(1.0f, 1.0f, 0.0f);
										break;
									case 2:
										direction = new Vector3(-1.0f, -1.0f, 0.0f);
										break;
									case 3:
										direction = new Vector3(1.0f, -1.0f, 0.0f);
										break;
								}
								newShipZ = (Mathf.Ceil(index / 4.0f) * shipSize);
								ownPosition = direction * newShipZ;
							}
							break;
						case FormationShapes.Wall:
							Vector3 maxExtents = Vector3.zero;
							Vector3 psstExtents = Vector3.zero;
							// Wall spacing ignores shipSize and uses the largest member size on
							// each axis.
							for (int i = 0; i < this.ships.Count; i++) {
								psstExtents = this.getFormationMemberSize(this.ships[i]);
								maxExtents = new Vector3(Mathf.Max(psstExtents.x, maxExtents.x), Mathf.Max(psstExtents.y, maxExtents.y), Mathf.Max(psstExtents.z, maxExtents.z));
							}
							// rowSize = ceil(n / 8), colSize = ceil(n / rowSize), and the index
							// fills colSize columns per row. Example: 10 ships give rowSize 2 and
							// colSize 5, so index 7 is row 1, column 2.
							int rowSize = Mathf.CeilToInt(this.ships.Count / 8.0f);
							int colSize = Mathf.CeilToInt((float)this.ships.Count / rowSize);
							int curRow = Mathf.FloorToInt(index / colSize);
							int curCol = index % colSize;
							float curRowMod = 1.0f;
							float newShipY = 0.0f;
							// Even rows and columns go to the negative side and odd ones to the
							// positive, ceil(k / 2) steps out, so they alternate around zero. Each
							// step is min(1.8 * size, size + 30) on that axis, and z stays 0.
							if (curRow % 2 == 0) {
								curRowMod = -1;
							}
							newShipY = Mathf.CeilToInt(curRow / 2.0f) * (Mathf.Min(maxExtents.y * 1.8f, maxExtents.y + 30.0f)) * curRowMod;
							float curColMod = 1.0f;
							if (curCol % 2 == 0) {
								curColMod = -1;
							}
							newShipZ = Mathf.Min(maxExtents.x * 1.8f, maxExtents.x + 30.0f);
							newShipZ = Mathf.CeilToInt(curCol / 2.0f) * newShipZ * curColMod;
							ownPosition = new Vector3(newShipZ, newShipY, 0.0f);
							if(float.IsNaN(ownPosition.x)) {
								Debug.Log("NaN at formation position calculation");
							}
							break;
						case FormationShapes.Claw:
							if (index == 0) {
								ownPosition = new Vector3(0.0f, 0.0f, 0.0f);
							} else {
								xPos = (index - 1) % 4;
								switch (xPos) {
									case 0:
										direction = new Vector3(-1.0f, 1.0f, 0.0f);
										break;
									case 1:
										direction = new Vector3(1.0f, 1.0f, 0.0f);
										break;
									case 2:
										direction = new Vector3(-1.0f, -1.0f, 0.0f);
										break;
									case 3:
										direction = new Vector3(1.0f, -1.0f, 0.0f);
										break;
								}
								newShipZ = (Mathf.Ceil(index / 4.0f) * shipSize);
								ownPosition = direction * newShipZ;
								// Same diagonals as Cross, plus a forward z of ceil(index / 4) *
								// shipSize * (distance * 0.01). Example: shipSize 10 and index 5
								// give distance 20 and z = 2 * 10 * 0.2 = 4, so outer rings reach
								// forward faster.
								ownPosition.z = Mathf.Ceil(index / 4.0f) * (shipSize * (newShipZ * 0.01f));
							}
							break;
						case FormationShapes.Parade:
							// Every index, including 0, gets this same offset.
							ownPosition = new Vector3(shipSize * 0.5f, 0.0f, shipSize * 0.25f);
							break;
					}
					float dist = Vector3.Distance(Vector3.zero, ownPosition);
					if (dist > this.radius) {
						this.radius = dist;
					}
				} else {
					Debug.LogWarning("Ship not found in formation");
				}
			} catch (Exception ex) {
				Debug.LogError(ex.ToString());
				Debug.LogError("Owner: " + GetOwner());
				Debug.LogError("Index: " + index);
				Debug.LogError(this.shape);
				Debug.LogError("Count: " + this.ships.Count);
			}
			return ownPosition;
		}
		/// <summary>
		/// x is the sum of 1.75 * each member's width in the class; y and z are the largest 1.75 *
		/// height and depth. The class must have an entry in shipsByWeight.
		/// </summary>
		public Vector3 getRowSize(WeightClass wc) {
			Vector3 ret = Vector3.zero;
			for (int i = 0; i < this.shipsByWeight[wc].Count; i++) {
				float tmpX = ret.x;
				float tmpY = ret.y;
				float tmpZ = ret.z;
				Vector3 tmpSize = this.getFormationMemberSize(this.shipsByWeight[wc][i]);
				tmpX = tmpX + (tmpSize.x * 1.75f);
				if (tmpY < (tmpSize.y * 1.75f)) {
					tmpY = tmpSize.y * 1.75f;
				}

				if (tmpZ < (tmpSize.z * 1.75f)) {
					tmpZ = tmpSize.z * 1.75f;
				}
				ret = new Vector3(tmpX, tmpY, tmpZ);
			}
			return ret;
		}
		public Vector3 getFormationTargetPoint(OperationsControl ops) {
			return this.getWorldPositionInFormation(ops);
		}
		/// <summary>
		/// Transforms the uncentred local slot through the first ship's transform; with no ships it
		/// returns zero.
		/// </summary>
		public Vector3 getWorldPositionInFormation(OperationsControl ops) {
			Vector3 retPos = this.GetFormationLocalPosition(ops, false);
			if (this.ships.Count > 0) {
				return this.ships.First().myTransform.TransformPoint(retPos);
			}

			return Vector3.zero;
		}
		/// <summary>
		/// Falls back to the current world slot when the owner or the first ship has no active
		/// goal. Otherwise it moves the ship's AI marker to an anchor and translates it by the slot
		/// offset in the marker's local space, so the marker is moved as a side effect. Point
		/// targets use the goal's position and rotation with the centred offset. Ship and part
		/// targets face the marker away from the leader along the leader-to-target line. Any other
		/// case anchors on the leader's own transform.
		/// </summary>
		public Vector3 getWorldDestinationInFormation(OperationsControl ops) {
			OperationsControl leaderShip = this.ships.First();
			if (this.GetOwner().aiControl.GetActiveGoal() == null || leaderShip.aiControl.GetActiveGoal() == null) {
				return this.getWorldPositionInFormation(ops);
			}
			Vector3 retPos;
			if (leaderShip.aiControl.GetActiveGoal().activeJob.jobQueueItem.jobInfo.targetType == JobInfo.JobInfoItem.TargetType.Point) {
				retPos = this.GetFormationLocalPosition(ops);
				ops.aiControl.marker.transform.position = leaderShip.aiControl.GetActiveGoal().targetPosition;
				ops.aiControl.marker.transform.rotation = leaderShip.aiControl.GetActiveGoal().targetRotation;
				ops.aiControl.marker.transform.Translate(retPos);
			} else if (leaderShip.aiControl.GetActiveGoal().activeJob.jobQueueItem.jobInfo.targetType == JobInfo.JobInfoItem.TargetType.Ship && leaderShip.aiControl.GetSingleTargetPoint() != null) {
				retPos = this.GetFormationLocalPosition(ops, false);
				ops.aiControl.marker.transform.position = leaderShip.aiControl.GetSingleTargetPoint().transform.position;
				ops.aiControl.marker.transform.rotation = Quaternion.LookRotation(ops.aiControl.marker.transform.position - leaderShip.myTransform.position);
				ops.aiControl.marker.transform.Translate(retPos);
			} else if (leaderShip.aiControl.GetActiveGoal().activeJob.jobQueueItem.jobInfo.targetType == JobInfo.JobInfoItem.TargetType.Part && leaderShip.aiControl.getTargettedPart() != null) {
				retPos = this.GetFormationLocalPosition(ops, false);
				ops.aiControl.marker.transform.position = leaderShip.aiControl.getTargettedPart().getGameObject().transform.position;
				ops.aiControl.marker.transform.rotation = Quaternion.LookRotation(ops.aiControl.marker.transform.position - leaderShip.myTransform.position);
				ops.aiControl.marker.transform.Translate(retPos);
			} else {
				retPos = this.GetFormationLocalPosition(ops, false);
				ops.aiControl.marker.transform.position = leaderShip.myTransform.position;
				ops.aiControl.marker.transform.rotation = leaderShip.myTransform.rotation;
				ops.aiControl.marker.transform.Translate(retPos);
			}
			return ops.aiControl.marker.transform.position;
		}
		public OperationsControl GetOwner() {
			return this.owner;
		}
		public OperationsControl GetFirst() {
			return this.ships.First();
		}
		/// <summary>
		/// Members are saved by their stock refName in slot order, so import can resolve them again
		/// and keep that order.
		/// </summary>
		public JALNERO.Core.Data.GameState.ShipStateData.ShipTacticalStateData.FormationNodeStateData.FormationStateData exportStateData() {
			JALNERO.Core.Data.GameState.ShipStateData.ShipTacticalStateData.FormationNodeStateData.FormationStateData ret = new JALNERO.Core.Data.GameState.ShipStateData.ShipTacticalStateData.FormationNodeStateData.FormationStateData();
			ret.owner = this.owner.databaseShip.shipStock.refName;
			for (int i = 0; i < this.ships.Count; i++) {
				ret.ships.Add(this.ships[i].databaseShip.shipStock.refName);
			}
			ret.shape = this.shape;
			ret.formationType = this.formationType;
			return ret;
		}
		/// <summary>
		/// The owner's refName entry is skipped, so only the other members are added here. setShape
		/// then rebuilds all slot data.
		/// </summary>
		public void importStateData(JALNERO.Core.Data.GameState.ShipStateData.ShipTacticalStateData.FormationNodeStateData.FormationStateData fsd) {
			if (fsd.owner != "") {
				this.owner = JALNERO.Core.GameState.Stock.ShipStock.findByRefName(fsd.owner).ops;
			}
			if (fsd.ships != null) {
				for (int i = 0; i < fsd.ships.Count; i++) {
					if (fsd.ships[i] != this.owner.databaseShip.shipStock.refName) {
						this.addShip(JALNERO.Core.GameState.Stock.ShipStock.findByRefName(fsd.ships[i]).ops);
					}
				}
			}
			this.setShape(fsd.shape);
			this.formationType = fsd.formationType;
		}
		/// <summary>
		/// Picks a new leader and moves every other member under the formation that leader owns.
		/// Squadron: the first member other than the owner that does not already own a squadron.
		/// Formation: existingGoal's team leader if given, otherwise the last such member, since
		/// that loop does not break. Other types change nothing.
		/// </summary>
		internal void ReplaceOwner(JALNERO.Core.Tactical.Ship.AI.Goal existingGoal = null) {
			OperationsControl newOwner = null;
			if (this.formationType == FormationType.Squadron) {
				for (int i = 0; i < this.ships.Count; i++) {
					if (this.ships[i] != this.owner && this.ships[i].formationNode.isAssignedToOwn(this.formationType) == false) {
						newOwner = this.ships[i];
						break;
					}
				}
			} else if (this.formationType == FormationType.Formation) {
				if (existingGoal != null) {
					newOwner = existingGoal.activeJob.jobQueueItem.actionTeam.getLeader();
				} else {
					for (int i = 0; i < this.ships.Count; i++) {
						if (this.ships[i] != this.owner && this.ships[i].formationNode.isAssignedToOwn(this.formationType) == false) {
							newOwner = this.ships[i];
						}
					}
				}
			}
			if (newOwner != null) {
				newOwner.formationNode.assignToOwn(this.formationType);
				// The new leader's formation takes the shape of the formation the current owner
				// owns of this type.
				newOwner.formationNode.getMyFormation(this.formationType).setShape(this.owner.formationNode.getMyFormation(this.formationType).getShape());

				var shipCopy = new List<OperationsControl>(this.ships);
				for (int i = 0; i < shipCopy.Count; i++) {
					if (shipCopy[i] != this.GetOwner() && shipCopy[i] != newOwner) {
						shipCopy[i].formationNode.assignTo(newOwner.formationNode.getMyFormation(this.formationType));
					}
				}
				// A squadron leader joins the given goal and its action team, gets its AI set up
				// and move action refreshed, and becomes the stock squadron leader. Otherwise the
				// new leader copies the old owner's AI state.
				if (this.formationType == FormationType.Squadron) {
					if (existingGoal != null) {
						existingGoal.activeJob.jobQueueItem.actionTeam.add(newOwner, true);
						existingGoal.AssignShip(newOwner);
						newOwner.aiControl.SetupFromGoal(existingGoal);
						newOwner.aiControl.updateMoveAction();
					}
					newOwner.databaseShip.shipStock.squadron.leader = newOwner.databaseShip.shipStock;
				} else {
					newOwner.aiControl.state.CopyFrom(this.owner.aiControl.state);
				}
			}
		}
	}
}
