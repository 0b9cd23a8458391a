using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

/// <summary>
/// Loads conversations from JSON text resources and drives either the quick or the full dialog UI
/// through one conversation at a time.
/// </summary>
public class DialogManager : MonoBehaviour
{

	/// <summary>
	/// Only the first instance to wake is kept; later ones still run but GetInstance never returns
	/// them.
	/// </summary>
	private static DialogManager instance;

	#region Types
	/// <summary>
	/// Enum values are read from and written to JSON as their names, e.g. "Full", not as numbers.
	/// </summary>
	[JsonConverter(typeof(StringEnumConverterWithFix))]
	public enum Style
	{
		[EnumMember(Value="Quick")]Quick,
		[EnumMember(Value="Full")]Full,
		[EnumMember(Value="Exposition")]Exposition,
	}

	[JsonConverter(typeof(StringEnumConverterWithFix))]
	public enum Side
	{
		[EnumMember(Value="Center")]Center,
		[EnumMember(Value="Left")]Left,
		[EnumMember(Value="Right")]Right,
		[EnumMember(Value="Right2")]Right2
	}

	[System.Serializable]
	public class Script {
		public Conversation[] conversations;
	}

	[System.Serializable]
	public class Conversation {
		public string conversationID;
		public string onFinishInvoke;
		public Style style;
		public Dialog[] dialogs;
		public string backgroundColor;
		public string dialogBackgroundColor;
		/// <summary>
		/// Seconds per typed character; zero or below shows the whole line at once in the quick
		/// dialog.
		/// </summary>
		public float perCharacterPeriod;
	}

	[System.Serializable]
	public class Dialog
	{
		public string leftCharacterResourceName;
		public string rightCharacterResourceName;
		public string right2CharacterResourceName;
		public string dialog;
		public string name;
		public string onStartInvoke;
		public Side side;
	}
	#endregion

	#region Public

	//This is for cross-scene dialog stuff, such as the MIT conversation
	private Conversation conversation;

	//This the index of the dialog in the current conversation displayed
	private int currentDialogIndex;
	public FullDialog fullDialogUI;
	public QuickDialog quickDialogUI;

	public bool cacheConversations = true;

	#endregion

	#region Private

	//This is so that if part of one script uses this manager ("the conversation" above), it can only load the script when it needs to if it
	//has changed.
	private string lastLoadedScriptResourceFilename;

	private Script script;

	#endregion

	#region Methods

	public static DialogManager GetInstance() {
		return instance;
	}

	// Use this for initialization
	void Awake ()
	{

		if (instance == null) {
			instance = this;
		}
		// Both UIs are switched on in Awake and off in Start, so their own Awake logic runs before
		// they are hidden.
		fullDialogUI.gameObject.SetActive (true);
		quickDialogUI.gameObject.SetActive (true);
		quickDialogUI.nextImage.gameObject.SetActive (true);
	}

	void Start() {
		fullDialogUI.gameObject.SetActive (false);
		quickDialogUI.gameObject.SetActive (false);
	}

	/// <summary>
	/// Returns only the first line of the conversation, or an empty string when it is missing or
	/// has no dialogs.
	/// </summary>
	public string GetConversation(SceneInfo sceneInfo, string scriptConversationID) {
		// The conversation being shown, if any, stays the one that advancing and ending work on.
		Conversation shownConversation = conversation;
		InitializeFromResourceFile ("Scene Scripts/" + sceneInfo.scriptResourceName, scriptConversationID);
		Conversation askedConversation = conversation;
		conversation = shownConversation;
		if (askedConversation == null || askedConversation.dialogs.Length == 0) {
			return string.Empty;
		}
		return askedConversation.dialogs [0].dialog;
	}

	//This is so you can use conversations across scenes, as above. There is a version that takes
	//	a scene info and one that just takes a file name
	public void PlayFromBeginning(string scriptConversationID, bool noConversationOk = false) {
		SceneInfo currentScene = GameManagement.GetInstance ().GetCurrentSceneInfo ();
		PlayFromBeginning (currentScene, scriptConversationID, noConversationOk);
	}

    public void PlayFromBeginning(SceneInfo sceneInfo, string scriptConversationID, bool noConversationOk = false)
    {
        PlayFromBeginning("Scene Scripts/" + sceneInfo.scriptResourceName, scriptConversationID, noConversationOk);
    }

