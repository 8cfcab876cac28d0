/*
 * Interactive viewer that steps through ship prefabs with the arrow keys and shows one at a time,
 * spinning, beside its info panels. Awake boots services and builds the list, and Start removes
 * the ship already under the positioner and hides the panels. Update picks an index for loadNext,
 * which strips the instance to a display piece, applies a faction and raises awaitingData. The
 * next LateUpdate hides the panels, applies the slice textures at amount 1 and schedules showData
 * one second later; showData fills the panels and tweens the slice amount back to 0.
 */
using System.Collections.Generic;
using System.Linq;
using JALNERO.Core.Data;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Tactical;
using JALNERO.Core.Tactical.Ship;
using JALNERO.Export.UnitPrefab;
using JALNERO.UI.Animation;
using JALNERO.UI.CampaignManager.Fitting;
using JALNERO.UI.Common.BarStats;
using JALNERO.Sys;
using UnityEngine;
using UnityEngine.UI;

namespace JALNERO.Core.DevViewers
{
	public class ShipSpinner : MonoBehaviour
	{
		/// <summary>
		/// clearData resets awaitingData, so this reveal sequence starts once per successful load.
		/// </summary>
		public void LateUpdate()
		{
			if (awaitingData)
			{
				clearData();
				LeanTween.delayedCall(1f, new System.Action(showData));
				setSlice(lastLoaded);
				updateSlice(1f);
			}
		}

		public void clearData()
		{
			awaitingData = false;
			shipInfo.gameObject.SetActive(false);
			backgroundInfoListController.gameObject.SetActive(false);
		}

		/// <summary>
		/// Assumes the current ship has an OperationsControl; its databaseShip supplies the stock
		/// for ShipInfo and the ShipData for name, icon and background text.
		/// </summary>
		public void showData()
		{
			shipInfo.gameObject.SetActive(true);
			backgroundInfoListController.gameObject.SetActive(true);
			
			var c = lastLoaded.GetComponent<OperationsControl>();
			shipInfo.populateShipData(c.databaseShip.shipStock);
			backgroundInfoListController.init(c.databaseShip.shipData, new string[] { "backgroundInfo" });
			startUnslice();
			
			shipName.setText(c.databaseShip.shipData.getDisplayName());
			shipIcon.sprite = c.databaseShip.shipData.sprite;
			loadNoise.Play();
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
		private List<string> assetsToLoad = new List<string>();
		private int initialAssetCount;
		private GameObject lastLoaded;
		private bool preloadResult;
		public GameObject positioner;
		public Camera camera;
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
			lastLoaded = positioner.GetComponentInChildren<UnitPrefabInfo>().gameObject;
			clearLastLoaded();
			clearData();
		}

		/// <summary>
		/// -1 means nothing has been chosen yet, so the first right press loads index 0.
		/// </summary>
		private int loadedIndex = -1;
		/// <summary>
		/// Both keys clamp the index to the list, so pressing at either end reloads the same ship,
		/// e.g. with 12 entries, right at index 11 loads 11 again. The current ship turns 20
		/// degrees per second about its local Y axis.
		/// </summary>
		public void Update()
		{
			if (Input.GetKeyUp(KeyCode.RightArrow))
			{
				loadedIndex++;
				if(loadedIndex > assetsToLoad.Count-1)
				{
					loadedIndex = assetsToLoad.Count-1;
				}
				loadNext(loadedIndex);
			}
			if (Input.GetKeyUp(KeyCode.LeftArrow))
			{
				loadedIndex--;
				if(loadedIndex < 0)
				{
					loadedIndex = 0;
				}
					loadNext(loadedIndex);
			}
			
			if (lastLoaded != null)
			{
				lastLoaded.transform.Rotate(new Vector3(0f,20f*Time.deltaTime,0f));
			}
		}

		private void populateAssetsToLoad()
		{
			// Drops missiles and any prefab whose name contains "debris" in any letter case. The
			// list keeps all its entries because loadNext selects by index.
			assetsToLoad = ShipData.list.Values.Where(x=>x.flightMode  != FlightModes.Missile && !x.prefabName.ToLower().Contains("debris")).Select(x=>x.prefabName).ToList();
			initialAssetCount = assetsToLoad.Count;
		}

