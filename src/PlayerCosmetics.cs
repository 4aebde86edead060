/*
 * Shows and hides cosmetic items on the player's Spine skeleton: attachments in slots, whole
 * skins, particle objects and the bird's trail gradient. At most one entry of the cosmetics list
 * is equipped at a time. It is stored in equippedCosmetic as its list index plus one, with 0
 * meaning none, and that number is also the string form LoadCosmetic reads back. The sword,
 * skateboard and gloves attachments are toggled separately and are reapplied from the player's
 * state whenever a skin changes. While the game is paused, holding any key for more than five
 * seconds equips a cosmetic chosen by the key pressed.
 */
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;

public class PlayerCosmetics : MonoBehaviour
{
	[System.Serializable]
	public class Cosmetic
	{
		public enum CosmeticType { Attachment, Skin, Particles, BirdTrail, None }

		private const string defaultSkin = "Pete";

		public CosmeticType cosmeticType;

		[Header("For Attachments")]
		[SpineSlot]
		public string slot;

		[SpineAttachment]
		public string attachment;

		[Header("For Skins")]
		[SpineSkin]
		public string skin;

		[Header("For Particles")]
		public GameObject particles;

		[Header("For Bird Trail")]
		public Gradient gradient;

		[SerializeField]
		private SkeletonAnimation skeletonAnimation;

		private Spine.Skeleton skeleton;

		/// <summary>
		/// Each type reverts to a fixed baseline when disabled: an empty slot, the "Pete" skin, an
		/// inactive particle object or the bird's original gradient.
		/// </summary>
		public void SetCosmetic(Spine.Skeleton skeleton, SkeletonAnimation skeletonAnimation, bool enabled)
		{
			switch (cosmeticType)
			{
				case CosmeticType.Attachment:
					skeleton.SetAttachment(slot, enabled ? attachment : null);
					break;
				case CosmeticType.Skin:
					skeleton.SetSkin(enabled ? skin : defaultSkin);
					// Changing the skin and resetting slots to the setup pose drops the
					// attachments the animation had set. Reapplying the animation state restores
					// the current pose, and UpdateAttachments puts the sword, gloves and
					// skateboard back.
					skeleton.SetSlotsToSetupPose();
					skeletonAnimation.AnimationState.Apply(skeletonAnimation.Skeleton);
					UpdateAttachments();
					break;
				case CosmeticType.Particles:
					particles.SetActive(enabled);
					break;
				case CosmeticType.BirdTrail:
					// With no bird instance in the scene, the trail cosmetic does nothing.
					if (Bird.Instance)
						Bird.Instance.trail.colorGradient = enabled ? gradient : Bird.Instance.origTrailColor;
					break;
			}
		}
	}

	public List<Cosmetic> cosmetics;

	[HideInInspector]
	public int equippedCosmetic;

	[SerializeField]
	private SkeletonAnimation skeletonAnimation;

	private Spine.Skeleton skeleton;

	[Header("Sounds")]
	[SerializeField]
	private AudioClip equipSound;

	[SerializeField]
	private AudioClip unequipSound;

	[Header("Sword")]
	[SpineSlot]
	[SerializeField]
	private string swordSlot;

	[SpineAttachment]
	[SerializeField]
	private string swordAttachment;

	[Header("Skateboard")]
	[SpineSlot]
	[SerializeField]
	private string skateboardSlot;

	[SpineAttachment]
	[SerializeField]
	private string skateboardAttachment;

	[Header("Gloves")]
	[SpineSlot]
	[SerializeField]
	private string glovesSlot;

	[SpineAttachment]
	[SerializeField]
	private string glovesAttachment;

	[SpineSlot]
	[SerializeField]
	private string gloves2Slot;

	[SpineAttachment]
	[SerializeField]
	private string gloves2Attachment;

	[SerializeField]
	private float secretKeyCounter;

	private bool secretKeyDown;

	private float secretKeyCounterMax = 5f;

	private string whichKeyDown;

	private void Start()
	{
		SetReferences();
	}

