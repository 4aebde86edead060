using UnityEngine;

/// <summary>
/// Sits on a title card's Animator; the card stays hidden until it is activated to play.
/// </summary>
public class TitleHandler : MonoBehaviour {
    public void Activate() {
        gameObject.SetActive(true);
    }
}
