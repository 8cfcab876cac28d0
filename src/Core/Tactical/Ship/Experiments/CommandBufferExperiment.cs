/*
 * Each frame that the A key is released, loads a hull effect material and has the main camera
 * redraw the ship model's mesh with it after opaque forward geometry.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace JALNERO.Core.Tactical.Ship.Experiments {
    public class CommandBufferExperiment : MonoBehaviour {
        public void Update() {
            if (Input.GetKeyUp(KeyCode.A))
                addMaterialRenderCommand(Resources.Load<Material>("Materials/FX/abilityVfx/polarizeHull/hullFx"));
        }

        public void addMaterialRenderCommand(Material material) {
            CommandBuffer buf = new CommandBuffer();

            var meshRenderer = gameObject.GetComponent<JALNERO.Export.UnitPrefab.UnitPrefabInfo>().shipModel.GetComponent<MeshRenderer>();
            if (meshRenderer != null) {
                buf.name = material.name;
                buf.DrawRenderer(meshRenderer, material);

                // Each call adds another buffer to the camera; none is removed here.
                if (Camera.main != null)
                    Camera.main.AddCommandBuffer(CameraEvent.AfterForwardOpaque, buf);
            }
        }
    }
}
