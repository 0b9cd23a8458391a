/*
 * Drives a hat code exchange screen. Keypad buttons build an eight-character code in codeField,
 * and CodeAccepted hands it to HatExchangeController. The screen closes on success and shows an
 * error on failure. Every checkHatExchangeTime seconds, Update asks the controller to register for
 * the player's own code and displays either that code or a placeholder. The copy button is enabled
 * only once the saved code exists, and CopyCode then puts it on the clipboard.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UniPasteBoardNamespace;
using DarkTonic.MasterAudio;

public class HatExchangeUIController : MonoBehaviour 
{	
	public InputField codeField;	
	public UnityEvent OnCodeValid;
	public UnityEvent OnCodeInvalid;

	public Text[] buttonTexts;

	public Text statusText;
	public float checkHatExchangeTime = 3;
    private float lastTimeCheckedHatExchange = 0;

	public Text myCode;
	public Text copyButtonText;
	public Button copyButton;

	public void Awake()
	{
		// Awake labels the buttons "1" to "9" by index, so the array needs exactly nine entries.
		Assert.assert(buttonTexts.Length == 9, "buttonTexts.Length == 9");

		codeField.text = string.Empty;
		for (int n = 0; n < 9; ++n)
		{
			buttonTexts[n].text = string.Empty + (n + 1);
		}

		statusText.text = string.Empty;
	}

	public void Start()
	{
	}

	public void OnEnable()
	{
		// The label resets each time the screen is enabled, so "COPIED" lasts only until the
		// screen is shown again.
		copyButtonText.text = "COPY";
	}

	void OnFailure( string failureReason)
	{
		GameManagement.GetInstance().ShowError(failureReason);
	}

	void OnSuccess()
	{
		gameObject.SetActive(false);
	}

	public void CodeAccepted()
	{					
		// A code can be claimed only after this player's own code has arrived.
		if (GameManagement.GetInstance().savedData.myHatExchangeCode == null)
		{					
			GameManagement.GetInstance().ShowError("Please wait til you have a code first");
			return;

		}

		// Only the length is checked here; the characters are whatever the keypad buttons
		// appended.
		if (codeField.text.Length != 8)
		{			
			GameManagement.GetInstance().ShowError("Code must be 8 numbers!");
			return;
		}
		
		HatExchangeController.GetInstance().ClaimHatCode(codeField.text, OnSuccess, OnFailure);		
	}

    public void ClearCode()
    {
        MasterAudio.PlaySound("Code Screen", 1, null, 0f, "Button Press");
        codeField.text = string.Empty;
	}

	public void CodeButtonPressed(Text characterText)
    {
        MasterAudio.PlaySound("Code Screen", 1, null, 0f, "Button Press");
        codeField.text += characterText.text;
		// Past eight characters the oldest one is dropped, so pressing "9" after "12345678" leaves
		// "23456789".
		if (codeField.text.Length > 8)
			codeField.text = codeField.text.Substring(1, 8);
	}

    public void Update()
    {
        // With lastTimeCheckedHatExchange starting at 0 and the default interval of 3, the first
        // check runs once Time.time passes 3 seconds.
        if (Time.time > lastTimeCheckedHatExchange + checkHatExchangeTime)
        {
            lastTimeCheckedHatExchange = Time.time;
            HatExchangeController.GetInstance().RegisterForHatCode();

            if (GameManagement.GetInstance().savedData.myHatExchangeCode == null)
            {
                myCode.text = "[RETRIEVING...]";
                copyButton.interactable = false;
            }
            else
            {
                myCode.text = GameManagement.GetInstance().savedData.myHatExchangeCode;
                copyButton.interactable = true;
            }
        }        
    }

	public void CopyCode()
	{
		Assert.assert(GameManagement.GetInstance().savedData.myHatExchangeCode != null, "myHatExchangeCode is null");
		UniPasteBoard.SetClipBoardString(GameManagement.GetInstance().savedData.myHatExchangeCode);
		copyButtonText.text = "COPIED";
	}	
}
