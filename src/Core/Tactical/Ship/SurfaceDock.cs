/*
 * Manages a ship's surface dock points, taken from its child objects at construction and each
 * initialised with the owning ops. A ship asking for clearance joins that point's queue and takes
 * the point only if it is free; inUseBy names the holder. The query methods filter points by type
 * and by inUseBy, and Marines reads occupied pads through getUsedPoints. State is saved and
 * restored by list position.
 */
namespace JALNERO.Core.Tactical.Ship {
	using System.Collections.Generic;
	using System.Linq;
	using static JALNERO.Core.Data.GameState.ShipStateData.ShipTacticalStateData;
	using JALNERO.Core.GameState;

	public class SurfaceDock : IGameState<SurfaceDockStateData> {
		public List<SurfaceDockPoint> dockPoints = new List<SurfaceDockPoint>();
		public OperationsControl ops;
		
		public SurfaceDock(OperationsControl ops) {
			this.ops=ops;
			SurfaceDockPoint[] allDockPoints = ops.gameObject.GetComponentsInChildren<SurfaceDockPoint>();
			for(int i=0; i<allDockPoints.Length; i++) {
				dockPoints.Add(allDockPoints[i]);
				allDockPoints[i].init(ops);
			}
		}

		public SurfaceDockStateData exportStateData() {
			SurfaceDockStateData sdsd = new SurfaceDockStateData();

			for(int i=0;i<dockPoints.Count;i++) {
				sdsd.surfaceDockPointStateData.Add(dockPoints[i].exportStateData());
			}

			return sdsd;
		}
		
		/// <summary>
		/// Entries are matched to points by index, so the saved list must come from the same layout
		/// and must not have more entries than dockPoints.
		/// </summary>
		public void importStateData(SurfaceDockStateData sdsd) {
			for(int i=0;i<sdsd.surfaceDockPointStateData.Count;i++) {
				dockPoints[i].importStateData(sdsd.surfaceDockPointStateData[i]);
			}
		}

		/// <summary>
		/// Returns true for any point of this ship even when another ship holds it, so callers
		/// check inUseBy to learn whether they got the point; a point of another ship throws.
		/// </summary>
		public bool GetDockingClearance(OperationsControl from, ITargettablePart dockPoint) {
			if(dockPoints.Contains<ITargettablePart>(dockPoint)) {
				SurfaceDockPoint p = (SurfaceDockPoint)dockPoint;
				p.AddToQueueIfNotPresent(from);
				if(p.inUseBy == null) {
					p.inUseBy = from;
				}
				return true;
			} else {
				throw new System.Exception("Dock point does not belong to this ship.");
			}
		}

		/// <summary>
		/// Unlike GetDockingClearance, this ignores a foreign point. The caller frees the point
		/// only if it holds it, but it always leaves the queue.
		/// </summary>
		public void CancelDockingClearance(OperationsControl from, ITargettablePart dockPoint) {
			if(dockPoints.Contains<ITargettablePart>(dockPoint)) {
				SurfaceDockPoint p = (SurfaceDockPoint)dockPoint;
				if(p.inUseBy == from) {
					p.inUseBy = null;
				}
				p.RemoveFromQueue(from);
			}
		}

		//for when we don't need the point no more
		public void removeFromAllQueues(OperationsControl otherOps) {
			for(int i=0; i<dockPoints.Count; i++) {
				dockPoints[i].RemoveFromQueue(otherOps);
			}
		}

		/// <summary>
		/// Points are checked in list order, and the first that accepts any requested connector
		/// type is returned; null when none match.
		/// </summary>
		public SurfaceDockPoint getCompatibleAirlock(IList<SurfaceDockPoint.PointType> forpType) {
			for(int i=0; i<dockPoints.Count; i++) {
				for(int j = 0; j < forpType.Count; j++) {
					if(dockPoints[i].getCompatibleConnectorTypes().Contains(forpType[j])) {
						return dockPoints[i];
					}
				}
			}
			return null;
		}
		
		public SurfaceDockPoint getAirlock(SurfaceDockPoint.PointType pType) {
			for(int i=0; i<dockPoints.Count; i++) {
				if(dockPoints[i].pointType.Contains(pType)) {
					return dockPoints[i];
				}
			}
			return null;
		}
		
		public List<ITargettablePart> GetPoints(SurfaceDockPoint.PointType pType) {
			List<ITargettablePart> points = new List<ITargettablePart>();
			for(int i=0; i<dockPoints.Count; i++) {
				if(dockPoints[i].pointType.Contains(pType)) {
					points.Add(dockPoints[i]);
				}
			}
			return points;
		}
		
		public List<SurfaceDockPoint> getUsedPoints(SurfaceDockPoint.PointType requiredPointType) {
			List<SurfaceDockPoint> l = new List<SurfaceDockPoint>();
			for(int i=0; i<dockPoints.Count; i++) {
				if(dockPoints[i].inUseBy != null) {
					if(dockPoints[i].pointType.Contains(requiredPointType)) {
						l.Add(dockPoints[i]);
					}
				}
			}
			return l;
		}
		
		public bool hasUnusedPoints(SurfaceDockPoint.PointType requiredPointType) {
			for(int i=0; i<dockPoints.Count; i++) {
				if(dockPoints[i].inUseBy == null) {
					if(dockPoints[i].pointType.Contains(requiredPointType)) {
						return true;
					}
				}
			}
			return false;
		}
	}
}
