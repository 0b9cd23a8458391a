/*
 * Drives the three dialog systems in a booted game. They are the scene-script DialogManager, which
 * reads conversations from JSON resources, the inspector-built CharacterDialogManager, and the
 * CharacterQuickDialogManager. Each test builds only the UI objects its manager needs, starts a
 * conversation, and advances it with OnNextDialogRequested or OnEndDialog. It then checks the
 * shown text, the avatars' animator states, and which callbacks fired in what order.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class DialogTests : GameTest {
	// Stands on the GamePlayManagement object as a level script does, and notes the methods the
	// dialog calls by name.
	class LevelScriptProbe : MonoBehaviour {
		public List<string> calls = new List<string>();
		void OnInitialConversationFinished() { this.calls.Add("OnInitialConversationFinished"); }
		void OnFlyingFiguredOut() { this.calls.Add("OnFlyingFiguredOut"); }
		void ShowSpinButton() { this.calls.Add("ShowSpinButton"); }
	}

	/// <summary>
	/// Builds an inactive avatar with an Animator and a child Image named "Sprite", adds the
	/// controller, then activates it. The quick-dialog test later finds that child by the name
	/// "Sprite".
	/// </summary>
	static CharacterAvatarController Avatar(string name, Transform parent) {
		GameObject avatar = BootScenes.Make(name, parent, false);
		avatar.AddComponent<Animator>();
		BootScenes.Add<Image>("Sprite", avatar.transform);
		CharacterAvatarController controller = avatar.AddComponent<CharacterAvatarController>();
		avatar.SetActive(true);
		return controller;
	}

	/// <summary>
	/// Reads the avatar's current animator state, Highlighted or Normal, by name.
	/// </summary>
	static string State(Component avatar) {
		return avatar.GetComponent<Animator>().currentStateName;
	}

	// J22: the tutorial's scene script through the full and the quick dialog UI.
	[Fact]
	public void SceneScript_PlaysInFullAndQuickUI_AndCallsTheLevelByName() {
		GameManagement gm = BootGame();
		// The saved name appears in both the first line's text and the left name box, so the
		// script fills in the player's name.
		gm.savedData.name = "Ace";
		GameObject level = BootScenes.Make("Game Play Management");
		level.AddComponent<GamePlayManagement>();
		LevelScriptProbe probe = level.AddComponent<LevelScriptProbe>();
		DialogManager dialog = DialogManager.GetInstance();
		EngineHost.Step();
		const string script = "Scene Scripts/COIITutorialScript";

		dialog.PlayFromBeginning(script, "initialConversation");
		// Three seconds lets the full UI open and the first line finish typing.
		EngineHost.RunFor(3f);
		Assert.True(dialog.fullDialogUI.gameObject.activeSelf);
		Assert.Equal("Welcome aboard, Ace. Time to learn to fly.", dialog.fullDialogUI.dialogText.GetComponent<Text>().text);
		// The first Next shows a line with Ace as the left name and triggers no call. The second
		// Next ends the conversation and makes exactly one call.
		dialog.OnNextDialogRequested();
		Assert.Equal("Ace", dialog.fullDialogUI.leftNameText.text);
		Assert.Empty(probe.calls);
		dialog.OnNextDialogRequested();
		Assert.False(dialog.IsInConversation());
		Assert.Equal(new[] { "OnInitialConversationFinished" }, probe.calls);

		// Quick: Next shows the line that calls the level, the last Next ends; a skip still fires both.
		probe.calls.Clear();
		dialog.PlayFromBeginning(script, "showHowToFly");
		Assert.True(dialog.quickDialogUI.gameObject.activeSelf);
		Assert.Equal("Drag on the left side of the screen to fly.", dialog.quickDialogUI.dialogText.text);
		dialog.OnNextDialogRequested();
		dialog.OnNextDialogRequested();
		dialog.PlayFromBeginning(script, "showHowToFly");
		dialog.OnEndDialog();
		Assert.Equal(new[] { "OnFlyingFiguredOut", "ShowSpinButton", "OnFlyingFiguredOut", "ShowSpinButton" }, probe.calls);

		// An empty line makes its call and gives way to the next line.
		probe.calls.Clear();
		// The JSON is written under the build output's Resources folder and deleted right after
		// PlayFromBeginning. The script is therefore read when play starts, not later.
		string emptyLineScript = System.IO.Path.Combine(System.AppContext.BaseDirectory, "Resources", "Scene Scripts", "EmptyLineTestScript.json");
		System.IO.File.WriteAllText(emptyLineScript, "{\"conversations\":[{\"conversationID\":\"c\",\"style\":\"Full\",\"dialogs\":[{\"dialog\":\"\",\"onStartInvoke\":\"ShowSpinButton\"},{\"dialog\":\"Spin now.\"}]}]}");
		dialog.PlayFromBeginning("Scene Scripts/EmptyLineTestScript", "c");
		System.IO.File.Delete(emptyLineScript);
		EngineHost.RunFor(3f);
		Assert.Equal("Spin now.", dialog.fullDialogUI.dialogText.GetComponent<Text>().text);
		Assert.Equal(new[] { "ShowSpinButton" }, probe.calls);
		dialog.OnEndDialog();

		// A missing conversation and a missing file each log their error and leave no conversation
		// running.
		dialog.PlayFromBeginning(script, "noSuchConversation");
		dialog.PlayFromBeginning("Scene Scripts/NoSuchScript", "initialConversation");
		Assert.True(Logged("Conversation with ID 'noSuchConversation' not found"));
		Assert.True(Logged("Could not find conversations resource file: Scene Scripts/NoSuchScript"));
		Assert.False(dialog.IsInConversation());
	}

	// J23: an inspector-authored conversation with sides, names, a camera and OnShow events.
	[Fact]
	public void CharacterConversation_ShowsSidesAndNames_AndFiresItsEvents() {
		GameManagement gm = BootGame();
		gm.savedData.name = "Ace";
		GameObject root = BootScenes.Make("Character Dialog", null, false);
		CharacterAvatarController left = Avatar("Character Left", root.transform);
		CharacterAvatarController right = Avatar("Character Right", root.transform);
		Text leftName = BootScenes.Add<Text>("Text", BootScenes.Make("Left Name Box", root.transform).transform);
		Text rightName = BootScenes.Add<Text>("Text", BootScenes.Make("Right Name Box", root.transform).transform);
		BootScenes.Add<Text>("Text", BootScenes.Make("Dialog Box", root.transform).transform).gameObject.AddComponent<TextTyper>();
		BootScenes.Add<Image>("Background", root.transform);
		GameObject camera = BootScenes.Make("Close-up Camera", null, false);
		camera.AddComponent<Camera>();
		CharacterDialogManager manager = root.AddComponent<CharacterDialogManager>();
		manager.defaultLeftCharacter = Resources.Load<Sprite>("Dialog Avatars/Soldier");
		manager.defaultRightCharacter = Resources.Load<Sprite>("Dialog Avatars/Engineer");
		List<string> shown = new List<string>();
		string[] names = { "Joe", "Bob", "Engineer", "Evil Dr Grag" };
		manager.dialogs = new CharacterDialogManager.Dialog[names.Length];
		for (int i = 0; i < names.Length; i++) {
			string name = names[i];
			// Sides alternate by index: Joe and Engineer get side 0, Bob and Evil Dr Grag side 1.
			manager.dialogs[i] = new CharacterDialogManager.Dialog { name = name, dialog = name + " speaks.", side = (CharacterDialogManager.Side)(i % 2), OnShow = new UnityEngine.Events.UnityEvent() };
			// name is declared inside the loop, so each listener captures its own value rather
			// than the last one.
			manager.dialogs[i].OnShow.AddListener(() => shown.Add(name));
		}
		manager.dialogs[0].camera = camera.GetComponent<Camera>();
		// The third line, Engineer's, ends the conversation; Evil Dr Grag's line after it is never
		// shown.
		manager.dialogs[2].nextStep = CharacterDialogManager.NextStep.Stop;
		int finished = 0;
		manager.OnConversationFinished.AddListener(() => finished++);
		root.SetActive(true);

		// The name boxes do not simply echo the dialog names: Joe's line shows Ace and Bob's shows
		// Unk. The speaker's side is highlighted and the other side set to Normal, and the first
		// line switches its camera on.
		manager.PlayFromBeginning();
		Assert.Equal("Ace", leftName.text);
		Assert.False(rightName.transform.parent.gameObject.activeSelf);
		Assert.Equal(new[] { "Highlighted", "Normal" }, new[] { State(left), State(right) });
		Assert.True(camera.activeSelf);
		manager.OnNextDialogRequested();
		Assert.Equal("Unk", rightName.text);
		Assert.Equal(new[] { "Normal", "Highlighted" }, new[] { State(left), State(right) });
		// Ending early still raises OnShow for every line up to the Stop line, then
		// OnConversationFinished once.
		manager.OnEndDialog();
		Assert.Equal(new[] { "Joe", "Bob", "Engineer" }, shown);
		Assert.Equal(1, finished);

		// Played through: the Stop line ends the conversation on the next tap.
		shown.Clear();
		// Played through, the third Next passes the Stop line and finishes, so Evil Dr Grag's line
		// still never shows.
		manager.PlayFromBeginning();
		manager.OnNextDialogRequested();
		manager.OnNextDialogRequested();
		Assert.Equal("Engineer", leftName.text);
		manager.OnNextDialogRequested();
		Assert.Equal(new[] { "Joe", "Bob", "Engineer" }, shown);
		Assert.Equal(2, finished);
	}

	// J24: the quick character dialog.
	[Fact]
	public void QuickCharacterDialog_TypesEachLine_AndDismissesOnStop() {
		GameObject root = BootScenes.Make("Quick Character Dialog", null, false);
		CharacterQuickDialogManager manager = root.AddComponent<CharacterQuickDialogManager>();
		manager.character = Avatar("Character", root.transform);
		Text text = BootScenes.Add<Text>("Text", root.transform);
		manager.dialogBoxTyper = text.gameObject.AddComponent<TextTyper>();
		manager.defaultCharacter = Resources.Load<Sprite>("Dialog Avatars/Soldier");
		Sprite engineer = Resources.Load<Sprite>("Dialog Avatars/Engineer");
		manager.dialogs = new[] {
			new CharacterQuickDialogManager.Dialog { dialog = "Hold on tight!", flipX = true },
			new CharacterQuickDialogManager.Dialog { dialog = "Landing now.", character = engineer, nextStep = CharacterQuickDialogManager.NextStep.Stop },
		};
		int finished = 0;
		manager.OnConversationFinished.AddListener(() => finished++);
		root.SetActive(true);
		Image avatar = manager.character.transform.Find("Sprite").GetComponent<Image>();

		// After one step the line is still typing; after a second it is complete.
		EngineHost.Step();
		Assert.NotEqual("Hold on tight!", text.text);
		EngineHost.RunFor(1f);
		Assert.Equal("Hold on tight!", text.text);
		Assert.Equal(manager.defaultCharacter, avatar.sprite);
		// flipX mirrors the avatar through a negative x scale, and a line without a character uses
		// defaultCharacter.
		Assert.True(avatar.rectTransform.localScale.x < 0);

		manager.OnNextDialogRequested();
		EngineHost.RunFor(1f);
		Assert.Equal("Landing now.", text.text);
		Assert.Equal(engineer, avatar.sprite);
		// The second line's own sprite replaces the default, and without flipX the scale is
		// positive again.
		Assert.True(avatar.rectTransform.localScale.x > 0);
		Assert.Equal(0, finished);

		// Next on the Stop line finishes at once and plays the dismiss sound.
		manager.OnNextDialogRequested();
		Assert.Equal(1, finished);
		Assert.Contains("Common - UI/Quick Dialog Dismiss", MasterAudio.played);
	}
}
