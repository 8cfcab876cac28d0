namespace JALNERO.Core.Tactical.Ship {
	using System.Linq;
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.Rendering;
	using JALNERO.Core.Supervisor;
	using static JALNERO.Core.Data.GameState.ShipStateData;

	//This class manages all materials in a gameobject, recording the original shaders and switching between outline,
	//schematic and temporary material effects at runtime.
	public class ShaderController {
		/// <summary>
		/// Keyed by renderer and filled once in the constructor from each renderer's shared
		/// material, so renderers added later are never tracked.
		/// </summary>
		Dictionary<Renderer, Shader> originalShaders = new Dictionary<Renderer, Shader>();
		SurfaceModes surfaceMode;
		Renderer[] rendererList;
		GameObject gameObject;
		OperationsControl rootOps;
		Material outlineMaterial;
		float pulseStart;
		SupervisorService supervisor;
		MapClockService mapClockService;
		Dictionary<Material, CommandBuffer> materialRenderCommands = new Dictionary<Material, CommandBuffer>();
		Dictionary<Material, float> tempMaterials = new Dictionary<Material, float>();
		List<Material> temporaryMaterialKeysToRemove = new List<Material>();

		/// <summary>
		/// Swapped with pulseColor2 at the end of every pulse, so the lerp runs back and forth
		/// instead of jumping.
		/// </summary>
		Color pulseColor1 = Color.white;
		Color pulseColor2 = Color.grey;
		float pulseRate = .5f; // in seconds

		enum SurfaceModes {
			Normal,
			Outline,
			OutlinePulse,
			Schematic
		}

		/// <summary>
		/// A null gameObject yields an empty renderer list, so every later call becomes a no-op; a
		/// renderer with no shared material would throw here.
		/// </summary>
		public ShaderController (GameObject gameObject, OperationsControl rootOps) {
			this.gameObject = gameObject;
			if (this.gameObject != null) {
				rendererList=this.gameObject.GetComponentsInChildren<Renderer>();
			} else {
				rendererList = new Renderer[0];
			}
			for(int i = 0; i < rendererList.Length; i++) {
				originalShaders.Add(rendererList[i],rendererList[i].sharedMaterial.shader);
			}
			this.rootOps = rootOps;
			supervisor = Service<SupervisorService>.GetInstance();
			mapClockService = Service<MapClockService>.GetInstance();
		}

		public void update() {
			float step;

			if(surfaceMode==SurfaceModes.OutlinePulse) {
				// Fraction of the current pulse elapsed, e.g. 0.25s into a 0.5s rate gives 0.5;
				// unscaled time keeps the pulse running while the game is paused.
				step = (Time.unscaledTime-pulseStart)/pulseRate;
				// Past one full pulse the colours swap and the phase restarts at zero, so a long
				// frame can never overshoot the lerp range.
				if(step>1) {
					step = 0;
					Color temp = pulseColor1;
					pulseColor1 = pulseColor2;
					pulseColor2 = temp;
					pulseStart = Time.unscaledTime;
				}
				for (int i = 0; i < rendererList.Length; i++) {
					// Accessing .materials instantiates per-renderer copies, so the colour change
					// never touches the shared asset.
					foreach (Material m in rendererList[i].materials) {
						if (m.shader == supervisor.media.starshipShaders["outline"]) {
							m.SetColor("_OutlineColor", Color.Lerp(pulseColor1, pulseColor2, step));
						}
					}
				}
			}

			// Runs every frame regardless of surface mode so temporary effects still expire.
			updateTempMaterials();
		}

		public void normal() {
			bool found;
			for(int i = 0; i < rendererList.Length; i++) {
				found=false;
				for(int j=0; j<rendererList[i].materials.Length; j++) {
					if(rendererList[i].materials[j].shader==supervisor.media.starshipShaders["outline"]) {
						found=true;
					}
				}

				if(found) {
					//remove theoutline material from this renderer, warning: The first material is index 0
					List<Material> materials = new List<Material>();
					for(int j=0; j<rendererList[i].materials.Length; j++) {
						if(rendererList[i].materials[j].shader!=supervisor.media.starshipShaders["outline"]) {
							materials.Add(rendererList[i].materials[j]);
						}
					}
					rendererList[i].materials = materials.ToArray();
				}

				if(rendererList[i].sharedMaterial.shader != originalShaders[rendererList[i]]) {
					rendererList[i].material.shader = originalShaders[rendererList[i]];
				}
			}

			surfaceMode=SurfaceModes.Normal;
		}

		public void outline(Color setColor) {
			initOutline(setColor);
			surfaceMode = SurfaceModes.Outline;
		}
		
		public void outlinePulse(Color setColor,Color setColor2,float rate) {
			// The start colour is set before the first update so the outline does not flash a
			// stale colour.
			initOutline(setColor);
			surfaceMode = SurfaceModes.OutlinePulse;
			pulseStart = Time.unscaledTime;
			pulseColor1=setColor;
			pulseColor2=setColor2;
			pulseRate = rate;
		}

		void initOutline(Color setColor) {
			bool found;
			for(int i = 0; i < rendererList.Length; i++) {
				found=false;
				for(int j=0; j<rendererList[i].materials.Length; j++) {
					if(rendererList[i].materials[j].shader==supervisor.media.starshipShaders["outline"]) {
						//available, set it
						rendererList[i].materials[j].SetColor("_OutlineColor",setColor);
						found=true;
					}
				}
				// Only one outline material is appended per renderer, so repeated calls recolour
				// it instead of stacking copies.
				if(!found) {
					//add the outline material to this renderer as its last material
					List<Material> materials = rendererList[i].sharedMaterials.ToList();
					materials.Add(supervisor.media.starshipMaterials["outline"]);
					rendererList[i].materials = materials.ToArray();

					// Colour is set after assignment because the assigned array is instanced, so
					// editing the shared outline material beforehand would affect every ship.
					rendererList[i].materials[rendererList[i].materials.Length-1].SetColor("_OutlineColor",setColor);
				}
			}
		}

		public void schematic (Color baseColor, Color setColor) {
			for(int i = 0; i < rendererList.Length; i++) {
				Material mat = rendererList[i].sharedMaterial;
				// Replaces the shader on the first material only; normal() restores the recorded
				// original shader.
				rendererList[i].material.shader = supervisor.media.starshipShaders["schematic"];
				rendererList[i].material.SetColor ("_Color", baseColor);
				rendererList[i].material.SetColor("_OutlineColor",setColor);
				// Outline width grows with camera distance and is capped at 2, e.g. 500 units
				// gives 1.0 and 1500 units gives 2.
				rendererList[i].material.SetFloat("_Outline",Mathf.Min(Vector3.Distance(gameObject.transform.position, Camera.main.transform.position) * 0.002f,2f));

			}
			surfaceMode=SurfaceModes.Schematic;
		}

		public void updateDisintegrate(AutoDestruct ad) {
			if(ad != null) {
				float life = ad.lifeRemaining();
				float dissolveTime = Service<SupervisorService>.GetInstance().gameVars.getFloat("shipExplosionOverlap");

				// Dissolve only starts inside the final shipExplosionOverlap seconds of remaining
				// life.
				if(ad.lifeRemaining() < dissolveTime) {
					for(int i = 0; i < rendererList.Length; i++) {
						Material mat=rendererList[i].sharedMaterial;
						if(mat.shader==supervisor.media.starshipShaders["normal"] || mat.shader==supervisor.media.starshipShaders["hybrid"] || mat.shader==supervisor.media.starshipShaders["hybridEmission"] || mat.shader==supervisor.media.starshipShaders["pbr"]) {
							// Slice grows from 0 to 1 over that window, e.g. 1s left of a 4s
							// overlap gives 0.75.
							rendererList[i].material.SetFloat("_SliceAmount", (dissolveTime - life) / dissolveTime);
						}
					}
				}
			}
		}
		
		public void setEmission(float newEmissionAmount) {
			for(int i = 0; i < rendererList.Length; i++) {
				Material mat=rendererList[i].sharedMaterial;
				if(mat.shader==supervisor.media.starshipShaders["normal"] || mat.shader==supervisor.media.starshipShaders["hybrid"] || mat.shader==supervisor.media.starshipShaders["hybridEmission"] || mat.shader==supervisor.media.starshipShaders["pbr"]) {
					rendererList[i].material.SetFloat("_Emission_amount",newEmissionAmount);
				}
			}
		}
		
		//For some reason, it can be hard to carry glowing materials between renderers, so this addresses that issue with a temp material effect.
		//This will reset the duration for that material, otherwise the material will remain for duration
		public void addTempMaterialRenderCommand(Material material, float duration) {
			// The command buffer is built once per material from the renderers enabled at that
			// moment and reused afterwards.
			if(!materialRenderCommands.ContainsKey(material)) {
				materialRenderCommands.Add(material,new CommandBuffer());
				materialRenderCommands[material].name = material.name;
				
				foreach (Renderer renderer in rendererList) {
					if (renderer.enabled) {
						materialRenderCommands[material].DrawRenderer(renderer, material, 0, 0);
					}
				}
			}

			if(Camera.main!=null) {
				// An existing entry only has its expiry extended, so the buffer is never added to
				// the camera twice.
				if(tempMaterials.ContainsKey(material)) {
					tempMaterials[material] = duration+mapClockService.getMapTime();
				} else {
					// Expiry is stored as absolute map time, e.g. duration 2 at map time 10
					// expires after 12.
					tempMaterials.Add(material,duration+mapClockService.getMapTime());
					Camera.main.AddCommandBuffer(CameraEvent.AfterForwardOpaque, materialRenderCommands[material]);
				}
			} else {
				Debug.Log("Camera.main == null");
			}
		}

		void updateTempMaterials() {
			//key = Material, value = how long until the command buffer is removed, because all we have are the command buffers themselves, we don't actually need to keep a reference to the renderers that the material is attached to, just iterate through command buffers to determine whether or not it needs to be purged
			temporaryMaterialKeysToRemove.Clear();
			foreach(KeyValuePair<Material,float> kvp in tempMaterials) {
				if(kvp.Value<mapClockService.getMapTime()) {
					temporaryMaterialKeysToRemove.Add(kvp.Key);
				}
			}
			
			for(int i=0; i< temporaryMaterialKeysToRemove.Count; i++) {
				tempMaterials.Remove(temporaryMaterialKeysToRemove[i]);
				Camera.main.RemoveCommandBuffer(CameraEvent.AfterForwardOpaque, materialRenderCommands[temporaryMaterialKeysToRemove[i]]);
			}
		}

		public void destroy() {
			if(Camera.main!=null) {
				// Only buffers still attached are removed; the built command buffers stay cached
				// in materialRenderCommands.
				foreach(KeyValuePair<Material,float> kvp in tempMaterials) {
					Camera.main.RemoveCommandBuffer(CameraEvent.AfterForwardOpaque, materialRenderCommands[kvp.Key]);				
				}
			}
			tempMaterials.Clear();
		}
	}
}
