/*
 * Batch-renders every non-missile ship prefab to PNG images. Awake boots the game services and
 * queues the prefab paths, Start adopts the ship already under the positioner, and Update calls
 * cont once per frame. cont runs a five-frame cycle: frame 0 calls loadNext, which destroys the
 * previous ship, instantiates and strips the next one, aims the three cameras and applies a
 * faction. Frames 2, 3 and 4 capture the ship through the button, silhouette and beauty cameras,
 * and once the queue is spent the last ship is cleared and cont returns false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JALNERO.Core.Data;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Tactical;
using JALNERO.Core.Tactical.Ship;
using JALNERO.Export.UnitPrefab;
using JALNERO.Sys;
using UnityEngine;
namespace JALNERO.Core.DevViewers
{
	public class ShipImageMaker : MonoBehaviour
	{
		
		/// <summary>
		/// One MaterialPropertyBlock carries all three colours and is set on every child renderer,
		/// so the shader values change per renderer without editing shared materials.
		/// </summary>
		public void setFactionColor(GameObject go, Color areas, Color line1, Color line2)
		{
			var rends = go.GetComponentsInChildren<Renderer>();
			MaterialPropertyBlock m = new MaterialPropertyBlock();
			m.SetColor("_Lines1", line1);
			m.SetColor("_Lines2", line2);
			m.SetColor("_Areas", areas);
			foreach (Renderer rend in rends)
			{
				rend.SetPropertyBlock(m);
			}
		}
		
		/// <summary>
		/// Renders cam once into its own targetTexture and writes the image as a PNG at the given
		/// path. cam must already have a targetTexture, since its size sets both the texture and
		/// the read area. The clear flags, target texture and active render texture are saved first
		/// and restored afterwards.
		/// </summary>
		public static void SimpleCaptureTransparentScreenshot(Camera cam, string screengrabfile_path) {
			RenderTexture current_rt = cam.targetTexture;
			CameraClearFlags flags = cam.clearFlags;
			RenderTexture active = RenderTexture.active;
			Texture2D texture2D = new Texture2D(cam.targetTexture.width, cam.targetTexture.height, TextureFormat.ARGB32, false);
			Rect source = new Rect(0f, 0f, (float)cam.targetTexture.width, (float)cam.targetTexture.height);
			// ReadPixels reads from RenderTexture.active, so the camera's target must be made
			// active before reading.
			RenderTexture.active = cam.targetTexture;
			cam.backgroundColor = Color.clear; 
			cam.Render();
			texture2D.ReadPixels(source, 0, 0);
			texture2D.Apply();
			byte[] bytes = texture2D.EncodeToPNG();
			System.IO.File.WriteAllBytes(screengrabfile_path, bytes);
			cam.clearFlags = flags;
			cam.targetTexture = current_rt;
			RenderTexture.active = active;
			GameObject.Destroy(texture2D);
		}
		
		
		/// <summary>
		/// Paths still to capture; loadNext takes from the front, so capture order follows the
		/// enumeration order of ShipData.list.
		/// </summary>
		private List<string> assetsToLoad = new List<string>();
		private int initialAssetCount;
		private GameObject lastLoaded;
		/// <summary>
		/// Empty before the first load and after a failed load, which makes cont skip all three
		/// captures of that cycle.
		/// </summary>
		private string lastLoadedName = "";
		private bool preloadResult;
		public GameObject positioner;
		public Camera shipCamera;
		public Camera buttonCamera;
		public Camera beautyCamera;
		public Camera silhouetteCamera;
		public GameObject silhouetteLight;
		private void Awake()
		{
			Service<SystemService>.GetInstance().boot();
			Service<SupervisorService>.GetInstance().setGameMode(SupervisorService.GameMode.OutOfGame, null);
			Service<SupervisorService>.GetInstance().matchInit(GameType.TitleScreen, null, null);
			IFFManager.init(Service<SupervisorService>.GetInstance().match.state.factionStates.factionDataCollection);
			populateAssetsToLoad();
			mainCampaignPackage = CampaignPackage.getCampaign("campaign/story");
		}

		private void Start()
		{
			// Adopts the ship already placed under the positioner, so the first loadNext destroys
			// it through clearLastLoaded.
			lastLoaded = positioner.GetComponentInChildren<UnitPrefabInfo>().gameObject;
		}

		public void Update()
		{
			preloadResult = cont();
		}

		/// <summary>
		/// Only missile entries are skipped. Paths that share a last segment, duplicates included,
		/// write to the same image files.
		/// </summary>
		private void populateAssetsToLoad()
		{
			foreach (KeyValuePair<string, ShipData> kv in ShipData.list)
			{
				if (kv.Value.flightMode ==  FlightModes.Missile)
				{
					continue;
				}
				assetsToLoad.Add(kv.Value.prefabName);
			}
			initialAssetCount = assetsToLoad.Count;
		}

		/// <summary>
		/// With a non-empty queue, frameStep goes 1, 2, 3, 4, then 5 resets it to 0 and loads, so
		/// the first load happens on the fifth call. After each load, frame 1 captures nothing, and
		/// frames 2 to 4 capture. After the last path is taken, frameStep still rises to 4 for the
		/// final beauty shot, and the next call sees an empty queue with frameStep 4 and stops.
		/// </summary>
		public bool cont()
		{
			if (assetsToLoad.Count == 0 && frameStep > 3)
			{
				clearLastLoaded();
				return false;
			}
			frameStep++;
			if (frameStep > 4 && assetsToLoad.Count > 0)
			{
				frameStep = 0;
			}
			if (frameStep == 0)
			{
				lastLoadedName = loadNext();
			}
			else if (frameStep == 2 && lastLoadedName != "")
			{
				// Files are named by the last segment of the Resources path, e.g. a/b/c is saved
				// as c.png.
				SimpleCaptureTransparentScreenshot(buttonCamera, Application.dataPath + "/Resources/UI/Renders/ship/" + lastLoadedName.Split('/').Last<string>() + ".png");
			}
			else if (frameStep == 3 && lastLoadedName != "")
			{
				SimpleCaptureTransparentScreenshot(silhouetteCamera, Application.dataPath + "/Resources/UI/silhouettes/ship/" + lastLoadedName.Split('/').Last<string>() + ".png");
			}
			else if (frameStep == 4 && lastLoadedName != "")
			{
				SimpleCaptureTransparentScreenshot(beautyCamera, Application.dataPath + "/Resources/UI/Renders/shipBeauty/" + lastLoadedName.Split('/').Last<string>() + ".png");
			}
			return true;
		}

		/// <summary>
		/// A ship with an OperationsControl gets preDestroy and has its ship stock destroyed before
		/// the object itself; any other object is simply destroyed.
		/// </summary>
		public void clearLastLoaded()
		{
			if (lastLoaded != null)
			{
				OperationsControl operationsControl = lastLoaded.GetComponent<OperationsControl>();
				if (operationsControl != null)
				{
					operationsControl.preDestroy(false);
					operationsControl.databaseShip.shipStock.destroy();
				}
				Destroy(lastLoaded);
			}
		}

		/// <summary>
		/// Removes the first queued path and clears the previous ship even if this load then fails.
		/// Returns the path on success, or an empty string when Resources.Load yields no
		/// GameObject.
		/// </summary>
		private string loadNext()
		{
			string result = assetsToLoad[0];
			assetsToLoad.RemoveAt(0);
			clearLastLoaded();
			GameObject gameObject = Resources.Load(result) as GameObject;
			if (gameObject != null)
			{
				lastLoaded = Instantiate<GameObject>(gameObject);
				// The instance has no parent yet, so this puts it at the world origin, where the
				// bounds and camera poses below are measured.
				setToLocalZero(lastLoaded, GameDataGlobal.find<ShipData>(result).isStation);
				OperationsControl component = lastLoaded.GetComponent<OperationsControl>();
				if (component != null)
				{
					component.setDemoItem(true);
				}
				UnitPrefabInfo upi = lastLoaded.GetComponent<UnitPrefabInfo>();
				// Turns the prefab into a static display piece: weapons off, audio sources
				// removed, lens flares dimmed to 0.1, running lights and engine objects destroyed
				// with the engines array emptied, and ReplaceMe placeholders destroyed.
				foreach (IShipWeaponController shipWeaponController in lastLoaded.GetComponentsInChildren<IShipWeaponController>())
				{
					shipWeaponController.setOn(false);
				}
				foreach (AudioSource gameObject2 in lastLoaded.GetComponentsInChildren<AudioSource>())
				{
					Destroy(gameObject2);
				}
				foreach (LensFlare lensFlare in lastLoaded.GetComponentsInChildren<LensFlare>())
				{
					lensFlare.brightness = 0.1f;
				}
				foreach (RunningLight gameObject3 in lastLoaded.GetComponentsInChildren<RunningLight>())
				{
					Destroy(gameObject3.gameObject);
				}
				if (upi != null)
				{
					for (int j = 0; j < upi.engines.Length; j++)
					{
						Destroy(upi.engines[j].gameObject);
					}
					upi.engines = new EngineInfo[0];
				}
				if (component != null)
				{
					ReplaceMe[] placeholders = component.gameObject.GetComponentsInChildren<ReplaceMe>();
					for (int i = 0; i < placeholders.Length; i++)
					{
						Destroy(placeholders[i].gameObject);
					}
				}
				if (component != null)
				{
					component.updateBounds();
				}
				// Pushes this frame's transform changes to the physics scene so the collider
				// bounds read below are current.
				Physics.SyncTransforms();
				Bounds bounds;
				Bounds q;
				Vector3 position;
				Quaternion rotation;
				Debug.Log(result);
				// Framing bounds come from the first source present: the pathfinding destination
				// collider, else the pathfinding collider (each grown by the other colliders
				// beneath it), else the first renderer under shipModel, else a unit cube at the
				// origin.
				if (upi == null)
				{
					bounds = new Bounds(Vector3.zero, Vector3.one);
				}
				else if (upi.pathfindingDestinationCollider != null)
				{
					Debug.Log("PathfDest");
					var b = upi.pathfindingDestinationCollider.bounds;
					Bounds bounds2 = new Bounds(b.center, b.size);
					foreach (Collider collider in upi.pathfindingDestinationCollider.GetComponentsInChildren<Collider>())
					{
						if (collider != upi.pathfindingDestinationCollider)
						{
							bounds2.Encapsulate(collider.bounds);
						}
					}
					bounds = bounds2;
				}
				else if (upi.pathfindingCollider != null)
				{
					Debug.Log("Pathf");
				
					var b1 = upi.pathfindingCollider.bounds;
					Bounds bounds2 = new Bounds(b1.center, b1.size);
					foreach (Collider collider in upi.pathfindingCollider.GetComponentsInChildren<Collider>())
					{
						if (collider != upi.pathfindingCollider)
						{
							bounds2.Encapsulate(collider.bounds);
						}
					}
					bounds = bounds2;
				}
				else if (upi.shipModel != null)
				{
					bounds = upi.shipModel.GetComponentInChildren<Renderer>().bounds;
				}
				else
				{
					bounds = new Bounds(Vector3.zero, Vector3.one);
				}
			
				if (upi != null && upi.shipModel != null)
				{
					q = upi.shipModel.GetComponentInChildren<Renderer>().bounds;
				}
				else
				{
					q = new Bounds(Vector3.zero, Vector3.one);
				}
				Debug.Log(q.center);
			
				buttonCamera.transform.localRotation = Quaternion.identity;
				// Places the button camera at 2 × menuRadius back along local Z, e.g. menuRadius
				// 25 gives z = -50, then turns it toward half of q's center.
				buttonCamera.transform.localPosition = new Vector3(0f, 0f, -GameDataGlobal.find<ShipData>(result).menuRadius * 2);
				buttonCamera.transform.LookAt(q.center * 0.5f);
			
				// Keeps the beauty camera's rotation and moves it back along its forward axis to
				// 1.5 × radius from the world origin, e.g. radius 40 gives 60 units.
				beautyCamera.transform.position = -beautyCamera.transform.forward * GameDataGlobal.find<ShipData>(result).radius*1.5f;
			
				silhouetteCamera.transform.position = new Vector3(0f, 1f, 0f);
				silhouetteCamera.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
				// The silhouette camera's final pose is whatever this returns for bounds; the
				// straight-down pose from y = 1 is set just before the call.
				silhouetteCamera.GetPerspectiveFocusTransforms(out position, out rotation, bounds, 0);
				silhouetteCamera.transform.position = position;
				silhouetteCamera.transform.rotation = rotation;
			
				// Only the first campaign faction whose preferred ships and stations list this
				// prefab is applied. With no match or no OperationsControl, no faction is set.
				for (int i = 0; i < mainCampaignPackage.factionData.factions.Count; i++)
				{
					if (mainCampaignPackage.factionData.factions[i].preferredShipsAndStations.Count(x => x.shipDataPrefabName == result) > 0)
					{
						if (component == null)
						{
							break;
						}
						component.iff.setFaction(mainCampaignPackage.factionData.factions[i], true, true, false);
						break;
					}
				}
			}
			else
			{
				Debug.LogWarning("Could not load: " + result);
				return "";
			}
			// Runs only after a successful load.
			lastLoaded.transform.SetParent(positioner.transform);
			// SetParent keeps the world pose, so the ship is zeroed again, now relative to the
			// positioner, after the cameras were placed.
			setToLocalZero(lastLoaded, GameDataGlobal.find<ShipData>(result).isStation);
			return result;
		}

		/// <summary>
		/// Stations are turned 180 degrees about Y; other ships get identity rotation.
		/// </summary>
		public void setToLocalZero(GameObject go, bool isStation)
		{
			go.transform.localPosition = Vector3.zero;
			if (!isStation)
			{
				go.transform.localRotation = Quaternion.identity;
				return;
			}
			go.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
		}
		private int frameStep;
		private JALNERO.Core.Data.CampaignPackage mainCampaignPackage;
	}
}
