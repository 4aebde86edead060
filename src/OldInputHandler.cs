/*
 * Provides static input queries that read a joystick when any joystick name is reported, and the
 * keyboard otherwise. LateUpdate also handles restart and quit: holding Start, idling too long,
 * Escape and Ctrl+Space. It then stores this frame's joystick button states. The Get*Down methods
 * compare the live joystick state with those stored states. Callers that run during Update
 * therefore see the previous frame's states and get a press only on its first frame.
 */
using UnityEngine;

public class OldInputHandler : MonoBehaviour
{
	/// <summary>
	/// Stick values with a magnitude below this count as centred.
	/// </summary>
	private static float deadzone = 0.2f;

	private static int touchAction;

	private static float touchMove;

	/// <summary>
	/// Holds the joystick states from the end of the previous frame: A, B, X and Y, then the GetUp
	/// and GetDown results, at indices 0 to 5.
	/// </summary>
	private static bool[] lastFrameInputs = new bool[6];

	private static int moveFinger = -1;

	private static Vector2 movePoint = Vector2.zero;

	private static int actionFinger = -1;

	private static float actionTime = 0f;

	private static int jumpThreshold = 20;

	private static float holdTime = 0.5f;

	private static int prevTA;

	private static float prevTM;

	/// <summary>
	/// A value of -1 disarms the idle restart until some input arrives again.
	/// </summary>
	private static float idleTime = -1f;

	private static float resetTime;

	private void Update()
	{
	}

