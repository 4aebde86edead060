/*
 * Drives the opening. The screen starts black and the intro sound plays while the player is
 * disabled. After stayDark the black fader clears over duration and the player is re-enabled. Once
 * the player moves after the first second, the title sprite and its text fade out over outDuration
 * and the component disables itself.
 */
using UnityEngine;

public class Intro : MonoBehaviour {
    [SerializeField] AudioClip introSound, fadeSound;
    [SerializeField] SpriteRenderer t;
    TextMesh tm;
    SpriteRenderer f;

    float startTime, startOutTime;

    bool trig, startFadeOut;

    float stayDark = 2, duration = 4, outDuration = 2;

    // Use this for initialization
    void Start()
    {
        Cursor.visible = false;
        f = Camera.main.transform.Find("Fader").GetComponent<SpriteRenderer>();
        tm = t.GetComponentInChildren<TextMesh>();
        tm.GetComponent<MeshRenderer>().sortingLayerName = "Midground";
        tm.GetComponent<MeshRenderer>().sortingOrder = 0;
        // The fader starts fully opaque so nothing shows during the dark period.
        f.color = new Color(0, 0, 0, 1);
        startTime = Time.time;
    }

    public void OnDisable()
    {
        // Disabling after the title fade has begun clears the fader, so the screen cannot be left
        // partly black. This includes the disable at the end of the title fade.
        if (startFadeOut)
            f.color = new Color(0, 0, 0, 0);
    }
    void Update()
    {
        if (startFadeOut)
        {
            if (Time.time - startOutTime < outDuration)
            {
                t.color = new Color(1, 1, 1, 1 - ((Time.time - startOutTime) / outDuration));
                tm.color = t.color;
            }
            else
            {
                t.color = new Color(1, 1, 1, 0);
                tm.color = t.color;
                this.enabled = false;
                return;
            }
        }

        if (Time.time - startTime < stayDark)
        {
            // PlayerStats may not exist on the first frames; trig makes the sound and the disable
            // happen only once.
            if (PlayerStats.Instance && !trig)
            {
                trig = true;
                AudioPool.PlayOneShot(introSound);
                PlayerStats.Instance.GetComponent<NewPlayer>().disabled = true;
            }
            return;
        }
        else if (Time.time - startTime < duration + stayDark)
        {
            if(Time.time - startTime > stayDark && PlayerStats.Instance.GetComponent<NewPlayer>().disabled)
                PlayerStats.Instance.GetComponent<NewPlayer>().disabled = false;
            // At 3 seconds, alpha is 1 - (3 - 2) / 4 = 0.75.
            f.color = new Color(0, 0, 0, 1 - ((Time.time - startTime - stayDark) / duration));
        }
        else
        {
            f.color = new Color(0, 0, 0, 0);
        }

        // Any nonzero player direction after one second starts the title fade-out, at most once.
        if(!startFadeOut && PlayerStats.Instance.GetComponent<NewPlayer>().dir != 0 && (Time.time - startTime) > 1)
        {
            AudioPool.PlayOneShot(fadeSound);
            startOutTime = Time.time;
            startFadeOut = true;
        }
    }
}
