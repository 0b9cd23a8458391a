/*
 * Runs a loadout screen where the player steps through ships, hats, avatars, blasters, rockets and
 * bombs, previews the current pick, and writes choices into GameManagement's saved data. Awake
 * sends the game to the "Game Pre Entry" scene when no "Multiplayer Management" object exists;
 * otherwise it seeds the ship, hat and avatar indices from saved choices, and Start draws the
 * unseen-item badges. The SetTo*Selection methods set the mode field, which OnNextButtonPressed,
 * OnButtonTapped and SubSelectionButtonTapped branch on, and weapon modes also track the active
 * slot button in subSelection. Each Show*Description fills the shared text box, sets the action
 * button to SELECTED, IN-USE, LOCKED or SELECT, and on first view marks the item seen, saves and
 * redraws badges. The selected indices must hold valid array positions before any Show method
 * reads them.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetupManagement : MonoBehaviour
{
	/// <summary>
	/// Only the first Awake sets this; later instances leave it as is, and GetInstance returns null
	/// until some Awake has run.
	/// </summary>
	private static SetupManagement instance;

	/// <summary>
	/// Played by PlayAppearanceParticles together with every ParticleSystem found beneath it.
	/// </summary>
	public ParticleSystem appearanceParticles;
	public Button prevButton;
	public Button nextButton;
	/// <summary>
	/// Parent under which ShowShip instantiates the selected ship body; ShowHat later finds that
	/// body here with GetComponentInChildren.
	/// </summary>
	public Transform shipPreviewTransform;
	public SpriteRenderer avatarPreviewRenderer;
	/// <summary>
	/// Second pair of hat and cigar anchors, dressed alongside the ship body's own anchors each
	/// time ShowHat runs.
	/// </summary>
	public Transform engineerHatTransform;
	public Transform engineerCigarTransform;

	/// <summary>
	/// Three slot buttons used by the weapon modes: hidden in ship and hat modes, and shown
	/// according to the ship's slot count in weapon modes.
	/// </summary>
	public Button subSelection0;
	public Button subSelection1;
	public Button subSelection2;

	/// <summary>
	/// Sprites swapped onto textBoxButton to show its state: selectedButtonSprite for both SELECTED
	/// and IN-USE, lockedButtonSprite for LOCKED, selectButtonSprite for SELECT.
	/// </summary>
	public Sprite selectedButtonSprite;
	public Sprite selectButtonSprite;
	public Sprite lockedButtonSprite;

	[Header("Text Box")]
	public Text nameText;
	public Text descriptionText;
	/// <summary>
	/// Three label and meter pairs shared by every mode; each Show*Description decides which pairs
	/// are active and sets their label text and meter amount.
	/// </summary>
	public PowerMeter panel1Slider;
	public Text panel1Text;
	public PowerMeter panel2Slider;
	public Text panel2Text;
	public PowerMeter panel3Slider;
	public Text panel3Text;
	public Button textBoxButton;
	public Image symbolImage;
	/// <summary>
	/// Lock icons toggled together through ShowLockedButtonIcon; every description refresh first
	/// turns all three off.
	/// </summary>
	public GameObject lockButtonIconPay;
	public GameObject lockButtonIconFind;
	public GameObject lockButtonIconStar;
	public GameObject previewPanel;

	/// <summary>
	/// Image and text pairs showing per-category counts of unseen items; DrawBadge hides an image
	/// when its count is zero.
	/// </summary>
	public Image shipBadgeImage;
	public Text shipBadgeText;
	public Image hatBadgeImage;
	public Text hatBadgeText;
	public Image blasterBadgeImage;
	public Text blasterBadgeText;
	public Image rocketBadgeImage;
	public Text rocketBadgeText;
	public Image bombBadgeImage;
	public Text bombBadgeText;

	public GameObject selectButtonPanel;
	/// <summary>
	/// Opened with the current item when the player taps the action button on a locked ship, hat or
	/// weapon.
	/// </summary>
	public HatIAPWindow hatIAPWindow;

	/// <summary>
	/// Current screen mode; starts at ShipSelection, and every input handler branches on it.
	/// </summary>
	private enum Mode
	{
		AvatarSelection,
		ShipSelection,
		HatSelection,
		BlasterSelection,
		RocketSelection,
		BombSelection,
	}
	private Mode mode = Mode.ShipSelection;

	/// <summary>
	/// Positions in GameManagement's info arrays, not item ids. The value -1 means not yet
	/// resolved; each resolver method replaces -1 with a matching index or with 0.
	/// </summary>
	private int selectedShipInfoIndex = -1;
	private int selectedHatInfoIndex = -1;
	private int selectedAvatarInfoIndex = -1;
	private int selectedBlasterInfoIndex = -1;
	private int selectedRocketInfoIndex = -1;
	private int selectedBombInfoIndex = -1;

	public static SetupManagement GetInstance()
	{
		return instance;
	}

	/// <summary>
	/// Refreshes the five category badges from the saved data's unseen counts. Each block shows its
	/// badge with the count as text when nonzero and hides it at zero, so 3 unseen hats shows the
	/// hat badge reading "3". Runs from Start and again whenever a description marks a new item
	/// seen.
	/// </summary>
	void DrawBadge()
	{
		{
			int count = GameManagement.GetInstance().savedData.CountOfUnseenShips();
			if (count == 0)
			{
				shipBadgeImage.gameObject.SetActive(false);
			}
			else
			{
				shipBadgeImage.gameObject.SetActive(true);
				shipBadgeText.text = "" + count;
			}
		}
		{
			int count = GameManagement.GetInstance().savedData.CountOfUnseenHats();
			if (count == 0)
			{
				hatBadgeImage.gameObject.SetActive(false);
			}
			else
			{
				hatBadgeImage.gameObject.SetActive(true);
				hatBadgeText.text = "" + count;
			}
		}
		{
			int count = GameManagement.GetInstance().savedData.CountOfUnseenBlasters();
			if (count == 0)
			{
				blasterBadgeImage.gameObject.SetActive(false);
			}
			else
			{
				blasterBadgeImage.gameObject.SetActive(true);
				blasterBadgeText.text = "" + count;
			}
		}
		{
			int count = GameManagement.GetInstance().savedData.CountOfUnseenRockets();
			if (count == 0)
			{
				rocketBadgeImage.gameObject.SetActive(false);
			}
			else
			{
				rocketBadgeImage.gameObject.SetActive(true);
				rocketBadgeText.text = "" + count;
			}
		}
		{
			int count = GameManagement.GetInstance().savedData.CountOfUnseenBombs();
			if (count == 0)
			{
				bombBadgeImage.gameObject.SetActive(false);
			}
			else
			{
				bombBadgeImage.gameObject.SetActive(true);
				bombBadgeText.text = "" + count;
			}
		}
	}

	void Awake()
	{
		// Only the first instance claims the singleton slot.
		if (SetupManagement.instance == null)
		{
			SetupManagement.instance = this;
		}

		// With no "Multiplayer Management" object present, the screen loads "Game Pre Entry" and
		// leaves every index at -1. Otherwise the ship, hat and avatar indices are resolved here,
		// before Start or any button handler reads them.
		if (!GameObject.Find("Multiplayer Management"))
		{
			Debug.Log("Loading game entry");

			UnityEngine.SceneManagement.SceneManager.LoadScene("Game Pre Entry");
		}
		else
		{
			SetSelectedShipInfoIndexToChosenID();
			SetSelectedHatInfoIndexToChosenID();
			SetSelectedAvatarInfoIndexToChosenID();

			// Clears this GameManagement flag every time the screen opens normally.
			GameManagement.GetInstance().goToCampaignAfterSetup = false;
		}
	}

	/// <summary>
	/// Resolves the ship index only while it is still -1. It scans shipInfos for an entry that has
	/// a name, is allowedInCampaign, is listed in shipIDsVisible and whose id equals
	/// chosenCampaignShipID. With no match the index becomes 0, whether or not entry 0 passes those
	/// filters. The weapon modes set the field back to -1 before calling this to force a fresh
	/// lookup.
	/// </summary>
	void SetSelectedShipInfoIndexToChosenID()
	{
		if (selectedShipInfoIndex == -1)
		{
			int chosenID = GameManagement.GetInstance().savedData.chosenCampaignShipID;

			for (int i = 0; i < GameManagement.GetInstance().shipInfos.Length; i++)
			{
				ShipInfo shipInfo = GameManagement.GetInstance().shipInfos[i];
				if (shipInfo.name == string.Empty || shipInfo.name == null) continue;

				if (!shipInfo.allowedInCampaign) continue;

				if (!GameManagement.GetInstance().savedData.shipIDsVisible.Contains(shipInfo.id)) continue;

				// this is the one
				if (shipInfo.id == chosenID)
				{
					selectedShipInfoIndex = i;
					break;
				}
			}
		}

		if (selectedShipInfoIndex == -1)
		{
			selectedShipInfoIndex = 0;
		}
	}

	/// <summary>
	/// Same scheme for hats: the first named entry whose id equals chosenHatID, otherwise index 0.
	/// No visibility or unlock filter applies here.
	/// </summary>
	void SetSelectedHatInfoIndexToChosenID()
	{
		if (selectedHatInfoIndex == -1)
		{
			int chosenID = GameManagement.GetInstance().savedData.chosenHatID;

			for (int i = 0; i < GameManagement.GetInstance().hatInfos.Length; i++)
			{
				HatInfo hatInfo = GameManagement.GetInstance().hatInfos[i];
				if (hatInfo.name == string.Empty || hatInfo.name == null) continue;

				if (hatInfo.id == chosenID)
				{
					selectedHatInfoIndex = i;
					break;
				}
			}
		}

		if (selectedHatInfoIndex == -1)
		{
			selectedHatInfoIndex = 0;
		}
	}

	/// <summary>
	/// Avatars are matched by resource name instead of id. Entries with an empty or null resource
	/// name are skipped, and no match leaves index 0.
	/// </summary>
	void SetSelectedAvatarInfoIndexToChosenID()
	{
		if (selectedAvatarInfoIndex == -1)
		{
			string chosenAvatarResourceName = GameManagement.GetInstance().savedData.chosenAvatarResourceName;

			for (int i = 0; i < GameManagement.GetInstance().avatarInfos.Length; i++)
			{
				AvatarInfo avatarInfo = GameManagement.GetInstance().avatarInfos[i];
				if (avatarInfo.avatarResourceName == string.Empty || avatarInfo.avatarResourceName == null) continue;

				if (avatarInfo.avatarResourceName == chosenAvatarResourceName)
				{
					selectedAvatarInfoIndex = i;
					break;
				}
			}
		}

		if (selectedAvatarInfoIndex == -1)
		{
			selectedAvatarInfoIndex = 0;
		}
	}

	/// <summary>
	/// Maps a blaster id to its array index. Unlike the ship, hat and avatar resolvers there is no
	/// -1 guard before the scan, so a match always overwrites the current index. With no named
	/// match the old index is kept, unless it was -1, in which case it becomes 0. The rocket and
	/// bomb versions below follow the same rule.
	/// </summary>
	void SetSelectedBlasterInfoIndex(int blasterID)
	{
		for (int i = 0; i < GameManagement.GetInstance().blasterInfos.Length; i++)
		{
			BlasterInfo blasterInfo = GameManagement.GetInstance().blasterInfos[i];
			if (blasterInfo.name == string.Empty || blasterInfo.name == null) continue;

			if (blasterInfo.id == blasterID)
			{
				selectedBlasterInfoIndex = i;
				break;
			}
		}

		if (selectedBlasterInfoIndex == -1)
		{
			selectedBlasterInfoIndex = 0;
		}
	}
	/// <summary>
	/// Same lookup as SetSelectedBlasterInfoIndex, run over rocketInfos.
	/// </summary>
	void SetSelectedRocketInfoIndex(int rocketID)
	{
		for (int i = 0; i < GameManagement.GetInstance().rocketInfos.Length; i++)
		{
			RocketInfo rocketInfo = GameManagement.GetInstance().rocketInfos[i];
			if (rocketInfo.name == string.Empty || rocketInfo.name == null) continue;

			if (rocketInfo.id == rocketID)
			{
				selectedRocketInfoIndex = i;
				break;
			}
		}

		if (selectedRocketInfoIndex == -1)
		{
			selectedRocketInfoIndex = 0;
		}
	}
	/// <summary>
	/// Same lookup as SetSelectedBlasterInfoIndex, run over bombInfos.
	/// </summary>
	void SetSelectedBombInfoIndex(int bombID)
	{
		for (int i = 0; i < GameManagement.GetInstance().bombInfos.Length; i++)
		{
			BombInfo bombInfo = GameManagement.GetInstance().bombInfos[i];
			if (bombInfo.name == string.Empty || bombInfo.name == null) continue;

			if (bombInfo.id == bombID)
			{
				selectedBombInfoIndex = i;
				break;
			}
		}

		if (selectedBombInfoIndex == -1)
		{
			selectedBombInfoIndex = 0;
		}
	}

	/// <summary>
	/// Disables the slot button and sets alpha to zero on both its Image and its child "Icon"
	/// Image. Both receive the button image's colour, so the icon also takes the button's RGB.
	/// </summary>
	void HideSubSelection(Button button)
	{
		button.interactable = false;
		Color visibility = button.GetComponent<Image>().color;
		visibility.a = 0;
		button.GetComponent<Image>().color = visibility;
		button.transform.Find("Icon").GetComponent<Image>().color = visibility;
	}

	/// <summary>
	/// Reverse of HideSubSelection with alpha 1. The icon again takes the button image's colour
	/// until a later SetSubSelection*Icon call gives it iconVisibleColor or iconInvisibleColor.
	/// </summary>
	void ShowSubSelection(Button button)
	{
		button.interactable = true;
		Color visibility = button.GetComponent<Image>().color;
		visibility.a = 1;
		button.GetComponent<Image>().color = visibility;
		button.transform.Find("Icon").GetComponent<Image>().color = visibility;
	}

	/// <summary>
	/// Reads the blaster id saved for the current ship at the given slot and puts that blaster's
	/// icon on the slot button. The rocket and bomb versions below mirror this.
	/// selectedShipInfoIndex must already be a valid index.
	/// </summary>
	void SetSubSelectionBlasterIcon(int subSelection)
	{
		ShipInfo shipInfo = GameManagement.GetInstance().shipInfos[selectedShipInfoIndex];

		int blasterID = GameManagement.GetInstance().savedData.GetBlasterID(shipInfo.id, subSelection);

		Sprite blasterIconSprite = LoadOutController.GetBlasterIcon(blasterID);
		SetSubSelectionIcon(subSelection, blasterIconSprite);
	}

	void SetSubSelectionRocketIcon(int subSelection)
	{
		ShipInfo shipInfo = GameManagement.GetInstance().shipInfos[selectedShipInfoIndex];

		int rocketID = GameManagement.GetInstance().savedData.GetRocketID(shipInfo.id, subSelection);

		Sprite rocketIconSprite = LoadOutController.GetRocketIcon(rocketID);
		SetSubSelectionIcon(subSelection, rocketIconSprite);
	}

	void SetSubSelectionBombIcon(int subSelection)
	{
		ShipInfo shipInfo = GameManagement.GetInstance().shipInfos[selectedShipInfoIndex];

		int bombID = GameManagement.GetInstance().savedData.GetBombID(shipInfo.id, subSelection);

		Sprite bombIconSprite = LoadOutController.GetBombIcon(bombID);
		SetSubSelectionIcon(subSelection, bombIconSprite);
	}

	/// <summary>
	/// White tints: fully transparent when a slot has no icon sprite, and 0.745 alpha when it has
	/// one.
	/// </summary>
	Color iconInvisibleColor = new Color(1, 1, 1, 0);
	Color iconVisibleColor = new Color(1, 1, 1, 0.745f);
	/// <summary>
	/// Maps slot 0, 1 or 2 to its button; any other value logs an error and returns without
	/// changing anything. A null sprite is hidden by alpha, so an empty slot shows no icon.
	/// </summary>
	void SetSubSelectionIcon(int subSelection, Sprite sprite)
	{
		Button button = null;
		if (subSelection == 0)
		{
			button = subSelection0;
		}
		else if (subSelection == 1)
		{
			button = subSelection1;
		}
		else if (subSelection == 2)
		{
			button = subSelection2;
		}
		else
		{
			Debug.LogError("SetSubSelectionIcon: Should not be here (" + subSelection + ")");
			return;
		}

		Image image = button.transform.Find("Icon").GetComponent<Image>();

		image.sprite = sprite;
		Debug.Log("SetSubSelectionIcon: " + button + " | " + sprite);

		if (sprite != null)
		{
			image.color = iconVisibleColor;
		}
		else
		{
			image.color = iconInvisibleColor;
		}
	}

	/// <summary>
	/// Hides the select panel and all three slot buttons, then rebuilds the ship preview (which
	/// also redraws the hat) and the ship text. ShowShipDescription may turn the select panel back
	/// on for a locked ship.
	/// </summary>
	public void SetToShipSelection()
	{
		mode = Mode.ShipSelection;

		selectButtonPanel.SetActive(false);

		HideSubSelection(subSelection0);
		HideSubSelection(subSelection1);
		HideSubSelection(subSelection2);

		ShowShip();
		ShowShipDescription();
	}

	/// <summary>
	/// Hat mode reuses the ship preview, because the hat is drawn on the ship body's hatTransform;
	/// ShowShip rebuilds both.
	/// </summary>
	public void SetToHatSelection()
	{
		mode = Mode.HatSelection;

		selectButtonPanel.SetActive(false);

		HideSubSelection(subSelection0);
		HideSubSelection(subSelection1);
		HideSubSelection(subSelection2);

		ShowShip();
		ShowHatDescription();
	}

	/// <summary>
	/// Avatar mode leaves the slot buttons and select panel as they were and replaces the ship
	/// preview with the avatar sprite.
	/// </summary>
	public void SetToAvatarSelection()
	{
		mode = Mode.AvatarSelection;

		ShowAvatar();
		ShowAvatarDescription();
	}

	/// <summary>
	/// Enters blaster mode on a given slot. Loadouts are stored per ship id, so if the previewed
	/// ship is not in shipIDsUnlocked, the index is reset and re-resolved to the chosen campaign
	/// ship. For example, browsing to a locked ship and then opening blasters switches the preview
	/// back to the chosen ship. Slot 0 always shows; slots 1 and 2 show when numberOfBlasterSlots
	/// is at least 2 or 3.
	/// </summary>
	public void SetToBlasterSelection(int subSelection)
	{
		mode = Mode.BlasterSelection;

		selectButtonPanel.SetActive(true);

		ShipInfo shipInfo = GameManagement.GetInstance().shipInfos[selectedShipInfoIndex];

		if (!(GameManagement.GetInstance().savedData.shipIDsUnlocked.Contains(shipInfo.id)))
		{
			selectedShipInfoIndex = -1;
			SetSelectedShipInfoIndexToChosenID();

			shipInfo = GameManagement.GetInstance().shipInfos[selectedShipInfoIndex];

			ShowShip();
		}

		// Sets a starting blaster index; SubSelectionButtonTapped below resolves it again for the
		// same slot.
		int blasterID = GameManagement.GetInstance().savedData.GetBlasterID(shipInfo.id, subSelection);
		SetSelectedBlasterInfoIndex(blasterID);

		ShowSubSelection(subSelection0);
		SetSubSelectionBlasterIcon(0);

		if (shipInfo.numberOfBlasterSlots >= 2)
		{
			ShowSubSelection(subSelection1);
			SetSubSelectionBlasterIcon(1);
		}
		else
		{
			HideSubSelection(subSelection1);
		}
		if (shipInfo.numberOfBlasterSlots >= 3)
		{
			ShowSubSelection(subSelection2);
			SetSubSelectionBlasterIcon(2);
		}
		else
		{
			HideSubSelection(subSelection2);
		}

		// Stores the slot in the subSelection field that the descriptions and OnButtonTapped read,
		// highlights its button, and reloads the blaster index for that slot.
		SubSelectionButtonTapped(subSelection);

		ShowBlaster();
		ShowBlasterDescription();
	}
	/// <summary>
	/// Rocket mode follows blaster mode step for step, with numberOfRocketSlots deciding which slot
	/// buttons show.
	/// </summary>
	public void SetToRocketSelection(int subSelection)
	{
		mode = Mode.RocketSelection;

		selectButtonPanel.SetActive(true);

		ShipInfo shipInfo = GameManagement.GetInstance().shipInfos[selectedShipInfoIndex];

		if (!(GameManagement.GetInstance().savedData.shipIDsUnlocked.Contains(shipInfo.id)))
		{
			selectedShipInfoIndex = -1;
			SetSelectedShipInfoIndexToChosenID();

			shipInfo = GameManagement.GetInstance().shipInfos[selectedShipInfoIndex];

			ShowShip();
		}

		// The starting index comes from slot 0; SubSelectionButtonTapped then re-resolves it for
		// the requested slot.
		int rocketID = GameManagement.GetInstance().savedData.GetRocketID(shipInfo.id, 0);
		SetSelectedRocketInfoIndex(rocketID);

		ShowSubSelection(subSelection0);
		SetSubSelectionRocketIcon(0);

		if (shipInfo.numberOfRocketSlots >= 2)
		{
			ShowSubSelection(subSelection1);
			SetSubSelectionRocketIcon(1);
		}
		else
		{
			HideSubSelection(subSelection1);
		}
		if (shipInfo.numberOfRocketSlots >= 3)
		{
			ShowSubSelection(subSelection2);
			SetSubSelectionRocketIcon(2);
		}
		else
		{
			HideSubSelection(subSelection2);
		}

		SubSelectionButtonTapped(subSelection);

		ShowRocket();
		ShowRocketDescription();
	}
	/// <summary>
	/// Bomb mode follows the same steps, with numberOfBombSlots deciding which slot buttons show.
	/// </summary>
	public void SetToBombSelection(int subSelection)
	{
		mode = Mode.BombSelection;

		selectButtonPanel.SetActive(true);

		ShipInfo shipInfo = GameManagement.GetInstance().shipInfos[selectedShipInfoIndex];

		if (!(GameManagement.GetInstance().savedData.shipIDsUnlocked.Contains(shipInfo.id)))
		{
			selectedShipInfoIndex = -1;
			SetSelectedShipInfoIndexToChosenID();

			shipInfo = GameManagement.GetInstance().shipInfos[selectedShipInfoIndex];

			ShowShip();
		}

		int bombID = GameManagement.GetInstance().savedData.GetBombID(shipInfo.id, 0);
		SetSelectedBombInfoIndex(bombID);

		ShowSubSelection(subSelection0);
		SetSubSelectionBombIcon(0);

		if (shipInfo.numberOfBombSlots >= 2)
		{
			ShowSubSelection(subSelection1);
			SetSubSelectionBombIcon(1);
		}
		else
		{
			HideSubSelection(subSelection1);
		}
		if (shipInfo.numberOfBombSlots >= 3)
		{
			ShowSubSelection(subSelection2);
			SetSubSelectionBombIcon(2);
		}
		else
		{
			HideSubSelection(subSelection2);
		}

		SubSelectionButtonTapped(subSelection);

		ShowBomb();
		ShowBombDescription();
	}

	/// <summary>
	/// Destroys the ship preview's children immediately rather than at the end of the frame, then
	/// hides the avatar renderer and clears its sprite. ShowShip and ShowAvatar both call this
	/// before drawing.
	/// </summary>
	void ClearAllPreviews()
	{
		for (int i = 0; i < shipPreviewTransform.childCount; i++)
		{
			DestroyImmediate(shipPreviewTransform.GetChild(i).gameObject);
		}
		avatarPreviewRenderer.gameObject.SetActive(false);
		avatarPreviewRenderer.sprite = null;
	}

	void PlayAppearanceParticles()
	{
		appearanceParticles.Play();

		ParticleSystem[] particles = appearanceParticles.GetComponentsInChildren<ParticleSystem>(); // in case we add some particles to it.
		foreach (ParticleSystem particle in particles)
		{
			particle.Play();
		}
	}

	/// <summary>
	/// Instantiates the selected ship's bodyPrefab under shipPreviewTransform with zero local
	/// position and identity rotation, and asserts that the body has a hatTransform. It then calls
	/// ShowHat, which looks that body up again and dresses it.
	/// </summary>
	void ShowShip()
	{
		ClearAllPreviews();

		ShipInfo shipInfo = GameManagement.GetInstance().shipInfos[selectedShipInfoIndex];
		HelicopterBody heliBody = GameObject.Instantiate(shipInfo.bodyPrefab, shipPreviewTransform);
		heliBody.transform.localPosition = Vector3.zero;
		heliBody.transform.localRotation = Quaternion.identity;

		Assert.assert(heliBody.hatTransform != null, "heliBody.hatTransform != null");

		ShowHat();
	}

	/// <summary>
	/// Clears existing items under the body's hat and cigar anchors and under the engineer's two
	/// anchors, then puts the selected hat's prefab on both. A HelicopterBody must already sit
	/// under shipPreviewTransform, which ShowShip provides.
	/// </summary>
	void ShowHat()
	{
		HelicopterBody heliBody = shipPreviewTransform.GetComponentInChildren<HelicopterBody>();

		Assert.assert(heliBody != null, "heliBody != null");

		for (int i = 0; i < heliBody.hatTransform.childCount; i++)
		{
			DestroyImmediate(heliBody.hatTransform.GetChild(i).gameObject);
		}
		for (int i = 0; i < heliBody.cigarTransform.childCount; i++)
		{
			DestroyImmediate(heliBody.cigarTransform.GetChild(i).gameObject);
		}
		for (int i = 0; i < engineerHatTransform.childCount; i++)
		{
			DestroyImmediate(engineerHatTransform.GetChild(i).gameObject);
		}
		for (int i = 0; i < engineerCigarTransform.childCount; i++)
		{
			DestroyImmediate(engineerCigarTransform.GetChild(i).gameObject);
		}

		HatInfo hatInfo = GameManagement.GetInstance().hatInfos[selectedHatInfoIndex];
		// A hat with no prefab leaves all four anchors bare, and no cigar is looked up.
		if (hatInfo.prefab != null)
		{
			GameObject.Instantiate(hatInfo.prefab.gameObject, heliBody.hatTransform);
			GameObject.Instantiate(hatInfo.prefab.gameObject, engineerHatTransform);

			// A cigar is added only when GetCigarInfo returns non-null for the hat's cigarID, and
			// it goes on both the body and the engineer.
			CigarInfo cigarInfo = GameManagement.GetInstance().GetCigarInfo(hatInfo.cigarID);

			if (cigarInfo != null)
			{
				GameObject.Instantiate(cigarInfo.prefab, heliBody.cigarTransform);
				GameObject.Instantiate(cigarInfo.prefab, engineerCigarTransform);
			}
		}
	}

	void ShowBlaster()
	{

	}
	void ShowRocket()
	{

	}
	void ShowBomb()
	{

	}
	/// <summary>
	/// Clears the previews, shows the avatar renderer, and loads the sprite from Resources at
	/// "Avatar Thumbnails/" plus the resource name. The result is cast with as, so a missing asset
	/// leaves the sprite null. A null resource name keeps the sprite that ClearAllPreviews cleared.
	/// </summary>
	void ShowAvatar()
	{
		ClearAllPreviews();

		avatarPreviewRenderer.gameObject.SetActive(true);

		AvatarInfo avatarInfo = GameManagement.GetInstance().avatarInfos[selectedAvatarInfoIndex];
		if (avatarInfo.avatarResourceName != null)
		{
			Sprite avatarSprite = Resources.Load("Avatar Thumbnails/" + avatarInfo.avatarResourceName, typeof(Sprite)) as Sprite;
			avatarPreviewRenderer.sprite = avatarSprite;
		}
	}

	/// <summary>
	/// Runs after Awake has resolved the indices, so the badges reflect saved data before the
	/// loading screen is hidden.
	/// </summary>
	void Start()
	{
		DrawBadge();

		GameManagement.GetInstance().HideLoadingScreen();
	}

	/// <summary>
	/// Shows the quick loading screen and loads the scene named in GameManagement's
	/// setupExitGoesToScene. Choices are already saved as each one is made, so nothing is written
	/// here.
	/// </summary>
	public void OnDone()
	{
		GameManagement.GetInstance().ShowQuickLoadingScreen();
		UnityEngine.SceneManagement.SceneManager.LoadScene(GameManagement.GetInstance().setupExitGoesToScene);
	}

	/// <summary>
	/// Returns the array index of the item whose order is the next higher (nextOrPrev true) or next
	/// lower (false) than the current item's, wrapping to the lowest or highest order when none is
	/// left. For orders [5, 2, 9] starting at index 0 (order 5), forward gives index 2 (order 9).
	/// From index 2 there is no higher order, so it wraps to index 1 (order 2). Unnamed entries are
	/// not skipped here; the callers skip them.
	/// </summary>
	int FindNextIndex(Info[] infos, int currentIndex, bool nextOrPrev)
	{
		int currentOrder = infos[currentIndex].order;
		int firstOrder = -1;
		int firstIndex = -1;
		int nextOrder = -1;
		int nextIndex = -1;
		for (int i = 0; i < infos.Length; i++)
		{
			Info info = infos[i];

			// Tracks the wrap target: the smallest order going forward or the largest going back.
			if ((firstOrder == -1) || ((nextOrPrev == true) && (info.order < firstOrder)) || ((nextOrPrev == false) && (info.order > firstOrder)))
			{
				firstOrder = info.order;
				firstIndex = i;
			}

			// Only items strictly past the current order on the requested side are candidates, and
			// the nearest of them is kept.
			if (((nextOrPrev == true) && (info.order > currentOrder)) || ((nextOrPrev == false) && (info.order < currentOrder)))
			{
				if ((nextOrder == -1) || ((nextOrPrev == true) && (info.order < nextOrder)) || ((nextOrPrev == false) && (info.order > nextOrder)))
				{
					nextOrder = info.order;
					nextIndex = i;
				}
			}
		}

		// A candidate on the requested side wins; otherwise the wrap target is returned.
		if (nextOrder != -1)
		{
			return nextIndex;
		}

		if (firstOrder != -1)
		{
			return firstIndex;
		}

		Debug.LogError("Next index for " + infos[0].GetType() + " could not be found! " + currentOrder);
		return 0;
	}

	/// <summary>
	/// Steps the current mode's index forward or back, retrying up to 20 times to pass over entries
	/// the mode's filter rejects, then refreshes the preview and text. If 20 steps find nothing
	/// acceptable, the last index visited stays. Each block only reads mode and none changes it, so
	/// exactly one block runs per press.
	/// </summary>
	public void OnNextButtonPressed(bool nextOrPrev)
	{
		if (mode == Mode.RocketSelection)
		{
			for (int i = 0; i < 20; i++)
			{
				selectedRocketInfoIndex = FindNextIndex(GameManagement.GetInstance().rocketInfos, selectedRocketInfoIndex, nextOrPrev);

				RocketInfo rocketInfo = GameManagement.GetInstance().rocketInfos[selectedRocketInfoIndex];
				if (rocketInfo.name == string.Empty || rocketInfo.name == null) continue;

				break;
			}

			ShowRocket();
			ShowRocketDescription();
		}

		if (mode == Mode.BombSelection)
		{
			for (int i = 0; i < 20; i++)
			{
				selectedBombInfoIndex = FindNextIndex(GameManagement.GetInstance().bombInfos, selectedBombInfoIndex, nextOrPrev);

				BombInfo bombInfo = GameManagement.GetInstance().bombInfos[selectedBombInfoIndex];
				if (bombInfo.name == string.Empty || bombInfo.name == null) continue;

				break;
			}

			ShowBomb();
			ShowBombDescription();
		}

		if (mode == Mode.BlasterSelection)
		{
			for (int i = 0; i < 20; i++)
			{
				selectedBlasterInfoIndex = FindNextIndex(GameManagement.GetInstance().blasterInfos, selectedBlasterInfoIndex, nextOrPrev);

				BlasterInfo blasterInfo = GameManagement.GetInstance().blasterInfos[selectedBlasterInfoIndex];
				if (blasterInfo.name == string.Empty || blasterInfo.name == null) continue;

				break;
			}

			ShowBlaster();
			ShowBlasterDescription();
		}

		if (mode == Mode.AvatarSelection)
		{
			// Adding Length - 1 steps back by one without a negative remainder: with 4 avatars,
			// index 0 becomes (0 + 3) % 4 = 3.
			for (int i = 0; i < 20; i++)
			{
				// Avatars step by array position, forward or back as nextOrPrev says.
				selectedAvatarInfoIndex = (selectedAvatarInfoIndex + (nextOrPrev ? 1 : GameManagement.GetInstance().avatarInfos.Length - 1)) % GameManagement.GetInstance().avatarInfos.Length;

				AvatarInfo avatarInfo = GameManagement.GetInstance().avatarInfos[selectedAvatarInfoIndex];
				if (avatarInfo.avatarResourceName == string.Empty || avatarInfo.avatarResourceName == null) continue;

				break;
			}

			ShowAvatar();
			ShowAvatarDescription();
		}

		if (mode == Mode.HatSelection)
		{
			for (int i = 0; i < 20; i++)
			{
				selectedHatInfoIndex = FindNextIndex(GameManagement.GetInstance().hatInfos, selectedHatInfoIndex, nextOrPrev);

				HatInfo hatInfo = GameManagement.GetInstance().hatInfos[selectedHatInfoIndex];
				if (hatInfo.name == string.Empty || hatInfo.name == null) continue;

				break;
			}

			// Applies the newly shown hat without opening the purchase window. An unlocked hat
			// becomes chosenHatID and is saved at once; a locked one leaves the choice unchanged.
			// This runs before ShowHatDescription, so the description sees the updated chosenHatID
			// and shows SELECTED.
			OnButtonTapped(false);

			ShowHat();
			ShowHatDescription();
		}

		if (mode == Mode.ShipSelection)
		{
			for (int i = 0; i < 20; i++)
			{
				// Ship browsing skips ships that are nameless, not allowedInCampaign or missing
				// from shipIDsVisible; visible ships that are still locked can be shown.
				selectedShipInfoIndex = FindNextIndex(GameManagement.GetInstance().shipInfos, selectedShipInfoIndex, nextOrPrev);

				ShipInfo shipInfo = GameManagement.GetInstance().shipInfos[selectedShipInfoIndex];
				if (shipInfo.name == string.Empty || shipInfo.name == null) continue;

				if (!shipInfo.allowedInCampaign) continue;

				if (!GameManagement.GetInstance().savedData.shipIDsVisible.Contains(shipInfo.id)) continue;

				break;
			}

			ShowShip();
			ShowShipDescription();

			// Here the auto-apply runs after the description. For an unlocked ship it saves the
			// choice and switches the button from SELECT to SELECTED; for a locked ship nothing
			// changes.
			OnButtonTapped(false);
		}
	}

	/// <summary>
	/// Fills the text box for the current blaster and sets the action button in priority order. It
	/// shows SELECTED if this is the blaster saved for the current ship at the active slot, IN-USE
	/// if GetBlasterIDs for that ship contains it, LOCKED with the star icon if it is not in
	/// blasterIDsUnlocked, and SELECT otherwise. It reads the subSelection field, so the slot must
	/// be set first.
	/// </summary>
	void ShowBlasterDescription()
	{
		ShipInfo shipInfo = GameManagement.GetInstance().shipInfos[selectedShipInfoIndex];

		Debug.Log("selectedBlasterInfoIndex: " + selectedBlasterInfoIndex);
		BlasterInfo blasterInfo = GameManagement.GetInstance().blasterInfos[selectedBlasterInfoIndex];

		nameText.text = "Blaster: " + blasterInfo.name;
		descriptionText.text = blasterInfo.description;

		// A panel shows only when this item has its label.
		panel1Slider.gameObject.SetActive(blasterInfo.titleLabel0 != string.Empty);
		panel2Slider.gameObject.SetActive(blasterInfo.titleLabel1 != string.Empty);
		panel3Slider.gameObject.SetActive(blasterInfo.titleLabel2 != string.Empty);
		panel1Text.gameObject.SetActive(blasterInfo.titleLabel0 != string.Empty);
		panel2Text.gameObject.SetActive(blasterInfo.titleLabel1 != string.Empty);
		panel3Text.gameObject.SetActive(blasterInfo.titleLabel2 != string.Empty);
		panel1Text.text = blasterInfo.titleLabel0;
		panel2Text.text = blasterInfo.titleLabel1;
		panel3Text.text = blasterInfo.titleLabel2;
		panel1Slider.SetAmount(blasterInfo.titleValue0);
		panel2Slider.SetAmount(blasterInfo.titleValue1);
		panel3Slider.SetAmount(blasterInfo.titleValue2);

		symbolImage.gameObject.SetActive(true);
		symbolImage.sprite = LoadOutController.GetBlasterIcon(blasterInfo.id);

		previewPanel.SetActive(false);
		ShowLockedButtonIcon(false, false, false);

		selectButtonPanel.SetActive(true);

		// The comparison uses the subSelection field, not a parameter, so the result depends on
		// the last SubSelectionButtonTapped call.
		if (GameManagement.GetInstance().blasterInfos[selectedBlasterInfoIndex].id == GameManagement.GetInstance().savedData.GetBlasterID(shipInfo.id, subSelection))
		{
			textBoxButton.GetComponent<Image>().sprite = selectedButtonSprite;
			textBoxButton.transform.Find("Text").GetComponent<Text>().text = "SELECTED";
			textBoxButton.interactable = false;
		}
		else if (GameManagement.GetInstance().savedData.GetBlasterIDs(shipInfo.id).Contains(blasterInfo.id))
		{
			textBoxButton.GetComponent<Image>().sprite = selectedButtonSprite;
			textBoxButton.transform.Find("Text").GetComponent<Text>().text = "IN-USE";
			textBoxButton.interactable = false;
		}
		else if (!GameManagement.GetInstance().savedData.blasterIDsUnlocked.Contains(blasterInfo.id))
		{
			ShowLockedButtonIcon(false, false, true);
			textBoxButton.GetComponent<Image>().sprite = lockedButtonSprite;
			textBoxButton.transform.Find("Text").GetComponent<Text>().text = "LOCKED";
			textBoxButton.interactable = true;
		}
		else
		{
			textBoxButton.GetComponent<Image>().sprite = selectButtonSprite;
			textBoxButton.transform.Find("Text").GetComponent<Text>().text = "SELECT";
			textBoxButton.interactable = true;
		}

		// On first view the id is appended to blasterIDsSeen and saved, and the badges are
		// redrawn.
		if (!GameManagement.GetInstance().savedData.blasterIDsSeen.Contains(blasterInfo.id))
		{
			GameManagement.GetInstance().savedData.blasterIDsSeen.AddLast(blasterInfo.id);
			GameManagement.GetInstance().savedData.Save();
			DrawBadge();
		}
	}
	/// <summary>
	/// Rocket version of the blaster description, with the same button priority checked against
	/// rocket lists and the rocket seen list.
	/// </summary>
	void ShowRocketDescription()
	{
		ShipInfo shipInfo = GameManagement.GetInstance().shipInfos[selectedShipInfoIndex];

		RocketInfo rocketInfo = GameManagement.GetInstance().rocketInfos[selectedRocketInfoIndex];

		nameText.text = "Rocket: " + rocketInfo.name;
		descriptionText.text = rocketInfo.description;

		panel1Slider.gameObject.SetActive(rocketInfo.titleLabel0 != string.Empty);
		panel2Slider.gameObject.SetActive(rocketInfo.titleLabel1 != string.Empty);
		panel3Slider.gameObject.SetActive(rocketInfo.titleLabel2 != string.Empty);
		panel1Text.gameObject.SetActive(rocketInfo.titleLabel0 != string.Empty);
		panel2Text.gameObject.SetActive(rocketInfo.titleLabel1 != string.Empty);
		panel3Text.gameObject.SetActive(rocketInfo.titleLabel2 != string.Empty);
		panel1Text.text = rocketInfo.titleLabel0;
		panel2Text.text = rocketInfo.titleLabel1;
		panel3Text.text = rocketInfo.titleLabel2;
		panel1Slider.SetAmount(rocketInfo.titleValue0);
		panel2Slider.SetAmount(rocketInfo.titleValue1);
		panel3Slider.SetAmount(rocketInfo.titleValue2);

		symbolImage.gameObject.SetActive(true);
		symbolImage.sprite = LoadOutController.GetRocketIcon(rocketInfo.id);

		previewPanel.SetActive(false);
		ShowLockedButtonIcon(false, false, false);

		selectButtonPanel.SetActive(true);

		if (GameManagement.GetInstance().rocketInfos[selectedRocketInfoIndex].id == GameManagement.GetInstance().savedData.GetRocketID(shipInfo.id, subSelection))
		{
			textBoxButton.GetComponent<Image>().sprite = selectedButtonSprite;
			textBoxButton.transform.Find("Text").GetComponent<Text>().text = "SELECTED";
			textBoxButton.interactable = false;
		}
		else if (GameManagement.GetInstance().savedData.GetRocketIDs(shipInfo.id).Contains(rocketInfo.id))
		{
			textBoxButton.GetComponent<Image>().sprite = selectedButtonSprite;
			textBoxButton.transform.Find("Text").GetComponent<Text>().text = "IN-USE";
			textBoxButton.interactable = false;
		}
		else if (!GameManagement.GetInstance().savedData.rocketIDsUnlocked.Contains(rocketInfo.id))
		{
			ShowLockedButtonIcon(false, false, true);
			textBoxButton.GetComponent<Image>().sprite = lockedButtonSprite;
			textBoxButton.transform.Find("Text").GetComponent<Text>().text = "LOCKED";
			textBoxButton.interactable = true;
		}
		else
		{
			textBoxButton.GetComponent<Image>().sprite = selectButtonSprite;
			textBoxButton.transform.Find("Text").GetComponent<Text>().text = "SELECT";
			textBoxButton.interactable = true;
		}

		if (!GameManagement.GetInstance().savedData.rocketIDsSeen.Contains(rocketInfo.id))
		{
			GameManagement.GetInstance().savedData.rocketIDsSeen.AddLast(rocketInfo.id);
			GameManagement.GetInstance().savedData.Save();
			DrawBadge();
		}
	}
	/// <summary>
	/// Bomb version of the blaster description, with the same button priority checked against bomb
	/// lists and the bomb seen list.
	/// </summary>
	void ShowBombDescription()
	{
		ShipInfo shipInfo = GameManagement.GetInstance().shipInfos[selectedShipInfoIndex];

		BombInfo bombInfo = GameManagement.GetInstance().bombInfos[selectedBombInfoIndex];

		nameText.text = "Bomb: " + bombInfo.name;
		descriptionText.text = bombInfo.description;

		panel1Slider.gameObject.SetActive(bombInfo.titleLabel0 != string.Empty);
		panel2Slider.gameObject.SetActive(bombInfo.titleLabel1 != string.Empty);
		panel3Slider.gameObject.SetActive(bombInfo.titleLabel2 != string.Empty);
		panel1Text.gameObject.SetActive(bombInfo.titleLabel0 != string.Empty);
		panel2Text.gameObject.SetActive(bombInfo.titleLabel1 != string.Empty);
		panel3Text.gameObject.SetActive(bombInfo.titleLabel2 != string.Empty);
		panel1Text.text = bombInfo.titleLabel0;
		panel2Text.text = bombInfo.titleLabel1;
		panel3Text.text = bombInfo.titleLabel2;
		panel1Slider.SetAmount(bombInfo.titleValue0);
		panel2Slider.SetAmount(bombInfo.titleValue1);
		panel3Slider.SetAmount(bombInfo.titleValue2);

		symbolImage.gameObject.SetActive(true);
		symbolImage.sprite = LoadOutController.GetBombIcon(bombInfo.id);

		previewPanel.SetActive(false);
		ShowLockedButtonIcon(false, false, false);

		selectButtonPanel.SetActive(false);
		selectButtonPanel.SetActive(true);

		if (GameManagement.GetInstance().bombInfos[selectedBombInfoIndex].id == GameManagement.GetInstance().savedData.GetBombID(shipInfo.id, subSelection))
		{
			textBoxButton.GetComponent<Image>().sprite = selectedButtonSprite;
			textBoxButton.transform.Find("Text").GetComponent<Text>().text = "SELECTED";
			textBoxButton.interactable = false;
		}
		else if (GameManagement.GetInstance().savedData.GetBombIDs(shipInfo.id).Contains(bombInfo.id))
		{
			textBoxButton.GetComponent<Image>().sprite = selectedButtonSprite;
			textBoxButton.transform.Find("Text").GetComponent<Text>().text = "IN-USE";
			textBoxButton.interactable = false;
		}
		else if (!GameManagement.GetInstance().savedData.bombIDsUnlocked.Contains(bombInfo.id))
		{
			ShowLockedButtonIcon(false, false, true);
			textBoxButton.GetComponent<Image>().sprite = lockedButtonSprite;
			textBoxButton.transform.Find("Text").GetComponent<Text>().text = "LOCKED";
			textBoxButton.interactable = true;
		}
		else
		{
			textBoxButton.GetComponent<Image>().sprite = selectButtonSprite;
			textBoxButton.transform.Find("Text").GetComponent<Text>().text = "SELECT";
			textBoxButton.interactable = true;
		}

		if (!GameManagement.GetInstance().savedData.bombIDsSeen.Contains(bombInfo.id))
		{
			GameManagement.GetInstance().savedData.bombIDsSeen.AddLast(bombInfo.id);
			GameManagement.GetInstance().savedData.Save();
			DrawBadge();
		}
	}

	/// <summary>
	/// For hats all three meters always show and the symbol image is hidden.
	/// </summary>
	public void ShowHatDescription()
	{
		HatInfo hatInfo = GameManagement.GetInstance().hatInfos[selectedHatInfoIndex];

		nameText.text = "Hat: " + hatInfo.name;
		descriptionText.text = hatInfo.description;

		panel1Slider.gameObject.SetActive(true);
		panel2Slider.gameObject.SetActive(true);
		panel3Slider.gameObject.SetActive(true);
		panel1Text.gameObject.SetActive(true);
		panel2Text.gameObject.SetActive(true);
		panel3Text.gameObject.SetActive(true);
		panel1Slider.SetAmount(hatInfo.titleValue0);
		panel2Slider.SetAmount(hatInfo.titleValue1);
		panel3Slider.SetAmount(hatInfo.titleValue2);
		panel1Text.text = hatInfo.titleLabel0;
		panel2Text.text = hatInfo.titleLabel1;
		panel3Text.text = hatInfo.titleLabel2;

		symbolImage.gameObject.SetActive(false);

		previewPanel.SetActive(false);
		ShowLockedButtonIcon(false, false, false);

		// If the hat is the chosen one, the button shows SELECTED with the select panel hidden. If
		// it is locked, the button shows LOCKED with the preview and select panels shown; the pay
		// and find icons follow isCommon, and the star icon shows when specialHowToGetMessage is
		// non-empty. Otherwise the button shows SELECT with the panel hidden.
		if (hatInfo.id == GameManagement.GetInstance().savedData.chosenHatID)
		{
			textBoxButton.GetComponent<Image>().sprite = selectedButtonSprite;
			textBoxButton.transform.Find("Text").GetComponent<Text>().text = "SELECTED";
			textBoxButton.interactable = false;
			selectButtonPanel.SetActive(false);
		}
		else if (!GameManagement.GetInstance().savedData.hatIDsUnlocked.Contains(hatInfo.id))
		{
			ShowLockedButtonIcon(hatInfo.isCommon, hatInfo.isCommon, hatInfo.specialHowToGetMessage != string.Empty);
			textBoxButton.GetComponent<Image>().sprite = lockedButtonSprite;
			textBoxButton.transform.Find("Text").GetComponent<Text>().text = "LOCKED";
			textBoxButton.interactable = true;
			selectButtonPanel.SetActive(true);
			previewPanel.SetActive(true);
		}
		else
		{
			textBoxButton.GetComponent<Image>().sprite = selectButtonSprite;
			textBoxButton.transform.Find("Text").GetComponent<Text>().text = "SELECT";
			textBoxButton.interactable = true;
			selectButtonPanel.SetActive(false);
		}

		// On first view the hat is added to hatIDsSeen and saved, and the badges are redrawn.
		if (!GameManagement.GetInstance().savedData.hatIDsSeen.Contains(hatInfo.id))
		{
			GameManagement.GetInstance().savedData.hatIDsSeen.AddLast(hatInfo.id);
			GameManagement.GetInstance().savedData.Save();
			DrawBadge();
		}
	}

	/// <summary>
	/// Sets each lock icon's active state to its own flag.
	/// </summary>
	void ShowLockedButtonIcon(bool buy, bool find, bool star)
	{
		lockButtonIconPay.SetActive(buy);
		lockButtonIconFind.SetActive(find);
		lockButtonIconStar.SetActive(star);
	}

	/// <summary>
	/// Ship text uses all three meters and hides the symbol image; the select panel starts hidden.
	/// </summary>
	void ShowShipDescription()
	{
		ShipInfo shipInfo = GameManagement.GetInstance().shipInfos[selectedShipInfoIndex];

		nameText.text = "Ship: " + shipInfo.name;
		descriptionText.text = shipInfo.description;

		panel1Slider.gameObject.SetActive(true);
		panel2Slider.gameObject.SetActive(true);
		panel3Slider.gameObject.SetActive(true);
		panel1Text.gameObject.SetActive(true);
		panel2Text.gameObject.SetActive(true);
		panel3Text.gameObject.SetActive(true);
		panel1Slider.SetAmount(shipInfo.titleValue0);
		panel2Slider.SetAmount(shipInfo.titleValue1);
		panel3Slider.SetAmount(shipInfo.titleValue2);
		panel1Text.text = shipInfo.titleLabel0;
		panel2Text.text = shipInfo.titleLabel1;
		panel3Text.text = shipInfo.titleLabel2;
		selectButtonPanel.SetActive(false);

		symbolImage.gameObject.SetActive(false);

		previewPanel.SetActive(false);
		ShowLockedButtonIcon(false, false, false);

		// If the ship is the chosen one, the button shows SELECTED. If it is not in
		// shipIDsUnlocked, the button shows LOCKED and the select panel, preview panel and star
		// icon are shown. Otherwise the button shows SELECT.
		if (shipInfo.id == GameManagement.GetInstance().savedData.chosenCampaignShipID)
		{
			textBoxButton.GetComponent<Image>().sprite = selectedButtonSprite;
			textBoxButton.transform.Find("Text").GetComponent<Text>().text = "SELECTED";
			textBoxButton.interactable = false;
		}
		else if (!GameManagement.GetInstance().savedData.shipIDsUnlocked.Contains(shipInfo.id))
		{
			ShowLockedButtonIcon(false, false, true);
			textBoxButton.GetComponent<Image>().sprite = lockedButtonSprite;
			textBoxButton.transform.Find("Text").GetComponent<Text>().text = "LOCKED";
			textBoxButton.interactable = true;
			selectButtonPanel.SetActive(true);
			previewPanel.SetActive(true);
		}
		else
		{
			textBoxButton.GetComponent<Image>().sprite = selectButtonSprite;
			textBoxButton.transform.Find("Text").GetComponent<Text>().text = "SELECT";
			textBoxButton.interactable = true;
		}

		if (!GameManagement.GetInstance().savedData.shipIDsSeen.Contains(shipInfo.id))
		{
			GameManagement.GetInstance().savedData.shipIDsSeen.AddLast(shipInfo.id);
			GameManagement.GetInstance().savedData.Save();
			DrawBadge();
		}
	}

	/// <summary>
	/// Avatars have no meters and no lock state, and they are not recorded as seen here.
	/// </summary>
	void ShowAvatarDescription()
	{
		AvatarInfo avatarInfo = GameManagement.GetInstance().avatarInfos[selectedAvatarInfoIndex];

		nameText.text = "Avatar: " + avatarInfo.avatarName;
		descriptionText.text = avatarInfo.avatarDescription;

		panel1Slider.gameObject.SetActive(false);
		panel2Slider.gameObject.SetActive(false);
		panel3Slider.gameObject.SetActive(false);
		panel1Text.gameObject.SetActive(false);
		panel2Text.gameObject.SetActive(false);
		panel3Text.gameObject.SetActive(false);

		ShowLockedButtonIcon(false, false, false);

		previewPanel.SetActive(false);

		// The button shows SELECTED only when the resource name matches the saved
		// chosenAvatarResourceName; otherwise it shows SELECT.
		if (avatarInfo.avatarResourceName == GameManagement.GetInstance().savedData.chosenAvatarResourceName)
		{
			textBoxButton.GetComponent<Image>().sprite = selectedButtonSprite;
			textBoxButton.transform.Find("Text").GetComponent<Text>().text = "SELECTED";
			textBoxButton.interactable = false;
		}
		else
		{
			textBoxButton.GetComponent<Image>().sprite = selectButtonSprite;
			textBoxButton.transform.Find("Text").GetComponent<Text>().text = "SELECT";
			textBoxButton.interactable = true;
		}
	}

	/// <summary>
	/// Parameterless overload for the UI button, treated as a real tap.
	/// </summary>
	public void OnButtonTapped()
	{
		OnButtonTapped(true);
	}

	/// <summary>
	/// Applies the current item as the player's choice for the active mode. Avatar picks have no
	/// lock check and always succeed. A locked ship, hat or weapon sets success to false, so
	/// nothing is saved and the button keeps its LOCKED look. Unlocked ships and hats are stored as
	/// chosen ids. Unlocked weapons are written through Set*ID for the current ship at the active
	/// slot, and that slot's icon is then refreshed.
	/// </summary>
	public void OnButtonTapped(bool userTapped)
	{
		bool success = true;

		if (mode == Mode.AvatarSelection)
		{
			AvatarInfo avatarInfo = GameManagement.GetInstance().avatarInfos[selectedAvatarInfoIndex];
			GameManagement.GetInstance().savedData.chosenAvatarResourceName = avatarInfo.avatarResourceName;
		}

		if (mode == Mode.HatSelection)
		{
			HatInfo hatInfo = GameManagement.GetInstance().hatInfos[selectedHatInfoIndex];

			// For hats and ships, a real tap opens the window only when the item is neither
			// already chosen nor unlocked.
			if (userTapped && hatInfo.id != GameManagement.GetInstance().savedData.chosenHatID && !GameManagement.GetInstance().savedData.hatIDsUnlocked.Contains(hatInfo.id))
			{
				hatIAPWindow.Open(hatInfo);
			}

			// This unlock check runs after Open returns, so it reads hatIDsUnlocked as Open left
			// it.
			if (GameManagement.GetInstance().savedData.hatIDsUnlocked.Contains(hatInfo.id))
			{
				GameManagement.GetInstance().savedData.chosenHatID = hatInfo.id;
			}
			else
			{
				success = false;
			}
		}

		if (mode == Mode.ShipSelection)
		{
			ShipInfo shipInfo = GameManagement.GetInstance().shipInfos[selectedShipInfoIndex];

			if (userTapped && shipInfo.id != GameManagement.GetInstance().savedData.chosenCampaignShipID && !GameManagement.GetInstance().savedData.shipIDsUnlocked.Contains(shipInfo.id))
			{
				hatIAPWindow.Open(shipInfo);
			}

			if (GameManagement.GetInstance().savedData.shipIDsUnlocked.Contains(shipInfo.id))
			{
				GameManagement.GetInstance().savedData.chosenCampaignShipID = shipInfo.id;
			}
			else
			{
				success = false;
			}
		}

		if (mode == Mode.BlasterSelection)
		{
			ShipInfo shipInfo = GameManagement.GetInstance().shipInfos[selectedShipInfoIndex];
			BlasterInfo blasterInfo = GameManagement.GetInstance().blasterInfos[selectedBlasterInfoIndex];

			// Weapon modes open the window for any locked item on a real tap, without the
			// already-chosen test used for hats and ships.
			if (userTapped && !GameManagement.GetInstance().savedData.blasterIDsUnlocked.Contains(blasterInfo.id))
			{
				hatIAPWindow.Open(blasterInfo);
			}

			if (GameManagement.GetInstance().savedData.blasterIDsUnlocked.Contains(blasterInfo.id))
			{
				GameManagement.GetInstance().savedData.SetBlasterID(shipInfo.id, subSelection, blasterInfo.id);

				SetSubSelectionBlasterIcon(subSelection);
			}
			else
			{
				success = false;
			}
		}

		if (mode == Mode.RocketSelection)
		{
			ShipInfo shipInfo = GameManagement.GetInstance().shipInfos[selectedShipInfoIndex];
			RocketInfo rocketInfo = GameManagement.GetInstance().rocketInfos[selectedRocketInfoIndex];

			if (userTapped && !GameManagement.GetInstance().savedData.rocketIDsUnlocked.Contains(rocketInfo.id))
			{
				hatIAPWindow.Open(rocketInfo);
			}

			if (GameManagement.GetInstance().savedData.rocketIDsUnlocked.Contains(rocketInfo.id))
			{
				GameManagement.GetInstance().savedData.SetRocketID(shipInfo.id, subSelection, rocketInfo.id);

				SetSubSelectionRocketIcon(subSelection);
			}
			else
			{
				success = false;
			}
		}

		if (mode == Mode.BombSelection)
		{
			ShipInfo shipInfo = GameManagement.GetInstance().shipInfos[selectedShipInfoIndex];
			BombInfo bombInfo = GameManagement.GetInstance().bombInfos[selectedBombInfoIndex];

			if (userTapped && !GameManagement.GetInstance().savedData.bombIDsUnlocked.Contains(bombInfo.id))
			{
				hatIAPWindow.Open(bombInfo);
			}

			if (GameManagement.GetInstance().savedData.bombIDsUnlocked.Contains(bombInfo.id))
			{
				GameManagement.GetInstance().savedData.SetBombID(shipInfo.id, subSelection, bombInfo.id);

				SetSubSelectionBombIcon(subSelection);
			}
			else
			{
				success = false;
			}
		}

		if (success)
		{
			// On success the saved data is written once here for every mode, and the action button
			// turns SELECTED and non-interactive.
			GameManagement.GetInstance().savedData.Save();

			textBoxButton.GetComponent<Image>().sprite = selectedButtonSprite;
			textBoxButton.transform.Find("Text").GetComponent<Text>().text = "SELECTED";
			textBoxButton.interactable = false;
		}
	}

	/// <summary>
	/// Sprites that mark the active slot button. subSelection holds the active slot that the weapon
	/// descriptions and OnButtonTapped use.
	/// </summary>
	public Sprite deactiveSubSelectionSprite;
	public Sprite activeSubSelectionSprite;
	private int subSelection;

	/// <summary>
	/// Resets all three slot buttons to the inactive sprite before one is marked active.
	/// </summary>
	void DeactivateAllSubSelections()
	{
		subSelection0.GetComponent<Image>().sprite = deactiveSubSelectionSprite;
		subSelection1.GetComponent<Image>().sprite = deactiveSubSelectionSprite;
		subSelection2.GetComponent<Image>().sprite = deactiveSubSelectionSprite;
	}

	/// <summary>
	/// Makes a slot current: highlights its button and stores it in subSelection. In weapon modes
	/// it then reloads the item index from the id saved for the current ship at that slot and
	/// refreshes the description. In ship, hat or avatar mode only the highlight and the stored
	/// slot change.
	/// </summary>
	public void SubSelectionButtonTapped(int subSelection)
	{
		ShipInfo shipInfo = GameManagement.GetInstance().shipInfos[selectedShipInfoIndex];

		DeactivateAllSubSelections();
		if (subSelection == 0)
		{
			subSelection0.GetComponent<Image>().sprite = activeSubSelectionSprite;
		}
		else if (subSelection == 1)
		{
			subSelection1.GetComponent<Image>().sprite = activeSubSelectionSprite;
		}
		else if (subSelection == 2)
		{
			subSelection2.GetComponent<Image>().sprite = activeSubSelectionSprite;
		}
		else
		{
			Debug.LogError("SHOULD NOT BE HERE: " + subSelection);
		}

		// An out-of-range slot has already logged an error and highlighted nothing, yet it is
		// still stored here.
		this.subSelection = subSelection;

		if (mode == Mode.BlasterSelection)
		{
			// Looking up by the saved id makes the shown blaster match whatever this slot already
			// holds; if that id has no named entry, the previous index stays.
			SetSelectedBlasterInfoIndex(GameManagement.GetInstance().savedData.GetBlasterID(shipInfo.id, subSelection));
			ShowBlasterDescription();
		}
		if (mode == Mode.RocketSelection)
		{
			SetSelectedRocketInfoIndex(GameManagement.GetInstance().savedData.GetRocketID(shipInfo.id, subSelection));
			ShowRocketDescription();
		}
		if (mode == Mode.BombSelection)
		{
			SetSelectedBombInfoIndex(GameManagement.GetInstance().savedData.GetBombID(shipInfo.id, subSelection));
			ShowBombDescription();
		}
	}
}
