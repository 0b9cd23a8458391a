using UnityEngine;

/// <summary>
/// The finity stone at the end of a boss level. DoShowStoneCutscene shows the stone and plays its
/// conversation from the level's script; that conversation's onFinishInvoke reaches the level's
/// OnWinStoryFinished, which calls OnCutSceneConversationFinished to end the level as a win.
/// </summary>
public class FinityStone : MonoBehaviour
{
	public string conversationID = "finityStone";

	public void DoShowStoneCutscene() {
		Debug.Log("Finity stone cutscene");
		this.gameObject.SetActive(true);
		DialogManager.GetInstance().PlayFromBeginning(this.conversationID, false);
	}

	public void OnCutSceneConversationFinished() {
		GamePlayManagement.GetInstance().OnGameOver(1);
	}
}
