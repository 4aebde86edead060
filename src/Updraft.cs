/*
 * Shows a timed lift area that fades in, pushes a gliding player upward while inside its box, then
 * fades out and hides itself after lifeTime seconds. Activate starts the fade-in and schedules
 * Deactivate, and the single routine field keeps one fade running at a time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(BoxCollider2D))]
public class Updraft : MonoBehaviour {
  const string COLORNAME = "_TintColor";
  BoxCollider2D box;
  Vector2 min, max;
  float updraftSpeed = 1.5f;
  float lifeTime = 7.5f;
  float fadeDuration = 1f;
  float defaultA = 0.14f;
  [SerializeField] MeshRenderer art;

  Coroutine routine;

  public bool active = true;

  void Start()
  {
  }

  public void Activate(Vector2 pos)
  {
    gameObject.SetActive(true);
    if (routine != null)
      StopCoroutine(routine);
    routine = StartCoroutine(FadeStream(true));
    active = true;
    transform.position = pos;
    if (!box)
      box = GetComponent<BoxCollider2D>();
    // Bounds are fixed here from position, size and offset, so moving the object later does not
    // move the lift area.
    min = (Vector2)transform.position - (box.size / 2f) + box.offset;
    max = (Vector2)transform.position + (box.size / 2f) + box.offset;
    CancelInvoke("Deactivate");
    Invoke("Deactivate", lifeTime);
  }

  public void Deactivate()
  {
    if (!gameObject.activeInHierarchy)
      return;
    // A fade still in progress makes this request do nothing.
    if (routine != null)
      return;
    routine = StartCoroutine(FadeStream(false));
  }

  private IEnumerator FadeStream(bool fadeIn)
  {
    float start = Time.time;
    while (Time.time - start < fadeDuration)
    {
      float perc = (Time.time-start) / fadeDuration;
      SetA(art.material, fadeIn ? perc : 1f-perc);
      yield return null;
    }
    SetA(art.material, fadeIn ? 1f : 0f);
    if (!fadeIn)
    {
      active = false;
      this.gameObject.SetActive(false);
    }
    routine = null;
    yield break;
  }

  private void SetA(Material m, float a)
  {
    // Alpha is scaled to defaultA, so halfway through a fade the tint alpha is 0.5 × 0.14 = 0.07.
    a *= defaultA;
    Color col = m.GetColor(COLORNAME);
    m.SetColor(COLORNAME, new Color(col.r, col.g, col.b, a));
  }

  void FixedUpdate()
  {
    if (!active || !NewPlayer.Instance.onGlider)
      return;
    Vector2 p = NewPlayer.Instance.transform.position;
    // Each physics step adds updraftSpeed times the step length, for example 1.5 × 0.02 = 0.03
    // upward.
    if (p.x > min.x && p.x < max.x && p.y > min.y && p.y < max.y)
      NewPlayer.Instance.AddImpulse(Vector2.up * updraftSpeed * Time.fixedDeltaTime, true);
  }

}
