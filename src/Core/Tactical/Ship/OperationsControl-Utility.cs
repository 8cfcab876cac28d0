/*
 * Handles damage, regeneration and destruction of one hull, which may belong to a ship, a turret
 * or another attachment, and adds fire effects as a ship loses hull. Hull reads and writes hit
 * points through its stock object. takeHit scales incoming damage by modifiers, attacker buffs,
 * damage negation and armour facing before applying it. Hull's update() turns a hull at zero into
 * an AutoDestruct countdown with explosions and regenerates hulls that are still alive. Geometry
 * helpers find nearest vertices and points on a mesh using mesh data cached per GameObject.
 * HullFireController polls the same hull and keeps a number of fires proportional to hull lost.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JALNERO.Core.Tactical.Ship
{
    /// <summary>
    /// Destruction state moves one way: markedForDeath is set once, when hull first reaches zero,
    /// and hasExploded once the final explosion has played.
    /// </summary>
    public class Hull
    {
        // handles ship taking hits

        public OperationsControl ops;
		public JALNERO.Core.GameState.Stock.IStockHull stockHull;
        public GameObject gameObject;
		public IExplodes exploder; // handles explosion of this specific hull
        /// <summary>
        /// Refreshed on each update from the owning ship's systems, in hull points per second.
        /// </summary>
        private float regenRate;
        public bool markedForDeath = false;
        public bool hasExploded = false;
        public bool preDestroyComplete = false;
		public AutoDestruct ad = null; // used to destroy this once the lifespan is over
        /// <summary>
        /// Map time at which a living hull is forced to zero; 0 disables this.
        /// </summary>
        public float destroyAt = 0.0f;
        /// <summary>
        /// _calculatedDamageAmount is what is applied to the hull; the capped amount, never above
        /// the remaining hull for positive damage, is what goes into the damage log.
        /// </summary>
        private float _calculatedDamageAmount;
		private float _cappedDamageAmount;
        
        /// <summary>
        /// The AutoDestruct state is saved only when one exists, that is, after the hull was marked
        /// for death or restored as marked.
        /// </summary>
        public JALNERO.Core.Data.GameState.ShipStateData.ShipTacticalStateData.HullStateData exportStateData()
        {
            Data.GameState.ShipStateData.ShipTacticalStateData.HullStateData hsd = new JALNERO.Core.Data.GameState.ShipStateData.ShipTacticalStateData.HullStateData();

            hsd.markedForDeath = this.markedForDeath;
            hsd.hasExploded = this.hasExploded;
            hsd.preDestroyComplete = this.preDestroyComplete;
            hsd.showDamage = this.showDamage;

            if (this.ad != null)
            {
                hsd.ad = this.ad.exportStateData();
            }
            hsd.destroyAt = this.destroyAt;

            return hsd;
        }

        public void importStateData(Data.GameState.ShipStateData.ShipTacticalStateData.HullStateData hsd)
        {
            this.markedForDeath = hsd.markedForDeath;
            this.hasExploded = hsd.hasExploded;
            this.preDestroyComplete = hsd.preDestroyComplete;
            this.showDamage = hsd.showDamage;

            // ad is only non-null once the hull has hit zero in update, so a hull restored as marked
            // for death is given one here before its saved AutoDestruct data is applied.
            if (this.ad == null && this.markedForDeath)
            {
                this.ad = gameObject.AddComponent<AutoDestruct>();
                if (this.stockHull is JALNERO.Core.GameState.Stock.ShipStock)
                {
                    // A ship's countdown is managed through its OperationsControl, the same wiring
                    // update() does when the hull first dies.
                    this.ad.setOperationsControl(ops);
                    ops.ad = this.ad;
                }
            }
            if (this.ad != null)
            {
                this.ad.importStateData(hsd.ad);
            }
            this.destroyAt = hsd.destroyAt;
        }

        // -----------------
        // Hull points
		// -----------------
        // last hit notification, prevents spam
        private float lastNotificationAt = -10000f;
        // cached data for hit calcs
        private Dictionary<GameObject, MeshData> meshDataList = new Dictionary<GameObject, MeshData>();
        // temporary properties for holding data about a mesh
        private class MeshData
        {
            public Mesh mesh;
            public VertTriList vt;
            public KDTree kd;
            public Vector3[] verts;
            public Color32[] colors;
            public List<int>[] sharedVerts;   // for each vertex, stores the indices of nearby vertices that will move in unison

            /// <summary>
            /// Filled lazily: the list for a vertex is built on the first request and reused
            /// afterwards.
            /// </summary>
            public List<int> getSharedVerts(int vert)
            {
                if (sharedVerts[vert] == null)
                {
                    setSharedVerts(vert);
                }
                return sharedVerts[vert];
            }

            /// <summary>
            /// Collects every vertex at exactly the same position, the vertex itself first; a cube
            /// corner split across three faces yields three indices. Each build scans all vertices
            /// once.
            /// </summary>
            private void setSharedVerts(int vert)
            {
                sharedVerts[vert] = new List<int>();
                sharedVerts[vert].Add(vert);
                for (int v = 0; v < verts.Length; v++)
                {
                    if (vert != v && verts[vert] == verts[v])
                    {
                        sharedVerts[vert].Add(v);
                    }
                }
            }
        }
        private MapClockService mapClockService = new MapClockService();
        public bool showDamage = true;

        public Hull(OperationsControl ops, JALNERO.Core.GameState.Stock.IStockHull stockItem, GameObject gameObject, IExplodes exploder = null)
        {
            this.ops = ops;
            this.stockHull = stockItem;
            this.gameObject = gameObject;
            this.exploder = exploder;

            mapClockService = Service<MapClockService>.GetInstance();
        }

		/// <summary>
		/// Builds and caches mesh data per GameObject on first use. It returns null for a null
		/// object or one without a MeshFilter; such objects are not cached and are checked again on
		/// every call.
		/// </summary>
		private MeshData getMeshData(GameObject g)
		{
			if (g != null && !meshDataList.ContainsKey(g))
			{
				MeshFilter mf = g.GetComponent<MeshFilter>();
				if (mf != null)
				{	
				    MeshData md = new MeshData();
					md.mesh = mf.mesh;
					md.vt = new VertTriList(md.mesh);
					md.verts = md.mesh.vertices;                   
					// The KD tree over vertex positions answers nearest-vertex queries in
					// mesh-local space.
					md.kd = KDTree.MakeFromPoints(md.verts);
					md.sharedVerts = new List<int>[md.verts.Length];
					md.colors = md.mesh.colors32;
					meshDataList.Add(g, md);
				}
			}
			if (g != null && meshDataList.ContainsKey(g))
			{
				return meshDataList[g];
			}
			else
			{
				return null;
			}
		}

        public float getMaxHull()
        {
			return this.stockHull.getMaxHull();
        }

        public float getHull()
        {
            return this.stockHull.getHull();
        }

		/// <summary>
		/// Works in stages on each call: expire the lifespan, start destruction when hull is at
		/// zero, advance a marked ship's explosions, then regenerate a hull that is not marked.
		/// </summary>
		public void update()
        {
            // this handles the destruction of this hull when it runs out of life
            // the OperationsControl handles destruction when the ship is marked for death
            if (destroyAt > 0.0f && destroyAt < mapClockService.getMapTime() && stockHull.getHull() > 0.0f)
            {
                stockHull.setHull(0.0f);
            }

            // right time to blow us up?
            if (stockHull.getHull() <= 0.0f && !markedForDeath)
            {
                // add AutoDestruct
                ad = gameObject.AddComponent<AutoDestruct>();

                // award xp for damage done to this hull
                stockHull.getDamageLog().awardXp();

                // blow up
                if (this.stockHull is JALNERO.Core.GameState.Stock.ShipStock)
                {
                    // if we're a ship, set the operations control to be the place where we manage our ad
                    ad.setOperationsControl(ops);
                }
                else
                {
                    // if we're not a ship
                    ad.setLifespan(0.25f); // destroy us pretty soon
                    // Non-ship hulls explode at once with a 0.25 lifespan; ships put off their
                    // explosion until the countdown below.
                    exploder.explode(false);
                    hasExploded = true;
                }

                // Set after the AutoDestruct is added, so this block runs only once per hull.
                markedForDeath = true;

                // if we're a ship stock
                if (this.stockHull is JALNERO.Core.GameState.Stock.ShipStock)
                {
                    // if we have explosions
                    if (exploder.hasSubExplosions())
                    {
                        // Lifespan depends on effects: 3 plus the shipExplosionOverlap game
                        // variable with sub-explosions, the overlap alone with a disintegrate
                        // effect, otherwise 0.
                        ad.setLifespan(3.0f + Service<JALNERO.Core.Supervisor.SupervisorService>.GetInstance().gameVars.getFloat("shipExplosionOverlap"));
                    }
                    else if (exploder.hasDisintegrate())
                    {
                        ad.setLifespan(Service<JALNERO.Core.Supervisor.SupervisorService>.GetInstance().gameVars.getFloat("shipExplosionOverlap"));
                    }
                    else
                    {
                        ad.setLifespan(0.0f);
                    }
                    // The ship's OperationsControl holds this AutoDestruct for managing the ship's
                    // removal.
                    ops.ad = ad;
                }
                else if (this.stockHull is JALNERO.Core.GameState.Stock.IStockAttachment)
                {
                    // attachments are just destroyed
                    stockHull.destroy();
                }

                // Turret loss is announced with the owning ship's OperationsControl.
                if (this.stockHull is JALNERO.Core.GameState.Stock.TurretStock)
                {
                    Service<JALNERO.Core.Supervisor.SupervisorService>.GetInstance().events.FireTurretDestroyed(this.ops);
                }
            }

            // handles updating of the explosion that we're marked for death over
            if (markedForDeath && this.stockHull is JALNERO.Core.GameState.Stock.ShipStock)
            {
                // if pre-destroy is not complete
                if (!ops.preDestroyComplete)
                {
                    // pre destroy us
                    ops.preDestroy(true);
                }

                // if our big explosion has not happened yet
                if (!hasExploded)
                {
                    // then if our lifespan is close to running out
                    if (ad.lifeRemaining() < Service<JALNERO.Core.Supervisor.SupervisorService>.GetInstance().gameVars.getFloat("shipExplosionOverlap"))
                    {
                        // go boom
                        ops.explode(false);
                        // The final explosion plays once remaining lifespan drops below the
                        // overlap. Example: with overlap 1 and lifespan 4, it fires during the
                        // last second.
                        hasExploded = true;
                    }
                    else if (UnityEngine.Random.Range(0.0f, 10.0f) < 1.8f)
                    {
                        // Until then each call has an 18% chance (below 1.8 in a 0 to 10 range) of
                        // a smaller explosion.
                        ops.explode(true);
                    }

                }
            }
                        
            // Regeneration uses the owning ship's systems even for a turret or attachment hull and
            // scales by frame time: 5 per second over a 0.02 second frame adds 0.1.
            if (!markedForDeath)
            {
                this.regenRate = this.ops.databaseShip.shipStock.GetSystems().getHullRegenPerSec();
                if (this.regenRate != 0)
                {
                    this.stockHull.setHull(this.stockHull.getHull() + this.regenRate * Time.deltaTime);
                }
            }
        }

        /// <summary>
        /// Turrets always use the Turret class; any other hull takes its ship data's weight class.
        /// </summary>
        public WeightClass getMyWeightClass()
        { 
            if (this.stockHull is JALNERO.Core.GameState.Stock.TurretStock)
            {
                return WeightClass.Turret;
            }
            return this.ops.databaseShip.shipData.weightClass;
        }
        public Data.Ship.ShipData getMyShipData()
        {
			if (this.ops != null)
            {
                return this.ops.databaseShip.shipData;
            }
            return null;
        }

        /// <summary>
        /// Finds which local axis of the hit point is largest in magnitude and returns the unit
        /// vector along it. Example: local (3, -5, 1) has |y| largest with y negative, giving
        /// Vector3.down. When two axes tie for largest, no branch matches and Vector3.zero is
        /// returned.
        /// </summary>
        public Vector3 GetHitCardinalDirection(Vector3 hitPointWorld)
        {
            Vector3 localHitPoint = this.ops.myTransform.InverseTransformPoint(hitPointWorld);
            Vector3 absDir = new Vector3(Mathf.Abs(localHitPoint.x), Mathf.Abs(localHitPoint.y), Mathf.Abs(localHitPoint.z));

            Vector3 dir = Vector3.zero;
            if (absDir.x > absDir.y && absDir.x > absDir.z)
            {
                if (localHitPoint.x > 0)
                {
                    dir = Vector3.right;
                }
                else
                {
                    dir = Vector3.left;
                }
            }
            else if (absDir.y > absDir.x && absDir.y > absDir.z)
            {
                if (localHitPoint.y > 0)
                {
                    dir = Vector3.up;
                }
                else
                {
                    dir = Vector3.down;
                }
            }
            else if (absDir.z > absDir.x && absDir.z > absDir.y)
            {
                if (localHitPoint.z > 0)
                {
                    dir = Vector3.forward;
                }
                else
                {
                    dir = Vector3.back;
                }
            }
            return dir;
        }

        // when we get hit by something moving
        public void takeHit(float damage, Data.Modifier modifier, RaycastHit hit, JALNERO.Core.GameState.Stock.ShipStock hitBy)
        {
            // healing a turret that is already at full hull passes the healing on to the parent ship
			if (damage < 0 && this.stockHull.getHull() >= this.stockHull.getMaxHull() && this.ops != null && this.stockHull is JALNERO.Core.GameState.Stock.TurretStock && this.ops.getHullObject().getHull() > 0)
            {
                // The parent ship is healed by the same amount, and this hull still runs the
                // calculation below.
                this.ops.getHullObject().takeHit(damage, modifier, hit, hitBy);
            }

            // Modifiers are looked up by weight class and by ship data; both multiply the damage.
            float weightMod = modifier.getModifier(this.getMyWeightClass());
            float shipDataMod = modifier.getModifier(this.getMyShipData());
            
			float attackerDamageMod;
			// With no attacker the damage buff is 1.
			if (hitBy != null)
			{
				attackerDamageMod = hitBy.GetSystems().getDamageBuff();
			}
			else
			{
				attackerDamageMod = 1;
			}

			float curHull = stockHull.getHull();

            // Damage is damage × attacker buff × weightMod × shipDataMod × (1 − negation) × facing
            // modifier. Example: 100 with buff 1.2, modifiers 1 and negation 0.25 gives 90; a
            // facing modifier of 0.5 makes it 45. Negation and armour facings come from the owning
            // ship, even for a turret hull.
            this._calculatedDamageAmount = (damage * attackerDamageMod * (weightMod * shipDataMod) * (1 - this.ops.databaseShip.shipStock.GetSystems().getDamageNegationValue()));
            this._calculatedDamageAmount = this._calculatedDamageAmount * this.ops.databaseShip.shipData.armourFacings.GetModifierValue(this.GetHitCardinalDirection(hit.point));
            this._cappedDamageAmount = this._calculatedDamageAmount;
            // cap the damage logged to the max hull available to the enemy
            if (this._cappedDamageAmount > 0.0f && this._cappedDamageAmount > curHull)
            {
                // Example: 45 damage against 30 hull logs 30, while the hull is still set to 30 −
                // 45 = −15.
                this._cappedDamageAmount = curHull;
            }

            // Positive damage always applies. Negative damage, which heals, applies only while
            // hull is above zero, so a destroyed hull is not revived. Zero does nothing.
            if (this._calculatedDamageAmount > 0.0f || (this._calculatedDamageAmount < 0.0f && stockHull.getHull() > 0.0f))
            {
                stockHull.setHull(curHull - this._calculatedDamageAmount);
                stockHull.getDamageLog().logDamageDealt(hitBy, this._cappedDamageAmount);
            }
            // Uses the raw damage sign, so healing never notifies.
            if (damage > 0)
            {
                hitNotification();
            }
        }

        // when a missle hits us we need to send in an approximate position as the hit.point of the RayCastHit object is a 3D impact location
        public void takeHit(float damage, Data.Modifier modifier, Vector3 hitSourcePosition, JALNERO.Core.GameState.Stock.ShipStock hitBy)
        {
            // Same calculation as the raycast overload, with the facing taken from the source
            // position. It has no turret pass-through and applies and logs the result without
            // checks, including healing a hull at or below zero.
            float weightMod = modifier.getModifier(this.getMyWeightClass());
            float shipDataMod = modifier.getModifier(this.getMyShipData());
			float attackerDamageMod;
			if (hitBy != null)
			{
				attackerDamageMod = hitBy.GetSystems().getDamageBuff();
			}
			else
			{
				attackerDamageMod = 1;
			}

			float curHull = stockHull.getHull();

            this._calculatedDamageAmount = (damage * attackerDamageMod * (weightMod * shipDataMod) * (1 - this.ops.databaseShip.shipStock.GetSystems().getDamageNegationValue()));
            this._calculatedDamageAmount = this._calculatedDamageAmount * this.ops.databaseShip.shipData.armourFacings.GetModifierValue(this.GetHitCardinalDirection(hitSourcePosition));
            this._cappedDamageAmount = this._calculatedDamageAmount;
            // cap the damage logged to the max hull available to the enemy
            if (this._cappedDamageAmount > 0.0f && this._cappedDamageAmount > curHull)
            {
                this._cappedDamageAmount = curHull;
            }

            stockHull.setHull(curHull - this._calculatedDamageAmount);
            stockHull.getDamageLog().logDamageDealt(hitBy, this._cappedDamageAmount);

            if (damage > 0)
            {
                hitNotification();
            }
        }

        // hit notification to player
        private static float hitNotificationFrequency = 60.0f;
        /// <summary>
        /// Only ships of the local player's faction or its allies notify. lastNotificationAt starts
        /// far in the past so the first hit notifies, and it is refreshed on every call, so a new
        /// notification needs more than 60 seconds of Time.time since the previous hit.
        /// </summary>
        public void hitNotification()
        {
            if (this.ops.databaseShip.shipStock.getFaction() == Service<JALNERO.Core.Supervisor.SupervisorService>.GetInstance().match.state.factionStates.localPlayerFaction || this.ops.databaseShip.shipStock.getFaction().hasAlly(Service<JALNERO.Core.Supervisor.SupervisorService>.GetInstance().match.state.factionStates.localPlayerFaction.factionId))
            {
                if (lastNotificationAt + Hull.hitNotificationFrequency < Time.time)
                {
                    Service<JALNERO.Core.Events.GameEvents>.GetInstance().FireTacticalNotification(new JALNERO.UI.Tactical.TacticalNotifications.TacticalNotificationData
                    {
                        notificationType = JALNERO.UI.Tactical.TacticalNotifications.TacticalNotificationManager.TacticalNotificationType.ShipUnderAttack,
                        notificationSubject = this.ops.databaseShip.shipStock,
                        focusItem = ops.gameObject,
                        focusLocation = ops.databaseShip.shipStock.position,
                    });
                }
            }
            lastNotificationAt = Time.time;
        }

        private void hitAtVertex(RaycastHit hit)
        {
            // cache the data we need for getting the vertices and the closest vertices
            MeshData md = this.getMeshData(hit.collider.gameObject);

            // if we could get mesh data
            if (md != null)
            {
				// Maps the hit point into the collider's local space so that it can be compared
				// with mesh-local vertices before the KD-tree lookup.
				Vector3 hp = hit.collider.gameObject.transform.InverseTransformPoint(hit.point);
                
                // get the index of nearest point of on any vertex
                int iv = md.kd.FindNearest(hp);

                // get all the shared vertices of the found vertex
                for (int counter = 0; counter < md.getSharedVerts(iv).Count; counter++)
                {
                }

                // Writes the cached colour array back to the mesh.
                md.mesh.colors32 = md.colors;
            }
        }

        /// <summary>
        /// Returns the index of the nearest vertex found by the KD tree.
        /// </summary>
        int NearestVertexOnMesh (Vector3 pt, Vector3[] verts, KDTree vertProx, int[] tri, VertTriList vt)
		{
		    int near = vertProx.FindNearest(pt);
		    int[] triList = vt[near];
		    float nearDist = 1e8f;
		    for (int i=0; i<triList.Length; i++) {
		        int tristart = triList[i]*3;
		        Vector3 v1 = verts[tri[tristart]];
		        Vector3 v2 = verts[tri[tristart+1]];
		        Vector3 v3 = verts[tri[tristart+2]];
		        Vector3 p = NearestPointOnTri (pt, v1, v2, v3);
		        float pd = (pt - p).sqrMagnitude;
		        if (pd < nearDist) {
		            nearDist = pd;
		        }
		    }
		    return near;
		}

		
		/// <summary>
		/// Checks only the triangles that use the nearest vertex, where tri is the flat index array
		/// with three entries per triangle. Returns Vector3.zero if that vertex belongs to no
		/// triangle.
		/// </summary>
		Vector3 NearestPointOnMesh (Vector3 pt, Vector3[] verts, KDTree vertProx, int[] tri, VertTriList vt)
		{
		    int near = vertProx.FindNearest(pt);
		    int[] triList = vt[near];
		    Vector3 best = Vector3.zero;
		    float nearDist = 1e8f;
		    for (int i=0; i<triList.Length; i++) {
		        int tristart = triList[i]*3;
		        Vector3 v1 = verts[tri[tristart]];
		        Vector3 v2 = verts[tri[tristart+1]];
		        Vector3 v3 = verts[tri[tristart+2]];
		        Vector3 p = NearestPointOnTri (pt, v1, v2, v3);
		        float pd = (pt - p).sqrMagnitude;
		        if (pd < nearDist) {
		            best = p;
		            nearDist = pd;
		        }
		    }
		    return best;
		}

		
		/// <summary>
		/// Same as the KD-tree overload, but finds the nearest vertex by scanning every vertex.
		/// </summary>
		Vector3 NearestPointOnMesh (Vector3 pt, Vector3[] verts, int[] tri, VertTriList vt)
		{
		    int nv = -1;
		    float nd = 1e8f;
		    for (int i=0; i<verts.Length; i++) {
		        float d = (verts[i]-pt).sqrMagnitude;
		        if (d < nd) {
		            nv = i;
		            nd = d;
		        }
		    }
		    int[] triList = vt[nv];
		    Vector3 best = Vector3.zero;
		    nd = 1e8f;
		    for (int i=0; i<triList.Length; i++) {
		        int tristart = triList[i]*3;
		        Vector3 v1 = verts[tri[tristart]];
		        Vector3 v2 = verts[tri[tristart+1]];
		        Vector3 v3 = verts[tri[tristart+2]];
		        Vector3 p = NearestPointOnTri (pt, v1, v2, v3);
		        float pd = (pt - p).sqrMagnitude;
		        if (pd < nd) {
		            best = p;
		            nd = pd;
		        }
		    }
		    return best;
		}


		/// <summary>
		/// Returns the point of triangle abc closest to pt. n3 is the plane normal and n1, n4 form
		/// an orthonormal basis in the plane; the three cross-product signs test whether pt
		/// projects inside every edge. Example: a (0,0,0), b (1,0,0), c (0,1,0) and pt (0.2,0.2,5)
		/// lies inside, giving (0.2,0.2,0).
		/// </summary>
		public Vector3 NearestPointOnTri(Vector3 pt, Vector3 a, Vector3 b, Vector3 c)
		{
		    Vector3 ab = b - a;
		    Vector3 ac = c - a;
		    Vector3 bc = c - b;
		    float abMag = ab.magnitude;
		    float acMag = ac.magnitude;
		    float bcMag = bc.magnitude;
		    Vector3 papt = pt - a;
		    Vector3 pbpt = pt - b;
		    Vector3 pcpt = pt - c;
		    Vector3 n1 = ab / abMag;
		    Vector3 n3 = Vector3.Cross(ab, ac).normalized;
		    Vector3 n4 = Vector3.Cross(n3, n1);
		    Vector3 cross1 = Vector3.Cross(ab, papt);
		    Vector3 cross2 = Vector3.Cross(ac, -pcpt);
		    Vector3 cross3 = Vector3.Cross(bc, pbpt);
		    bool in1 = Vector3.Dot(cross1, n3) > 0;
		    bool in2 = Vector3.Dot(cross2, n3) > 0;
		    bool in3 = Vector3.Dot(cross3, n3) > 0;
		    if (in1 && in2 && in3) {
		        // inside projected triangle, return projected point
		        float d1 = Vector3.Dot(papt, n1);
		        float d4 = Vector3.Dot(papt, n4);
		        return a + n1 * d1 + n4 * d4;
		    }
		
		    // outside triangle project to side
		    Vector3 u1 = n1;
		    Vector3 u2 = ac.normalized;
		    Vector3 u3 = bc.normalized;
		    // clamp to line segments
		    float t1 = Mathf.Clamp(Vector3.Dot(u1, papt), 0, abMag);
		    float t2 = Mathf.Clamp(Vector3.Dot(u2, papt), 0, acMag);
		    float t3 = Mathf.Clamp(Vector3.Dot(u3, pbpt), 0, bcMag);
		    Vector3 a1 = a + t1 * u1, a2 = a + t2 * u2, a3 = b + t3 * u3;
		    float sd1 = (pt - a1).sqrMagnitude;
		    float sd2 = (pt - a2).sqrMagnitude;
		    float sd3 = (pt - a3).sqrMagnitude;
		    if (sd1 < sd2) {
		        if (sd1 < sd3) {
		            return a1;
		        }
		        else {
		            return a3;
		        }
		    }
		    else {
		        if (sd2 < sd3) {
		            return a2;
		        }
		        else {
		            return a3;
		        }
		    }
		}
    }

    /// <summary>
    /// Keeps the number of fire effects on a ship equal to hull lost divided by hullFirePer,
    /// rounded down.
    /// </summary>
    public class HullFireController
    {
        // create a number of fires in the ships hull which grows as the ship takes damage,
        // one fire per amount of hull lost, calculated from its max hull

		// our operations control
		OperationsControl ops;
		/// <summary>
		/// Vertex positions and normals copied from the ship's mesh at construction; each fire is
		/// placed at a random vertex and turned along its normal.
		/// </summary>
		List<Vector3> vertices = new List<Vector3>();
		List<Vector3> normals = new List<Vector3>();

		// our list of hull fires
		List<JALNERO.Core.Tactical.Effects.HullFire> hullFires = new List<JALNERO.Core.Tactical.Effects.HullFire>();

		Ticker checkTick;
		bool isDestroyed = false;
        /// <summary>
        /// Hull points lost per fire.
        /// </summary>
        private int hullFirePer = 500;

		public HullFireController(OperationsControl ops)
        {
			this.ops = ops;
			if(this.ops.mesh != null)
			{
				this.ops.mesh.GetVertices(this.vertices);
				this.ops.mesh.GetNormals(this.normals);
			}
			checkTick = new Ticker(1f);

            // Above 5000 max hull the step becomes a tenth of max hull, e.g. 8000 max hull gives
            // 800 per fire.
            if (ops.hull.getMaxHull() > this.hullFirePer * 10)
            {
                this.hullFirePer = Mathf.RoundToInt(ops.hull.getMaxHull() / 10f);

            }
		}

		public void update()
		{
			// Work happens only when checkTick reports a tick, not on every call.
			if(checkTick.tick(true) && !this.isDestroyed)
			{
				int neededFires = 0;

                // Example: max 3000, hull 1800 and 500 per fire give floor(1200 / 500) = 2 fires.
                // A negative result from hull above max is raised to 0.
                neededFires = Mathf.FloorToInt((this.ops.hull.getMaxHull() - this.ops.hull.getHull()) / this.hullFirePer);
                if (neededFires < 0)
                {
                    neededFires = 0;
                }

				// New fires are added only while the hull is alive; a hull at zero keeps the fires
				// it has.
				if(neededFires > this.hullFires.Count && this.ops.hull.getHull() > 0)
				{
					// create some fires
					int numFires = neededFires - this.hullFires.Count;
					for(int i = 0; i < numFires; i++)
					{
						this.hullFires.Add(this.addFire());
					}
				}
				else if(neededFires < this.hullFires.Count)
				{
					// destroy some fires
					int numFires = this.hullFires.Count - neededFires;
					for(int i = 0; i < numFires; i++)
					{
						// Removes the oldest fires first, from the front of the list.
						this.removeFire(this.hullFires[0]);
						this.hullFires.RemoveAt(0);
					}
				}
			}
		}

		// destroy all hull fires
		public void destroy()
		{
			// Destroys each fire effect, then clears the list so that update starts again from
			// zero fires.
			for(int i = 0; i < this.hullFires.Count; i++)
			{
				this.removeFire(this.hullFires[i]);
			}
			this.hullFires.Clear();
		}

		// addd a hull fire to the ops object
		public JALNERO.Core.Tactical.Effects.HullFire addFire()
		{
			int pointInd = this.getPointIndex();

			GameObject spitFX = GameObject.Instantiate(Resources.Load("Prefabs/Explosions/Fire")) as GameObject;
			// localPosition below is a vertex of the ship's mesh, so the fire is parented to the
			// mesh object when there is one, otherwise to the ship.
			if(this.ops.meshGO != null)
			{
				spitFX.transform.SetParent(this.ops.meshGO.transform);
			}
			else
			{
				spitFX.transform.SetParent(this.ops.transform);
			}

			spitFX.transform.localPosition = this.vertices[pointInd];
			// Turns the effect's forward axis onto the vertex normal.
			spitFX.transform.localRotation = Quaternion.FromToRotation(Vector3.forward, this.normals[pointInd]);
						
			return spitFX.GetComponent<JALNERO.Core.Tactical.Effects.HullFire>();
		}

		// remove a hull fire from the ops objects
		public void removeFire(JALNERO.Core.Tactical.Effects.HullFire hullFire)
		{
			hullFire.destroy();
		}

		// get a random vertex on the attached mesh
		public int getPointIndex()
		{
			// Integer Random.Range excludes the upper bound, so any copied vertex index can be
			// chosen.
			return UnityEngine.Random.Range(0, this.vertices.Count);
		}
    }
}