	/// <summary>
	/// A missing conversation leaves the UI untouched; with noConversationOk false it is also
	/// logged.
	/// </summary>
	public void PlayFromBeginning(string scriptResourceName, string scriptConversationID, bool noConversationOk = false)
    {
		InitializeFromResourceFile (scriptResourceName, scriptConversationID, noConversationOk);

		//This is the case where noConversationOk = true and the conversation w/ the specified ID isn't found

		if (conversation == null) {
			return;
		}
        currentDialogIndex = 0;
		ShowDialog();
	}

	public void CloseConversationIfPresent(string scriptConversationID) {
		// Ends the conversation only when a dialog is showing and it belongs to the given ID, so a
		// newer conversation is not closed by mistake.
		if (!fullDialogUI.gameObject.activeSelf && !quickDialogUI.gameObject.activeSelf) {
			return;
		}
		if (conversation == null) {
			return;
		}
		if (conversation.conversationID != scriptConversationID) {
			return;
		}
		OnEndDialog ();
	}
	/// <summary>
	/// "Soldier" is shown as the player's saved name; every other name passes through unchanged.
	/// </summary>
	string ConvertName(string name) {
		if (name == "Engineer") {
			return "Engineer";
		} else 
			if (name == "Soldier") {
			return GameManagement.GetInstance ().savedData.name;
		} else if (name == "Evil Dr Grag") {
			return "Evil Dr Grag";
		} 
		return name;
	}

	/// <summary>
	/// Replaces every occurrence of "Soldier" inside the text, including as part of a longer word.
	/// </summary>
	public static string ConvertAndTranslateDialog(string dialog) {
		if (GameManagement.GetInstance ().savedData.IsStarKeyAchieved ("COII Level 2", "win")) {
		}

		//Replace Soldier, with player name
		dialog = dialog.Replace("Soldier", GameManagement.GetInstance().savedData.name);

		return dialog;
	}
	void ShowDialog() {
		// Exposition has no branch here, so a conversation with that style shows nothing.
		if (conversation.style == Style.Full) {
			ShowFullDialog ();
		} else if (conversation.style == Style.Quick) {
			ShowQuickDialog ();
		}
	}

	void ShowQuickDialog() {
		fullDialogUI.gameObject.SetActive (false);
		quickDialogUI.gameObject.SetActive (true);

		Dialog dialog = conversation.dialogs [currentDialogIndex];

		Sprite characterAvatar = null;
		if (dialog.leftCharacterResourceName != null) {
			characterAvatar = Resources.Load ("Dialog Avatars/" + dialog.leftCharacterResourceName, typeof(Sprite)) as Sprite;
		}


		//Set dialog background color
		if (conversation.dialogBackgroundColor != null && conversation.dialogBackgroundColor != string.Empty) {
			Color color;
			// The stored color has no leading '#', so one is added; if parsing fails, color is
			// left at its default value.
			ColorUtility.TryParseHtmlString ("#" + conversation.dialogBackgroundColor, out color);
			quickDialogUI.dialogBackground.color = color;
		} else {
			quickDialogUI.dialogBackground.color = quickDialogUI.defaultDialogBackgroundColor;
		}

		//Avatar
		if (characterAvatar != null) {
			quickDialogUI.avatar.gameObject.SetActive(true);
			quickDialogUI.avatar.SetSprite(characterAvatar);
		} else {
			quickDialogUI.avatar.gameObject.SetActive (false);
		}

		//NamesAC
		quickDialogUI.nameText.text = ConvertName(dialog.name);

		//Dialog
		if (conversation.perCharacterPeriod > 0f) {
			// Converts seconds per character into characters per second, e.g. 0.05 gives a rate of
			// 20.
			quickDialogUI.dialogTextTyper.TypeRate = 1.0f / conversation.perCharacterPeriod;

			//Next symbol
			quickDialogUI.nextImage.Hide();

			// The second argument is true on every dialog but the last one.
			quickDialogUI.dialogTextTyper.TypeOut (ConvertAndTranslateDialog(dialog.dialog), currentDialogIndex < conversation.dialogs.Length - 1);

		} else {
			quickDialogUI.dialogTextTyper.Stop ();
			quickDialogUI.dialogText.text = ConvertAndTranslateDialog(dialog.dialog);

			//Next symbol

			if (currentDialogIndex < conversation.dialogs.Length - 1) {
				quickDialogUI.nextImage.Go();
			} else {
				quickDialogUI.nextImage.Hide();

			}
		}

		//Invokes
		if (dialog.onStartInvoke != null) {
			// Lets a script line call a method on the gameplay manager by name; a missing method
			// is ignored.
			GamePlayManagement.GetInstance ().SendMessage (dialog.onStartInvoke, SendMessageOptions.DontRequireReceiver);
		}

	}

