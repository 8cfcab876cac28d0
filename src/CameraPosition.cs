/*
 * Drives an orbit camera around a focus point object that it creates itself. In each gameplay
 * LateUpdate, the positions of the target list are averaged into the focus point. Follower
 * position, rotation and distance are then smoothed toward the desired values, and the camera is
 * set on the follower, backed off along the follower rotation and aimed back at it. Named scroll
 * inputs and middle-mouse drags move the focus point and drop the targets; right-mouse drags
 * change the orbit angles; the wheel changes distance, or field of view in zoom mode. While the
 * PlayableDirector plays, the camera hangs from a tracker object and gameplay logic is skipped
 * until exitCutscene hands control back.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using JALNERO;
using static JALNERO.Core.Data.GameState.StateData.TacticalStateData;
using JALNERO.Core.GameState;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.GBInput;
using JALNERO.Core.DFScript.Missions.Conditions;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Tactical.AnimationTools;
using JALNERO.Core.Tactical.Ship;
using JALNERO.Core;
using JALNERO.Core.Events.Args;

public class CameraPosition : MonoBehaviour, IGameState<CameraStateData>
{
    /// <summary>
    /// When true, targets are not averaged into the focus point, the focus-distance catch-up is
    /// zero and setLockDistance is skipped.
    /// </summary>
    public bool ignoreFocusSetting;
    /// <summary>
    /// When true, the scroll wheel changes cameraTargetFov, clamped to the FOV range, instead of
    /// cameraDistance.
    /// </summary>
    public bool zoomCamera;

    /// <summary>
    /// When set, the right and middle mouse buttons decide rotationOn and verticalMoveOn every
    /// gameplay frame.
    /// </summary>
    [Header("Settings")]
    public bool manageInputs;

    /// <summary>
    /// Buttons are then read only while the pointer is off GUI. An already active rotate or
    /// vertical move keeps them read, so releasing a drag over GUI still ends it.
    /// </summary>
    public bool respectMouseOverGuiIfManaged;

    public bool rotationOn;
    public bool verticalMoveOn;

    /// <summary>
    /// How far the focus point jumped to the target average this frame; zero with no targets, when
    /// focus is ignored, or on a frame where a target was just set.
    /// </summary>
    public float cameraFocusPointSpeed;

    /// <summary>
    /// Smoothed position the camera actually orbits; it trails the focus point.
    /// </summary>
    public Vector3 cameraFocusPointFollower;
    /// <summary>
    /// Smoothed orbit rotation; the camera is placed along its forward axis, cameraDistanceFollower
    /// away from the follower position.
    /// </summary>
    public Quaternion cameraFocusRotationFollower;

    /// <summary>
    /// Cleared whenever fewer than two targets remain or the wheel zooms out.
    /// </summary>
    public bool controlCameraDistance;

    [Header("State")]
    public List<GameObject> targetObject = new List<GameObject>();
    public GameObject cameraFocusPoint;
    public GameObject cameraPitchReference;

    /// <summary>
    /// Desired orbit angles in degrees; pitch (x) is kept within -85..85 by mouse rotation, and
    /// only yaw (y) is copied onto the focus point.
    /// </summary>
    public Vector3 cameraFocusPointRotation = Vector3.zero;
    /// <summary>
    /// Target distance; enforceDistances clamps it after the camera is placed, and the follower
    /// distance catches up over the following frames.
    /// </summary>
    public float cameraDistance = 100f;
    /// <summary>
    /// True moves the focus point in its own yaw-only frame, so movement stays level; false moves
    /// it along the camera's forward and right axes.
    /// </summary>
    public bool moveOnWorldAxis = true;

    private float movementSpeed = 800.0f;
    private float movementSpeedMouse = 160.0f;
    private float movementSpeedFastMultiplier = 4.0f;
    private float movementSpeedGlobalMultiplier = 1.0f;
    private float turnSpeed = 0.5f;
    /// <summary>
    /// Wheel steps scale with the current distance: wheel -0.1 at distance 100 with a 0.016 s frame
    /// gives 0.1 * 100 * 120 * 0.016 = 19.2 units of distance.
    /// </summary>
    private float zoomSpeed = 120.0f;

    /// <summary>
    /// Unless ignoreFocusSetting is set, setLockDistance overwrites the minimum every gameplay
    /// frame.
    /// </summary>
    public float maximumCameraDistance = 1000f;
    public float minimumCameraDistance = 10f;

    public float minCameraFov = 16f;
    public float maxCameraFov = 70f;

    public bool isTravelling;

    [Header("Dynamic")]
    public Vector3 targetsMin = Vector3.zero;
    public Vector3 targetsMax = Vector3.zero;
    /// <summary>
    /// Lerped toward cameraDistance at 8 times the unscaled frame time each gameplay frame.
    /// </summary>
    public float cameraDistanceFollower = 100f;
    /// <summary>
    /// In zoom mode the real field of view lerps toward this at 3 times the unscaled frame time.
    /// </summary>
    public float cameraTargetFov = 60f;

    // Cutscene
    private PlayableDirector playableDirector;
    private Animator animator;

    private bool cutscenePlaying;
    /// <summary>
    /// Root object the camera is parented to during cutscenes, so animated camera motion is
    /// relative to it.
    /// </summary>
    private GameObject cutsceneParentTracker;
    private Transform cutsceneParent;
    private bool cutsceneSkipTime;

    // Stored state
    private Vector3 storedCameraPos = Vector3.zero;
    private Quaternion storedCameraRotation = Quaternion.identity;

    // Temporaries
    private bool targetHasBeenSetThisFrame;
    private float distanceToLerp;
    private float lockDistanceMinRadius = 10f;
    /// <summary>
    /// When true, the follower position snaps straight to the focus point; losing a target and
    /// every focus, position or distance setter here reset it to false.
    /// </summary>
    public bool cameraIsLocked = false;
    private float scrollWheelInput;
    private Camera thisCamera;
    private OperationsControl targetOps;
    private float finalMovementSpeed;

    private int targetCount;
    /// <summary>
    /// How much farther the focus point got from the follower this frame, used as the MoveTowards
    /// step.
    /// </summary>
    private float focusDistanceChangeFromUs;
    private Vector3 targetPositionAverage = Vector3.zero;
    private Vector3 targetPositionTotal = Vector3.zero;
    private Vector3 cameraFocusPointLastFrame = Vector3.zero;

    private float horizontalRotation;
    private float verticalRotation;

    private float horizontalMove;
    private float verticalMove;

    public void setIgnoreFocusSetting(bool newFocus)
    {
        ignoreFocusSetting = newFocus;
    }

    /// <summary>
    /// The minimum set here lasts only until the next gameplay frame's setLockDistance, unless
    /// ignoreFocusSetting is true.
    /// </summary>
    public void setCameraDistanceLimits(float min, float max)
    {
        minimumCameraDistance = min;
        maximumCameraDistance = max;
    }

    public void setCameraMovementSpeedMultiplier(float m)
    {
        movementSpeedGlobalMultiplier = m;
    }

    /// <summary>
    /// Zero distance puts the camera on the focus point, and zoom mode turns the wheel into a FOV
    /// control. Unless ignoreFocusSetting is set, the next setLockDistance raises the distance back
    /// to 10, because its minimum radius is 10 even with no targets.
    /// </summary>
    public void switchToFirstPersonPivot()
    {
        moveOnWorldAxis = false;
        zoomCamera = true;
        clearCameraFocus();
        cameraDistance = 0f;
        cameraFocusPoint.transform.position = transform.position;
        transform.localPosition = Vector3.zero;
    }

    /// <summary>
    /// Needs Awake to have run, since it reads thisCamera. Targets without an OperationsControl are
    /// left out; the rest are saved by their ship reference name.
    /// </summary>
    public CameraStateData exportStateData()
    {
        CameraStateData newCameraState = new CameraStateData();
        newCameraState.cameraDistance = cameraDistance;
        newCameraState.cameraFocusPointRotation = cameraFocusPointRotation;
        newCameraState.cameraFocusPosition = cameraFocusPoint.transform.position;

        newCameraState.minimumCameraDistance = minimumCameraDistance;
        newCameraState.maximumCameraDistance = maximumCameraDistance;
        newCameraState.moveOnWorldAxis = moveOnWorldAxis;
        newCameraState.zoomCamera = zoomCamera;
        newCameraState.cameraFov = thisCamera.fieldOfView;

        OperationsControl operationsControl = null;
        for (int index = 0; index < targetObject.Count; index++)
        {
            operationsControl = targetObject[index].GetComponent<OperationsControl>();
            if (operationsControl != null)
            {
                newCameraState.targetObject.Add(operationsControl.databaseShip.shipStock.refName);
            }
        }

        return newCameraState;
    }

    /// <summary>
    /// Setting both fieldOfView and cameraTargetFov stops zoom mode from animating toward an old
    /// target. Followers are untouched, so the view glides from its current pose to the imported
    /// one.
    /// </summary>
    public void importStateData(CameraStateData csd)
    {
        cameraDistance = csd.cameraDistance;
        cameraFocusPointRotation = csd.cameraFocusPointRotation;
        cameraFocusPoint.transform.position = csd.cameraFocusPosition;
        minimumCameraDistance = csd.minimumCameraDistance;
        maximumCameraDistance = csd.maximumCameraDistance;
        
        zoomCamera = csd.zoomCamera;
        thisCamera.fieldOfView = csd.cameraFov;
        cameraTargetFov = csd.cameraFov;

        ShipStock shipStock = null;
        targetObject.Clear();
        for (int index = 0; index < csd.targetObject.Count; index++)
        {
            // Names that no longer resolve to a ship are dropped, so the restored target list can
            // be shorter than the saved one.
            shipStock = ShipStock.findByRefName(csd.targetObject[index]);
            if (shipStock != null)
            {
                targetObject.Add(shipStock.ops.gameObject);
            }
        }
    }

    /// <summary>
    /// Runs before any state import or cutscene, which both depend on thisCamera, the focus point
    /// and the director created here.
    /// </summary>
    void Awake()
    {
        thisCamera = GetComponent<Camera>();
        createFocusPoint();

        cameraTargetFov = thisCamera.fieldOfView;

        playableDirector = gameObject.GetComponent<PlayableDirector>();
        if (playableDirector == null)
        {
            playableDirector = gameObject.AddComponent<PlayableDirector>();
        }
        playableDirector.playOnAwake = false;

        animator = gameObject.GetComponent<Animator>();
        if (animator == null)
        {
            animator = gameObject.AddComponent<Animator>();
        }

        cutsceneParentTracker = new GameObject();
        cutsceneParentTracker.name = "Cutscene Parent Tracker";
        cutsceneParentTracker.transform.SetParent(transform);
        // The tracker ends up a root object, so moving the camera never drags it along.
        cutsceneParentTracker.transform.SetParent(null);
    }

    public bool isCutscenePlaying()
    {
        return cutscenePlaying;
    }


    /// <summary>
    /// The tracker is reset to the origin before the parent is read. With no parent, the cutscene's
    /// camera animation therefore plays in world space.
    /// </summary>
    public void playCutscene(CutsceneArgs args)
    {
        resetCutsceneTracker();

        // Store previous camera pose
        storeCameraState();

        cutsceneParent = null;
        if (args.parent != null)
        {
            cutsceneParent = args.parent.transform;
        }
        cutsceneSkipTime = args.skipTime;

        // Without parentForWholeScene the tracker copies the parent's pose once and the parent is
        // forgotten, anchoring the scene where the parent stood at the start. Otherwise
        // gameCutsceneModeUpdate keeps the tracker on the parent every frame.
        if (!args.parentForWholeScene)
        {
            updateCutsceneTracker();
            cutsceneParent = null;
        }
        transform.SetParent(cutsceneParentTracker.transform);

        // Reconfigure the scene and play it
        DFAnimationScene.configure(args, playableDirector, gameObject);
        playableDirector.Play();

        cutscenePlaying = true;
    }

    /// <summary>
    /// Also called by LateUpdate with interrupt false once the director stops on its own. The
    /// camera is unparented first, so restoreCameraState reads its final world pose.
    /// </summary>
    public void exitCutscene(bool interrupt = false)
    {

        transform.SetParent(null);

        // Restore previous
        restoreCameraState();

        // Calculate remaining duration of animation
        double remainingDuration = 0.0;
        // On interrupt the event gets the unplayed time, for example a 10 s asset stopped at 3.5 s
        // reports 6.5; a natural end reports 0.
        if (interrupt)
        {
            remainingDuration = playableDirector.playableAsset.duration - playableDirector.time;
        }

        // Hack deactivation properties
        foreach (var item in playableDirector.playableAsset.outputs)
        {
            UnityEngine.Object bindingOutput = playableDirector.GetGenericBinding(item.sourceObject);
            if (bindingOutput is GameObject)
            {
                var opsControl = ((GameObject)bindingOutput).GetComponent<OperationsControl>();
                if (opsControl != null)
                {
                    opsControl.deactivateAnimationOverride();
                }
            }
            else if (bindingOutput is Animator)
            {
                var opsControl = ((Animator)bindingOutput).gameObject.GetComponent<OperationsControl>();
                if (opsControl != null)
                {
                    opsControl.deactivateAnimationOverride();
                }
            }
        }
        playableDirector.playableAsset = null;

        cutscenePlaying = false;
        // Keeps the first gameplay frame after the cutscene from applying the focus catch-up, so
        // the glide starts cleanly from the restored followers.
        targetHasBeenSetThisFrame = true;

        // Fire Event
        Service<SupervisorService>.GetInstance().events.FireCutsceneEnded(remainingDuration, cutsceneSkipTime);

        Debug.Log(remainingDuration);
    }

    private void storeCameraState()
    {
    }

    private void restoreCameraState()
    {
        Debug.Log(transform.rotation.eulerAngles);
        Debug.Log(cameraFocusPointRotation);

        // Followers restart from the cutscene's final pose with zero distance, so gameplay
        // smoothing glides the view from there back to the orbit. The orbit looks back along the
        // follower's forward, so the follower faces opposite the camera.
        cameraFocusRotationFollower = Quaternion.LookRotation(-transform.forward);
        cameraFocusPointFollower = transform.position;
        cameraDistanceFollower = 0.0f;
        cameraIsLocked = false;
    }


    /// <summary>
    /// Maps 0..1 onto the limits: with min 10 and max 1000, 0.5 gives 990 * 0.5 + 10 = 505. Values
    /// outside 0..1 land outside the range until enforceDistances clamps them.
    /// </summary>
    public void setCameraDistanceByFraction(float distance)
    {
        cameraDistance = (this.maximumCameraDistance - this.minimumCameraDistance) * distance + this.minimumCameraDistance;
        cameraIsLocked = false;
    }

    /// <summary>
    /// Setting the follower too skips the distance smoothing.
    /// </summary>
    public void setCameraDistanceInstant(float distance)
    {
        this.cameraDistanceFollower = distance;
        this.cameraDistance = distance;
        cameraIsLocked = false;
    }

    /// <summary>
    /// The follower still glides to the new spot. If targets exist and focus is not ignored, the
    /// next frame moves the focus point back onto their average.
    /// </summary>
    public void setCameraPosition(Vector3 position)
    {
        cameraFocusPoint.transform.position = position;
        cameraIsLocked = false;
    }

    /// <summary>
    /// Moving the follower as well makes the camera jump with no glide.
    /// </summary>
    public void setCameraPositionInstant(Vector3 position)
    {
        cameraFocusPoint.transform.position = position;
        cameraFocusPointFollower = position;
        cameraIsLocked = false;
    }

    /// <summary>
    /// cameraFocusRotationFollower is left as is, so the view still turns over the next frames
    /// through the slerp. The focus point's own rotation is cut back to yaw only on the next
    /// gameplay frame.
    /// </summary>
    public void setCameraRotationInstant(Vector3 rotation)
    {
        cameraFocusPoint.transform.eulerAngles = rotation;
        cameraFocusPointRotation = rotation;
    }

    public void setCameraFocus(List<OperationsControl> targetOps)
    {
        // Fire Event
        Service<SupervisorService>.GetInstance().events.FireCameraAction(targetOps, CameraActionType.ItemGroupFocus);

        List<GameObject> targetGameObjects = new List<GameObject>();
        for (int index = 0; index < targetOps.Count; index++)
        {
            targetGameObjects.Add(targetOps[index].gameObject);
        }
        setCameraFocus(targetGameObjects);
    }

    /// <summary>
    /// The list is copied, so later changes to the caller's list do not move the camera.
    /// </summary>
    public void setCameraFocus(List<GameObject> target)
    {
        targetObject = new List<GameObject>(target);
        targetHasBeenSetThisFrame = true;
        this.cameraIsLocked = false;
    }

    public void clearCameraFocus()
    {
        targetObject.Clear();
    }

    /// <summary>
    /// Every target must carry an OperationsControl. Example: targets at (0,0,0) and (30,0,40) with
    /// radii 5 and 20 give radius max(10, 5, 20) = 20. The box diagonal of 50 then makes 70, which
    /// raises cameraDistance to 70 if lower and becomes the new minimum. With no targets the result
    /// is 10.
    /// </summary>
    public void setLockDistance()
    {
        targetsMin = Vector3.zero;
        targetsMax = Vector3.zero;
        minimumCameraDistance = 10f;
        lockDistanceMinRadius = 10f;

        for (int index = 0; index < targetObject.Count; index++)
        {
            // Seeding from the first target keeps the origin out of the box.
            if (index == 0)
            {
                targetsMin = targetObject[index].transform.position;
                targetsMax = targetObject[index].transform.position;
            }

            targetsMin = Vector3.Min(targetsMin, targetObject[index].transform.position);
            targetsMax = Vector3.Max(targetsMax, targetObject[index].transform.position);

            targetOps = targetObject[index].GetComponent<OperationsControl>();

            if (lockDistanceMinRadius < targetOps.shipData.radius)
            {
                lockDistanceMinRadius = targetOps.shipData.radius;
            }
        }
        
        lockDistanceMinRadius += Vector3.Distance(targetsMin, targetsMax);
        if (lockDistanceMinRadius > cameraDistance)
        {
            cameraDistance = lockDistanceMinRadius;
        }
        
        minimumCameraDistance = lockDistanceMinRadius;
    }

    /// <summary>
    /// If setLockDistance has pushed the minimum above the maximum, a distance above the maximum
    /// drops to the maximum while one below the minimum rises to the minimum.
    /// </summary>
    public void enforceDistances()
    {
            if (cameraDistance > maximumCameraDistance)
            {
                cameraDistance = maximumCameraDistance;
            }
            else if (cameraDistance < minimumCameraDistance)
            {
                cameraDistance = minimumCameraDistance;
            }
    }

    public void updateFocusPointPosition()
    {
        // Saved before moving, so gamePlayModeUpdate can measure how far the focus drifted from
        // the follower this frame.
        cameraFocusPointLastFrame = cameraFocusPoint.transform.position;

        if (targetObject.Count > 0 && !ignoreFocusSetting)
        {
            targetPositionTotal = Vector3.zero;

            // Destroyed objects compare equal to null in Unity and are removed before averaging.
            targetObject.RemoveAll(item => item == null);

            for (int index = 0; index < targetObject.Count; index++)
            {
                targetPositionTotal += targetObject[index].transform.position;
            }

            targetPositionAverage = targetPositionTotal / targetObject.Count;
            cameraFocusPointSpeed = Vector3.Distance(cameraFocusPoint.transform.position, targetPositionAverage);

            cameraFocusPoint.transform.position = targetPositionAverage;
        }
        else
        {
            cameraFocusPointSpeed = 0.0f;
        }

        if (targetHasBeenSetThisFrame)
        {
            cameraFocusPointSpeed = 0.0f;
        }
    }

    /// <summary>
    /// The focus point is a separate root object at the origin. A zero rotation, as left unset,
    /// gets a default yaw of 45 degrees.
    /// </summary>
    private void createFocusPoint()
    {
        cameraFocusPoint = new GameObject();
        cameraFocusPoint.name = "Camera Focus Point";
        if (cameraFocusPointRotation == Vector3.zero)
        {
            cameraFocusPointRotation = new Vector3(0.0f, 45.0f, 0.0f);
        }
    }
    
    // Update is called once per frame
    void LateUpdate()
    {
        if (playableDirector.state != PlayState.Playing)
        {
            // The director stopped while the flag is still set, meaning the cutscene just ended;
            // control is handed back before the gameplay update.
            if (cutscenePlaying)
            {
                exitCutscene(false);
            }

            gamePlayModeUpdate();
        }
        else
        {
            gameCutsceneModeUpdate();
        }
        
        targetHasBeenSetThisFrame = false;
    }
        
    void gamePlayModeUpdate()
    {
        targetCount = targetObject.Count;
        targetObject.RemoveAll(item => item == null);
        // A destroyed target or an empty list unlocks the camera.
        if (targetCount != targetObject.Count || targetObject.Count == 0)
        {
            cameraIsLocked = false;
        }

        if (targetObject.Count < 2 && controlCameraDistance)
        {
            controlCameraDistance = false;
        }

        if (!ignoreFocusSetting)
        {
            updateFocusPointPosition();

            if (!targetHasBeenSetThisFrame)
            {
                // Example: the follower sits at 0 and the focus moves from 10 to 15 along one
                // line, giving 5, so the follower steps 5 and keeps its lag. A negative value,
                // with the focus approaching, makes MoveTowards step away from the focus.
                focusDistanceChangeFromUs = Vector3.Distance(cameraFocusPoint.transform.position, cameraFocusPointFollower) - Vector3.Distance(cameraFocusPointLastFrame, cameraFocusPointFollower);
            }
            else
            {
                focusDistanceChangeFromUs = 0f;
            }
        }
        else
        {
            focusDistanceChangeFromUs = 0f;
        }

        if (manageInputs)
        {
            if ((respectMouseOverGuiIfManaged && !GBInputManager.isOverGUI) || !respectMouseOverGuiIfManaged || rotationOn || verticalMoveOn)
            {
                if (Input.GetKey(KeyCode.Mouse1))
                {
                    rotationOn = true;
                }
                else
                {
                    rotationOn = false;
                }

                if (Input.GetKey(KeyCode.Mouse2))
                {
                    verticalMoveOn = true;
                }
                else
                {
                    verticalMoveOn = false;
                }

                // Camera Action Events
                if (Input.GetKeyUp(KeyCode.Mouse1))
                {
                    Service<SupervisorService>.GetInstance().events.FireCameraAction(null, CameraActionType.Rotate);
                }

                if (Input.GetKeyUp(KeyCode.Mouse2))
                {
                    Service<SupervisorService>.GetInstance().events.FireCameraAction(null, CameraActionType.VerticalStrafe);
                }
            }
        }

        // Calculate follower distance
        cameraDistanceFollower = Mathf.Lerp(cameraDistanceFollower, cameraDistance, 8f * Time.unscaledDeltaTime);

        // Reset and calculate follow position
        distanceToLerp = 10f * Time.unscaledDeltaTime;

        // Include distance that it has moved and attempt to move towards it in the lerp
        if (!targetHasBeenSetThisFrame)
        {
            cameraFocusPointFollower = Vector3.MoveTowards(cameraFocusPointFollower, cameraFocusPoint.transform.position, focusDistanceChangeFromUs);
        }
        // Lerp towards the focus so that we don't get jagged snaps of position
        cameraFocusPointFollower = Vector3.Lerp(cameraFocusPointFollower, cameraFocusPoint.transform.position, distanceToLerp);

        // Slerp the rotation
        cameraFocusRotationFollower = Quaternion.Slerp(cameraFocusRotationFollower, Quaternion.Euler(cameraFocusPointRotation), 10f * Time.unscaledDeltaTime);
        
        // Force position if we are in lock mode
        if (this.cameraIsLocked)
        {
            cameraFocusPointFollower = cameraFocusPoint.transform.position;
        }

        if (rotationOn)
        {
            doRotationAboutPoint();
        }

        // Only yaw is copied, so world-axis movement and vertical drags in the focus point's frame
        // stay level and vertical.
        cameraFocusPoint.transform.rotation = Quaternion.Euler(0.0f, cameraFocusPointRotation.y, 0.0f);

        if (verticalMoveOn)
        {
            doVerticalMove();
        }

        // The wheel axis is negated, so rolling forward shrinks the distance and a positive value
        // means zooming out.
        scrollWheelInput = (-Input.GetAxis("Mouse ScrollWheel")) * (cameraDistance * zoomSpeed * Time.unscaledDeltaTime);
        if (scrollWheelInput > 0f)
        {
            controlCameraDistance = false;
        }

        if (!ignoreFocusSetting)
        {
            setLockDistance();
        }

        if (!zoomCamera)
        {
            // Distance zoom is ignored while the pointer is over GUI.
            if ((scrollWheelInput < 0f || scrollWheelInput > 0f) && !GBInputManager.isOverGUI)
            {
                cameraDistance += scrollWheelInput;
                Service<SupervisorService>.GetInstance().events.FireCameraAction(null, CameraActionType.Zoom);
            }
        }
        else
        {
            cameraTargetFov += scrollWheelInput;
            cameraTargetFov = Mathf.Clamp(cameraTargetFov, minCameraFov, maxCameraFov);
            thisCamera.fieldOfView = Mathf.Lerp(thisCamera.fieldOfView, cameraTargetFov, Time.unscaledDeltaTime * 3f);
        }

        // Move ourselves perfectly.
        transform.position = cameraFocusPointFollower;
        transform.rotation = cameraFocusRotationFollower;
        transform.Translate(0, 0, cameraDistanceFollower);
        transform.LookAt(cameraFocusPointFollower);

        enforceDistances();

        // Roll is removed so the horizon stays level.
        transform.eulerAngles = new Vector3(transform.rotation.eulerAngles.x, transform.rotation.eulerAngles.y, 0.0f);

        // Example: 800 * 4 with ScrollFast and a multiplier of 1 gives 3200 units per second.
        finalMovementSpeed = movementSpeed;
        if (GBInputManager.get("ScrollFast"))
        {
            finalMovementSpeed *= movementSpeedFastMultiplier;
        }
        finalMovementSpeed *= movementSpeedGlobalMultiplier;

        // Up beats down and left beats right. Each move drops the targets, so the focus stops
        // tracking and stays where it was pushed.
        if (GBInputManager.get("ScrollUp"))
        {
            if (moveOnWorldAxis)
            {
                // The camera looks back along the focus point's -z, so this moves the focus
                // forward in the view's horizontal direction.
                cameraFocusPoint.transform.Translate(0.0f, 0.0f, Time.unscaledDeltaTime * -finalMovementSpeed);
            }
            else
            {
                // Moves along the camera's view direction, pitch included.
                cameraFocusPoint.transform.position += (-transform.forward * (Time.unscaledDeltaTime * -finalMovementSpeed));
            }
            clearCameraFocus();

            // Camera Action Events
            Service<SupervisorService>.GetInstance().events.FireCameraAction(null, CameraActionType.Strafe);
        }
        else
        {
            if (GBInputManager.get("ScrollDown"))
            {
                if (moveOnWorldAxis)
                {
                    cameraFocusPoint.transform.Translate(0.0f, 0.0f, Time.unscaledDeltaTime * finalMovementSpeed);
                }
                else
                {
                    cameraFocusPoint.transform.position += (transform.forward * (Time.unscaledDeltaTime * -finalMovementSpeed));
                }
                clearCameraFocus();

                // Camera Action Events
                Service<SupervisorService>.GetInstance().events.FireCameraAction(null, CameraActionType.Strafe);
            }
        }

        if (GBInputManager.get("ScrollLeft"))
        {
            if (moveOnWorldAxis)
            {
                // The camera faces the focus frame's -z, so +x here is the camera's left.
                cameraFocusPoint.transform.Translate(Time.unscaledDeltaTime * finalMovementSpeed, 0.0f, 0.0f);
            }
            else
            {
                cameraFocusPoint.transform.position += (transform.right * (Time.unscaledDeltaTime * -finalMovementSpeed));
            }
            clearCameraFocus();

            // Camera Action Events
            Service<SupervisorService>.GetInstance().events.FireCameraAction(null, CameraActionType.Strafe);
        }
        else
        {
            if (GBInputManager.get("ScrollRight"))
            {
                if (moveOnWorldAxis)
                {
                    cameraFocusPoint.transform.Translate(Time.unscaledDeltaTime * -finalMovementSpeed, 0.0f, 0.0f);
                }
                else
                {
                    cameraFocusPoint.transform.position += (-transform.right * (Time.unscaledDeltaTime * -finalMovementSpeed));
                }
                clearCameraFocus();

                // Camera Action Events
                Service<SupervisorService>.GetInstance().events.FireCameraAction(null, CameraActionType.Strafe);
            }
        }
    }

    /// <summary>
    /// The tracker follows the parent only when parentForWholeScene kept cutsceneParent set.
    /// </summary>
    void gameCutsceneModeUpdate()
    {
        updateCutsceneTracker();
    }

    void resetCutsceneTracker()
    {
        cutsceneParentTracker.transform.position = Vector3.zero;
        cutsceneParentTracker.transform.rotation = Quaternion.identity;
    }

    void updateCutsceneTracker()
    {
        if (cutsceneParent != null)
        {
            cutsceneParentTracker.transform.position = cutsceneParent.position;
            cutsceneParentTracker.transform.rotation = cutsceneParent.rotation;
        }
    }

    /// <summary>
    /// Example: a Mouse X of 4 adds 2 degrees of yaw; moving the mouse up lowers the pitch value.
    /// </summary>
    public void doRotationAboutPoint()
    {
        horizontalRotation = turnSpeed * Input.GetAxis("Mouse X");
        verticalRotation = turnSpeed * Input.GetAxis("Mouse Y");
        cameraFocusPointRotation.x += -verticalRotation;
        cameraFocusPointRotation.y += horizontalRotation;

        if (cameraFocusPointRotation.x > 85f)
        {
            cameraFocusPointRotation.x = 85f;
        }
        else if (cameraFocusPointRotation.x < -85)
        {
            cameraFocusPointRotation.x = -85f;
        }
    }

    /// <summary>
    /// Runs after the focus point is set to yaw only, so Y moves straight up. A Mouse Y of 2 at
    /// 0.016 s moves 160 * 2 * 0.016 = 5.12 units at a multiplier of 1.
    /// </summary>
    public void doVerticalMove()
    {
        horizontalMove = movementSpeedMouse * Input.GetAxis("Mouse X") * movementSpeedGlobalMultiplier;
        verticalMove = movementSpeedMouse * Input.GetAxis("Mouse Y") * movementSpeedGlobalMultiplier;

        if (horizontalMove != 0.0f || verticalMove != 0.0f)
        {
            cameraFocusPoint.transform.Translate(Time.unscaledDeltaTime * horizontalMove, Time.unscaledDeltaTime * verticalMove, 0.0f);
            // Targets are dropped only when the mouse actually moved, so holding the button still
            // keeps the focus.
            clearCameraFocus();
        }
    }
}
