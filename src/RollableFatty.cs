using UnityEngine;

/// <summary>
/// A body the player rolls by pushing it. Sauces coat it one layer at a time; once every layer is
/// on, the snake can eat it.
/// </summary>
public class RollableFatty : PhysicsBase {
    public enum Sauce {
        Sweet,
        Sour,
        Spicy
    }

    public bool canBeEaten;
    // Share of the player's horizontal speed taken back while pushing, set by a sauce.
    public float playerDrag;

    // One coat per Sauce, in the same order; hidden until that sauce touches it.
    [SerializeField]
    GameObject[] sauceLayers = new GameObject[0];

    // Listed as a frame activator while active, which is how FattySauce finds it.
    void OnEnable() {
        SetActivator(transform, true);
    }

    void OnDisable() {
        SetActivator(transform, false);
    }

    void OnDestroy() {
        SetActivator(transform, false);
    }

    public void SetLayer(Sauce sauce) {
        if ((int)sauce < sauceLayers.Length && sauceLayers[(int)sauce]) {
            sauceLayers[(int)sauce].SetActive(true);
        }

        for (int i = 0; i < sauceLayers.Length; i++) {
            if (sauceLayers[i] && !sauceLayers[i].activeSelf) {
                return;
            }
        }
        canBeEaten = true;
    }

    /// <summary>
    /// Puts every coat on at once, for a fatty that starts out ready to eat.
    /// </summary>
    public void SetEdible() {
        for (int i = 0; i < sauceLayers.Length; i++) {
            SetLayer((Sauce)i);
        }
    }

    protected override void CollideWith(PhysicsBase pb, Collider2D hit) {
        if (pb is NewPlayer) {
            pb.AddImpulse(new Vector2(pb.velocity.x * -playerDrag, 0));
        }
        DefaultCollision(pb, hit);
    }
}
