using System.Collections.Generic;
using JALNERO.Core;
using JALNERO.Core.Data;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.Tactical;
using JALNERO.Core.Tactical.Effects;
using JALNERO.Core.Tactical.Ship;
using JALNERO.Core.Tactical.Weapons;
using JALNERO.Export.UnitPrefab;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.StandIn;

namespace Player
{
    /// <summary>
    /// What Resources.Load finds by path, since engine prefabs and assets are not written: each
    /// prefab is built in its plainest working form, with the structure the code reads from it and
    /// blank placeholders for meshes, materials and effects.
    /// </summary>
    public static class Prefabs
    {
        static readonly string[] effects =
        {
            "Prefabs/Explosions/Particles-Hit", "Prefabs/Explosions/Particles-Hit-Fragments", "Prefabs/Explosions/Particles-Hit-Big",
            "Prefabs/Explosions/Particles-Hit-Small", "Prefabs/Explosions/Particles-Nuclear", "Prefabs/Explosions/Particles-NuclearSmall",
            "Prefabs/Explosions/Ship Explode", "Prefabs/Explosions/Subsystem Explode", "Prefabs/Explosions/Ship Explode No Sound",
            "Prefabs/Explosions/Ship Explode Center", "Prefabs/MiscFX/Hyperspace Flash",
        };

        public static void register()
        {
            PlayerLoop.RegisterResource("TacticalAudioMix", () => new AudioMixer());
            foreach (string path in effects)
                PlayerLoop.RegisterResource(path, () => effect(path));
            PlayerLoop.RegisterResource("Prefabs/MiscFX/Starfield", () => PlayerLoop.NewPrefab("Starfield"));
            PlayerLoop.RegisterResource("Prefabs/MiscFX/BlastRadius", () => PlayerLoop.NewPrefab("BlastRadius").AddComponent<BlastRadius>().gameObject);
            PlayerLoop.RegisterResource("Prefabs/Explosions/Fire", () => PlayerLoop.NewPrefab("Fire").AddComponent<HullFire>().gameObject);
            PlayerLoop.RegisterResource("Mesh/debugArrow", () => model(PlayerLoop.NewPrefab("debugArrow"), new Vector3(0.1f, 0.1f, 1f)).transform.parent.gameObject);
        }

        /// <summary>
        /// The prefabs the data names (ships, turrets, their shots and launch effects, ability
        /// effects), once the data is loaded. Paths already registered are kept.
        /// </summary>
        public static void registerData()
        {
            foreach (ShipData data in ShipData.list.Values)
                add(data.prefabName, () => ship(data));
            foreach (TurretData data in TurretData.list.Values)
            {
                add(data.prefabName, () => turret(data));
                add(data.launchFXIntName, () => launchEffect(data.launchFXIntName));
            }
            foreach (WeaponData data in WeaponData.list.Values)
                add(data.prefabName, () => data.isBeam ? beam(data) : projectile(data));
            foreach (ModuleData data in ModuleData.list.Values)
                add(data.ability.vfx, () => particles(data.ability.vfx));
        }

        static void add(string path, System.Func<Object> factory)
        {
            if (!string.IsNullOrEmpty(path) && !PlayerLoop.HasResource(path))
                PlayerLoop.RegisterResource(path, factory);
        }

        static string lastPart(string path)
        {
            return path.Substring(path.LastIndexOf('/') + 1);
        }

        static GameObject child(string name, GameObject parent, Vector3 localPosition, string layer = "Default")
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            go.transform.localPosition = localPosition;
            go.layer = LayerMask.NameToLayer(layer);
            return go;
        }

