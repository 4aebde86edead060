/*
 * Positions parallax layers on each LateUpdate. Each layer starts from its origin and is shifted
 * by the camera's offset from the active box's center and focusOffset, scaled by how deep the
 * layer's z lies between orthoZero and orthoBack. Origins come from the active box when it has
 * children, and otherwise from layerOrigins, which CameraMovement fills from the global parallax.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
public class CameraSettings : MonoBehaviour
{
  [SerializeField] public float orthoZero;
  [SerializeField] public float orthoFront = -10;
  [SerializeField] public float orthoBack = 30;
  [SerializeField] public float xScaling = 1;
  [SerializeField] public float yScaling = 1;
  public bool disabled;
  public static float defaultOrtho;
  public List<Transform> layers = new List<Transform>();
  public List<Vector3> layerOrigins = new List<Vector3>();
  void Start()  {
    if (GameMaster.lowFPSMode) ReduceEffects();
    defaultOrtho = Camera.main.orthographicSize;
    // With the default values the camera sits at z orthoZero + orthoFront, which is -10.
    Camera.main.transform.position = new Vector3(Camera.main.transform.position.x, Camera.main.transform.position.y, orthoZero + orthoFront);
    SetCamZoom(defaultOrtho);
  }

  public void ReduceEffects() {
    UnityStandardAssets.ImageEffects.ScreenOverlay overlay = GetComponent<UnityStandardAssets.ImageEffects.ScreenOverlay>();
    UnityStandardAssets.ImageEffects.MotionBlur motionBlur = GetComponent<UnityStandardAssets.ImageEffects.MotionBlur>();
    UnityStandardAssets.ImageEffects.BloomOptimized bloom = GetComponent<UnityStandardAssets.ImageEffects.BloomOptimized>();
    if (overlay) Destroy(overlay);
    if (motionBlur) Destroy(motionBlur);
    if (bloom) Destroy(bloom);
  }
  /// <summary>
  /// A sceneLoaded handler that moves the player to the center of the "startingFrame" box and then
  /// unsubscribes, so it runs once per subscription.
  /// </summary>
  private void TestFrame(Scene s, LoadSceneMode m) {
    Vector2 nPos = GameObject.Find("startingFrame").GetComponent<ScreenBox>().center;
    GetComponent<CameraMovement>().player.transform.position = new Vector3(nPos.x, nPos.y, GetComponent<CameraMovement>().player.transform.position.z);
    SceneManager.sceneLoaded -= TestFrame;
  }
  public static void SetCamZoom(float oSize) {
    Camera.main.orthographicSize = oSize;
  }
    public void LateUpdate () {
    OrthoParallax();
  }
    public void OrthoParallax() {
    // Skips the work while disabled or while there is no camera or active box.
    if (disabled || !CameraMovement.c || !CameraMovement.c.active) return;
    Vector2 currentPos = (Vector2)Camera.main.transform.position - CameraMovement.c.active.center - CameraMovement.c.active.focusOffset;
    for (int i = 0; i < layers.Count; i++) {
      if (null == layers[i] || layers[i].position.z == orthoZero) continue; // Don't do layer at same z-level
      // Example: orthoZero 0, orthoBack 30 and a layer at z 15 give 0.5, so a camera 4 units right
      // of center moves that layer 2 right. Layers in front, with negative z, move the other way.
      float pZ = (layers[i].position.z - orthoZero) / (orthoBack - orthoZero);
      // Origins come by index from the active box, or from layerOrigins when the box has no children
      // and the global layers are used, so layers and origins must line up and be at least as long.
      Vector3 newPos = CameraMovement.c.active.transform.childCount > 0 ? CameraMovement.c.active.parallaxOrigins[i] : layerOrigins[i];
      newPos = newPos + new Vector3(currentPos.x * pZ * xScaling, currentPos.y * pZ * yScaling);
      layers[i].position = newPos;
    }
  }
  /// <summary>
  /// Does the same as OrthoParallax without its guards. Layers at z orthoZero get a factor of zero
  /// and go back to their origin. SetActive calls it after switching to the global layers.
  /// </summary>
  public void UpdateParallax() {
    Vector2 currentPos = (Vector2)Camera.main.transform.position - CameraMovement.c.active.center - CameraMovement.c.active.focusOffset;
    for (int i = 0; i < layers.Count; i++) {
      float pZ = (layers[i].position.z - orthoZero) / (orthoBack - orthoZero);
      Vector3 newPos = CameraMovement.c.active.transform.childCount > 0 ? CameraMovement.c.active.parallaxOrigins[i] : layerOrigins[i];
      newPos = newPos + new Vector3(currentPos.x * pZ * xScaling, currentPos.y * pZ * yScaling);
      layers[i].position = newPos;
    }
  }
}
