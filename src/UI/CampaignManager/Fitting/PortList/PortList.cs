/*
 * Keeps a horizontal list of port buttons in step with the ports of the selected ship. It also
 * draws a diagram line from the item selector to the selected or hovered port in the 3D ship view,
 * and toggles scroll arrows when the list is wider than its viewport. updateList runs on each
 * PortFitting event: it creates buttons for new ports and re-inits existing ones, but only queues
 * buttons for ports that are gone. Update then removes the queued buttons. init must supply the
 * ship selection controller before the first Update, since Update dereferences it every frame.
 */
using System.Collections.Generic;
using System.Linq;
using JALNERO.Core;
using JALNERO.Core.Events.Args;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Supervisor;
using JALNERO.UI.Common.ItemView;
using JALNERO.UI.Interfaces;
using UnityEngine;
using UnityEngine.UI;

namespace JALNERO.UI.CampaignManager.Fitting.PortList
{
	public class PortList : MonoBehaviour
	{
		public GameObject portListItemTemplateTurret;
		public GameObject portListItemTemplateModule;
		public GameObject moduleListContainer;
		public GameObject turretListContainer;

		public DiagramLine diagramLine;
		public DiagramLine diagramLine_fromHardpointButton;
		public DiagramLine diagramLine_toInfoBox;
		public RectTransform rt;
		public RectTransform container;
		public RectTransform cameraViewport;
		public RectTransform cameraViewportImage;
		public RectTransform fittingItemSelectorContainer;

		//Scroll Rect stuff
		[Header("Scroll area stuff")]
		private int buttonCheckNeeded = 0;
		public ScrollRect scrollRect;
		public GameObject leftArrow;
		public GameObject rightArrow;
		public RectTransform listContainer;
		public RectTransform viewport;
		public GameObject divider;

		/// <summary>
		/// Keyed by port entry, so each port has at most one button across rebuilds.
		/// </summary>
		public Dictionary<ReplaceMe, PortButton> listedPorts = new Dictionary<ReplaceMe, PortButton>();
		/// <summary>
		/// Ports whose buttons are due for removal. updateList fills this list and Update empties
		/// it.
		/// </summary>
		public List<ReplaceMe> toRemove = new List<ReplaceMe>();
		/// <summary>
		/// Buttons that receive highlight refreshes in updateSelectedStates. Each button is added
		/// and removed here together with its listedPorts entry.
		/// </summary>
		public List<ISelectable> selectables = new List<ISelectable>();

		private IFittingShipSelectionController fittingShipSelectionController;

		private Canvas canvas;
		private RectTransform canvasRect;
		private Vector2 port3dPosition;

		/// <summary>
		/// The templates are hidden so that only their copies show. The root canvas's RectTransform
		/// is cached because its scale is used to convert positions in updateDiagramLine.
		/// </summary>
		void  Awake() 
		{
			portListItemTemplateTurret.SetActive(false);
			portListItemTemplateModule.SetActive(false);
			canvas = GetComponentInParent<Canvas>().rootCanvas;
			canvasRect = canvas.GetComponent<RectTransform>();
		}

		public IFittingShipSelectionController getFittingController()
		{
			return fittingShipSelectionController;
		}

		public void init(IFittingShipSelectionController ssc)
		{
			Debug.Log("SET");
			fittingShipSelectionController = ssc;
		}

		void Start()
		{
			JALNERO.Service<JALNERO.Core.Supervisor.SupervisorService>.GetInstance().events.PortFitting += this.updateFromFitting;
			rt = (RectTransform)this.transform;
		}

		void OnDestroy()
		{
			JALNERO.Service<JALNERO.Core.Supervisor.SupervisorService>.GetInstance().events.PortFitting -= this.updateFromFitting;
		}

		void Update()
		{
			// Removes old ports
			for (int i = 0; i < toRemove.Count; i++)
			{
				// Removal happens here rather than in updateList, which enumerates listedPorts;
				// modifying a dictionary during its enumeration throws.
				PortButton portButton = listedPorts[toRemove[i]].GetComponent<PortButton>();
				UIController.removeButton(listedPorts[toRemove[i]].gameObject);
				selectables.Remove((ISelectable)portButton);
				listedPorts.Remove(toRemove[i]);
			}
            // After any removal the layout is rebuilt at once and the scroll position is reset to
            // the start.
            if (toRemove.Count > 0)
            {
				toRemove.Clear();
                LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)scrollRect.transform);
				scrollRect.horizontalNormalizedPosition = 0;
			}

            // This adjusts the line between the helpbox and the selected port.
            if (fittingShipSelectionController.getSelectedShip() != null && fittingShipSelectionController.getSelectedPort() != null)
			{
				updateDiagramLine();
			}
			else
			{
				diagramLine.gameObject.SetActive(false);
			}