        /// <summary>A child with a blank box mesh of the given half size, a renderer and a box collider.</summary>
        static GameObject model(GameObject parent, Vector3 half)
        {
            GameObject go = child("model", parent, Vector3.zero);
            Mesh mesh = new Mesh { name = parent.name + " mesh" };
            List<Vector3> corners = new List<Vector3>();
            for (int i = 0; i < 8; i++)
                corners.Add(new Vector3((i & 1) == 0 ? -half.x : half.x, (i & 2) == 0 ? -half.y : half.y, (i & 4) == 0 ? -half.z : half.z));
            mesh.vertices = corners.ToArray();
            mesh.triangles = new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 };
            mesh.normals = corners.ConvertAll(c => c.normalized).ToArray();
            mesh.RecalculateBounds();
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>();
            go.AddComponent<BoxCollider>().size = half * 2f;
            return go;
        }

        /// <summary>
        /// A ship, station, asteroid or wormhole: UnitPrefabInfo on the root, a banking part holding
        /// the hull model (sized from the data's radius) with an aim point and one port marker per
        /// slot (on top and, every second one, on the belly), the pathfinding colliders on their layers
        /// (none for the wormhole, no obstacle), an engine point, hangar points for carriers, surface
        /// dock points for what docks, mines or is captured, and the wormhole's animator.
        /// </summary>
        static GameObject ship(ShipData data)
        {
            GameObject root = PlayerLoop.NewPrefab(lastPart(data.prefabName));
            float radius = data.radius > 0f ? data.radius : 10f;
            // A wormhole is a flat gate: ships come out just in front of it. StarSystem.CreateWormhole
            // scales it by wormholeScale (4), and the data radius is its size in the scene.
            Vector3 half = data.isJumpGate ? new Vector3(radius, radius, radius * 0.05f) / 4f : new Vector3(radius * 0.3f, radius * 0.2f, radius * 0.9f);

            UnitPrefabInfo info = root.AddComponent<UnitPrefabInfo>();
            info.prefabName = data.prefabName;
            info.bankPart = child("bank", root, Vector3.zero);
            info.shipModel = model(info.bankPart, half);
            child("aim", info.shipModel, Vector3.zero).AddComponent<TargetPoint>();

            for (int i = 0; i < data.slots.Count; i++)
            {
                ShipData.Slot slot = data.slots[i];
                float z = data.slots.Count > 1 ? -half.z * 0.8f + 1.6f * half.z * i / (data.slots.Count - 1) : 0f;
                // Every second port is on the belly, mounted upside down.
                ReplaceMe port = child("port" + slot.slotId, info.shipModel, new Vector3(i % 2 == 0 ? half.x * 0.5f : -half.x * 0.5f, i % 2 == 0 ? half.y : -half.y, z)).AddComponent<ReplaceMe>();
                port.transform.localRotation = Quaternion.Euler(0f, 0f, i % 2 == 0 ? 0f : 180f);
                port.subsystemType = slot.subsystemType;
                port.portSize = slot.portSize;
                port.portNumber = slot.slotId;
                port.portModuleType = new List<PortModuleTypes>(slot.portModuleType);
            }

            info.turretFollower = child("turretFollower", root, new Vector3(0f, 0f, radius * 4f));
            // A wormhole is no obstacle: ships leaving fly up to its face, where WormholeExitTraffic
            // places their exit slots.
            if (!data.isJumpGate)
            {
                BoxCollider pathfinding = child("pathfinding", root, Vector3.zero, "PathfindingCollider").AddComponent<BoxCollider>();
                pathfinding.size = half * 2f;
                pathfinding.isTrigger = true;
                info.pathfindingCollider = pathfinding;
            }
            BoxCollider destination = child("pathfindingDestination", root, Vector3.zero, "PathfindingDestinationCollider").AddComponent<BoxCollider>();
            destination.size = half * 2f;
            info.pathfindingDestinationCollider = destination;

            info.engineContainer = child("engines", info.bankPart, new Vector3(0f, 0f, -half.z));
            info.engines = new[] { child("engine", info.engineContainer, Vector3.zero).AddComponent<EngineInfo>() };

            if (data.hangerCapacity > 0)
            {
                hangarPoint(info.shipModel, HangarPoint.PointType.Launch, 0, new Vector3(0f, 0f, half.z));
                hangarPoint(info.shipModel, HangarPoint.PointType.Dock, 1, new Vector3(0f, -half.y, -half.z * 0.5f));
            }

            int dockPoint = 0;
            if (data.isStation || (data.weightClass != WeightClass.Fighter && !data.isJumpGate && !data.canBeMined))
                surfacePoint(info.shipModel, SurfaceDockPoint.PointType.Pad, dockPoint++, new Vector3(0f, half.y, 0f));
            if (data.isStation || data.canProcessOre)
                surfacePoint(info.shipModel, SurfaceDockPoint.PointType.ResourceReceive, dockPoint++, new Vector3(0f, -half.y, 0f));
            if (data.canBeMined)
                for (int i = 0; i < 3; i++)
                    surfacePoint(info.shipModel, SurfaceDockPoint.PointType.DrillSite, dockPoint++, new Vector3(0f, half.y, half.z * (i - 1) * 0.5f));
            if (data.canMine)
                surfacePoint(info.shipModel, SurfaceDockPoint.PointType.Drill, dockPoint++, new Vector3(0f, -half.y, half.z));
            if (data.canCapture)
                surfacePoint(info.shipModel, SurfaceDockPoint.PointType.Airlock, dockPoint++, new Vector3(0f, -half.y, 0f));

            if (data.isJumpGate)
                root.AddComponent<Animator>();
            return root;
        }

        static void hangarPoint(GameObject parent, HangarPoint.PointType type, int id, Vector3 position)
        {
            HangarPoint point = child("hangar" + type, parent, position).AddComponent<HangarPoint>();
            point.pointType = type;
            point.hangarId = id;
        }

        static void surfacePoint(GameObject parent, SurfaceDockPoint.PointType type, int id, Vector3 position)
        {
            SurfaceDockPoint point = child("dock" + type + id, parent, position).AddComponent<SurfaceDockPoint>();
            point.pointType = new List<SurfaceDockPoint.PointType> { type };
            point.dockPointId = id;
            point.approachVector = position.y < 0f ? SurfaceDockPoint.ApproachVector.Yn : SurfaceDockPoint.ApproachVector.Yp;
        }

        /// <summary>A turret: TurretController on the root, a Gunner child with a collider and a fire point.</summary>
        static GameObject turret(TurretData data)
        {
            GameObject root = PlayerLoop.NewPrefab(lastPart(data.prefabName));
            root.AddComponent<TurretController>().prefabName = data.prefabName;
            GameObject gunner = model(root, new Vector3(0.5f, 0.5f, 1f));
            gunner.name = "gunner";
            gunner.AddComponent<Gunner>();
            child("barrel-firepoint", gunner, new Vector3(0f, 0f, 1.5f));
            return root;
        }

        /// <summary>A shell: it flies (ProjectileFlight) and checks for hits on the ships' layer.</summary>
        static GameObject projectile(WeaponData data)
        {
            GameObject root = PlayerLoop.NewPrefab(lastPart(data.prefabName));
            root.AddComponent<ProjectileFlight>();
            WeaponCollisionCheck check = root.AddComponent<WeaponCollisionCheck>();
            check.collsionLayers = GameManager.layers.ships;
            check.blastRadiusCollision = GameManager.layers.ships;
            check.replacementExplosionSFX = new AudioClip[0];
            check.explosionType = data.blastRadius > 0f ? WeaponCollisionCheck.ExplosionTypes.MediumCapitalWeapons : WeaponCollisionCheck.ExplosionTypes.LightCapitalWeapons;
            return root;
        }

        /// <summary>A beam: one unit long (its length is its z scale), checked for hits each frame.</summary>
        static GameObject beam(WeaponData data)
        {
            GameObject root = PlayerLoop.NewPrefab(lastPart(data.prefabName));
            LaserCollisionCheck check = root.AddComponent<LaserCollisionCheck>();
            check.collsionLayers = GameManager.layers.ships;
            check.replacementExplosionSFX = new AudioClip[0];
            check.explosionType = "Prefabs/Explosions/Particles-Hit";
            check.rareExplosionType = "";
            return root;
        }

        /// <summary>An effect that removes itself (back to the pool when pooled) after a moment.</summary>
        static GameObject effect(string path)
        {
            GameObject root = PlayerLoop.NewPrefab(lastPart(path));
            root.AddComponent<AutoDestruct>().lifespan = 2f;
            return root;
        }

        static GameObject launchEffect(string path)
        {
            GameObject root = PlayerLoop.NewPrefab(lastPart(path));
            root.AddComponent<LaunchEffect>();
            return root;
        }

        static GameObject particles(string path)
        {
            GameObject root = PlayerLoop.NewPrefab(lastPart(path));
            root.AddComponent<ParticleSystem>();
            return root;
        }
    }

    /// <summary>A turret's muzzle effect: blank, it only keeps its state.</summary>
    public class LaunchEffect : MonoBehaviour, IEffectObject
    {
        public bool playing;
        public float duration;

        public void activate() { playing = true; }
        public void deactivate() { playing = false; }
        public void setDuration(float duration) { this.duration = duration; }
    }
}
