/*
 * A pooled projectile that flies horizontally on the Enemy layer while spinning. `Start` sets the
 * layer and sorting and parks the object inactive. `Launch` resizes, places and reactivates it.
 * `FixedUpdate` advances physics-rate positions, `Update` interpolates between them for smooth
 * rendering, and the piece switches itself off after travelling 45 units.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
[RequireComponent(typeof(BoxCollider2D))]
public class BirdDebris : MonoBehaviour
{
    SpriteRenderer sr;
    BoxCollider2D box;

    float moveSpeed = 7f;
    float distance = 45f;

    float startX;

    Vector3 prevPosition, nextPosition;
    float prevRotation, nextRotation;
    int direction;

    float rotateSpeed;
    float rotateSpeedMin = 70f, rotateSpeedMax = 160f;

    void Start()
    {
        sr = GetComponent<SpriteRenderer>();
        box = GetComponent<BoxCollider2D>();
        gameObject.layer = LayerMask.NameToLayer("Enemy");
        gameObject.SetActive(false);
        sr.sortingLayerName = "Player";
        sr.sortingOrder = 10;
    }

    public void Launch(Sprite sprite, int dir, float y, float startx)
    {
        float ppu = sprite.pixelsPerUnit;

        sr.sprite = sprite;
        box.size = new Vector2(sprite.rect.width / ppu, sprite.rect.height / ppu);
        // Scales the object so the collider, and the sprite with it, end up one world unit on each
        // side whatever the sprite's pixel size.
        transform.localScale = new Vector3(1f / box.size.x, 1f / box.size.y, 1f);

        // Picks a spin speed between 70 and 160 degrees per second, with a random sign.
        rotateSpeed = Random.Range(rotateSpeedMin, rotateSpeedMax) * (Random.Range(0, 2) * 2 - 1);
        direction = dir;
        startX = startx;
        transform.position = new Vector3(startx, y, 0f);
        prevPosition = nextPosition = transform.position;
        gameObject.SetActive(true);
        transform.eulerAngles = Vector3.zero;
        prevRotation = nextRotation = 0f;
    }

    void Update()
    {
        // The fraction of the current fixed step already elapsed; for example, with a 0.02 s step,
        // 0.01 s in gives 0.5, halfway between the two physics positions. `Lerp` clamps it to 0–1.
        transform.position = Vector3.Lerp(prevPosition, nextPosition, (Time.time - Time.fixedTime) / Time.fixedDeltaTime);
        transform.eulerAngles = new Vector3(0, 0, Mathf.Lerp(prevRotation, nextRotation, (Time.time - Time.fixedTime) / Time.fixedDeltaTime));
    }

    void FixedUpdate()
    {
        prevPosition = nextPosition;
        prevRotation = nextRotation;

        nextPosition += new Vector3(moveSpeed * Time.fixedDeltaTime * direction, 0f, 0f);
        nextRotation += rotateSpeed * Time.fixedDeltaTime;

        // Measured from the launch x, so a piece disables itself after 45 units regardless of
        // direction.
        if (Mathf.Abs(nextPosition.x - startX) > distance)
        {
            gameObject.SetActive(false);
        }
    }
}
