/*
 * On activation, every player child named "Round Glow", inactive ones included, is switched to
 * setGlow.
 */
using UnityEngine;

public class PlayerGlow : Trigger
{
    [SerializeField]
    bool setGlow;

    protected override void Activate()
    {
        Transform[] children = NewPlayer.Instance.GetComponentsInChildren<Transform>(true);
        for (int i = 0; i < children.Length; i++)
        {
            if (children[i].name == "Round Glow")
            {
                children[i].gameObject.SetActive(setGlow);
            }
        }
    }
}
