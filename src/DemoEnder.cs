/*
 * Runs the end-of-demo sequence once the active scene is DemoEnd. It freezes the camera and player
 * and shows either the link or the no-link images. After half a second it removes the player and
 * bird. After the wait it fades the screen to black and the pooled audio down, then restarts
 * everything. While link images are used, Action opens the URL and the prompt icon follows the
 * control type.
 */
using UnityEngine;
using UnityEngine.UI;

public class DemoEnder : MonoBehaviour {

    float waitTime = 8; //8
    float fadeTime = 4; //4
    [SerializeField] string URL = "http://www.asdf.com";
    [SerializeField] GameObject[] hasLinkImages;
    [SerializeField] GameObject[] noLinkImages;
    [SerializeField] bool hasLink;
    [SerializeField] Sprite[] icons;

    /// <summary>
    /// A negative value marks the sequence as not yet started. Update calls Init on the first
    /// DemoEnd frame, and Init sets a real start time.
    /// </summary>
    float startTime = -1;
    bool killedPlayer;
    bool restart;
    Image f;
    SpriteRenderer spawnedIcon;
    Transform ap;
    void Init()
    {
        Camera.main.transform.GetComponent<CameraMovement>().enabled = false;
        Camera.main.transform.GetComponent<CameraSettings>().enabled = false;
        // Camera movement scripts are disabled first so this fixed position is not overwritten.
        Camera.main.transform.position = new Vector3(0, 0, -20);
        ap = AudioPool.Instance.transform;
        f = FadeLoader.fl.fader;
        startTime = Time.time;
        NewPlayer.Instance.disabled = true;
        if (hasLink)
        {
            for (int i = 0; i < hasLinkImages.Length; i++)
            {
                hasLinkImages[i].SetActive(true);
            }
            for (int i = 0; i < noLinkImages.Length; i++)
            {
                noLinkImages[i].SetActive(false);
            }
            SetIcon();
        }
        else
        {
            for (int i = 0; i < hasLinkImages.Length; i++)
            {
                hasLinkImages[i].SetActive(false);
            }
            for (int i = 0; i < noLinkImages.Length; i++)
            {
                noLinkImages[i].SetActive(true);
            }
        }
    }
    void Update()
    {
        if (FadeLoader.fl.activeScene != "DemoEnd")
            return;
        if (startTime < 0)
            Init();

        GetURLInput();
        if (restart)
        {
            // Alpha ramps from 0 to 1 over fadeTime after waitTime. With the defaults, 10 seconds
            // in gives (10 - 8) / 4 = 0.5.
            f.color = new Color(0, 0, 0, (Time.time - startTime - waitTime) / fadeTime);
            SetVols();
            if (Time.time - startTime - waitTime > fadeTime)
            {
                f.color = new Color(0,0,0,1);
                FadeLoader.RestartAll();
            }
        }
        else if (Time.time - startTime > .5f && !killedPlayer)
        {
            // Runs on the first frame past half a second only, since killedPlayer then blocks this
            // branch.
            Destroy(GameObject.Find("Player"));
            Destroy(GameObject.Find("Bird"));
            killedPlayer = true;
        }
        else if (Time.time - startTime > waitTime)
        {
            // Setting restart here only arms the fade; the fade itself begins on the next frame.
            restart = true;
        }
    }

    void SetVols()
    {
        for (int i = 0; i < ap.childCount; i++)
        {
            if (ap.GetChild(i).gameObject.activeInHierarchy)
            {
                AudioSource aus = ap.GetChild(i).GetComponent<AudioSource>();
                if (aus)
                {
                    // Each active pooled source loses volume in step with the screen fade, so a
                    // source at full volume reaches zero as the fade completes.
                    aus.volume -= Time.deltaTime / fadeTime;
                }
            }
        }
    }

    void SetIcon()
    {
        spawnedIcon = new GameObject("tempIcon", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
        spawnedIcon.sortingOrder = 1;
        // The icon array is indexed by the control type's enum value, so its order must match that
        // enum.
        spawnedIcon.sprite = icons[(int)InputHandler.control];
        spawnedIcon.transform.position = new Vector3(-.74f, -.76f, 0);
    }

    void GetURLInput()
    {
        // Refreshed every frame so the icon follows a change of input device.
        if (hasLink)
                spawnedIcon.sprite = icons[(int)InputHandler.control];
        if (InputHandler.GetButton(Button.Action, ButtonState.Down) && hasLink)
        {
            Application.OpenURL(URL);
        }
    }
}