	private void LateUpdate()
	{
		if (Input.GetAxis("Start") > 0f)
		{
			// resetTime is refreshed on every frame that Start is not held. So this fires once
			// Start has been held for over three seconds, and again every three seconds while it
			// stays held.
			if (Time.time - OldInputHandler.resetTime > 3f)
			{
				OldInputHandler.idleTime = Time.time;
				OldInputHandler.resetTime = Time.time;
				FadeLoader.RestartAll();
			}
		}
		else
		{
			if (Input.GetAxis("B") == 0f && Input.GetAxis("X") == 0f && Input.GetAxis("RightStick") == 0f && Mathf.Abs(Input.GetAxis("Horizontal")) < OldInputHandler.deadzone && Mathf.Abs(Input.GetAxis("Vertical")) < OldInputHandler.deadzone && Input.GetAxis("A") == 0f && Input.GetAxis("Y") == 0f)
			{
				// Restarts after 120 seconds with no buttons pressed and both sticks inside the
				// deadzone, but only if input has been seen since the last idle restart.
				if (Time.time - OldInputHandler.idleTime > 120f && OldInputHandler.idleTime > -1f)
				{
					OldInputHandler.idleTime = -1f;
					OldInputHandler.resetTime = Time.time;
					FadeLoader.RestartAll();
				}
			}
			else
			{
				OldInputHandler.idleTime = Time.time;
			}
			OldInputHandler.resetTime = Time.time;
		}
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			Application.Quit();
		}
		if (Input.GetKey(KeyCode.RightControl) || Input.GetKey(KeyCode.LeftControl))
		{
			if (Input.GetKeyDown(KeyCode.Space))
			{
				FadeLoader.RestartAll();
			}
		}
		// These are stored at the end of the frame so that the next frame's press checks compare
		// against them.
		if (Input.GetJoystickNames().Length > 0)
		{
			OldInputHandler.lastFrameInputs[0] = Input.GetAxis("A") > 0f;
			OldInputHandler.lastFrameInputs[1] = Input.GetAxis("B") > 0f;
			OldInputHandler.lastFrameInputs[2] = Input.GetAxis("X") > 0f;
			OldInputHandler.lastFrameInputs[3] = Input.GetAxis("Y") > 0f;
			OldInputHandler.lastFrameInputs[4] = OldInputHandler.GetUp();
			OldInputHandler.lastFrameInputs[5] = OldInputHandler.GetDown();
		}
	}

	public static bool GetLeft()
	{
		if (Input.GetJoystickNames().Length > 0)
		{
			return Input.GetAxis("Horizontal") < -OldInputHandler.deadzone;
		}
		return Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow);
	}

	public static bool GetRight()
	{
		if (Input.GetJoystickNames().Length > 0)
		{
			return Input.GetAxis("Horizontal") > OldInputHandler.deadzone;
		}
		return Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow);
	}

	public static bool GetUp()
	{
		if (Input.GetJoystickNames().Length > 0)
		{
			// In dialogue, a negative Vertical value counts as up. Otherwise the A button counts
			// as up.
			if (PlayerStats.inDialogue)
			{
				return Input.GetAxis("Vertical") < -OldInputHandler.deadzone;
			}
			return Input.GetAxis("A") > 0f;
		}
		return Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow);
	}

	public static bool GetDown()
	{
		if (Input.GetJoystickNames().Length > 0)
		{
			return Input.GetAxis("Vertical") > OldInputHandler.deadzone;
		}
		return Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow);
	}

	/// <summary>
	/// Keyboard only; there is no joystick branch.
	/// </summary>
	public static bool GetLeftDown()
	{
		return Input.GetKeyDown(KeyCode.A) || Input.GetKeyDown(KeyCode.LeftArrow);
	}

	public static bool GetRightDown()
	{
		return Input.GetKeyDown(KeyCode.D) || Input.GetKeyDown(KeyCode.RightArrow);
	}

	public static bool GetUpDown()
	{
		if (Input.GetJoystickNames().Length > 0)
		{
			if (PlayerStats.inDialogue)
			{
				// Returns true only on the frame GetUp becomes true, compared with the stored
				// index 4.
				return OldInputHandler.GetUp() && !OldInputHandler.lastFrameInputs[4];
			}
			return Input.GetAxis("A") > 0f && !OldInputHandler.lastFrameInputs[0];
		}
		return Input.GetKeyDown(KeyCode.W) || Input.GetKeyDown(KeyCode.UpArrow);
	}

	public static bool GetDownDown()
	{
		// Outside dialogue, a joystick user falls through to the keyboard check.
		if (Input.GetJoystickNames().Length > 0 && PlayerStats.inDialogue)
		{
			return OldInputHandler.GetDown() && !OldInputHandler.lastFrameInputs[5];
		}
		return Input.GetKeyDown(KeyCode.S) || Input.GetKeyDown(KeyCode.DownArrow);
	}

	public static bool GetAttack()
	{
		return Input.GetKeyDown(KeyCode.X);
	}

	public static bool GetJump()
	{
		return Input.GetKeyDown(KeyCode.Z);
	}

	public static bool GetActionDown()
	{
		bool result = false;
		if (Input.GetJoystickNames().Length > 0)
		{
			// A new press of B, X or Y counts as an action. A is added only in dialogue, because
			// there GetUp reads the stick instead of A.
			result = (Input.GetAxis("B") > 0f && !OldInputHandler.lastFrameInputs[1]) || (Input.GetAxis("X") > 0f && !OldInputHandler.lastFrameInputs[2]) || (Input.GetAxis("Y") > 0f && !OldInputHandler.lastFrameInputs[3]);
			if (PlayerStats.inDialogue)
			{
				result = result || (Input.GetAxis("A") > 0f && !OldInputHandler.lastFrameInputs[0]);
			}
		}
		else
		{
			result = Input.GetKeyDown(KeyCode.Space);
		}
		return result;
	}

	/// <summary>
	/// The left half of the screen steers. The first touch there becomes the move finger and sets
	/// the anchor point. Later frames return the horizontal offset from that point in steps of one
	/// thirty-second of the screen width, capped above at one step. For example, at width 1280 the
	/// step is 40: an offset of 60 gives 1, and an offset of -90 gives -2.
	/// </summary>
	private float GetTouchMove()
	{
		for (int i = 0; i < Input.touchCount; i++)
		{
			if (Input.touches[i].position.x < Screen.width / 2f)
			{
				if (OldInputHandler.moveFinger > -1)
				{
					if (Input.touches[i].fingerId == OldInputHandler.moveFinger)
					{
						float step = Screen.width / 32f;
						float offset = Mathf.Min(step, Input.touches[i].position.x - OldInputHandler.movePoint.x);
						return Mathf.Round(offset / step);
					}
					continue;
				}
				OldInputHandler.moveFinger = Input.touches[i].fingerId;
				OldInputHandler.movePoint = Input.touches[i].position;
				return 0f;
			}
		}
		// When no tracked touch is left on the left half, the finger and the anchor are cleared.
		OldInputHandler.movePoint = Vector2.zero;
		OldInputHandler.moveFinger = -1;
		return 0f;
	}

	/// <summary>
	/// On the right half, this returns 1 for a swipe up of more than 20 pixels in one frame, -1 for
	/// a swipe down, and 2 once the touch has been held over half a second; otherwise it returns 0.
	/// The first frame of a touch only registers the finger and the time.
	/// </summary>
	private int GetTouchAction()
	{
		for (int i = 0; i < Input.touchCount; i++)
		{
			if (Input.touches[i].position.x > Screen.width / 2f)
			{
				if (OldInputHandler.actionFinger > -1)
				{
					if (Input.touches[i].fingerId == OldInputHandler.actionFinger)
					{
						if (OldInputHandler.jumpThreshold < Input.touches[i].deltaPosition.y)
						{
							return 1;
						}
						if (Input.touches[i].deltaPosition.y < -OldInputHandler.jumpThreshold)
						{
							return -1;
						}
						if (Time.time - OldInputHandler.actionTime > OldInputHandler.holdTime)
						{
							return 2;
						}
						return 0;
					}
					continue;
				}
				OldInputHandler.actionFinger = Input.touches[i].fingerId;
				OldInputHandler.actionTime = Time.time;
				return 0;
			}
		}
		OldInputHandler.actionFinger = -1;
		return 0;
	}
}
