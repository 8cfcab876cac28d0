/*
 * Places a marker over one ship part on screen each frame, with a hull bar, a leader line toward
 * the ship, a label and a mission target icon. setSubsystem must run before Start, which reads
 * partController's game data and the starting hull. LateUpdate projects the part and the ship with
 * the scene camera and fills the bar from h. It then updates visibility, line angle and mission
 * icon, and once the part object is gone the marker destroys itself. The inner content shows only
 * in front of the camera, and then only within hullDamageChangeTime seconds of a hull change or
 * while the ship's active UI is hovered.
 */
using JALNERO.Core;
using JALNERO.Core.Data;
using JALNERO.Core.Database.Localization;
using JALNERO.Core.Events.Args;
using JALNERO.Core.Tactical;
using JALNERO.Core.Tactical.Ship;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JALNERO.UI.Tactical.ShipUI
{
    public class TurretUI : MonoBehaviour
    {

        /// <summary>
        /// Seconds the inner content stays visible after the part's hull value changes.
        /// </summary>
        public float hullDamageChangeTime = 2f;
        public ITargettablePart partController = null;

        public OperationsControl ops;
        public ShipUI shipUI;
        public Image healthBar;
        public Image angledLine;
        public Image line;
        public Image healthBarOuter;
        public TextMeshProUGUI label;
        public Image missionTargetDestroy;
        Transform cameraTransform;
        public GameObject inner;

        /// <summary>
        /// Null when the part has no hull, in which case the hull bar and the change timer are
        /// skipped.
        /// </summary>
        public Hull h;
        public RectTransform rt;

        public float hullAtLastCheck = 0;
        public float hullDamageChangeHideAt = 0;
        public TacticalSceneService sceneService;
        void Start()
        {
            rt = (RectTransform)transform;
            sceneService = Service<TacticalSceneService>.GetInstance();
            // Start positions are stored unmirrored; updateAngle scales them by plus or minus 1 on
            // each axis.
            lineStartPos = line.rectTransform.localPosition;
            healthBarOuterStartPos = healthBarOuter.rectTransform.localPosition;
         

            cameraTransform = sceneService.getCamera().transform;
            GameData d = partController.getGameData();
            
            if (d != null)
            {
                label.text = Localize.GetText(d.getTranslationKey("displayName"), d.displayName);
            }

            if(partController!=null)
            {
                if (h != null)
                {
                    hullAtLastCheck = h.getHull();
                }
            }
        }

        void updateMissionIcons(bool amInFrontOfCamera)
        {
            // Behind the camera the icon is hidden and the mission flag is not read.
            if(amInFrontOfCamera == false)
            {
                if(missionTargetDestroy.gameObject.activeSelf == true)
                {
                    missionTargetDestroy.gameObject.SetActive(false);
                }
                return;
            }
            else
            {
                // SetActive is called only when the icon's state differs from ops.missionInfo.
                if (missionTargetDestroy.gameObject.activeSelf != ops.missionInfo.amDestroyTurretsTarget)
                {
                    missionTargetDestroy.gameObject.SetActive(ops.missionInfo.amDestroyTurretsTarget);
                }
            }
        }

        void LateUpdate()
        {

            // Comparing as Component uses Unity's null check, which also treats a destroyed object
            // as null; in that case the marker destroys itself.
            if ((Component)partController != null)
            {
                Vector2 screenPos = (Vector2)sceneService.getCamera().WorldToScreenPoint(partController.getGameObject().transform.position);
                rt.position = screenPos;

                Vector2 shipPos = sceneService.getCamera().WorldToScreenPoint(ops.gameObject.transform.position);

                if (h != null)
                {
                    // For example, 30 of 120 hull gives a fill of 0.25.
                    float hullPercent = ((float)h.getHull() / (float)h.getMaxHull());
                    healthBar.fillAmount = hullPercent;
                    healthBar.color = Colors.getBarColor(hullPercent, Bars.Hull);
                }

                // Computed once and shared by the state update and the mission icon update.
                bool inFrontOfCamera = amInFrontOfCamera();

                updateState(inFrontOfCamera);
                updateAngle(screenPos, shipPos);
                updateMissionIcons(inFrontOfCamera);

            
                }
            else
            {
                Destroy(this.gameObject);
            }
        }

        public void setSubsystem(OperationsControl ops, ITargettablePart p, ShipUI shipUI)
        {
            partController = p;
            this.ops = ops;
            this.shipUI = shipUI;
            h = null;
            IHasHull hP = p as IHasHull;
            if(hP != null)
            {
                
                h = hP.getHullObject();
            }
        }


        bool amInFrontOfCamera()
        {
            // A negative dot product with the camera's forward means the part is behind the
            // camera.
            Vector3 cameraToPart = partController.getGameObject().transform.position - GameManager.mainCamera.transform.position;
            if (Vector3.Dot(cameraToPart, GameManager.mainCamera.transform.forward) < 0)
            {
                return false;
            }
            return true;
        }

        public void updateState(bool inFrontOfCamera)
        {

            if (partController != null)
            {
                if (h != null)
                {
                    // Any change, damage or repair, restarts the timer; a change at time 10 with
                    // the default of 2 keeps the content visible until time 12.
                    if (hullAtLastCheck != h.getHull())
                    {
                        hullAtLastCheck = h.getHull();
                        hullDamageChangeHideAt = Time.time + hullDamageChangeTime;
                    }
                }
            }

            if (inFrontOfCamera == false)
            {
                inner.SetActive(false);
            }
            else if (shipUI.isActive())
            {
                // While the ship's UI is active, hover or a recent change shows the content;
                // otherwise only a recent change does.
                if (shipUI.isActiveFromMouse || (hullDamageChangeHideAt > Time.time))
                {
                    inner.SetActive(true);
                }
                else
                {
                    inner.SetActive(false);
                }
            }
            else
            {
                if (hullDamageChangeHideAt > Time.time)
                {
                    inner.SetActive(true);
                    
                }
                else
                {
                    inner.SetActive(false);
                }
            }
            

            // Parts that are not highlightable leave the label in whatever state it already has.
            if(partController is IHighlightable)
            {
                if (((IHighlightable)partController).isHighlighted())
                {
                    label.gameObject.SetActive(true);
                }
                else
                {
                    label.gameObject.SetActive(false);
                }
            }
           
        }

        /// <summary>
        /// Starts at (1, -1), so a first call in that quadrant leaves the rotation and positions as
        /// authored.
        /// </summary>
        Vector2 currentAngle = new Vector2(1, -1);
        Vector2 lineStartPos = new Vector2(0, 0);
        Vector2 healthBarOuterStartPos = new Vector2(0, 0);
        public void updateAngle(Vector2 me, Vector2 ship)
        {
            Vector2 newAngle = Vector2.zero;

            // Ties count as -1, so equal coordinates fall to the lower or left side.
            if (me.y > ship.y)
            {
                newAngle.y = 1;
            }
            else
            {
                newAngle.y = -1;
            }

            if (me.x > ship.x)
            {
                newAngle.x = 1;
            }
            else
            {
                newAngle.x = -1;
            }

            // Transforms are written only when the quadrant changes.
            if (newAngle != currentAngle)
            {
                currentAngle = newAngle;
                // The quadrant picks the rotation: (1, 1) gives 45 degrees, (-1, 1) gives 135,
                // (-1, -1) gives 225, and (1, -1) gives 315.
                if (currentAngle.x > 0 && currentAngle.y > 0)
                {
                   angledLine.rectTransform.rotation = Quaternion.Euler(new Vector3(0, 0, 45f));
                }
                else if (currentAngle.x < 0 && currentAngle.y > 0)
                {
                    angledLine.rectTransform.rotation = Quaternion.Euler(new Vector3(0, 0, 135f));
                }
                else if (currentAngle.x < 0 && currentAngle.y < 0)
                {
                    angledLine.rectTransform.rotation = Quaternion.Euler(new Vector3(0, 0, 225f));
                }
                else
                {
                    angledLine.rectTransform.rotation = Quaternion.Euler(new Vector3(0, 0, 315f));
                }

                // Mirrors the stored offsets; for example, a start position of (40, 10) with angle
                // (-1, 1) becomes (-40, 10).
                line.rectTransform.localPosition = Vector2.Scale(lineStartPos, currentAngle);
                healthBarOuter.rectTransform.localPosition = Vector2.Scale(healthBarOuterStartPos, currentAngle);
            }
        }

        /// <summary>
        /// Re-evaluates the mission icon as soon as a mission condition changes, outside the
        /// LateUpdate cycle.
        /// </summary>
        public void missionStateChangeHandler(object sender, MissionConditionArgs e)
        {
            updateMissionIcons(amInFrontOfCamera());
        }
    }
}