			//Scroll Rect stuff
			if (buttonCheckNeeded > 0)
				buttonCheckNeeded--;

			// updateList sets the counter to 3, so this check runs on the second Update after it
			// (3 to 2, then 2 to 1) and then stops once the counter reaches 0. The arrows appear
			// only when the list is wider than its viewport.
			if (buttonCheckNeeded == 1)
			{
				if (viewport.rect.width < listContainer.rect.width)
				{
					leftArrow.SetActive(true);
					rightArrow.SetActive(true);
				}
				else
				{
					leftArrow.SetActive(false);
					rightArrow.SetActive(false);
				}
			}
		}

		private void updateDiagramLine()
		{
			Camera shipCamera;
			shipCamera = ItemViewService.GetInstance().getCamera();

			diagramLine.gameObject.SetActive(true);

			// A hovered port takes precedence over the selected port as the line's end point.
			if (fittingShipSelectionController.getHoverPort() != null)
				port3dPosition = shipCamera.GetComponent<Camera>().WorldToScreenPoint(fittingShipSelectionController.getHoverPort().transform.position);
			else
				port3dPosition = shipCamera.GetComponent<Camera>().WorldToScreenPoint(fittingShipSelectionController.getSelectedPort().transform.position);


			// Offsets the screen point by the viewport image's position divided by the canvas
			// scale, using the x scale for both axes.
			port3dPosition += new Vector2(cameraViewportImage.position.x / canvasRect.localScale.x, cameraViewportImage.position.y / canvasRect.localScale.x);

			diagramLine.fromIsFromUi = true;
			// The line starts 76 units below the item selector container, scaled by the canvas.
			diagramLine.from = new Vector2(fittingItemSelectorContainer.position.x, fittingItemSelectorContainer.position.y - 76 * canvasRect.localScale.x);
			diagramLine.to = port3dPosition;
		}

		public void updateFromFitting(object sender, GameEventArgs e)
		{
			updateList(null, null);
			updateSelectedStates();
		}

		public void updateList(object sender, GameEventArgs e)
		{

			leftArrow.SetActive(false);
			rightArrow.SetActive(false);

            foreach (KeyValuePair<ReplaceMe, PortButton> listedPort in listedPorts)
			{
				// With no ship selected, every listed button is queued. Ports already queued are
				// skipped, because this can run several times before Update empties the queue.
				if (fittingShipSelectionController.getSelectedShip() == null || !fittingShipSelectionController.getSelectedShipPorts().Contains(listedPort.Key))
				{
                    if (!toRemove.Contains(listedPort.Key))
                    {
						toRemove.Add(listedPort.Key);
					}
				}
			}

			GameObject template;
			int portCount = 0;
			int turretCount = 0;

			// portCount counts every non-turret port. A container is shown only when it has at
			// least one port, and the divider only when both containers are shown.
			if (fittingShipSelectionController.getSelectedShip() != null)
			{
                for (int i = 0; i < fittingShipSelectionController.getSelectedShipPorts().Length; i++)
                {
					if (listedPorts.ContainsKey(fittingShipSelectionController.getSelectedShipPorts()[i]) == false)
					{
						if (fittingShipSelectionController.getSelectedShipPorts()[i].subsystemType == SubsystemTypes.Turret)
						{
							template = portListItemTemplateTurret;
							turretCount++;
						}
						else
						{
							template = portListItemTemplateModule;
							portCount++;
						}
						PortButton portButton = UIController.createFromTemplate(template, true).GetComponent<PortButton>();
						selectables.Add(portButton);
						portButton.init(fittingShipSelectionController.getSelectedShipPorts()[i], fittingShipSelectionController);
						listedPorts.Add(fittingShipSelectionController.getSelectedShipPorts()[i], portButton);
					}
					else
					{
						if (fittingShipSelectionController.getSelectedShipPorts()[i].subsystemType == SubsystemTypes.Turret)
						{
							turretCount++;
						}
						else
						{
							portCount++;
						}
						listedPorts[fittingShipSelectionController.getSelectedShipPorts()[i]].init(fittingShipSelectionController.getSelectedShipPorts()[i], fittingShipSelectionController);
					}
				}
				turretListContainer.SetActive(turretCount > 0);
				moduleListContainer.SetActive(portCount > 0);
				divider.SetActive(turretListContainer.activeSelf && moduleListContainer.activeSelf);
			}

			buttonCheckNeeded = 3;
		}

		public void updateSelectedStates()
		{
			for (int i = 0; i < selectables.Count; i++)
			{
				selectables[i].updateHighlightState();
			}
		}
	}
}
