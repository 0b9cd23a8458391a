/*
 * Plays a scripted conversation from an inspector-authored array of Dialog entries, shown one at a
 * time with the speaker's name box, zoomed portrait, typed text, background color, optional camera
 * and a per-entry OnShow event. PlayFromBeginning activates the object and shows entry 0.
 * OnNextDialogRequested advances until it reaches an entry marked Stop, where it ends the
 * conversation. OnEndDialog also fires the OnShow events of skipped entries, then raises
 * OnConversationFinished. currentDialogIndex is the shared cursor that all of these read.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Manages UI and logic for a bundle of character dialog
/// </summary>
public class CharacterDialogManager : MonoBehaviour {

    // Private
    CharacterAvatarController characterLeft;
    CharacterAvatarController characterRight;
    GameObject leftNameBox;
    GameObject rightNameBox;
    Text leftNameBoxText;
    Text rightNameBoxText;

    TextTyper dialogBoxTyper;
    Image background;

    int currentDialogIndex;

    // Public
    public Color defaultBackgroundColor;
    public Sprite defaultLeftCharacter;
    public Sprite defaultRightCharacter;
    public string defaultLeftName;
    public string defaultRightName;

    public UnityEvent OnConversationFinished;


    public enum Side {
        Left = 0,
        Right
    }

    public enum NextStep {
        Stop = 0,
        Next
    }

    [Serializable]
    public class Dialog {
        public Side side;
        public Sprite leftCharacter;
        public Sprite rightCharacter;
        public string dialog;
        public string name;
        public NextStep nextStep = NextStep.Next;

        public Camera camera;

        public UnityEvent OnShow;
    }

    [Serializable]
    public class Conversation {
        public string conversationID;
        public string onFinishInvoke;
    }

    [Serializable]
    public class DialogJSON {
        public string leftCharacterResourceName;
        public string rightCharacterResourceName;
        public string dialog;
        public string name;
        public string onStartInvoke;
        public string cameraResourceName;

        // from Side enum
        public string side;
    }

    public CharacterDialogManager.Dialog[] dialogs;

    void Awake () {
        // Children are looked up by exact name; if a Find returns null, the GetComponent call on
        // it throws.
        characterLeft = transform.Find ("Character Left").GetComponent <CharacterAvatarController>();
        characterRight = transform.Find ("Character Right").GetComponent <CharacterAvatarController>();
        leftNameBox = transform.Find ("Left Name Box").gameObject;
        rightNameBox = transform.Find ("Right Name Box").gameObject;
        leftNameBoxText = leftNameBox.transform.Find ("Text").GetComponent <Text>();
        rightNameBoxText = rightNameBox.transform.Find ("Text").GetComponent <Text>();
        dialogBoxTyper = transform.Find ("Dialog Box").Find ("Text").GetComponent <TextTyper>();
        background = transform.Find ("Background").GetComponent <Image>();
    }


    public void PlayFromBeginning(string scriptResourceFilename, string scriptConversationID) {
        InitializeFromResourceFile (scriptResourceFilename, scriptConversationID);
        PlayFromBeginning ();
    }

	public void PlayFromBeginning () {
        gameObject.SetActive (true);
        // Requires a non-empty dialogs array, because index 0 is read without a check.
        currentDialogIndex = 0;
        ShowDialog(dialogs[currentDialogIndex]);
	}

    string ConvertName(string name) {
        // "Joe" is replaced by the player's saved name and the other two known names pass through
        // unchanged. Any other name, including a default name that is not one of these three,
        // becomes "Unk".
        if (name == "Engineer") {
            return "Engineer";
        } else if (name == "Joe") {
            return GameManagement.GetInstance().savedData.name;
        } else if (name == "Evil Dr Grag") {
            return "Evil Dr Grag";
        } else {
            return "Unk";
        }
    }

    void ShowDialog(Dialog dialog) {
        if (dialog.side == Side.Left) {
            // An empty name is replaced by this side's default before conversion.
            leftNameBoxText.text = ConvertName(dialog.name != string.Empty ? dialog.name : defaultLeftName);
            leftNameBox.SetActive (true);
            rightNameBox.SetActive(false);
            // Zooms the speaker in and the listener out. The controllers ignore repeated requests,
            // so consecutive lines by the same speaker do not restart the animation.
            characterLeft.ZoomIn ();
            characterRight.ZoomOut ();
        } else if (dialog.side == Side.Right) {
            rightNameBoxText.text = ConvertName(dialog.name != string.Empty ? dialog.name : defaultRightName);
            rightNameBox.SetActive(true);
            leftNameBox.SetActive (false);
            characterRight.ZoomIn ();
            characterLeft.ZoomOut ();
        }
        // The second argument tells the typer whether another line follows this one.
        dialogBoxTyper.TypeOut (dialog.dialog, dialog.nextStep != NextStep.Stop);
        background.color = defaultBackgroundColor;

        Sprite leftSprite = dialog.leftCharacter != null ? dialog.leftCharacter : defaultLeftCharacter;
        if (leftSprite != null) {
            characterLeft.gameObject.SetActive (true);
            characterLeft.SetSprite (leftSprite);
        } else {
            characterLeft.gameObject.SetActive (false);
        }

        Sprite rightSprite = dialog.rightCharacter != null ? dialog.rightCharacter : defaultRightCharacter;
        if (rightSprite != null) {
            characterRight.gameObject.SetActive (true);
            characterRight.SetSprite (rightSprite);
        } else {
            characterRight.gameObject.SetActive (false);
        }

        if (dialog.camera != null) {
            // Toggling the camera off and then on re-runs its object's disable and enable
            // handling, even if it was already active.
            dialog.camera.gameObject.SetActive (false);
            dialog.camera.gameObject.SetActive (true);
        }

        // Runs last, after the text, portraits and camera are in place.
        dialog.OnShow.Invoke ();
	}

    void ShowNextDialog() {
        Dialog dialog = dialogs[currentDialogIndex];
        if (dialog.nextStep == NextStep.Stop) {
            return;
        }
        if (dialog.nextStep == NextStep.Next) {
            // The index is never moved past the last entry.
            if (currentDialogIndex < dialogs.Length - 1) {
                currentDialogIndex++;
            }
            ShowDialog(dialogs[currentDialogIndex]);
        }
    }

    public void OnNextDialogRequested() {
        Dialog dialog = dialogs[currentDialogIndex];
        // On a Stop entry the conversation ends here, and ShowNextDialog then returns early for
        // the same entry.
        if (dialog.nextStep == NextStep.Stop) {
            OnEndDialog ();
        }
        ShowNextDialog ();
    }

    /// <summary>
    /// Matches by reference and returns -1 when the entry is not in the array.
    /// </summary>
    int FindDialog(Dialog dialog) {
        for (int i = 0; i < dialogs.Length; i++) {
            if (dialogs[i] == dialog) {
                return i;
            }
        }
        return -1;
    }

    public void OnEndDialog() {
        // When the conversation ends while the current entry still leads on, the OnShow events of
        // the following entries run in order, up to and including the next Stop entry, so their
        // side effects still happen when lines are skipped. For example, at index 1 with entry 2
        // marked Next and entry 3 marked Stop, the events for 2 and 3 fire and entry 4 is
        // untouched.
        if (dialogs[currentDialogIndex].nextStep == NextStep.Next) {
            for (int i = currentDialogIndex + 1; i < dialogs.Length; i++) {
                Dialog dialog = dialogs[i];
                dialog.OnShow.Invoke ();
                if (dialog.nextStep == NextStep.Stop) {
                    break;
                }
            }
        }
        OnConversationFinished.Invoke ();
    }

    public void InitializeFromResourceFile(string scriptResourceFilename, string scriptConversationID) {
        // Loads the named text asset, parses it with Newtonsoft.Json as an array of DialogJSON and
        // logs the result.
        string contents = Resources.Load<TextAsset>(scriptResourceFilename).text;
        Debug.Log(">> " + (Newtonsoft.Json.JsonConvert.DeserializeObject(contents, typeof(DialogJSON[])) as DialogJSON[]));
    }


}
