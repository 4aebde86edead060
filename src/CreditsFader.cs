/*
 * Shows a localized credit line with spaces between its letters and fades its alpha by the
 * player's distance. Once the player has come close and then walked back out of range, it hides
 * itself.
 */
using UnityEngine;

public class CreditsFader : MonoBehaviour {

    public const string LOCALSTRING = "introCredits";
    bool triggered;
    [SerializeField]float range;
    float sqrRange;
    [SerializeField] TextMesh txt;
    [SerializeField] int localizationID;

	// Use this for initialization
	void Start () {
        sqrRange = range * range;
        txt.text = SpaceOut(Localization.loadedMenus[LOCALSTRING][localizationID]);
	}
	
	// Update is called once per frame
	void Update () {
        DoFade();
	}

    void DoFade()
    {
        float dist = (((Vector2)NewPlayer.Instance.transform.position - (Vector2)transform.position).sqrMagnitude);
        // Alpha falls off with squared distance. With range 10, a player 5 units away gives 1 -
        // 25/100 = 0.75.
        float v = 1 - (dist / sqrRange);
        SetA(v);

        // triggered latches once the player comes near, so text that starts out of range is not
        // hidden before it is seen.
        if(v > .6f)
        {
            triggered = true;
        }
        if(v <= 0 && triggered)
        {
            txt.gameObject.SetActive(false);
            gameObject.SetActive(false);
        }
    }

    void SetA(float a)
    {
        txt.color = new Color(txt.color.r, txt.color.g, txt.color.b, a);
    }

    string SpaceOut(string input){
        string ret = string.Empty;
        // "abc" becomes "a b c", with no space after the last character.
        for(int i = 0; i < input.Length; i++){
            ret += input.Substring (i, 1);
            if (i < input.Length - 1)
                ret += " ";
        }
        return ret;
    }

    void OnDrawGizmos()
    {
        Gizmos.color = new Color(1,000/255f, 1);
        Gizmos.DrawWireSphere(transform.position, range);
    }
}
