/*
 * Plays a fixed, inspector-set list of dialog lines one at a time. Each line is typed out through
 * the typer, and the avatar shows the line's sprite (or the default one) with the line's flip. An
 * outside caller advances the conversation through OnNextDialogRequested. A line marked Stop ends
 * it by raising OnConversationFinished and playing a dismiss sound, while a Next line moves the
 * shared index forward. Start plays from the first line, so dialogs needs at least one entry.
 */
using UnityEngine;
using System;
using DarkTonic.MasterAudio;
using UnityEngine.Events;

public class CharacterQuickDialogManager : MonoBehaviour
{

	#region Types

	[Serializable]
	public class Dialog
	{
		public Sprite character;
		public string dialog;
		/// <summary>
		/// Defaults to Next, so a line only ends the conversation when it is set to Stop.
		/// </summary>
		public NextStep nextStep = NextStep.Next;
		public bool flipX;
    }

	public enum NextStep
	{
		Stop,
		Next
	}

	public enum Side {
		Left,
		Right
	}

	#endregion

	#region Public
	public Dialog[] dialogs;

	public Sprite defaultCharacter;

	public UnityEvent OnConversationFinished;

    public CharacterAvatarController character;
    public TextTyper dialogBoxTyper;

    #endregion
    #region Private

    int currentDialogIndex;

    #endregion

	#region Methods

	void Awake ()
	{
	}

	// Use this for initialization
	void Start ()
	{
        PlayFromBeginning();
	}

    public void PlayFromBeginning()
    {
        gameObject.SetActive(true);
        currentDialogIndex = 0;
        ShowDialog(dialogs[currentDialogIndex]);
    }

    void ShowDialog(Dialog dialog)
    {
        dialogBoxTyper.TypeOut(dialog.dialog, dialog.nextStep != NextStep.Stop);
        character.FlipX(dialog.flipX);
        character.SetSprite(dialog.character != null ? dialog.character : defaultCharacter);
    }

    void ShowNextDialog()
    {
        Dialog dialog = dialogs[currentDialogIndex];
        if (dialog.nextStep == NextStep.Stop)
        {
            return;
        } else if (dialog.nextStep == NextStep.Next)
        {
            // On the last entry the index does not move, so a Next line there is shown again.
            if (currentDialogIndex < dialogs.Length - 1)
            {
                currentDialogIndex++;
            }
            ShowDialog(dialogs[currentDialogIndex]);
        }
	}
	#endregion

	#region Events
	public void OnNextDialogRequested() {
		Dialog dialog = dialogs [currentDialogIndex];
		if (dialog.nextStep == NextStep.Stop) {
			OnEndDialog ();
		}
		ShowNextDialog ();
	}
	#endregion

	#region Utilities
	int FindDialog(Dialog dialog)
	{
		for (int i = 0; i < dialogs.Length; i++) {
			if (dialogs[i] == dialog) {
				return i;
			}
		}
		return -1;
	}
	#endregion

    #region Events
    public void OnEndDialog()
    {
        OnConversationFinished.Invoke();
        MasterAudio.PlaySound("Common - UI",1f, null, 0f, "Quick Dialog Dismiss");
    }
	#endregion
}
