/*
 * Keeps a Spine skeleton's skin matched to the current input scheme. Start subscribes ReskinIcon
 * to InputHandler's onInputChange event, and OnDestroy unsubscribes. ReskinIcon requests the skin
 * "Action - " plus InputHandler.control, then reads the active skin name back.
 */
using UnityEngine;

using System;
using Spine.Unity;

public class InteractIcon : MonoBehaviour {
    SkeletonAnimator sk;

    string currentSkin;

    /// <summary>
    /// Starts false, so the first Update calls ReskinIcon even before any input-change event
    /// arrives.
    /// </summary>
    bool hasUpdated;

	// Use this for initialization
	void Start ()
    {
        sk = GetComponent<Spine.Unity.SkeletonAnimator>();
        currentSkin = sk.skeleton.skin.name;

        InputHandler.Instance.onInputChange += ReskinIcon;
	}

    private void OnDestroy()
    {
        if (InputHandler.Instance)
            InputHandler.Instance.onInputChange -= ReskinIcon;
    }

    public void ReskinIcon()
    {
        string skinName = "Action - " + InputHandler.control.ToString();
        sk.skeleton.SetSkin(skinName);
        currentSkin = sk.skeleton.skin.name;
        // When the name read back differs from the requested one, hasUpdated stays false and
        // Update calls this again every frame until they match.
        if (currentSkin != skinName)
            hasUpdated = false;
        else
            hasUpdated = true;
    }

    void Update()
    {
        if (!hasUpdated)
            ReskinIcon();
    }
}
