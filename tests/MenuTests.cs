/*
 * Checks the front-end screens: the story intro, campaign setup, avatar list, setup screen and
 * options menu. Each is built without its scene, its inspector references filled by Wire. Wire
 * walks a component's public fields by reflection and gives every empty GameObject, Transform or
 * Component reference its own child object. StartIntro adds the intro to the game's scene list,
 * registers builders for the entry and intro scenes and loads the intro, which the two story intro
 * tests then watch play or skip. The tests drive each screen's public handlers and check the saved
 * data reloaded from disk.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using Servers;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class MenuTests : GameTest {
	// Gives each empty inspector reference of the component its own child object, as the scene
	// holds them: buttons with an Image, "Icon" and "Text", faders with an Image, movers with two
	// waypoints. Types listed in skip are left empty.
	static void Wire(Component owner, params Type[] skip) {
		// Only public instance fields are wired.
		foreach (FieldInfo field in owner.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)) {
			Type type = field.FieldType;
			// A field qualifies if it is a GameObject, a Transform or any Component type.
			bool wanted = type == typeof(GameObject) || type == typeof(Transform) || typeof(Component).IsAssignableFrom(type);
			// A field that already holds a live object is left alone; casting to
			// UnityEngine.Object makes the test use Unity's equality, so a destroyed reference is
			// filled again.
			if (!wanted || skip.Contains(type) || field.GetValue(owner) as UnityEngine.Object != null) {
				continue;
			}
			GameObject child = BootScenes.Make(field.Name, owner.transform);
			// Buttons and sprite faders get an Image plus "Icon" and "Text" children, which
			// screens find by name, as the setup screen test does with Find("Text").
			if (type == typeof(Button) || type == typeof(SpriteFader)) {
				child.AddComponent<Image>();
				BootScenes.Add<Image>("Icon", child.transform);
				BootScenes.Add<Text>("Text", child.transform);
			}
			// GameObject and Transform fields need no component; any other field gets a component
			// of its own type.
			Component component = type == typeof(GameObject) || type == typeof(Transform) ? null : child.AddComponent(type);
			if (component is Mover mover) {
				// A Mover gets two waypoints placed under the owner.
				mover.waypoints = new[] { BootScenes.Make("Waypoint 0", owner.transform).transform, BootScenes.Make("Waypoint 1", owner.transform).transform };
			}
			field.SetValue(owner, type == typeof(GameObject) ? child : type == typeof(Transform) ? child.transform : component);
		}
	}

	static SceneInfo StartIntro(GameManagement gm) {
		SceneInfo intro = new SceneInfo { sceneName = "Game Intro", scriptResourceName = "GameIntroScript" };
		// Append returns a new sequence, so the array is rebuilt and assigned back.
		gm.singleplayerSceneInfos = gm.singleplayerSceneInfos.Append(intro).ToArray();
		// Game Entry is registered empty so leaving the intro has a scene to load and the tests
		// can check its name.
		EngineHost.RegisterScene("Game Entry", () => { });
		EngineHost.RegisterScene("Game Intro", () => {
			BootScenes.Make("Scene Management").AddComponent<SceneManagement>();
			// MiniMapManagement is skipped, so that HUD field stays empty.
			Wire(BootScenes.Make("HUD").AddComponent<StandardHeliControlHUDController>(), typeof(MiniMapManagement));
			Wire(BootScenes.Make("Game Intro").AddComponent<GameIntroController>());
		});
		// hasShownIntro is false before loading and true after one step, so loading the intro
		// saves the flag at once.
		Assert.False(SavedData.Load().hasShownIntro);
		SceneManager.LoadScene("Game Intro");
		EngineHost.Step();
		Assert.True(SavedData.Load().hasShownIntro);
		return intro;
	}

	// J05: the story intro plays its conversations in order and leaves the mission at its end.
	[Fact]
	public void StoryIntro_PlaysItsConversationsInOrder_ThenExitsTheMission() {
		GameManagement gm = BootGame();
		SceneInfo intro = StartIntro(gm);
		DialogManager dialog = DialogManager.GetInstance();
		List<string> shown = new List<string>();
		// Each frame the visible quick dialog line is recorded if it differs from the last one
		// kept, so a line that shows over many frames is kept once; the wait ends when Game Entry
		// becomes active, within 100 s in 0.05 s steps.
		Assert.True(EngineHost.RunUntil(() => {
			string line = dialog.quickDialogUI.gameObject.activeSelf ? dialog.quickDialogUI.dialogText.text : null;
			if (line != null && shown.LastOrDefault() != line) {
				shown.Add(line);
			}
			return SceneManager.GetActiveScene().name == "Game Entry";
		}, 100f, 0.05f));
		string[] ids = { "opener", "epicharikakyCrawl", "epicharikakyCrawl2", "epicharikakyCrawl3", "drGragIntro", "drGragIntro2", "galaxyCrawl",
			"soldierIntro", "engineerIntro", "engineerIntro2", "engineerIntro3", "final", "final2", "final3" };
		// The recorded lines must equal the script's conversations for these ids, in this order.
		Assert.Equal(ids.Select(id => dialog.GetConversation(intro, id)), shown);
		Assert.True(Logged("Exit mission"));
	}

	// J05: Skip ends the dialog and leaves at once.
	[Fact]
	public void StoryIntro_Skip_EndsTheDialogAndExits() {
		GameManagement gm = BootGame();
		StartIntro(gm);
		// Three seconds in, a conversation is running, so Skip has one to end.
		EngineHost.RunFor(3f);
		Assert.True(DialogManager.GetInstance().IsInConversation());
		UnityEngine.Object.FindObjectOfType<GameIntroController>().OnSkipTapped();
		EngineHost.Step();
		Assert.False(DialogManager.GetInstance().IsInConversation());
		Assert.Equal("Game Entry", SceneManager.GetActiveScene().name);
	}

	// J06: name and difficulty, and the first-time conversation on close.
	[Fact]
	public void CampaignSetup_SavesNameCutTo10AndDifficulty_AndGreetsOnFirstClose() {
		GameManagement gm = BootGame();
		gm.savedData.name = "Ace";
		gm.savedData.uploadNewTimings = true;
		// The production URL is saved and restored in finally, so a failing assertion cannot leave
		// the sender pointed at the test server.
		string productionURL = FastestTimeSender.apiURL;
		using GameServers server = new GameServers();
		FastestTimeSender.apiURL = server.url;
		try {
			GameObject root = BootScenes.Make("Campaign Setup", null, false);
			CampaignSetupController setup = root.AddComponent<CampaignSetupController>();
			Wire(setup);
			// With firstTime set, closing the setup must open the full dialog greeting.
			setup.firstTime = true;
			root.SetActive(true);
			EngineHost.Step();
			Assert.Equal("Ace", setup.nameInputFieldUI.text);
			Assert.True(setup.casualButtonSelectedUI.gameObject.activeSelf);

			// "HelicopterPilot" is cut to its first 10 characters, "Helicopter", when the name
			// changes.
			setup.nameInputFieldUI.text = "HelicopterPilot";
			setup.OnNameChanged();
			setup.OnNormalButtonTapped();
			Assert.Equal("Helicopter", setup.nameInputFieldUI.text);
			Assert.False(setup.casualButtonSelectedUI.gameObject.activeSelf);
			Assert.True(setup.normalButtonSelectedUI.gameObject.activeSelf);
			Assert.Equal(("Helicopter", SavedData.GameDifficulty.Normal), (SavedData.Load().name, SavedData.Load().gameDifficulty));

			setup.OnClose();
			Assert.False(root.activeSelf);
			Assert.True(DialogManager.GetInstance().fullDialogUI.gameObject.activeSelf);
			// Because uploadNewTimings was set, the server must receive a timing under the new
			// name within 5 s.
			Assert.True(EngineHost.RunUntil(() => server.timings.Values.Any(entry => (string)entry["name"] == "Helicopter"), 5f));
		} finally {
			FastestTimeSender.apiURL = productionURL;
		}
	}

	// J07: one avatar selected at a time, the choice saved.
	[Fact]
	public void AvatarList_SelectsOnlyTheTappedItem_AndSavesIt() {
		BootGame();
		GameObject root = BootScenes.Make("Avatar List", null, false);
		root.AddComponent<ScrollRect>();
		// The list is given a Viewport with a Content RectTransform under its ScrollRect.
		BootScenes.Make("Content", BootScenes.Make("Viewport", root.transform).transform).AddComponent<RectTransform>();
		AvatarListController list = root.AddComponent<AvatarListController>();
		list.avatarListItemPrefab = BootScenes.Prefab<AvatarListItem>("Avatar List Item", item => {
			item.gameObject.AddComponent<RectTransform>();
			item.avatarImageUI = BootScenes.Add<Image>("Image", item.transform);
			item.selectionUI = BootScenes.Make("Selection", item.transform);
		});
		root.SetActive(true);
		EngineHost.Step();
		AvatarListItem[] items = root.GetComponentsInChildren<AvatarListItem>();
		// The list holds the two avatars in this order.
		Assert.Equal(new[] { "Soldier", "Engineer" }, items.Select(item => item.avatarImageUI.overrideSprite.name));

		items[1].OnTapped();
		Assert.Equal(new[] { false, true }, items.Select(item => item.selectionUI.activeSelf));
		Assert.Equal("Engineer", SavedData.Load().chosenAvatarResourceName);
	}

	// J08: browsing equips unlocked items and counts the badges down; a locked item only opens the
	// purchase window and nothing is equipped or saved.
	[Fact]
	public void SetupScreen_EquipsUnlockedItems_ButLockedOnesOnlyOpenTheIAPWindow() {
		GameManagement gm = BootGame();
		gm.shipInfos[0].bodyPrefab = BootScenes.Prefab<HelicopterBody>("Chopper Body", body => {
			body.hatTransform = BootScenes.Make("Hat", body.transform).transform;
			body.cigarTransform = BootScenes.Make("Cigar", body.transform).transform;
		}).GetComponent<HelicopterBody>();
		// Hat 1 is unlocked, and the hat badge starts at 1 until the hat is seen.
		gm.savedData.hatIDsUnlocked.AddLast(1);
		gm.setupExitGoesToScene = "Game Entry";
		EngineHost.RegisterScene("Game Entry", () => { });
		GameObject root = BootScenes.Make("Setup", null, false);
		SetupManagement setup = root.AddComponent<SetupManagement>();
		Wire(setup);
		Wire(setup.hatIAPWindow);
		setup.hatIAPWindow.gameObject.SetActive(false);
		root.SetActive(true);
		EngineHost.Step();
		Text button = setup.textBoxButton.transform.Find("Text").GetComponent<Text>();
		// The save file's bytes are read before and after tapping a locked item, showing nothing
		// was written.
		string savePath = Path.Combine(this.dataPath, "SavedData.bin");
		Assert.Equal("1", setup.hatBadgeText.text);

		setup.SetToHatSelection();
		setup.OnNextButtonPressed(true);
		Assert.Equal(("Hat: Beret", "SELECTED"), (setup.nameText.text, button.text));
		Assert.False(setup.hatBadgeImage.gameObject.activeSelf);
		Assert.Equal(1, SavedData.Load().chosenHatID);
		Assert.Contains(1, SavedData.Load().hatIDsSeen);

		setup.OnNextButtonPressed(true);
		Assert.Equal(("Hat: Beanie", "LOCKED"), (setup.nameText.text, button.text));
		byte[] saved = File.ReadAllBytes(savePath);
		setup.OnButtonTapped();
		Assert.Equal("Beanie", setup.hatIAPWindow.titleText.text);
		Assert.True(setup.hatIAPWindow.gameObject.activeSelf);
		Assert.Equal(1, gm.savedData.chosenHatID);
		Assert.Equal(saved, File.ReadAllBytes(savePath));

		setup.hatIAPWindow.gameObject.SetActive(false);
		setup.SetToBlasterSelection(0);
		Assert.Equal(("Blaster: Vulcan", "SELECTED"), (setup.nameText.text, button.text));
		setup.OnNextButtonPressed(true);
		Assert.Equal(("Blaster: Healer", "LOCKED"), (setup.nameText.text, button.text));
		setup.OnButtonTapped();
		Assert.Equal("Healer", setup.hatIAPWindow.titleText.text);
		// After the locked blaster, GetBlasterID(0, 0) still returns 0.
		Assert.Equal(0, gm.savedData.GetBlasterID(0, 0));

		setup.SetToAvatarSelection();
		setup.OnNextButtonPressed(true);
		setup.OnButtonTapped();
		Assert.Equal("Engineer", SavedData.Load().chosenAvatarResourceName);

		// OnDone loads setupExitGoesToScene, which is Game Entry here.
		setup.OnDone();
		EngineHost.Step();
		Assert.Equal("Game Entry", SceneManager.GetActiveScene().name);
	}

	// J09: one tab open at a time.
	[Fact]
	public void OptionsMenu_ShowsOnlyTheTappedTab() {
		GameObject root = BootScenes.Make("Options", null, false);
		OptionMenuController options = root.AddComponent<OptionMenuController>();
		Wire(options);
		// The four tab buttons get a Button so their colors can be read.
		foreach (GameObject button in new[] { options.shipsButtonGO, options.weaponsButtonGO, options.armorButtonGO, options.hatsButtonGO }) {
			button.AddComponent<Button>();
		}
		options.buttonActiveColor = Color.red;
		options.buttonInactiveColor = Color.gray;
		root.SetActive(true);
		EngineHost.Step();
		// The ships tab is open at start.
		Assert.True(options.shipsPanelGO.activeSelf);

		options.OnArmorsButtonTapped();
		Assert.Equal(new[] { false, false, true, false }, new[] { options.shipsPanelGO, options.weaponsPanelGO, options.armorPanelGO, options.hatsPanelGO }.Select(panel => panel.activeSelf));
		// The tapped tab's button takes the active color, red, and the others the inactive gray.
		Assert.Equal(new[] { Color.gray, Color.gray, Color.red, Color.gray },
			new[] { options.shipsButtonGO, options.weaponsButtonGO, options.armorButtonGO, options.hatsButtonGO }.Select(button => button.GetComponent<Button>().colors.normalColor));
	}
}