	private void Update()
	{
		if (GameMaster.Instance.isPaused)
		{
			ListenForSecretCode();
		}
	}

	/// <summary>
	/// The Set methods and Equip call this lazily when skeleton is still null, so calls that arrive
	/// before Start still work.
	/// </summary>
	public void SetReferences()
	{
		skeleton = skeletonAnimation.skeleton;
	}

	/// <summary>
	/// Selecting the equipped cosmetic again unequips it. For example, with equippedCosmetic at 3
	/// (index 2), Equip(2) turns it off and stores 0, while Equip(5) turns index 2 off, turns index
	/// 5 on and stores 6. index must be a valid position in cosmetics.
	/// </summary>
	public void Equip(int index)
	{
		if (skeleton == null)
		{
			SetReferences();
		}
		if (equippedCosmetic == index + 1)
		{
			cosmetics[index].SetCosmetic(skeleton, skeletonAnimation, false);
			equippedCosmetic = 0;
			AudioPool.PlayOneShot(unequipSound);
		}
		else
		{
			if (equippedCosmetic > 0)
			{
				cosmetics[equippedCosmetic - 1].SetCosmetic(skeleton, skeletonAnimation, false);
			}
			cosmetics[index].SetCosmetic(skeleton, skeletonAnimation, true);
			equippedCosmetic = index + 1;
			AudioPool.PlayOneShot(equipSound);
		}
	}

	public void LoadCosmetic(string data)
	{
		if (skeleton == null)
		{
			SetReferences();
		}
		// A string that does not parse leaves result at 0, and so does a number above the list
		// count. Both load as nothing equipped.
		int result = 0;
		int.TryParse(data, out result);
		if (result < 0 || result > cosmetics.Count)
		{
			result = 0;
		}
		equippedCosmetic = result;
		// Every cosmetic is turned off first, so the one being loaded is layered over the baseline
		// rather than over whatever was shown before.
		for (int i = 0; i < cosmetics.Count; i++)
		{
			cosmetics[i].SetCosmetic(skeleton, skeletonAnimation, false);
		}
		if (result > 0)
		{
			cosmetics[result - 1].SetCosmetic(skeleton, skeletonAnimation, true);
		}
	}

	public void SetSword(bool enabled)
	{
		if (skeleton == null)
		{
			SetReferences();
		}
		if (enabled)
		{
			skeleton.SetAttachment(swordSlot, swordAttachment);
		}
		else
		{
			skeleton.SetAttachment(swordSlot, null);
		}
	}

	public void SetSkateboard(bool enabled)
	{
		if (skeleton == null)
		{
			SetReferences();
		}
		if (enabled)
		{
			skeleton.SetAttachment(skateboardSlot, skateboardAttachment);
		}
		else
		{
			skeleton.SetAttachment(skateboardSlot, null);
		}
	}

	public void SetGloves(bool enabled)
	{
		if (skeleton == null)
		{
			SetReferences();
		}
		if (enabled)
		{
			skeleton.SetAttachment(glovesSlot, glovesAttachment);
			skeleton.SetAttachment(gloves2Slot, gloves2Attachment);
		}
		else
		{
			skeleton.SetAttachment(glovesSlot, null);
			skeleton.SetAttachment(gloves2Slot, null);
		}
	}

	/// <summary>
	/// Reads which items the player owns and works on the player's own PlayerCosmetics component,
	/// not on the instance passed in.
	/// </summary>
	private static void UpdateAttachments()
	{
		PlayerCosmetics playerCosmetics = NewPlayer.Instance.GetComponent<PlayerCosmetics>();
		playerCosmetics.SetSword(NewPlayer.Instance.hasSword);
		playerCosmetics.SetGloves(NewPlayer.Instance.hasGauntlets);
		playerCosmetics.SetSkateboard(NewPlayer.Instance.hasSkateBoard);
	}

	[ContextMenu("Hide All")]
	public void HideAll()
	{
		if (skeleton == null)
		{
			SetReferences();
		}
		for (int i = 0; i < cosmetics.Count; i++)
		{
			cosmetics[i].SetCosmetic(skeleton, skeletonAnimation, false);
		}
		SetSword(false);
		SetGloves(false);
		SetSkateboard(false);
	}

