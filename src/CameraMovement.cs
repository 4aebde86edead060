/*
 * Keeps the camera following a target inside the bounds of the active ScreenBox. SetActive
 * switches boxes: it sets the zoom, works out the clamp range, chooses which parallax layers
 * CameraSettings moves, and snaps the camera into place. After that, Update eases the camera
 * toward a point taken from where the player sits in the box. SetCamPos adds any running shake and
 * applies the clamp. The static c property holds the camera in use and hands it over to
 * FadeLoader.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class CameraMovement : MonoBehaviour {
 public ScreenBox active;
 public NewPlayer player;
 private Vector2 playerOffset = Vector2.zero;
 [SerializeField] private float cameraEasing = 0.25f;
 [SerializeField] private float offsetCameraEasing = 5f;
 private Vector2 lookAmount = new Vector2(1, 3);
 public Vector3 currentPos { get; private set; }
 public Vector2 size;
 private Vector2 min;
 private Vector2 max;
 private Vector2 playerRange;
 private GameObject currentParallax;
 public GameObject target;
 public ShakeValue currentShake;
 public delegate void ScreenChangeDelegate();
 public static ScreenChangeDelegate onScreenTransition;
 private static CameraMovement p_c;
 /// <summary>
 /// Setting a new camera gives the old one back to FadeLoader and clears its active box before the
 /// new one is borrowed; assigning the same value does nothing.
 /// </summary>
 public static CameraMovement c {
    get {
        return p_c;
    }
    set {
        if (p_c == value) return;
        if (p_c) {
            FadeLoader.fl.ReturnToCamera(p_c);
            p_c.active = null;
        }
        FadeLoader.fl.BorrowFromCamera(value);
        p_c = value;
    }
 }
 public CameraSettings camset { get; private set; }
 private void Start() {
  // Only the first camera to start claims c, so FadeLoader borrows it once here.
  if (c == null) c = this;
  player = GameObject.Find("Player").GetComponent<NewPlayer>();
  target = player.gameObject;
  camset = GetComponent<CameraSettings>();
  size = OrthoSize(Camera.main.orthographicSize);
  SetGlobal();
 }
 /// <summary>
 /// Stores the start position of each direct child of "Global Parallax", in child order, as an
 /// origin that CameraSettings reads by index.
 /// </summary>
 public void SetGlobal() {
  if (!GameObject.Find("Global Parallax")) return;
  foreach(Transform t in GameObject.Find("Global Parallax").transform) {
    GetComponent<CameraSettings>().layerOrigins.Add(t.position);
  }
 }
 void Update() {
  if (!active) return;
  MoveCamera(true);
 }

 /// <summary>
 /// The order matters: size has to be set from the new zoom before min and max are worked out, and
 /// the final MoveCamera(false) snaps the camera with no easing.
 /// </summary>
 public void SetActive(ScreenBox sb) {
  if (active == sb) return;
  if (active) active.collidersActive = false;
  NewPlayer.Instance.GetBloomPresets();
  FadeLoader.RefreshScreenTriggers();
  Camera.main.orthographicSize = sb.camOrtho;
  size = OrthoSize(sb.camOrtho);
  active = sb;
  playerOffset = sb.playerOffset;
  playerRange = new Vector2(active.max.x - active.min.x, active.max.y - active.min.y);
  // Example: center.x 0, width 40 and view width 20 give min.x -10 and max.x 10. If the box is
  // narrower than the view (width 10), both clamp to 0, so the camera stays on the center.
  min = new Vector2(Mathf.Min(active.center.x - (active.width - size.x)/2f, active.center.x), Mathf.Min(active.center.y - (active.height-size.y)/2f, active.center.y));
  max = new Vector2(Mathf.Max(active.center.x + (active.width - size.x)/2f, active.center.x), Mathf.Max(active.center.y + (active.height-size.y)/2f, active.center.y));
  if (sb.transform.childCount > 0) { //Has its own parallax
    SetParallax(sb);
  }
  else {
    SetParallax(GameObject.Find("Global Parallax"));
    camset.UpdateParallax();
  }
  SetCamPos(active.lastCamPos);
  MoveCamera(false);
  if (onScreenTransition != null) onScreenTransition();
 }

 /// <summary>
 /// Turns an orthographic half-height into full view size; ortho 5 at aspect 16:9 gives 17.78 by
 /// 10.
 /// </summary>
 public Vector2 OrthoSize(float newOrtho) {
    Vector2 t = new Vector2();
    t.y = newOrtho * 2;
    t.x = t.y * Camera.main.aspect;
    return t;
 }

 /// <summary>
 /// currentPos keeps the unshaken, unclamped position, so easing is not pulled around by shake;
 /// only the transform gets the shake and the clamp.
 /// </summary>
 private void SetCamPos(Vector3 pos) {
    Vector2 s = GetShake();
    currentPos = new Vector3(pos.x, pos.y, transform.position.z);
    pos = new Vector3(Mathf.Clamp(pos.x + s.x, min.x, max.x), Mathf.Clamp(pos.y + s.y, min.y, max.y));
    transform.position = new Vector3(pos.x, pos.y, currentPos.z);
 }

 private void MoveCamera(bool lerp = true) {
  // The input look offset is scaled by lookAmount, so it reaches 1 unit sideways and 3 units up or
  // down.
  int useLook = (PlayerStats.inDialogue || GameMaster.Instance.playingCutscene || NewPlayer.Instance.disabled || GameMaster.Instance.isPaused) ? 0 : 1; // Don't use player control effects while talking
  Vector2 playerpos = new Vector2(target.transform.position.x + playerOffset.x + InputHandler.GetAxis(Axis.Horizontal, AxisState.State)*lookAmount.x*useLook, target.transform.position.y + playerOffset.y + InputHandler.GetAxis(Axis.Vertical, AxisState.State)*lookAmount.y*useLook);
  Vector2 per = new Vector2((playerpos.x - active.min.x)/playerRange.x, (playerpos.y - active.min.y)/playerRange.y); //Percent of the player in the screenbox relative to edges
  // This leaves a 10% dead margin at each edge: 10% or less maps to 0, 90% or more to 1, and 50%
  // stays 0.5.
  per.x = Mathf.Clamp((per.x-0.1f)/.8f, 0, 1);
  per.y = Mathf.Clamp((per.y-0.1f)/.8f, 0, 1);
  Vector2 newPos = Vector2.zero;
  // With no player offset the camera follows the player proportionally across the clamp range;
  // with an offset it follows the offset point directly, clamped.
  if (playerOffset == Vector2.zero) {
    newPos = new Vector2(per.x * (max.x - min.x) + min.x, per.y * (max.y - min.y) + min.y);
  }
  else {
    newPos = new Vector2(Mathf.Clamp(playerpos.x, min.x, max.x), Mathf.Clamp(playerpos.y, min.y, max.y));
  }
  if (lerp) {
    // The step fraction is deltaTime times the easing, so it changes with frame rate.
    newPos = Vector2.Lerp(currentPos, newPos, Time.deltaTime * (playerOffset != Vector2.zero ? offsetCameraEasing : cameraEasing));
  }
  SetCamPos(newPos);
 }
 public void JumpToPlayer() {
    MoveCamera(false);
    camset.LateUpdate();
 }

 /// <summary>
 /// A shake that has run out is dropped here, so later calls return zero until a new one is set.
 /// </summary>
 private Vector2 GetShake() {
   if (currentShake == null) return Vector2.zero;
   else if (Time.time >= currentShake.endTime) {
     currentShake = null;
     return Vector2.zero;
   }
   else return Random.insideUnitCircle * currentShake.force;
 }

 private void SetParallax(ScreenBox b) {
   if (currentParallax != null) foreach (Transform child in currentParallax.transform) child.gameObject.SetActive(false);
   camset.layers = b.parallaxObjects;
   currentParallax = b.gameObject;
   foreach (Transform child in currentParallax.transform) child.gameObject.SetActive(true);
 }
 /// <summary>
 /// Shows every child of the group, flattens children tagged "ParallaxGroup" into single layers,
 /// and adds other children as they are.
 /// </summary>
 private void SetParallax(GameObject go) {
   if (currentParallax != null) {
     foreach (Transform child in currentParallax.transform) child.gameObject.SetActive(false);
   }
   currentParallax = go;
   camset.layers = new List<Transform>();
   List<Transform> children = new List<Transform>();
   foreach (Transform t in go.transform) children.Add(t);
   foreach (Transform child in children) {
     child.gameObject.SetActive(true);
     if (child.tag == "ParallaxGroup") RecursiveAdd(child);
     else camset.layers.Add(child);
   }
 }

 /// <summary>
 /// A tagged group that has no children is added as a layer itself and is not skipped.
 /// </summary>
 private void RecursiveAdd(Transform t) {
   foreach (Transform child in t) {
     if (child.childCount > 0 && child.tag == "ParallaxGroup") RecursiveAdd(child);
     else camset.layers.Add(child);
   }
 }

  public Vector2 GetSize() {
     float height = Camera.main.orthographicSize * 2;
     return new Vector2(height * Camera.main.aspect, height);
 }
}