	void ShowFullDialog() {
		fullDialogUI.gameObject.SetActive (true);
		quickDialogUI.gameObject.SetActive (false);

		//Hide next image
		fullDialogUI.nextImage.Hide ();

		//Set background color, based on conversation
		if (conversation.backgroundColor != null && conversation.backgroundColor != string.Empty) {
			Color color;
			ColorUtility.TryParseHtmlString ("#" + conversation.backgroundColor, out color);
			fullDialogUI.background.color = color;
		} else {
			fullDialogUI.background.color = fullDialogUI.defaultBackgroundColor;
		}
			


		Dialog dialog = conversation.dialogs [currentDialogIndex];
		// An empty line only makes its call, then jumps ahead to the next one.
		if (dialog.dialog == string.Empty) {
			if (dialog.onStartInvoke != null) {
				GamePlayManagement.GetInstance ().SendMessage (dialog.onStartInvoke, SendMessageOptions.DontRequireReceiver);
			}
			ShowNextDialog ();
			return;
		}

		Sprite leftCharacterAvatar = null;
		if (dialog.leftCharacterResourceName != null) {
			leftCharacterAvatar = Resources.Load ("Dialog Avatars/" + dialog.leftCharacterResourceName, typeof(Sprite)) as Sprite;
		}
		Sprite rightCharacterAvatar = null;
		if (dialog.rightCharacterResourceName != null) {
			rightCharacterAvatar = Resources.Load ("Dialog Avatars/" + dialog.rightCharacterResourceName, typeof(Sprite)) as Sprite;
		}
		Sprite right2CharacterAvatar = null;
		if (dialog.right2CharacterResourceName != null) {
			right2CharacterAvatar = Resources.Load ("Dialog Avatars/" + dialog.right2CharacterResourceName, typeof(Sprite)) as Sprite;
		}

		//Avatars
		if (leftCharacterAvatar != null) {
			fullDialogUI.leftAvatar.gameObject.SetActive(true);
			fullDialogUI.leftAvatar.SetSprite(leftCharacterAvatar);
		} else {
			fullDialogUI.leftAvatar.gameObject.SetActive (false);
		}

		if (rightCharacterAvatar != null) {
			fullDialogUI.rightAvatar.gameObject.SetActive(true);
			fullDialogUI.rightAvatar.SetSprite(rightCharacterAvatar);
		} else {
			fullDialogUI.rightAvatar.gameObject.SetActive (false);
		}
		if (right2CharacterAvatar != null) {
			fullDialogUI.right2Avatar.gameObject.SetActive(true);
			fullDialogUI.right2Avatar.SetSprite(right2CharacterAvatar);
		} else {
			fullDialogUI.right2Avatar.gameObject.SetActive (false);
		}

		//Hide center name box
		fullDialogUI.centerNameBox.gameObject.SetActive(false);


		//Names
		if (dialog.side == Side.Left) {
			fullDialogUI.leftNameText.text = ConvertName (dialog.name);
			fullDialogUI.leftNameBox.gameObject.SetActive (true);
			fullDialogUI.rightNameBox.gameObject.SetActive (false);
			fullDialogUI.leftAvatar.ZoomIn ();
			fullDialogUI.rightAvatar.ZoomOut ();
			fullDialogUI.right2Avatar.ZoomOut ();
		} else if (dialog.side == Side.Right) {
			fullDialogUI.rightNameText.text = ConvertName(dialog.name);
			fullDialogUI.rightNameBox.gameObject.SetActive (true);
			fullDialogUI.leftNameBox.gameObject.SetActive (false);
			fullDialogUI.leftAvatar.ZoomOut ();
			fullDialogUI.rightAvatar.ZoomIn ();
			fullDialogUI.right2Avatar.ZoomOut ();
		} else if (dialog.side == Side.Right2) {
			fullDialogUI.rightNameText.text = ConvertName(dialog.name);
			fullDialogUI.rightNameBox.gameObject.SetActive (true);
			fullDialogUI.leftNameBox.gameObject.SetActive (false);
			fullDialogUI.leftAvatar.ZoomOut ();
			fullDialogUI.rightAvatar.ZoomOut ();
			fullDialogUI.right2Avatar.ZoomIn ();
		} else if (dialog.side == Side.Center) {
			fullDialogUI.centerNameText.text = ConvertName(dialog.name);
			fullDialogUI.centerNameBox.gameObject.SetActive(true);
			fullDialogUI.rightNameBox.gameObject.SetActive (false);
			fullDialogUI.leftNameBox.gameObject.SetActive (false);
			fullDialogUI.leftAvatar.ZoomOut ();
			fullDialogUI.rightAvatar.ZoomOut ();
			fullDialogUI.right2Avatar.ZoomOut ();
		}

		//Dialog
		fullDialogUI.dialogText.TypeOut (ConvertAndTranslateDialog(dialog.dialog), currentDialogIndex < conversation.dialogs.Length-1);

		//Invokes
		if (dialog.onStartInvoke != null) {
			GamePlayManagement.GetInstance ().SendMessage (dialog.onStartInvoke, SendMessageOptions.DontRequireReceiver);
		}

	}

