/*
 * A keypad screen for entering a four-character code. SetCodeAndKeyCharacters puts the nine key
 * characters on the buttons, and each button press appends its character to the entry.
 * CodeAccepted compares the entry with the stored code and fires OnCodeValid or OnCodeInvalid.
 */
using UnityEngine;
using UnityEngine.UI;
using DarkTonic.MasterAudio;
using UnityEngine.Events;

public class CodeScreenController : MonoBehaviour {

	//Public references
	public InputField codeField;
	public UnityEvent OnCodeValid;
	public UnityEvent OnCodeInvalid;

	//Runtime values
	private string code;
	
	//Runtime references
	public Text[] buttonTexts;
	
	//Runtime methods

	public void Awake()
	{
		Assert.assert(buttonTexts.Length == 9,"buttonTexts.Length == 9");
		codeField.text = string.Empty;
	}
	
	public void Start()
	{
		MasterAudio.PlaySound("Computer Voice",1f,null,0.0f,"Login Required",false,false);
	}
	
	public void SetCodeAndKeyCharacters(string code,string keyCharacters)
	{
		Assert.assert(code.Length == 4,"code.Length == 4");
		Assert.assert(keyCharacters.Length == 9,"keyCharacters.Length == 4");
		
		this.code = code;
		for (int i = 0; i < buttonTexts.Length; i++)
		{
			// Button i gets character i of keyCharacters, so the order of that string sets the
			// keypad layout.
			buttonTexts[i].text = string.Empty + keyCharacters.ToCharArray()[i];
		}
	}

	public void CodeAccepted()
	{
		// This is an exact, case-sensitive string match, so an empty or partial entry fails.
		if (codeField.text == code)
		{
		MasterAudio.PlaySound("Computer Voice",1f,null,0.0f,"Login Granted",false,false);
			OnCodeValid.Invoke();
		}
		else
		{
			OnCodeInvalid.Invoke();
		}
	}
	
	public void ClearCode()
	{
		MasterAudio.PlaySound("Code Screen",1f,null,0.0f,"Button Press",false,false);
		codeField.text = string.Empty;
	}
	
	public void CodeButtonPressed(Text characterText)
	{
		MasterAudio.PlaySound("Code Screen",1f,null,0.0f,"Button Press",false,false);
		codeField.text += characterText.text; 
		if (codeField.text.Length > 4)
		{
			// Keeps only the last four characters. For example, the entry ABCD followed by E gives
			// ABCDE, which becomes BCDE.
			codeField.text = codeField.text.Substring(1,4);
		}
	}
}