		/// <summary>
		/// A ship with an OperationsControl gets preDestroy and has its ship stock destroyed before
		/// the object itself is destroyed.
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
		/// Reads the list by index without removing anything. If the load fails, the previous ship
		/// is already cleared, the path is still returned and awaitingData stays false, so the
		/// panels are not refreshed.
		/// </summary>
		private string loadNext(int indexToLoad)
		{
			string result = assetsToLoad[indexToLoad];
			clearLastLoaded();
			GameObject gameObject = Resources.Load(result) as GameObject;
			if (gameObject != null)
			{
				lastLoaded = Instantiate<GameObject>(gameObject);
				// With no parent yet, this zeroes the instance in world space before it is
				// stripped and measured.
				setToLocalZero(lastLoaded, GameDataGlobal.find<ShipData>(result).isStation);
				OperationsControl component = lastLoaded.GetComponent<OperationsControl>();
				if (component != null)
				{
					component.setDemoItem(true);
				}
				UnitPrefabInfo upi = lastLoaded.GetComponent<UnitPrefabInfo>();
				// Weapons off, audio sources removed, lens flares dimmed to 0.1, running lights
				// and engine objects destroyed and the engines array emptied.
				foreach (IShipWeaponController shipWeaponController in lastLoaded.GetComponentsInChildren<IShipWeaponController>())
				{
					shipWeaponController.setOn(false);
				}
				foreach (AudioSource audioSource in lastLoaded.GetComponentsInChildren<AudioSource>())
				{
					Destroy(audioSource);
				}
				foreach (LensFlare lensFlare in lastLoaded.GetComponentsInChildren<LensFlare>())
				{
					lensFlare.brightness = 0.1f;
				}
				foreach (RunningLight runningLight in lastLoaded.GetComponentsInChildren<RunningLight>())
				{
					Destroy(runningLight.gameObject);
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
					component.updateBounds();
				}
				// Pushes this frame's transform changes to the physics scene so the collider
				// bounds read below are current.
				Physics.SyncTransforms();
				Bounds bounds;
				Debug.Log(result);
				if (upi == null)
				{
					bounds = new Bounds(Vector3.zero, Vector3.one);
				}
				else if (upi.pathfindingDestinationCollider != null)
				{
					Debug.Log("PathfDest");
					var colliderBounds = upi.pathfindingDestinationCollider.bounds;
					Bounds combined = new Bounds(colliderBounds.center, colliderBounds.size);
					foreach (Collider collider in upi.pathfindingDestinationCollider.GetComponentsInChildren<Collider>())
					{
						if (collider != upi.pathfindingDestinationCollider)
						{
							combined.Encapsulate(collider.bounds);
						}
					}
					bounds = combined;
				}
				else if (upi.pathfindingCollider != null)
				{
					Debug.Log("Pathf");
					var colliderBounds = upi.pathfindingCollider.bounds;
					Bounds combined = new Bounds(colliderBounds.center, colliderBounds.size);
					foreach (Collider collider in upi.pathfindingCollider.GetComponentsInChildren<Collider>())
					{
						if (collider != upi.pathfindingCollider)
						{
							combined.Encapsulate(collider.bounds);
						}
					}
					bounds = combined;
				}
				else if (upi.shipModel != null)
				{
					bounds = upi.shipModel.GetComponentInChildren<Renderer>().bounds;
					Debug.Log("Renderer");
				}
				else
				{
					bounds = new Bounds(Vector3.zero, Vector3.one);
				}
				Debug.Log(bounds.center);
				// Only the first campaign faction that lists this prefab among its preferred ships
				// and stations is applied, and only when an OperationsControl exists.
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
				// Tells LateUpdate to start the reveal for this ship.
				awaitingData = true;
			}
			else
			{
				Debug.LogWarning("Could not load: " + result);
				return result;
			}
			lastLoaded.transform.SetParent(positioner.transform);
			setToLocalZero(lastLoaded, GameDataGlobal.find<ShipData>(result).isStation);
			// Sets the camera at menuRadius back along local Z, e.g. menuRadius 30 gives z = -30.
			camera.transform.localPosition = new Vector3(0f, 0f, -GameDataGlobal.find<ShipData>(result).menuRadius);
			return result;
		}
		
		
		private int frameStep;
		private JALNERO.Core.Data.CampaignPackage mainCampaignPackage;
		public ShipInfo shipInfo;
		public StatListController backgroundInfoListController;
		
		private bool awaitingData;
		public Texture2D replacementSliceTexture;

		/// <summary>
		/// Renderer.material gives each renderer its own material instance, so both slice textures
		/// change only on this ship.
		/// </summary>
		public void setSlice(GameObject go)
		{
			var rends = go.GetComponentsInChildren<Renderer>();

			for (int i = 0; i < rends.Length; i++)
			{
				rends[i].material.SetTexture("_Slice_texture", replacementSliceTexture);
				rends[i].material.SetTexture("_SliceGuide", replacementSliceTexture);
			}
		}
		/// <summary>
		/// Sets amount 1 at once, then LeanTween drives it from 1 to 0 over one second on
		/// lastLoaded, calling updateSlice at each step.
		/// </summary>
		public void startUnslice()
		{
			updateSlice(1f);
			LeanTween.value(lastLoaded, 1f, 0f, 1f).setOnUpdate(new System.Action<float>(updateSlice));
		}
		/// <summary>
		/// Writes one _SliceAmount to every renderer under the current ship: 1 on load, then the
		/// tween's values down to 0.
		/// </summary>
		public void updateSlice(float amount)
		{
			var rends = lastLoaded.GetComponentsInChildren<Renderer>();

			for (int i = 0; i < rends.Length; i++)
			{
				rends[i].material.SetFloat("_SliceAmount", amount);
			}
		}
		
		public TextPrinter shipName;
		public Image shipIcon;
		
		public AudioSource loadNoise;
	}
}