	void ShowNextDialog() {
		if (conversation == null) {
			return;
		}
		// Stays on the last dialog; ending it is left to OnNextDialogRequested.
		if (currentDialogIndex >= conversation.dialogs.Length - 1) {
			return;
		}
		currentDialogIndex++;
		ShowDialog ();
	}
	#endregion

	#region Event Handlers
	public void OnNextDialogRequested() {
		//No conversation, or at end? Prevents potential crash.
		if (conversation == null || currentDialogIndex >= conversation.dialogs.Length - 1) {
			OnEndDialog();
			return;
		}

		ShowNextDialog ();
	}

	public bool IsInConversation() {
		if (fullDialogUI.gameObject.activeSelf || quickDialogUI.gameObject.activeSelf) {
			return true;
		} 
		return false;
	}
	public void OnEndDialog() {
		fullDialogUI.gameObject.SetActive (false);
		quickDialogUI.gameObject.SetActive (false);

		// Skipped on a second call, so the end events fire once per conversation.
		if (conversation != null) {
			//Save so we can pass it on to the event handlers, and then clear out in case one of the code-called things below
			//brings up more dialogs, which is important
			var endingConversation = conversation;
			conversation = null;


			quickDialogUI.dialogTextTyper.Stop ();
			fullDialogUI.dialogText.Stop ();

			//Fire any onStart events for dialogs we skipped, as we want to.
			for (int i = currentDialogIndex + 1; i < endingConversation.dialogs.Length; i++) {
				Dialog skippedDialog = endingConversation.dialogs[i];
				if (skippedDialog.onStartInvoke != null) {
					GamePlayManagement.GetInstance().SendMessage(skippedDialog.onStartInvoke, SendMessageOptions.DontRequireReceiver);
				}
			}


			if (endingConversation.onFinishInvoke != null) {
				GamePlayManagement.GetInstance ().SendMessage (endingConversation.onFinishInvoke, SendMessageOptions.DontRequireReceiver);
			}

		}
	}

	#endregion

	#region Utilities
	void InitializeFromResourceFile(string scriptResourceFilename, string scriptConversationID, bool noConversationOk = false) {


		//If caching not enabled, or if it's not the same resource file as last time, load this resource file.
		if (!cacheConversations || scriptResourceFilename != lastLoadedScriptResourceFilename) {

			TextAsset resourceFile = Resources.Load<TextAsset> (scriptResourceFilename);
			if (resourceFile == null) {
				Debug.LogError ("Could not find conversations resource file: " + scriptResourceFilename);
				// Clearing the name makes the next call try to load again rather than trust the
				// old script, and no conversation is left to play.
				lastLoadedScriptResourceFilename = null;
				conversation = null;
				return;
			}


			string json = Resources.Load<TextAsset> (scriptResourceFilename).text;
			script = JsonConvert.DeserializeObject (json, typeof(Script)) as Script;
			lastLoadedScriptResourceFilename = scriptResourceFilename;
		}

		//Either way, find out specific conversation w/ specified ID
		conversation = null;
		foreach (Conversation convo in script.conversations) {
			if (convo.conversationID == scriptConversationID) {
				conversation = convo;
				break;
			}
		}
		if (conversation == null) {
			if (!noConversationOk) {
				Debug.LogError ("Conversation with ID '" + scriptConversationID + "' not found in script '" + scriptResourceFilename + "'");
			}
			return;
		}

	}

	#endregion
}
