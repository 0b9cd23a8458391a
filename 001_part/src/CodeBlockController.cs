/*
 * Shows one character of the chosen code on a TextMeshPro label, set by VulcantLevel2Management.
 */
using UnityEngine;
using TMPro;
using DarkTonic.MasterAudio;

public class CodeBlockController : MonoBehaviour {

	//Public references
	public TextMeshPro tmpCharacter;
	
	//Public methods
	public void SetCharacter(string character)
	{
		tmpCharacter.text = character;
	}
}