	/// <summary>
	/// Runs only while paused, from Update, and uses unscaled time, which keeps counting while
	/// paused. Releasing all keys resets the counter to 0.
	/// </summary>
	public void ListenForSecretCode()
	{
		if (Input.anyKey)
		{
			secretKeyDown = true;			
		} else if (!Input.anyKey)
		{
			secretKeyDown = false;
			secretKeyCounter = 0f;
		}

		if (secretKeyDown)
		{
			secretKeyCounter += Time.unscaledDeltaTime;
			if (secretKeyCounter > secretKeyCounterMax)
			{
				// Input.inputString holds only the characters typed in this frame. After five
				// seconds of holding, a code is matched on the first frame in which a listed
				// character is typed.
				CheckKeyDown(Input.inputString);
			}
		}
	}

	public void CheckKeyDown(string whichKey)
	{
		// Keys 1 to 9 map to indices 14 to 22, and letters a to x map to 23 to 46. After a match
		// the counter drops to -1000, so holding the key does not equip again until all keys are
		// released.
		switch (whichKey)
		{
			case "1":
				Equip(14);
				secretKeyCounter = -1000;
				break;
			case "2":
				Equip(15);
				secretKeyCounter = -1000;
				break;
			case "3":
				Equip(16);
				secretKeyCounter = -1000;
				break;
			case "4":
				Equip(17);
				secretKeyCounter = -1000;
				break;
			case "5":
				Equip(18);
				secretKeyCounter = -1000;
				break;
			case "6":
				Equip(19);
				secretKeyCounter = -1000;
				break;
			case "7":
				Equip(20);
				secretKeyCounter = -1000;
				break;
			case "8":
				Equip(21);
				secretKeyCounter = -1000;
				break;
			case "9":
				Equip(22);
				secretKeyCounter = -1000;
				break;
			case "a":
				Equip(23);
				secretKeyCounter = -1000;
				break;
			case "b":
				Equip(24);
				secretKeyCounter = -1000;
				break;
			case "c":
				Equip(25);
				secretKeyCounter = -1000;
				break;
			case "d":
				Equip(26);
				secretKeyCounter = -1000;
				break;
			case "e":
				Equip(27);
				secretKeyCounter = -1000;
				break;
			case "f":
				Equip(28);
				secretKeyCounter = -1000;
				break;
			case "g":
				Equip(29);
				secretKeyCounter = -1000;
				break;
			case "h":
				Equip(30);
				secretKeyCounter = -1000;
				break;
			case "i":
				Equip(31);
				secretKeyCounter = -1000;
				break;
			case "j":
				Equip(32);
				secretKeyCounter = -1000;
				break;
			case "k":
				Equip(33);
				secretKeyCounter = -1000;
				break;
			case "l":
				Equip(34);
				secretKeyCounter = -1000;
				break;
			case "m":
				Equip(35);
				secretKeyCounter = -1000;
				break;
			case "n":
				Equip(36);
				secretKeyCounter = -1000;
				break;
			case "o":
				Equip(37);
				secretKeyCounter = -1000;
				break;
			case "p":
				Equip(38);
				secretKeyCounter = -1000;
				break;
			case "q":
				Equip(39);
				secretKeyCounter = -1000;
				break;
			case "r":
				Equip(40);
				secretKeyCounter = -1000;
				break;
			case "s":
				Equip(41);
				secretKeyCounter = -1000;
				break;
			case "t":
				Equip(42);
				secretKeyCounter = -1000;
				break;
			case "u":
				Equip(43);
				secretKeyCounter = -1000;
				break;
			case "v":
				Equip(44);
				secretKeyCounter = -1000;
				break;
			case "w":
				Equip(45);
				secretKeyCounter = -1000;
				break;
			case "x":
				Equip(46);
				secretKeyCounter = -1000;
				break;
		}
		
	}

}
