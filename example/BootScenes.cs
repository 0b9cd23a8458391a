/*
 * Builds the objects of three boot scenes in code and registers each builder with EngineHost under
 * its scene name. Register must run first, because it stores the distribution flag that
 * BuildGameManagement later copies into GameManagement. Make and Add create named objects, and
 * Prefab turns a filled, inactive object into a prefab through EngineHost. The scene builders wire
 * the created components into the controllers' inspector fields. BuildPreEntry creates the shared
 * Game Management and Multiplayer Management roots only when no object of that name exists yet, so
 * building the scene again reuses them.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// The objects the boot scenes hold, built in code under the names the game finds them by, with
/// a small catalogue. Each object is filled in while inactive, then switched on, so its Awake
/// sees its inspector fields as in a loaded scene.
/// </summary>
public static class BootScenes {
	/// <summary>
	/// This holds the default until Register sets it; BuildGameManagement copies whatever value it
	/// holds when that method runs.
	/// </summary>
	public static bool forPublicDistribution = true;

	public static void Register(bool forPublicDistribution) {
		BootScenes.forPublicDistribution = forPublicDistribution;
		EngineHost.RegisterScene("Game Pre Entry", BuildPreEntry);
		EngineHost.RegisterScene("Game Entry", BuildEntry);
		EngineHost.RegisterScene("Campaign Level Selection", BuildCampaignLevelSelection);
	}

	/// <summary>
	/// Passing false to SetParent keeps the local position, rotation and scale instead of the world
	/// ones. A child made active still stays inactive in the hierarchy while its parent is
	/// inactive.
	/// </summary>
	public static GameObject Make(string name, Transform parent = null, bool active = true) {
		GameObject go = new GameObject(name);
		if (parent != null) {
			go.transform.SetParent(parent, false);
		}
		go.SetActive(active);
		return go;
	}

	/// <summary>
	/// The new child is active in itself. T's Awake therefore runs at once when parent is active in
	/// the hierarchy, and otherwise waits until the inactive ancestor is switched on.
	/// </summary>
	public static T Add<T>(string name, Transform parent) where T : Component {
		return Make(name, parent).AddComponent<T>();
	}

	public static void BuildPreEntry() {
		// GameObject.Find only sees active objects; both roots are active once their builders
		// finish, so a second build of this scene skips them.
		if (GameObject.Find("Game Management") == null) {
			BuildGameManagement();
		}
		if (GameObject.Find("Multiplayer Management") == null) {
			GameObject multiplayer = Make("Multiplayer Management", null, false);
			multiplayer.AddComponent<MultiplayerManagement>();
			multiplayer.SetActive(true);
		}
		// This camera is untagged, unlike the Main Camera of Game Entry, so Camera.main does not
		// return it.
		GameObject camera = Make("Camera");
		camera.AddComponent<Camera>();
		camera.AddComponent<AudioListener>();

		GameObject controllerObject = Make("Pre Entry", null, false);
		GamePreEntrySceneController controller = controllerObject.AddComponent<GamePreEntrySceneController>();
		// Server Goodies is made inactive and stays so here; the controller only receives a
		// reference to it.
		controller.serverGoodies = Make("Server Goodies", null, false);
		controllerObject.SetActive(true);
	}

	/// <summary>
	/// Returns the component after building the canvas, modals, dialog manager and catalogue under
	/// a root that stays inactive until the last step.
	/// </summary>
	public static GameManagement BuildGameManagement() {
		GameObject root = Make("Game Management", null, false);
		GameManagement gm = root.AddComponent<GameManagement>();
		// Fixed version values and a single tip for these built scenes.
		gm.version = "1.0";
		gm.buildNumber = 1;
		// This takes the value Register stored, or the field's default of true if Register has not
		// run.
		gm.forPublicDistribution = forPublicDistribution;
		gm.tips = new string[] { "Carry the engineer with the tractor beam." };

		Transform canvas = Make("Canvas", root.transform).transform;
		// No field of gm receives this error modal; it is hidden as soon as its two texts are
		// wired.
		MessageModal error = Add<MessageModal>("Message Modal - Error", canvas);
		error.titleTextUI = Add<Text>("Title", error.transform);
		error.bodyTextUI = Add<Text>("Body", error.transform);
		error.gameObject.SetActive(false);

		gm.loadingScreen = Add<LoadingScreen>("Loading Screen", canvas);
		gm.loadingScreen.titleText = Add<Text>("Title", gm.loadingScreen.transform);
		gm.loadingScreen.tipText = Add<Text>("Tip", gm.loadingScreen.transform);
		gm.alertModal = Add<AlertModal>("Alert Modal", canvas);
		gm.alertModal.titleTextUI = Add<Text>("Title", gm.alertModal.transform);
		gm.alertModal.bodyTextUI = Add<Text>("Body", gm.alertModal.transform);
		gm.notificationModal = Add<NotificationModal>("Notification Modal", canvas);
		// The notification title is TextMeshPro text, unlike the legacy Text fields of the other
		// modals.
		gm.notificationModal.titleTextUI = Add<TextMeshProUGUI>("Title", gm.notificationModal.transform);
		gm.achievementModal = Add<AchievementModal>("Achievement Modal", canvas);
		gm.achievementModal.bodyTextUI = Add<Text>("Body", gm.achievementModal.transform);
		gm.achievementModal.buttonText = Add<Text>("Button Text", gm.achievementModal.transform);
		gm.achievementModal.backgroundImage = Add<Image>("Background", gm.achievementModal.transform);
		gm.textNotForDistribution = Make("Text Not For Distribution", canvas);
		// Only the three modals are hidden here; Loading Screen and Text Not For Distribution stay
		// active under the canvas.
		foreach (Transform modal in new Transform[] { gm.alertModal.transform, gm.notificationModal.transform, gm.achievementModal.transform }) {
			modal.gameObject.SetActive(false);
		}
		// Both of these run while root is still inactive, so GameManagement's catalogue and dialog
		// UI exist before it wakes.
		BuildDialogManager(canvas);
		FillCatalogue(gm);
		// Activating root wakes GameManagement and every descendant that is active in itself; the
		// hidden modals and the error modal do not wake yet.
		root.SetActive(true);
		return gm;
	}

	/// <summary>
	/// Builds both dialog views under an inactive Dialog Manager object, then hands them to
	/// DialogManager before switching it on.
	/// </summary>
	static void BuildDialogManager(Transform canvas) {
		GameObject dialogObject = Make("Dialog Manager", canvas, false);
		DialogManager dialogManager = dialogObject.AddComponent<DialogManager>();

		FullDialog full = Add<FullDialog>("Full Dialog", dialogObject.transform);
		full.leftAvatar = Avatar("Left Avatar", full.transform);
		full.rightAvatar = Avatar("Right Avatar", full.transform);
		full.right2Avatar = Avatar("Right 2 Avatar", full.transform);
		full.leftNameBox = Add<Image>("Left Name Box", full.transform);
		full.leftNameText = Add<Text>("Text", full.leftNameBox.transform);
		full.rightNameBox = Add<Image>("Right Name Box", full.transform);
		full.rightNameText = Add<Text>("Text", full.rightNameBox.transform);
		full.centerNameBox = Add<Image>("Center Name Box", full.transform);
		full.centerNameText = Add<Text>("Text", full.centerNameBox.transform);
		full.background = Add<Image>("Background", full.transform);
		// Add returns the Image, whose object then gets a GUIImageFlasher; the field stores the
		// flasher, not the Image.
		full.nextImage = Add<Image>("Next", full.transform).gameObject.AddComponent<GUIImageFlasher>();
		full.dialogText = Add<Text>("Dialog Text", full.transform).gameObject.AddComponent<TextTyper>();
		// The typer and the dialog share the one flasher on Next, so both drive the same
		// indicator.
		full.dialogText.nextImage = full.nextImage;

		QuickDialog quick = Add<QuickDialog>("Quick Dialog", dialogObject.transform);
		quick.avatar = Avatar("Avatar", quick.transform);
		quick.nameText = Add<Text>("Name", quick.transform);
		quick.dialogText = Add<Text>("Dialog Text", quick.transform);
		// Quick Dialog keeps the Text and a TextTyper on that same object in two fields, whereas
		// Full Dialog stores only the typer.
		quick.dialogTextTyper = quick.dialogText.gameObject.AddComponent<TextTyper>();
		quick.nextImage = Add<Image>("Next", quick.transform).gameObject.AddComponent<GUIImageFlasher>();
		quick.dialogTextTyper.nextImage = quick.nextImage;
		quick.dialogBackground = Add<Image>("Dialog Background", quick.transform);

		dialogManager.fullDialogUI = full;
		dialogManager.quickDialogUI = quick;
		dialogObject.SetActive(true);
	}

	/// <summary>
	/// The avatar stays inactive until the Animator, the Sprite image child and the controller are
	/// all in place, and is then switched on.
	/// </summary>
	static CharacterAvatarController Avatar(string name, Transform parent) {
		GameObject avatar = Make(name, parent, false);
		avatar.AddComponent<Animator>();
		Add<Image>("Sprite", avatar.transform);
		CharacterAvatarController controller = avatar.AddComponent<CharacterAvatarController>();
		avatar.SetActive(true);
		return controller;
	}

	/// <summary>
	/// A small catalogue: two of each item, the first unlocked from the beginning, and the campaign
	/// scenes chained from the tutorial.
	/// </summary>
	static void FillCatalogue(GameManagement gm) {
		gm.avatarInfos = new AvatarInfo[] {
			new AvatarInfo { avatarResourceName = "Soldier", avatarName = "Soldier", avatarDescription = "Flies the helicopter." },
			new AvatarInfo { avatarResourceName = "Engineer", avatarName = "Engineer", avatarDescription = "Fixes things." },
		};
		gm.shipInfos = new ShipInfo[] {
			new ShipInfo { id = 0, name = "Chopper", order = 0, isUnlockedAtBeginning = true, isVisibleAtBeginning = true },
			new ShipInfo { id = 1, name = "Gunship", order = 1, numberOfBlasterSlots = 2 },
		};
		// Ids need not be consecutive: Beanie has id 10, while order places it third. Beret's
		// cigarID 1 matches the only CigarInfo.
		gm.hatInfos = new HatInfo[] {
			new HatInfo { id = 0, name = "No Hat", order = 0, isUnlockedAtBeginning = true },
			new HatInfo { id = 1, name = "Beret", order = 1, isCommon = true, cigarID = 1 },
			new HatInfo { id = 10, name = "Beanie", order = 2, specialHowToGetMessage = "Earn every star." },
		};
		gm.cigarInfos = new CigarInfo[] { new CigarInfo { cigarID = 1, cigarName = "Cigar", isUnlockedAtBeginning = true } };
		gm.blasterInfos = new BlasterInfo[] {
			new BlasterInfo { id = 0, name = "Vulcan", order = 0, isUnlockedAtBeginning = true, damage = 10 },
			new BlasterInfo { id = 1, name = "Healer", order = 1, damage = -10 },
		};
		gm.rocketInfos = new RocketInfo[] {
			new RocketInfo { id = 0, name = "Rocket", order = 0, isUnlockedAtBeginning = true },
			new RocketInfo { id = 1, name = "Big Rocket", order = 1 },
		};
		gm.bombInfos = new BombInfo[] {
			new BombInfo { id = 0, name = "Bomb", order = 0, isUnlockedAtBeginning = true },
			new BombInfo { id = 1, name = "Mini Bomb", order = 1 },
		};
		gm.singleplayerSceneInfos = new SceneInfo[] {
			Scene("COII Tutorial", "COIITutorialScript"),
			Scene("COII Level 1", "COIILevel1Script"),
			Scene("COII Level 2", "COIILevel2Script"),
		};
		gm.multiplayerSceneInfos = new SceneInfo[] {
			Scene("Multiplayer Level - Bomb Delivery", "MultiplayerBombDeliveryScript"),
		};
		// Keys and values must equal sceneName values above, giving the chain Level 2 → Level 1 →
		// Tutorial. The tutorial maps to an empty string.
		gm.sceneToSceneCompletionRequired = new StringStringDictionary {
			{ "COII Tutorial", "" },
			{ "COII Level 1", "COII Tutorial" },
			{ "COII Level 2", "COII Level 1" },
		};
	}

	/// <summary>
	/// Every scene gets version 1, at most four players per team, the same two stars keyed win and
	/// speedRun, and empty unlock arrays rather than null ones.
	/// </summary>
	static SceneInfo Scene(string sceneName, string script) {
		return new SceneInfo {
			sceneName = sceneName, scriptResourceName = script, sceneVersion = 1, maxGreenPlayers = 4, maxRedPlayers = 4,
			stars = new StarInfo[] { new StarInfo { key = "win", description = "Win" }, new StarInfo { key = "speedRun", description = "Be quick" } },
			unlockShipIDsOnCompletion = new int[0], unlockBlasterIDsOnCompletion = new int[0], unlockRocketIDsOnCompletion = new int[0], unlockBombIDsOnCompletion = new int[0],
		};
	}

	public static void BuildEntry() {
		GameObject camera = Make("Main Camera");
		// The MainCamera tag is what Camera.main looks up, so this camera is the one Camera.main
		// returns in this scene.
		camera.tag = "MainCamera";
		camera.AddComponent<Camera>();

		GameObject entryObject = Make("Game Entry", null, false);
		GameEntrySceneController entry = entryObject.AddComponent<GameEntrySceneController>();
		entry.hostNameInputField = Add<InputField>("Host Name", entryObject.transform);
		entry.shipBadgeImage = Add<Image>("Ship Badge", entryObject.transform);
		entry.shipBadgeText = Add<Text>("Text", entry.shipBadgeImage.transform);
		entry.campaignButton = Add<Button>("Campaign Button", entryObject.transform);
		entry.campaignButton.gameObject.AddComponent<ThrobUI>();
		// Two intro characters, each with Hat and Cigar children; the controller receives only the
		// character objects.
		entry.introCharactersOptions = new GameObject[2];
		for (int i = 0; i < entry.introCharactersOptions.Length; i++) {
			GameObject character = Make("Intro Character " + i, entryObject.transform);
			Make("Hat", character.transform);
			Make("Cigar", character.transform);
			entry.introCharactersOptions[i] = character;
		}

		// Host List stays inactive until its Searching object and both prefabs are assigned, and
		// wakes at the activation below, before its parent does.
		GameObject hostListObject = Make("Host List", entryObject.transform, false);
		HostListController hostList = hostListObject.AddComponent<HostListController>();
		// This Content gets no RectTransform, unlike the campaign list's Content.
		Make("Content", Make("Viewport", hostListObject.transform).transform);
		hostList.textSearching = Make("Searching", hostListObject.transform);
		// Prefab wires the header's title text before EngineHost makes the object a prefab.
		hostList.hostListHeaderPrefab = Prefab<HostListHeader>("Host List Header", header => header.titleUI = Add<Text>("Text", header.transform));
		hostList.hostListItemPrefab = Prefab<HostListItem>("Host List Item", item => {
			item.sceneImageUI = Add<Image>("Image", item.transform);
			item.hostNameUI = Add<Text>("Host", item.transform);
			item.sceneNameUI = Add<Text>("Scene", item.transform);
			item.playersUI = Add<Text>("Players", item.transform);
			item.launchButtonUI = Add<Button>("Launch", item.transform);
		});
		hostListObject.SetActive(true);
		entry.hostListController = hostList;
		// The entry controller wakes last, after every field, including hostListController, has
		// been set.
		entryObject.SetActive(true);
	}

	public static void BuildCampaignLevelSelection() {
		// The state object is active when its component is added, so its Awake runs now, before
		// the controller wakes at root.SetActive.
		Make("Campaign Level Selection State").AddComponent<CampaignLevelSelectionState>();
		GameObject root = Make("Campaign Level Selection", null, false);
		CampaignLevelSelectionSceneController controller = root.AddComponent<CampaignLevelSelectionSceneController>();
		controller.levelListScrollRect = Add<ScrollRect>("Level List", root.transform);
		// Adding a RectTransform to a plain GameObject replaces its Transform, so Content ends up
		// with a rect transform.
		Make("Content", Make("Viewport", controller.levelListScrollRect.transform).transform).AddComponent<RectTransform>();
		// Planet headers reuse the HostListHeader component.
		controller.planetHeaderPrefab = Prefab<HostListHeader>("Planet Header", header => header.titleUI = Add<Text>("Text", header.transform));
		controller.levelListItemPrefab = Prefab<SceneListItem>("Level List Item", item => {
			item.gameObject.AddComponent<RectTransform>();
			item.locationNameUI = Add<Text>("Location", item.transform);
			item.starsUI = Add<Text>("Stars", item.transform);
			item.fastestTimeUI = Add<Text>("Fastest Time", item.transform);
			item.lockedUI = Make("Locked", item.transform);
			item.selectionUI = Make("Selection", item.transform);
		});
		// Campaign Setup is made inactive and never switched on here, so activating root does not
		// wake it.
		CampaignSetupController setup = Make("Campaign Setup", root.transform, false).AddComponent<CampaignSetupController>();
		setup.nameInputFieldUI = Add<InputField>("Name", setup.transform);
		setup.casualButtonSelectedUI = Add<Image>("Casual Selected", setup.transform);
		setup.normalButtonSelectedUI = Add<Image>("Normal Selected", setup.transform);
		controller.campaignSetupController = setup;
		root.SetActive(true);
	}

	/// <summary>
	/// Creates the object inactive so T's Awake waits while fill wires its children. It then passes
	/// the object to EngineHost.MakePrefab, activates it and returns the GameObject, not the
	/// component.
	/// </summary>
	public static GameObject Prefab<T>(string name, System.Action<T> fill) where T : Component {
		GameObject prefab = Make(name, null, false);
		fill(prefab.AddComponent<T>());
		EngineHost.MakePrefab(prefab);
		prefab.SetActive(true);
		return prefab;
	}
}
