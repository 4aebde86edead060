/*
 * Picks the jump instruction sprite for the control type once at start, so it does not change if
 * the input device switches later.
 */
using System.Collections.Generic;
using UnityEngine;

public class JumpInstructor : MonoBehaviour {

    [SerializeField]
    List<Sprite> jumpInstructions = new List<Sprite>();

	// Use this for initialization
	void Start () {
        SpriteRenderer sr = GetComponent<SpriteRenderer>();
        // The list must be ordered Xbox, PS4, PC, Switch; any other control type leaves the sprite
        // unchanged.
        switch (InputHandler.control)
        {
            case InputHandler.ControlType.Xbox:
                sr.sprite = jumpInstructions[0];
                break;
            case InputHandler.ControlType.PS4:
                sr.sprite = jumpInstructions[1];
                break;
            case InputHandler.ControlType.PC:
                sr.sprite = jumpInstructions[2];
                break;
            case InputHandler.ControlType.Switch:
                sr.sprite = jumpInstructions[3];
                break;
        }
    }
}
