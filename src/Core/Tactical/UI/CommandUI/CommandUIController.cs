/*
 * Turns the tactical mouse modes into a three-step move order drawn in the world. In Move the
 * cursor picks a point at the selection's height, in MoveVertical a camera-facing plane through
 * that point sets a height offset, and in MoveDirection a facing point is picked at that height.
 * Each Update first reacts to a mode change since the last frame by warping the cursor onto the
 * marker the next step starts from. It then recomputes the positions, the growing plate and the
 * lines for the current mode. The results are written into ShipSelection's static planes and order
 * fields.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;

using JALNERO.UI;
using JALNERO.UI.Utility;
using JALNERO.UI.Utility.Line;

namespace JALNERO.Core.Tactical.UI.CommandUI
{
    public class CommandUIController : MonoBehaviour
    {
        public GameObject plate;
        public GameObject sphere;
        public DirectionArrow arrow;

        /// <summary>
        /// Cached in Start; initPlate swaps its shared material according to the move submode.
        /// </summary>
        private Renderer plateRenderer;
        public Material plateMoveMaterial;
        public Material plateMoveBackwardsMaterial;
        public Material plateAttackMaterial;
        
        public LineGroup lines;

        /// <summary>
        /// moveXZPosition is the horizontal target at the selection's average height, moveYPosition
        /// is the same x and z raised by moveYDistance, and moveDirectionPosition is the point the
        /// ships should face.
        /// </summary>
        public Vector3 moveXZPosition = Vector3.zero;
        public Vector3 moveDirectionPosition = Vector3.zero;
        public Vector3 moveYPosition = Vector3.zero;

        /// <summary>
        /// Horizontal distance from the selection centre to moveXZPosition; it scales both the
        /// plate and the inner ring in updateMoveLines.
        /// </summary>
        public float moveXZDistance = 0.0f;
        public float moveYDistance = 0.0f;

        /// <summary>
        /// Created in Start and used only for its rotation, which keeps the camera's yaw with pitch
        /// and roll zeroed.
        /// </summary>
        public GameObject cameraY;

        /// <summary>
        /// Seconds the plate takes to grow from zero to full size, measured on unscaled time so it
        /// still grows while game time is slowed or paused.
        /// </summary>
        private float plateGrowTime = 0.2f;

        private float plateScale;
        private float plateGrowStart;

        /// <summary>
        /// Compared with the current mode at the start of Update to detect the frame in which the
        /// mode changed.
        /// </summary>
        private MouseModes previousFrameMouseMode = MouseModes.None;

        /// <summary>
        /// Static, so one flag is shared by every instance and can be read from elsewhere. It is
        /// set when the cursor is warped and stops this frame's positions being recomputed from the
        /// cursor.
        /// </summary>
        public static bool mouseBusy = false;

        private void Start()
        {
            lines = new LineGroup((RectTransform)transform, "Command UI Lines", GameManager.mainCamera.GetComponent<Camera>());
            lines.setOutline(true, Colors.commandOutline);

            cameraY = new GameObject();
            cameraY.name = "CommandUI: Camera Y";
            
            plateRenderer = plate.GetComponent<Renderer>();
            
            // The flag is cleared after every Input System update, so it only suppresses
            // recomputation for the rest of the frame in which the warp happened.
            InputSystem.onAfterUpdate += inputSystemUpdateEvent;
        }

        void OnDestroy()
        {
            InputSystem.onAfterUpdate -= inputSystemUpdateEvent;            
        }

        private void inputSystemUpdateEvent()
        {
            mouseBusy = false;
        }

        private void Update()
        {
            // Mode transitions: Move to MoveVertical or MoveDirection puts the cursor on the
            // height marker, and leaving MoveVertical for Move or leaving MoveDirection puts it
            // back on the horizontal target.
            switch (previousFrameMouseMode)
            {
                case MouseModes.Move:
                    if (MousePointer.GetMode() == MouseModes.MoveVertical)
                    {   
                        // Projects the raised target to the screen and rounds it to whole pixels
                        // before warping the cursor there.
                        Vector2 moveYPositionScreenPosition = GameManager.mainCamera.GetComponent<Camera>().WorldToScreenPoint(moveYPosition);
                        Vector2 moveYMoveScreenPosition = new Vector2(Mathf.RoundToInt(moveYPositionScreenPosition.x), Mathf.RoundToInt(moveYPositionScreenPosition.y));
                        Mouse.current.WarpCursorPosition(moveYMoveScreenPosition);
                        // Also writes the position straight into the mouse's input state so that
                        // reads of Mouse.current.position see the warped value without waiting for
                        // the queued warp.
                        InputState.Change(Mouse.current.position, moveYMoveScreenPosition, InputUpdateType.Default);
                        mouseBusy = true;
                    }
                    else if (MousePointer.GetMode() == MouseModes.MoveDirection)
                    {   
                        Vector2 moveYPositionScreenPosition = GameManager.mainCamera.GetComponent<Camera>().WorldToScreenPoint(moveYPosition);
                        Vector2 moveYMoveScreenPosition = new Vector2(Mathf.RoundToInt(moveYPositionScreenPosition.x), Mathf.RoundToInt(moveYPositionScreenPosition.y));
                        Mouse.current.WarpCursorPosition(moveYMoveScreenPosition);
                        InputState.Change(Mouse.current.position, moveYMoveScreenPosition, InputUpdateType.Default);
                        mouseBusy = true;
                        
                        // The direction arrow is shown only on entering MoveDirection from Move
                        // and hidden again when MoveDirection is left.
                        if (!arrow.gameObject.activeSelf)
                        {
                            arrow.SetVisible(true);
                        }
                    }
                    break;
                
                case MouseModes.MoveVertical:
                    if (MousePointer.GetMode() == MouseModes.Move)
                    {   
                        Vector2 moveXZPositionScreenPosition = GameManager.mainCamera.GetComponent<Camera>().WorldToScreenPoint(moveXZPosition);
                        Vector2 moveXZResetScreenPosition = new Vector2(Mathf.RoundToInt(moveXZPositionScreenPosition.x), Mathf.RoundToInt(moveXZPositionScreenPosition.y));
                        Mouse.current.WarpCursorPosition(moveXZResetScreenPosition);
                        InputState.Change(Mouse.current.position, moveXZResetScreenPosition, InputUpdateType.Default);
                        mouseBusy = true;
                    }
                    break;
                
                case MouseModes.MoveDirection:
                    if (MousePointer.GetMode() != MouseModes.MoveDirection)
                    {   
                        arrow.SetVisible(false);
                        
                        Vector2 moveXZPositionScreenPosition = GameManager.mainCamera.GetComponent<Camera>().WorldToScreenPoint(moveXZPosition);
                        Vector2 moveXZResetScreenPosition = new Vector2(Mathf.RoundToInt(moveXZPositionScreenPosition.x), Mathf.RoundToInt(moveXZPositionScreenPosition.y));
                        Mouse.current.WarpCursorPosition(moveXZResetScreenPosition);
                        InputState.Change(Mouse.current.position, moveXZResetScreenPosition, InputUpdateType.Default);
                        mouseBusy = true;
                    }
                    break;
            }

            // Per-frame work for the current mode; any mode other than the three move modes hides
            // the move UI.
            switch (MousePointer.GetMode())
            {
                case MouseModes.Move: 
                    if (!plate.activeSelf)
                    {
                        initPlate();
                    }
                    else
                    {
                        updatePlate();
                    }

                    if (!mouseBusy)
                    {
                        // Keeps the cursor's x and z but pins y to the selection's average height,
                        // so the first step is always horizontal.
                        moveXZPosition = new Vector3(ShipSelection.mousePlaneIntersect.x, ShipSelection.averageSelectionPosition.y, ShipSelection.mousePlaneIntersect.z);
                        moveXZDistance = Vector3.Distance(ShipSelection.averageSelectionPosition, moveXZPosition);
                        
                        // Copies the camera rotation and then keeps only its yaw, so the vertical
                        // plane stays upright however the camera is pitched.
                        cameraY.transform.rotation = GameManager.mainCamera.transform.rotation;
                        Vector3 euler = cameraY.transform.eulerAngles;
                        euler.x = 0.0f;
                        euler.z = 0.0f;
                        cameraY.transform.eulerAngles = euler;

                        // Builds a vertical plane through moveXZPosition that faces the camera
                        // horizontally; MoveVertical reads its intersect height to set the offset.
                        ShipSelection.mouseYPlane.SetNormalAndPosition(cameraY.transform.TransformDirection(-Vector3.forward).normalized, moveXZPosition);
                        
                        // Reuses the last height offset, so returning from MoveVertical to Move
                        // keeps the chosen height.
                        moveYPosition = new Vector3(moveXZPosition.x, ShipSelection.averageSelectionPosition.y + moveYDistance, moveXZPosition.z);
                    }
                    
                    // The horizontal picking plane sits at the selection's height while in Move;
                    // the other two modes lift it by moveYDistance.
                    ShipSelection.mousePlane.SetNormalAndPosition(Vector3.up, new Vector3(ShipSelection.averageSelectionPosition.x, ShipSelection.averageSelectionPosition.y, ShipSelection.averageSelectionPosition.z));
                    ShipSelection.moveOrderPosition = moveYPosition;

                    updateMoveLines();
                    break;
                
                case MouseModes.MoveVertical:
                    updatePlate();

                    // Example: selection average y of 10 and an intersect y of 35 give
                    // moveYDistance 25, so moveYPosition ends up at y 35.
                    moveYDistance = ShipSelection.mouseYPlaneIntersect.y - ShipSelection.averageSelectionPosition.y;

                    if (!mouseBusy)
                    {
                        moveYPosition = new Vector3(moveXZPosition.x, ShipSelection.averageSelectionPosition.y + moveYDistance, moveXZPosition.z);
                        
                        ShipSelection.mousePlane.SetNormalAndPosition(Vector3.up, new Vector3(ShipSelection.averageSelectionPosition.x, ShipSelection.averageSelectionPosition.y + moveYDistance, ShipSelection.averageSelectionPosition.z));
                    }
                    
                    updateMoveLines();
                    break;
                
                case MouseModes.MoveDirection:
                    updatePlate();

                    if (!mouseBusy)
                    {
                        // The facing point is taken on the raised horizontal plane so that it has
                        // the same height as the target.
                        moveDirectionPosition = new Vector3(ShipSelection.mousePlaneIntersect.x, ShipSelection.averageSelectionPosition.y + moveYDistance, ShipSelection.mousePlaneIntersect.z);
                        arrow.SetPositionAndDirectionPoint(moveYPosition, moveDirectionPosition);
                        
                        ShipSelection.mousePlane.SetNormalAndPosition(Vector3.up, new Vector3(ShipSelection.averageSelectionPosition.x, ShipSelection.averageSelectionPosition.y + moveYDistance, ShipSelection.averageSelectionPosition.z));
                        
                        // Unit vector from the target to the facing point; Vector3.Normalize
                        // returns zero if the two points coincide.
                        ShipSelection.moveOrderDirection = Vector3.Normalize(moveDirectionPosition - moveYPosition);
                    }
                    
                    updateMoveLines();
                    break;

                default:
                    if (plate.activeSelf)
                    {
                        plate.SetActive(false);
                    }
                    if (sphere.activeSelf)
                    {
                        sphere.SetActive(false);
                    }

                    lines.enable(false);

                    // Resets the height offset so the next move order starts at the selection's
                    // height.
                    moveYDistance = 0f;
                    break;
            }

            previousFrameMouseMode = MousePointer.GetMode();
        }

        private Color currentLineCol;

        /// <summary>
        /// Enables the line group and redraws every line each frame from the current positions.
        /// </summary>
        private void updateMoveLines()
        {
            lines.enable(true);

            // Four polylines: the L-shaped path out and up, a 40-point ring whose radius grows
            // with the plate, the straight line to the target, and a 40-point ring of radius 20
            // around the target. The first two use the submode colour and the last two use the
            // move indicator colour.
            lines.createLinesFromVector3(new List<List<Vector3>>
            {
                new List<Vector3>
                {
                    ShipSelection.averageSelectionPosition,
                    moveXZPosition,
                    moveYPosition
                },
                FlatCircle.getCoords(ShipSelection.averageSelectionPosition, moveXZDistance * plateScale, Vector3.zero, 40, FlatCircle.Plane.xz),
                new List<Vector3>
                {   
                    ShipSelection.averageSelectionPosition,
                    moveYPosition
                },
                FlatCircle.getCoords(moveYPosition, 20, Vector3.zero, 40, FlatCircle.Plane.xz)
            }, new List<Color>
            {
                currentLineCol,
                currentLineCol,
                Colors.moveIndicator,
                Colors.moveIndicator
            });
        }

        /// <summary>
        /// Called on the first frame the plate is inactive in Move mode. It restarts the growth
        /// from zero and reads the submode once, so the material and line colour stay fixed until
        /// the plate is hidden and shown again.
        /// </summary>
        private void initPlate()
        {
            plateScale = 0;
            plateGrowStart = Time.unscaledTime;

            plate.SetActive(true);

            if (MousePointer.GetSubmode() == MouseSubModes.MoveBackwards)
            {
                plateRenderer.sharedMaterial = plateMoveBackwardsMaterial;
                currentLineCol = Colors.move;
            }
            else if (MousePointer.GetSubmode() == MouseSubModes.MoveAttack)
            {
                plateRenderer.sharedMaterial = plateAttackMaterial;
                currentLineCol = Colors.attack;
            }
            else
            {
                plateRenderer.sharedMaterial = plateMoveMaterial;
                currentLineCol = Colors.move;
            }
        }
        
        /// <summary>
        /// Scales the plate by its growth fraction; plateScale is also used for the ring radius in
        /// updateMoveLines.
        /// </summary>
        private void updatePlate()
        {
            // Example: 0.1 s after initPlate, 0.1 / 0.2 gives 0.5, so the plate is drawn at half
            // of moveXZDistance; from 0.2 s onward the fraction is clamped to 1.
            float timeSince = (Time.unscaledTime - plateGrowStart) / plateGrowTime;
            if (timeSince > 1)
            {
                timeSince = 1;
            }

            plateScale = timeSince;

            // Centred on the selection each frame with y scale 1, so only the x and z extent
            // grows.
            plate.transform.position = ShipSelection.averageSelectionPosition;
            plate.transform.localScale = new Vector3(moveXZDistance * plateScale, 1, moveXZDistance * plateScale);
        }
    }
}
